/*
 * Forwards NGUI press and release on this button to the bonuses manager, tagged with its slot
 * number.
 */
using UnityEngine;

namespace Match3
{
    public class Match3_BonusesButton : MonoBehaviour
    {
        /// <summary>
        /// PressButtonBonus treats 1 and 2 as the first two slots and any other value as slot 3.
        /// </summary>
        public int i = 1;

        void OnPress(bool b)
        {
            Match3_Manager.Instance.bonusesManager.PressButtonBonus(i, b);
        }
    }
}
