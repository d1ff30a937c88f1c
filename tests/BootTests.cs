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
    }
}
