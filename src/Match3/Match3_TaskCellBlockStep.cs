/*
 * Tracks a goal of breaking cell blocks of one type and level, counting down from the amount set
 * in Init (10 until then). While the task is enabled, each Match3_Cell.OnBlockPunched event can
 * lower the counter, and IsDone holds once the counter reaches zero or below. Plant blocks take
 * their count from the field's current number of plant-blocked items instead of a running tally.
 */
using UnityEngine;

namespace Match3
{
  public class Match3_TaskCellBlockStep : Match3_TaskBase
  {
    [SerializeField] private UISprite _spriteBlock;
    [SerializeField] private UISprite _spriteDone;
    [SerializeField] private UILabel _label;
    private Match3_Cell_Block _cellBlock;
    private int _cellBlockLevel;
    private int _needCount = 10;

    public Match3_Cell_Block cellBlock { get { return _cellBlock; } }
    public int cellBlockLevel { get { return _cellBlockLevel; } }
    public int needCount { get { return _needCount; } }

    void OnEnable()
    {
      Match3_Cell.OnBlockPunched += AddCount;
    }

    void OnDisable()
    {
      Match3_Cell.OnBlockPunched -= AddCount;
    }

    //обновляем счетчик по текущему количеству растений на поле
    public override void UpdateCount()
    {
      // Only Plant tasks resync here; for other block types the count changes only through
      // AddCount. Unlike AddCount, reaching zero here shows the done sprite without hiding the
      // label.
      if (cellBlock == Match3_Cell_Block.Plant)
      {
        _needCount = Match3_Field.Instance.GetItemsWithBlockCount(Match3_Cell_Block.Plant);
        _label.text = _needCount.ToString();

        if (IsDone())
        {
          MiniGameHelper.SetUIWidgetVisible(_spriteDone, true);
        }
      }
    }

    /// <summary>
    /// Инициализация параметров задачи.
    /// </summary>
    /// <param name="CellBlock">Тип плашки.</param>
    /// <param name="CellBlockLevel">Уровень плашки.</param>
    /// <param name="NeedCount">Необходимое количество.</param>
    public void Init(Match3_Cell_Block CellBlock, int CellBlockLevel, int NeedCount)
    {
      _cellBlock = CellBlock;
      _cellBlockLevel = CellBlockLevel;
      _needCount = NeedCount;
      MiniGameHelper.SetUISpriteNameOfSprite(_spriteBlock, Match3_EnumsContainer.Match3_Cell_Block_To_SpriteName(CellBlock, CellBlockLevel), true);
      MiniGameHelper.SetUIWidgetVisible(_label, true);
      MiniGameHelper.SetUILabelText(_label, _needCount.ToString());
    }
    //----------------------------------------------------------
    /// <summary>
    /// Перегрузка метода проверки выполнения условий задачи.
    /// </summary>
    /// <returns><c>True</c> - условие выполнено, <c>false</c> - не выполнено.</returns>
    public override bool IsDone()
    {
      return needCount <= 0;
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод требуемый для - события - одна из плашек разрушена.
    /// </summary>
    /// <param name="block">Block.</param>
    /// <param name="blockLevel">Уровень.</param>
    private void AddCount(Match3_Cell_Block block, int blockLevel)
    {
      // Once the goal is met, further punches are ignored, so the shown zero is not overwritten.
      if (needCount <= 0) return;
      // A punch of the matching type counts. For Plant, the remainder becomes the field's plant
      // count minus one, so 4 on the field gives 3. For other types it drops by one only when
      // blockLevel equals the task's level, so a level-2 punch leaves a level-1 task unchanged.
      if (block == cellBlock)
      {
        //вычитание осуществляем с учетом обновления количества растений
        _needCount = cellBlock == Match3_Cell_Block.Plant ? Match3_Field.Instance.GetItemsWithBlockCount(Match3_Cell_Block.Plant) - 1 :
          (blockLevel == _cellBlockLevel ? _needCount - 1 : _needCount);
        MiniGameHelper.SetUILabelText(_label, _needCount.ToString());

        if (IsDone())
        {
          MiniGameHelper.SetUIWidgetVisible(_label, false);
          MiniGameHelper.SetUIWidgetVisible(_spriteDone, true);
        }
      }
    }
    //----------------------------------------------------------
  }
}
