/*
 * Checks the board rules on the small maps in TestMaps: matches and their score, swaps that play
 * back, line and cross bonuses, row shifts, idle hints, stalemate shuffles, win and lose when the
 * board settles, and blocked cells. Load enters the room, switches on the round's root, loads the
 * map and waits for Play. Hiding waits for the first resolved match and returns the items being
 * hidden. Settle, from GameTest, waits until nothing moves or hides, which the tests need before
 * they read the refilled board.
 */
using System.Collections.Generic;
using System.Linq;
using Match3;
using Room;
using UnityEngine;
using Xunit;

/// <summary>
/// The board through Match3_Manager.LoadMap and Match3_Field, on the small maps in tests/Maps
/// (rows of fixed types; refills come from types that cannot match the fixed ones).
/// </summary>
public class Match3Tests : GameTest
{
    static Match3_Field Field { get { return Match3_Field.Instance; } }
    static Match3_Manager Manager { get { return Match3_Manager.Instance; } }
    /// <summary>
    /// First throws when no cell has these coordinates.
    /// </summary>
    static Match3_Cell Cell(int x, int y) { return Field.listCells.First(c => c.X == x && c.Y == y); }
    static Match3_Item Item(int x, int y) { return Cell(x, y).Item; }
    static bool Idle() { return Match3_Item.MovingItemsCount == 0 && Match3_Item.HidingItemsCount == 0; }
    /// <summary>
    /// The number of matching moves the board counts for a cell; 0 means no swap from it can match.
    /// </summary>
    static int Moves(Match3_Cell cell) { return Match3_Item.CheckMovingCountWithMatch3Execute(cell, true); }

    static void Load(string map)
    {
        EnterRoom();
        Match3Mode().LoadMap("TestMaps/" + map);
        // Waits up to 10 s of game time for the intro to end.
        Assert.True(PlayerLoop.RunUntil(() => Manager.GameState == Match3_GameState.Play, 10));
    }

    /// <summary>Runs until something hides (the match resolved), then gives the hiding items.</summary>
    static List<Match3_Item> Hiding()
    {
        // Fails after 2 s without a hide, so a swap that never resolves is caught here.
        Assert.True(PlayerLoop.RunUntil(() => Match3_Item.HidingItemsCount > 0, 2));
        return PlayerLoop.FindAll<Match3_Item>().Where(i => i.isHideCoroutineWorking).ToList();
    }


    [Fact]
    public void DragThatLinesUpThreeHidesThemScores60AndRefillsTheColumn()
    {
        Load("Swap3");
        Match3_Item a = Item(1, 2), top = Item(0, 3);
        // Dragging (1,2) left by 40 puts it at (0,2), under the two items below it in column 0.
        Match3_Item[] three = { Item(0, 0), Item(0, 1), a };
        int moved = 0;
        Match3_Item.OnMoved += i => moved++;
        Messages.Send(a, "OnPress", true);
        Messages.Send(a, "OnDrag", new Vector2(-40, 0));
        Messages.Send(a, "OnPress", false);

        // Three items hide at 20 points each, which gives 60; one move is reported and the step
        // count drops from 9 to 8.
        Assert.Equal(3, Hiding().Count);
        Assert.All(three, i => Assert.True(i.isHideCoroutineWorking));
        Assert.Equal(60, Manager.Score);
        Assert.Equal(1, moved);
        Assert.Equal(8, Manager.Steps);
        Settle();
        // With three cells cleared below it, the top item at (0,3) falls three rows to (0,0), and
        // refills fill the column above it.
        Assert.Same(top, Item(0, 0));
        Assert.All(new[] { 0, 1, 2, 3 }, y => Assert.True(Match3_Cell.isValidAndCanMoving(Cell(0, y))));
        Assert.Equal(0, Match3_Item.MovingItemsCount);
        Assert.Equal(0, Match3_Item.HidingItemsCount);
    }

    [Fact]
    public void SwapWithoutMatchGoesBackAndSpendsNoStep()
    {
        Load("Swap3");
        Match3_Item a = Item(2, 0), b = Item(2, 1);
        bool? result = null;
        Match3_Item.OnChangeItems += (x, y, ok) => result = ok;
        // Swapping (2,0) up with (2,1) makes no match, so TrySwap returns false and OnChangeItems
        // reports false.
        Assert.False(a.TrySwap(Match3_Direction.Top));
        Assert.Equal(false, result);
        // Both items still animate there and back, so two items are moving.
        Assert.Equal(2, Match3_Item.MovingItemsCount);
        Settle();
        Assert.Same(a, Item(2, 0));
        Assert.Same(b, Item(2, 1));
        Assert.Equal(Cell(2, 0).transform.localPosition, a.transform.localPosition);
        // The swap that played back costs no step and no score.
        Assert.Equal(9, Manager.Steps);
        Assert.Equal(0, Manager.Score);
    }

    [Fact]
    public void FourInALineLeaveALineBonusThatClearsItsRowAndCountsForItsTask()
    {
        Load("LineBonus");
        Match3_TaskItemStep task = Find<Match3_TaskItemStep>();
        Match3_Item bonus = Item(2, 1);
        // Swapping (2,1) down makes a run of four: three items hide and the swapped item stays as
        // a horizontal line bonus.
        Assert.True(bonus.TrySwap(Match3_Direction.Bottom));
        Assert.Equal(3, Hiding().Count);
        Assert.Equal(Match3_Item_Bonus.HorizontalLine, bonus.bonus);
        Assert.False(bonus.isHideCoroutineWorking);
        Settle();
        Assert.Equal(1, task.needCount); // plain firsts do not count for a task that checks the bonus
        Assert.Same(bonus, Item(2, 0));

        // Captured before the swap, because Item(1,1) drops into row 0 when (1,0) swaps up.
        Match3_Item[] row = { Item(0, 0), Item(1, 1), bonus, Item(3, 0) };
        Assert.True(Item(1, 0).TrySwap(Match3_Direction.Top));
        Hiding();
        Assert.All(row, i => Assert.True(i.isHideCoroutineWorking));
        // 60 from the first match, then 20, 20, 50 and 20 for the row items, with 50 for the line
        // bonus: 170 in all.
        Assert.Equal(60 + 20 + 20 + 50 + 20, Manager.Score);
        Settle();
        Assert.True(task.IsDone());
    }

    [Fact]
    public void MoveRowShiftsTheRowAndResolvesItsMatch()
    {
        Load("MoveRow");
        Match3_Item two = Item(2, 0);
        Match3_Item[] ones = { Item(0, 0), Item(1, 0), Item(3, 0) };
        // Shifting row 0 right by one moves the item at (2,0) to (3,0) and spends a step, 9 to 8.
        Field.MoveRow(0, Match3_Direction.Right, 1);
        Assert.Equal(8, Manager.Steps);
        Assert.Equal(3, two.currentCell.X);
        // listCells stays in row-major order on this 4-wide map, so cell (x, y) is at index y*4+x
        // after the shift.
        Assert.All(Field.listCells, c => Assert.Equal(c.Y * 4 + c.X, Field.listCells.IndexOf(c)));
        Assert.All(ones, i => Assert.True(i.isHideCoroutineWorking));
        Assert.Equal(60, Manager.Score);
        Settle();
        Assert.All(Field.listCells, c => Assert.True(Match3_Cell.isValidAndHaveItem(c)));
    }

    [Fact]
    public void HintAfterFiveIdleSecondsShowsAnItemWithACountedMove()
    {
        Load("Hint");
        // Exactly two cells have a counted move, one each.
        Assert.Equal(new[] { 1, 1 }, new[] { Cell(0, 0), Cell(0, 1) }.Select(Moves));
        Assert.Equal(2, Field.listCells.Sum(Moves));
        // At 4.5 idle seconds no item pulses yet; within the next 1.5 s exactly one does.
        PlayerLoop.RunFor(4.5f);
        // An item pulses when any of its sprites, including inactive ones, is scaled above 1.001.
        System.Func<Match3_Item, bool> pulsing = i => i.GetComponentsInChildren<UISprite>(true).Any(s => s.transform.localScale.x > 1.001f);
        Assert.DoesNotContain(PlayerLoop.FindAll<Match3_Item>(), i => pulsing(i));
        Assert.True(PlayerLoop.RunUntil(() => PlayerLoop.FindAll<Match3_Item>().Any(pulsing), 1.5f));
        Match3_Item hinted = PlayerLoop.FindAll<Match3_Item>().Single(pulsing);
        // The hinted item is on a cell that has a counted move.
        Assert.True(Moves(hinted.currentCell) > 0);
    }

    [Fact]
    public void StalemateIsShuffledUntilACountedMoveExists()
    {
        EnterRoom();
        Match3Mode().LoadMap("TestMaps/Stalemate");
        // Checked before the intro runs: the map as loaded has no matching move at all.
        Assert.All(Field.listCells, c => Assert.Equal(0, Moves(c)));
        // Maps each item to its starting cell, so moved items can be found after the shuffle.
        Dictionary<Match3_Item, Match3_Cell> before = Field.listCells.ToDictionary(c => c.Item, c => c);
        Assert.True(PlayerLoop.RunUntil(() => Manager.GameState == Match3_GameState.Play, 10));
        Settle();
        Assert.Contains(before, p => p.Key.currentCell != p.Value);
        Assert.True(Field.listCells.Sum(Moves) > 0);
        // The shuffle spends no step.
        Assert.Equal(9, Manager.Steps);
    }

    [Fact]
    public void DoneTasksWinWhenTheBoardSettles()
    {
        Load("Round");
        // Setting the sprite set to Food makes the win reward show up in CurrentFood.
        GameManager.SpriteSet = Match3_Item_Sprite_Set.Food;
        float food = GameManager.Instance.CurrentFood;
        Assert.True(Item(2, 1).TrySwap(Match3_Direction.Top));
        Hiding();
        // Steps are already 0 while the state is still Play; the round ends only once the board
        // settles.
        Assert.Equal(0, Manager.Steps); // the last step: win is tested before lose
        Assert.Equal(Match3_GameState.Play, Manager.GameState);
        // The Win popup is not asserted: WinPopup.ShowPopup (WinPopup.cs:110) throws on the
        // scene's Post button, which has no BoxCollider, and hides the popup again.
        Assert.True(PlayerLoop.RunUntil(() => Manager.GameState == Match3_GameState.Dead, 5));
        // A win adds 0.5 food, capped at 1, compared to 3 decimal places; 0.7 becomes 1.
        Assert.Equal(Mathf.Min(1f, food + 0.5f), GameManager.Instance.CurrentFood, 3);
        PlayerLoop.RunFor(1);
        // The win must not also show the lose popup.
        Assert.False(Find<LosePopup>().isVisible);
    }

    [Fact]
    public void SpentStepsLoseWhenTheBoardSettles()
    {
        Load("Round");
        // This last step completes no task, so the round is lost once the board settles.
        Assert.True(Item(2, 0).TrySwap(Match3_Direction.Right));
        Hiding();
        Assert.Equal(0, Manager.Steps);
        Assert.Equal(Match3_GameState.Play, Manager.GameState);
        Assert.True(PlayerLoop.RunUntil(() => Find<LosePopup>().isVisible, 5));
        Assert.Equal(Match3_GameState.Dead, Manager.GameState);
        // Only the lose popup shows.
        Assert.False(Find<WinPopup>().isVisible);
    }

    // The rules the jobs rest on.

    [Fact]
    public void RowAndColumnTogetherGiveTheCross()
    {
        Load("Cross");
        Match3_Item corner = Item(0, 1);
        // Swapping (0,1) right finishes a row and a column that meet there: four items hide, 4 ×
        // 20 = 80, and the corner item becomes the cross bonus.
        Assert.True(corner.TrySwap(Match3_Direction.Right));
        Assert.Equal(4, Hiding().Count);
        Assert.Equal(Match3_Item_Bonus.HorizontalVerticalLines, corner.bonus);
        Assert.Equal(80, Manager.Score);
    }

    [Fact]
    public void LineBonusInAFourUpgradesToTheCrossAndFires()
    {
        Load("Upgrade");
        Match3_Item line = Item(1, 1);
        // A line bonus swapped into a new match is upgraded to the cross and marked to detonate,
        // then hides when it fires.
        Assert.True(line.TrySwap(Match3_Direction.Left));
        Assert.Equal(3, Hiding().Count);
        Assert.Equal(Match3_Item_Bonus.HorizontalVerticalLines, line.bonus);
        Assert.True(line.isDetonate);
        Assert.True(PlayerLoop.RunUntil(() => line.isHideCoroutineWorking, 5));
    }

    [Fact]
    public void LineThroughADetonatorClearsEveryItemOfTheMapsColour()
    {
        Load("Detonator");
        Match3_Item detonator = Item(3, 0);
        // The match's line runs through the detonator at (3,0) and sets it off.
        Assert.True(Item(2, 0).TrySwap(Match3_Direction.Top));
        Hiding();
        Assert.True(detonator.isDetonate);
        Assert.True(PlayerLoop.RunUntil(() => detonator.isHideCoroutineWorking, 5));
        List<Match3_Item> onBoard = Field.listCells.Where(c => c.Item != null && c.Item != detonator).Select(c => c.Item).ToList();
        // At least one Third item is asserted first, so the check that follows cannot pass on an
        // empty set.
        Assert.Contains(onBoard, i => i.type == Match3_Item_Type.Third);
        // Every other item hides exactly when it is of type Third.
        Assert.All(onBoard, i => Assert.Equal(i.type == Match3_Item_Type.Third, i.isHideCoroutineWorking));
    }

    [Fact]
    public void NeighbourMatchHitsBoxAndIceOnceButNotChain()
    {
        Load("Blocks");
        Assert.True(Item(2, 0).TrySwap(Match3_Direction.Left));
        Assert.Equal(3, Hiding().Count);
        // A box next to the match loses one level, down to 1, and is not removed.
        Assert.Equal(Match3_Cell_Block.Box, Cell(0, 0).block);
        Assert.Equal(1, Cell(0, 0).blockLevel);
        // The block at (2,1) is cleared while its item stays on the board.
        Assert.Equal(Match3_Cell_Block.Null, Cell(2, 1).block);
        Assert.False(Cell(2, 1).Item.isHideCoroutineWorking);
        // The chain at (0,2) is untouched by the neighbouring match.
        Assert.Equal(Match3_Cell_Block.Chain, Cell(0, 2).block);
    }

    [Fact]
    public void ChainedItemMatchesButDoesNotMove()
    {
        Load("Chain");
        Match3_Item chained = Item(0, 0);
        // A chained item has no counted move, so it cannot be swapped and no item starts moving.
        Assert.Equal(0, Moves(Cell(0, 0)));
        Assert.Equal(2, Moves(Cell(1, 0)));
        Assert.False(chained.TrySwap(Match3_Direction.Right));
        Assert.Equal(0, Match3_Item.MovingItemsCount);
        Assert.True(Item(1, 0).TrySwap(Match3_Direction.Top));
        // The chained item counts toward the match, so only two items hide: it stays in place, and
        // the match breaks its chain.
        Assert.Equal(2, Hiding().Count);
        Assert.Same(chained, Item(0, 0));
        Assert.False(chained.isHideCoroutineWorking);
        Assert.Equal(Match3_Cell_Block.Null, Cell(0, 0).block);
    }

    [Fact]
    public void ANewMapClearsTheLastOnesArrowsAndTheSceneHoldsOnlyTheBoardsCells()
    {
        EnterRoom();
        Match3Mode().LoadMap("Match3/Maps/Map2");
        PlayerLoop.Frame();
        // Map2 creates two arrow buttons.
        Assert.Equal(2, PlayerLoop.FindAll<Match3_ButtonArrow>().Count());
        Manager.LoadMap("Match3/Maps/Map1");
        // A destroyed object disappears only after the frame, so one frame runs before the count.
        PlayerLoop.Frame();
        Assert.Empty(PlayerLoop.FindAll<Match3_ButtonArrow>());
        Assert.Equal(Field.listCells, PlayerLoop.FindAll<Match3_Cell>()); // no prefab template among them
    }

    [Fact]
    public void AFourRunThroughAChainBreaksTheChainAndKeepsTheItem()
    {
        Load("ChainRun");
        Match3_Item chained = Item(0, 0);
        Assert.True(Item(2, 1).TrySwap(Match3_Direction.Bottom));
        // A run through the chained item hides only the two free items; the chain breaks, and that
        // completes the map's block task.
        Assert.Equal(2, Hiding().Count);
        Assert.Same(chained, Item(0, 0));
        Assert.False(chained.isHideCoroutineWorking);
        Assert.Equal(Match3_Cell_Block.Null, Cell(0, 0).block);
        Assert.True(Find<Match3_TaskCellBlockStep>().IsDone());
    }

    [Fact]
    public void PlantSpreadsToANeighbourAfterAMoveThatSparesIt()
    {
        Load("Plant");
        // The move does not touch the plant, so afterwards it spreads to one neighbour, either
        // (1,3) or (0,2), and the count becomes 2.
        Assert.True(Item(2, 1).TrySwap(Match3_Direction.Right));
        Hiding();
        Settle();
        Assert.Equal(2, Field.GetItemsWithBlockCount(Match3_Cell_Block.Plant));
        Assert.True(Cell(1, 3).block == Match3_Cell_Block.Plant || Cell(0, 2).block == Match3_Cell_Block.Plant);
    }

    [Fact]
    public void LastStepSpentOnAShiftWithoutMatchLoses()
    {
        Load("LastStepShift");
        // A shift that makes no match still spends the last step, and the round is lost.
        Field.MoveRow(0, Match3_Direction.Left, 1);
        Assert.Equal(0, Manager.Steps);
        Assert.True(PlayerLoop.RunUntil(() => Find<LosePopup>().isVisible, 3));
    }
}
