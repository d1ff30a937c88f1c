/*
 * Pulses a UILabel between its own color and the color field with a ping-pong TweenColor, each leg
 * lasting speed seconds. The pulse runs until Stop destroys the tween and optionally restores the
 * saved color.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class UILabelColorAnimation : MonoBehaviour
{
  private UILabel _label;
  private bool _isAnimate;
  private Color _defaultColor;
  private TweenColor _tweenColoring;

  public float speed = 1f;
  public Color color = Color.white;

  public bool IsPlay { get { return _tweenColoring != null; } }

  void Start()
  {
    Init();
  }

  void Update()
  {
    if (_isAnimate)
    {
    }
  }

  public void Play()
  {
    if (_tweenColoring == null)
    {
      Init();
      // Saved just before tweening, so Stop with reset returns the label to the color it had when
      // the pulse began.
      _defaultColor = _label.color;
      _tweenColoring = TweenColor.Begin(gameObject, speed, color);
      _tweenColoring.method = UITweener.Method.EaseInOut;
      _tweenColoring.style = UITweener.Style.PingPong;
    }

  }

  public void Stop(bool reset = true)
  {
    if (_tweenColoring != null)
    {
      Destroy(_tweenColoring);
    }
    if (reset)
    {
      Init();
      _label.color = _defaultColor;
    }
  }

  private void Init()
  {
    if (_label == null)
    {
      _label = GetComponent<UILabel>();
      // Until a pulse starts, Stop with reset keeps the label's own color.
      _defaultColor = _label.color;
    }
  }
}
