/*
 * Checks start-up. After Player.Boot and one frame, MainMenu is the active scene, and its play
 * button stays disabled while NetManager's load coroutine runs, until half a second of frames has
 * passed. With the server stopped before booting, no progress is recorded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void BootstrapSceneReachesMainMenu()
    {
        Player.Boot();
        PlayerLoop.Frame();
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        UIButton play = Field<UIButton>(Find<MainMenuManager>(), "_buttonPlay");

        PlayerLoop.Frame();
        Assert.True(NetManager.Instance.isCoroutineLoadWorking);
        Assert.False(play.isEnabled);
        PlayerLoop.RunFor(0.5f);
        Assert.True(play.isEnabled);
    }

    [Fact]
    public void AFailedProgressRequestIsNotTakenAsTheServersProgress()
    {
        server.Stop();
        Boot();
        Assert.Null(NetManager.Instance.currentProgress);
    }
}
