/*
 * Checks the lobby room's parts: a networked button, a static grab with events, and a collider
 * that kicks players to the menu. The Photon stub treats each PhotonView with the same ViewID as
 * that object on another client and invokes an RPC on them. Two button copies in one process
 * therefore stand for two clients.
 */
using Photon.Pun;
using PhysicalLobby;
using UnityEngine;
using Object = UnityEngine.Object;

// The lobby room's parts on objects built in code, run as the engine runs them.
public class RoomTests : Scene
{
    /// <summary>
    /// Up is the cap's rest position, which Start stores as buttonUnpressed; In is buttonPressIn,
    /// where a press puts the cap.
    /// </summary>
    private static readonly Vector3 Up = new(0, 1, 0), In = new(0, 0.5f, 0);

    // One client's copy of the button; every copy shares ViewID 14.
    private static PhysButton Button(bool withButton = true, bool withClips = true)
    {
        var gameObject = new GameObject("button");
        gameObject.AddComponent<PhotonView>().ViewID = 14;
        var physButton = gameObject.AddComponent<PhysButton>();
        physButton.audioSource = gameObject.AddComponent<AudioSource>();
        physButton.buttonPressIn = In;
        if (withClips)
            (physButton.on, physButton.off) = (new AudioClip(), new AudioClip());
        if (withButton)
        {
            physButton.button = new GameObject("cap").transform;
            physButton.button.localPosition = Up;
        }
        gameObject.SendMessage("Start");
        return physButton;
    }

    [Fact]
    public void ButtonPressAndReleaseReachTheOtherClients()
    {
        var client = Button();
        var other = Button();
        Assert.Equal(Up, client.buttonUnpressed);

        client.ButtonPress();
        Assert.All([client, other], b => Assert.Equal(In, b.button!.localPosition));
        Assert.All([client, other], b => Assert.Same(b.on, b.audioSource!.clip));
        Assert.True(other.audioSource!.isPlaying);
        client.ButtonRelease();
        Assert.All([client, other], b => Assert.Equal(Up, b.button!.localPosition));
        Assert.All([client, other], b => Assert.Same(b.off, b.audioSource!.clip));

        other.ButtonPress();
        Assert.All([client, other], b => Assert.Equal(In, b.button!.localPosition));
        // The stub keeps every PhotonView in a static list, so destroying both copies stops later
        // buttons of ViewID 14 from reaching them.
        Object.Destroy(client.gameObject);
        Object.Destroy(other.gameObject);
    }

    [Fact]
    public void ButtonWithoutPartsStaysStillAndSilent()
    {
        var silent = Button(withClips: false);
        silent.ButtonPress();
        // Without clips the cap still moves but nothing plays; without a cap, nothing plays
        // either.
        Assert.Equal(In, silent.button!.localPosition);
        Assert.False(silent.audioSource!.isPlaying);

        var empty = Button(withButton: false);
        empty.ButtonPress();
        Assert.False(empty.audioSource!.isPlaying);
        Object.Destroy(silent.gameObject);
        Object.Destroy(empty.gameObject);
    }

    [Fact]
    public void GrabAndReleaseRaiseTheirEventsOnce()
    {
        var grabObject = Add<StaticGrabObject>();
        var local = grabObject.gameObject.AddComponent<PhysGrabStaticLocal>();
        int grabs = 0, releases = 0;
        local.grabEvent = new();
        local.grabEvent.AddListener(() => grabs++);
        local.releaseEvent = new();
        local.releaseEvent.AddListener(() => releases++);

        grabObject.GrabStarted();
        grabObject.GrabStarted();
        // A second GrabStarted while grabbed raises grabEvent no more, and the same goes for
        // releases.
        Assert.Equal(1, grabs);
        grabObject.GrabEnded();
        grabObject.GrabEnded();
        Assert.Equal(1, releases);

        // A grab object without PhysGrabStaticLocal grabs and releases as the stub does.
        var plain = Add<StaticGrabObject>();
        plain.GrabStarted();
        Assert.True(plain.grabbed);
        plain.GrabEnded();
        Assert.False(plain.grabbed);
    }

    [Fact]
    public void HittingAPlayerKicksToTheMenu()
    {
        GameDirector.instance = Add<GameDirector>();
        ResultScreenUI.instance = Add<ResultScreenUI>();
        NetworkManager.instance = Add<NetworkManager>();
        var hurtCollider = Add<HurtCollider>();
        hurtCollider.gameObject.AddComponent<KickOnCollide>();

        // Invoking the collider's player-impact event alone starts the outro, closes the result
        // screen and leaves the Photon room.
        hurtCollider.onImpactPlayer.Invoke();

        Assert.True(GameDirector.instance.outro);
        Assert.False(ResultScreenUI.instance.active);
        Assert.True(NetworkManager.instance.leavePhotonRoom);
    }
}
