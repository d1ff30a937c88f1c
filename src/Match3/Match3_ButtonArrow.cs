/*
 * An arrow on one edge of the board; clicking it shifts one row or column one step via
 * Match3_Field.MoveRow. Init stores the index and direction and places and rotates the arrow just
 * outside the grid. Start scales the sprite and collider by CELL_SIZE_COEF.
 */
using UnityEngine;

namespace Match3
{
    public class Match3_ButtonArrow : MonoBehaviour
    {
        [SerializeField]
        UISprite _spriteArrow;
        [SerializeField]
        BoxCollider _collider;

        /// <summary>
        /// For Top and Bottom arrows this is a column index (it sets x); for Left and Right it is a
        /// row index (it sets y).
        /// </summary>
        int _rowIndex;
        Match3_Direction _direction;

        public int rowIndex { get { return _rowIndex; } }
        public Match3_Direction direction { get { return _direction; } }

        /// <summary>
        /// Multiplies the current sizes, for example a 100-wide sprite with coefficient 0.8 becomes
        /// 80; Unity calls Start only once, so the scaling does not compound.
        /// </summary>
        void Start()
        {
            _spriteArrow.width = (int)(_spriteArrow.width * Match3_ConstContainer.CELL_SIZE_COEF);
            _spriteArrow.height = (int)(_spriteArrow.height * Match3_ConstContainer.CELL_SIZE_COEF);
            _collider.size = new Vector3(_collider.size.x * Match3_ConstContainer.CELL_SIZE_COEF, _collider.size.y * Match3_ConstContainer.CELL_SIZE_COEF, _collider.size.z);
        }

        /// <summary>
        /// With CELL_SIZE 70 and RowCount 8, a Top arrow with index 2 sits at (140, 560), one step
        /// above the top row at y 490. Bottom and Left arrows sit one step below or left of index
        /// 0. Rotations are 0, -90, 180 and 90 degrees for Top, Right, Bottom and Left.
        /// </summary>
        public void Init(int index, Match3_Direction dir)
        {
            _rowIndex = index;
            _direction = dir;

            switch (direction)
            {
                case Match3_Direction.Top:
                    transform.localPosition = new Vector3(rowIndex * Match3_ConstContainer.CELL_SIZE, Match3_Field.Instance.RowCount * Match3_ConstContainer.CELL_SIZE, 0);
                    transform.localRotation = Quaternion.identity;
                    break;
                case Match3_Direction.Right:
                    transform.localPosition = new Vector3(Match3_Field.Instance.ColumnCount * Match3_ConstContainer.CELL_SIZE, rowIndex * Match3_ConstContainer.CELL_SIZE, 0);
                    transform.localRotation = Quaternion.Euler(0, 0, -90);
                    break;
                case Match3_Direction.Bottom:
                    transform.localPosition = new Vector3(rowIndex * Match3_ConstContainer.CELL_SIZE, -Match3_ConstContainer.CELL_SIZE, 0);
                    transform.localRotation = Quaternion.Euler(0, 0, 180);
                    break;
                case Match3_Direction.Left:
                    transform.localPosition = new Vector3(-Match3_ConstContainer.CELL_SIZE, rowIndex * Match3_ConstContainer.CELL_SIZE, 0);
                    transform.localRotation = Quaternion.Euler(0, 0, 90);
                    break;
            }
        }

        public void ClickButtonArrow()
        {
            // 1u asks for a shift of exactly one cell.
            Match3_Field.Instance.MoveRow(rowIndex, direction, 1u);
        }
    }
}
