// Stand-in for the game's own classes that the plug-in names, public as in the publicized game
// assembly. Each patched method holds the call or field read its patch looks for and sets one
// field, so a run shows whether the patch took hold. The state the host sets is a plain field.
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class Level : ScriptableObject
{
    public List<PrefabRef> StartRooms = new();
}

public class PrefabRef
{
    public AssetBundle bundle;
    public string resourcePath = "";
}

public class RunManager : MonoBehaviour
{
    public enum ChangeLevelType { Normal }

    public static RunManager instance;
    public Level levelMainMenu, levelLobbyMenu, levelShop, levelCurrent;
    public int loadLevel;
    public bool allPlayersDead, levelChanged;

    public void Awake() => instance = this;

    public void Update()
    {
        if (allPlayersDead)
            ChangeLevel(false, true);
    }

    public void ChangeLevel(bool _completedLevel, bool _levelFailed, ChangeLevelType _changeLevelType = ChangeLevelType.Normal) =>
        levelChanged = true;

    public static bool IsLobbyMenu() => instance.levelCurrent == instance.levelLobbyMenu;
}

public static class SemiFunc
{
    public static bool textInputActive;

    public static bool MenuLevel() => RunIsLobbyMenu() || RunManager.instance.levelCurrent == RunManager.instance.levelMainMenu;
    public static bool RunIsLobbyMenu() => RunManager.IsLobbyMenu();
    public static bool RunIsShop() => RunManager.instance.levelCurrent == RunManager.instance.levelShop;
    public static bool NoTextInputsActive() => !textInputActive;
}

public enum MenuPageIndex { }

public class MenuPage : MonoBehaviour
{
    public MenuPageIndex menuPageIndex;
}

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;
    public List<MenuPage> allPages = new();
    public float screenUIWidth, screenUIHeight;

    public void PageOpen(MenuPageIndex menuPageIndex, bool addedPageOnTop)
    {
        var page = new GameObject("page").AddComponent<MenuPage>();
        page.menuPageIndex = menuPageIndex;
        allPages.Add(page);
    }

    public void PageClose(MenuPageIndex menuPageIndex) => allPages.RemoveAll(p => p.menuPageIndex == menuPageIndex);
}

public class MenuPageLobby : MonoBehaviour
{
    public bool awoke, gameStarted;
    public void Awake() => awoke = true;
    public void Start() { }
    public void ButtonStart() => gameStarted = true;
}

public class TruckScreenText : MonoBehaviour
{
    public bool engineStarted;
    public void GotoNextLevel() => RunManager.instance.ChangeLevel(true, false);
    public void EngineStartSound() => engineStarted = true;
}

public class PlayerTumble : MonoBehaviour
{
    public int levelRuns;

    public void Start()
    {
        if (!RunManager.IsLobbyMenu())
            levelRuns++;
    }

    public void Update()
    {
        if (!RunManager.IsLobbyMenu())
            levelRuns++;
    }
}

public class PlayerHealth : MonoBehaviour
{
    public bool inLevel;
    public void Awake() => inLevel = !RunManager.IsLobbyMenu();
}

public class InventorySpot : MonoBehaviour
{
    public bool inLevel;

    public IEnumerator LateStart()
    {
        yield return null;
        inLevel = !RunManager.IsLobbyMenu();
    }
}

public class ItemUpgradePlayerTumbleWingsLogic : MonoBehaviour
{
    public bool inLevel;

    public IEnumerator LateStart()
    {
        yield return null;
        inLevel = !RunManager.IsLobbyMenu();
    }
}

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public bool spawned, isDisabled;

    public void SpawnRPC(Vector3 position)
    {
        transform.localPosition = position;
        spawned = true;
    }

    public void Revive(bool _revivedByTruck) => isDisabled = false;
}

public class FlashlightController : MonoBehaviour
{
    public bool shopLight;
    public void Update() => shopLight = SemiFunc.RunIsShop();
}

public class MenuPlayerHead : MonoBehaviour
{
    public Transform focusPoint, myFocusPoint;
}

public class MenuPlayerListed : MonoBehaviour
{
    public bool forceCrown, crownShown;
    public RectTransform parentTransform;
    public MenuPlayerHead playerHead;
    public Vector3 midScreenFocus;
    public void Start() { }
    public void Update() => crownShown = forceCrown;
}

public class CameraMainMenu : MonoBehaviour { }

public class CameraNoPlayerTarget : MonoBehaviour
{
    public bool awoke;
    public void Awake() => awoke = true;
}

public class StatsManager : MonoBehaviour
{
    public Dictionary<string, int> playerHealth = new();
    public void SetPlayerHealth(string playerName, int health) => playerHealth[playerName] = health;
}

public class StaticGrabObject : MonoBehaviour
{
    public bool grabbed;
    public void GrabStarted() => grabbed = true;
    public void GrabEnded() => grabbed = false;
}

public class HurtCollider : MonoBehaviour
{
    public UnityEvent onImpactPlayer = new();
}

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public bool outro;
    public void OutroStart() => outro = true;
}

public class ResultScreenUI : MonoBehaviour
{
    public static ResultScreenUI instance;
    public bool active = true;
    public void Disable() => active = false;
}

public class NetworkManager : MonoBehaviour
{
    public static NetworkManager instance;
    public bool leavePhotonRoom;
}
