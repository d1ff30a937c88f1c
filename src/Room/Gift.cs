/*
 * Holds a reward that cannot change after construction: a day number, a bonus type and a count.
 * GetToPlayer credits it through GameManager. The five numbered bonus types each map to the
 * matching Match3 player bonus in the inventory, and coins and crystals change the matching
 * currency count by count.
 */
using UnityEngine;

namespace Room
{
    public class Gift
    {
        /// <summary>
        /// Not read by GetToPlayer. It is only stored for whoever builds or shows the gift.
        /// </summary>
        public readonly int day;
        public readonly Room_BonusType bonus;
        public readonly int count;
        public Gift(int Day, Room_BonusType Bonus, int Count)
        {
            this.day = Day;
            this.bonus = Bonus;
            this.count = Count;
        }

        public void GetToPlayer()
        {
            // A bonus type not listed here credits nothing and raises no error. For example,
            // Bonus3 with count 2 adds two Bonus3 items to the inventory.
            switch (bonus)
            {
                case Room_BonusType.Bonus1:
                    GameManager.Instance.inventory.AddPlayerBonus(Match3_PlayerBonus.Bonus1, count);
                    break;
                case Room_BonusType.Bonus2:
                    GameManager.Instance.inventory.AddPlayerBonus(Match3_PlayerBonus.Bonus2, count);
                    break;
                case Room_BonusType.Bonus3:
                    GameManager.Instance.inventory.AddPlayerBonus(Match3_PlayerBonus.Bonus3, count);
                    break;
                case Room_BonusType.Bonus4:
                    GameManager.Instance.inventory.AddPlayerBonus(Match3_PlayerBonus.Bonus4, count);
                    break;
                case Room_BonusType.Bonus5:
                    GameManager.Instance.inventory.AddPlayerBonus(Match3_PlayerBonus.Bonus5, count);
                    break;
                case Room_BonusType.Coins:
                    GameManager.Instance.ChangeCoinsCount(count, false);
                    break;
                case Room_BonusType.Crystals:
                    GameManager.Instance.ChangeCrystalsCount(count, false);
                    break;
            }
        }

    }
}
