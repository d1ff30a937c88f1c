// Stand-in for NGUI's tweens: they run over frames by duration, method and style, set their value
// each frame, and at the end of a Once tween call onFinished.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();
    readonly Callback _callback;
    public EventDelegate(Callback call) { _callback = call; }
    public void Execute() { _callback?.Invoke(); }
    public static void Execute(List<EventDelegate> list)
    {
        foreach (EventDelegate d in list.ToArray()) d.Execute();
    }
}

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear = 0, EaseIn = 1, EaseOut = 2, EaseInOut = 3, BounceIn = 4, BounceOut = 5 }
    public enum Style { Once = 0, Loop = 1, PingPong = 2 }

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public AnimationCurve animationCurve;
    public float duration = 1f;
    public float delay;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    public float tweenFactor;
    float _elapsed;
    int _direction = 1;

    protected static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T tween = null;
        foreach (T t in go.GetComponents<T>()) if (!PlayerLoop.IsQueuedForDestroy(t)) { tween = t; break; }
        if (tween == null) tween = go.AddComponent<T>();
        tween.duration = duration;
        tween.tweenFactor = 0;
        tween._elapsed = 0;
        tween._direction = 1;
        tween.style = Style.Once;
        tween.delay = 0;
        tween.onFinished.Clear();
        tween.enabled = true;
        return tween;
    }

    protected void Init() { OnBegin(); if (duration <= 0f) { Sample(1f); enabled = false; } }

    void Update()
    {
        // Time.deltaTime is always used here. NGUI's tweener ignores time scale by default and
        // advances on unscaled real time, so in this stub a reduced or zero Time.timeScale slows
        // or stops tweens that would keep running in NGUI.
        float dt = Time.deltaTime;
        if (delay > 0) { float d = Mathf.Min(delay, dt); delay -= d; dt -= d; if (delay > 0) return; }
        _elapsed += dt;
        float step = duration > 0 ? dt / duration : 1f;
        tweenFactor += step * _direction;
        if (style == Style.Loop && tweenFactor > 1f) tweenFactor -= Mathf.Floor(tweenFactor);
        else if (style == Style.PingPong && (tweenFactor > 1f || tweenFactor < 0f))
        {
            tweenFactor = tweenFactor > 1f ? 2f - tweenFactor : -tweenFactor;
            _direction = -_direction;
        }
        if (style == Style.Once && tweenFactor >= 1f)
        {
            tweenFactor = 1f;
            Sample(1f);
            enabled = false;
            EventDelegate.Execute(onFinished);
            return;
        }
        Sample(tweenFactor);
    }

    public void Sample(float factor)
    {
        float t = Mathf.Clamp01(factor);
        switch (method)
        {
            case Method.EaseIn: t = 1f - Mathf.Cos(t * Mathf.PI * 0.5f); break;
            case Method.EaseOut: t = Mathf.Sin(t * Mathf.PI * 0.5f); break;
            // This ease-in-out is a half cosine. NGUI's EaseInOut is t - sin(2πt)/2π, which meets
            // it at 0, 0.5 and 1 but follows a different curve in between.
            case Method.EaseInOut: t = 0.5f - 0.5f * Mathf.Cos(t * Mathf.PI); break;
            case Method.BounceIn: t = 1f - Bounce(1f - t); break;
            case Method.BounceOut: t = Bounce(t); break;
        }
        if (animationCurve != null && animationCurve.keys.Length > 0) t = animationCurve.Evaluate(t);
        OnUpdate(t);
    }

    static float Bounce(float t)
    {
        if (t < 1 / 2.75f) return 7.5625f * t * t;
        if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
        if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
        t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
    }

    protected virtual void OnBegin() { }
    protected abstract void OnUpdate(float t);
}

public class TweenAlpha : UITweener
{
    public float from = 1f, to = 1f;
    float _value = 1f;
    UIRect Target { get { return GetComponent<UIRect>(); } }
    public float value { get { UIRect r = Target; return r != null ? r.alpha : _value; } set { UIRect r = Target; if (r != null) r.alpha = value; else _value = value; } }
    protected override void OnUpdate(float t) { value = from + (to - from) * t; }
    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tw = Begin<TweenAlpha>(go, duration);
        tw.from = tw.value; tw.to = alpha; tw.Init();
        return tw;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one, to = Vector3.one;
    protected override void OnUpdate(float t) { transform.localScale = from + (to - from) * t; }
    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale tw = Begin<TweenScale>(go, duration);
        tw.from = go.transform.localScale; tw.to = scale; tw.Init();
        return tw;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from, to;
    protected override void OnUpdate(float t) { transform.localPosition = from + (to - from) * t; }
    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition tw = Begin<TweenPosition>(go, duration);
        tw.from = go.transform.localPosition; tw.to = pos; tw.Init();
        return tw;
    }
}

public class TweenRotation : UITweener
{
    public Quaternion from = Quaternion.identity, to = Quaternion.identity;
    protected override void OnUpdate(float t) { transform.localRotation = Quaternion.Slerp(from, to, t); }
    public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
    {
        TweenRotation tw = Begin<TweenRotation>(go, duration);
        tw.from = go.transform.localRotation; tw.to = rot; tw.Init();
        return tw;
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white, to = Color.white;
    UIWidget Target { get { return GetComponent<UIWidget>(); } }
    /// <summary>
    /// Only a UIWidget gets coloured, and without one the tween changes nothing. NGUI's TweenColor
    /// also drives a Light, a SpriteRenderer or a renderer's material.
    /// </summary>
    protected override void OnUpdate(float t) { UIWidget w = Target; if (w != null) w.color = Color.Lerp(from, to, t); }
    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor tw = Begin<TweenColor>(go, duration);
        UIWidget w = go.GetComponent<UIWidget>();
        tw.from = w != null ? w.color : Color.white; tw.to = color; tw.Init();
        return tw;
    }
}
