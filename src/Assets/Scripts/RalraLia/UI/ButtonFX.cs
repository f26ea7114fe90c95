/*
 * Scales the transform from its scale at Awake up to that scale times Scale and back, looping
 * forever while enabled; OnDisable kills the tween and restores that scale.
 */
using DG.Tweening;
using UnityEngine;

namespace RalraLia
{
    // Pulses the button while the component is enabled
    public class ButtonFX : RalraLia.UI.UIBehaviour
    {
        public float Scale = 1.1f;
        public float Duration = 0.5f;

        private Vector3 mInitScale = Vector3.one;
        private Tweener mTween;

        private void Awake()
        {
            mInitScale = transform.localScale;
        }

        private void OnEnable()
        {
            mTween = transform.DOScale(mInitScale * Scale, Duration).SetLoops(-1, LoopType.Yoyo);
        }

        private void OnDisable()
        {
            if (mTween != null)
            {
                mTween.Kill();
                mTween = null;
            }
            // Without this reset, the next OnEnable would start from a mid-pulse scale.
            transform.localScale = mInitScale;
        }
    }
}
