/*
 * Moves and resolves one thrown knife. Throw sets the damage, with a chance to crit, turns the
 * knife to face its direction, starts a DOTween move that destroys the knife at the end, and pays
 * soft currency. On each physics step the knife casts short rays along its path against the
 * SpecialShield, Shied and Enemy layers in that order. The first layer hit decides the outcome:
 * bounce off, damage a WoodShied and bounce, or slice the enemy through Slicer2D. The hit flags
 * and mMoveDone keep each hit to a single time and end the checks. The static helpers use the same
 * Enemy-layer raycasts to find a spawn point and the range of throw angles that reach the enemy.
 */
using System.Collections.Generic;
using UnityEngine;
using RalraLia;
using DG.Tweening;

namespace Idle_Knife
{
    public class KnifeController : MonoBehaviour
    {
        public int KnifeIndex;
        protected Vector2 mDirection = Vector2.zero;
        public Vector2 Direction 
        {
            get { return mDirection; }
        }
        protected bool mMoveDone = false;
        public bool IsMoveDone 
        {
            get { return mMoveDone; }
            set { mMoveDone = value; }
        }
        /// <summary>
        /// Sets how far the hit rays reach ahead of the knife; forks use half of it.
        /// </summary>
        protected float mCheckColliderDistance = 0.5f;
        private float mSpeed;
        public float Speed 
        {
            get { return mSpeed; }
        }
        public bool NeedScaleOnHighRate;

        /// <summary>
        /// Throw replaces this with the knife's damage, multiplied on a crit.
        /// </summary>
        protected BigInteger mPower = 1;
        public BigInteger Power 
        {
            get { return mPower; }
        }
        /// <summary>
        /// Passed to WoodShied.OnKnifeHit with every shield hit.
        /// </summary>
        protected int mNumKnife = 1;
        public int NumKnife
        {
            get { return mNumKnife; }
        }

        /// <summary>
        /// Together these flags make each kind of hit happen once; with both set, FixedUpdate stops
        /// checking.
        /// </summary>
        protected bool mIsHitEnemy = false;
        protected bool mIsHitShied = false;

        public bool IsCrited 
        {
            get { return mIsCrited; }    
        }
        protected bool mIsCrited = false;

        protected bool mDoneFX = false;
        public float MinDMG = 0;
        public virtual void Throw(Vector3 direction, float length, float speed, float minDmg = 0, Ease ease = Ease.Linear)
        {
            MinDMG = minDmg;
            mDirection = direction;
            // The stored direction is unit length. The move tween below uses the raw direction
            // times length.
            mDirection.Normalize();
            mPower = SingletonMono<GameManager>.instance.GetKnifeDamage(KnifeIndex);

            // A crit happens when the roll is at or below the CritChange stat, so a stat of 0.1
            // crits about one throw in ten. Power is then multiplied by CritDamage.
            if(Random.Range(0f,1f) <= FormularManager.GetStatValue(eStat.CritChange))
            {
                mIsCrited = true;
                mPower *= FormularManager.GetStatValue(eStat.CritDamage);
            }

            // Vector3.Angle is unsigned (0 to 180), so the angle is negated for rightward throws.
            // Direction (1,0) gives 90, then -90, which rotates the knife's up axis onto the
            // right.
            float angle = Vector3.Angle(Vector3.up, direction);
            if(direction.x > 0)
            {
                angle = -angle;
            }
            
            // Travel time is length / (3 * speed): length 12 at speed 2 takes 2 s.
            mSpeed = speed * 3;
            transform.localEulerAngles = new Vector3(0, 0, angle);
            transform.DOMove(transform.position + direction * length, length / mSpeed).SetEase(ease).OnComplete(() => {
                Destroy(gameObject);
            });
            // No currency is paid while a time boss is running.
            if(!SingletonMono<TimeBossManager>.instance.OnTimeBoss)
            {
                AddOrangeWhenThrow();
            }
            if(SingletonMono<KnifeManager>.instance.GetTapPower() > 1f)
            {
                Instantiate(SingletonMono<KnifeManager>.instance.KnifeTrail, transform);
            }
        }
        public virtual void AddOrangeWhenThrow()
        {
            // Each throw pays one thirty-second of its power, at least 1; power 320 pays 10.
            BigInteger addNumber = mPower / 32;
            if(addNumber < 1)
            {
                addNumber = 1;
            }
            SingletonMono<GameManager>.instance.AddSoftCurrency(addNumber);
            SingletonUI<MainMenu>.instance.SoftCurrencyFX(transform.position);
        }
        /// <summary>
        /// Steps the point 0.01 units at a time along dir while a ray from it along throwDir still
        /// hits the Enemy layer. startPos ends at the last such point, then backs off 0.05 units.
        /// If the first step already misses, the result is simply the input moved 0.05 units back.
        /// </summary>
        public static void FindStartPos(ref Vector3 startPos, Vector3 dir, Vector3 throwDir)
        {
            Vector3 checkPos = startPos;
            RaycastHit2D hit;
            while(true)
            {
                checkPos += 0.01f * dir;
                hit = Physics2D.Raycast(checkPos, throwDir, Mathf.Infinity,  1 << LayerMask.NameToLayer("Enemy"));
                if(hit)
                {
                    startPos = checkPos;
                }
                else
                {
                    break;
                }
            }
            startPos = startPos - 0.05f * dir;
        }

        /// <summary>
        /// Against a coconut both outputs are the straight line to the level centre. Otherwise the
        /// code turns away from that line in 1-degree steps, first clockwise and then
        /// counter-clockwise. minDir and maxDir are the last directions whose rays still hit the
        /// Enemy layer. It returns false when either side keeps hitting past a full turn.
        /// </summary>
        public static bool FindDirection (Vector3 startPos, out Vector3 minDir, out Vector3 maxDir)
        {
            EnemyController enemyController = SingletonMono<LevelManager>.instance.CurrentEnemy;
            if(enemyController != null && enemyController is CoconutController)
            {
                maxDir = minDir = (SingletonMono<LevelManager>.instance.transform.position - startPos).normalized;
                return true;
            }
            minDir = Vector3.right;
            maxDir = Vector3.right;
            Vector3 dir = SingletonMono<LevelManager>.instance.transform.position - startPos;
            Vector3 checkDir = dir.normalized;
            float angle = 0;
            RaycastHit2D hit;
            Vector3 rotateDir;
            minDir = checkDir;
            while(true)
            {
                angle--;
                rotateDir = Quaternion.Euler(0, 0, angle) * checkDir;
                hit = Physics2D.Raycast(startPos, rotateDir, Mathf.Infinity,  1 << LayerMask.NameToLayer("Enemy"));
                if(hit)
                {
                    minDir = rotateDir;
                }
                else
                {
                    break;
                }
                if(angle < -360f){
                    return false;
                }
            }
            angle = 0;
            maxDir = checkDir;
            while(true)
            {
                angle++;
                rotateDir = Quaternion.Euler(0, 0, angle) * checkDir;
                hit = Physics2D.Raycast(startPos, rotateDir, Mathf.Infinity,  1 << LayerMask.NameToLayer("Enemy"));
                if(hit)
                {
                    maxDir = rotateDir;
                }
                else
                {
                    break;
                }
                if(angle > 360f){
                    return false;
                }
            }
            return true;
        }

        private void FixedUpdate()
        {
            // No collision checks run before the level's enemy has finished appearing.
            if(!SingletonMono<LevelManager>.instance.IsReady)
            {
                return;
            }
            if(mMoveDone || mDirection == Vector2.zero || (mIsHitShied && mIsHitEnemy))
            {
                return;
            }
            CheckColliderThenSlide();
            CheckCounterAttack();
        }

        protected virtual void CheckCounterAttack()
        {
            if(SingletonMono<LevelManager>.instance.CurrentCounterAttack == null)
            {
                return;
            }
            // A knife that has already hit and is still moving is no longer offered to the counter
            // attack.
            if(mIsHitEnemy && mDirection != Vector2.zero)
            {
                return;
            }
            CounterAttack counterAttack = SingletonMono<LevelManager>.instance.CurrentCounterAttack;
            // While in range, KnifeOnRange is called on every physics step.
            if((transform.position - counterAttack.transform.position).magnitude <= counterAttack.Range)
            {
                counterAttack.KnifeOnRange(this);
            }
        }

        protected void CheckColliderThenSlide()
        {
            bool isFork = this is ForkController;
            // Each ray starts 0.5 units behind the knife and is 0.5 + 0.5 = 1 unit long, so it
            // covers 0.5 behind to 0.5 ahead (0.25 ahead for forks). Starting behind catches
            // colliders the knife has already moved into during the step.
            RaycastHit2D hit = Physics2D.Raycast(transform.position - 0.5f * (Vector3)mDirection, mDirection, 0.5f + mCheckColliderDistance / (isFork ? 2 : 1), 1 << LayerMask.NameToLayer("SpecialShield") );
            bool isBigKnife = ( this is BigKnifeController || this is ForkController || this is SawController || this is ShurikenController || this is ScissorController || this is ThreeKnifeController);
            // Big knife types ignore special shields and go on to the shield and enemy checks.
            if(!isBigKnife && hit && !mIsHitEnemy && hit.transform.gameObject.layer == LayerMask.NameToLayer("SpecialShield"))
            {
                mIsHitEnemy = true;
                hit.transform.GetComponentInParent<SpecialShield>().OnKnifeHit(this);
                OnHitedSpecialShied();
                return;
            }
            hit = Physics2D.Raycast(transform.position - 0.5f * (Vector3)mDirection, mDirection, 0.5f + mCheckColliderDistance / (isFork ? 2 : 1), 1 << LayerMask.NameToLayer("Shied") );
            if(hit && !mIsHitShied)
            {
                if(hit.transform.gameObject.layer == LayerMask.NameToLayer("Shied"))
                {
                    // The shield flag is set even when OnKnifeHit returns false. In that case the
                    // knife keeps flying, but the return below still skips the enemy check for
                    // this step.
                    mIsHitShied = true;
                    WoodShied wood = hit.transform.GetComponentInParent<WoodShied>();
                    if(wood.OnKnifeHit(mPower, mDirection, isBigKnife, mNumKnife, MinDMG))
                    {
                        float sizeFactor = 1.35f;
                        if(mIsCrited)
                        {
                            // The damage text is red at size 67 for crits and pale green at size
                            // 54 otherwise (50 or 40 times 1.35, truncated).
                            SingletonMono<GameManager>.instance.GenerateTextFX(string.Format("-{0}", mPower.ToDisplayString(true)), transform.position + new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(-0.2f, 0.2f), -1f), Color.red, (int)(50 * sizeFactor));
                        }
                        else
                        {
                            SingletonMono<GameManager>.instance.GenerateTextFX(string.Format("-{0}", mPower.ToDisplayString(true)), transform.position + new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(-0.2f, 0.2f), -1f), new Color(0.7294f, 0.9216f, 0.7137f), (int)(40 * sizeFactor));
                        }
                        OnHitedShied(wood, mDirection);
                    }
                    return;
                }
            }

            hit = Physics2D.Raycast(transform.position - 0.5f * (Vector3)mDirection, mDirection, 0.5f + mCheckColliderDistance / (isFork ? 2 : 1), 1 << LayerMask.NameToLayer("Enemy") );
            if(hit && !mIsHitEnemy)
            {
                if(hit.transform.gameObject.layer == LayerMask.NameToLayer("Enemy"))
                {
                    // The enemy flag is set before slicing, so a failed slice is not retried on
                    // later steps.
                    mIsHitEnemy = true;
                    EnemyController enemy = hit.transform.GetComponent<EnemyController>();
                    // Coconuts handle the hit themselves and get non-slice effects. Other enemies
                    // get effects only when a slice actually happened.
                    if(enemy is CoconutController)
                    {
                        (enemy as CoconutController).OnKnifeHit(this);
                        OnHitEnemy(hit.transform.GetComponent<EnemyController>().FXColor, false);
                    }
                    else if(SliceEnemy())
                    {
                        OnHitEnemy(hit.transform.GetComponent<EnemyController>().FXColor, true);
                    }
                }
            }
        }

        /// <summary>
        /// The knife bounces: its move tween is killed, the trail child added in Throw is removed
        /// by its instance name, and the knife flies 10 units back within 30 degrees of its reverse
        /// path over 1.4 to 1.6 s. It spins 180 to 360 degrees either way over 2 s and is destroyed
        /// when the flight ends.
        /// </summary>
        protected virtual void OnHitedSpecialShied()
        {
            mMoveDone = true;
            mIsHitEnemy = true;
            DOTween.Kill(transform, false);
            Transform knifeTrail = transform.Find("KnifeTrail(Clone)");
            if(knifeTrail != null)
            {
                Destroy(knifeTrail.gameObject);
            }
            Vector3 dir = Quaternion.Euler(0, 0, Random.Range(-30, 30)) * mDirection;
            transform.DOMove(transform.position - dir * 10f, Random.Range(1.4f, 1.6f)).SetEase(Ease.OutSine).OnComplete(() => {
                Destroy(gameObject);
            });
            float rotZ = Random.Range(180f, 360f);
            if(Random.Range(0f, 1f) < 0.5f){
                rotZ = -rotZ;
            }
            transform.DOLocalRotate(transform.localEulerAngles + new Vector3(0, 0, rotZ), 2f, RotateMode.FastBeyond360).SetEase(Ease.OutExpo);
        }

        protected virtual void OnHitedShied(WoodShied shied, Vector2 knifeDir)
        {
            mMoveDone = true;
            mIsHitEnemy = true;
            DOTween.Kill(transform, false);
            Transform knifeTrail = transform.Find("KnifeTrail(Clone)");
            if(knifeTrail != null)
            {
                Destroy(knifeTrail.gameObject);
            }
            Vector3 dir = Quaternion.Euler(0, 0, Random.Range(-30, 30)) * mDirection;
            transform.DOMove(transform.position - dir * 10f, Random.Range(1.4f, 1.6f)).SetEase(Ease.OutSine).OnComplete(() => {
                Destroy(gameObject);
            });
            float rotZ = Random.Range(180f, 360f);
            if(Random.Range(0f, 1f) < 0.5f){
                rotZ = -rotZ;
            }
            transform.DOLocalRotate(transform.localEulerAngles + new Vector3(0, 0, rotZ), 2f, RotateMode.FastBeyond360).SetEase(Ease.OutExpo);
            // The hit effect is turned by the signed angle of the knife direction from up, plus
            // 240. A knife going straight up gives 240. The effect is removed after 1.5 s.
            GameObject hitFx = Instantiate(SingletonMono<KnifeManager>.instance.KnifeHitFX, transform.position, Quaternion.identity);
            float angle = Vector3.Angle(knifeDir, Vector3.up);
            if(knifeDir.x > 0){
                angle = -angle;
            }
            angle += 240f;
            hitFx.transform.localEulerAngles = new Vector3(0, 0, angle);
            Destroy(hitFx, 1.5f);
        }

        protected virtual bool SliceEnemy()
        {
            if (!SingletonMono<LevelManager>.instance.CheckReadyEnemy())
            {
                return false;
            }
            // The cut line runs 10 units either side of the knife along its direction, long enough
            // to cross the whole enemy.
            Pair2f cutLine = new Pair2f(
                new Vector2f(transform.position.x - mDirection.x * 10f, transform.position.y - mDirection.y * 10f),
                new Vector2f(transform.position.x + mDirection.x * 10f, transform.position.y + mDirection.y * 10f)
            );

            List<Slice2D> slices = Slicer2D.LinearSliceAll(cutLine, null);
            if (slices != null && slices.Count > 0)
            {
                // Success means at least one slice was made; LevelManager receives the slices and
                // this knife.
                SingletonMono<LevelManager>.instance.OnSliceFinish(slices, this);
                return true;
            }
            return false;
        }

        private void OnHitEnemy(Color fxColor, bool isSlide)
        {
            // The slash effect sits one unit further along the path when the enemy was sliced. On
            // a coconut it is turned 180 degrees and given the opposite flag, and big knives tint
            // it green.
            SlashFX fx = Instantiate(SingletonMono<KnifeManager>.instance.SlashFXPrefab, transform.position + new Vector3(0, 0, -1) + (isSlide ? (Vector3)mDirection : Vector3.zero), Quaternion.identity);
            fx.Init(fxColor, isSlide ? transform.eulerAngles.z : (transform.eulerAngles.z + 180f), !isSlide, (this is BigKnifeController ? Color.green : Color.white));

            Vector3 fromPos = SingletonMono<LevelManager>.instance.transform.position;
            Vector3 toPos = transform.position + (Vector3)mDirection * 2;
            // The paint splat lies on the line from the level centre through a point 2 units past
            // the knife. Slices place it 2.04 to 2.55 times that distance out; non-slice hits
            // place it 7.65 to 9.2 times the distance on the opposite side. A z of 9 keeps it
            // behind the play objects.
            Vector3 painPos = fromPos + (toPos - fromPos) * Random.Range(1.2f, 1.5f) * (isSlide ? 1 : -4.5f) * 1.7f;
            painPos.z = 9;
            var paint = Instantiate(SingletonMono<KnifeManager>.instance.PaintFX, painPos, Quaternion.identity);
            var main = paint.main;
            // The splat takes the enemy colour but keeps the prefab's own alpha.
            fxColor.a = main.startColor.color.a;
            main.startColor = fxColor;
            Destroy(paint.gameObject, 3f);
        }

        public virtual void ProcessFruitPiece(GameObject piece, bool isMain)
        {
            // Only the non-main pieces get a FruitPiece pushed along the knife's direction; the
            // main piece is left as it is.
            if(!isMain)
            {
                piece.AddComponent<FruitPiece>().Init(mDirection);
            }
        }

        public virtual void HitByBullet(Vector3 dir)
        {
            DOTween.Kill(transform, false);
            mMoveDone = true;
            // Clearing the direction and setting mMoveDone stops FixedUpdate from checking this
            // knife again. The knife is then knocked along the bullet's direction instead of back
            // along its own path.
            mDirection = Vector3.zero;
            Vector3 bulletDir = Quaternion.Euler(0, 0, Random.Range(-30, 30)) * dir;
            transform.DOMove(transform.position + bulletDir * 10f, Random.Range(1.4f, 1.6f)).SetEase(Ease.OutSine).OnComplete(() => {
                Destroy(gameObject);
            });
            float rotZ = Random.Range(180f, 360f);
            if(Random.Range(0f, 1f) < 0.5f){
                rotZ = -rotZ;
            }
            transform.DOLocalRotate(transform.localEulerAngles + new Vector3(0, 0, rotZ), 2f, RotateMode.FastBeyond360).SetEase(Ease.OutExpo);
        }

        public virtual void OnHitCoconut()
        {

        }
    }
}
