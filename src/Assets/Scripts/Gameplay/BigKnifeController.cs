/*
 * Big-knife booster throw. Throw splits the booster damage into 3 + level hits and starts the
 * booster. Each way the knife can finish, whether by a shield bounce, an enemy slice, a special
 * shield, a coconut or destruction, calls OnBoosterDone at most once through the mDoneFX flag, so
 * every OnBoosterStart is paired with one finish. A shield deflects the knife away instead of
 * stopping it.
 */
using UnityEngine;
using RalraLia;
using DG.Tweening;
namespace Idle_Knife
{
    public class BigKnifeController : KnifeController
    {

        protected override void OnHitedShied(WoodShied shied, Vector2 knifeDir)
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.BIGKNIFE);
            IsMoveDone = true;
            // Stops any tweens already running on this transform so the bounce tweens below do not
            // fight them.
            DOTween.Kill(transform);
            gameObject.layer = LayerMask.NameToLayer("Default");
            // Integer Random.Range gives -30 to 29 degrees of scatter; the knife then moves 10
            // units against that direction and destroys itself when the move ends.
            var dir = Quaternion.Euler(0, 0, Random.Range(-30, 30)) * mDirection;
            transform.DOMove(transform.position - dir * 10F, Random.Range(1.4F, 1.6F)).SetEase(Ease.OutSine).OnComplete(() =>
            {
                Destroy(gameObject);
            });

            // Spin of 180 to 360 degrees, in a random direction.
            float angle = Random.Range(180F, 360F);
            if (Random.Range(0F, 1F) < 0.5F)
            {
                angle = -angle;
            }
            transform.DOLocalRotate(transform.localEulerAngles + new Vector3(0, 0, angle), 2F, RotateMode.FastBeyond360).SetEase(Ease.OutExpo);


            if (Singleton<GameSetting>.instance.VibrateState)
                Handheld.Vibrate();

            var fx = Instantiate(SingletonMono<LevelManager>.instance.WoodShiedFX, transform.position, Quaternion.identity);
            // The effect faces opposite to the throw. Example: knifeDir (1,0) gives 90, negated to
            // -90, then +180 gives 90; knifeDir (0,1) gives 0, then 180.
            float fxAngle = Vector3.Angle(knifeDir, Vector3.up);
            if (knifeDir.x > 0)
            {
                fxAngle = -fxAngle;
            }
            fxAngle = fxAngle + 180;
            fx.transform.localEulerAngles = new Vector3(0, 0, fxAngle);
            Destroy(fx, 1.5F);
            if (!mDoneFX)
            {
                mDoneFX = true;
                ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
            }




        }

        /// <summary>
        /// Left empty so the base counter-attack check does not run for this knife.
        /// </summary>
        protected override void CheckCounterAttack()
        {
        }

        protected override bool SliceEnemy()
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.BIGKNIFE);
            if (!mDoneFX)
            {
                mDoneFX = true;
                ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
            }
            return base.SliceEnemy();
        }

        protected override void OnHitedSpecialShied()
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.BIGKNIFE);
            base.OnHitedSpecialShied();
            if (!mDoneFX)
            {
                mDoneFX = true;
                ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
            }
        }

        public override void OnHitCoconut()
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.BIGKNIFE);
            base.OnHitCoconut();
            if (!mDoneFX)
            {
                mDoneFX = true;
                ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
            }
        }



        #region BigAxe

        public override void Throw(Vector3 direction, float length, float speed, float minDmg, Ease ease = Ease.Linear)
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.KNIFE_THROW_1);
            // The caller's ease is ignored; the throw is always linear.
            base.Throw(direction, length, speed, minDmg, Ease.Linear);
            // Assigned after base.Throw, so anything base.Throw stores in these fields is
            // overwritten. Example: damage 90 at level 2 gives mPower 90 / 5 = 18 and mNumKnife 5.
            mPower = ManualSingletonMono<BoosterManager>.instance.GetBoosterDamage(BoosterManager.eBoosterType.BigKnife);
            mPower /= (3 + ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(BoosterManager.eBoosterType.BigKnife));
            mNumKnife = (3 + ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(BoosterManager.eBoosterType.BigKnife));
            mIsCrited = false;
            ManualSingletonMono<BoosterManager>.instance.OnBoosterStart();
        }
        public override void AddOrangeWhenThrow()
        {
        }

        /// <summary>
        /// Ends the booster if the knife is destroyed without hitting anything.
        /// </summary>
        private void OnDestroy()
        {
            if (!mDoneFX)
            {
                mDoneFX = true;
                ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
            }
        }
        #endregion
    }
}
