/*
 * Records which food collection entries the player has unlocked and saves them as JSON under
 * "collection". SetData must run before Init, which loads the collection config from Resources and
 * sizes the unlocked flags to its food entry count. CheckNewFoodCollection marks an entry whose
 * icon matches a given sprite.
 */
using RalraLia;
using UnityEngine;
namespace Idle_Knife
{
    public class CollectionManager : Singleton<CollectionManager>, ISaveData
    {
        public class CollectionSaveData
        {
            public int SAVE_VERSION = 1;
            
            public bool[] Food1Unlocked;
            public bool[] Knife1Unlocked;
        }

        private CollectionSaveData mData;
        
        [SerializeField] private CollectionConfig _Config;
        
        public object GetData()
        {
            return mData;
        }
        
        public void RegisterSaveData()
        {
            Singleton<SaveGameManager>.instance.RegisterMandatoryData("collection", this);
        }
    
        /// <summary>
        /// Empty data starts with null flag arrays, which Init then allocates.
        /// </summary>
        public void SetData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                mData = new CollectionSaveData();
            }
            else
            {
                mData = JsonUtility.FromJson<CollectionSaveData>(data);
            }
        }

        public CollectionConfigData[] Food1ConfigData => _Config.Food_Collection;
        /// <summary>
        /// Resizing keeps existing flags, pads new entries with false and drops flags past the
        /// config length.
        /// </summary>
        public void Init()
        {
            _Config = Resources.Load<CollectionConfig>("Config/CollectionConfig");
            if (mData.Food1Unlocked == null)
            {
                mData.Food1Unlocked = new bool[Food1ConfigData.Length];        
            }
            else if (mData.Food1Unlocked.Length != Food1ConfigData.Length)
            {
                System.Array.Resize(ref mData.Food1Unlocked, Food1ConfigData.Length);
            }
        }

        /// <summary>
        /// Skips entries already unlocked and marks only the first locked entry whose icon equals
        /// the sprite. A sprite matching only unlocked entries changes nothing.
        /// </summary>
        public void CheckNewFoodCollection(Sprite newSprite)
        {
            for (int index = 0; index < Food1ConfigData.Length; index++)
            {
                if (mData.Food1Unlocked[index])
                {
                    continue;
                }

                if (Food1ConfigData[index].IconSprite == newSprite)
                {
                    mData.Food1Unlocked[index] = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Valid only after Init has sized the flags to the config.
        /// </summary>
        public bool IsFoodUnlocked(int index)
        {
            return mData.Food1Unlocked[index];
        }

        /// <summary>
        /// Returns the saved array itself, so a caller's edits change the saved state.
        /// </summary>
        public bool[] GetFood1UnlockData()
        {
            return mData.Food1Unlocked;
        }
    }
}
