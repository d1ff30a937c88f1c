/*
 * Lose popup that fades its panel in and out with a TweenAlpha and shows a title with the current
 * level. It counts as visible only when fully opaque with no tween alive, and its Restart and Next
 * buttons act only then. The collider is turned on as the fade-in starts and off only after the
 * fade-out ends. OnManagerShow and OnManagerHide fire when the fades finish.
 */
using UnityEngine;

namespace Room
{
    public class LosePopup : ManagerBase
    {
        [SerializeField]
        UILabel _labelTop;

        public override event ManagerBase.ManagerEvent OnManagerShow;
        public override event ManagerBase.ManagerEvent OnManagerHide;

        /// <summary>
        /// The fade in progress; it is destroyed before each new fade and when a fade finishes.
        /// </summary>
        TweenAlpha _tweenAlpha = null;

        /// <summary>
        /// False during either fade or with no panel, which makes the buttons ignore clicks
        /// mid-animation; Unity's null check turns true for _tweenAlpha once its Destroy takes
        /// effect.
        /// </summary>
        public override bool isVisible
        {
            get
            {
                Init();

                if (_panel != null) return _panel.alpha == 1 && _tweenAlpha == null;
                return false;
            }
        }

        public override void ShowPopup(int layer, object[] args = null)
        {
            // Any exception while opening is logged and the popup fades out, so it is not left
            // half-shown.
            try
            {
                StopAllCoroutines();
                _layer = layer;

                MiniGameHelper.SetUILabelText(_labelTop, LocalizationManager.Instance.GetText("MessageLose_Title") + " " + GameManager.Instance.CurrentLevel);

                // Removes the previous fade's tween before a new fade begins.
                if (_tweenAlpha != null)
                {
                    Destroy(_tweenAlpha);
                }

                _collider.enabled = true;
                _tweenAlpha = TweenAlpha.Begin(_panel.gameObject, 0.7f, 1);
                _tweenAlpha.onFinished.Add(new EventDelegate(OnShowPopupFinished));
                _tweenAlpha.method = UITweener.Method.EaseIn;

                MusicManager.PlayOneShot(Room_AudioClipType.Lose);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);

                HidePopup();
            }
        }

        public override void HidePopup()
        {
            // Stopping coroutines and replacing the tween lets a hide cut off a fade-in still
            // running.
            StopAllCoroutines();

            if (_tweenAlpha != null)
            {
                Destroy(_tweenAlpha);
            }

            _tweenAlpha = TweenAlpha.Begin(_panel.gameObject, 0.7f, 0);
            _tweenAlpha.onFinished.Add(new EventDelegate(OnHidePopupFinished));
            _tweenAlpha.method = UITweener.Method.EaseOut;
        }

        /// <summary>
        /// Destroying the finished tween is what lets isVisible become true.
        /// </summary>
        void OnShowPopupFinished()
        {
            if (_tweenAlpha != null)
            {
                Destroy(_tweenAlpha);
            }

            if (OnManagerShow != null)
            {
                OnManagerShow(this);
            }
        }

        void OnHidePopupFinished()
        {
            _collider.enabled = false;

            if (_tweenAlpha != null)
            {
                Destroy(_tweenAlpha);
            }

            if (OnManagerHide != null)
            {
                OnManagerHide(this);
            }
        }

        public void ClickButtonRestart()
        {
            MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);

            if (isVisible)
            {
                // Closes the match, reloads the current level's map, then fades the popup out.
                Match3.Match3_Manager.Instance.Hide();
                Match3.Match3_Manager.Instance.LoadMap(GameManager.Instance.CurrentMapPath);
                HidePopup();
            }
        }

        public void ClickButtonNext()
        {
            MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);

            if (isVisible)
            {
                HidePopup();
                RoomManager.Instance.SetRoomMode();
            }
        }
    }
}
