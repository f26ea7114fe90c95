/*
 * Throws knife objects at the enemy that LevelManager currently holds, both automatically and from
 * player touches, and fires booster volleys. Update runs one timer per knife slot and throws that
 * slot's knife when its timer reaches the reload time from GameManager. Update also lowers the tap
 * power multiplier back toward 1 and, while the pointer is held, repeats OnTouch at the last
 * stored position. OnPointerDown, OnDrag and OnPointerUp only store touch state. Init must run
 * before the first throw, since it fills the timer list and the tap FX pool and turns on
 * auto-throwing.
 */
using System.Collections.Generic;
using RalraLia;
using UnityEngine;

namespace Idle_Knife
{
    public class KnifeManager : SingletonMono<KnifeManager>
    {
        public static int sMaxSpawnNum = 3;
        /// <summary>
        /// Tap throws need at least 1/15 ≈ 0.067 s since the last tap or drag throw.
        /// </summary>
        private static int sMaxKnifePerSecond = 15;
        /// <summary>
        /// Drag throws need at least 1/3 ≈ 0.333 s since the last tap or drag throw.
        /// </summary>
        private static int sMaxKnifeByDrapPerSecond = 3;

        public GameObject KnifeHitFX;
        public KnifeController[] KnifePrefab;
        public KnifeController[] BoosterKnifePrefab;
        public SlashFX SlashFXPrefab;
        public ParticleSystem PaintFX;
        /// <summary>
        /// World point that the alternate auto-throw branch aims at, used only when it lies inside
        /// the enemy's collider polygon.
        /// </summary>
        Vector3 mTargetPos;

        private bool mStartThrowKnife;
        /// <summary>
        /// One accumulated time per knife slot, indexed the same way as GameManager's knife level
        /// and reload time.
        /// </summary>
        private List<float> mThrowTimer;
        
        [Header("Tap FX")]
        public TapFX TapFXPrefab;
        private ObjectPool mTapFXPool;
        public GameObject KnifeTrail;
        /// <summary>
        /// Time since level load of the last tap or drag throw; both rate limits measure from this
        /// one value.
        /// </summary>
        private float fTapTimer;
        private float mThrowRate = 1f;
        /// <summary>
        /// Tap power multiplier, kept between 1 and 3: each OnTouch adds 0.2 and Update removes 3
        /// per second.
        /// </summary>
        private float mMutilRateByTap = 1f;

        private bool mIsPointerDown;
        private Vector2 mTouchPos;


        /// <summary>
        /// While negative, auto-throws start on a ring around the level; otherwise they aim at
        /// mTargetPos.
        /// </summary>
        private float mSnipTimer = -1f;
        /// <summary>
        /// Prefab index for tap throws; it steps through the unlocked knives.
        /// </summary>
        private int mTapKnifeIndex;

        public float GetTapPower()
        {
            return mMutilRateByTap;
        }

        /// <summary>
        /// Starts each slot at a random offset in [0, 1] seconds, so slots with equal reload times
        /// usually do not throw on the same frame.
        /// </summary>
        public void Init()
        {
            mStartThrowKnife = true;
            mTapFXPool = ObjectPool.GetPool(TapFXPrefab);
            ObjectPool.CachePool(TapFXPrefab, 30);
            mThrowTimer = new List<float>();
            for (int i = 0; i < SingletonMono<GameManager>.instance.GetTotalNumKnife(); i++)
            {
                mThrowTimer.Add(Random.Range(0f, 1f));
            }
        }

        private void Update()
        {
            if (mStartThrowKnife)
            {
                if(SingletonMono<LevelManager>.instance.CheckReadyEnemy() && !SingletonMono<PopupManager>.instance.HavePopup() && !SingletonMono<TutorialManager>.instance.OnTutorial)
                {
                    // Throwing stops only when a time boss is active and has been lost.
                    if (!SingletonMono<TimeBossManager>.instance.OnTimeBoss || !SingletonMono<TimeBossManager>.instance.IsLose)
                    {
                        for (int i = 0; i < mThrowTimer.Count; i++)
                        {
                            // Locked slots (level 0) are skipped and their timers stay where they
                            // are.
                            if (SingletonMono<GameManager>.instance.GetKnifeLevel(i) == 0)
                            {
                                continue;
                            }
                            mThrowTimer[i] += Time.deltaTime;
                            // The timer resets to 0 instead of subtracting the reload time, so any
                            // overshoot is dropped. With a 0.5 s reload, a timer that reaches 0.52
                            // throws and the next throw comes 0.5 s later.
                            if (mThrowTimer[i] >= SingletonMono<GameManager>.instance.GetKnifeReloadTime(i))
                            {
                                mThrowTimer[i] = 0f;
                                GenerateKnifeAndThrow(i);
                            }
                        }
                    }
                }
                
            }
            if (mMutilRateByTap > 1f)
            {
                // Decay from the cap of 3 down to 1 takes about (3 − 1) / 3 ≈ 0.67 s; listeners
                // get the new value on every frame of the decay.
                mMutilRateByTap -= 3f * Time.deltaTime;
                mMutilRateByTap = Mathf.Max(mMutilRateByTap, 1f);
                EventTapPowerChanged?.Invoke(mMutilRateByTap);
            }
            if(mIsPointerDown)
            {
                // A held pointer calls OnTouch every frame as a drag. Power rises 0.2 per frame,
                // but knives are capped by the drag limit.
                OnTouch(mTouchPos, true);
            }
        }

        public void OnDrag(Vector2 touchPos)
        {
            mTouchPos = touchPos;
        }

        public void OnPointerUp()
        {
            mIsPointerDown = false;
        }

        public void OnPointerDown(Vector2 touchPos)
        {
            mIsPointerDown = true;
            mTouchPos = touchPos;
        }

        public void OnTouch(Vector2 touchPos, bool byDrap = false)
        {
            // Power rises on every call, even when a later check rejects the throw. From 1 it
            // reaches 2.0 after five calls and stops at 3 after ten.
            mMutilRateByTap += 0.2f;
            mMutilRateByTap = Mathf.Min(mMutilRateByTap, 3f);
            EventTapPowerChanged?.Invoke(mMutilRateByTap);
            if (!byDrap)
            {
                // Only real taps raise EventOnTap; drag repeats do not.
                EventOnTap?.Invoke();
            }
            if (SingletonMono<LevelManager>.instance.CheckReadyEnemy() && !SingletonMono<PopupManager>.instance.HavePopup())
            {
                // While a tutorial is running, only the THROW_KNIFE tutorial lets taps throw.
                if (!SingletonMono<TutorialManager>.instance.OnTutorial || SingletonMono<TutorialManager>.instance.IsOnTutorial((int)TutorialManager.eTutorialId.THROW_KNIFE))
                {
                    if (!SingletonMono<TimeBossManager>.instance.OnTimeBoss || !SingletonMono<TimeBossManager>.instance.IsLose)
                    {
                        // && binds tighter than ||, so the THROW_KNIFE tutorial check skips the
                        // rate limit for taps and drags alike. Otherwise a tap needs 0.067 s and a
                        // drag 0.333 s since fTapTimer.
                        if ((!byDrap && Time.timeSinceLevelLoad - fTapTimer >= 1f / sMaxKnifePerSecond) || (byDrap && Time.timeSinceLevelLoad - fTapTimer >= 1f / sMaxKnifeByDrapPerSecond || SingletonMono<TutorialManager>.instance.IsOnTutorial((int)TutorialManager.eTutorialId.THROW_KNIFE)))
                        {
                            fTapTimer = Time.timeSinceLevelLoad;
                            GenerateKnifeAndThrowByTap(touchPos);
                            TapFX tapFX = mTapFXPool.GetObject() as TapFX;
                            Vector3 pos = Camera.main.ScreenToWorldPoint(touchPos);
                            pos.z = -2f;
                            // The tap effect sits at the touch's world point with z = −2, jittered
                            // by up to 0.3 units.
                            tapFX.transform.position = pos + (Vector3)Random.insideUnitCircle * 0.3f;
                            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.KNIFE_THROW_6);
                        }
                    }
                }
            }
        }

        private void GenerateKnifeAndThrow(int knifeIndex)
        {
            if(mSnipTimer < 0)
            {
                // Picks a random direction and places the knife 5 units from the LevelManager
                // position along it.
                Vector3 pos = Random.insideUnitCircle;
                pos.Normalize();
                pos *= 5f;
                pos += SingletonMono<LevelManager>.instance.transform.position;
                KnifeController newKnife = Instantiate(KnifePrefab[knifeIndex], pos, Quaternion.identity);
                Vector3 minDir, maxDir;
                // FindDirection returns two bounding directions from the start point; if it fails,
                // the knife that was already created is destroyed.
                bool ok = KnifeController.FindDirection(newKnife.transform.position, out minDir,out maxDir);
                if(!ok)
                {
                    Destroy(newKnife.gameObject);
                    return;
                }
                bool left = Random.Range(0, 100) < 50;
                // Blends 10% or 90% of the way from minDir to maxDir with equal odds; the 90% side
                // mirrors the sprite with a negative x scale.
                minDir = Vector3.Lerp(minDir, maxDir, left ? 0.1f : 0.9f);
                if(!left)
                {
                    newKnife.transform.localScale = new Vector3(-1f, 1f, 1f);
                }
                minDir.Normalize();
                newKnife.Throw(minDir, 20f, 4f);
            }
            else
            {
                EnemyController ec = SingletonMono<LevelManager>.instance.CurrentEnemy;
                if (ec != null)
                {
                    // Builds the enemy's collider outline in world space; the knife is thrown only
                    // if mTargetPos is inside it.
                    Polygon2D poly = Polygon2D.CreateFromCollider(ec.gameObject).ToWorldSpace(ec.transform);

                    if (poly.PointInPoly(new Vector2f(mTargetPos.x, mTargetPos.y)))
                    {
                        Vector3 normal = ec.transform.position - mTargetPos;
                        if (Mathf.Approximately(normal.magnitude, 0))
                        {
                            // When the target is on the enemy's center, Vector3.right stands in so
                            // the cross product below is not zero.
                            normal = Vector3.right;
                        }
                        // Crossing with forward turns the vector 90° clockwise. If the target is
                        // left of center, normal (1,0,0) becomes (0,−1,0), so the knife starts 5
                        // units above the target and flies down across it.
                        normal = Vector3.Cross(normal, Vector3.forward);
                        Vector3 pos = mTargetPos - normal * 5f;
                        KnifeController.FindStartPos(ref pos, (mTargetPos - ec.transform.position).normalized, normal);
                        KnifeController newKnife = Instantiate(KnifePrefab[knifeIndex], pos, Quaternion.identity);
                        newKnife.Throw(normal.normalized, 20f, 4f);
                    }
                }
            }
        }

        public void GenerateKnifeAndThrowByTap(Vector2 touchPos)
        {
            EnemyController ec = SingletonMono<LevelManager>.instance.CurrentEnemy;
            Vector3 pos = Camera.main.ScreenToWorldPoint(touchPos);
            // Flattens the touch point to z = 0 so the polygon test and the directions stay in the
            // plane.
            pos.z = 0;
            if (ec != null)
            {
                Polygon2D poly = Polygon2D.CreateFromCollider(ec.gameObject).ToWorldSpace(ec.transform);
                if (poly.PointInPoly(new Vector2f(pos.x, pos.y)))
                {
                    // Coconut enemies get a straight throw toward the center. With a touch at
                    // center + (2,0), normal is (−1,0), the start is center + (9,0) and the knife
                    // flies −x through the touch point.
                    if(ec is CoconutController)
                    {
                        Vector3 normal = ec.transform.position - pos;
                        if (Mathf.Approximately(normal.magnitude, 0))
                        {
                            normal = Vector3.right;
                        }
                        normal.Normalize();
                        Vector3 posOffset = pos - normal * 7f;
                        KnifeController newKnife = Instantiate(KnifePrefab[mTapKnifeIndex], posOffset, Quaternion.identity);
                        newKnife.Throw(normal.normalized, 20f, 4f);
                    }
                    else
                    {
                        Vector3 normal = ec.transform.position - pos;
                        if (Mathf.Approximately(normal.magnitude, 0))
                        {
                            normal = Vector3.right;
                        }
                        // Other enemies get the same tangent throw as the auto branch, starting 7
                        // units back. The outward direction from the center is passed to
                        // FindStartPos, which may move the start point.
                        Vector3 dir = -normal.normalized;
                        normal = Vector3.Cross(normal, Vector3.forward).normalized;
                        Vector3 posOffset = pos - normal * 7f;
                        KnifeController.FindStartPos(ref posOffset, dir, normal);
                        KnifeController newKnife = Instantiate(KnifePrefab[mTapKnifeIndex], posOffset, Quaternion.identity);
                        newKnife.Throw(normal.normalized, 20f, 4f);
                    }
                }
                else
                {
                    Vector3 minDir, maxDir;
                    bool ok = KnifeController.FindDirection(pos, out minDir, out maxDir);
                    if (!ok)
                    {
                        // Returns before the index advance below, so the next tap reuses the same
                        // prefab.
                        return;
                    }
                    // Left is fixed to true, so only range decides the blend.
                    bool left = true;
                    float range = 0.1f;
                    if(SingletonMono<TutorialManager>.instance.IsOnTutorial((int)TutorialManager.eTutorialId.THROW_KNIFE))
                    {
                        range = 0.15f;
                    }
                    float extraRange = (pos - LevelManager.instance.transform.position).magnitude;
                    // Lerp clamps t to [0, 1]. Within 2 units of the center, range stays 0.1; at
                    // 3.5 or more it halves to 0.05; at 2.75 it is 0.075. In the tutorial it
                    // starts at 0.15.
                    range = Mathf.Lerp(range, range / 2f, (extraRange - 2 ) / 1.5f);
                    minDir = Vector3.Lerp(minDir, maxDir, left ? range : 1f - range);
                    // The knife starts 3 units back along its direction, so its path crosses the
                    // touch point.
                    Vector3 startPos = pos - minDir.normalized * 3f;
                    KnifeController newKnife = Instantiate(KnifePrefab[mTapKnifeIndex], startPos, Quaternion.identity);
                    newKnife.Throw(minDir.normalized, 20f, 4f);

                }
                mTapKnifeIndex++;
                // With three unlocked knives, the index runs 0, 1, 2, 0. It only advances when an
                // enemy exists.
                mTapKnifeIndex = mTapKnifeIndex % SingletonMono<GameManager>.instance.GetNumUnlockedKnife();
            }
        }

        /// <summary>
        /// Carries the current tap multiplier, from 1 to 3.
        /// </summary>
        public event System.Action<float> EventTapPowerChanged;
        public event System.Action EventOnTap;

        public void PlayBooster(BoosterManager.eBoosterType type)
        {
            // BigKnife, Fork, Saw and Scissor share the generic volley; Rocket and Shuriken have
            // their own ring volleys; any other value does nothing.
            switch (type)
            {
                case BoosterManager.eBoosterType.BigKnife:
                    GenerateBoosterKnifeAndThrow(type);
                    break;
                case BoosterManager.eBoosterType.Rocket:
                    GenerateAndThrowThreeKnife();
                    break;
                case BoosterManager.eBoosterType.Fork:
                    GenerateBoosterKnifeAndThrow(type);
                    break;
                case BoosterManager.eBoosterType.Saw:
                    GenerateBoosterKnifeAndThrow(type);
                    break;
                case BoosterManager.eBoosterType.Shuriken:
                    GenerateAndThrowShuriken();
                    break;
                case BoosterManager.eBoosterType.Scissor:
                    GenerateBoosterKnifeAndThrow(type);
                    break;
            }
        }

        private void GenerateBoosterKnifeAndThrow(BoosterManager.eBoosterType type)
        {
            float distance = 5f;
            Vector3 pos = Random.insideUnitCircle;
            pos.Normalize();
            pos *= 5f;
            pos += SingletonMono<LevelManager>.instance.transform.position;
            // Throws 3 + booster level knives, but Scissor always throws one. The last Throw
            // argument is 0.1 / amount.
            int amount = 3 + BoosterManager.instance.GetBoosterLevel(type);
            if(type == BoosterManager.eBoosterType.Scissor)
            {
                amount = 1;
            }
            for (int i = 0; i < amount; i++)
            {
                KnifeController newKnife = Instantiate(BoosterKnifePrefab[(int)type], pos, Quaternion.identity);
                Vector3 newKnifeTargetDir;
                if(type == BoosterManager.eBoosterType.BigKnife || type == BoosterManager.eBoosterType.Scissor)
                {
                    Vector3 newKnifeOriginDir;
                    // BigKnife and Scissor blend 20% or 80% between the FindDirection results and
                    // mirror on the 80% side; the success flag is not checked here.
                    KnifeController.FindDirection(newKnife.transform.position, out newKnifeTargetDir, out newKnifeOriginDir);
                    bool left = Random.Range(0, 100) < 50;
                    newKnifeTargetDir = Vector3.Lerp(newKnifeTargetDir, newKnifeOriginDir, left ? 0.2f : 0.8f);
                    if (!left)
                    {
                        newKnife.transform.localScale = new Vector3(-1f, 1f, 1f);
                    }
                }
                else if (type == BoosterManager.eBoosterType.Fork || type == BoosterManager.eBoosterType.Saw)
                {
                    // Fork and Saw aim straight at the level center; Saw shortens the distance to
                    // 2.
                    newKnifeTargetDir = (SingletonMono<LevelManager>.instance.transform.position - pos).normalized;
                    if (type == BoosterManager.eBoosterType.Saw)
                    {
                        distance = 2f;
                    }
                }
                else
                {
                    newKnifeTargetDir = (SingletonMono<LevelManager>.instance.transform.position - pos).normalized;
                }
                newKnifeTargetDir.Normalize();
                newKnife.Throw(newKnifeTargetDir, 20f, distance, 0.1f / amount);
                // Rotates the spawn point about the level center by 360/amount. With four knives,
                // they start 90° apart.
                pos -= SingletonMono<LevelManager>.instance.transform.position;
                pos = Quaternion.Euler(0, 0, 360f / amount) * pos;
                pos += SingletonMono<LevelManager>.instance.transform.position;
            }
        }

        private void GenerateAndThrowShuriken()
        {
            float distance = 3f;
            Vector3 pos;
            // Places 4 + booster level shurikens evenly on a 5-unit circle, each thrown inward
            // along −dir. At level 2 there are six, 60° apart.
            int amount = 4 + BoosterManager.instance.GetBoosterLevel(BoosterManager.eBoosterType.Shuriken);

            Vector3 dir = Random.insideUnitCircle;
            dir.Normalize();
            for(int i = 0; i < amount; i ++)
            {
                pos = dir * 5f;
                pos += SingletonMono<LevelManager>.instance.transform.position;
                KnifeController newKnife = Instantiate(BoosterKnifePrefab[(int)BoosterManager.eBoosterType.Shuriken], pos, Quaternion.identity);
                newKnife.Throw(-dir, 20f, distance, 0.1f / amount);
                dir = Quaternion.Euler(new Vector3(0, 0, 360f / amount)) * dir;
            }
        }
        private void GenerateAndThrowThreeKnife()
        {
            float distance = 3f;
            Vector3 pos;
            // Same ring pattern as the shuriken volley, but with a 4.3-unit radius and the Rocket
            // prefab.
            int amount = 4 + BoosterManager.instance.GetBoosterLevel(BoosterManager.eBoosterType.Rocket);

            Vector3 dir = Random.insideUnitCircle;
            dir.Normalize();
            for (int i = 0; i < amount; i++)
            {
                pos = dir * 4.3f;
                pos += SingletonMono<LevelManager>.instance.transform.position;
                KnifeController newKnife = Instantiate(BoosterKnifePrefab[(int)BoosterManager.eBoosterType.Rocket], pos, Quaternion.identity);
                newKnife.Throw(-dir, 20f, distance, 0.1f / amount);
                dir = Quaternion.Euler(new Vector3(0, 0, 360f / amount)) * dir;
            }
        }
        public void PlayCooldownBooster()
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SPECIAL_SKILL);
            float distance = 2f;
            Vector3 pos;
            // Fifty knives spaced 7.2° apart, each using a random unlocked prefab. Each direction
            // is blended 10% from the first FindDirection output toward the second.
            int amount = 50;

            Vector3 dir = Random.insideUnitCircle;
            dir.Normalize();
            for (int i = 0; i < amount; i++)
            {
                pos = dir * 5f;
                pos += SingletonMono<LevelManager>.instance.transform.position;
                KnifeController newKnife = Instantiate(KnifePrefab[Random.Range(0, SingletonMono<GameManager>.instance.GetNumUnlockedKnife())], pos, Quaternion.identity);

                Vector3 newKnifeTargetDir, newKnifeOriginDir;
                KnifeController.FindDirection(newKnife.transform.position, out newKnifeOriginDir, out newKnifeTargetDir);
                newKnifeOriginDir = Vector3.Lerp(newKnifeOriginDir, newKnifeTargetDir, 0.1f);
                newKnife.Throw(newKnifeOriginDir, 20f, distance, 0.1f/amount);
                // The trail is created as a child of the knife's transform, so it moves with the
                // knife.
                Instantiate(SingletonMono<KnifeManager>.instance.KnifeTrail, newKnife.transform);
                dir = Quaternion.Euler(new Vector3(0, 0, 360f / amount)) * dir;
            }
        }
    }
}
