/*
 * Shows one calendar day's gift. The icon is picked from the bonus type at 128 or 64 size, and the
 * count appears as the label. A null gift clears the icon name and the label text.
 */
using UnityEngine;

namespace Room
{
    public class CalendarCell : MonoBehaviour
    {


        [SerializeField]
        protected UISprite _spriteGift;
        [SerializeField]
        protected UILabel _labelNum;

        public void SetGift(Gift gift, bool is128 = false)
        {
            if (gift != null)
            {
                MiniGameHelper.SetUISpriteNameOfSprite(_spriteGift, is128 ? 
                    Room_EnumsContainer.Room_BonusType_To_SpriteName128(gift.bonus) : Room_EnumsContainer.Room_BonusType_To_SpriteName64(gift.bonus), true);
                MiniGameHelper.SetUILabelText(_labelNum, gift.count.ToString());
            }
            else
            {
                // False is passed here, while the gift branch passes true.
                MiniGameHelper.SetUISpriteNameOfSprite(_spriteGift, string.Empty, false);
                MiniGameHelper.SetUILabelText(_labelNum, string.Empty);
            }
        }
    }
}
