/*
 * Moves a damageable shield around the level's enemy position and breaks it apart when its HP runs
 * out or the enemy is destroyed. Init must run before the first Update, which reads the config
 * that Init stores. Both teardown paths first unsubscribe from LevelManager's enemy-destroyed
 * event, then call DestroyWoodShied, which flings away every child KnifeController before
 * destroying the shield. Each accepted hit lowers mHP, raises the static EventShiedHPChanged and
 * plays a short scale pulse and FX flash.
 */
using System;
using RalraLia;
using DG.Tweening;
using UnityEngine;

namespace Idle_Knife
{
    public class WoodShied : MonoBehaviour
    {
        public int MaxKnifeOnShied = 10;

        public static event Action EventShiedHPChanged;
        /// <summary>
        /// When true, Update keeps the shield centred on the enemy instead of orbiting it, though
        /// its rotation still follows the current angle.
        /// </summary>
        public bool IsFullSizeShied;
        private BigInteger mHP;
        private BigInteger mMaxHP;
        private Vector3 mEnemyPos;
        private ShiedConfig mConfig;
        private float mCurrentAngle;
        private float mTimer;
        private SpriteRenderer mGraphic;
        private Vector3 mGraphicInitScale;
        private SpriteRenderer mFX;
        private Vector3 mInitFXPos;
        private float mInitFXScale;

        public BigInteger CurrentHP
        {
            // Overkill can drive mHP below zero, so readers see 0 instead of a negative value.
            get { return mHP > 0 ? mHP : 0; }
        }

        public BigInteger MaxHP
        {
            get { return mMaxHP; }
        }

        public SpriteRenderer Graphic
        {
            get { return mGraphic; }
        }
        
        public void Init(ShiedConfig config, BigInteger maxHP)
        {
            mEnemyPos = LevelManager.instance.transform.position;
            mMaxHP = maxHP;
            mConfig = config;
            mHP = mMaxHP;
            mTimer = 0;
            mCurrentAngle = mConfig.StartAngle;
            // Places the shield on a circle of radius Distance around the enemy; StartAngle 90
            // with Distance 2 puts it 2 units straight above.
            transform.position = mEnemyPos + mConfig.Distance * (new Vector3(Mathf.Cos(Mathf.Deg2Rad * mConfig.StartAngle),
                                      Mathf.Sin(Mathf.Deg2Rad * mConfig.StartAngle)));
            this.transform.localEulerAngles = new Vector3(0, 0, 135 + mConfig.StartAngle);
            mGraphic = GetComponentInChildren<SpriteRenderer>();
            mGraphicInitScale = mGraphic.transform.localScale;
            LevelManager.instance.EventEnemyDestroyed += OnEnemyDestroyed;
            // Needs a direct child named "FX" that carries a SpriteRenderer.
            mFX = transform.Find("FX").GetComponent<SpriteRenderer>();
            mInitFXPos = mFX.transform.localPosition;
            mInitFXScale = mFX.transform.localScale.x;
            mFX.color = new Color(1, 1, 1, 0);
        }

        void OnEnemyDestroyed()
        {
            LevelManager.instance.EventEnemyDestroyed -= OnEnemyDestroyed;
            DestroyWoodShied();
        }

        private void DestroyWoodShied()
        {
            KnifeController[] knifeList = GetComponentsInChildren<KnifeController>();
            for (int i = 0; i < knifeList.Length; i++)
            {
                var go = knifeList[i].transform.gameObject;
                
                // Unparenting while keeping world position lets each knife outlive the Destroy of
                // the shield below and stay where it was.
                knifeList[i].transform.SetParent(null,true);
                var dirToTarget = (mEnemyPos - knifeList[i].transform.position).normalized;
                // The int overload of Random.Range excludes its max, so the spread is a whole
                // number from -30 to 29 degrees around the direction to the enemy.
                var flyDir = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-30, 30)) * dirToTarget;
                
                knifeList[i].transform.DOKill();
                // Subtracting flyDir sends the knife 10 units away from the enemy over 1.4 to 1.6
                // seconds, and the captured GameObject is then destroyed.
                knifeList[i].transform.DOMove(knifeList[i].transform.position - flyDir * 10.0f, UnityEngine.Random.Range(1.4f, 1.6f)).SetEase(Ease.OutSine).OnComplete(() =>
                {
                    Destroy(go);
                });
                float angle = UnityEngine.Random.Range(180f, 360f);
                if (UnityEngine.Random.Range(0, 1f) < 0.5f)
                    angle = -angle;
                knifeList[i].transform.DOLocalRotate(transform.localEulerAngles + new Vector3(0, 0, angle), 2.0f, RotateMode.FastBeyond360).SetEase(Ease.OutExpo);
            }

            Destroy(gameObject);
        }

        void Update()
        {
            // Advances by the fraction of Duration that has elapsed. With Duration 4 and a 0.02 s
            // frame it adds 0.005, and the modulo wraps the cycle every 4 seconds. Duration must
            // be non-zero.
            mTimer += Time.deltaTime / mConfig.Duration;
            mTimer = mTimer % 1;
            mCurrentAngle = Mathf.Lerp(mConfig.StartAngle, mConfig.EndAngle, mConfig.Curve.Evaluate(mTimer));
            if (!IsFullSizeShied)
                transform.position = mEnemyPos + mConfig.Distance * (new Vector3(Mathf.Cos(Mathf.Deg2Rad * mCurrentAngle),
                                                                     Mathf.Sin(Mathf.Deg2Rad * mCurrentAngle)));
            else
                transform.position = mEnemyPos;

            this.transform.localEulerAngles = new Vector3(0, 0, 135 + mCurrentAngle);
        }

        /// <summary>
        /// Returns false and does nothing once HP is at or below zero. Otherwise dmg is raised so
        /// that numKnife knives together deal at least minDmg times the level's max shield HP: with
        /// a max of 1000, minDmg 0.05 and 5 knives, each knife deals at least 10.
        /// </summary>
        public bool OnKnifeHit(BigInteger dmg, Vector3 dir, bool isBooster, int numKnife,  float minDmg)
        {
            if (mHP <= 0)
            {
                return false;
            }
            if(dmg * numKnife < LevelManager.instance.GetMaxShiedHP() * minDmg)
                dmg = LevelManager.instance.GetMaxShiedHP() * minDmg / numKnife;
            
            
            mHP -= dmg;
     

            // Unity destroys the object only at the end of the frame, so the event and tweens
            // below still run for this hit.
            if (mHP <= 0)
            {
                LevelManager.instance.EventEnemyDestroyed -= OnEnemyDestroyed;
                DestroyWoodShied();
            }
         

            if (EventShiedHPChanged != null)
            {
                EventShiedHPChanged();
            }
   
            transform.DOKill();
            transform.DOScale(1.05f, .05f).OnComplete(() =>
            {
                transform.DOScale(1f, .1f);
            });
            
            if (mFX != null)
            {
                mFX.DOKill();
                mFX.DOFade(1, .05f).OnComplete(() =>
                {
                    mFX.DOFade(0, .05f).SetDelay(.05f);
                });
            }

            return true;
        }
    }
}
