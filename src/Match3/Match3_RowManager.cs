using UnityEngine;

namespace Match3
{
  /// <summary>
  /// Holds the index and scroll step limits for one movable row. Its arrow buttons each shift the
  /// row by exactly one position through the field.
  /// </summary>
  public class Match3_RowManager : MonoBehaviour
  {

    protected int stepCountLeft;
    protected int stepCountRight;
    protected int stepCountBottom;
    protected int stepCountTop;
    /// <summary>
    /// Documented as starting from 1; it is cast to int unchanged when passed to MoveRow.
    /// </summary>
    protected uint _rowIndex;//для индикации принадлежности ряду много раз запрашивается

    /// <summary>
    /// Свойство доступа к номеру ряда.
    /// </summary>
    /// <value>Номер ряда в поле от 1.</value>
    public uint RowIndex { get { return _rowIndex; } }


    void Start()
    {

    }

    /// <summary>
    /// Метод инициализации компонентов ряда.
    /// </summary>
    /// <param name="Index">Индекс номера ряда.</param>
    /// <param name="IsLeftMove">Если <c>true</c>, возможна прокрутка влево.</param>
    /// <param name="StepCountLeft">Количество позиций прокрутки влево.</param>
    /// <param name="IsRightMove">Если <c>true</c>, возможна прокрутка вправо.</param>
    /// <param name="StepCountRight">Количество позиций прокрутки вправо.</param>
    /// <param name="IsTopMove">Если <c>true</c>, возможна прокрутка вверх.</param>
    /// <param name="StepCountTop">Количество позиций прокрутки вверх.</param>
    /// <param name="IsBottomMove">Если <c>true</c>, возможна прокрутка вниз.</param>
    /// <param name="StepCountBottom">Количество позиций прокрутки вниз.</param>
    public void Init(uint Index, bool IsLeftMove, int StepCountLeft, bool IsRightMove, int StepCountRight,
                                 bool IsTopMove, int StepCountTop, bool IsBottomMove, int StepCountBottom)
    {
      _rowIndex = Index;
      stepCountLeft = StepCountLeft;
      stepCountRight = StepCountRight;
      stepCountTop = StepCountTop;
      stepCountBottom = StepCountBottom;
      // The row object is placed at the field's origin; the arrow buttons are expected to be laid
      // out relative to it.
      transform.position = Match3_Field.Instance.transform.position;
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод - событие - обработка игрового события клик по левой стрелке.
    /// </summary>
    public void ButtonClickLeft()
    {
      Match3_Field.Instance.MoveRow((int)_rowIndex, Match3_Direction.Left, 1u);
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод - событие - обработка игрового события клик по правой стрелке.
    /// </summary>
    public void ButtonClickRight()
    {
      Match3_Field.Instance.MoveRow((int)_rowIndex, Match3_Direction.Right, 1u);
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод - событие - обработка игрового события клик по нижней стрелке.
    /// </summary>
    public void ButtonClickBottom()
    {
      Match3_Field.Instance.MoveRow((int)_rowIndex, Match3_Direction.Bottom, 1u);
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод - событие - обработка игрового события клик по верхней стрелке.
    /// </summary>
    public void ButtonClickTop()
    {
      Match3_Field.Instance.MoveRow((int)_rowIndex, Match3_Direction.Top, 1u);
    }
    //----------------------------------------------------------
  }
  //----------------------------------------------------------
}
