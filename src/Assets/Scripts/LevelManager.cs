/*
 * Runs the enemy cycle of a level. It loads a LevelConfig from Resources based on the current
 * level, spawns an enemy prefab and an optional reward sprite, and replaces the enemy with the
 * sliced piece that contains its center after each knife cut. Update checks every frame whether
 * the enemy is beaten; if so it levels up, and CRGenerateNewEnemy flies the reward to the UI and
 * waits for popups before spawning the next enemy. Time-boss enter and leave events tear down the
 * current enemy and swap configs. Init must run first because GenerateNewEnemy does nothing while
 * mCurrentConfig is null.
 */
using UnityEngine;
using System.Collections;
using RalraLia;
using System;
using DG.Tweening;
using System.Collections.Generic;

namespace Idle_Knife
{
    public class LevelManager : SingletonMono<LevelManager>
    {
        /// <summary>
        /// Fallback enemy prefabs, used when the config has no EnemyPrefabPath and the level is not
        /// a boss level; one is chosen uniformly at random.
        /// </summary>
        private static string[] sEnemyPrefabPath = new string[]
        {
            "Enemy/Apple",
            "Enemy/Coconut",
            "Enemy/Durian",
            "Enemy/Kiwi",
            "Enemy/Orange",
            "Enemy/PineApple",
            "Enemy/Watermelon",
            "Enemy/Mushroom"
        };

        /// <summary>
        /// Fallback prefabs for boss levels, meaning levels where CurrentLevel() % 5 == 4, which is
        /// every fifth level counting from 1.
        /// </summary>
        private static string[] sBossPrefabPath = new string[]
        {
            "Enemy/Hamburger",
            "Enemy/Beef",
            "Enemy/Egg",
            "Enemy/Pizza",
            "Enemy/Donut"
        };

        /// <summary>
        /// Number of numbered config assets in each folder. Random.Range(0, n) + 1 yields file
        /// names 1..n, so a value of 40 picks LevelConfig/Normal/1 through LevelConfig/Normal/40.
        /// </summary>
        private static int sNumNormalLvConfig = 40;
        private static int sNumBossLvConfig = 19;
        private static int sNumHardBossLvConfig = 1;
        private static int sNumSuperBossLvConfig = 1;

        public SpriteRenderer FadeFX;
        public GameObject FightBossFX;
        public GameObject RewardPrefab;
        public GameObject RewardBoosterPrefab;
        public BubbleFX BubbleFX;

        public EnemyController CurrentEnemy { get { return mCurrentEnemy; } }

        public bool IsReady { get; set; }

        public LevelConfig CurrentLevelConfig { get { return mCurrentConfig; } }

        public event Action EventEnemyDestroyed;

        public CounterAttack CurrentCounterAttack
        {
            get
            {
                return mCounterAttack;
            }
            set
            {
                mCounterAttack = value;
            }
        }

        /// <summary>
        /// Shields registered through AddShied. Their HP values are summed on request, and the list
        /// is cleared whenever the enemy is beaten or removed.
        /// </summary>
        private List<WoodShied> mShieds = new List<WoodShied>();

        /// <summary>
        /// True only when an enemy exists and IsReady is set. Init resets IsReady to false.
        /// </summary>
        public bool CheckReadyEnemy()
        {
            return mCurrentEnemy != null && IsReady;
        }

        private EnemyController mCurrentEnemy;
        private Sprite          mEnemySprite = null;
        public GameObject RewardFX;

        private LevelConfig  mCurrentConfig;
        private CounterAttack mCounterAttack;

        /// <summary>
        /// Only result[0] is used. With no current enemy, every piece is stripped and destroyed.
        /// Otherwise the first piece whose polygon contains the old enemy's position becomes the
        /// new enemy, and the other pieces are handed to the knife as plain fruit. If no piece
        /// contains that point, mCurrentEnemy keeps its earlier reference, and that reference still
        /// receives OnKnifeHit.
        /// </summary>
        public void OnSliceFinish(List<Slice2D> result, KnifeController knife)
        {
            Slice2D slice = result[0];

            if (CurrentEnemy == null)
            {
                for (int i = 0; i < slice.polygons.Count; i++)
                {
                    slice.gameObjects[i].layer = LayerMask.NameToLayer("Default");
                    // DestroyImmediate removes the slicer at once instead of at the end of the
                    // frame, so the piece stops being sliceable right away.
                    DestroyImmediate(slice.gameObjects[i].GetComponent<Slicer2D>());
                    Destroy(slice.gameObjects[i].GetComponent<EnemyController>());
                    Destroy(slice.gameObjects[i]);
                }

                return;
            }

            // The center is read before the loop because the enemy reference changes once a piece
            // is chosen.
            Vector2f centerPos = new Vector2f(CurrentEnemy.transform.position);

            GameObject enemyObj = null;

            for (int i=0; i<slice.polygons.Count; i++)
            {
                // The enemyObj == null test keeps only the first piece that contains the point.
                if(enemyObj == null && slice.polygons[i].PointInPoly(centerPos))
                {
                    enemyObj = slice.gameObjects[i];
                    knife.ProcessFruitPiece(slice.gameObjects[i], true);
                }
                else
                {
                    // Non-enemy pieces are moved to the Default layer and stripped of their
                    // slicing and enemy components before the knife processes them.
                    slice.gameObjects[i].layer = LayerMask.NameToLayer("Default");
                    DestroyImmediate(slice.gameObjects[i].GetComponent<Slicer2D>());
                    Destroy(slice.gameObjects[i].GetComponent<EnemyController>());
                    knife.ProcessFruitPiece(slice.gameObjects[i], false);
                }
            }

            if(enemyObj != null)
            {
                mCurrentEnemy = enemyObj.GetComponent<EnemyController>();
                mCurrentEnemy.gameObject.name = "Enemy";
            }

            mCurrentEnemy.OnKnifeHit(knife.Direction);
        }

        GameObject mReward;

        /// <summary>
        /// On a win, the sprite captured at spawn is reported to the collection, and all per-enemy
        /// state is cleared before listeners are notified. During a time boss no level-up happens
        /// here; OnLeavedTimeBoss takes care of the next enemy instead.
        /// </summary>
        private void Update()
        {
            if (mCurrentEnemy != null)
            {
                if (mCurrentEnemy.CheckWin())
                {
                    Singleton<CollectionManager>.instance.CheckNewFoodCollection(mEnemySprite);
                    mEnemySprite = null;
                    mCurrentEnemy = null;
                    mCounterAttack = null;

                    if (EventEnemyDestroyed != null)
                    {
                        EventEnemyDestroyed();
                    }

                    mShieds.Clear();

                    if (!SingletonMono<TimeBossManager>.instance.OnTimeBoss)
                        LevelUp();
                }
            }
        }
        /// <summary>
        /// The config must load before GenerateNewEnemy runs. The handlers are added with +=, so
        /// each call to Init subscribes them again. On level 0, until the throw-knife tutorial is
        /// complete, taps during the tutorial are forwarded to KnifeManager.OnTouch.
        /// </summary>
        public void Init()
        {
            SingletonMono<LevelManager>.instance.IsReady = false;
            LoadLevelConfig();
            GenerateNewEnemy();

            SingletonMono<TimeBossManager>.instance.EventEnteredTimeBoss += OnEnteredTimeBoss;
            SingletonMono<TimeBossManager>.instance.EventLeavedTimeBoss += OnLeavedTimeBoss;

            //Check tutorial
            if(SingletonMono<GameManager>.instance.CurrentLevel() == 0 && !SingletonMono<TutorialManager>.instance.IsCompleteTutorial((int)TutorialManager.eTutorialId.THROW_KNIFE))
            {
                SingletonMono<TutorialManager>.instance.TriggerTutorial((int)TutorialManager.eTutorialId.THROW_KNIFE, null, null, new Action<Vector3>[] { (touchPos) => {
                    SingletonMono<KnifeManager>.instance.OnTouch(touchPos);
                } });
            }
        }

        /// <summary>
        /// Leaving a time boss destroys any remaining time-boss enemy without leveling up. It then
        /// reloads the normal config for the unchanged level and spawns through the delayed
        /// coroutine.
        /// </summary>
        private void OnLeavedTimeBoss()
        {
            if (mCurrentEnemy != null)
            {
                Destroy(mCurrentEnemy.gameObject);
                mCurrentEnemy    = null;
                mCounterAttack = null;

                if (EventEnemyDestroyed != null)
                {
                    EventEnemyDestroyed();
                }

                mShieds.Clear();
            }

            LoadLevelConfig();
            StartCoroutine(CRGenerateNewEnemy());
        }

        /// <summary>
        /// Entering a time boss also destroys any pending reward, so it is never granted. Unlike
        /// OnLeavedTimeBoss, it spawns the time-boss enemy immediately with no delay.
        /// </summary>
        private void OnEnteredTimeBoss()
        {
            if (mCurrentEnemy != null)
            {
                Destroy(mCurrentEnemy.gameObject);

                if(mReward != null)
                {
                    Destroy(mReward);
                }
                mCurrentEnemy = null;
                mCounterAttack = null;

                if (EventEnemyDestroyed != null)
                {
                    EventEnemyDestroyed();
                }

                mShieds.Clear();
            }

            LoadTimeBossLevelConfig();
            GenerateNewEnemy();
        }

        private void OnTapPowerChanged(float p)
        {
            DOTween.Kill(LightFX);
            LightFX.DOFade((p - 1) / 3, 0.3f);
        }

        /// <summary>
        /// GameManager.LevelUp runs first so that LoadLevelConfig reads the new level number.
        /// </summary>
        private void LevelUp()
        {
            SingletonMono<GameManager>.instance.LevelUp();

            LoadLevelConfig();

            StartCoroutine(CRGenerateNewEnemy());
        }

        /// <summary>
        /// A hand-made LevelConfig/{level+1} takes priority. Otherwise the 1-based level picks a
        /// folder: multiples of 50 go to SuperBoss, then 20 to HardBoss, then 5 to Boss, and the
        /// rest to Normal. The order matters; for CurrentLevel 99, 100 % 50 == 0 gives SuperBoss,
        /// while CurrentLevel 39 gives 40, which is not a multiple of 50 but is a multiple of 20,
        /// so it gets HardBoss.
        /// </summary>
        private void LoadLevelConfig()
        {
            mCurrentConfig = Resources.Load<LevelConfig>(string.Format("LevelConfig/{0}", SingletonMono<GameManager>.instance.CurrentLevel() + 1));

            if (mCurrentConfig == null)
            {
                if ((SingletonMono<GameManager>.instance.CurrentLevel() + 1) % 50 == 0)
                {
                    mCurrentConfig = Resources.Load<LevelConfig>(string.Format("LevelConfig/SuperBoss/{0}", UnityEngine.Random.Range(0, sNumSuperBossLvConfig) + 1));
                }
                else if ((SingletonMono<GameManager>.instance.CurrentLevel() + 1) % 20 == 0)
                {
                    mCurrentConfig = Resources.Load<LevelConfig>(string.Format("LevelConfig/HardBoss/{0}", UnityEngine.Random.Range(0, sNumHardBossLvConfig) + 1));
                }
                else if ((SingletonMono<GameManager>.instance.CurrentLevel() + 1) % 5 == 0)
                {
                    mCurrentConfig = Resources.Load<LevelConfig>(string.Format("LevelConfig/Boss/{0}", UnityEngine.Random.Range(0, sNumBossLvConfig) + 1));
                }
                else
                {
                    // Seeding with graphicsDeviceID plus the level makes the same device pick the
                    // same normal config for a given level every time. Afterwards the generator is
                    // reseeded from the whole seconds of timeSinceLevelLoad so later random calls
                    // no longer follow that seed.
                    UnityEngine.Random.InitState(SystemInfo.graphicsDeviceID + SingletonMono<GameManager>.instance.CurrentLevel());
                    mCurrentConfig = Resources.Load<LevelConfig>(string.Format("LevelConfig/Normal/{0}", UnityEngine.Random.Range(0, sNumNormalLvConfig) + 1));
                    UnityEngine.Random.InitState((int)Time.timeSinceLevelLoad);
                }
            }
        }

        public void LoadTimeBossLevelConfig()
        {
            // The integer Random.Range excludes its maximum, so the file is one of 1..9.
            mCurrentConfig = Resources.Load<LevelConfig>(string.Format("LevelConfig/TimeBoss/{0}", UnityEngine.Random.Range(1, 10)));
        }

        /// <summary>
        /// Realtime waits run regardless of Time.timeScale, which is set back to 1 after the first
        /// wait. Popups stay locked while the reward flies. After unlocking, the coroutine waits
        /// for popups to clear, pauses 1s, and checks again to catch popups pushed in between. It
        /// exits if an enemy already exists, for example one spawned by a time-boss start.
        /// </summary>
        private IEnumerator CRGenerateNewEnemy()
        {
            SingletonMono<PopupManager>.instance.Lock();
            yield return new WaitForSecondsRealtime(2);

            TurnOffFade();
            Time.timeScale = 1;

            if(mReward != null)
            {
                GameObject rewardFX = Instantiate(RewardFX, mReward.transform);
                Vector3 targetPos = Camera.main.ViewportToWorldPoint(SingletonMono<CanvasManager>.instance.CanvasPointToViewport(SingletonUI<MainMenu>.instance.SoftCurrencyIcon.transform.position));

                // A reward whose sprite matches a booster flies to that booster's button; an index
                // of -1 means it is a soft-currency reward and flies to the currency icon.
                var boosterIndex = ManualSingletonMono<BoosterManager>.instance.FindBoosterBySprite(mReward.GetComponent<SpriteRenderer>().sprite);
          
                if(boosterIndex != -1)
                {
                    targetPos = Camera.main.ViewportToWorldPoint(SingletonMono<CanvasManager>.instance.CanvasPointToViewport(SingletonUI<MainMenu>.instance.FindBoosterButtonPos(boosterIndex)));
                }
                // The target takes the reward's own z so the path stays in its depth plane.
                targetPos.z = mReward.transform.position.z;
                // The midpoint is shifted by -1 or +1 in x and by up to 0.3 in y, which gives the
                // CatmullRom path a random bend to one side.
                Vector3 intermediaPos = (targetPos + mReward.transform.position) / 2   + new Vector3(UnityEngine.Random.Range(0, 100) < 50 ? -1 : 1, UnityEngine.Random.Range(-0.3f, 0.3f), 0);

                Vector3[] path = new Vector3[]
                {
                    mReward.transform.position,
                        intermediaPos,
                        targetPos
                };


                // The material's _GrayscaleFactor is tweened to 0 over 0.3s, while the Animator is
                // switched on for the 1s pause.
                DOTween.To(() => { return mReward.GetComponent<SpriteRenderer>().material.GetFloat("_GrayscaleFactor"); }, delegate (float x) { mReward.GetComponent<SpriteRenderer>().material.SetFloat("_GrayscaleFactor", x); }, 0, 0.3f);

                mReward.GetComponent<Animator>().enabled = true;
                yield return new WaitForSecondsRealtime(1);

                // Rewards are granted only when the 1s path completes. The booster branch grants
                // both a booster and soft currency. When reached through LevelUp, the level is
                // already advanced, so CurrentLevel() - 1 is the level on which the reward was
                // earned.
                mReward.transform.DOPath(path, 1f, PathType.CatmullRom, PathMode.Full3D, resolution: 10).OnComplete(() =>
                {
                    Destroy(mReward);
                    mReward = null;

                    if (boosterIndex != -1)
                    {
                        SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.DIAMOND_GAIN_SINGLE);
                        ManualSingletonMono<BoosterManager>.instance.AddBooster((BoosterManager.eBoosterType)boosterIndex, 1);
                        SingletonMono<GameManager>.instance.AddSoftCurrency(FormularManager.GetLastReward());

                         SingletonMono<PopupManager>.instance.Push("PopupReward", new object[]{(BoosterManager.eBoosterType)boosterIndex, SingletonMono<GameManager>.instance.CurrentLevel() - 1});
                    }
                    else
                    {
                         SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.ORANGE_GAIN);
                        SingletonMono<PopupManager>.instance.Push("PopupEnemyReward", new object[]{FormularManager.GetLastReward(), SingletonMono<GameManager>.instance.CurrentLevel() - 1});
                         SingletonUI<MainMenu>.instance.SoftCurrencyFX(transform.position);
                    }
                    
                });
                // The shrink to 0.3 runs in parallel with the path.
                mReward.transform.DOScale(0.3f, .5f);

                // The 1.5s wait outlasts the 1s flight, so the reward has been granted before
                // popups are unlocked.
                yield return new WaitForSecondsRealtime(1.5f);
            }

            SingletonMono<PopupManager>.instance.Unlock();
            yield return new WaitUntil(() => !SingletonMono<PopupManager>.instance.HavePopup());

            yield return new WaitForSecondsRealtime(1);
            yield return new WaitUntil(() => !SingletonMono<PopupManager>.instance.HavePopup());

            if(mCurrentEnemy != null)
            {
                yield break;
            }

            // This uses the same boss-level test as GenerateNewEnemy, so the boss intro FX, which
            // is destroyed after 5s, plays before boss enemies.
            if (SingletonMono<GameManager>.instance.CurrentLevel() % 5 == 4)
            {
                SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.BOSS_FIGHT);
                var go = Instantiate(FightBossFX);
                Destroy(go, 5);
                yield return new WaitForSecondsRealtime(2.5f);
            }

            GenerateNewEnemy();
        }

        /// <summary>
        /// A prefab path in the config overrides the random fallback arrays. The spawned sprite is
        /// stored so it can be reported on a win. A reward is created only when some booster is
        /// unlocked and no time boss is active: boss levels show a random booster icon on the
        /// booster prefab, and other levels show the CamReward sprite. The reward stays on screen
        /// until CRGenerateNewEnemy flies it away after the win.
        /// </summary>
        public void GenerateNewEnemy()
        {
            if (mCurrentConfig == null) return;

            if (!string.IsNullOrEmpty(mCurrentConfig.EnemyPrefabPath))
            {
                mCurrentEnemy = Instantiate(Resources.Load<EnemyController>(mCurrentConfig.EnemyPrefabPath), transform.position, Quaternion.identity);
            }
            else
            {
                if (SingletonMono<GameManager>.instance.CurrentLevel() % 5 != 4)
                {
                    string path = sEnemyPrefabPath[UnityEngine.Random.Range(0, sEnemyPrefabPath.Length)];
                    mCurrentEnemy = Instantiate(Resources.Load<EnemyController>(path), transform.position, Quaternion.identity);
                }
                else
                {
                    string path = sBossPrefabPath[UnityEngine.Random.Range(0, sBossPrefabPath.Length)];
                    mCurrentEnemy = Instantiate(Resources.Load<EnemyController>(path), transform.position, Quaternion.identity);
                }
            }
            mCurrentEnemy.Init(mCurrentConfig);
            mEnemySprite = mCurrentEnemy.GetComponent<SpriteRenderer>().sprite;

            //Announce UI changed
            SingletonUI<MainMenu>.instance.OnGenerateNewEnemy();

            if(SingletonMono<GameManager>.instance.CurrentLevel() == 9)
            {
                StartCoroutine(CRCheckTutorial0());
            }

            //Check add reward through camp
            if (ManualSingletonMono<BoosterManager>.instance.GetUnlockedBooster() > 0 && !SingletonMono<TimeBossManager>.instance.OnTimeBoss)
            {
                // Any earlier reward is destroyed so at most one is on screen.
                if(mReward != null)
                {
                    Destroy(mReward);
                }
                Sprite icon = Resources.Load<Sprite>("Sprite/CamReward");
                //booster type
                if (SingletonMono<GameManager>.instance.CurrentLevel() % 5 == 4)
                {
                    icon = ManualSingletonMono<BoosterManager>.instance.BoosterIcon[(int)ManualSingletonMono<BoosterManager>.instance.GetRandomBooster(1)[0]];

                    mReward = Instantiate(RewardBoosterPrefab);
                }
                else
                {
                    mReward = Instantiate(RewardPrefab);
                }

                // The reward is placed within a radius of 1 around the spawn point and starts at
                // scale zero; it pops to 0.5 after a 0.5s delay.
                mReward.transform.position = transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * 1;
                mReward.transform.localScale = Vector3.zero;

                SpriteRenderer renderer = mReward.GetComponent<SpriteRenderer>();
                renderer.sprite = icon;
                renderer.sortingOrder = 2;

                mReward.transform.DOScale(0.5f, 0.1f).SetDelay(0.5f);
            }

        }

        private IEnumerator CRCheckTutorial0()
        {
            yield return new WaitUntil(()=> !SingletonMono<PopupManager>.instance.HavePopup());
            yield return new WaitForSeconds(20);
            yield return new WaitUntil(()=> !SingletonMono<PopupManager>.instance.HavePopup());
        }

        public void AddShied(WoodShied shied)
        {
            mShieds.Add(shied);
        }

        /// <summary>
        /// Returns 0 when no shields are registered, and sums with BigInteger so large HP values
        /// add up without int overflow.
        /// </summary>
        public BigInteger GetCurrentShiedHP()
        {
            BigInteger shiedHP = 0;
            for(int i=0; i<mShieds.Count; i++)
            {
                shiedHP += mShieds[i].CurrentHP;
            }
            return shiedHP;
        }

        /// <summary>
        /// Same summing as GetCurrentShiedHP but over MaxHP, so the two can be compared as current
        /// against maximum.
        /// </summary>
        public BigInteger GetMaxShiedHP()
        {
            BigInteger shiedHP = 0;
            for (int i = 0; i < mShieds.Count; i++)
            {
                shiedHP += mShieds[i].MaxHP;
            }
            return shiedHP;
        }

        [Header("WoodShied FX")]
        public GameObject WoodShiedFX;
        public GameObject ShurikenFX;

        /// <summary>
        /// DOKill stops any running fade-out first, so the quick fade to 0.5 alpha is not
        /// overridden.
        /// </summary>
        public void TurnOnFade()
        {
            FadeFX.DOKill();
            FadeFX.DOFade(0.5f, .02f);
        }

        /// <summary>
        /// The fade-out starts after 0.5s and takes 0.1s.
        /// </summary>
        private void TurnOffFade()
        {
            FadeFX.DOKill();
            FadeFX.DOFade(0f, 0.1f).SetDelay(0.5f);
        }

        [Header("TapFX")]
        public SpriteRenderer LightFX;
    }
}
