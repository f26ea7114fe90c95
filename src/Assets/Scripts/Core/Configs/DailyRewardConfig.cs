/*
 * Lists daily reward entries, each with an icon, a reward type and an amount.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Idle_Knife
{
    [CreateAssetMenu]
	public class DailyRewardConfig : ScriptableObject
    {
        public List<DailyRewardConfigData> Record;
    }
	
    [System.Serializable]
    public class DailyRewardConfigData
    {
        /// <summary>
        /// Marked non-serialized, so it is never saved in the asset and reads 0 until code assigns
        /// it.
        /// </summary>
        [System.NonSerialized]
        public int DayIndex;
        public Sprite Icon;
        public DailyRewardManager.DailyRewardType Reward;
        public int Amount;
    }
}
