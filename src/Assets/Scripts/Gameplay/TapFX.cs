using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RalraLia;
namespace Idle_Knife
{
    /// <summary>
    /// A pooled tap effect: every enable replays all child particle systems, and one second later
    /// it clears them and goes back to the pool.
    /// </summary>
    public class TapFX : PooledObject
    {

        private ParticleSystem[] mPS;

        void OnEnable()
        {
            // Child systems are looked up once, on the first enable, and reused on every later
            // one.
            if (mPS == null)
                mPS = GetComponentsInChildren<ParticleSystem>();
            for(int i=0;i<mPS.Length;i++)
            {
                mPS[i].Play();
            }

            // Stopping the earlier timer on re-enable keeps an old countdown from sending this
            // reused instance back to the pool too soon.
            StopAllCoroutines();
            StartCoroutine(CRWaitForDone());
        }

        IEnumerator CRWaitForDone()
        {
            yield return new WaitForSeconds(1F);
            for (int i = 0; i < mPS.Length; i++)
            {
                mPS[i].Clear();
            }
            ReturnToPool();
        }
    }
}
