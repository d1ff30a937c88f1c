/*
 * One board cell: it holds its type, its block and block level, a selection flag, its item, links
 * to four neighbors and its grid coordinates. Each public setter of type, block, blockLevel and
 * isSelected redraws through UpdateSprite. UpdateSprite reads the neighbors, so SetNeighbors must
 * run before the edges look right. The static predicates gate matching, filling and moving.
 * ItemWasExplode punches Box, Ice and Plant blocks in the four neighbors. A punch lowers the level
 * and clears the block at zero, then puts the item back on the field's dirty list.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Match3
{
    public class Match3_Cell : MonoBehaviour
    {
        /// <summary>
        /// Raised with the block and its level before the level is lowered, for any block other
        /// than Null or Wall.
        /// </summary>
        public static Action<Match3_Cell_Block, int> OnBlockPunched;

        [SerializeField]
        UISprite _spriteCell;
        [SerializeField]
        UISprite _spriteCellBackground;
        [SerializeField]
        UISprite _spriteBlock;

        Transform _transform;
        Match3_Cell_Type _type;
        Match3_Cell_Block _block = Match3_Cell_Block.Null;
        int _blockLevel = 0;
        bool _isSelected = false;
        /// <summary>
        /// Set for 0.5 s after each punch so ordinary neighbor punches in that window are ignored.
        /// </summary>
        bool _isPunchBlockCoroutineWorking = false;

        public Match3_Cell_Type type
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
                UpdateSprite();
            }
        }

        public Match3_Cell_Block block
        {
            get
            {
                return _block;
            }

            set
            {
                _block = value;
                UpdateSprite();
            }
        }

        public int blockLevel
        {
            get
            {
                return _blockLevel;
            }

            set
            {
                _blockLevel = value;
                UpdateSprite();
            }
        }

        public bool isSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                // Redraws only on an actual change.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    UpdateSprite();
                }
            }
        }

        public Match3_Item Item { get; protected set; }

        public Match3_Cell cellTop { get; protected set; }
        public Match3_Cell cellRight { get; protected set; }
        public Match3_Cell cellBot { get; protected set; }
        public Match3_Cell cellLeft { get; protected set; }

        public int X { get; protected set; }
        public int Y { get; protected set; }

        void Awake()
        {
            // Init assigns this again, so UpdateCoordinates has a transform even if Init runs
            // before Awake, as on an inactive object.
            _transform = transform;
        }

        /// <summary>
        /// Writes the backing fields directly so the cell is redrawn once; unlike SetItem, the type
        /// is taken as given, not derived from the item.
        /// </summary>
        public void Init(int x, int y, Match3_Cell_Type type, Match3_Item item, Match3_Cell_Block block = Match3_Cell_Block.Null, int blocklevel = 0)
        {
            _transform = transform;
            Item = item;
            _type = type;
            _block = block;
            _blockLevel = blocklevel;
            UpdateSprite();
            UpdateCoordinates(x, y);
        }

        /// <summary>
        /// A present item makes the cell type mirror the item type; no item makes it Empty, except
        /// that a Null cell stays Null.
        /// </summary>
        public void SetItem(Match3_Item item)
        {
            Item = item;
            if (Item != null)
            {
                type = Match3_EnumsContainer.Match3_Item_Type_To_Match3_Cell_Type(item.type);
            }
            else if (type != Match3_Cell_Type.Null)
            {
                type = Match3_Cell_Type.Empty;
            }
        }

        public void SetNeighbors(Match3_Cell top, Match3_Cell right, Match3_Cell bot, Match3_Cell left)
        {
            cellTop = top;
            cellRight = right;
            cellBot = bot;
            cellLeft = left;
            UpdateSprite();
        }

        /// <summary>
        /// Example: x 3, y 2 with CELL_SIZE 70 puts the cell at (210, 140), and its item is snapped
        /// to the same spot.
        /// </summary>
        public void UpdateCoordinates(int x, int y)
        {
            X = x;
            Y = y;
            _transform.localPosition = new Vector3(x * Match3_ConstContainer.CELL_SIZE, y * Match3_ConstContainer.CELL_SIZE, 0);
            if (Item != null)
            {
                Item.transform.localPosition = _transform.localPosition;
            }
        }

        public void PunchBlock(bool isBonusPunch)
        {
            // During the 0.5 s window only bonus punches start another coroutine, so overlapping
            // bonus punches each lower the level.
            if (!_isPunchBlockCoroutineWorking || isBonusPunch)
            {
                StartCoroutine(PunchBlockCoroutine());
            }
        }

        public Match3_Cell GetNeighbor(Match3_Direction direction)
        {
            return direction == Match3_Direction.Top ? cellTop :
                    direction == Match3_Direction.Left ? cellLeft :
                    direction == Match3_Direction.Bottom ? cellBot :
                    direction == Match3_Direction.Right ? cellRight :
                    null;
        }

        public static void NeighborItemWasExplode(Match3_Cell cell)
        {
            if (cell == null) return;

            // Only Box, Ice and Plant react to a neighbor's explosion; other blocks and empty
            // references are ignored.
            if (cell.block == Match3_Cell_Block.Box ||
                cell.block == Match3_Cell_Block.Ice ||
                cell.block == Match3_Cell_Block.Plant)
            {
                cell.PunchBlock(false);
            }
        }

        /// <summary>
        /// Touches only the four neighbors; the exploding cell's own block is left alone here.
        /// </summary>
        public static void ItemWasExplode(Match3_Cell cell)
        {
            if (cell != null)
            {
                NeighborItemWasExplode(cell.cellBot);
                NeighborItemWasExplode(cell.cellLeft);
                NeighborItemWasExplode(cell.cellRight);
                NeighborItemWasExplode(cell.cellTop);
            }
        }

        public static bool IsNeighbors(Match3_Cell cell1, Match3_Cell cell2)
        {
            // Unity's object-to-bool conversion makes missing or destroyed cells count as false.
            return cell1 && cell2 && (
                cell1.cellLeft == cell2 ||
                cell1.cellTop == cell2 ||
                cell1.cellRight == cell2 ||
                cell1.cellBot == cell2);
        }

        public static bool isValid(Match3_Cell cell)
        {
            // Valid means the cell exists, is not a Null hole and is not a Wall.
            return cell && cell.type != Match3_Cell_Type.Null && cell.block != Match3_Cell_Block.Wall;
        }

        public static bool isValidAndHaveItem(Match3_Cell cell)
        {
            // Also requires a non-Empty type and a live item.
            return isValid(cell) && cell.type != Match3_Cell_Type.Empty && cell.Item;
        }

        public static bool isValidAndHaveItemAndCanMatch3(Match3_Cell cell)
        {
            // Detonator items never take part in matches; an item in a Chain cell still matches,
            // but one under any other block does not.
            return isValidAndHaveItem(cell) && cell.Item.bonus != Match3_Item_Bonus.TypeDetonator && (cell.block == Match3_Cell_Block.Null || cell.block == Match3_Cell_Block.Chain);
        }

        public static bool isValidAndEmpty(Match3_Cell cell)
        {
            // A fillable slot: Empty type and no block at all.
            return isValid(cell) && cell.type == Match3_Cell_Type.Empty && cell.block == Match3_Cell_Block.Null;
        }

        public static bool isValidAndCanMoving(Match3_Cell cell)
        {
            // Even a Chain stops movement here, along with static, detonating or non-Stay items.
            return isValidAndHaveItem(cell) && cell.block == Match3_Cell_Block.Null && !cell.Item.isStaticForShuffling && !cell.Item.isDetonate && cell.Item.state == Match3_Item_State.Stay;
        }

        /// <summary>
        /// Draws the frame, background and block overlay from the current fields and the neighbors.
        /// </summary>
        void UpdateSprite()
        {
            if (_spriteCell != null)
            {
                _spriteCell.color = isSelected ? Color.green : Color.white;
                _spriteCell.depth = isSelected ? 2 : 1;
                MiniGameHelper.SetUIWidgetAlpha(_spriteCell, _type == Match3_Cell_Type.Null || _block == Match3_Cell_Block.Wall ? 0 : 1);
                MiniGameHelper.SetUIWidgetAlpha(_spriteCellBackground, _type == Match3_Cell_Type.Null ? 0 : 1);
                // Both sprites are sized 6 units larger than one grid step, for example 76 when
                // CELL_SIZE is 70.
                _spriteCell.height = _spriteCellBackground.height = _spriteCell.width = _spriteCellBackground.width = Match3_ConstContainer.CELL_SIZE + 6;
                // An edge shows a border when the cell is selected, has no neighbor there, or the
                // neighbor is an unblocked Null hole; otherwise it is hidden, so adjacent cells
                // read as one area.
                _spriteCell.leftType = isSelected || cellLeft == null || (cellLeft.type == Match3_Cell_Type.Null && cellLeft.block == Match3_Cell_Block.Null) ? UIBasicSprite.AdvancedType.Sliced : UIBasicSprite.AdvancedType.Invisible;
                _spriteCell.rightType = isSelected || cellRight == null || (cellRight.type == Match3_Cell_Type.Null && cellRight.block == Match3_Cell_Block.Null) ? UIBasicSprite.AdvancedType.Sliced : UIBasicSprite.AdvancedType.Invisible;
                _spriteCell.bottomType = isSelected || cellBot == null || (cellBot.type == Match3_Cell_Type.Null && cellBot.block == Match3_Cell_Block.Null) ? UIBasicSprite.AdvancedType.Sliced : UIBasicSprite.AdvancedType.Invisible;
                _spriteCell.topType = isSelected || cellTop == null || (cellTop.type == Match3_Cell_Type.Null && cellTop.block == Match3_Cell_Block.Null) ? UIBasicSprite.AdvancedType.Sliced : UIBasicSprite.AdvancedType.Invisible;
            }

            if (_spriteBlock != null)
            {
                // The block sprite is shown only when a block is present.
                MiniGameHelper.SetUISpriteNameOfSprite(_spriteBlock, Match3_EnumsContainer.Match3_Cell_Block_To_SpriteName(_block, blockLevel), _block != Match3_Cell_Block.Null);

                if (_block != Match3_Cell_Block.Null && Match3_ConstContainer.CELL_SIZE_COEF != 1f)
                {
                    _spriteBlock.width = (int)(_spriteBlock.width * Match3_ConstContainer.CELL_SIZE_COEF);
                    _spriteBlock.height = (int)(_spriteBlock.height * Match3_ConstContainer.CELL_SIZE_COEF);
                }
            }
        }

        /// <summary>
        /// Example: Ice at level 2 raises (Ice, 2) and drops to 1. A later punch raises (Ice, 1)
        /// and reaches 0, so the block is cleared and the item marked dirty. A block at level 0 is
        /// cleared on its first punch, and a cleared Plant adds to the field's
        /// PlantDestroyedLastStepCount.
        /// </summary>
        IEnumerator PunchBlockCoroutine()
        {
            _isPunchBlockCoroutineWorking = true;

            if (OnBlockPunched != null && block != Match3_Cell_Block.Null && block != Match3_Cell_Block.Wall)
            {
                OnBlockPunched(block, blockLevel);
            }

            if (blockLevel > 0) blockLevel--;

            if (blockLevel == 0 && block != Match3_Cell_Block.Null)
            {
                if (block == Match3_Cell_Block.Plant)
                {
                    Match3_Field.Instance.PlantDestroyedLastStepCount++;
                }

                block = Match3_Cell_Block.Null;
                Match3_Field.Instance.PutToDirtyList(Item);
            }

            yield return new WaitForSeconds(0.5f);
            _isPunchBlockCoroutineWorking = false;
        }

        /// <summary>
        /// Inspector context-menu commands that give this cell's item a bonus directly; they do
        /// nothing when there is no item.
        /// </summary>
        [ContextMenu("Horizontal")]
        void SetItemBonusHorizontal()
        {
            if (Item != null)
            {
                Item.bonus = Match3_Item_Bonus.HorizontalLine;
            }
        }

        [ContextMenu("Vertical")]
        void SetItemBonusVertical()
        {
            if (Item != null)
            {
                Item.bonus = Match3_Item_Bonus.VerticalLine;
            }
        }

        [ContextMenu("HorizontalVertical")]
        void SetItemBonusHorizontalVertical()
        {
            if (Item != null)
            {
                Item.bonus = Match3_Item_Bonus.HorizontalVerticalLines;
            }
        }

        [ContextMenu("Detonator")]
        void SetItemBonusDetonator()
        {
            if (Item != null)
            {
                Item.bonus = Match3_Item_Bonus.TypeDetonator;
            }
        }
    }
}
