/*
 * Defines a daily quest list asset. Each record pairs a requirement, given as a quest type and a
 * target count, with a reward, given as a reward type and an amount. The inspector fills the
 * private serialized fields, and code reads them only through getters.
 */
using UnityEngine;
namespace Idle_Knife
{
    [System.Serializable]
    public class DailyQuestConfigData
    {
        [SerializeField]
        private string _DailyQuestName;
        [SerializeField]
        private string _DailyQuestDescription;
        [SerializeField]
        private eDailyQuestType _RequirementType;
        /// <summary>
        /// Kept as long so targets past the int range can be stored.
        /// </summary>
        [SerializeField]
        private long _RequirementValue;
        [SerializeField]
        private DailyRewardManager.DailyRewardType _RewardType;
        /// <summary>
        /// The amount is a float, while the daily reward config stores its amounts as ints.
        /// </summary>
        [SerializeField]
        private float _RewardAmount;

        public string DailyQuestName{get{return _DailyQuestName;}}
        public string DailyQuestDescription{get{return _DailyQuestDescription;}}
        public eDailyQuestType RequirementType{get{return _RequirementType;}}
        public long RequirementValue{get{return _RequirementValue;}}
        public DailyRewardManager.DailyRewardType RewardType {get {return _RewardType;}}
        public float RewardAmount {get {return _RewardAmount;}}

    }
    [CreateAssetMenu]
    public class DailyQuestConfig : ScriptableObject
    {
        public DailyQuestConfigData[] Record; 
    }
}
