/*
 * Moves a button transform between a pressed and an unpressed local position, and plays a matching
 * clip when one is set. Press and release are mirrored to other clients over Photon RPCs. The
 * caller applies the change directly and also sends the RPC to the other clients.
 */
using Photon.Pun;
using UnityEngine;

namespace PhysicalLobby;

public class PhysButton : MonoBehaviour
{
    public PhotonView? photonView;
    public Transform? button;
    public AudioSource? audioSource;
    public AudioClip? on;
    public AudioClip? off;
    public Vector3 buttonPressIn = Vector3.zero;
    public Vector3 buttonUnpressed = Vector3.zero;

    private void Start()
    {
        if (!button)
            return;

        // A zero vector means unset, so the button's starting position becomes the rest pose; an
        // unpressed position of exactly the origin can therefore never be configured.
        if (buttonUnpressed == Vector3.zero)
            buttonUnpressed = button.localPosition;

        if (!photonView)
            photonView = GetComponent<PhotonView>();
    }
    

    public void ButtonPress()
    {
        // RpcTarget.Others excludes the sender, so the button on this machine is moved here.
        ButtonPressRpc();

        // With no PhotonView the null-conditional skips the RPC, and the press stays local.
        photonView?.RPC("ButtonPressRpc", RpcTarget.Others);
    }

    [PunRPC]
    public void ButtonPressRpc()
    {
        if (!button)
            return;

        button.localPosition = buttonPressIn;
        if (!audioSource || !on)
            return;
        audioSource.clip = on;
        audioSource.Play();
    }

    public void ButtonRelease()
    {
        ButtonReleaseRpc();

        photonView?.RPC("ButtonReleaseRpc", RpcTarget.Others);
    }

    [PunRPC]
    public void ButtonReleaseRpc()
    {
        if (!button)
            return;
        button.localPosition = buttonUnpressed;
        if (!audioSource || !off)
            return;
        audioSource.clip = off;
        audioSource.Play();
    }
}
