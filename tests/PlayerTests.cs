/*
 * Plays the game as a typed session would. Run passes commands that call a button method on a
 * named scene object, advance simulated time with wait, or list labels with show, and returns the
 * reply text. The first test takes one player from the menu through a tutorial skip into a food
 * round, scores by shifting rows, quits, and boots again. The second checks the replies to
 * mistakes and reaches a field cell by its coordinates.
 */
using System.Linq;
using Match3;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>A typed session through the Player's scene table, as a user plays.</summary>
public class PlayerTests : GameTest
{
    [Fact]
    public void TypedSessionPlaysFromTheMenuToARoundAndSavesOnQuit()
    {
        Boot();
        Run("call MainMenuManager.ClickButtonPlay");
        Run("wait 0.5");
        Assert.Equal("Tutorial_1", SceneManager.GetActiveScene().name);
        Run("call Tutorial_1_Manager.ClickButtonSkipTutorial");
        Run("wait 1");
        Assert.Equal("Match3_Room", SceneManager.GetActiveScene().name);
        Assert.Contains("TopPanelManager/_labelCoins: 500", Run("show"));

        Run("call NeedsHUDManager.ClickButtonPlayMatch3Food");
        Run("wait 1");
        Run("call StartGamePopup.ClickButtonOK");
        Run("wait 3");
        Assert.Contains("Match3_Field/rootTasks/", Run("show"));
        // Each row is shifted left once until a shift scores. The loop stops at the first scoring
        // move, and the assert after it fails if no row made a match.
        for (int row = 0; row < Match3_Field.Instance.RowCount && Match3_Manager.Instance.Score == 0; row++)
        {
            Run("call Match3_Field.MoveRow " + row + " Left 1");
            Run("wait 2");
        }
        Assert.True(Match3_Manager.Instance.Score > 0);

        Run("quit");
        Assert.True(PlayerLoop.quitRequested);
        Assert.True(DataLoader.LoadLocalProgress(out ProgressData saved));
        Assert.True(saved.tutorial1Finished);

        // The second boot relies on the progress saved by quit surviving Reset, which is what
        // sends Play straight to the room past the tutorial.
        PlayerLoop.Reset();
        Boot();
        Run("call MainMenuManager.ClickButtonPlay");
        Run("wait 0.5");
        Assert.Equal("Match3_Room", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void CallReachesTheChosenObjectAndMistakesAreAnswered()
    {
        Boot();
        Assert.StartsWith("Unknown command", Run("jump"));
        Assert.StartsWith("No method", Run("call MainMenuManager.ClickButtonNothing"));
        Assert.StartsWith("No live", Run("call StartGamePopup.ClickButtonOK"));

        Run("call MainMenuManager.ClickButtonPlay");
        Run("wait 0.1");
        Run("call Tutorial_1_Manager.ClickButtonStartTutorial");
        Run("call Tutorial_1_Manager.ClickButtonFood");
        Run("wait 0.1");
        // The cell at X=9 has no live object, while cell 3,3 swaps left and the call's bool result
        // comes back as the text True.
        Assert.StartsWith("No live", Run("call Match3_Cell[X=9,Y=0].Item.TrySwap Left"));
        Assert.Equal("True", Run("call Match3_Cell[X=3,Y=3].Item.TrySwap Left"));
        Run("wait 1");
        Assert.Contains("_labelStep3: " + LocalizationManager.Instance.GetText("Tutorial_1_Text4"), Run("show"));
    }
}
