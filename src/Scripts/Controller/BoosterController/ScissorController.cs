/*
 * A scissor booster knife that flies out, then keeps re-aiming and flying again until its pass
 * count runs out, and destroys itself when an enemy is destroyed. Throw sets the pass count,
 * splits the booster damage over it and chains tweens whose completion calls ContinueThrow. The
 * guard flag mDoneFX makes sure OnBoosterDone follows OnBoosterStart once, whichever of a special
 * shield hit, a coconut hit or destruction comes first.
 */
using RalraLia;
using DG.Tweening;
using UnityEngine;

namespace Idle_Knife
{
	public class ScissorController : KnifeController
	{
		private int mThrowRemain = 3;

		public override void Throw(Vector3 direction, float length, float speed, float minDmg, Ease ease = Ease.Linear)
		{
			MinDMG = minDmg;
			mDirection = direction;
			float angle = Vector3.Angle(Vector3.up, direction);
			if (direction.x > 0) angle = -angle;
			// Passes are 2 + 2 × level, so level 1 gives 4 and level 0 gives 2.
			mThrowRemain = 3 + ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(BoosterManager.eBoosterType.Scissor) * 2 - 1;
			transform.localEulerAngles = new Vector3(0, 0, angle);
			// The first leg covers 7 units in 3.5/speed seconds. Each completion either ends the
			// knife or starts another leg.
			transform.DOMove(transform.position + direction * 7, 3.5f / speed).OnComplete(() => { if (mThrowRemain <= 0) Destroy(gameObject); else ContinueThrow(); });
			mPower = ManualSingletonMono<BoosterManager>.instance.GetBoosterDamage(BoosterManager.eBoosterType.Scissor);
			// The booster damage is split evenly across the passes. At level 1 each hit deals a
			// quarter.
			mPower /= mThrowRemain;
			mNumKnife = 3 + ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(BoosterManager.eBoosterType.Scissor);

			// This handler is removed again in OnDestroy.
			SingletonMono<LevelManager>.instance.EventEnemyDestroyed += OnEnemyDestroyed;

			ManualSingletonMono<BoosterManager>.instance.OnBoosterStart();
		}

        private void OnEnemyDestroyed()
        {
			Destroy(gameObject);
		}

        public override void AddOrangeWhenThrow()
		{
		}

		private void ContinueThrow()
		{
			// Stops the tween that just completed before a new leg starts. Clearing the hit flags
			// lets the next pass hit again.
			DG.Tweening.DOTween.Kill(transform);
			mIsHitEnemy = false;
			mIsHitShied = false;
			mThrowRemain--;

			Vector3 dirFrom;
			Vector3 dirTo;
			FindDirection(transform.position, out dirFrom, out dirTo);
			// Turns 20% of the way from dirFrom toward dirTo.
			mDirection = Vector3.Lerp(dirFrom, dirTo, 0.2f);
			mDirection.Normalize();
			// Vector3.Angle is unsigned (0–180), so it is negated when pointing right. For
			// example, (1,0) gives 90, then -90, which rotates the sprite's up to face +x.
			float angle = Vector3.Angle(Vector3.up, mDirection);
			if (mDirection.x > 0) angle = -angle;
			transform.localEulerAngles = new Vector3(0, 0, angle);

			transform.DOMove(transform.position + (Vector3)mDirection * 10, 0.75f).OnComplete(() => { if (mThrowRemain <= 0) Destroy(gameObject); else ContinueThrow(); });
		}

		protected override void OnHitedShied(WoodShied shied, Vector2 knifeDir)
		{
			SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SCISSOR);
			if (Singleton<GameSetting>.instance.VibrateState)
			{
				Handheld.Vibrate();
			}
			mIsHitEnemy = false;

			GameObject fx = Instantiate(SingletonMono<LevelManager>.instance.ShurikenFX, transform.position, Quaternion.identity);
			Destroy(fx, 1.5f);
		}
		protected override void OnHitedSpecialShied()
		{
			SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SCISSOR);
			base.OnHitedSpecialShied();
			if (!mDoneFX)
			{
				mDoneFX = true;
				ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
			}
		}

		public override void OnHitCoconut()
		{
			SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SCISSOR);
			base.OnHitCoconut();
			// Multiplies by the same factor Throw divided by. It comes after the base call, so
			// only later uses of mPower see the restored damage.
			mPower *= 3 + ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(BoosterManager.eBoosterType.Scissor) * 2 - 1;
			if (!mDoneFX)
			{
				mDoneFX = true;
				ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
			}
		}

		protected override void CheckCounterAttack()
		{
		}

		private void OnDestroy()
		{
			SingletonMono<LevelManager>.instance.EventEnemyDestroyed -= OnEnemyDestroyed;
			if (!mDoneFX)
			{
				mDoneFX = true;
				ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
			}
		}
	}
}
