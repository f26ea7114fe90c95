/*
 * Defines an achievement list asset whose records are filled in the inspector through private
 * serialized fields and read by code only through getters. Each record has a type, name,
 * description, icon, an array of requirements and an array of rewards.
 */
using UnityEngine;
namespace Idle_Knife
{
    [System.Serializable]
    public class AchievementConfigData
    {
        [SerializeField]
        private eAchievementType _AchievementType;
        [SerializeField]
        private string _AchievementName;
        [SerializeField]
        private string _AchievementDescription;
        [SerializeField]
        private Sprite _AchievementIcon;
        /// <summary>
        /// Requirements are long and rewards int, and nothing here ties the two array lengths
        /// together.
        /// </summary>
        [SerializeField]
        private long[] _Requirement;
        [SerializeField]
        private int[] _Reward;

        public eAchievementType AchievementType{get{return _AchievementType;}}
        public string AchievementName{get{return _AchievementName;}}
        public string AchievementDescription{get{return _AchievementDescription;}}
        public Sprite AchievementIcon{get{return _AchievementIcon;}}
        /// <summary>
        /// These getters hand back the asset's own arrays, so a caller that writes into them
        /// changes the shared config.
        /// </summary>
        public long[] Requirement{get{return _Requirement;}}
        public int[] Reward{get{return _Reward;}}
    }
    [CreateAssetMenu]
    public class AchievementConfig : ScriptableObject
    {
        public AchievementConfigData[] Record; 
    }
}
