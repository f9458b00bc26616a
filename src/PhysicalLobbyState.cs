/*
 * Marks that the physical lobby is present through a static Instance that the plugin's patches
 * read, and lets the L key toggle menu page 8 when no text input is active.
 */
using UnityEngine;

namespace PhysicalLobby;

public class PhysicalLobbyState : MonoBehaviour
{
    public static PhysicalLobbyState? Instance;
    [HideInInspector] public bool hiddenNormalUi = false;

    private void Awake()
    {
        // The component that woke most recently becomes the instance.
        Instance = this;
    }

    private void Update()
    {
        if (!Input.GetKeyDown(KeyCode.L))
            return;
        if (!SemiFunc.NoTextInputsActive())
            return;
        const MenuPageIndex index = (MenuPageIndex) 8;
        // Find returns null when page 8 is not among the open pages, so the key opens it then and
        // closes it otherwise.
        if (MenuManager.instance.allPages.Find(x => x.menuPageIndex == index))
            MenuManager.instance.PageClose(index);
        else
            MenuManager.instance.PageOpen(index, false);
    }
}
