/*
 * Holds the icon, the day text and the amount text for one reward entry.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Idle_Knife
{
    public class DailyRewardElement : RalraLia.UI.UIBehaviour
    {
        public Image RewardIcon;
        public Text DayText;
        public Text AmountText;
    }
}
