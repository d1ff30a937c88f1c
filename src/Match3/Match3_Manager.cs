using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;

using UnityEngine;

namespace Match3
{
  /// <summary>
  /// Singleton-style controller for one match-3 round: loads the map, runs the step or time limit,
  /// scores hidden items and decides win or lose. Only the first instance to wake registers itself;
  /// later ones disable themselves.
  /// </summary>
  public class Match3_Manager : MonoBehaviour
  {
    /// <summary>
    /// Delegate для изменения состояния игры.
    /// </summary>
    public Action<Match3_GameState> OnGameStateChanged;
    /// <summary>
    /// Delegate событие, при победе. Выдает тип конечный тип игры и карту для этого уровня.
    /// </summary>
    public static Action<Match3_Item_Sprite_Set, Match3_MapData> OnWin;

    //----------------------------------------------------------
    //----------------------------------------------------------
    //----------------------------------------------------------

    /// <summary>
    /// Ссылка на себя.
    /// </summary>
    private static Match3_Manager _instance = null;
    /// <summary>
    /// Ссылка на менеджер бонусов.
    /// </summary>
    public Match3_BonusesManager bonusesManager;

    //----------------------------------------------------------
    //
    // VARIABLES AND COMPONENTS OF MANAGERS
    //
    //----------------------------------------------------------

    /// <summary>
    /// Ссылка на на корневой элемент окна мини-игры 3 в ряд.
    /// </summary>
    [SerializeField] private UIRoot _root;
    /// <summary>
    /// Ссылка на панель для ограничения видимости выделенных ячеек.
    /// </summary>
    [SerializeField] private UIPanel _panelField;
    /// <summary>
    /// Ссылка на панель для предотвращения игровых действий.
    /// </summary>
    [SerializeField] private UIPanel _panelBlock;
    /// <summary>
    /// Ссылка на виджет 1 в элементах окна мини-игры 3 в ряд.
    /// </summary>
    [SerializeField] private UIWidget _widgetTopRightElement1;
    /// <summary>
    /// Ссылка на виджет 2 в элементах окна мини-игры 3 в ряд.
    /// </summary>
    [SerializeField] private UIWidget _widgetTopRightElement2;
    /// <summary>
    /// Ссылка на виджет 3 в элементах окна мини-игры 3 в ряд.
    /// </summary>
    [SerializeField] private UIWidget _widgetTopRightElement3;
    /// <summary>
    /// Ссылка на виджет 4 в элементах окна мини-игры 3 в ряд.
    /// </summary>
    [SerializeField] private UIWidget _widgetTopRightElement4;
    /// <summary>
    /// Ссылка на виджет в левом верхнем углу.
    /// </summary>
    [SerializeField] private UIWidget _widgetTopLeft;
    /// <summary>
    /// Ссылка на спрайт (уровня? типа игры?) в левом верхнем углу.
    /// </summary>
    [SerializeField] private UISprite _spriteTopLeft;
    /// <summary>
    /// Ссылка на спрайт поля.
    /// </summary>
    [SerializeField] private UISprite _spriteField;
    /// <summary>
    /// Ссылка на спрайт бонуса при выборе.
    /// </summary>
    [SerializeField] private UISprite _spritePlayerBonus;
    /// <summary>
    /// Ссылка на лейбл с информацией о количестве сделанных игроком перемещений.
    /// </summary>
    [SerializeField] private UILabel _labelStep;
    /// <summary>
    /// Ссылка на лейбл с подписью к лейблу перемещений.
    /// </summary>
    [SerializeField] private UILabel _labelStepText;
    /// <summary>
    /// Ссылка на лейбл с информацией об оставшемся времени игрока.
    /// </summary>
    [SerializeField] private UILabel _labelTime;
    /// <summary>
    /// Ссылка на аниматор цвета лейбла перемещений.
    /// </summary>
    [SerializeField] private UILabelColorAnimation _labelStepColorAnimation;
    /// <summary>
    /// Ссылка на аниматор цвета лейбла с информацией об оставшемся времении игрока.
    /// </summary>
    [SerializeField] private UILabelColorAnimation _labelTimeColorAnimation;

    //----------------------------------------------------------
    //
    // PROPERTIES AND VARIABLES FOR CORE OF THE GAME
    //
    //----------------------------------------------------------
    private Match3_GameState _gameState;
    private Match3_GameType _gameType;
    private Match3_PlayerBonus _playerBonus;
    private Match3_MapData _currentMapData;
    //флаг успользуется для посылки сообщения об обновлении информации о количестве набранных очков
    private bool _wasChangedScoreLastGame;

    //----------------------------------------------------------
    private int _score;
    private int _steps;
    private float _time;
    /// <summary>
    /// Sentinel that no whole-second value reached by the timer is likely to equal, so the first
    /// assignment to TimeGame always refreshes the time label.
    /// </summary>
    private int _timeInt = -34632;

    /// <summary>
    /// Делегат изменения значения набранных очков.
    /// </summary>
    public System.Action OnScoreLastGameChanged;
    //----------------------------------------------------------



    /// <summary>
    /// Свойство для получения экземпляра менеджера.
    /// </summary>
    /// <value>Экземпляр менеджера.</value>
    public static Match3_Manager Instance
    {
      get { return _instance; }
    }

    //----------------------------------------------------------
    /// <summary>
    /// Свойство состояния в котором находится мини-игра.
    /// </summary>
    /// <value>Состояние мини-игры.</value>
    public Match3_GameState GameState
    {
      get { return _gameState; }
      protected set
      {
        // Assigning the same state again is a no-op, so listeners and OnEndGame fire only on a
        // real transition; repeated Dead assignments from Win, Lose and the back button do not
        // rerun the end-of-game cleanup.
        if (_gameState != value)
        {
          _gameState = value;
          if (OnGameStateChanged != null)
            OnGameStateChanged(_gameState);
          // Cleanup is tied to entering Dead rather than to Win or Lose, so every path that ends
          // the round resets the bonus cursor and label animations.
          if (_gameState == Match3_GameState.Dead)
            OnEndGame();
        }
      }
    }
    /// <summary>
    /// Свойство типа игры.
    /// </summary>
    /// <value>Тип игры (количество перемещений или лимит времени).</value>
    public Match3_GameType GameType
    {
      get { return _gameType; }
      protected set { _gameType = value; }
    }
    /// <summary>
    /// Свойство c типом бонуса, по которому можно определить работает ли бонус.
    /// </summary>
    /// <value>Тип бонуса, если не каким-то из определенных в перечислении значений (None), бонус работает.</value>
    public Match3_PlayerBonus PlayerBonus
    {
      get { return _playerBonus; }
      set
      {
        _playerBonus = value;
        // Hiding the bonus sprite by alpha (not by deactivating it) keeps it in the hierarchy;
        // FixedUpdate checks isActiveAndEnabled, so the cursor keeps following the pointer
        // whenever the object is active, even when alpha is zero.
        MiniGameHelper.SetUIWidgetAlpha(_spritePlayerBonus, _playerBonus == Match3_PlayerBonus.None ? 0f : 1f);
        MiniGameHelper.SetUISpriteNameOfSprite(_spritePlayerBonus, Match3_EnumsContainer.Match3_PlayerBonus_To_SpriteName(_playerBonus), true);
      }
    }
    //----------------------------------------------------------
    /// <summary>
    /// Свойство очков игрока в текущей игре.
    /// </summary>
    /// <value>Очки игрока.</value>
    public int Score
    {
      get { return _score; }
      protected set
      {
        // Only a real change raises the flag, so LateUpdate notifies score listeners at most once
        // per frame however many items were hidden in that frame.
        if (_score != value)
        {
          _score = value;
          _wasChangedScoreLastGame = true;
        }
      }
    }
    /// <summary>
    /// Свойство количества оставшихся перемещений.
    /// </summary>
    /// <value>Количество оставшихся перемещений.</value>
    public int Steps
    {
      get { return _steps; }
      protected set
      {
        // Setting the same value does not rewrite the label; LoadMap relies on this only when the
        // new map's step count differs from the old one.
        if (_steps != value)
        {
          _steps = value;
          UpdateStepsLabel();
        }
      }
    }
    /// <summary>
    /// Свойство оставшегося времени.
    /// </summary>
    /// <value>Количество оставшегося времени.</value>
    public float TimeGame
    {
      get { return _time; }
      protected set
      {
        if (_time != value)
        {
          _time = value;
          //отображать информацию о времени будем только в кратком формате (секунды)
          int timeInt = (int)_time;
          if (timeInt != _timeInt)
          {
            _timeInt = timeInt;
            UpdateTimeLabel();
          }
        }
      }
    }
    //----------------------------------------------------------
    //----------------------------------------------------------
    //----------------------------------------------------------
    /// <summary>
    /// Метод Unity. Вызовится один раз. Всегда до вызова метода Start.
    /// Инициализирует ссылки ссылками.
    /// </summary>
    void Awake()
    {
      // A second manager in the scene is disabled instead of replacing the first, so Instance
      // keeps pointing at the original.
      if (_instance == null)
        _instance = this;
      else if (_instance != this)
        enabled = false;
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод Unity. Вызовится один раз. Всегда до первого вызова метода Update.
    /// Инициализирует параметры.
    /// </summary>
    void Start()
    {
      // Forcing the sprite to update first makes its width and height current before they size the
      // clip region.
      _spriteField.Update();
      _panelField.clipOffset = _spriteField.transform.localPosition;
      // The clip region is 4 units wider and taller than the field sprite, so cell highlights at
      // the edge are not cut off. Example: a 600x600 field gives a 604x604 clip.
      _panelField.baseClipRegion = new Vector4(_panelField.baseClipRegion.x, _panelField.baseClipRegion.y,
                                               _spriteField.width + 4f, _spriteField.height + 4f);
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод начала игры - инициализация параметра.
    /// </summary>
    /// <param name="pathMap">Путь к карте для обновления.</param>
    public void LoadMap(string pathMap)
    {
      // Score is reset after the map loads but before the field is built, so points from the
      // previous round never carry into the new one.
      _currentMapData = LoadMapData(pathMap);
      Score = 0;
      GameType = _currentMapData.GameType;
      Steps = _currentMapData.StepsCount;
      TimeGame = _currentMapData.Time;

      MiniGameHelper.SetUIWidgetVisible(_labelStep, GameType == Match3_GameType.Step);
      MiniGameHelper.SetUIWidgetVisible(_labelStepText, GameType == Match3_GameType.Step);
      MiniGameHelper.SetUIWidgetVisible(_labelTime, GameType == Match3_GameType.Time);

      Match3_Field.Instance.Init(_currentMapData);
      // The blocking panel stays up until StartGame finishes, so the player cannot move rows
      // during the intro animation.
      MiniGameHelper.SetUIWidgetVisible(_panelBlock, true);
      StartCoroutine(StartGame(delay: 0.5f));
    }
    //----------------------------------------------------------
    /// <summary>
    /// Корутина для вывода интерфейса.
    /// </summary>
    /// <returns>The game coroutine.</returns>
    IEnumerator StartGame(float delay)
    {
      // In the tutorial the intro animation is skipped and play starts in the same frame.
      if (!GameManager.isTutorial)
      {
        yield return new WaitForSeconds(delay);

        _spriteTopLeft.transform.position = _root.transform.position;
        // The top-right elements start with delays of 0, 0.25, 0.5 and 0.75 seconds so they appear
        // one after another; they are not awaited, so the field fades in while they are still
        // showing.
        yield return StartCoroutine(MiniGameHelper.UIWidgetShowCoroutine(_widgetTopLeft, 1.5f));
        yield return new WaitForSeconds(1.3f);
        TweenPosition tp = TweenPosition.Begin(_spriteTopLeft.gameObject, 0.6f, Vector3.zero);
        tp.method = UITweener.Method.EaseIn;
        StartCoroutine(MiniGameHelper.UIWidgetShowCoroutine(_widgetTopRightElement1, 1.5f));
        StartCoroutine(MiniGameHelper.UIWidgetShowCoroutine(_widgetTopRightElement2, 1.5f, 0.25f));
        StartCoroutine(MiniGameHelper.UIWidgetShowCoroutine(_widgetTopRightElement3, 1.5f, 0.5f));
        StartCoroutine(MiniGameHelper.UIWidgetShowCoroutine(_widgetTopRightElement4, 1.5f, 0.75f));
        yield return new WaitForSeconds(0.25f);
        yield return StartCoroutine(MiniGameHelper.UIWidgetShowCoroutine(_panelField, 2f));
        yield return new WaitForSeconds(0.7f);
      }

      GameState = Match3_GameState.Play;

      MiniGameHelper.SetUIWidgetVisible(_panelBlock, false);
      // Checked only after the state becomes Play, so matches already present on the starting
      // field are resolved under normal rules.
      Match3_Field.Instance.CheckAllItems();
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод Unity. Обновление каждый игровой цикл.
    /// </summary>
    void Update()
    {
      // During the tutorial the timer never runs down and Win or Lose is never triggered from
      // here.
      if (GameManager.isTutorial) return;

      //если ограничение по времени - обновляем информацию о ходе игры
      if (GameType == Match3_GameType.Time && GameState == Match3_GameState.Play)
      {
        // Time stops at the first value at or below zero rather than being clamped, so TimeGame
        // can end slightly negative; the checks below use <= 0 for that reason.
        if (TimeGame > 0f)
          TimeGame -= Time.deltaTime;
        //цвет счетчика времени меняется в последние 15 секунд боя
        if (TimeGame <= 15f && !_labelTimeColorAnimation.IsPlay)
        {
          _labelTimeColorAnimation.Play();
        }
        else if (TimeGame > 15f && _labelTimeColorAnimation.IsPlay)
        {
          _labelTimeColorAnimation.Stop(true);
        }
        // The result waits until no items are moving or disappearing, so matches still in progress
        // when time runs out can still complete the goals.
        if (TimeGame <= 0f && Match3_Item.MovingItemsCount == 0 && Match3_Item.HidingItemsCount == 0)
        {
          // Win and Lose both set the state to Dead, so this branch runs in only one frame.
          if (Match3_Field.Instance.CheckTasks())
          {
            Win();
          }
          else
          {
            Lose();
          }
        }
      }
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод Unity. Обновление с постоянным интервалом.
    /// </summary>
    void FixedUpdate()
    {
      if (GameManager.isTutorial) return;

      //если выбран бонус, требуется выбор цели - спрайт бонуса следует за указателем
      if (GameState == Match3_GameState.Play && _spritePlayerBonus.isActiveAndEnabled)
      {
        // Converts the pointer position through the UI camera so the bonus sprite sits under the
        // cursor while keeping its own depth (z).
        Vector3 mPos = Room.RoomManager.Instance.cameraUI.ScreenToWorldPoint(Input.mousePosition);
        _spritePlayerBonus.transform.position = new Vector3(mPos.x, mPos.y, _spritePlayerBonus.transform.position.z);
      }
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод Unity. Обновление в конце каждого игрового цикла.
    /// </summary>
    void LateUpdate()
    {
      //если очки были изменены, вызываем событие
      if (_wasChangedScoreLastGame)
      {
        // The flag is cleared before listeners run, so a score change they make is reported in the
        // next frame instead of being lost.
        _wasChangedScoreLastGame = false;
        if (OnScoreLastGameChanged != null)
          OnScoreLastGameChanged();
      }
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод Unity. Вызывается при активации объекта, к которому привязан скрипт.
    /// Подписка на события.
    /// </summary>
    void OnEnable()
    {
      // Subscriptions follow enable and disable, so a disabled manager (including a duplicate
      // disabled in Awake) stops counting score and moves.
      Match3_Item.OnHideStart += Match3_Item_Hide;
      Match3_Item.OnUpgrade += Match3_Item_Upgrade;
      Match3_Item.OnMoved += WasMovedItem;
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод Unity. Вызывается при деактивации объекта, к которому привязан скрипт.
    /// Отписка от событий.
    /// </summary>
    void OnDisable()
    {
      Match3_Item.OnHideStart -= Match3_Item_Hide;
      Match3_Item.OnUpgrade -= Match3_Item_Upgrade;
      Match3_Item.OnMoved -= WasMovedItem;
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод для игрового события - смены состояния игры - Play.
    /// </summary>
    public void Play()
    {
      GameState = Match3_GameState.Play;
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод для игрового события - смены состояния игры - Pause.
    /// </summary>
    public void Pause()
    {
      GameState = Match3_GameState.Pause;
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод для игрового события - смены состояния игры - Dead.
    /// </summary>
    public void Dead()
    {
      GameState = Match3_GameState.Dead;
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод для скрытия визуальной составляющей интерфейса мини-игры.
    /// </summary>
    public void Hide()
    {
      MiniGameHelper.SetUIWidgetAlpha(0f, _widgetTopLeft, _widgetTopRightElement1, _widgetTopRightElement2, _widgetTopRightElement3, _widgetTopRightElement4);
      MiniGameHelper.SetUIWidgetAlpha(_panelField, 0f);
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод дял игрового события - вывода информации об успешном окончании игры.
    /// </summary>
    [ContextMenu("Win")]
    public void Win()
    {
      // In the tutorial there is no win popup or reward, and the state is not changed here.
      if (GameManager.isTutorial)
        return;

      // Set first so the timer in Update and step counting stop before the popup is shown.
      GameState = Match3_GameState.Dead;

      GameManager gm = GameManager.Instance;
      int currentLevel = gm.CurrentLevel;
      int value = 0;
      int experience = 0;
      string soundName = string.Empty;

      switch (GameManager.SpriteSet)
      {
        case Match3_Item_Sprite_Set.Education:
          // For Education the value shown is experience gained within the current level (total
          // minus the total needed to reach this level).
          value = gm.CurrentExperience - gm.experience.GetGlobalExperienceForCurrentLevel(currentLevel);
          //если это уровень выше 15, не увеличивать опыт
          experience = gm.experience.IsHighLevel(gm.CurrentLevel) ? 0 : _currentMapData.Experience;
          soundName = "cat_education";
          break;
        case Match3_Item_Sprite_Set.Food:
          // The needs are scaled by 100 for display. Example: a food value of 0.73 gives 73.
          value = (int)(gm.CurrentFood * 100f);
          experience = 50;
          soundName = "cat_eat";
          break;
        case Match3_Item_Sprite_Set.Smile:
          value = (int)(gm.CurrentSmile * 100f);
          experience = 35;
          soundName = "cat_game";
          break;
        case Match3_Item_Sprite_Set.Health:
          value = (int)(gm.CurrentHealth * 100f);
          experience = 25;
          soundName = "cat_health";
          break;
      }
      // The popup arguments go in a fixed order: level, value, experience, sound name.
      Room.RoomManager.Instance.ShowPopup(Room.PopupType.Win, 0, new object[] { currentLevel, value, experience, soundName });

      if (OnWin != null)
        OnWin(GameManager.SpriteSet, _currentMapData);
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод для игрового события - вывода информации о неудачном окончании игры.
    /// </summary>
    [ContextMenu("Lose")]
    public void Lose()
    {
      GameState = Match3_GameState.Dead;

      Room.RoomManager.Instance.ShowPopup(Room.PopupType.Lose);
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод - событие - одна из позиций игрового поля изменена.
    /// </summary>
    /// <param name="item">Позиция.</param>
    public void WasMovedItem(Match3_Item item)
    {
      //если играем по количеству ходов - учитываем перемещенеия, если они завершены - делаем проверку на конец игры
      if (GameType == Match3_GameType.Step)
      {
        // Each moved item uses one step. Reaching zero does not end the round here; the end check
        // is elsewhere.
        Steps--;
        // The warning color starts at 5 steps or fewer; Play ignores calls while it is already
        // running.
        if (Steps <= 5)
        {
          _labelStepColorAnimation.Play();
        }
      }
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод - событие - позиция завершила анимацию улучшения.
    /// </summary>
    /// <param name="item">Позиция.</param>
    void Match3_Item_Upgrade(Match3_Item item)
    {
      Match3_EffectsManager.SetFirework(item.transform.position);
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод - событие - позиция начала уничтожаться.
    /// </summary>
    /// <param name="item">Позиция.</param>
    private void Match3_Item_Hide(Match3_Item item)
    {
      // Points per hidden item: 100 for a TypeDetonator bonus, 20 for an item with no bonus, 50
      // for any other bonus.
      int scoreCount = (item.bonus == Match3_Item_Bonus.TypeDetonator) ? 100 : (item.bonus == Match3_Item_Bonus.Null ? 20 : 50);
      Score += scoreCount;
      Vector3 scorePosition = item.transform.position;
      Match3_EffectsManager.SetScore(scorePosition, scoreCount);

      // Filled by the field queries below. A bolt effect is spawned only when a query returns
      // true.
      Vector3 electricityPosition = Vector3.zero;
      int power = 0;

      switch (item.bonus)
      {
        // Both bolts share electricityPosition and power; the vertical query overwrites what the
        // horizontal one set, so the horizontal effect must be spawned before that query.
        case Match3_Item_Bonus.HorizontalVerticalLines:     //электрический разряд по строке и столбцу
          if (Match3_Field.Instance.GetParamsForHorizontalElectricityBolt(item, ref electricityPosition, ref power))
          {
            Match3_EffectsManager.SetElectricBolt(electricityPosition, power);
          }

          if (Match3_Field.Instance.GetParamsForVerticalElectricityBolt(item, ref electricityPosition, ref power))
          {
            Match3_EffectsManager.SetElectricBolt(electricityPosition, power, true);
          }
          Match3_EffectsManager.SetBubble(scorePosition);
          break;
        case Match3_Item_Bonus.VerticalLine:                //электрический разряд по столбцу
          if (Match3_Field.Instance.GetParamsForVerticalElectricityBolt(item, ref electricityPosition, ref power))
          {
            Match3_EffectsManager.SetElectricBolt(electricityPosition, power, true);
          }
          Match3_EffectsManager.SetBubble(scorePosition);
          break;
        case Match3_Item_Bonus.HorizontalLine:              //электрический разряд по строке
          if (Match3_Field.Instance.GetParamsForHorizontalElectricityBolt(item, ref electricityPosition, ref power))
          {
            Match3_EffectsManager.SetElectricBolt(electricityPosition, power);
          }
          Match3_EffectsManager.SetBubble(scorePosition);
          break;
        case Match3_Item_Bonus.TypeDetonator://взрыв "пузыря"
          Match3_EffectsManager.SetBubble(scorePosition);
          break;

        default:
          Match3_EffectsManager.SetStars(scorePosition);
          break;
      }
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод события - финального подведения итогов при завершении игры.
    /// </summary>
    private void OnEndGame()
    {
      PlayerBonus = Match3_PlayerBonus.None;

      if (_labelStepColorAnimation.IsPlay)
      {
        // Stop() defaults to reset = true, so the label goes back to the color it had before the
        // animation began.
        _labelStepColorAnimation.Stop();
      }
      if (_labelTimeColorAnimation.IsPlay)
      {
        _labelTimeColorAnimation.Stop();
      }
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод обновления лейбла оставшихся шагов.
    /// </summary>
    private void UpdateStepsLabel()
    {
      _labelStep.text = _steps.ToString();
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод обновления лейбла времени.
    /// </summary>
    private void UpdateTimeLabel()
    {
      // Formats as mm:ss. Example: 125.7 seconds shows as 02:05. A negative remainder after the
      // timer overshoots is truncated toward zero, so it can show 00:00.
      _labelTime.text = ((int)(_time / 60)).ToString("00") + ":" + ((int)(_time % 60)).ToString("00");
    }
    //----------------------------------------------------------
    /// <summary>
    /// Метод - событие - обработка на нажатие кнопки закрытия мини-игры.
    /// </summary>
    public void ClickButtonBack()
    {
      //sound click button
      MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);

      // Ending the round before leaving makes OnEndGame run and stops the timer even though no
      // popup is shown.
      GameState = Match3_GameState.Dead;
      Room.RoomManager.Instance.SetRoomMode();
    }
    //----------------------------------------------------------
    public static Match3_MapData LoadMapData(string path)
    {
      // Reads a level from an XML TextAsset under Resources. The map node needs sizex, sizey and
      // gametype; stepscount, time and experience are optional and stay 0 when absent.
      Match3_MapData mapData = new Match3_MapData();
      Debug.Log("Loading map: " + path);
      mapData.MapName = path.Substring(path.LastIndexOf('/') + 1);

      TextAsset xmlText = Resources.Load(path) as TextAsset;
      XmlDocument xmlObject = new XmlDocument();
      // Clearing the resolver stops the parser from fetching external entities or DTDs named in
      // the file.
      xmlObject.XmlResolver = null;
      xmlObject.LoadXml(xmlText.text);
      // The first map element anywhere in the document is used; any other map elements are
      // ignored.
      XmlNode mapNode = xmlObject.SelectSingleNode("//map");

      mapData.MapWidth = Convert.ToInt32(mapNode.Attributes["sizex"].InnerText);
      mapData.MapHeight = Convert.ToInt32(mapNode.Attributes["sizey"].InnerText);
      mapData.GameType = (Match3_GameType)Convert.ToInt32(mapNode.Attributes["gametype"].InnerText);
      if (mapNode.Attributes["stepscount"] != null)
      {
        mapData.StepsCount = Convert.ToInt32(mapNode.Attributes["stepscount"].InnerText);
      }
      if (mapNode.Attributes["time"] != null)
      {
        mapData.Time = Convert.ToSingle(mapNode.Attributes["time"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
      }
      if (mapNode.Attributes["experience"] != null)
      {
        mapData.Experience = Convert.ToInt32(mapNode.Attributes["experience"].InnerText);
      }

      XmlNodeList tasksNodes = mapNode.SelectNodes("task");
      foreach (XmlNode taskNode in tasksNodes)
      {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        for (int i = 0; i < taskNode.Attributes.Count; ++i)
        {
          // A task element with the same attribute name twice makes Dictionary.Add throw and stops
          // the load.
          dic.Add(taskNode.Attributes[i].Name, taskNode.Attributes[i].InnerText);
        }
        mapData.ListTasksData.Add(dic);
      }

      XmlNodeList arrowsNodes = mapNode.SelectNodes("arrow");
      foreach (XmlNode arrowNode in arrowsNodes)
      {
        int rowIndex = 0;
        Match3_Direction direction = Match3_Direction.Top;

        // An arrow with no row attribute goes to row 0, and one with no direction or an unknown
        // direction points to Top.
        if (arrowNode.Attributes["row"] != null)
        {
          rowIndex = Convert.ToInt32(arrowNode.Attributes["row"].InnerText);
        }
        if (arrowNode.Attributes["direction"] != null)
        {
          switch (arrowNode.Attributes["direction"].InnerText)
          {
            case "0":
            case "top":
            case "Top":
              direction = Match3_Direction.Top;
              break;
            case "1":
            case "right":
            case "Right":
              direction = Match3_Direction.Right;
              break;
            case "2":
            case "bottom":
            case "Bottom":
              direction = Match3_Direction.Bottom;
              break;
            case "3":
            case "left":
            case "Left":
              direction = Match3_Direction.Left;
              break;
          }
        }
        mapData.ListArrows.Add(new Match3_ArrowData { rowIndex = rowIndex, direction = direction });
      }

      XmlNodeList itemTypesNodes = mapNode.SelectNodes("itemtype");
      foreach (XmlNode itemTypeNode in itemTypesNodes)
      {
        Match3_Item_Type itemType = Match3_EnumsContainer.XMLString_To_Match3_Item_Type(itemTypeNode.InnerText);
        // Repeated item types are kept only once, so the list holds distinct types in the order
        // they first appear.
        if (!mapData.ListItemTypes.Contains(itemType))
        {
          mapData.ListItemTypes.Add(itemType);
        }
      }

      // The grid is indexed [x, y], so each cell x must be in 0..sizex-1 and y in 0..sizey-1, or
      // the store below throws. A position listed twice keeps the later cell; a position never
      // listed stays null.
      Match3_CellData[,] cellsData = new Match3_CellData[mapData.MapWidth, mapData.MapHeight];
      XmlNodeList cellsNodes = mapNode.SelectNodes("cell");
      foreach (XmlNode cellNode in cellsNodes)
      {
        Match3_CellData cellData = new Match3_CellData();

        cellData.X = Convert.ToInt32(cellNode.Attributes["x"].InnerText);
        cellData.Y = Convert.ToInt32(cellNode.Attributes["y"].InnerText);

        // Child elements with unknown names are ignored, and fields not given keep their default
        // values.
        foreach (XmlNode childNode in cellNode)
        {
          switch (childNode.Name)
          {
            case "type":
              cellData.Type = Match3_EnumsContainer.XMLString_To_Match3_Cell_Type(childNode.InnerText);
              break;
            case "bonus":
              cellData.ItemBonus = Match3_EnumsContainer.XMLString_To_Match3_Item_Bonus(childNode.InnerText);
              break;
            case "blockcell":
              cellData.Block = Match3_EnumsContainer.XMLString_To_Match3_Cell_Block(childNode.InnerText);
              break;
            case "blocklevel":
              cellData.BlockLevel = Convert.ToInt32(childNode.InnerText);
              break;
            case "blockitem":
              cellData.ItemBlock = Match3_EnumsContainer.XMLString_To_Match3_Item_Block(childNode.InnerText);
              break;
            case "isstaticitem":
              cellData.isStaticItem = Convert.ToBoolean(childNode.InnerText);
              break;
          }
        }

        cellsData[cellData.X, cellData.Y] = cellData;
      }

      // Cells are flattened row by row, x first. Example: a 3x2 map gives
      // (0,0),(1,0),(2,0),(0,1),(1,1),(2,1). Empty positions are added as null entries.
      for (int y = 0; y < cellsData.GetLength(1); ++y)
      {
        for (int x = 0; x < cellsData.GetLength(0); ++x)
        {
          mapData.ListCellsData.Add(cellsData[x, y]);
        }
      }
      return mapData;
    }
    //----------------------------------------------------------
  }
  //----------------------------------------------------------
  //----------------------------------------------------------
  //----------------------------------------------------------
  public class Match3_MapData
  {
    public int MapWidth;
    public int MapHeight;
    public string MapName = string.Empty;
    public int StepsCount;
    public float Time;
    public int Experience;

    public Match3_GameType GameType;
    public List<Dictionary<string, string>> ListTasksData = new List<Dictionary<string, string>>();
    public List<Match3_Item_Type> ListItemTypes = new List<Match3_Item_Type>();
    public List<Match3_ArrowData> ListArrows = new List<Match3_ArrowData>();
    public List<Match3_CellData> ListCellsData = new List<Match3_CellData>();
  }
  //----------------------------------------------------------
  //----------------------------------------------------------
  //----------------------------------------------------------
  public class Match3_CellData
  {
    public int X;
    public int Y;
    public Match3_Cell_Type Type;
    public Match3_Cell_Block Block;
    public int BlockLevel;
    public Match3_Item_Bonus ItemBonus;
    public Match3_Item_Block ItemBlock;
    public bool isStaticItem;
  }
  //----------------------------------------------------------
  public class Match3_ArrowData
  {
    public int rowIndex;
    public Match3_Direction direction;
  }
  //----------------------------------------------------------
  //----------------------------------------------------------
  //----------------------------------------------------------
}
