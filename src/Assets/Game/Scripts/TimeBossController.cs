/*
 * A boss target that spins while counting down from a shared limit, pushing the remaining time to
 * TimeBossManager each frame and reporting a loss once it expires.
 */
using UnityEngine;

namespace Idle_Knife
{
    public class TimeBossController : CoconutController
    {
        public static float sTimeBossMaxTime = 90;
        private float mTimer;
        public float RemainTime()
        {
            return mTimer;
        }

        void Update()
        {
            // The timer is clamped to zero at expiry, so the loss fires only once.
            if (mTimer <= 0)
            {
                return;
            }

            if (GetComponent<FruitPiece>() != null)
            {
                return;
            }

            // 36 degrees per second gives one full turn every 10 seconds.
            transform.localEulerAngles += new Vector3(0, 0, 36) * Time.deltaTime;

            mTimer -= Time.deltaTime;
            if (mTimer <= 0)
            {
                mTimer = 0;
                TimeBossManager.instance.Lose();
                TrackingManager.instance.TrackingLoseTimeBoss((mHP/mMaxHP).ToFloat());
            }
            TimeBossManager.instance.UpdateTimeBar(mTimer);
        }

        public override void Init(LevelConfig config)
        {
            base.Init(config);
            // Until Init runs, mTimer stays 0 and Update does nothing.
            mTimer = sTimeBossMaxTime;   
        }
    }
}
