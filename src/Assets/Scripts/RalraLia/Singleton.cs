/*
 * Three lazy access points: Singleton<T> creates a plain object on first use,
 * ManualSingletonMono<T> finds an existing component in the loaded scenes and caches it, and
 * SingletonMono<T> does the same but creates a new GameObject named after T when none is found.
 * The last two share one static field per T, so both return the same component.
 */
using UnityEngine;

namespace RalraLia
{
    public class Singleton<T> where T : class, new()
    {
        private static T sInstance;

        public static T instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new T();
                }
                return sInstance;
            }
        }
    }

    public class ManualSingletonMono<T> : MonoBehaviour where T : MonoBehaviour
    {
        protected static T sInstance;

        public static T instance
        {
            get
            {
                if (sInstance == null)
                {
                    // Unity's == treats a destroyed component as null, so after the cached one is
                    // destroyed the next call searches again; FindObjectOfType skips inactive
                    // objects and can return null.
                    sInstance = FindObjectOfType<T>();
                }
                return sInstance;
            }
        }
    }

    // the scene's object, or a new one when the scene has none
    public class SingletonMono<T> : ManualSingletonMono<T> where T : MonoBehaviour
    {
        public static new T instance
        {
            get
            {
                if (ManualSingletonMono<T>.instance == null)
                {
                    sInstance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return sInstance;
            }
        }
    }

    public class SingletonUI<T> : ManualSingletonMono<T> where T : MonoBehaviour
    {
    }
}
