/*
 * Drives the fork booster, a knife subclass that sticks in an enemy. Throw splits the booster
 * damage into equal hits and starts the booster. SliceEnemy then cuts along the fork's own
 * collider outline and stores a point inside it. ProcessFruitPiece uses that point to decide which
 * piece stays joined to the fork. Every hit path and OnDestroy check the shared mDoneFX flag, so
 * OnBoosterDone is sent by whichever of them runs first.
 */
using RalraLia;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Idle_Knife
{
    public class ForkController : KnifeController
    {
        /// <summary>
        /// World-space average of the last three collider points. SliceEnemy sets it and
        /// ProcessFruitPiece tests pieces against it.
        /// </summary>
        private Vector2f mCenterOfPolygon;
        protected override bool SliceEnemy()
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.FORK);
            mIsHitShied = true;
			if (!mDoneFX)
			{
				mDoneFX = true;
				ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
			}
			// Cuts only when LevelManager reports a ready enemy. The booster was already reported
			// done above, so returning false early still ends it.
			if (!SingletonMono<LevelManager>.instance.CheckReadyEnemy()) return false;
            DG.Tweening.DOTween.Kill(transform);
            List<Vector2f> pointList = Polygon2D.CreateFromCollider(gameObject, Polygon2D.ColliderType.Polygon).ToWorldSpace(transform).pointsList;
            mCenterOfPolygon = new Vector2f(0, 0);
            // Averages the last three outline points, so the list needs at least three. This runs
            // before the closing point is appended, so pointList[0] is not counted twice. For
            // example, (0,0), (2,0) and (1,3) sum to (3,3), which gives a centre of (1,1).
            for (int i = pointList.Count - 3;
                i < pointList.Count;
                ++i)
            {
                mCenterOfPolygon = mCenterOfPolygon + pointList[i];
            }

            mCenterOfPolygon = mCenterOfPolygon / 3f;

            // Append first point so we close the shape
            pointList.Add(pointList[0]);

            // Do the slicing
            List<Slice2D> slice = Slicer2D.ComplexSliceAll(pointList, null);

            // The fall is scheduled whether or not the cut produced slices, so a fork that cuts
            // nothing still drops after 0.5 s.
            StartCoroutine(CRWaitThenDestroy());
            if (slice != null && slice.Count > 0)
            {
                GetComponent<Renderer>().sortingOrder = 0;
                SingletonMono<LevelManager>.instance.OnSliceFinish(slice, this);
                return true;
            }
            return false;
        }

        public override void ProcessFruitPiece(GameObject piece, bool isMain)
        {
            Polygon2D polygon = Polygon2D.CreateFromCollider(piece, Polygon2D.ColliderType.Polygon).ToWorldSpace(piece.transform);
            // The piece containing the stored centre is the one holding the fork. A side piece is
            // parented to the fork; for the main piece, the fork is parented to it instead. World
            // positions are kept either way. Other side pieces get a FruitPiece pushed along
            // mDirection.
            if (polygon.PointInPoly(mCenterOfPolygon))
            {
                if (!isMain) piece.transform.SetParent(transform, true);
                else gameObject.transform.SetParent(piece.transform, true);
            }
            else if (!isMain) piece.AddComponent<FruitPiece>().Init(mDirection);
        }

        private IEnumerator CRWaitThenDestroy()
        {
            yield return new WaitForSeconds(0.5f);
            gameObject.AddComponent<FallFX>().Init(-mDirection * 3);
        }

        protected override void OnHitedShied(WoodShied shied, Vector2 knifeDir)
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.FORK);
            IsMoveDone = true;
            DG.Tweening.DOTween.Kill(transform);
            gameObject.layer = LayerMask.NameToLayer("Default");
            // Random.Range with int bounds gives -30 to 29 degrees. The fork flies 10 units back
            // against that tilted direction over 1.4 to 1.6 s and is destroyed when the move ends.
            Vector3 dir = Quaternion.Euler(0, 0, Random.Range(-30, 30)) * mDirection;
            transform.DOMove(transform.position - dir * 10, Random.Range(1.4f, 1.6f)).SetEase(Ease.OutSine).OnComplete(() => Destroy(gameObject));

            float falingSpin = Random.Range(180f, 360f);
            // The 180 to 360 degree spin is reversed half the time. FastBeyond360 keeps the whole
            // turn instead of taking the shortest path.
            if (Random.Range(0f, 1f) < 0.5f) falingSpin = -falingSpin;
            transform.DOLocalRotate(transform.localEulerAngles + new Vector3(0, 0, falingSpin), 2, RotateMode.FastBeyond360).SetEase(Ease.OutExpo);

            if (Singleton<GameSetting>.instance.VibrateState)
            {
                Handheld.Vibrate();
            }

            GameObject fx = Instantiate(SingletonMono<LevelManager>.instance.WoodShiedFX, transform.position, Quaternion.identity);
            // Vector3.Angle is unsigned, so the sign comes from knifeDir.x and then 180 is added.
            // Straight up gives 180; pointing right gives -90 + 180 = 90.
            float angle = Vector3.Angle(knifeDir, Vector3.up);
            if (knifeDir.x > 0) angle = -angle;
            angle += 180;
            fx.transform.localEulerAngles = new Vector3(0, 0, angle);
            Destroy(fx, 1.5f);

            if (!mDoneFX)
            {
                mDoneFX = true;
                ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
            }
        }
        protected override void OnHitedSpecialShied()
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.FORK);
            base.OnHitedSpecialShied();
            if (!mDoneFX)
            {
                mDoneFX = true;
                ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
            }
        }

        public override void OnHitCoconut()
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.FORK);
            base.OnHitCoconut();
            if (!mDoneFX)
            {
                mDoneFX = true;
                ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
            }
        }

        /// <summary>
        /// Empty override, so the base check does not run for the fork.
        /// </summary>
        protected override void CheckCounterAttack()
        {
        }

        public override void Throw(Vector3 direction, float length, float speed, float minDmg, Ease ease = Ease.Linear)
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.KNIFE_THROW_4);
            base.Throw(direction, length, speed, minDmg, Ease.Linear);
            // Damage is shared across 3 + level hits. For example, damage 60 at level 2 gives
            // mNumKnife 5 and mPower 12. These are set after base.Throw, so they are the values
            // left in place.
            mPower = ManualSingletonMono<BoosterManager>.instance.GetBoosterDamage(BoosterManager.eBoosterType.Fork);
            mPower /= (3 + ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(BoosterManager.eBoosterType.Fork));
            mIsCrited = false;
            mNumKnife = 3 + ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(BoosterManager.eBoosterType.Fork);
            ManualSingletonMono<BoosterManager>.instance.OnBoosterStart();
        }

        public override void AddOrangeWhenThrow()
        {
        }

        /// <summary>
        /// Reports the booster done if the fork is destroyed before any hit path did.
        /// </summary>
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
