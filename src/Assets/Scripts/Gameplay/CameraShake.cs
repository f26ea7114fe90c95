/*
 * Offers camera nudges, a random shake and a screen flash, each driven by DOTween.
 */
using UnityEngine;
using DG.Tweening;
using RalraLia;
namespace Idle_Knife
{
	public class CameraShake : SingletonMono<CameraShake>
	{
		Vector3 mInitPos;
		SpriteRenderer mFlashFX;

		void Start()
		{
			mInitPos = transform.position;
			mFlashFX = transform.Find("Flash").GetComponent<SpriteRenderer>();
		}

		public void ShakeCamera(Vector3 dir)
		{
			// Kills running tweens and snaps back to the start position first, so shakes that
			// overlap never drift away from where the camera began.
			DOTween.Kill(transform);
			transform.position = mInitPos;
			// Moves by dir over 0.05 s, then eases back over 0.1 s.
			transform.DOMove(mInitPos + dir, 0.05F).OnComplete(() =>
			{
				transform.DOMove(mInitPos, 0.1F);
			});
		}

		public void ShakeCamera()
		{
			DOTween.Kill(transform);
			transform.position = mInitPos;
            transform.DOShakePosition(0.15f,0.1f ,10,90).OnComplete(() =>
			{
				transform.DOMove(mInitPos, 0.1F);
			});
		}

		public void Flash(float duration, float alpha)
		{
			// Stays null if Start has not run yet or the Flash child has no SpriteRenderer.
			if (mFlashFX == null)
				return;
			DOTween.Kill(mFlashFX);
			mFlashFX.DOFade(alpha, 0.01F).OnComplete(() =>
			{
				mFlashFX.DOFade(0, duration);
			});
		}
	}

}
