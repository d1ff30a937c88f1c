/*
 * Shows a score goal as the current score over a target, which stays 1000 until Init sets it. It
 * listens to the manager's OnScoreLastGameChanged, which the manager raises from LateUpdate at
 * most once per frame after Score changes. Once the score reaches the target, it swaps the labels
 * for a done sprite. It needs Match3_Manager.Instance set whenever it is enabled or disabled.
 */
using UnityEngine;

namespace Match3
{
  public class Match3_TaskScoreStep : Match3_TaskBase
  {
    [SerializeField] private UISprite _spriteScore;
    [SerializeField] private UISprite _spriteDone;
    [SerializeField] private UILabel _label1;
    [SerializeField] private UILabel _label2;
    private int _needCount = 1000;

    public int needCount
    {
      get
      {
        return _needCount;
      }
    }

    void OnEnable()
    {
      Match3_Manager.Instance.OnScoreLastGameChanged += AddCount;
    }

    void OnDisable()
    {
      Match3_Manager.Instance.OnScoreLastGameChanged -= AddCount;
    }

    //----------------------------------------------------------
    /// <summary>
    /// Метод инициализации компонентов задачи.
    /// </summary>
    /// <param name="NeedCount">Количество за которое присваивается звезда.</param>
    public void Init(int NeedCount)
    {
      _needCount = NeedCount;
      MiniGameHelper.SetUILabelText(_label1, Match3_Manager.Instance.Score.ToString() + "/");
      MiniGameHelper.SetUILabelText(_label2, _needCount.ToString());
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод проверки выполнения условий задачи.
    /// </summary>
    /// <returns><c>True</c> - условие выполнено, <c>false</c> - не выполнено.</returns>
    public override bool IsDone()
    {
      // Reads the manager's live score, so 1020 against a target of 1000 counts as done.
      return Match3_Manager.Instance.Score >= needCount;
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод - событие - обновления счетчика очков.
    /// </summary>
    private void AddCount()
    {
      MiniGameHelper.SetUILabelText(_label1, Match3_Manager.Instance.Score.ToString() + "/");
      // The done sprite's active state keeps the swap to a single run; later scores only rewrite
      // the hidden label.
      if (IsDone() && !_spriteDone.gameObject.activeSelf)
      {
        MiniGameHelper.SetUIWidgetVisible(_label1, false);
        MiniGameHelper.SetUIWidgetVisible(_label2, false);
        MiniGameHelper.SetUIWidgetVisible(_spriteDone, true);
      }
    }
    //----------------------------------------------------------
  }
  //----------------------------------------------------------
}
