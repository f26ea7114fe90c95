using UnityEngine;

namespace IRONSOURCE_PACKER
{
    public class Singleton_Template<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T sInstance;

        public static T instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = FindObjectOfType<T>();
                    if (sInstance == null)
                    {
                        sInstance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }
                return sInstance;
            }
        }
    }
}
