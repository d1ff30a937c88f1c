/*
 * Moves a pointer hand back and forth between two local positions while enabled, and removes that
 * animation when disabled or stopped.
 */
using UnityEngine;

public class Tutorial_1_Hand : MonoBehaviour
{
    public Vector3 positionStart;
    public Vector3 positionFinish;

    private TweenPosition _tweenPosition;
    public float speed = 1;

    void OnEnable()
    {
        transform.localPosition = positionStart;

        // speed is passed as the tween's duration, so a larger value gives a slower swipe. The
        // position is reset first so each enable starts at positionStart.
        _tweenPosition = TweenPosition.Begin(gameObject, speed, positionFinish);
        _tweenPosition.method = UITweener.Method.EaseInOut;
        _tweenPosition.style = UITweener.Style.PingPong;

        // The curve reaches the finish at three quarters of each pass and holds there until the
        // pass ends.
        AnimationCurve animationCurve = new AnimationCurve();
        animationCurve.AddKey(0, 0);
        animationCurve.AddKey(new Keyframe() {time = 0.75f, value = 1, inTangent = 1.5708f, outTangent = 0});
        animationCurve.AddKey(new Keyframe() {time = 1, value = 1, inTangent = 0, outTangent = 0});
        _tweenPosition.animationCurve = animationCurve;
    }

    void OnDisable()
    {
        Stop();
    }

    public void Stop()
    {
        if (_tweenPosition != null)
        {
            Destroy(_tweenPosition);
            _tweenPosition = null;
        }        
    }
}
