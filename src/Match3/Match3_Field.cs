/*
 * Runs a match-three board. Init builds cells, items, arrow buttons and task widgets from map
 * data, and the rest reacts to item events. After a move or a finished animation,
 * OnMovingItemsFinished calls CheckDirtyItems, which first refills empty cells through
 * CheckEmptyCells and FindItemForCell, then matches queued dirty items, upgrades bonuses and
 * explodes groups through ExplodeItem. Once nothing moves or hides, the tasks decide win or loss,
 * blocked cells spread or recolour, and a board with no possible move is shuffled. These steps
 * share the row-major cell list, the dirty-item queue, a pool of spent items and an idle timer for
 * the move hint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// Scene singleton. Init must run before the matching methods, because it creates listCells,
    /// listTasks and listTypes through ClearMap.
    /// </summary>
    public class Match3_Field : MonoBehaviour
    {
        public static Action<Match3_PlayerBonus> OnPlayerBonusUsed;

        [SerializeField]
        private UISprite spriteField;

        [SerializeField]
        private Transform rootCells;
        [SerializeField]
        private Transform rootItems;
        [SerializeField]
        private Transform rootArrows;
        [SerializeField]
        private Transform rootTasks;

        [SerializeField]
        private Match3_Cell prefabCell;
        [SerializeField]
        private Match3_Item prefabItem;
        [SerializeField]
        private Match3_ButtonArrow prefabArrow;

        /// <summary>
        /// Kept in row-major order: GetCell reads index y * columns + x, so Init expects the map
        /// data's cells in that order, and MoveRow writes rotated cells back into the same slots.
        /// </summary>
        public List<Match3_Cell> listCells;

        /// <summary>
        /// Items whose surroundings changed and must be tested for matches. It is created lazily,
        /// emptied by CheckDirtyItems, and refilled during the same pass by bonus items that are
        /// set to detonate later.
        /// </summary>
        private List<Match3_Item> listDirtyItems;
        /// <summary>
        /// Filled by CheckMovingCount with every item that has at least one move. ShowHelper picks
        /// a hint from it, so it reflects the last stalemate check.
        /// </summary>
        private List<Match3_Item> listCanMovingItems;
        /// <summary>
        /// Pool of spent items, parked off-screen by PutToPool. GetNewItem takes items back from
        /// the front of it, and OnItemDestroy drops any item whose object is destroyed.
        /// </summary>
        private List<Match3_Item> listDeadItems = new List<Match3_Item>();
        /// <summary>
        /// Item types allowed on this level. New colours, the detonator target and the coloring
        /// block draw from these through GetRandomType.
        /// </summary>
        private List<Match3_Item_Type> listTypes;
        /// <summary>
        /// Task widgets in creation order. The index of each task sets its vertical offset in the
        /// task column.
        /// </summary>
        private List<Match3_TaskBase> listTasks;
        /// <summary>
        /// Per column, how many new items CheckEmptyCells has already spawned above that column
        /// during the current pass.
        /// </summary>
        private Dictionary<int, int> listHeight = new Dictionary<int, int>();
        
        /// <summary>
        /// Placeholders until Init copies the map size.
        /// </summary>
        protected int _rowCount = 3;
        protected int _columnCount = 3;

        /// <summary>
        /// Assigned in Awake. The static GetRandomType reads listTypes through it.
        /// </summary>
        public static Match3_Field Instance { get; protected set; }
        public int RowCount { get { return _rowCount; } }
        public int ColumnCount { get { return _columnCount; } }
        /// <summary>
        /// Any positive value stops plants from spreading in the next CheckBlockCells, which then
        /// resets it to zero.
        /// </summary>
        public int PlantDestroyedLastStepCount { get; set; }
        
        /// <summary>
        /// Seconds of fixed time with nothing moving or hiding. It is reset only by HideHelper.
        /// </summary>
        private float _timeWithoutActivity = 0.0f;
        private bool _isHelpShowing = false;
        private Match3_Item _helpingItem;

        /// <summary>
        /// Consecutive stalemates. A board that has a move resets it to zero.
        /// </summary>
        protected int _stalemateCount = 0;
        /// <summary>
        /// Bonus items exploded since the player's last move. It is reset in OnItemMoved.
        /// </summary>
        protected int _bonusExplodedTogetherCount = 0;
        /// <summary>
        /// Set by a player move, then consumed by CheckBlockCells once the cascade settles.
        /// </summary>
        protected bool _needCheckBlockedCells = false;

        private void Awake()
        {
            // If several fields wake up, the last Awake wins.
            Instance = this;
        }

        private void FixedUpdate()
        {
            // The idle hint runs only during play and never in the tutorial.
            if (Match3_Manager.Instance.GameState != Match3_GameState.Play || GameManager.isTutorial)
                return;

            // The timer grows only while the board is still, so a long cascade does not count as
            // idle time.
            if (Match3_Item.MovingItemsCount == 0 && Match3_Item.HidingItemsCount == 0)
                _timeWithoutActivity += Time.fixedDeltaTime;

            // After five idle seconds a hint is shown once; ShowHelper sets the flag only when it
            // finds a candidate. When the timer drops back to five seconds or less through
            // HideHelper, a visible hint is removed.
            if (_timeWithoutActivity > 5.0f)
            {
                if (!_isHelpShowing)
                {
                    ShowHelper();
                    // Re-runs matching while the board is idle, so leftover dirty items are
                    // handled.
                    CheckDirtyItems();
                }
            }
            else if(_isHelpShowing)
            {
                HideHelper();
            }
        }

        private void OnEnable()
        {
            // Needs Match3_Manager.Instance to exist when the field is enabled. OnDisable removes
            // the same handlers, so a re-enabled field never subscribes twice.
            Match3_Manager.Instance.OnGameStateChanged += OnGameStateChanged;
            Match3_Item.OnMoved += OnItemMoved;
            Match3_Item.OnMovingItemsFinish += OnMovingItemsFinished;
            Match3_Item.OnPreDestroy += OnItemDestroy;

            Match3_BonusesManager.OnUsedPlayerBonus += OnUsedPlayerBonus;
        }

        private void OnDisable()
        {
            Match3_Manager.Instance.OnGameStateChanged -= OnGameStateChanged;
            Match3_Item.OnMoved -= OnItemMoved;
            Match3_Item.OnMovingItemsFinish -= OnMovingItemsFinished;
            Match3_Item.OnPreDestroy -= OnItemDestroy;

            Match3_BonusesManager.OnUsedPlayerBonus -= OnUsedPlayerBonus;
        }

        /// <summary>
        /// Rebuilds the whole board for one level. Old objects are destroyed first, then sizes,
        /// tasks, allowed types, arrows and cells are created, in that order.
        /// </summary>
        public void Init(Match3_MapData MapData)
        {
            // Must come first: it also creates the empty lists that the task and cell loops below
            // add to.
            ClearMap();
            
            _timeWithoutActivity = 0;
            _stalemateCount = 0;

            _columnCount = MapData.MapWidth;
            _rowCount = MapData.MapHeight;

            PlantDestroyedLastStepCount = 0;
            _needCheckBlockedCells = false;

            // Calculate size of cells in pixels.
            int cellSize = Mathf.Min(
                (spriteField.width - 20) / _columnCount,
                (spriteField.height - 20) / _rowCount);
            // The size is the smaller fit of the field sprite minus a 20 px margin. For example, a
            // 500 x 400 sprite with 8 columns and 6 rows gives min(480 / 8, 380 / 6) = min(60, 63)
            // = 60, which the clamp keeps between 30 and 70.
            Match3_ConstContainer.CELL_SIZE = Mathf.Clamp(cellSize, 30, 70);
            // The scale against the 70 px maximum: a 60 px cell gives about 0.857.
            Match3_ConstContainer.CELL_SIZE_COEF = Match3_ConstContainer.CELL_SIZE / 70.0f;

            Debug.Log("New Cell Size: " + Match3_ConstContainer.CELL_SIZE);

            // Instantiate Objects.
            foreach (Dictionary<string, string> dictTask in MapData.ListTasksData)
            {
                // Entries without a type are skipped. Types the switch does not list fall through
                // with nothing created.
                if (!dictTask.ContainsKey("type"))
                    continue;

                switch (dictTask["type"])
                {
                    case "Match3_TaskItemStep":
                        GameObject objTaskItemStep = Instantiate(Resources.Load(Match3_ConstContainer.PREFAB_TASK_ITEM)) as GameObject;
                        Match3_TaskItemStep taskItemStep = objTaskItemStep.GetComponent<Match3_TaskItemStep>();
                        taskItemStep.transform.parent = rootTasks;
                        // Each task sits 80 units below the previous one. The third task is placed
                        // at y = -160.
                        taskItemStep.transform.localPosition = new Vector3(0, -listTasks.Count * 80, 0);
                        taskItemStep.transform.localScale = Vector3.one;
                        taskItemStep.Init(
                            Match3_EnumsContainer.XMLString_To_Match3_Item_Type(dictTask["itemtype"]),
                            Convert.ToInt32(dictTask["needcount"]),
                            Match3_EnumsContainer.XMLString_To_Match3_Item_Bonus(dictTask["itembonus"]),
                            Convert.ToBoolean(dictTask["needcheckbonus"]));
                        listTasks.Add(taskItemStep);
                        break;
                    case "Match3_TaskScoreStep":
                        GameObject objTaskScoreStep = Instantiate(Resources.Load(Match3_ConstContainer.PREFAB_TASK_SCORE)) as GameObject;
                        Match3_TaskScoreStep taskScoreStep = objTaskScoreStep.GetComponent<Match3_TaskScoreStep>();
                        taskScoreStep.transform.parent = rootTasks;
                        taskScoreStep.transform.localPosition = new Vector3(0, -listTasks.Count * 80, 0);
                        taskScoreStep.transform.localScale = Vector3.one;
                        taskScoreStep.Init(Convert.ToInt32(dictTask["needcount"]));
                        listTasks.Add(taskScoreStep);
                        break;
                    case "Match3_TaskCellBlockStep":
                        GameObject objTaskCellBlockStep = Instantiate(Resources.Load(Match3_ConstContainer.PREFAB_TASK_CELL_BLOCK)) as GameObject;
                        Match3_TaskCellBlockStep taskCellBlockStep = objTaskCellBlockStep.GetComponent<Match3_TaskCellBlockStep>();
                        taskCellBlockStep.transform.parent = rootTasks;
                        taskCellBlockStep.transform.localPosition = new Vector3(0, -listTasks.Count * 80, 0);
                        taskCellBlockStep.transform.localScale = Vector3.one;
                        taskCellBlockStep.Init(
                            Match3_EnumsContainer.XMLString_To_Match3_Cell_Block(dictTask["cellblock"]),
                            Convert.ToInt32(dictTask["cellblocklevel"]),
                            Convert.ToInt32(dictTask["needcount"]));
                        listTasks.Add(taskCellBlockStep);
                        break;
                }
            }

            // A copy, so later edits to listTypes do not reach the map data.
            listTypes = new List<Match3_Item_Type>(MapData.ListItemTypes);

            foreach (Match3_ArrowData arrowData in MapData.ListArrows)
            {
                Match3_ButtonArrow newArrow = Instantiate(prefabArrow);
                newArrow.transform.parent = rootArrows;
                newArrow.transform.localScale = prefabArrow.transform.localScale;
                newArrow.Init(arrowData.rowIndex, arrowData.direction);
            }

            foreach (Match3_CellData cellData in MapData.ListCellsData)
            {
                Match3_Cell newCell = Instantiate(prefabCell);
                newCell.transform.parent = rootCells;
                newCell.transform.localScale = prefabCell.transform.localScale;

                Match3_Item newItem = null;
                // Null and Empty cells get no item. Other cell types are converted into the item
                // type placed in them.
                if (cellData.Type != Match3_Cell_Type.Null && cellData.Type != Match3_Cell_Type.Empty)
                {
                    newItem = Instantiate(prefabItem);
                    newItem.transform.parent = rootItems;
                    newItem.transform.localScale = prefabItem.transform.localScale;
                    newItem.Init(
                        Match3_EnumsContainer.Match3_Cell_Type_To_Match3_Item_Type(cellData.Type),
                        newCell,
                        cellData.ItemBonus,
                        cellData.ItemBlock,
                        cellData.isStaticItem);
                }

                // The cell is given its item here, and the item was given its cell in Init above,
                // so both links exist before any matching.
                newCell.Init(cellData.X, cellData.Y, cellData.Type, newItem, cellData.Block, cellData.BlockLevel);
                listCells.Add(newCell);
            }

            // Runs only after every cell is in listCells, because GetCell returns null for indices
            // not added yet.
            UpdateCellNeighbors(listCells);

            transform.position = spriteField.transform.position;
            // Moves the origin left and down by half the grid size, less half a cell. With 8
            // columns of 60 px, x shifts by -240 + 30 = -210.
            transform.localPosition += new Vector3(
                -(Match3_ConstContainer.CELL_SIZE * _columnCount) * 0.5f + Match3_ConstContainer.CELL_SIZE * 0.5f,
                -(Match3_ConstContainer.CELL_SIZE * _rowCount) * 0.5f + Match3_ConstContainer.CELL_SIZE * 0.5f,
                0);
        }

        [ContextMenu("Shuffling")]
        public void Shuffling()
        {
            // Also resets the idle timer, so no hint appears right after a shuffle.
            HideHelper();

            // Only plain movable items take part. Bonus items, blocked and static cells keep their
            // places.
            List<Match3_Cell> listMovingCells = listCells.FindAll(x => Match3_Cell.isValidAndCanMoving(x) && x.Item.bonus == Match3_Item_Bonus.Null);
            // Cells are taken in random pairs. With an odd count, one cell keeps its item.
            while (listMovingCells.Count > 1)
            {
                Match3_Cell cell1 = listMovingCells[UnityEngine.Random.Range(0, listMovingCells.Count)];
                listMovingCells.Remove(cell1);
                Match3_Cell cell2 = listMovingCells[UnityEngine.Random.Range(0, listMovingCells.Count)];
                listMovingCells.Remove(cell2);

                Match3_Item item1 = cell1.Item;
                Match3_Item item2 = cell2.Item;

                // Both directions of the cell-item link are swapped before the animation starts,
                // so matching during the move already sees the new layout.
                cell1.SetItem(item2);
                cell2.SetItem(item1);

                item1.SetCell(cell2);
                item2.SetCell(cell1);

                // An empty path moves each item straight to its new cell.
                item1.MoveToCell(cell2, new Vector3[0]);
                item2.MoveToCell(cell1, new Vector3[0]);
            }
        }

        public void OnItemDestroy(Match3_Item item)
        {
            listDeadItems.Remove(item);
        }

        /// <summary>
        /// Parks a spent item far off-screen at -10000 instead of destroying it, for reuse by
        /// GetNewItem.
        /// </summary>
        public void PutToPool(Match3_Item item)
        {
            if (item == null)
                return;

            item.transform.localPosition = new Vector3(-10000, -10000, 0);
            listDeadItems.Add(item);
        }

        public void PutToDirtyList(Match3_Item item)
        {
            if (item == null)
                return;

            // Creates the list on first use. An item already in the queue is not added again.
            if (listDirtyItems == null)
                listDirtyItems = new List<Match3_Item>();
            else if (listDirtyItems.Contains(item))
                return;

            listDirtyItems.Add(item);
        }

        /// <summary>
        /// Queues every valid item that can match and processes them all at once. The Contains
        /// check of PutToDirtyList is not used here.
        /// </summary>
        public void CheckAllItems()
        {
            if (listDirtyItems == null)
                listDirtyItems = new List<Match3_Item>();

            foreach (Match3_Cell cell in listCells)
                if (Match3_Cell.isValidAndHaveItemAndCanMatch3(cell))
                    listDirtyItems.Add(cell.Item);

            CheckDirtyItems();
        }

        /// <summary>
        /// Called when a group of item animations ends, and directly by MoveRow.
        /// </summary>
        public void OnMovingItemsFinished()
        {
            // Runs before the end checks, because matching and refilling can start new animations
            // that postpone them.
            CheckDirtyItems();

            if (Match3_Item.MovingItemsCount == 0 && Match3_Item.HidingItemsCount == 0)
            {
                // A completed level wins even when the last step or second has just been spent.
                if (CheckTasks())        // if player completed tasks
                {
                    Match3_Manager.Instance.Win();
                }
                else if (Match3_Manager.Instance.GameType == Match3_GameType.Step &&    // if player dont have steps and dont completed tasks
                         Match3_Manager.Instance.Steps <= 0)
                {
                    Match3_Manager.Instance.Lose();
                }
                else if (Match3_Manager.Instance.GameType == Match3_GameType.Time &&     // if player dont have time and dont completed tasks
                        Match3_Manager.Instance.TimeGame <= 0)
                {
                    Match3_Manager.Instance.Lose();
                }
                else
                {
                    // Blocked cells react only after a player move, not after every cascade.
                    if (_needCheckBlockedCells)
                        CheckBlockCells();  // check for plant and coloring blocks
                    
                    CheckShuffling();   // if dirty items wasnt founded, need shuffling cells
                }
            }
        }
        
        /// <summary>
        /// One matching pass. Detonating bonuses go first; otherwise matches are collected into
        /// groups, bonus upgrades are applied, and plain groups are exploded.
        /// </summary>
        public void CheckDirtyItems()     // checking for matching for dirty items
        {
            // Outside Play, nothing is refilled or matched.
            if (Match3_Manager.Instance.GameState != Match3_GameState.Play)
                return;

            // Holes are filled before matching, so matches are judged on a full board.
            CheckEmptyCells();

            // If the refill started moving items, matching waits. The dirty queue is kept for a
            // later call.
            if (Match3_Item.MovingItemsCount != 0)
                return;

            // Nothing to test means the board has settled, so only the stalemate check remains.
            if (listDirtyItems == null || listDirtyItems.Count == 0)    // dirty items wasnt founded, need shuffling cells
            {
                CheckShuffling();
                return;
            }

            // Bonus items marked to detonate are handled in a pass of their own. The return below
            // leaves every other queued item for a later call.
            List<Match3_Item> listDetonatedItems = listDirtyItems.FindAll(x => x.isDetonate && Match3_Item.isValid(x));
            if (listDetonatedItems != null && listDetonatedItems.Count > 0)
            {
                foreach (Match3_Item item in listDetonatedItems)
                {
                    ExplodeItem(item);   // remove item after explosion
                    listDirtyItems.Remove(item);
                }

                return;
            }

            List<Match3_Group> listGroups_NoBonus = new List<Match3_Group>();       // all match3 no bonus items       
            List<Match3_Group> listGroups_HaveBonus = new List<Match3_Group>();     // all match3 with bonus items             

            // Walks the queue backwards. Items with type Null are never used as a match origin.
            for (int dirtyItemIndex = listDirtyItems.Count - 1; dirtyItemIndex >= 0; dirtyItemIndex--)
            {
                if (listDirtyItems[dirtyItemIndex].type == Match3_Item_Type.Null)
                    continue;

                List<Match3_Item> listSameObjects = new List<Match3_Item>();
                Match3_Item_Bonus upgradeBonus = Match3_Item_Bonus.Null;
                // CheckMatch3 fills the items matched with this one and the bonus the match earns,
                // or Null when it earns none.
                listDirtyItems[dirtyItemIndex].CheckMatch3(ref listSameObjects, ref upgradeBonus);     // find all match3 items fow dirty item

                if (listSameObjects.Count == 0)
                    continue;

                // The dirty item is the one that receives any bonus upgrade in CheckBonusItem.
                Match3_Group newGroup = new Match3_Group()
                {
                    item = listDirtyItems[dirtyItemIndex],
                    list = listSameObjects,
                    bonus = upgradeBonus
                };

                if (newGroup.bonus == Match3_Item_Bonus.Null)
                    listGroups_NoBonus.Add(newGroup);
                else
                    listGroups_HaveBonus.Add(newGroup);
            }

            // Cleared before the groups are applied, so bonus items queued by CheckBonusItem or
            // ExplodeItem below stay queued for the next pass.
            listDirtyItems.Clear(); // check for matches completed

            // Bonus groups run in a fixed order: detonator, both lines, vertical, then horizontal.
            // CheckBonusItem skips a group that touches an item an earlier group already marked
            // detonating.
            if (listGroups_HaveBonus.Count > 0)     // if found groups with bonus items upgrades
            {
                // detonator can not cooperate with another bonuses in same match3
                List<Match3_Group> listGroups_Detonator = listGroups_HaveBonus.FindAll(x => x.bonus == Match3_Item_Bonus.TypeDetonator);
                if (listGroups_Detonator != null)
                {
                    foreach (Match3_Group group in listGroups_Detonator)
                    {
                        CheckBonusItem(group);    // group upgrade check
                    }
                }

                List<Match3_Group> listGroups_HorVerLine = listGroups_HaveBonus.FindAll(x => x.bonus == Match3_Item_Bonus.HorizontalVerticalLines);
                if (listGroups_HorVerLine != null)
                {
                    foreach (Match3_Group group in listGroups_HorVerLine)
                    {
                        CheckBonusItem(group);    // group upgrade check
                    }
                }

                List<Match3_Group> listGroups_VerLine = listGroups_HaveBonus.FindAll(x => x.bonus == Match3_Item_Bonus.VerticalLine);
                if (listGroups_VerLine != null)
                {
                    foreach (Match3_Group group in listGroups_VerLine)
                    {
                        CheckBonusItem(group);    // group upgrade check
                    }
                }

                List<Match3_Group> listGroups_HorLine = listGroups_HaveBonus.FindAll(x => x.bonus == Match3_Item_Bonus.HorizontalLine);
                if (listGroups_HorLine != null)
                {
                    foreach (Match3_Group group in listGroups_HorLine)
                    {
                        CheckBonusItem(group);    // group upgrade check
                    }
                }

                // With bonus groups present, a plain group is exploded only if none of its items
                // is already hiding or detonating, so it does not act on items a bonus group took.
                if (listGroups_NoBonus.Count > 0)   // if found all bonus groups upgrades
                {
                    foreach (Match3_Group group in listGroups_NoBonus)
                    {
                        if (group.list.Find(x => x.isHideCoroutineWorking || x.isDetonate) != null)
                            continue;

                        foreach (Match3_Item item in group.list)
                            ExplodeItem(item);
                    }
                }
            }
            else if (listGroups_NoBonus.Count > 0)      // if found groups of items to explode
            {
                // With no bonus groups, every matched group is exploded. ExplodeItem ignores items
                // that are no longer standing.
                foreach (Match3_Group group in listGroups_NoBonus)
                {
                    foreach (Match3_Item item in group.list)
                        ExplodeItem(item);
                }
            }
            else    // if item groups wasnt founded
            {
                // Dirty items existed but none formed a match.
                CheckShuffling();
            }
        }

        private void CheckShuffling()
        {
            // When no move is left, the board is shuffled; the fifth stalemate in a row loses the
            // round instead.
            if (CheckMovingCount() == 0)
            {
                Debug.Log("Stalemate!");
                _stalemateCount++;
                if (_stalemateCount >= 5)
                    Match3_Manager.Instance.Lose();
                else
                    Shuffling();
            }
            else
            {
                // Any available move ends the run of stalemates: four stalemates shuffle, and the
                // count restarts once a move exists.
                _stalemateCount = 0;
            }
        }

        /// <summary>
        /// Runs after a player move settles. It recolours Coloring items, grows the plant by one
        /// cell, and refreshes task counts.
        /// </summary>
        public void CheckBlockCells()
        {
            // Cleared first, so a nested call through CheckDirtyItems does not repeat the work.
            _needCheckBlockedCells = false;

            bool isDirtyItems = false;

            // coloring
            List<Match3_Cell> listPlantCells = new List<Match3_Cell>();
            foreach (Match3_Cell cell in listCells)
            {
                if (cell.Item == null)  // if current cell have not item
                    continue;

                if (cell.Item.block == Match3_Item_Block.Coloring)  // if current item have block Coloring
                {
                    Match3_Item_Type newItemType = Match3_Item_Type.First;
                    // If the level has no types, GetRandomType leaves the value unchanged and the
                    // item becomes First.
                    GetRandomType(ref newItemType);
                    cell.Item.type = newItemType;   // change item type
                    PutToDirtyList(cell.Item);
                    isDirtyItems = true;    // need check dirty items after coloring block checking
                }

                // plant
                if (cell.block == Match3_Cell_Block.Plant && PlantDestroyedLastStepCount <= 0)      // look for items with plant block
                {
                    // The plant's free neighbours with an item are collected in the order top,
                    // right, bottom, left. A cell next to two plant cells is listed twice and so
                    // is more likely to be picked.
                    if (Match3_Cell.isValidAndHaveItem(cell.cellTop) && cell.cellTop.block == Match3_Cell_Block.Null)
                        listPlantCells.Add(cell.cellTop);

                    if (Match3_Cell.isValidAndHaveItem(cell.cellRight) && cell.cellRight.block == Match3_Cell_Block.Null)
                        listPlantCells.Add(cell.cellRight);

                    if (Match3_Cell.isValidAndHaveItem(cell.cellBot) && cell.cellBot.block == Match3_Cell_Block.Null)
                        listPlantCells.Add(cell.cellBot);

                    if (Match3_Cell.isValidAndHaveItem(cell.cellLeft) && cell.cellLeft.block == Match3_Cell_Block.Null)
                        listPlantCells.Add(cell.cellLeft);
                }
            }

            // plant
            PlantDestroyedLastStepCount = 0;
            // At most one cell turns into a plant per call, chosen at random among the candidates.
            if (listPlantCells.Count > 0)   // update cell with plant block
            {
                Match3_Cell plantCell = listPlantCells[UnityEngine.Random.Range(0, listPlantCells.Count)];
                plantCell.block = Match3_Cell_Block.Plant;
            }

            // update block cell task
            foreach (Match3_TaskBase task in listTasks)
            {
                // Finished tasks are left as they are. The others recount, for example after the
                // plant changed.
                if (task.IsDone() == false)
                    task.UpdateCount();
            }

            // Recoloured items may now match, so matching runs again.
            if (isDirtyItems)   //need check dirty items
                CheckDirtyItems();
        }

        /// <summary>
        /// Applies one bonus-earning match. The origin item gets its bonus upgraded, plain partners
        /// are punched, and partners that carry bonuses are queued to detonate.
        /// </summary>
        private void CheckBonusItem(Match3_Group group)
        {
            // check items states
            foreach (Match3_Item item in group.list)
            {
                // The whole group is abandoned if any item is invalid, hiding or already
                // detonating.
                if (!Match3_Item.isValid(item) || item.isHideCoroutineWorking || item.isDetonate)
                    return;
            }
            
            // assign bonus for made match3 (bonus upgrade)
            if (group.item.bonus != Match3_Item_Bonus.Null)
            {
                // An origin that already has a bonus also fires it, as well as receiving the
                // upgrade.
                group.item.isDetonate = true;
                Match3_Cell.ItemWasExplode(group.item.currentCell);
            }
            // The new bonus comes from combining the current bonus with the one the match earned.
            group.item.bonus = Match3_EnumsContainer.Match3_Item_Bonus_Upgrade(group.item.bonus, group.bonus);

            // need for destroy items and destroy previous bonuses (bonus upgrates)
            foreach (Match3_Item item in group.list)
            {
                // The origin item stays on the board with its new bonus.
                if (item == group.item)
                    continue;

                if (item.bonus == Match3_Item_Bonus.Null)
                {
                    item.PunchItem();
                }
                else
                {
                    // Partner bonuses are not exploded now: they are marked and queued, and fire
                    // in the next CheckDirtyItems pass.
                    Match3_Cell.ItemWasExplode(item.currentCell);
                    item.isDetonate = true;
                    listDirtyItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Explodes one standing item and, for line and detonator bonuses, its targets. Blocks
        /// absorb the hit instead.
        /// </summary>
        public void ExplodeItem(Match3_Item item)
        {
            // check can be exploded current item
            if (!Match3_Item.isValid(item) || item.state != Match3_Item_State.Stay)
                return;

            // if cell have block
            if (item.currentCell.block != Match3_Cell_Block.Null)
            {
                // A blocked cell loses one block level and keeps its item.
                item.currentCell.PunchBlock(false);
                return;
            }
            // Cleared before the bonus fires, so a queued item is not detonated twice.
            item.isDetonate = false;

            if (item.bonus != Match3_Item_Bonus.Null)
            {
                _bonusExplodedTogetherCount++;
                // From the third bonus exploded since the last player move, the hero smiles, when
                // the hero is HeroToma1.
                if (_bonusExplodedTogetherCount > 2 && HeroBase.Instance is HeroToma1)
                    (HeroBase.Instance as HeroToma1).Smile();
            }

            Match3_Cell cell = null;
            // A line bonus walks its row or column and skips its own cell, holes and walls. A
            // blocked cell is punched; a plain item explodes at once through recursion; a bonus
            // item is marked and queued, so chains fire in later passes.
            switch (item.bonus)         // find all items for explodes
            {
                // The vertical walk covers the item's column, and the horizontal walk below covers
                // its row.
                case Match3_Item_Bonus.HorizontalVerticalLines:     // horizontal and vertical line bonus
                    item.PunchItem();
                    for (int i = 0; i < RowCount; i++)
                    {
                        if (i == item.currentCell.Y)
                            continue;
                        cell = GetCell(item.currentCell.X, i);
                        if (cell != null && cell.type != Match3_Cell_Type.Null && cell.block != Match3_Cell_Block.Wall)
                        {
                            if (cell.block != Match3_Cell_Block.Null)
                            {
                                cell.PunchBlock(true);
                            }
                            else if (Match3_Item.isValid(cell.Item) && !cell.Item.isHideCoroutineWorking)
                            {
                                if (cell.Item.bonus == Match3_Item_Bonus.Null)
                                    ExplodeItem(cell.Item);
                                else
                                {
                                    cell.Item.isDetonate = true;
                                    listDirtyItems.Add(cell.Item);
                                }
                            }
                        }
                    }
                    for (int i = 0; i < ColumnCount; i++)
                    {
                        if (i == item.currentCell.X)
                            continue;
                        cell = GetCell(i, item.currentCell.Y);
                        if (cell != null && cell.type != Match3_Cell_Type.Null && cell.block != Match3_Cell_Block.Wall)
                        {
                            if (cell.block != Match3_Cell_Block.Null)
                            {
                                cell.PunchBlock(true);
                            }
                            else if (Match3_Item.isValid(cell.Item) && !cell.Item.isHideCoroutineWorking)
                            {
                                if (cell.Item.bonus == Match3_Item_Bonus.Null)
                                    ExplodeItem(cell.Item);
                                else
                                {
                                    cell.Item.isDetonate = true;
                                    listDirtyItems.Add(cell.Item);
                                }
                            }
                        }
                    }
                    break;
                case Match3_Item_Bonus.VerticalLine:                // vertical line bonus
                    item.PunchItem();
                    for (int i = 0; i < RowCount; i++)
                    {
                        if (i == item.currentCell.Y)
                            continue;
                        cell = GetCell(item.currentCell.X, i);
                        if (cell != null && cell.type != Match3_Cell_Type.Null && cell.block != Match3_Cell_Block.Wall)
                        {
                            if (cell.block != Match3_Cell_Block.Null)
                            {
                                cell.PunchBlock(true);
                            }
                            else if (Match3_Item.isValid(cell.Item) && !cell.Item.isHideCoroutineWorking)
                            {
                                if (cell.Item.bonus == Match3_Item_Bonus.Null)
                                    ExplodeItem(cell.Item);
                                else
                                {
                                    cell.Item.isDetonate = true;
                                    listDirtyItems.Add(cell.Item);
                                }
                            }
                        }
                    }
                    break;
                case Match3_Item_Bonus.HorizontalLine:              // horizontal line bonus
                    item.PunchItem();
                    for (int i = 0; i < ColumnCount; i++)
                    {
                        if (i == item.currentCell.X)
                            continue;
                        cell = GetCell(i, item.currentCell.Y);
                        if (cell != null && cell.type != Match3_Cell_Type.Null && cell.block != Match3_Cell_Block.Wall)
                        {
                            if (cell.block != Match3_Cell_Block.Null)
                            {
                                cell.PunchBlock(true);
                            }
                            else if (Match3_Item.isValid(cell.Item) && !cell.Item.isHideCoroutineWorking)
                            {
                                if (cell.Item.bonus == Match3_Item_Bonus.Null)
                                    ExplodeItem(cell.Item);
                                else
                                {
                                    cell.Item.isDetonate = true;
                                    listDirtyItems.Add(cell.Item);
                                }
                            }
                        }
                    }
                    break;
                case Match3_Item_Bonus.TypeDetonator:           // delonator bonus
                    item.PunchItem();
                    // The target type is drawn at random from the level's allowed types, not from
                    // the matched colour.
                    ExplodeAll(listTypes[UnityEngine.Random.Range(0, listTypes.Count)]);  // find random type from list of available types for exploding
                    break;
                default:                                        // no bonus
                    // A plain item is only punched, with no other targets.
                    item.PunchItem();
                    break;
            }
        }        

        /// <summary>
        /// Explodes every item of one type. With type Null every cell is passed on, and ExplodeItem
        /// skips invalid items and empty cells.
        /// </summary>
        public void ExplodeAll(Match3_Item_Type type)
        {
            // With a type given, detonator items and cells under the plant are left out, so a
            // detonator does not set off other detonators.
            List<Match3_Cell> listValidCells = type == Match3_Item_Type.Null ? listCells :
                listCells.FindAll(
                    x => Match3_Cell.isValidAndHaveItem(x) &&
                    Match3_Item.isValid(x.Item) &&
                    x.Item.type == type &&
                    x.Item.bonus != Match3_Item_Bonus.TypeDetonator &&
                    x.block != Match3_Cell_Block.Plant);
            foreach (Match3_Cell cell in listValidCells)
                ExplodeItem(cell.Item);
        }

        /// <summary>
        /// The bolt of a row covers the cells a line bonus hits there, as ExplodeItem walks them
        /// (no holes, no walls): position is the world centre between the first and the last of
        /// them, power their span in pixels. False when the item is not on the board or no other
        /// cell of its row is hit.
        /// </summary>
        public bool GetParamsForHorizontalElectricityBolt(Match3_Item item, ref Vector3 position, ref int power)
        {
            return GetParamsForElectricityBolt(item, false, ref position, ref power);
        }

        /// <summary>
        /// The same for the item's column; the effect turns the bolt upright.
        /// </summary>
        public bool GetParamsForVerticalElectricityBolt(Match3_Item item, ref Vector3 position, ref int power)
        {
            return GetParamsForElectricityBolt(item, true, ref position, ref power);
        }

        /// <summary>
        /// Walks the row or column and skips holes and walls, as ExplodeItem does, keeping the
        /// first and last cell found. Cells skipped between them still add to the span.
        /// </summary>
        private bool GetParamsForElectricityBolt(Match3_Item item, bool vertical, ref Vector3 position, ref int power)
        {
            if (!Match3_Item.isValid(item))
                return false;

            int x = item.currentCell.X;
            int y = item.currentCell.Y;
            Match3_Cell first = null;
            Match3_Cell last = null;
            bool haveOtherCell = false;
            for (int i = 0; i < (vertical ? RowCount : ColumnCount); i++)
            {
                Match3_Cell cell = vertical ? GetCell(x, i) : GetCell(i, y);
                if (cell == null || cell.type == Match3_Cell_Type.Null || cell.block == Match3_Cell_Block.Wall)
                    continue;

                if (first == null)
                    first = cell;
                last = cell;
                // Only a cell other than the item's own makes the bolt worth drawing.
                if (i != (vertical ? y : x))
                    haveOtherCell = true;
            }

            if (!haveOtherCell)
                return false;

            // Cells 1 to 6 of 46 px give a bolt of 276 px centred between cells 1 and 6.
            position = (first.transform.position + last.transform.position) * 0.5f;
            power = ((vertical ? last.Y - first.Y : last.X - first.X) + 1) * Match3_ConstContainer.CELL_SIZE;
            return true;
        }

        /// <summary>
        /// Picks one allowed type that is not excluded. It returns false and leaves the type
        /// unchanged when none is left. With allowed types First, Second and Third and Second
        /// excluded, the result is First or Third.
        /// </summary>
        public static bool GetRandomType(ref Match3_Item_Type type, params Match3_Item_Type[] exclude)
        {
            List<Match3_Item_Type> listItemTypes;
            // In the editor, or before a field exists, the six basic types are used.
            if (Instance == null || !Application.isPlaying)
            {
                listItemTypes = new List<Match3_Item_Type>()
                {
                    Match3_Item_Type.First,
                    Match3_Item_Type.Second,
                    Match3_Item_Type.Third,
                    Match3_Item_Type.Fourth,
                    Match3_Item_Type.Fifth,
                    Match3_Item_Type.Sixth,
                };
            }
            else if (Instance.listTypes == null || Instance.listTypes.Count <= 0)
            {
                // During play with no level types, the list stays empty, so the method always
                // returns false.
                listItemTypes = new List<Match3_Item_Type>();
            }
            else    //get random type for block
            {
                // A copy, so that removing excluded types never shrinks the level's own list.
                listItemTypes = new List<Match3_Item_Type>();
                listItemTypes.AddRange(Instance.listTypes);
            }
 
            if (exclude != null)
            {
                foreach (Match3_Item_Type excludedType in exclude)
                {
                    listItemTypes.Remove(excludedType);
                }
            }
 
            if (listItemTypes.Count > 0)
                type = listItemTypes[UnityEngine.Random.Range(0, listItemTypes.Count)];
            return listItemTypes.Count > 0;
        }

        private Match3_Item GetNewItem(Match3_Cell cell)
        {
            Match3_Item newItem = null;

            // Reuses the oldest pooled item before creating a new one.
            if (listDeadItems != null && listDeadItems.Count > 0)
            {
                newItem = listDeadItems[0];
                listDeadItems.RemoveAt(0);
            }
            else
            {
                newItem = Instantiate(prefabItem);
            }

            newItem.transform.parent = rootItems;
            newItem.transform.localScale = prefabItem.transform.localScale;
            // Refill items get a random type through the Random cell type, with no bonus or block,
            // and are never static.
            newItem.Init(
                Match3_EnumsContainer.Match3_Cell_Type_To_Match3_Item_Type(Match3_Cell_Type.Random),
                cell,
                Match3_Item_Bonus.Null,
                Match3_Item_Block.Null,
                false);

            return newItem;
        }

        /// <summary>
        /// Fills every valid empty cell with the item found by FindItemForCell, or with a new item.
        /// Rows are scanned from Y = 0 upwards, and since the top neighbour is Y + 1, a cell
        /// vacated by a falling item is filled when the loop reaches its row.
        /// </summary>
        [ContextMenu("CheckEmptyCells")]
        public void CheckEmptyCells()
        {
            // Spawn heights are counted anew in each pass.
            listHeight.Clear();

            for (int rowIndex = 0; rowIndex < RowCount; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < ColumnCount; columnIndex++)
                {
                    Match3_Cell currentCell = GetCell(columnIndex, rowIndex);

                    if (!Match3_Cell.isValidAndEmpty(currentCell))
                        continue;

                    List<Match3_Cell> listPathCells = new List<Match3_Cell>();
                    // The path runs from the source cell to the empty cell. On failure the cell
                    // stays empty until a later call.
                    if (FindItemForCell(ref listPathCells, currentCell))
                    {
                        // Local positions are used because items and cells are laid out in the
                        // same local space; the item follows the path cell by cell.
                        Vector3[] path = new Vector3[listPathCells.Count];
                        for (int i = 0; i < listPathCells.Count; i++)
                        {
                            path[i] = listPathCells[i].transform.localPosition;
                        }

                        // A source without an item is a top-edge cell, so a new item is spawned
                        // above it.
                        if (!Match3_Cell.isValidAndHaveItem(listPathCells[0]))
                        {
                            Match3_Item newItem = GetNewItem(currentCell);

                            // Spawns in the same source column are stacked. The first starts one
                            // cell above the source, the second two cells above, so they fall in a
                            // line without overlapping.
                            int height = listHeight.ContainsKey(listPathCells[0].X) ? listHeight[listPathCells[0].X] + 1 : 1;
                            newItem.transform.localPosition = listPathCells[0].transform.localPosition + new Vector3(0, Match3_ConstContainer.CELL_SIZE * height, 0);
                            listHeight[listPathCells[0].X] = height;
                            newItem.MoveToCell(currentCell, path);
                        }
                        else
                        {
                            // An existing item is unlinked from its old cell before being linked
                            // to the new one. Its old cell becomes empty, and the scan fills it
                            // later.
                            Match3_Item itemToMove = listPathCells[0].Item;
                            itemToMove.currentCell.SetItem(null);
                            itemToMove.SetCell(currentCell);
                            currentCell.SetItem(itemToMove);
                            itemToMove.MoveToCell(currentCell, path);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches upwards for an item to fall into currentCell and returns the path from source
        /// to target in list. Every append happens just before a true return, so a false return
        /// leaves list unchanged.
        /// </summary>
        private bool FindItemForCell(ref List<Match3_Cell> list, Match3_Cell currentCell)
        {
            if (currentCell == null)    // if error
                return false;

            bool haveItem = Match3_Cell.isValidAndHaveItem(currentCell);        // current cell have item
            bool haveEmpty = Match3_Cell.isValidAndEmpty(currentCell);          // current cell dont have item
            bool haveItemMoving = Match3_Cell.isValidAndCanMoving(currentCell); // current cell have item and can moving

            // A movable item is the source. A cell with an item that cannot move ends the search
            // with false.
            if (haveItem && haveItemMoving)     // if current cell have item and can moving return this cell
            {
                list.Add(currentCell);
                return true;
            }

            if (haveEmpty)
            {
                // An empty top-edge cell is where new items enter.
                if (currentCell.cellTop == null)  // if we are on top, then always top for empty 
                {
                    list.Add(currentCell);
                    return true;
                }

                // search from top
                if (FindItemForCell(ref list, currentCell.cellTop)) // if top cell return true (had item or nothing found)
                {
                    // Cells are appended after the recursive call, so the path is ordered from top
                    // to bottom.
                    list.Add(currentCell);
                    return true;
                }
                else                              // if top wasnt return true (when have block)
                {
                    // search depends on preferences
                    List<Match3_Cell> listLeftCells = new List<Match3_Cell>();
                    // Straight down is blocked, so the search tries the diagonal cells above left
                    // and above right.
                    List<Match3_Cell> listRightCells = new List<Match3_Cell>();

                    // A side is closed when both that neighbour and the cell above carry blocks.
                    // Otherwise it needs an item beside or above, and a cell diagonally above that
                    // is not a hole and that yields a path.
                    bool haveCellLeft = !(currentCell.cellLeft != null && currentCell.cellLeft.block != Match3_Cell_Block.Null && currentCell.cellTop != null && currentCell.cellTop.block != Match3_Cell_Block.Null);
                    if (haveCellLeft)
                    haveCellLeft = (Match3_Cell.isValidAndHaveItem(currentCell.cellLeft) || Match3_Cell.isValidAndHaveItem(currentCell.cellTop)) &&
                                        currentCell.cellTop.cellLeft != null && currentCell.cellTop.cellLeft.type != Match3_Cell_Type.Null &&
                                        FindItemForCell(ref listLeftCells, currentCell.cellTop.cellLeft);       // if block in left cell otherwise going to left

                    bool haveCellRight = !(currentCell.cellRight != null && currentCell.cellRight.block != Match3_Cell_Block.Null && currentCell.cellTop != null && currentCell.cellTop.block != Match3_Cell_Block.Null);
                    if (haveCellRight)
                    haveCellRight = (Match3_Cell.isValidAndHaveItem(currentCell.cellRight) || Match3_Cell.isValidAndHaveItem(currentCell.cellTop)) &&
                                        currentCell.cellTop.cellRight != null && currentCell.cellTop.cellRight.type != Match3_Cell_Type.Null &&
                                        FindItemForCell(ref listRightCells, currentCell.cellTop.cellRight);     // if block in right cell otherwise going to right

                    // compare counts
                    List<Match3_Cell> listCellsToAdd = (haveCellLeft && haveCellRight) ? (listLeftCells.Count < listRightCells.Count ? listLeftCells : listRightCells) :         // less block is better   
                                                       (haveCellRight ? listRightCells : (haveCellLeft ? listLeftCells : null));                      // or from what have result

                    // When both sides work, the shorter path wins, and a tie goes to the right.
                    // With neither side, the cell stays unfilled.
                    if (listCellsToAdd != null)
                    {
                        foreach (var itemCell in listCellsToAdd)
                            list.Add(itemCell);

                        list.Add(currentCell);
                        return true;   
                    }
                }
            }
            else if (currentCell.type == Match3_Cell_Type.Null && currentCell.block == Match3_Cell_Block.Null)
            {
                // A hole without a block lets items pass through. At the top edge it acts as the
                // spawn point for the cells below it.
                if (currentCell.cellTop == null)  // if we are on top, return true and take this cell for refiller
                {
                    list.Add(currentCell);
                    return true;
                }

                // search from top
                if (FindItemForCell(ref list, currentCell.cellTop)) // if top cell return true (had item or nothing found)
                {
                    list.Add(currentCell);
                    return true;
                }
            }

            // Blocked cells, and items that cannot move, stop the search.
            return false;   // cell dont have item
        }

        /// <summary>
        /// Sums the moves that would form a match over all cells and records the items that have
        /// one for the hint. A result of zero means stalemate.
        /// </summary>
        [ContextMenu("CheckMovingCount")]
        public int CheckMovingCount()
        {
            if (listCanMovingItems == null)
                listCanMovingItems = new List<Match3_Item>();
            else
                listCanMovingItems.Clear();

            int counter = 0;
            for (int i = 0; i < listCells.Count; i++)
            {
                // The true argument is passed for every cell; the count this returns for a cell is
                // added up.
                int movingCount = Match3_Item.CheckMovingCountWithMatch3Execute(listCells[i], true);
                if (movingCount > 0)
                {
                    counter += movingCount;
                    listCanMovingItems.Add(listCells[i].Item);
                }
            }


            return counter;
        }

        /// <summary>
        /// Rotates one row (Left, Right) or column (Top, Bottom) by step cells with wrap-around.
        /// The arrow buttons use it. Afterwards it marks nearby items dirty and runs the
        /// end-of-move checks.
        /// </summary>
        public void MoveRow(int rowIndex, Match3_Direction direction, uint step)
        {
            // check state should be equals
            if (Match3_Manager.Instance.GameState != Match3_GameState.Play ||
                Match3_Item.MovingItemsCount > 0 || Match3_Item.HidingItemsCount > 0)
                return;

            // check row index for incorrect
            switch (direction)
            {
                // rowIndex is a row for horizontal moves and a column for vertical ones.
                case Match3_Direction.Left:
                case Match3_Direction.Right:
                    if (rowIndex < 0 || rowIndex > RowCount - 1)
                    {
                        Debug.LogError("Incorrect row Index (" + rowIndex + ")");
                        return;
                    }
                    break;
                case Match3_Direction.Bottom:
                case Match3_Direction.Top:
                    if (rowIndex < 0 || rowIndex > ColumnCount - 1)
                    {
                        Debug.LogError("Incorrect column Index (" + rowIndex + ")");
                        return;
                    }
                    break;
                default:
                    Debug.LogWarning("Unknown direction: " + direction);
                    return;
            }

            // FindAll keeps the row-major order, so a row comes in ascending X and a column in
            // ascending Y.
            List<Match3_Cell> list = direction == Match3_Direction.Left || direction == Match3_Direction.Right ?
                listCells.FindAll(x => x.Y == rowIndex) :
                listCells.FindAll(x => x.X == rowIndex);

            // move cells
            for (int i = 0; i < step; i++)
            {
                // Right moves the last cell to the front and adds one to each X, wrapping. In a
                // row of 4, the cell at X = 3 goes to X = 0 and the rest shift up by one, so list
                // index equals new X.
                if (direction == Match3_Direction.Right)    // change only references to cells
                {
                    Match3_Cell movedCell = list[list.Count - 1];
                    list.RemoveAt(list.Count - 1);
                    list.Insert(0, movedCell);

                    // update coordinates for cell references
                    foreach (Match3_Cell cell in list)
                        cell.UpdateCoordinates(cell.X == ColumnCount - 1 ? 0 : cell.X + 1, cell.Y);
                }
                else if (direction == Match3_Direction.Left)    // change only references to cell
                {
                    // Left is the reverse: the first cell goes to the end and each X drops by one,
                    // so X = 0 wraps to the last column.
                    Match3_Cell movedCell = list[0];
                    list.RemoveAt(0);
                    list.Add(movedCell);

                    // update coordinates for cell references
                    foreach (Match3_Cell cell in list)
                        cell.UpdateCoordinates(cell.X == 0 ? ColumnCount - 1 : cell.X - 1, cell.Y);
                }
                else if (direction == Match3_Direction.Top)     // change only references to cell
                {
                    // Top moves cells toward higher Y, the same direction as the top neighbour,
                    // and the last Y wraps to 0.
                    Match3_Cell movedCell = list[list.Count - 1];
                    list.RemoveAt(list.Count - 1);
                    list.Insert(0, movedCell);

                    // update coordinates for cell references
                    foreach (Match3_Cell cell in list)
                        cell.UpdateCoordinates(cell.X, cell.Y == RowCount - 1 ? 0 : cell.Y + 1);
                }
                else if (direction == Match3_Direction.Bottom)  // change only references to cell
                {
                    // Bottom moves cells toward lower Y, and Y = 0 wraps to the last row.
                    Match3_Cell movedCell = list[0];
                    list.RemoveAt(0);
                    list.Add(movedCell);

                    // update coordinates for cell references
                    foreach (Match3_Cell cell in list)
                        cell.UpdateCoordinates(cell.X, cell.Y == 0 ? RowCount - 1 : cell.Y - 1);
                }
            }

            int listIndex = 0;
            if (direction == Match3_Direction.Right || direction == Match3_Direction.Left)
            {   // move row cell source list

                // The rotated cells go back into their row's slots in listCells, where list index
                // k now holds the cell with X = k.
                for (int i = rowIndex * ColumnCount; i < rowIndex * ColumnCount + ColumnCount; i++)
                {
                    listCells[i] = list[listIndex];
                    listIndex++;
                }

                // update dirty items for next search
                List<Match3_Cell> needCheckCells = listCells.FindAll(x => Mathf.Abs(x.Y - rowIndex) <= step);
                // Rows within step of the moved row get new neighbours and dirty items; for step 1
                // that is the row and the ones directly above and below.
                UpdateCellNeighbors(needCheckCells);
                foreach (Match3_Cell cell in needCheckCells)
                {
                    if (cell == null || cell.Item == null)
                        continue;
                    PutToDirtyList(cell.Item);
                }
            }
            else
            {   // move column cell source list

                for (int i = 0; i < RowCount; i++)
                {
                    // The column's slots sit ColumnCount apart in the row-major list.
                    listCells[i * ColumnCount + rowIndex] = list[listIndex];
                    listIndex++;
                }

                // update dirty items for next search
                List<Match3_Cell> needCheckCells = listCells.FindAll(x => Mathf.Abs(x.X - rowIndex) <= step);
                UpdateCellNeighbors(needCheckCells);
                foreach (Match3_Cell cell in needCheckCells)
                {
                    if (cell == null || cell.Item == null)
                        continue;
                    PutToDirtyList(cell.Item);
                }
            }

            // The move is reported before matching, so the step is counted even when no match
            // follows; with no match to animate, the end of the round is checked at once.
            Match3_Manager.Instance.WasMovedItem(null);
            OnMovingItemsFinished();	// check dirty items, then the end of the round
        }

        /// <summary>
        /// Refreshes neighbours for each cell given, and does nothing for a null list.
        /// </summary>
        public void UpdateCellNeighbors(List<Match3_Cell> list)
        {
            if (list == null)
                return;

            foreach (Match3_Cell cell in list)
                UpdateCellNeighbors(cell);
        }

        public void UpdateCellNeighbors(Match3_Cell cell)
        {
            if (cell == null)
                return;

            // Neighbours are given as top (Y + 1), right (X + 1), bottom (Y - 1) and left (X - 1).
            // Off-board sides get null.
            cell.SetNeighbors(GetCell(cell.X, cell.Y + 1),
                  GetCell(cell.X + 1, cell.Y),
                  GetCell(cell.X, cell.Y - 1),
                  GetCell(cell.X - 1, cell.Y));
        }

        /// <summary>
        /// Returns null outside the grid or before the list exists, so callers can probe edges
        /// without checks.
        /// </summary>
        private Match3_Cell GetCell(int x, int y)
        {
            if (x < 0 || x >= _columnCount ||
                y < 0 || y >= _rowCount || listCells == null)
                return null;

            // Row-major index: in a 5-column grid, x = 2, y = 3 gives 17.
            int index = y * _columnCount + x;
            if (index < 0 || listCells.Count <= index)
                return null;
            return listCells[index];
        }

        public bool CheckTasks()
        {
            // возвращает true, если все задания сделаны
            if (listTasks != null)
            {
                foreach (Match3_TaskBase task in listTasks)
                {
                    if (task.IsDone() == false)
                        return false;
                }
            }
            // A level with no tasks counts as complete, so it wins at its first settled check.
            return true;
        }

        /// <summary>
        /// Finds the first unfinished item task that wants this item. It matches on type, and also
        /// on bonus when the task checks bonuses. The task's sprite is passed back through
        /// spriteTask.
        /// </summary>
        public bool NeedForTask(Match3_Item item, ref UISprite spriteTask)
        {
            if (listTasks != null)
            {
                foreach (Match3_TaskBase task in listTasks)
                {
                    if (task is Match3_TaskItemStep)
                    {
                        Match3_TaskItemStep taskItemStep = task as Match3_TaskItemStep;
                        if (taskItemStep.itemType == item.type)
                        {
                            if(!taskItemStep.needCheckBonus || taskItemStep.itemBonus == item.bonus)
                            {
                                if (!taskItemStep.IsDone())
                                {
                                    spriteTask = taskItemStep.GetSpriteItem();
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Shows the hint only when the last CheckMovingCount found a move. Otherwise the flag
        /// stays false and the idle check tries again on the next fixed step.
        /// </summary>
        private void ShowHelper()
        {
            if (listCanMovingItems != null && listCanMovingItems.Count > 0)
            {
                _isHelpShowing = true;
                // Range with ints excludes the upper bound, so any listed item can be chosen.
                _helpingItem = listCanMovingItems[UnityEngine.Random.Range(0, listCanMovingItems.Count)];
                _helpingItem.ShowHelp();
            }
        }

        /// <summary>
        /// Always restarts the idle timer, so every caller also delays the next hint by five
        /// seconds.
        /// </summary>
        private void HideHelper()
        {
            _timeWithoutActivity = 0;
            _isHelpShowing = false;
            if (_helpingItem != null)
                _helpingItem.StopHelp();
        }

        /// <summary>
        /// Destroys the previous level's cells, their items, arrows and tasks, and empties the type
        /// list. Missing lists are created instead, which is how the first Init gets them.
        /// </summary>
        private void ClearMap()
        {
            if (listCells != null)
            {
                // Items are destroyed along with their cells. Pooled items in listDeadItems are
                // not touched here.
                for (int i = listCells.Count - 1; i >= 0; i--)  // destroy cells
                {
                    if (listCells[i].Item != null)  // destroy items in cells
                        Destroy(listCells[i].Item.gameObject);

                    Destroy(listCells[i].gameObject);
                }
                listCells.Clear();
            }
            else
                listCells = new List<Match3_Cell>();

            // Destroy takes effect at the end of the frame, so removing children while looping
            // over the transform is allowed.
            foreach (Transform arrow in rootArrows)  // destroy arrows
                Destroy(arrow.gameObject);

            if (listTasks != null)
            {
                for (int i = listTasks.Count - 1; i >= 0; i--)  // destroy tasks
                    Destroy(listTasks[i].gameObject);
                listTasks.Clear();
            }
            else
                listTasks = new List<Match3_TaskBase>();

            if (listTypes != null)  // clear all types. deal will be re-initialize
                listTypes.Clear();
            else
                listTypes = new List<Match3_Item_Type>();
            
        }
        
        /// <summary>
        /// Counts cells whose own block matches, not item blocks.
        /// </summary>
        public int GetItemsWithBlockCount(Match3_Cell_Block block)
        {
            int counter = 0;
            foreach (Match3_Cell cell in listCells)
            {
                if (cell.block == block)
                    counter++;
            }
            return counter;
        }

        private void OnGameStateChanged(Match3_GameState state)
        {
            // Any state other than Play removes a visible hint.
            if (state != Match3_GameState.Play && _isHelpShowing)
                HideHelper();
        }

        private void OnUsedPlayerBonus(Match3_PlayerBonus bonus)
        {
            HideHelper();
        }

        /// <summary>
        /// A player move hides the hint, starts a new count of bonus explosions, and asks for the
        /// blocked-cell step once the cascade settles.
        /// </summary>
        private void OnItemMoved(Match3_Item item)
        {
            HideHelper();
            _bonusExplodedTogetherCount = 0;
            _needCheckBlockedCells = true;
        }

        #region Item group for upgrade bonus item
        /// <summary>
        /// One match found by CheckDirtyItems. item is the dirty item the match was found from and
        /// the one that takes an upgrade, list holds the matched items, and bonus is the upgrade
        /// earned, or Null.
        /// </summary>
        private struct Match3_Group
        {
            public Match3_Item item;
            public List<Match3_Item> list;
            public Match3_Item_Bonus bonus;
        }
        #endregion
    }
}
