// Stand-in for NGUI's widgets, panels, buttons and input: they keep their state (text,
// spriteName, alpha, color, size, fill, clipping, button sprites and state) and draw nothing.
// UICamera holds what the Player's input sets.
using System.Collections.Generic;
using UnityEngine;

public class UIRect : MonoBehaviour
{
    protected float _alpha = 1f;
    public virtual float alpha { get { return _alpha; } set { _alpha = value; } }

    /// <summary>NGUI lays out anchors here; there is no layout to do.</summary>
    [NotAMessage] public virtual void Update() { }

    /// <summary>Alpha as drawn: its own times every panel above it; 0 when inactive.</summary>
    public float finalAlpha
    {
        get
        {
            if (!gameObject.activeInHierarchy) return 0f;
            float a = alpha;
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                UIPanel p = t.GetComponent<UIPanel>();
                if (p != null) a *= p.alpha;
            }
            return a;
        }
    }
}

public class UIWidget : UIRect
{
    public Color color = Color.white;
    public int width = 100;
    public int height = 100;
    public int depth;
    public override float alpha { get { return color.a; } set { color.a = value; } }
}

public class UIBasicSprite : UIWidget
{
    public enum AdvancedType { Invisible = 0, Sliced = 1, Tiled = 2 }
    public enum Flip { Nothing = 0, Horizontally = 1, Vertically = 2, Both = 3 }
    public AdvancedType leftType = AdvancedType.Sliced, rightType = AdvancedType.Sliced, topType = AdvancedType.Sliced, bottomType = AdvancedType.Sliced;
    public float fillAmount { get; set; } = 1f;
    public Flip flip { get; set; }
}

public class UISprite : UIBasicSprite
{
    /// <summary>The size of every sprite in the (absent) atlas.</summary>
    public const int AtlasSpriteSize = 64;
    public string spriteName = "";
    public void MakePixelPerfect() { width = AtlasSpriteSize; height = AtlasSpriteSize; }
}

public class UITexture : UIBasicSprite
{
    public Texture mainTexture;
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UIPanel : UIRect
{
    public int depth;
    public Vector4 baseClipRegion { get; set; }
    public Vector2 clipOffset { get; set; }
}

public class UIRoot : MonoBehaviour
{
    public int activeHeight = 720;
}

public class UIButtonColor : MonoBehaviour
{
    public enum State { Normal = 0, Hover = 1, Pressed = 2, Disabled = 3 }
    public State state { get; set; }
    public virtual void SetState(State state, bool instant) { this.state = state; }
}

/// <summary>A button takes clicks through its collider, so it always carries one.</summary>
[RequireComponent(typeof(BoxCollider))]
public class UIButton : UIButtonColor
{
    string _normalSprite = "";
    public string hoverSprite = "", pressedSprite = "", disabledSprite = "";

    /// <summary>The sprite shown at rest; setting it shows it on the button's sprite.</summary>
    public string normalSprite
    {
        get { return _normalSprite; }
        set
        {
            _normalSprite = value ?? "";
            UISprite sprite = GetComponent<UISprite>();
            if (sprite != null) sprite.spriteName = _normalSprite;
        }
    }

    public bool isEnabled
    {
        get { Collider c = GetComponent<Collider>(); return enabled && state != State.Disabled && (c == null || c.enabled); }
        set { SetState(value ? State.Normal : State.Disabled, true); }
    }
}

public class UIProgressBar : MonoBehaviour
{
    float _value = 1f;
    public UIWidget foregroundWidget;
    public Transform thumb;
    public float value { get { return _value; } set { _value = Mathf.Clamp01(value); } }
}

public class UIScrollView : MonoBehaviour
{
    public virtual void MoveRelative(Vector3 relative) { transform.localPosition += relative; }
    public void ResetPosition() { transform.localPosition = Vector3.zero; }
}

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public GameObject current;
        public GameObject pressed;
        public Vector2 pos, delta, totalDelta;
        public float deltaTime;
    }

    public static GameObject hoveredObject;
    public static MouseOrTouch currentTouch;
    static readonly Dictionary<int, MouseOrTouch> _touches = new Dictionary<int, MouseOrTouch>();

    public static MouseOrTouch GetTouch(int id, bool createIfMissing = false)
    {
        if (_touches.TryGetValue(id, out MouseOrTouch t)) return t;
        if (!createIfMissing) return null;
        return _touches[id] = new MouseOrTouch();
    }

    /// <summary>The input's own call: the touch ends.</summary>
    public static void RemoveTouch(int id) { _touches.Remove(id); }
}
