/*
 * Spreads four top-menu buttons horizontally in proportion to the root widget's width each time
 * the menu is enabled, keeping each button's y and z.
 */
using UnityEngine;

public class MainMenu_TopPositioning : MonoBehaviour
{
    [SerializeField]
    UIWidget _rootWidget;

    [SerializeField]
    UIWidget _buttonSmall1;
    [SerializeField]
    UIWidget _buttonSmall2;
    [SerializeField]
    UIWidget _buttonSmall3;
    [SerializeField]
    UIWidget _buttonBig;

    void OnEnable()
    {
        // Updates the root widget first so that width holds the current size, not a stale one.
        _rootWidget.Update();

        // Example: width 1000 gives x = 200, so the buttons land at -400, -200, 0 and 300; the
        // casts truncate to whole units.
        float x = _rootWidget.width * 0.2f;

        _buttonSmall1.transform.localPosition = new Vector3((int)-(x * 2), _buttonSmall1.transform.localPosition.y, _buttonSmall1.transform.localPosition.z);
        _buttonSmall2.transform.localPosition = new Vector3((int)-(x * 1), _buttonSmall2.transform.localPosition.y, _buttonSmall2.transform.localPosition.z);
        _buttonSmall3.transform.localPosition = new Vector3(0, _buttonSmall3.transform.localPosition.y, _buttonSmall3.transform.localPosition.z);
        _buttonBig.transform.localPosition = new Vector3((int)(x * 1.5f), _buttonBig.transform.localPosition.y, _buttonBig.transform.localPosition.z);
    }
}
