/*
 * Runs three player-bonus slots in a match-3 round. Pressing a slot arms its bonus in
 * Match3_Manager.PlayerBonus. Releasing over a board item applies that bonus through
 * UseCurrentPlayerBonus. Applying it changes the field, takes one from inventory outside the
 * tutorial, raises OnUsedPlayerBonus, disarms and refreshes the slots. UpdateSprites writes back
 * to GameManager's static slot fields by ref, clearing any slot whose count is zero.
 */
using System;
using UnityEngine;

namespace Match3
{
    public class Match3_BonusesManager : MonoBehaviour
    {
        /// <summary>
        /// Raised with the bonus just applied, after inventory is decremented and before the armed
        /// bonus is reset.
        /// </summary>
        public static Action<Match3_PlayerBonus> OnUsedPlayerBonus;

        [SerializeField]
        UISprite _spriteBonus1;
        [SerializeField]
        UISprite _spriteBonus2;
        [SerializeField]
        UISprite _spriteBonus3;

        [SerializeField]
        UILabel _labelBonus1Count;
        [SerializeField]
        UILabel _labelBonus2Count;
        [SerializeField]
        UILabel _labelBonus3Count;

        void OnEnable()
        {
            UpdateSprites();
        }

        public void UseCurrentPlayerBonus(Match3_Item item)
        {
            // With nothing armed the method returns here, so nothing is decremented, raised or
            // redrawn.
            switch (Match3_Manager.Instance.PlayerBonus)
            {
                case Match3_PlayerBonus.None:
                    return;
                case Match3_PlayerBonus.Bonus1:
                    // Bonuses 1 to 3 merge a line effect into the item's existing bonus and then
                    // explode it at once.
                    item.bonus = Match3_EnumsContainer.Match3_Item_Bonus_Upgrade(item.bonus, Match3_Item_Bonus.HorizontalLine);
                    Match3_Field.Instance.ExplodeItem(item);
                    break;
                case Match3_PlayerBonus.Bonus2:
                    item.bonus = Match3_EnumsContainer.Match3_Item_Bonus_Upgrade(item.bonus, Match3_Item_Bonus.VerticalLine);
                    Match3_Field.Instance.ExplodeItem(item);
                    break;
                case Match3_PlayerBonus.Bonus3:
                    item.bonus = Match3_EnumsContainer.Match3_Item_Bonus_Upgrade(item.bonus, Match3_Item_Bonus.HorizontalVerticalLines);
                    Match3_Field.Instance.ExplodeItem(item);
                    break;
                case Match3_PlayerBonus.Bonus4:
                    Match3_Field.Instance.ExplodeAll(item.type);
                    break;
                case Match3_PlayerBonus.Bonus5:
                    Match3_Item_Type newType = item.type;
                    // The item is retyped only if GetRandomType returns true; the item is marked
                    // dirty either way, and dirty items are then checked so that any new match
                    // resolves.
                    if (Match3_Field.GetRandomType(ref newType, item.type))
                    {
                        item.type = newType;
                    }

                    Match3_Field.Instance.PutToDirtyList(item);
                    Match3_Field.Instance.CheckDirtyItems();
                    break;
            }

            if (!GameManager.isTutorial)
            {
                GameManager.Instance.inventory.DecPlayerBonus(Match3_Manager.Instance.PlayerBonus, 1);
            }

            if (OnUsedPlayerBonus != null)
            {
                OnUsedPlayerBonus(Match3_Manager.Instance.PlayerBonus);
            }

            // The reset must come after the decrement and the event, since both read the armed
            // bonus.
            Match3_Manager.Instance.PlayerBonus = Match3_PlayerBonus.None;

            UpdateSprites();
        }

        /// <summary>
        /// b is true on press and false on release. Pressing an empty slot opens the bonus shop and
        /// arms None. Releasing applies the armed bonus only to an item under the pointer, else
        /// disarms.
        /// </summary>
        public void PressButtonBonus(int i, bool b)
        {
            if (b)
            {
                MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);

                Match3_PlayerBonus bonus = i == 1 ? GameManager.PlayerBonus1 : (i == 2 ? GameManager.PlayerBonus2 : GameManager.PlayerBonus3);

                if (bonus == Match3_PlayerBonus.None)
                {
                    Room.RoomManager.Instance.ShowPopup(Room.PopupType.ShopBonuses, 0);
                }

                Match3_Manager.Instance.PlayerBonus = bonus;
                return;
            }

            if (UICamera.hoveredObject != null)
            {
                // The pointer may be over the item itself or over its cell, so the cell's item is
                // used as a fallback.
                Match3_Item item = UICamera.hoveredObject.GetComponent<Match3_Item>();
                if (item == null)
                {
                    Match3_Cell cell = UICamera.hoveredObject.GetComponent<Match3_Cell>();
                    if (cell != null)
                    {
                        item = cell.Item;
                    }
                }

                // Items in a blocked cell, or with no cell, get no bonus; control falls through to
                // disarm.
                if (item != null && item.currentCell != null && item.currentCell.block == Match3_Cell_Block.Null)
                {
                    UseCurrentPlayerBonus(item);
                    return;
                }
            }

            Match3_Manager.Instance.PlayerBonus = Match3_PlayerBonus.None;
        }

        public void UpdateSprites()
        {
            UpdateBonus(ref GameManager.PlayerBonus1, _spriteBonus1, _labelBonus1Count);
            UpdateBonus(ref GameManager.PlayerBonus2, _spriteBonus2, _labelBonus2Count);
            UpdateBonus(ref GameManager.PlayerBonus3, _spriteBonus3, _labelBonus3Count);
        }

        /// <summary>
        /// Example: a count of 3 shows the bonus's sprite with label "3". A count of 0, which is
        /// forced in the tutorial, resets the slot to None. It then shows "plus_32" and hides the
        /// label.
        /// </summary>
        void UpdateBonus(ref Match3_PlayerBonus value, UISprite SpriteBonus, UILabel LabelBonus)
        {
            int count = GameManager.isTutorial ? 0 : GameManager.Instance.inventory.GetPlayerBonusCount(value);
            if (count == 0)
            {
                value = Match3_PlayerBonus.None;
            }

            string spriteName = value == Match3_PlayerBonus.None ? "plus_32" : Match3_EnumsContainer.Match3_PlayerBonus_To_SpriteName(value);

            MiniGameHelper.SetUISpriteNameOfSprite(SpriteBonus, spriteName, true);
            MiniGameHelper.SetUILabelText(LabelBonus, count.ToString());
            MiniGameHelper.SetUIWidgetVisible(LabelBonus, count > 0);
        }
    }
}
