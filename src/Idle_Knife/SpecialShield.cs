/*
 * Spins a shield sprite centred on the enemy, pops it in from zero scale, pulses it on knife hits
 * and destroys it when LevelManager reports the enemy destroyed. Init must run before OnKnifeHit,
 * which uses the renderer and the initial scale that Init stores.
 */
using DG.Tweening;
using UnityEngine;

namespace Idle_Knife
{
    public class SpecialShield : MonoBehaviour
    {
        private SpriteRenderer mRenderer;
        private float mInitScale;

        private Tweener mScaleFX;
        public void Init(SpecialShiedConfig config)
        {
            transform.position = LevelManager.instance.transform.position;
            if (config.Duration > 0)
            {
                // The listed sizes turn one linear revolution per Duration. Other sizes use the
                // default ease over Duration / 2, so they turn twice as fast. Incremental loops
                // keep adding 360 degrees.
                if (config.Size == eSpecialShiedSize.Fan || config.Size == eSpecialShiedSize.Fan_1 ||
                    config.Size == eSpecialShiedSize.Barrier || config.Size == eSpecialShiedSize.FourCircle || config.Size == eSpecialShiedSize.ThreeCircle)
                {
                    transform.DORotate(new Vector3(0, 0, 360 + transform.localEulerAngles.z), config.Duration,
                        RotateMode.FastBeyond360).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
                }
                else
                {
                    transform
                        .DORotate(new Vector3(0, 0, 360 + transform.localEulerAngles.z), config.Duration / 2,
                            RotateMode.FastBeyond360).SetLoops(-1, LoopType.Incremental);
                }

                
            }

            if (config.Size == eSpecialShiedSize.ThreeCircle)
            {
                // Counter-rotates the child "Graphic" once per Duration; this runs even when
                // Duration is not positive.
                transform.Find("Graphic")
                    .DORotate(new Vector3(0, 0, -360 + transform.localEulerAngles.z), config.Duration, RotateMode.FastBeyond360)
                    .SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
            }
            
            LevelManager.instance.EventEnemyDestroyed += OnEnemyDestroyed;
            mRenderer = GetComponent<SpriteRenderer>();
            // Only the x scale is kept, so the pop-in and the pulses scale the shield uniformly to
            // that value.
            mInitScale = transform.localScale.x;
            transform.localScale = Vector3.zero;
            transform.DOScale(mInitScale, .5f);
        }

        private void OnEnemyDestroyed()
        {
            LevelManager.instance.EventEnemyDestroyed -= OnEnemyDestroyed;
            Destroy(gameObject);
        }
        public void OnKnifeHit(KnifeController knife){
            if(mScaleFX!= null){
                mScaleFX.Kill();
                mScaleFX = null;
            }
            mScaleFX = transform.DOScale(mInitScale * 1.1f, .05f).OnComplete(()=>{
                transform.DOScale(mInitScale, .1f);
            });
            // Dims alpha to 200/255 over 0.05 s, then returns it to opaque over 0.1 s.
            DOTween.Kill(mRenderer,false);
            mRenderer.DOColor(new Color(1, 1, 1, 200.0f / 255.0f), .05f).OnComplete(() =>
            {
                mRenderer.DOColor(new Color(1, 1, 1, 1), .1f);
            });
        }
    }
}
