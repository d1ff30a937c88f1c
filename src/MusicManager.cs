/*
 * Plays background music and one-shot game sounds through a single persistent instance kept in
 * _instance. The Instance getter loads and instantiates a prefab on first use. Awake of the new
 * object claims the static slot, and any later copy destroys itself. The static PlayOneShot
 * overloads play clips on the sounds source only while an instance exists and sound is enabled in
 * settings, while the music source follows the separate music setting. Match3 cell and item events
 * either play a sound at once or raise a flag that LateUpdate turns into a single sound per frame.
 */
using UnityEngine;
using System.Collections.Generic;


// Объект отвечаеn за воспроизведене звуков и эффектов
public class MusicManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and read by every static call; while it is null, both PlayOneShot
    /// overloads return without playing anything.
    /// </summary>
    private static MusicManager _instance;
    
    
    
    /// <summary>
    /// Background source, started and paused only by OnMusicStateChanged.
    /// </summary>
    [SerializeField]
    protected AudioSource _audioSourceMusic;    // Источник звуков (фоновая музыка)
    /// <summary>
    /// Every one-shot clip goes through this one source via PlayOneShot, so several clips can
    /// overlap on it.
    /// </summary>
    [SerializeField]
    protected AudioSource _audioSourceSounds;   // Источник звуков (звуки и эффекты)
    
    [SerializeField]
    protected AudioClip _soundButtonClick;        // Звук щелчка по кнопке
    [SerializeField]
    protected AudioClip _soundCashBox;            // Звук открытия кассы
    [SerializeField]
    protected AudioClip _soundCashBox2;           // Звук открытия кассы (2)
    [SerializeField]
    protected AudioClip _soundGiftOpenMenu;       // Звук вывода кнопы "Подарок"
    [SerializeField]
    protected AudioClip _soundExplodeBonus1;      // Взврыв бонуса
    [SerializeField]
    protected AudioClip _soundExplodeBonus2;      // Взврыв бонуса
    [SerializeField]
    protected AudioClip _soundExplodeBonus3;      // Взврыв бонуса
    [SerializeField]
    protected AudioClip _soundExplodeBonus4;      // Взврыв бонуса
    [SerializeField]
    protected AudioClip _failSound;              // Ошибка (нажатие на кнопки покупки)
    [SerializeField]
    protected AudioClip _soundSwitchSuccess;      // Обмен сработал
    [SerializeField]
    protected AudioClip _soundItemBonusUpgrade;   // Появление нового бонуса
    [SerializeField]
    protected AudioClip _soundWin;                // Громкий победный звук
    [SerializeField]
    protected AudioClip _soundLose;               // Громкий проигрышный звук
    [SerializeField]
    protected AudioClip soundProgressLevel;

    /// <summary>
    /// CrashBox picks one entry at random each time the crash sound plays.
    /// </summary>
    [SerializeField]
    protected List<AudioClip> _listCrashBoxSounds; // Взлом ящика (массив звуков)
    
    protected bool _isInit;                     // Менеджер проинититлизирован ?
    
    /// <summary>
    /// These three flags are set by event handlers and cleared in LateUpdate, so any number of
    /// events of one kind within a frame yield a single sound.
    /// </summary>
    protected bool _flagCrashBox;                // Флаг звука "Взлом ящика"
    protected bool _flagFailSound;               // Флаг звука "Ошибка"
    protected bool _flagSwitchSuccess;           // Флаг звука "Смена сработала"
    
    
    
    
    public static MusicManager Instance
    {
        get
        {
            // On first access, load the prefab from Resources; Instantiate runs Awake on the new
            // active object, which stores itself in _instance, so the value returned below is that
            // new copy.
            if(_instance == null)
            {
                UnityEngine.Object prefab = Resources.Load(Room_ConstContainer.MUSICMANAGER_PREFAB_PATH);
                if(prefab == null)
                {
                    Debug.LogWarning("MusicManager prefab not exist on path: Room/Prefabs/MusicManager");
                    // Callers receive null here and must check before use; the static PlayOneShot
                    // methods already guard against a null _instance.
                    return null;
                }
                else
                {
                    GameObject go = Instantiate(prefab) as GameObject;
                    go.name = "MusicManager";
                    return _instance;
                }
            }
            else
            {
                return _instance;
            }
        }
    }
    
    
    
    
    
    
    
    /// <summary>
    /// The first instance claims the static slot; any other copy removes its own GameObject, so
    /// only one set of audio sources stays in play.
    /// </summary>
    void Awake()
    {
        if(_instance == null)
        {
            _instance = this;
        }
        else if(_instance != this)
        {
            Destroy(gameObject);
        }
    }
    
    
    
    
    
    
    
    void Start()
    {
        Init();
		// Keeps the single instance and its music alive across scene loads.
		DontDestroyOnLoad(gameObject);
    }
    
    
    
    
    
    
    
    /// <summary>
    /// Plays at most one sound per flag per frame: if five blocks break in one frame, the crash
    /// flag is set five times but only one random crash clip plays.
    /// </summary>
    void LateUpdate()
    {
        if(_flagCrashBox)
        {
            _flagCrashBox = false;
            PlayOneShot(Room_AudioClipType.CrashBox);
        }
        
        if(_flagFailSound)
        {
            _flagFailSound = false;
            PlayOneShot(Room_AudioClipType.FailSound);
        }
        
        if(_flagSwitchSuccess)
        {
            _flagSwitchSuccess = false;
            PlayOneShot(_soundSwitchSuccess);
        }
    }
    
    
    
    
    
    
    
    void OnEnable()
    {
        Match3.Match3_Cell.OnBlockPunched += OnMatch3_CellBlockPunch;
        Match3.Match3_Item.OnPunched += OnMatch3_ItemPunch;
        Match3.Match3_Item.OnChangeItems += OnMatch3_ItemsChanged;
        Match3.Match3_Item.OnUpgrade += OnMatch3_ItemBonusUpgrade;
        SettingsManager.OnMusicStateChange += OnMusicStateChanged;
        
        // Applies the current music setting right away, so music matches the setting from the
        // moment of enabling, not only after the next change event.
        OnMusicStateChanged(SettingsManager.isMusicEnable);
    }
    
    
    
    
    
    
    
    void OnDisable()
    {
        Match3.Match3_Cell.OnBlockPunched -= OnMatch3_CellBlockPunch;
        Match3.Match3_Item.OnPunched -= OnMatch3_ItemPunch;
        Match3.Match3_Item.OnChangeItems -= OnMatch3_ItemsChanged;
        Match3.Match3_Item.OnUpgrade -= OnMatch3_ItemBonusUpgrade;
        SettingsManager.OnMusicStateChange -= OnMusicStateChanged;
    }
    
    
    
    
    
    
    
    /// <summary>
    /// Guarded by _isInit, so the calls from Start and OnMusicStateChanged do work only the first
    /// time; subclasses can override it.
    /// </summary>
    protected virtual void Init()
    {
        if(_isInit) return;
        
        _isInit = true;
    }
    
    
    
    
    
    
    
    // Воспроизведение разового звука
    public static void PlayOneShot(AudioClip clip, float volumeScale = 1f)
    {
        // Returns silently when there is no instance or sound is off; music is governed separately
        // by the music setting.
        if(_instance == null || !SettingsManager.isSoundEnable)
        {
            return;
        }
        
        if(clip != null)
        {
            _instance._audioSourceSounds.PlayOneShot(clip, volumeScale);
        }
    }
    
    
    
    
    
    
    
    // Воспроизведение звука по типу
    public static void PlayOneShot(Room_AudioClipType type, float volumeScale = 1f)
    {
        if(_instance == null || !SettingsManager.isSoundEnable)
        {
            return;
        }
        
        // Types with no case below, and cases whose clip is unassigned, leave clip null, and
        // nothing plays.
        AudioClip clip = null;
        switch(type)
        {
            case Room_AudioClipType.ClickButton:
                clip = _instance._soundButtonClick;
                break;
                
            case Room_AudioClipType.CashBox:
                clip = _instance._soundCashBox;
                break;
                
            case Room_AudioClipType.CashBox2:
                clip = _instance._soundCashBox2;
                break;
                
            // CashBoxFail and FailSound both resolve to the same fail clip.
            case Room_AudioClipType.CashBoxFail:
                clip = _instance._failSound;
                break;
                
            case Room_AudioClipType.GiftSoundOpenMenu:
                clip = _instance._soundGiftOpenMenu;
                break;
                
            case Room_AudioClipType.ExplodeBonus1:
                clip = _instance._soundExplodeBonus1;
                break;
                
            case Room_AudioClipType.ExplodeBonus2:
                clip = _instance._soundExplodeBonus2;
                break;
                
            case Room_AudioClipType.ExplodeBonus3:
                clip = _instance._soundExplodeBonus3;
                break;
                
            case Room_AudioClipType.ExplodeBonus4:
                clip = _instance._soundExplodeBonus4;
                break;
                
            case Room_AudioClipType.FailSound:
                clip = _instance._failSound;
                break;
                
            case Room_AudioClipType.Lose:
                clip = _instance._soundLose;
                break;
                
            case Room_AudioClipType.Win:
                clip = _instance._soundWin;
                break;
                
            case Room_AudioClipType.CrashBox:
                // Random.Range with int arguments excludes the upper bound, so with three clips
                // the index is 0, 1 or 2.
                clip = _instance._listCrashBoxSounds[UnityEngine.Random.Range(0, _instance._listCrashBoxSounds.Count)];
                break;
        }
        
        if(clip != null)
        {
            _instance._audioSourceSounds.PlayOneShot(clip, volumeScale);
        }
    }
    
    
    
    
    
    
    
    // Событие "Взлом ящика"
    private void OnMatch3_CellBlockPunch(Match3_Cell_Block block, int blockLevel)
    {
        // The block and level arguments are ignored; only the flag is set, and playback is
        // deferred to LateUpdate.
        _flagCrashBox = true;
    }
    
    
    
    
    
    
    
    // Событие "Взрыв бонуса"
    private void OnMatch3_ItemPunch(Match3.Match3_Item item)
    {
        if(item != null)
        {
            // Ordinary items only raise the coalesced switch-success flag, while bonus items play
            // their mapped clip immediately, so several bonus explosions in one frame can overlap.
            if(item.bonus == Match3_Item_Bonus.Null)
            {
                _flagSwitchSuccess = true;
            }
            else
            {
                PlayOneShot(Match3_EnumsContainer.Match3_Item_Bonus_To_Room_AudioClipType(item.bonus));
            }
        }
    }
    
    
    
    
    
    
    
    // Событие "Улучшение бонуса"
    private void OnMatch3_ItemBonusUpgrade(Match3.Match3_Item item)
    {
        // Only bonus items trigger the upgrade sound; null items and items without a bonus are
        // ignored.
        if(item != null && item.bonus != Match3_Item_Bonus.Null)
        {
            PlayOneShot(_soundItemBonusUpgrade);
        }
    }
    
    
    
    
    
    
    
    // Событие "Ошибка обмена"
    private void OnMatch3_ItemsChanged(Match3.Match3_Item item1, Match3.Match3_Item item2, bool b)
    {
        // A false third argument raises the fail flag for LateUpdate; a true value does nothing.
        if(!b)
        {
            _flagFailSound = true;
        }
    }
    
    
    
    
    
    
    
    // Событие изменения состояния "Музыка"
    private void OnMusicStateChanged(bool b)
    {
        // Init runs first because OnEnable can call this method before Start has run.
        Init();
        
        if(b)
        {
            _audioSourceMusic.Play();
        }
        else
        {
            _audioSourceMusic.Pause();
        }
    }
}
