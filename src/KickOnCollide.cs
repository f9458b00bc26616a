/*
 * When the sibling HurtCollider reports hitting a player, this component ends the session: it
 * starts the outro, hides the result screen and flags the Photon room to be left.
 */
using UnityEngine;

namespace PhysicalLobby;

[RequireComponent(typeof(HurtCollider))]
public class KickOnCollide : MonoBehaviour
{
    private HurtCollider _hurtCollider = null!;

    private void Awake()
    {
        _hurtCollider = GetComponent<HurtCollider>();
        _hurtCollider.onImpactPlayer.AddListener(KickSelf);
    }

    public void KickSelf()
    {
        GameDirector.instance.OutroStart();
        ResultScreenUI.instance.Disable();
        NetworkManager.instance.leavePhotonRoom = true;
    }
}
