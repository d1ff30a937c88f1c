using UnityEngine;

namespace Match3
{
  /// <summary>
  /// Goal to destroy a number of items of one type, optionally with a specific bonus.
  /// </summary>
  public class Match3_TaskItemStep : Match3_TaskBase
  {
    [SerializeField] private UISprite _spriteItem;
    [SerializeField] private UISprite _spriteBonus;
    [SerializeField] private UISprite _spriteDone;
    [SerializeField] private UILabel _label;
    private Match3_Item_Type _itemType;
    private Match3_Item_Bonus _itemBonus;
    //флаг для определения нужно ли учитывать бонус
    private bool _needCheckBonus;
    private int _needCount = 10;

    public Match3_Item_Type itemType { get { return _itemType; } }
    public Match3_Item_Bonus itemBonus { get { return _itemBonus; } }

    public bool needCheckBonus { get { return _needCheckBonus; } }
    public int needCount { get { return _needCount; } }


    void OnEnable()
    {
      Match3_Item.OnHideMoment += AddCount;
    }

    void OnDisable()
    {
      Match3_Item.OnHideMoment -= AddCount;
    }

    //----------------------------------------------------------
    /// <summary>
    /// Методинициализации параметров задачи.
    /// </summary>
    /// <param name="ItemType">Item type.</param>
    /// <param name="NeedCount">Need count.</param>
    /// <param name="ItemBonus">Item bonus.</param>
    /// <param name="NeedCheckBonus">If set to <c>true</c> need check bonus.</param>
    public void Init(Match3_Item_Type ItemType, int NeedCount, Match3_Item_Bonus ItemBonus = Match3_Item_Bonus.Null, bool NeedCheckBonus = false)
    {
      _itemType = ItemType;
      _itemBonus = ItemBonus;
      _needCount = NeedCount;
      _needCheckBonus = NeedCheckBonus;
      MiniGameHelper.SetUISpriteNameOfSprite(_spriteItem, Match3_EnumsContainer.Match3_Item_Type_To_SpriteName(_itemType, GameManager.SpriteSet), true);
      MiniGameHelper.SetUISpriteNameOfSprite(_spriteBonus,
                                             _needCheckBonus ? Match3_EnumsContainer.Match3_Item_Bonus_To_SpriteName(_itemBonus) :
                                             string.Empty, _needCheckBonus);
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
    /// Метод доступа к спрайту с содержимым объекта.
    /// </summary>
    /// <returns>Спрайт.</returns>
    public UISprite GetSpriteItem()
    {
      return _spriteItem;
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод события - событиесрабатывает при уничтожении элемента.
    /// </summary>
    /// <param name="item">Item.</param>
    private void AddCount(Match3_Item item)
    {
      if (needCount <= 0) return;
      if (item.type == itemType)
      {
        // Without a bonus check, any item of the type counts except a TypeDetonator. With a bonus
        // check, only items whose bonus equals the target count. An item whose bonus equals the
        // stored bonus also counts when no bonus check is set.
        if ((!_needCheckBonus && item.bonus != Match3_Item_Bonus.TypeDetonator) || item.bonus == _itemBonus)
        {
          _needCount--;
          MiniGameHelper.SetUILabelText(_label, _needCount.ToString());
          if (IsDone())
          {
            MiniGameHelper.SetUIWidgetVisible(_label, false);
            MiniGameHelper.SetUIWidgetVisible(_spriteDone, true);
          }
        }
      }
    }
    //----------------------------------------------------------
  }
}
