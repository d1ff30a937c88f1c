/*
 * Checks how the room scene hosts the hero and the match-3 rounds. It covers creating the hero
 * from its prefab, Education rounds stepping through a level's map list, a needs round started
 * from the HUD, popup layering, and leaving a round with Back. Rounds are started through HUD
 * commands or GameManager.LoadMatch3, awaited with RunUntil on the Play state, and ended at once
 * with Win.
 */
using System.Linq;
using Match3;
using Room;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The room: the hero, needs rounds and Education rounds, as the room scene joins them.</summary>
public class RoomTests : GameTest
{
    [Fact]
    public void HeroPrefabGivesALiveHero()
    {
        EnterRoom();
        // The existing hero is destroyed and a frame is run first, so that Instance afterwards can
        // only be the new object. Same then checks that it took the singleton and the given
        // parent.
        HeroBase.DestroyInstance();
        PlayerLoop.Frame();
        HeroBase hero = MiniGameHelper.InstanceObject<HeroBase>("Room/Prefabs/Toma1", RoomObject.Instance.transform);
        Assert.IsType<HeroToma1>(hero);
        Assert.Same(hero, HeroBase.Instance);
        Assert.Same(RoomObject.Instance.transform, hero.transform.parent);
        // A prefab path that does not exist yields null.
        Assert.Null(MiniGameHelper.InstanceObject<HeroBase>("Room/Prefabs/Nothing"));
    }

    [Fact]
    public void EducationWinMovesToTheNextLevelUpMap()
    {
        EnterRoom();
        GameManager.Instance.LoadMatch3(Match3_Item_Sprite_Set.Education);
        LevelData level = GameManager.Instance.experience.GetLevelData(1);
        // The map path joins the level's path with the first entry of its level-up game list.
        // After a win, the next load uses the second entry.
        Assert.Equal(level.path + level.listLevelUpGames[0], GameManager.Instance.CurrentMapPath);
        Assert.True(PlayerLoop.RunUntil(() => Match3_Manager.Instance.GameState == Match3_GameState.Play, 10));
        int experience = GameManager.Instance.CurrentExperience;
        Match3_Manager.Instance.Win();
        Assert.True(GameManager.Instance.CurrentExperience > experience);
        WinPopup win = Find<WinPopup>();
        UIWidget bar = Field<UIProgressBar>(win, "_progressExperience").foregroundWidget;
        Color color = bar.color;
        Assert.True(PlayerLoop.RunUntil(() => win.isVisible, 5));
        PlayerLoop.RunFor(1f); // Next while the bar still fills and flashes
        win.ClickButtonNext();
        PlayerLoop.RunFor(1f);
        // Pressing Next mid-animation must return the bar to its starting color with every color
        // tween on it stopped.
        Assert.Equal(color, bar.color);
        Assert.DoesNotContain(bar.GetComponents<TweenColor>(), t => t.enabled);
        GameManager.Instance.LoadMatch3(Match3_Item_Sprite_Set.Education);
        Assert.Equal(level.path + level.listLevelUpGames[1], GameManager.Instance.CurrentMapPath);
    }

    [Fact]
    public void NeedsRoundFromTheHudLoadsAndAWinRefillsFood()
    {
        EnterRoom();
        float food = GameManager.Instance.CurrentFood;
        Run("call NeedsHUDManager.ClickButtonPlayMatch3Food");
        StartGamePopup popup = Find<StartGamePopup>();
        Assert.True(PlayerLoop.RunUntil(() => popup.isVisible, 3));
        Run("call StartGamePopup.ClickButtonOK");
        Assert.True(PlayerLoop.RunUntil(() => Match3_Manager.Instance.GameState == Match3_GameState.Play, 10));
        Assert.Contains("Match3_Field/rootTasks/", Run("show"));
        Match3_Manager.Instance.Win();
        // A food win adds 0.5 to food, clamped to 1.
        Assert.Equal(Mathf.Clamp01(food + 0.5f), GameManager.Instance.CurrentFood, 3);
    }

    [Fact]
    public void APopupQueuedUnderAnOpenLayerShowsOnceItClosesAndAMessageNeedsOnlyALayer()
    {
        EnterRoom();
        // The message on layer 1 shows first. The start popup queued on layer 0 stays hidden until
        // OK closes the message.
        RoomManager.Instance.ShowPopup(PopupType.Message, 1, new object[] { "", new MessageManager.MessageButtonSettings(true, "OK") });
        MessageManager message = Message();
        RoomManager.Instance.ShowPopup(PopupType.StartGame, 0, new object[] { Match3_Item_Sprite_Set.Food });
        PlayerLoop.RunFor(1f);
        Assert.False(Find<StartGamePopup>().isVisible);
        message.ClickButtonOk();
        Shown<StartGamePopup>();

        // A message given no arguments still opens, with an empty text label.
        RoomManager.Instance.ShowPopup(PopupType.Message, 1);
        Assert.Equal("", Field<UILabel>(Message(), "_labelText").text);
    }

    [Fact]
    public void BackLeavesTheRoundForTheRoom()
    {
        EnterRoom();
        GameManager.Instance.LoadMatch3(Match3_Item_Sprite_Set.Smile);
        Assert.True(RoomManager.Instance.rootMatch3.gameObject.activeSelf);
        Assert.True(PlayerLoop.RunUntil(() => Match3_Manager.Instance.GameState == Match3_GameState.Play, 10));
        float smile = GameManager.Instance.CurrentSmile;
        Run("call Match3_Manager.ClickButtonBack");
        // Back ends the round as Dead, hides the match-3 root and leaves smile unchanged, so an
        // abandoned round neither pays nor costs.
        Assert.Equal(Match3_GameState.Dead, Match3_Manager.Instance.GameState);
        Assert.False(RoomManager.Instance.rootMatch3.gameObject.activeSelf);
        Assert.Equal(smile, GameManager.Instance.CurrentSmile);
        Assert.DoesNotContain("Match3_", Run("show")); // no step count or task over the room
    }
}
