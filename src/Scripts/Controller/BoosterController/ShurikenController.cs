/*
 * A shuriken booster knife that spins as it flies. On reaching a ready enemy it stops, slices with
 * its own collider shape for a short push forward, then falls away. Throw splits the booster
 * damage across 4 + level and signals OnBoosterStart. SliceEnemy sets mStartCutEnemy, so Update
 * slices every frame until CRContinueMoveThenDestroy's push tween clears it. Each hit path, and
 * OnDestroy, calls OnBoosterDone behind the mDoneFX guard, so it runs once per shuriken.
 */
using RalraLia;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Idle_Knife
{
    public class ShurikenController : KnifeController
    {
        private bool mStartCutEnemy;
        private Transform mGraphic;
        private void Start()
        {
            mGraphic = GetComponentInChildren<SpriteRenderer>().transform;
            // A full turn every 0.01 seconds, looped forever with incremental steps, gives a
            // constant spin until the tween is killed.
            mGraphic.DORotate(mGraphic.localEulerAngles + new Vector3(0, 0, 360), 0.01f, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
        }

        private void Update()
        {
            if (mStartCutEnemy)
            {
                // The collider polygon is rebuilt in world space each frame, so the slice follows
                // the shuriken's current position.
                List<Vector2f> pointList = Polygon2D.CreateFromCollider(gameObject, Polygon2D.ColliderType.Polygon).ToWorldSpace(transform).pointsList;
                // Append first point so we close the shape
                pointList.Add(pointList[0]);

                // Do the slicing
                List<Slice2D> slice = Slicer2D.ComplexSliceAll(pointList, null);

                // Slices are reported only when the call produced at least one.
                if (slice != null && slice.Count > 0)
                {
                    SingletonMono<LevelManager>.instance.OnSliceFinish(slice, this);
                }
            }
        }
        protected override bool SliceEnemy()
        {
            // Flags are set before the readiness check, so even when the enemy is not ready the
            // shuriken counts as done moving and hit. The method returns false either way.
            IsMoveDone = true;
            mIsHitShied = true;
            mIsHitEnemy = true;
            if (!SingletonMono<LevelManager>.instance.CheckReadyEnemy()) return false;
            // Kills the flight tween so the short push in the coroutine takes over.
            DG.Tweening.DOTween.Kill(transform);
            mStartCutEnemy = true;
            StartCoroutine(CRContinueMoveThenDestroy());
            return false;
        }

        protected override void OnHitedSpecialShied()
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SHURIKEN_HIT);
            base.OnHitedSpecialShied();
            if (!mDoneFX)
            {
                mDoneFX = true;
                ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
            }
        }

        public override void OnHitCoconut()
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SHURIKEN_HIT);
            base.OnHitCoconut();
            if (!mDoneFX)
            {
                mDoneFX = true;
                ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
            }


            // Nudges the shuriken 0.3 units further along its flight direction while the hit
            // effects play.
            transform.DOMove(transform.position + (Vector3)mDirection * 0.3f, 0.3f);
            StartCoroutine(CRHitCoconut());
        }

        private IEnumerator CRHitCoconut()
        {
            // Spawns four effects 0.1 seconds apart, about 0.4 seconds in all, then stops the
            // spin.
            for (int i = 0; i < 4; ++i)
            {
                GameObject fx = Instantiate(SingletonMono<LevelManager>.instance.ShurikenFX, transform.position, Quaternion.identity);
                Destroy(fx, 1.5f);
                yield return new WaitForSeconds(0.1f);
            }
            DG.Tweening.DOTween.Kill(mGraphic);
        }

        public override void ProcessFruitPiece(GameObject piece, bool isMain)
        {
            // Only the main fruit piece is kept; any other piece is destroyed at once.
            if (!isMain) Destroy(piece);
        }
        private IEnumerator CRContinueMoveThenDestroy()
        {
            // The 0.3-unit push takes 0.3 seconds, and its completion ends the per-frame slicing
            // in Update.
            transform.DOMove(transform.position + (Vector3)mDirection * 0.3f, 0.3f).SetEase(Ease.OutSine).OnComplete(() => mStartCutEnemy = false);
            yield return new WaitForSeconds(0.3f);
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SHURIKEN_HIT);
            DG.Tweening.DOTween.Kill(mGraphic);
            // After the spin is killed, a half turn over 0.4 seconds eases the graphic to rest.
            mGraphic.DORotate(mGraphic.localEulerAngles + new Vector3(0, 0, 180), 0.4f).SetEase(Ease.OutSine);

            if (!mDoneFX)
            {
                mDoneFX = true;
                ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
            }

            yield return new WaitForSeconds(0.7f);
            // After a further 0.7 seconds the shuriken gets a FallFX moving opposite its flight,
            // scaled by 4.
            gameObject.AddComponent<FallFX>().Init(-mDirection * 4);
        }

        protected override void OnHitedShied(WoodShied shied, Vector2 knifeDir)
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SHURIKEN_HIT);
            if (Singleton<GameSetting>.instance.VibrateState)
            {
                Handheld.Vibrate();
            }
            GameObject fx = Instantiate(SingletonMono<LevelManager>.instance.ShurikenFX, transform.position, Quaternion.identity);
            Destroy(fx, 1.5f);

            if (!mDoneFX)
            {
                mDoneFX = true;
                ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
            }
        }

        protected override void CheckCounterAttack()
        {
        }

        public override void Throw(Vector3 direction, float length, float speed, float minDmg, Ease ease = Ease.Linear)
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SHURIKEN_SHOOT);
            // The base throw always gets a linear ease, whatever ease is passed in.
            base.Throw(direction, length, speed, minDmg, Ease.Linear);
            mPower = ManualSingletonMono<BoosterManager>.instance.GetBoosterDamage(BoosterManager.eBoosterType.Shuriken);
            // Damage is split across 4 + level, which is also the mNumKnife value. At level 2 each
            // share is a sixth.
            mPower /= (4 + ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(BoosterManager.eBoosterType.Shuriken));
            // Critical state is cleared after the base throw has run.
            mIsCrited = false;
            mNumKnife = 4 + ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(BoosterManager.eBoosterType.Shuriken);
            ManualSingletonMono<BoosterManager>.instance.OnBoosterStart();
        }

        public override void AddOrangeWhenThrow()
        {
        }

        private void OnDestroy()
        {
            if (!mDoneFX)
            {
                mDoneFX = true;
                ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
            }
        }
    }
}
