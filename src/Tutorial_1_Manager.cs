/*
 * Runs the first tutorial as a step machine over one shared _step field. It covers a room intro, a
 * scripted match-three board, then the shop, interior and bonuses screens, and ends by marking the
 * tutorial finished and reloading the room scene. Steps advance from three sources: button
 * handlers that add one, match-three move events at steps 3, 4 and 6, and timers at steps 5 and 7.
 * SetStep does all showing, hiding, camera and collider work for the step it enters.
 */
using UnityEngine;
using System.Collections;

public class Tutorial_1_Manager : MonoBehaviour
{
    public Camera cameraRoom;
    public Camera cameraUI;
    public UIRoot rootMatch3;
    public UIRoot rootRoom;
    public UIPanel panelMain;

    [SerializeField]
    protected UIWidget _rootStep1;
    [SerializeField]
    protected UIButton _buttonSkipTutorial;
    [SerializeField]
    protected UIButton _buttonStartTutorial;
    [SerializeField]
    protected UISprite _spriteCat;
    [SerializeField]
    protected UISprite _spriteCloud;

    [SerializeField]
    protected UIWidget _rootStep2;
    [SerializeField]
    protected UIButton _buttonFood;
    [SerializeField]
    protected UILabel _labelStep1;
    [SerializeField]
    protected UILabel _labelStep3;

    [SerializeField]
    protected Tutorial_1_Hand _hand1;
    [SerializeField]
    protected Tutorial_1_Hand _hand2;
    [SerializeField]
    protected Tutorial_1_Hand _hand3;
    [SerializeField]
    protected Tutorial_1_Hand _hand4;
    [SerializeField]
    protected Tutorial_1_Hand _hand5;
    [SerializeField]
    protected Tutorial_1_Hand _hand6;
    [SerializeField]
    protected Tutorial_1_Hand _hand7;
    [SerializeField]
    protected Tutorial_1_Hand _hand8;
    [SerializeField]
    protected Tutorial_1_Hand _hand9;
    [SerializeField]
    protected Tutorial_1_Hand _hand10;

    [SerializeField]
    protected UIWidget _widgetTop;
    [SerializeField]
    protected BoxCollider _colliderButtonWidgetTopShop;
    [SerializeField]
    protected UIWidget _widgetTopLeft;
    [SerializeField]
    protected UIPanel _panelShop;
    [SerializeField]
    protected ShopInteriorManager _shopInterior;
    [SerializeField]
    protected GameObject _ShopInteriorStep1;
    [SerializeField]
    protected GameObject _ShopInteriorStep2;
    [SerializeField]
    protected MeshRenderer _meshWall;
    [SerializeField]
    protected MeshRenderer _meshFloor;
    [SerializeField]
    protected MeshRenderer _meshCarpet;
    [SerializeField]
    protected MeshRenderer _meshCurtain1;
    [SerializeField]
    protected MeshRenderer _meshCurtain2;
    [SerializeField]
    protected UILabel _labelCoinsCountTopWidget;
    [SerializeField]
    protected UILabel _labelCoinsCountBonusesShop;
    [SerializeField]
    protected BoxCollider _colliderButtonInterior;
    [SerializeField]
    protected BoxCollider _colliderButtonBonuses;
    [SerializeField]
    protected ShopBonusesManager _shopBonuses;

    /// <summary>
    /// Pulse on the food button, started at step 2 and destroyed at step 3.
    /// </summary>
    private TweenScale _tweenScaleButtonFood;

    /// <summary>
    /// Starts at 1, which SetStep has no case for, so the first state shown is whatever the scene
    /// already holds.
    /// </summary>
    private int _step = 1;

    /// <summary>
    /// Flags the game as in tutorial and puts the first wallpaper, floor, carpet and curtain
    /// textures on the room meshes.
    /// </summary>
    void Start()
    {
        GameManager.isTutorial = true;

        _meshWall.material.mainTexture = Resources.Load<Texture>("Room/Textures/Wallpapers/Wallpaper1");
        _meshFloor.material.mainTexture = Resources.Load<Texture>("Room/Textures/Floors/Floor1");
        _meshCarpet.material.mainTexture = Resources.Load<Texture>("Room/Textures/Carpets/Carpet1");
        // Loaded once and shared by both curtains.
        Texture curtainTexture = Resources.Load<Texture>("Room/Textures/Curtains/Curtain1");
        _meshCurtain1.material.mainTexture = curtainTexture;
        _meshCurtain2.material.mainTexture = curtainTexture;
    }

    /// <summary>
    /// Handlers on static match-three events are added while enabled. OnDisable removes the same
    /// ones so a disabled manager is no longer called.
    /// </summary>
    void OnEnable()
    {
        Match3.Match3_Item.OnMoved += OnItemMoved;
        Match3.Match3_Item.OnMovingItemsFinish += OnItemsMovingFinish;
    }

    void OnDisable()
    {
        Match3.Match3_Item.OnMoved -= OnItemMoved;
        Match3.Match3_Item.OnMovingItemsFinish -= OnItemsMovingFinish;
    }

    /// <summary>
    /// Once moving items settle, the current step is entered again so hand targets and collider
    /// states are reapplied to whatever items now fill the cells. Step 3 is left out because
    /// entering it loads the map again. At steps 5 and 7 this starts another timer, but each timer
    /// checks the step, so only one advance happens.
    /// </summary>
    private void OnItemsMovingFinish()
    {     
        if(_step != 3)
        {
            SetStep(_step);
        }               
    }

    /// <summary>
    /// A player move advances only steps 3, 4 and 6. Moves at any other step are ignored, which
    /// leaves steps 5 and 7 to their timers.
    /// </summary>
    private void OnItemMoved(Match3.Match3_Item item)
    {
        switch (_step)
        {
            case 3:
                SetStep(4);
                break;
            case 4:              
                SetStep(5);
                break;
            case 6:
                SetStep(7);
                break;
        }
    }

    /// <summary>
    /// Ends the tutorial the same way as step 17: it records the tutorial finished, clears the flag
    /// and loads the room scene.
    /// </summary>
    public void ClickButtonSkipTutorial()
    {
        DataLoader.LoadedProgressData.tutorial1Finished = true;
        GameManager.isTutorial = false;
        UnityEngine.SceneManagement.SceneManager.LoadScene(Room_ConstContainer.SCENE_ROOM_NAME);
    }

    /// <summary>
    /// Each click handler adds one to the step whatever button raised it, so what a click does
    /// depends only on the step it arrives at.
    /// </summary>
    public void ClickButtonStartTutorial()
    {
        SetStep(_step + 1);
    }

    public void ClickButtonFood()
    {
        SetStep(_step + 1);
    }

    public void ClickButtonShop()
    {
        SetStep(_step + 1);
    }

    public void ClickButtonInterior()
    {
        SetStep(_step + 1);
    }

    public void ClickButtonBonuses()
    {
        SetStep(_step + 1);
    }

    public void ClickButtonWallpaper()
    {
        SetStep(_step + 1);
    }

    public void ClickButtonPayWallpaper()
    {
        SetStep(_step + 1);
    }

    public void ClickButtonShopBonusesBack()
    {
        SetStep(_step + 1);
    }

    /// <summary>
    /// _step is stored before the switch, so timers and event handlers that read it see the new
    /// value. Steps with no case, such as 1, change only _step.
    /// </summary>
    void SetStep(int i)
    {
        _step = i;

        switch(_step)
        {
            case 2:
                MiniGameHelper.SetUIWidgetVisible(_rootStep1, false);

                MiniGameHelper.SetUIWidgetVisible(_rootStep2, true);

                // Scales the food button between 1 and 1.2 over half a second, back and forth,
                // until step 3.
                _tweenScaleButtonFood = TweenScale.Begin(_buttonFood.gameObject, 0.5f, new Vector3(1.2f, 1.2f, 1));
                _tweenScaleButtonFood.method = UITweener.Method.EaseInOut;
                _tweenScaleButtonFood.style = UITweener.Style.PingPong;
                break;
            case 3:
                if(_tweenScaleButtonFood != null)
                {
                    Destroy(_tweenScaleButtonFood);
                }

                // Destroying the tween leaves the scale wherever the pulse stopped, so it is reset
                // to one.
                _buttonFood.transform.localScale = Vector3.one;

                MiniGameHelper.SetUIWidgetVisible(_rootStep2, false);

                MiniGameHelper.SetUIWidgetVisible(panelMain, false);

                MiniGameHelper.SetGameObjectVisible(rootMatch3.gameObject, true);

                // Turns the room camera toward the board; step 8 moves it back to the room view.
                cameraRoom.transform.localPosition = new Vector3(0.5f, 2.2f, 7);
                cameraRoom.transform.localRotation = Quaternion.Euler(30, 180, 0);

                Match3.Match3_Manager.Instance.LoadMap("Match3/Maps/Tutorial1/Tutorial1Map1");

                // Hand 1 swipes from cell (3,3) to (2,3). Items in every other cell lose their
                // colliders, while the two target cells keep the collider state the map load gave
                // them.
                foreach (Match3.Match3_Cell cell in Match3.Match3_Field.Instance.listCells)
                {
                    if (cell.X == 3 && cell.Y == 3)
                    {
                        _hand1.positionStart = cell.transform.localPosition;
                    }
                    else if (cell.X == 2 && cell.Y == 3)
                    {
                        _hand1.positionFinish = cell.transform.localPosition;
                    }
                    else
                    {
                        if(cell.Item != null)
                        {
                            cell.Item.GetComponent<BoxCollider>().enabled = false;
                        }                        
                    }
                }

                _hand1.speed = 1;
                MiniGameHelper.SetGameObjectVisible(_hand1.gameObject, true);
                break;
            case 4:
                _labelStep3.text = LocalizationManager.Instance.GetText("Tutorial_1_Text4");
                MiniGameHelper.SetGameObjectVisible(_hand1.gameObject, false);

                foreach (Match3.Match3_Cell cell in Match3.Match3_Field.Instance.listCells)
                {
                    if (cell.X == 3 && cell.Y == 0)
                    {
                        _hand2.positionStart = cell.transform.localPosition;
                    }
                    else if (cell.X == 3 && cell.Y == 1)
                    {
                        _hand2.positionFinish = cell.transform.localPosition;
                    }

                    // Leaves only the items at (3,0) and (3,1) clickable and turns off every other
                    // item's collider.
                    if (cell.Item != null)
                    {
                        cell.Item.GetComponent<BoxCollider>().enabled = (cell.X == 3 && cell.Y == 0) || (cell.X == 3 && cell.Y == 1);
                    }
                }

                _hand2.speed = 1;
                MiniGameHelper.SetGameObjectVisible(_hand2.gameObject, true);
                break;
            // Locks the whole board and shows hand 3; the timer moves on to step 6 after 8
            // seconds.
            case 5:
                _labelStep3.text = LocalizationManager.Instance.GetText("Tutorial_1_Text5");
                MiniGameHelper.SetGameObjectVisible(_hand2.gameObject, false);
                foreach (Match3.Match3_Cell cell in Match3.Match3_Field.Instance.listCells)
                {
                    if (cell.Item != null)
                    {
                        cell.Item.GetComponent<BoxCollider>().enabled = false;
                    }
                }

                MiniGameHelper.SetGameObjectVisible(_hand3.gameObject, true);

                StartCoroutine(Step5Coroutine());
                break;
            case 6:
                _labelStep3.text = LocalizationManager.Instance.GetText("Tutorial_1_Text6");
                MiniGameHelper.SetGameObjectVisible(_hand3.gameObject, false);

                // Same pattern as step 4, with the swipe and the only clickable items at (6,3) and
                // (5,3).
                foreach (Match3.Match3_Cell cell in Match3.Match3_Field.Instance.listCells)
                {
                    if (cell.X == 6 && cell.Y == 3)
                    {
                        _hand4.positionStart = cell.transform.localPosition;
                    }
                    else if (cell.X == 5 && cell.Y == 3)
                    {
                        _hand4.positionFinish = cell.transform.localPosition;
                    }

                    if (cell.Item != null)
                    {
                        cell.Item.GetComponent<BoxCollider>().enabled = (cell.X == 6 && cell.Y == 3) || (cell.X == 5 && cell.Y == 3);
                    }
                }

                _hand4.speed = 1;
                MiniGameHelper.SetGameObjectVisible(_hand4.gameObject, true);
                break;
            case 7:
                _labelStep3.text = LocalizationManager.Instance.GetText("Tutorial_1_Text7");
                MiniGameHelper.SetGameObjectVisible(_hand4.gameObject, false);
                foreach (Match3.Match3_Cell cell in Match3.Match3_Field.Instance.listCells)
                {
                    if (cell.Item != null)
                    {
                        cell.Item.GetComponent<BoxCollider>().enabled = false;
                    }
                }               
                // Board stays locked until the timer moves on to step 8 after 3 seconds.
                StartCoroutine(Step7Coroutine());
                break;
            // Leaves the board: hides match-three, shows the main panel and the step 1 layout
            // without its skip and start buttons, shows hand 5 and returns the camera to the room.
            case 8:
                MiniGameHelper.SetGameObjectVisible(rootMatch3.gameObject, false);

                MiniGameHelper.SetUIWidgetVisible(panelMain, true);

                MiniGameHelper.SetUIWidgetVisible(_rootStep1, true);
                MiniGameHelper.SetUIWidgetVisible(_rootStep2, false);

                MiniGameHelper.SetUIWidgetVisible(_buttonSkipTutorial, false);
                MiniGameHelper.SetUIWidgetVisible(_buttonStartTutorial, false);
                MiniGameHelper.SetUIWidgetVisible(_widgetTop, true);

                MiniGameHelper.SetUILabelText(_labelStep1, LocalizationManager.Instance.GetText("Tutorial_1_Text8"));

                MiniGameHelper.SetGameObjectVisible(_hand5.gameObject, true);

                cameraRoom.transform.localPosition = new Vector3(0, 1.8f, 4.2f);
                cameraRoom.transform.localRotation = Quaternion.Euler(5, 180, 0);
                break;
            // Opens the shop panel and moves the pointer from hand 5 to hand 6.
            case 9:
                MiniGameHelper.SetUIWidgetVisible(_panelShop, true);
                MiniGameHelper.SetGameObjectVisible(_hand5.gameObject, false);
                MiniGameHelper.SetGameObjectVisible(_hand6.gameObject, true);
                break;
            // Swaps the shop panel and top widget for the interior shop, with hand 7 as the
            // pointer.
            case 10:
                MiniGameHelper.SetUILabelText(_labelStep1, LocalizationManager.Instance.GetText("Tutorial_1_Text9"));
                MiniGameHelper.SetGameObjectVisible(_hand6.gameObject, false);

                MiniGameHelper.SetUIWidgetVisible(_widgetTop, false);
                MiniGameHelper.SetUIWidgetVisible(_panelShop, false);
                MiniGameHelper.SetGameObjectVisible(_shopInterior.gameObject, true);

                MiniGameHelper.SetGameObjectVisible(_hand7.gameObject, true);
                break;
            case 11:
                MiniGameHelper.SetGameObjectVisible(_rootStep1, false);
                MiniGameHelper.SetGameObjectVisible(_hand7.gameObject, false);

                MiniGameHelper.SetGameObjectVisible(_ShopInteriorStep1, false);
                MiniGameHelper.SetGameObjectVisible(_ShopInteriorStep2, true);

                MiniGameHelper.SetGameObjectVisible(_hand8.gameObject, true);

                // The wall texture changes here, and no later step restores the first wallpaper.
                _meshWall.material.mainTexture = Resources.Load<Texture>("Room/Textures/Wallpapers/Wallpaper2");
                break;
            case 12:
                MiniGameHelper.SetGameObjectVisible(_ShopInteriorStep2, false);
                MiniGameHelper.SetGameObjectVisible(_hand8.gameObject, false);

                MiniGameHelper.SetGameObjectVisible(_shopInterior.gameObject, false);

                MiniGameHelper.SetUILabelText(_labelStep1, LocalizationManager.Instance.GetText("Tutorial_1_Text10"));

                // Only the two labels change; no coin value is written anywhere.
                _labelCoinsCountTopWidget.text = _labelCoinsCountBonusesShop.text = "0";

                MiniGameHelper.SetGameObjectVisible(_rootStep1, true);

                MiniGameHelper.SetUIWidgetVisible(_widgetTop, true);
                MiniGameHelper.SetGameObjectVisible(_hand5.gameObject, true);
                break;
            case 13:
                MiniGameHelper.SetUIWidgetVisible(_panelShop, true);
                MiniGameHelper.SetGameObjectVisible(_hand5.gameObject, false);
                MiniGameHelper.SetGameObjectVisible(_hand9.gameObject, true);

                // From here on the interior button ignores taps and the bonuses button takes them.
                _colliderButtonInterior.enabled = false;
                _colliderButtonBonuses.enabled = true;
                break;
            case 14:
                MiniGameHelper.SetUIWidgetVisible(_panelShop, false);

                MiniGameHelper.SetGameObjectVisible(_hand9.gameObject, false);
                MiniGameHelper.SetGameObjectVisible(_shopBonuses.gameObject, true);

                MiniGameHelper.SetGameObjectVisible(_hand10.gameObject, true);
                break;
            case 15:
                MiniGameHelper.SetUILabelText(_labelStep1, LocalizationManager.Instance.GetText("Tutorial_1_Text12"));
                _colliderButtonWidgetTopShop.enabled = false;

                MiniGameHelper.SetGameObjectVisible(_hand10.gameObject, false);

                MiniGameHelper.SetGameObjectVisible(_shopBonuses.gameObject, false);

                MiniGameHelper.SetUIWidgetVisible(_widgetTopLeft, true);

                // Offsets add to the current positions, shifting the cat 60 and the cloud 70 units
                // along x, and the cat is mirrored.
                _spriteCat.transform.localPosition += new Vector3(60, 0, 0);
                _spriteCat.flip = UIBasicSprite.Flip.Horizontally;

                _spriteCloud.transform.localPosition += new Vector3(70, 0, 0);

                MiniGameHelper.SetUIWidgetVisible(_buttonSkipTutorial, false);
                MiniGameHelper.SetUIWidgetVisible(_buttonStartTutorial, true);
                // Centres the start button horizontally at its current height; its next two clicks
                // lead to steps 16 and 17.
                _buttonStartTutorial.transform.localPosition = new Vector3(0, _buttonStartTutorial.transform.localPosition.y, 0);
                break;
            case 16:
                MiniGameHelper.SetUILabelText(_labelStep1, LocalizationManager.Instance.GetText("Tutorial_1_Text13"));
                break;
            case 17:
                // Final step: the same ending as the skip button.
                DataLoader.LoadedProgressData.tutorial1Finished = true;
                GameManager.isTutorial = false;
                UnityEngine.SceneManagement.SceneManager.LoadScene(Room_ConstContainer.SCENE_ROOM_NAME);
                break;
        }
    }

    /// <summary>
    /// Waits 8 seconds, then moves to step 6 only if the step is still 5. A step change in the
    /// meantime, or a second timer from re-entering step 5, does nothing.
    /// </summary>
    IEnumerator Step5Coroutine()
    {
        yield return new WaitForSeconds(8);
        if(_step == 5)
        {
            SetStep(6);
        }
    }

    /// <summary>
    /// Same guard as Step5Coroutine, for step 7 after 3 seconds.
    /// </summary>
    IEnumerator Step7Coroutine()
    {
        yield return new WaitForSeconds(3);
        if(_step == 7)
        {
            SetStep(8);
        }
    }
}
