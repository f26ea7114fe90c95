/*
 * Reuses instances of a prefab instead of creating and destroying them. GetPool keeps one pool per
 * prefab in a static dictionary; GetObject hands out an active instance, popped from the stack of
 * inactive ones or newly instantiated, and ReturnToPool deactivates it back onto that stack, or
 * destroys it when it has no pool.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalraLia
{
    public class PooledObject : MonoBehaviour
    {
        [HideInInspector]
        public ObjectPool Pool;

        public void ReturnToPool()
        {
            if (Pool != null)
            {
                Pool.AddObject(this);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    public class ObjectPool
    {
        /// <summary>
        /// Static, so pools and their stacks outlive scene loads; entries are not removed.
        /// </summary>
        private static Dictionary<PooledObject, ObjectPool> sPools = new Dictionary<PooledObject, ObjectPool>();

        private PooledObject mPrefab;
        private Stack<PooledObject> mAvailable = new Stack<PooledObject>();

        public static ObjectPool GetPool(PooledObject prefab)
        {
            ObjectPool pool;
            if (!sPools.TryGetValue(prefab, out pool))
            {
                pool = new ObjectPool();
                pool.mPrefab = prefab;
                sPools[prefab] = pool;
            }
            return pool;
        }

        public static void CachePool(PooledObject prefab, int count)
        {
            ObjectPool pool = GetPool(prefab);
            for (int i = 0; i < count; i++)
            {
                // Pre-creates count instances, all left inactive in the stack.
                pool.AddObject(pool.CreateObject());
            }
        }

        public PooledObject GetObject()
        {
            PooledObject obj = null;
            // Entries Unity reports as null, such as instances destroyed with a scene, are
            // skipped.
            while (obj == null && mAvailable.Count > 0)
            {
                obj = mAvailable.Pop();
            }
            if (obj == null)
            {
                obj = CreateObject();
            }
            obj.gameObject.SetActive(true);
            return obj;
        }

        public void AddObject(PooledObject obj)
        {
            obj.gameObject.SetActive(false);
            mAvailable.Push(obj);
        }

        private PooledObject CreateObject()
        {
            PooledObject obj = Object.Instantiate(mPrefab);
            // Ties the instance to this pool so ReturnToPool finds it.
            obj.Pool = this;
            return obj;
        }
    }
}
