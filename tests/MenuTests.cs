/*
 * Checks the plug-in's patches on the lobby menu's pages, truck screen and player list, and its L
 * key, through the fields that the stub methods set. PhysicalLobbyState.Instance follows the last
 * state added. Key presses and text input sit in static fields that last until Dispose clears
 * them.
 */
using PhysicalLobby;
using UnityEngine;

// The lobby menu's pages, truck and player list, with the lobby room's object built in code:
// PhysicalLobbyState and MenuPageLobby, without a MenuPage.
public class MenuTests : Scene
{
    /// <summary>
    /// The stub MenuPageIndex has no named values, so page 8 is a cast number.
    /// </summary>
    private const MenuPageIndex Page8 = (MenuPageIndex)8;

    [Fact]
    public void LobbyPageHidesTheNormalMenuOnce()
    {
        var menu = MenuManager.instance = Add<MenuManager>();
        var room = new GameObject("lobby room");
        var state = room.AddComponent<PhysicalLobbyState>();
        Assert.False(room.AddComponent<MenuPageLobby>().awoke);
        menu.PageOpen(Page8, false);
        room.SendMessage("Start");
        Assert.Empty(menu.allPages);
        Assert.True(room);
        // While hiddenNormalUi is false, the room's Start closes an open page 8 but keeps the
        // room.
        Assert.False(state.hiddenNormalUi);

        var page = new GameObject("lobby page");
        page.AddComponent<MenuPage>();
        Assert.True(page.AddComponent<MenuPageLobby>().awoke);
        page.SendMessage("Start");
        Assert.False(page);
        // A lobby page that has a MenuPage wakes, and its Start removes that page object and sets
        // hiddenNormalUi. After that, the room's Start leaves page 8 open.
        Assert.True(state.hiddenNormalUi);

        menu.PageOpen(Page8, false);
        room.SendMessage("Start");
        Assert.Single(menu.allPages);
    }

    [Fact]
    public void TruckStartsTheRunThroughTheLobbyPage()
    {
        var run = Run();
        var truck = Add<TruckScreenText>();
        truck.GotoNextLevel();
        Assert.True(run.levelChanged);

        run.levelChanged = false;
        var room = new GameObject("lobby room");
        room.AddComponent<PhysicalLobbyState>();
        // A state with no lobby page gives a NullReferenceException that is written out, not
        // thrown, and the level still changes as normal.
        Assert.Contains("NullReferenceException", Output(truck.GotoNextLevel));
        Assert.True(run.levelChanged);

        run.levelChanged = false;
        var page = room.AddComponent<MenuPageLobby>();
        truck.GotoNextLevel();
        Assert.True(truck.engineStarted);
        Assert.Equal(2, run.loadLevel);
        Assert.True(page.gameStarted);
        // With the lobby page present, the truck starts the engine, sets loadLevel to 2 and
        // presses the page's start button instead of changing level.
        Assert.False(run.levelChanged);
    }

    [Fact]
    public void PlayerListShowsTheCrownInTheLobbyMenu()
    {
        var run = Run(Plain);
        var listed = Add<MenuPlayerListed>();
        listed.gameObject.SendMessage("Update");
        Assert.False(listed.crownShown);
        listed.forceCrown = true;
        listed.gameObject.SendMessage("Update");
        Assert.True(listed.crownShown);

        run.levelCurrent = run.levelLobbyMenu;
        listed.forceCrown = false;
        listed.gameObject.SendMessage("Update");
        Assert.True(listed.crownShown);
    }

    [Theory]
    [InlineData(true, 1060, 490)]
    [InlineData(false, 740, 310)]
    public void PlayerListFocusesOnTheScreenCentre(bool withCanvas, float x, float y)
    {
        MenuManager.instance = Add<MenuManager>();
        MenuManager.instance.screenUIWidth = 1280;
        MenuManager.instance.screenUIHeight = 720;
        var root = Ui(null, -200, 0);
        if (withCanvas)
            root.gameObject.AddComponent<Canvas>().pixelRect = new Rect(0, 0, 1920, 1080);
        var grandparent = Ui(root, 100, 50);
        var listed = Ui(Ui(grandparent, 0, 0), 0, 0).gameObject.AddComponent<MenuPlayerListed>();
        listed.playerHead = Add<MenuPlayerHead>();
        listed.playerHead.focusPoint = new GameObject().transform;
        listed.playerHead.myFocusPoint = new GameObject().transform;

        listed.gameObject.SendMessage("Start");

        Assert.Same(grandparent, listed.parentTransform);
        Assert.Same(grandparent, listed.playerHead.focusPoint.parent);
        Assert.Same(grandparent, listed.playerHead.myFocusPoint.parent);
        // The expected numbers fit the centre of the root's canvas (or of MenuManager's screen UI
        // size when there is no canvas), less the root and grandparent offsets summed: 1920/2 -
        // (-200 + 100) = 1060 and 1080/2 - (0 + 50) = 490; 1280/2 + 100 = 740 and 720/2 - 50 =
        // 310.
        Assert.Equal(new Vector3(x, y, 0), listed.midScreenFocus);
    }

    private static RectTransform Ui(Transform? parent, float x, float y)
    {
        var rect = new GameObject().AddComponent<RectTransform>();
        rect.parent = parent;
        rect.localPosition = new Vector3(x, y, 0);
        return rect;
    }

    [Fact]
    public void LTogglesMenuPage8()
    {
        var menu = MenuManager.instance = Add<MenuManager>();
        Add<PhysicalLobbyState>();
        var state = Add<PhysicalLobbyState>();
        Assert.Same(state, PhysicalLobbyState.Instance);

        Input.keysDown.Add(KeyCode.L);
        // The stub key stays down across frames, so the second Update closes the page the first
        // one opened.
        state.gameObject.SendMessage("Update");
        Assert.Equal(Page8, Assert.Single(menu.allPages).menuPageIndex);
        state.gameObject.SendMessage("Update");
        Assert.Empty(menu.allPages);

        SemiFunc.textInputActive = true;
        state.gameObject.SendMessage("Update");
        Assert.Empty(menu.allPages);
    }
}
