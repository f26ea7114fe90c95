/*
 * Holds the food collection's icon sprites in one asset.
 */
using UnityEngine;

namespace Idle_Knife
{
    [System.Serializable]
    public class CollectionConfigData
    {
        [SerializeField]
        private Sprite _IconSprite;
        /// <summary>
        /// Lets code build an entry directly; entries made in the inspector are filled through the
        /// serialized field instead.
        /// </summary>
        public CollectionConfigData(Sprite newSprite)
        {
            _IconSprite = newSprite;
        }
        public Sprite IconSprite{get{return _IconSprite;}}
    }
    [CreateAssetMenu]
    public class CollectionConfig : ScriptableObject
    {
        public CollectionConfigData[] Food_Collection; 
    }
}
