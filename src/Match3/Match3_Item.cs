using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// One piece on the board. It moves between cells over frames, hides when it is matched and
    /// then waits in the field's pool, and swaps with a neighbour when the player drags it.
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public class Match3_Item : MonoBehaviour
    {
        /// <summary>
        /// Raised once for each swap by the player that makes a match, before the items arrive.
        /// </summary>
        public static Action<Match3_Item> OnMoved;
        /// <summary>
        /// Raised when a move or a hide ends and no item is moving or hiding any more.
        /// </summary>
        public static Action OnMovingItemsFinish;
        public static Action<Match3_Item> OnPreDestroy;
        public static Action<Match3_Item> OnHideStart;
        public static Action<Match3_Item> OnHideMoment;
        public static Action<Match3_Item> OnUpgrade;
        public static Action<Match3_Item> OnPunched;
        /// <summary>
        /// Raised for every swap the player tries, with both items and whether it made a match.
        /// </summary>
        public static Action<Match3_Item, Match3_Item, bool> OnChangeItems;

        // Seconds a move of one cell and a hide take; the hint pulses once per HELP_PERIOD.
        const float MOVE_TIME_PER_CELL = 0.2f;
        const float HIDE_TIME = 0.25f;
        const float HELP_PERIOD = 0.8f;
        const float HELP_SCALE = 0.15f;

        static readonly Match3_Direction[] _directions =
        {
            Match3_Direction.Top,
            Match3_Direction.Right,
            Match3_Direction.Bottom,
            Match3_Direction.Left
        };

        [SerializeField]
        UISprite _spriteItem;
        [SerializeField]
        UISprite _spriteBonus;
        [SerializeField]
        UISprite _spriteBlock;

        BoxCollider _collider;
        Match3_Item_Type _type = Match3_Item_Type.Null;
        Match3_Item_Bonus _bonus = Match3_Item_Bonus.Null;
        Match3_Item_Block _block = Match3_Item_Block.Null;

        // Each item knows whether it holds one of the static counts, so it gives it back exactly
        // once however its move or hide ends.
        bool _isCountedMoving = false;
        bool _isCountedHiding = false;

        Coroutine _moveCoroutine;
        Coroutine _hideCoroutine;
        Coroutine _helpCoroutine;
        Match3_Cell _moveCell;
        bool _moveNeedCheck = false;

        bool _isDragging = false;
        Vector2 _dragDelta;
        Match3_Cell _selectedCell;

        public static int MovingItemsCount { get; private set; }
        public static int HidingItemsCount { get; private set; }

        public Match3_Item_Type type
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
                UpdateSprites();
                // The cell keeps its type in step with the item it holds.
                if (currentCell != null && currentCell.Item == this)
                    currentCell.SetItem(this);
            }
        }

        /// <summary>
        /// A new bonus other than Null raises OnUpgrade. An item already set to detonate is queued
        /// again, so the upgraded bonus still fires.
        /// </summary>
        public Match3_Item_Bonus bonus
        {
            get
            {
                return _bonus;
            }

            set
            {
                Match3_Item_Bonus oldBonus = _bonus;
                _bonus = value;
                UpdateSprites();

                if (_bonus == Match3_Item_Bonus.Null)
                    return;

                if (isDetonate && isValid(this) && Match3_Field.Instance != null)
                    Match3_Field.Instance.PutToDirtyList(this);

                if (_bonus != oldBonus && OnUpgrade != null)
                    OnUpgrade(this);
            }
        }

        public Match3_Item_Block block { get { return _block; } }

        public Match3_Item_State state { get; private set; }
        public bool isDetonate { get; set; }
        public bool isHideCoroutineWorking { get; private set; }
        public bool isStaticForShuffling { get; private set; }
        public Match3_Cell currentCell { get; private set; }

        void Awake()
        {
            _collider = GetComponent<BoxCollider>();
        }

        /// <summary>
        /// The engine stops the coroutines of a disabled or destroyed item. A move or a hide cut
        /// short here is completed at once, without events, so the counts are right for the next
        /// round.
        /// </summary>
        void OnDisable()
        {
            _isDragging = false;
            SetSelectedCell(null);
            StopHelp();

            if (_isCountedMoving)
            {
                StopMoveCoroutine();
                FinishMove(false);
            }

            if (_isCountedHiding)
            {
                StopHideCoroutine();
                FinishHide(false);
            }
        }

        void OnDestroy()
        {
            ReleaseMovingCount();
            ReleaseHidingCount();

            if (OnPreDestroy != null)
                OnPreDestroy(this);
        }

        /// <summary>
        /// Resets everything, as pooled items are reused, and links the item and the cell both
        /// ways. The caller places the item.
        /// </summary>
        public void Init(Match3_Item_Type type, Match3_Cell cell, Match3_Item_Bonus bonus, Match3_Item_Block block, bool isStatic)
        {
            StopHelp();
            StopMoveCoroutine();
            StopHideCoroutine();
            ReleaseMovingCount();
            ReleaseHidingCount();
            _moveCell = null;
            _isDragging = false;
            SetSelectedCell(null);

            _type = type;
            _bonus = bonus;
            _block = block;
            isStaticForShuffling = isStatic;
            isDetonate = false;
            isHideCoroutineWorking = false;
            state = Match3_Item_State.Stay;

            SetSpritesScale(1f);
            SetSpritesAlpha(1f);
            UpdateSprites();

            if (_collider == null)
                _collider = GetComponent<BoxCollider>();
            if (_collider != null)
            {
                _collider.enabled = true;
                _collider.center = Vector3.zero;
                _collider.size = new Vector3(Match3_ConstContainer.CELL_SIZE, Match3_ConstContainer.CELL_SIZE, 0);
            }

            currentCell = cell;
            if (cell != null)
                cell.SetItem(this);
        }

        /// <summary>
        /// Only the item's side of the link; the caller updates the cell.
        /// </summary>
        public void SetCell(Match3_Cell cell)
        {
            currentCell = cell;
        }

        /// <summary>
        /// Moves along the path of cell positions, the last being the cell; an empty path goes
        /// straight there. On arrival the item rests and is queued for a match check.
        /// </summary>
        public void MoveToCell(Match3_Cell cell, Vector3[] path)
        {
            if (cell == null || isHideCoroutineWorking)
                return;

            StartMove(path, cell, true);
        }

        /// <summary>
        /// Starts the hide at once: the neighbouring blocks take the hit and the hide events
        /// start; after the animation the cell is emptied and the item goes to the pool.
        /// </summary>
        public void PunchItem()
        {
            // A second punch, or a punch on a pooled item, does nothing.
            if (isHideCoroutineWorking || currentCell == null)
                return;

            // A cell block takes the hit in place of the item, as in Match3_Field.ExplodeItem.
            if (currentCell.block != Match3_Cell_Block.Null)
            {
                currentCell.PunchBlock(false);
                return;
            }

            StopHelp();
            // A moving item hides where it is.
            StopMoveCoroutine();
            _moveCell = null;
            ReleaseMovingCount();

            isHideCoroutineWorking = true;
            state = Match3_Item_State.Hide;
            _isCountedHiding = true;
            HidingItemsCount++;

            if (OnPunched != null)
                OnPunched(this);

            Match3_Cell.ItemWasExplode(currentCell);

            if (OnHideStart != null)
                OnHideStart(this);

            if (isActiveAndEnabled)
                _hideCoroutine = StartCoroutine(HideCoroutine());
            else
                FinishHide(false);
        }

        /// <summary>
        /// Adds to the list the runs of three or more items of this type through this item, in
        /// its row and its column, itself included. The bonus: five in a line a detonator, a row
        /// and a column together the cross, four in a row or a column that line, else Null.
        /// </summary>
        public void CheckMatch3(ref List<Match3_Item> sameItems, ref Match3_Item_Bonus upgradeBonus)
        {
            if (sameItems == null)
                sameItems = new List<Match3_Item>();

            if (!isValid(this) || !CanMatchNow(currentCell))
                return;

            List<Match3_Item> listHorizontal = new List<Match3_Item>();
            CollectSameItems(listHorizontal, Match3_Direction.Left);
            CollectSameItems(listHorizontal, Match3_Direction.Right);

            List<Match3_Item> listVertical = new List<Match3_Item>();
            CollectSameItems(listVertical, Match3_Direction.Top);
            CollectSameItems(listVertical, Match3_Direction.Bottom);

            int horizontalCount = listHorizontal.Count + 1;
            int verticalCount = listVertical.Count + 1;
            if (horizontalCount < 3 && verticalCount < 3)
                return;

            if (!sameItems.Contains(this))
                sameItems.Add(this);
            if (horizontalCount >= 3)
                AddOnce(sameItems, listHorizontal);
            if (verticalCount >= 3)
                AddOnce(sameItems, listVertical);

            if (horizontalCount >= 5 || verticalCount >= 5)
                upgradeBonus = Match3_Item_Bonus.TypeDetonator;
            else if (horizontalCount >= 3 && verticalCount >= 3)
                upgradeBonus = Match3_Item_Bonus.HorizontalVerticalLines;
            else if (horizontalCount == 4)
                upgradeBonus = Match3_Item_Bonus.HorizontalLine;
            else if (verticalCount == 4)
                upgradeBonus = Match3_Item_Bonus.VerticalLine;
            else
                upgradeBonus = Match3_Item_Bonus.Null;
        }

        public void ShowHelp()
        {
            if (_helpCoroutine != null || !isValid(this) || isHideCoroutineWorking || !isActiveAndEnabled)
                return;

            _helpCoroutine = StartCoroutine(HelpCoroutine());
        }

        public void StopHelp()
        {
            if (_helpCoroutine == null)
                return;

            StopCoroutine(_helpCoroutine);
            _helpCoroutine = null;
            SetSpritesScale(1f);
        }

        /// <summary>
        /// Swaps the item with its neighbour in that direction, as the player's drag does: only
        /// in play, with no player bonus picked and nothing moving or hiding. Returns true when
        /// the items changed places; a swap that makes no match goes there and back and returns
        /// false.
        /// </summary>
        public bool TrySwap(Match3_Direction direction)
        {
            if (!CanSwapNow())
                return false;

            Match3_Cell cellFrom = currentCell;
            Match3_Cell cellTo = cellFrom.GetNeighbor(direction);
            if (!Match3_Cell.isValidAndCanMoving(cellTo))
                return false;

            Match3_Item otherItem = cellTo.Item;

            if (IsMatchAfterSwap(cellFrom, cellTo))
            {
                cellFrom.SetItem(otherItem);
                cellTo.SetItem(this);
                SetCell(cellTo);
                otherItem.SetCell(cellFrom);

                MoveToCell(cellTo, new Vector3[0]);
                otherItem.MoveToCell(cellFrom, new Vector3[0]);

                if (OnMoved != null)
                    OnMoved(this);
                if (OnChangeItems != null)
                    OnChangeItems(this, otherItem, true);
                return true;
            }

            // No match: both items go to the other's place and back, and no step is spent.
            StartMove(new Vector3[] { cellTo.transform.localPosition, cellFrom.transform.localPosition }, cellFrom, false);
            otherItem.StartMove(new Vector3[] { cellFrom.transform.localPosition, cellTo.transform.localPosition }, cellTo, false);

            if (OnChangeItems != null)
                OnChangeItems(this, otherItem, false);
            return false;
        }

        public static bool isValid(Match3_Item item)
        {
            // Unity's null check also rejects destroyed items; pooled items have no cell.
            return item && item.currentCell && item.currentCell.Item == item;
        }

        /// <summary>
        /// Counts the swaps with a neighbour that the item in the cell could make, moving
        /// nothing. With onlyWithMatch3 only the swaps that line up three or more are counted.
        /// </summary>
        public static int CheckMovingCountWithMatch3Execute(Match3_Cell cell, bool onlyWithMatch3)
        {
            if (!Match3_Cell.isValidAndCanMoving(cell))
                return 0;

            int counter = 0;
            foreach (Match3_Direction direction in _directions)
            {
                Match3_Cell neighbor = cell.GetNeighbor(direction);
                if (!Match3_Cell.isValidAndCanMoving(neighbor))
                    continue;

                if (!onlyWithMatch3 || IsMatchAfterSwap(cell, neighbor))
                    counter++;
            }

            return counter;
        }

        // NGUI input: a press starts a drag, and the drag swaps once it passes the threshold.
        void OnPress(bool isPressed)
        {
            _dragDelta = Vector2.zero;
            // A switched-off collider takes no input, as with NGUI's raycast.
            _isDragging = isPressed && currentCell != null && (_collider == null || _collider.enabled);
            SetSelectedCell(_isDragging && Match3_Cell.isValidAndCanMoving(currentCell) ? currentCell : null);
        }

        void OnDrag(Vector2 delta)
        {
            if (!_isDragging)
                return;

            _dragDelta += delta;

            int threshold = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer ?
                Match3_ConstContainer.PIXELS_COUNT_FOR_MOVING_MOBILE :
                Match3_ConstContainer.PIXELS_COUNT_FOR_MOVING_STANDALONE;
            if (Mathf.Abs(_dragDelta.x) < threshold && Mathf.Abs(_dragDelta.y) < threshold)
                return;

            // One swap per press; the rest of the drag is ignored.
            _isDragging = false;
            SetSelectedCell(null);

            if (Mathf.Abs(_dragDelta.x) >= Mathf.Abs(_dragDelta.y))
                TrySwap(_dragDelta.x > 0 ? Match3_Direction.Right : Match3_Direction.Left);
            else
                TrySwap(_dragDelta.y > 0 ? Match3_Direction.Top : Match3_Direction.Bottom);
        }

        bool CanSwapNow()
        {
            Match3_Manager manager = Match3_Manager.Instance;
            return manager != null &&
                   manager.GameState == Match3_GameState.Play &&
                   manager.PlayerBonus == Match3_PlayerBonus.None &&
                   MovingItemsCount == 0 && HidingItemsCount == 0 &&
                   isValid(this) &&
                   Match3_Cell.isValidAndCanMoving(currentCell);
        }

        void StartMove(Vector3[] path, Match3_Cell cell, bool needCheck)
        {
            StopHelp();
            StopMoveCoroutine();

            if (!_isCountedMoving)
            {
                _isCountedMoving = true;
                MovingItemsCount++;
            }
            state = Match3_Item_State.Move;
            _moveCell = cell;
            _moveNeedCheck = needCheck;

            List<Vector3> points = new List<Vector3>();
            if (path != null)
                points.AddRange(path);
            Vector3 end = cell.transform.localPosition;
            if (points.Count == 0 || points[points.Count - 1] != end)
                points.Add(end);

            if (isActiveAndEnabled)
                _moveCoroutine = StartCoroutine(MoveCoroutine(points));
            else
                FinishMove(false);
        }

        IEnumerator MoveCoroutine(List<Vector3> points)
        {
            foreach (Vector3 point in points)
            {
                while (transform.localPosition != point)
                {
                    yield return null;
                    // Speed in pixels a second: one cell in MOVE_TIME_PER_CELL.
                    float step = Match3_ConstContainer.CELL_SIZE / MOVE_TIME_PER_CELL * Time.deltaTime;
                    transform.localPosition = Vector3.MoveTowards(transform.localPosition, point, step);
                }
            }

            _moveCoroutine = null;
            FinishMove(true);
        }

        /// <summary>
        /// Ends a move at its cell. An interrupted move ends without the match check and events.
        /// </summary>
        void FinishMove(bool isCompleted)
        {
            if (_moveCell != null)
                transform.localPosition = _moveCell.transform.localPosition;
            _moveCell = null;
            state = Match3_Item_State.Stay;

            // Nothing else queues refilled, shuffled or swapped items for the match check.
            if (isCompleted && _moveNeedCheck && isValid(this) && Match3_Field.Instance != null)
                Match3_Field.Instance.PutToDirtyList(this);

            ReleaseMovingCount();

            if (isCompleted)
                RaiseMovingItemsFinishIfIdle();
        }

        IEnumerator HideCoroutine()
        {
            // An item that a task still needs flies to the task's picture while it shrinks.
            UISprite spriteTask = null;
            bool isFlying = Match3_Field.Instance != null && Match3_Field.Instance.NeedForTask(this, ref spriteTask) && spriteTask != null;
            Vector3 startPosition = transform.position;

            float time = 0f;
            while (time < HIDE_TIME)
            {
                yield return null;
                time += Time.deltaTime;
                float t = Mathf.Clamp01(time / HIDE_TIME);

                if (isFlying && spriteTask != null)
                {
                    transform.position = Vector3.Lerp(startPosition, spriteTask.transform.position, t);
                    SetSpritesScale(1f - 0.5f * t);
                }
                else
                {
                    SetSpritesScale(1f - t);
                }
                SetSpritesAlpha(1f - t);
            }

            _hideCoroutine = null;
            FinishHide(true);
        }

        /// <summary>
        /// Empties the cell and puts the item in the pool. An interrupted hide ends without
        /// events.
        /// </summary>
        void FinishHide(bool isCompleted)
        {
            if (isCompleted && OnHideMoment != null)
                OnHideMoment(this);

            if (currentCell != null && currentCell.Item == this)
                currentCell.SetItem(null);
            currentCell = null;
            isHideCoroutineWorking = false;
            isDetonate = false;

            if (Match3_Field.Instance != null)
                Match3_Field.Instance.PutToPool(this);

            ReleaseHidingCount();

            if (isCompleted)
                RaiseMovingItemsFinishIfIdle();
        }

        IEnumerator HelpCoroutine()
        {
            float time = 0f;
            while (true)
            {
                yield return null;
                time += Time.deltaTime;
                SetSpritesScale(1f + HELP_SCALE * Mathf.PingPong(time * 2f / HELP_PERIOD, 1f));
            }
        }

        void StopMoveCoroutine()
        {
            if (_moveCoroutine != null)
                StopCoroutine(_moveCoroutine);
            _moveCoroutine = null;
        }

        void StopHideCoroutine()
        {
            if (_hideCoroutine != null)
                StopCoroutine(_hideCoroutine);
            _hideCoroutine = null;
        }

        void ReleaseMovingCount()
        {
            if (_isCountedMoving)
            {
                _isCountedMoving = false;
                MovingItemsCount--;
            }
        }

        void ReleaseHidingCount()
        {
            if (_isCountedHiding)
            {
                _isCountedHiding = false;
                HidingItemsCount--;
            }
        }

        static void RaiseMovingItemsFinishIfIdle()
        {
            if (MovingItemsCount == 0 && HidingItemsCount == 0 && OnMovingItemsFinish != null)
                OnMovingItemsFinish();
        }

        void CollectSameItems(List<Match3_Item> list, Match3_Direction direction)
        {
            Match3_Cell cell = currentCell.GetNeighbor(direction);
            while (CanMatchNow(cell) && cell.Item.type == _type && !list.Contains(cell.Item))
            {
                list.Add(cell.Item);
                cell = cell.GetNeighbor(direction);
            }
        }

        static void AddOnce(List<Match3_Item> list, List<Match3_Item> items)
        {
            foreach (Match3_Item item in items)
            {
                if (!list.Contains(item))
                    list.Add(item);
            }
        }

        /// <summary>
        /// A cell whose item can join a match now: matchable, resting and not hiding.
        /// </summary>
        static bool CanMatchNow(Match3_Cell cell)
        {
            return Match3_Cell.isValidAndHaveItemAndCanMatch3(cell) &&
                   cell.Item.type != Match3_Item_Type.Null &&
                   cell.Item.state == Match3_Item_State.Stay &&
                   !cell.Item.isHideCoroutineWorking;
        }

        /// <summary>
        /// Whether exchanging the items of two neighbouring cells would line up three or more, by
        /// the same rules as CheckMatch3. Items of one type change nothing, so they never match.
        /// </summary>
        static bool IsMatchAfterSwap(Match3_Cell cellA, Match3_Cell cellB)
        {
            if (cellA.Item.type == cellB.Item.type)
                return false;

            return IsMatchAtAfterSwap(cellA, cellA, cellB) || IsMatchAtAfterSwap(cellB, cellA, cellB);
        }

        static bool IsMatchAtAfterSwap(Match3_Cell cell, Match3_Cell cellA, Match3_Cell cellB)
        {
            Match3_Item_Type matchType = TypeAfterSwap(cell, cellA, cellB);
            if (matchType == Match3_Item_Type.Null)
                return false;

            int horizontalCount = 1 +
                CountSameAfterSwap(cell, Match3_Direction.Left, matchType, cellA, cellB) +
                CountSameAfterSwap(cell, Match3_Direction.Right, matchType, cellA, cellB);
            int verticalCount = 1 +
                CountSameAfterSwap(cell, Match3_Direction.Top, matchType, cellA, cellB) +
                CountSameAfterSwap(cell, Match3_Direction.Bottom, matchType, cellA, cellB);

            return horizontalCount >= 3 || verticalCount >= 3;
        }

        static int CountSameAfterSwap(Match3_Cell cell, Match3_Direction direction, Match3_Item_Type matchType, Match3_Cell cellA, Match3_Cell cellB)
        {
            int counter = 0;
            Match3_Cell neighbor = cell.GetNeighbor(direction);
            while (neighbor != null && neighbor != cell && TypeAfterSwap(neighbor, cellA, cellB) == matchType)
            {
                counter++;
                neighbor = neighbor.GetNeighbor(direction);
            }
            return counter;
        }

        /// <summary>
        /// The type the cell would offer to a match once cellA and cellB exchange their items;
        /// Null when it could not match.
        /// </summary>
        static Match3_Item_Type TypeAfterSwap(Match3_Cell cell, Match3_Cell cellA, Match3_Cell cellB)
        {
            if (cell == cellA || cell == cellB)
            {
                Match3_Item item = (cell == cellA ? cellB : cellA).Item;
                return item.bonus != Match3_Item_Bonus.TypeDetonator ? item.type : Match3_Item_Type.Null;
            }

            return CanMatchNow(cell) ? cell.Item.type : Match3_Item_Type.Null;
        }

        void SetSelectedCell(Match3_Cell cell)
        {
            if (_selectedCell != null)
                _selectedCell.isSelected = false;
            _selectedCell = cell;
            if (_selectedCell != null)
                _selectedCell.isSelected = true;
        }

        void UpdateSprites()
        {
            SetSprite(_spriteItem, Match3_EnumsContainer.Match3_Item_Type_To_SpriteName(_type, GameManager.SpriteSet), _type != Match3_Item_Type.Null);
            SetSprite(_spriteBonus, Match3_EnumsContainer.Match3_Item_Bonus_To_SpriteName(_bonus), _bonus != Match3_Item_Bonus.Null);
            SetSprite(_spriteBlock, Match3_EnumsContainer.Match3_Item_Block_To_SpriteName(_block), _block != Match3_Item_Block.Null);
        }

        static void SetSprite(UISprite sprite, string spriteName, bool visible)
        {
            MiniGameHelper.SetUISpriteNameOfSprite(sprite, spriteName, visible);

            // The art is drawn for 70 px cells. The helper has reset the size, so it is scaled
            // afresh each time.
            if (sprite != null && visible && Match3_ConstContainer.CELL_SIZE_COEF != 1f)
            {
                sprite.width = (int)(sprite.width * Match3_ConstContainer.CELL_SIZE_COEF);
                sprite.height = (int)(sprite.height * Match3_ConstContainer.CELL_SIZE_COEF);
            }
        }

        void SetSpritesScale(float scale)
        {
            foreach (UISprite sprite in new UISprite[] { _spriteItem, _spriteBonus, _spriteBlock })
            {
                if (sprite != null)
                    sprite.transform.localScale = Vector3.one * scale;
            }
        }

        void SetSpritesAlpha(float alpha)
        {
            foreach (UISprite sprite in new UISprite[] { _spriteItem, _spriteBonus, _spriteBlock })
                MiniGameHelper.SetUIWidgetAlpha(sprite, alpha);
        }
    }
}
