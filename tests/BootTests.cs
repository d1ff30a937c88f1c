using System.Linq;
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
        UIButton play = (UIButton)typeof(MainMenuManager).GetField("_buttonPlay", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(PlayerLoop.FindAll<MainMenuManager>().First());

        PlayerLoop.Frame();
        Assert.True(NetManager.Instance.isCoroutineLoadWorking);
        Assert.False(play.isEnabled);
        PlayerLoop.RunFor(0.5f);
        Assert.True(play.isEnabled);
    }
}
