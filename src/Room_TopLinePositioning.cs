/*
 * Runs once at start. It sizes the coins and diamonds buttons to split the root widget's width
 * left after the side offsets and gaps, then centres diamonds in the left half and coins in the
 * right.
 */
using UnityEngine;

public class Room_TopLinePositioning : MonoBehaviour
{
    public int offsetRight = 100;
    public int offsetLeft = 100;
    public int offsetBetweenButtons = 10;

    [SerializeField]
    private UIWidget _root;
    [SerializeField]
    private UIWidget _rootButtonCoins;
    [SerializeField]
    private UIWidget _rootButtonDiamonds;

    void Start()
    {
        _root.Update();
        int buttonsWidth = _root.width - offsetRight - offsetLeft - offsetBetweenButtons * 2;
        int halfButtonsWidth = buttonsWidth / 2;
        // Example with root width 1000 and offsets 100, 100, 10: buttonsWidth is 780 and half is
        // 390, so each width is clamp(380, 0, 260) = 260. Diamonds sit at x = -500 + 100 + 10 +
        // 195 = -195, and coins at x = 195.
        int halfButtonsWidthClamped = Mathf.Clamp(halfButtonsWidth - offsetBetweenButtons, 0, 260);
        _rootButtonDiamonds.width = _rootButtonCoins.width = halfButtonsWidthClamped;

        Vector3 buttonPosition = _rootButtonDiamonds.transform.localPosition;
        buttonPosition.x = -_root.width / 2 + offsetLeft + offsetBetweenButtons + (halfButtonsWidth / 2);
        _rootButtonDiamonds.transform.localPosition = buttonPosition;

        buttonPosition = _rootButtonCoins.transform.localPosition;
        buttonPosition.x = _root.width / 2 - offsetRight - offsetBetweenButtons - (halfButtonsWidth / 2);
        _rootButtonCoins.transform.localPosition = buttonPosition;
    }
}
