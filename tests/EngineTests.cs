/*
 * Drives the game's own MonoBehaviours through the test player loop and checks engine behaviour
 * the game relies on. PlayerPrefs must survive a scene reload, LoadScene must destroy scene
 * objects while NetManager lives on, a popup's show and hide events must wait for its tween, and a
 * round's intro must hold Play back. Time only advances when a test calls PlayerLoop.Frame, RunFor
 * or RunUntil.
 */
using System.Linq;
using Match3;
using Room;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The engine and NGUI stand-ins run the game's code as Unity would.</summary>
public class EngineTests : GameTest
{
    [Fact]
    public void MusicButtonFlipsThePrefAndTheSpriteAndKeepsItAfterReload()
    {
        Boot();
        MainMenuManager menu = Find<MainMenuManager>();
        // _buttonMusic is private, so it is read by reflection; its sprite name is the visible
        // on/off state.
        UIButton music = Field<UIButton>(menu, "_buttonMusic");
        Assert.Equal("ButtonMusicOn", music.normalSprite);

        menu.ClickButtonMusic();
        // The fallback of 1 means a pref that is still unset would count as on, so 0 proves the
        // click wrote it.
        Assert.Equal(0, PlayerPrefs.GetInt("Music", 1));
        Assert.Equal("ButtonMusicOff", music.normalSprite);

        // A reloaded scene builds a new menu, so the old reference is stale; the Off sprite on the
        // new button shows the pref was read back at start.
        SceneManager.LoadScene("MainMenu");
        PlayerLoop.Frame();
        menu = Find<MainMenuManager>();
        music = Field<UIButton>(menu, "_buttonMusic");
        Assert.Equal("ButtonMusicOff", music.normalSprite);
        menu.ClickButtonMusic();
        Assert.Equal("ButtonMusicOn", music.normalSprite);
    }

    [Fact]
    public void LoadSceneDestroysTheMenuAndKeepsNetManager()
    {
        Boot();
        MainMenuManager menu = Find<MainMenuManager>();
        NetManager net = NetManager.Instance;
        menu.ClickButtonPlay();
        PlayerLoop.Frame();
        // Unity's overloaded == makes a destroyed object compare equal to null.
        Assert.True(menu == null);
        Assert.False(net == null);
        Assert.Equal("Tutorial_1", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void PopupShowsAfterItsTweenAndHidesAgain()
    {
        EnterRoom();
        SettingsManager settings = Find<SettingsManager>();
        bool shown = false, hidden = false;
        settings.OnManagerShow += m => shown = true;
        settings.OnManagerHide += m => hidden = true;
        settings.ShowPopup(0);
        // The show tween ends between 0.7 s and 0.9 s of game time, and OnManagerShow fires only
        // after it ends.
        PlayerLoop.RunFor(0.7f);
        Assert.False(shown);
        PlayerLoop.RunFor(0.2f);
        Assert.True(shown);
        Assert.True(settings.isVisible);
        settings.HidePopup();
        PlayerLoop.RunFor(0.7f);
        Assert.True(hidden);
        Assert.False(settings.isVisible);
    }

    [Fact]
    public void RoundIntroWaitsItsSecondsBeforePlay()
    {
        EnterRoom();
        Match3_Manager manager = Find<Match3_Manager>();
        Match3Mode().LoadMap("Match3/Maps/Map1");
        PlayerLoop.RunFor(0.4f);
        // At 0.4 s the intro is still running; Play comes only after more than two seconds of game
        // time.
        Assert.NotEqual(Match3_GameState.Play, manager.GameState);
        Assert.True(PlayerLoop.RunUntil(() => manager.GameState == Match3_GameState.Play, 10));
        Assert.True(Time.time > 2f);
    }
}
