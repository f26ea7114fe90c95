/*
 * Base for popups: a subclass fills itself in Init, and Pop closes it once, removes it from
 * PopupManager's list, calls OnPop only for a back-key close, then destroys the object at once or
 * after a scale-down of BG.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace RalraLia
{
    public class PopupBase : MonoBehaviour
    {
        public Image FadeBG;
        public Transform BG;

        private bool mClosing;

        // a closing popup takes no more presses
        protected bool mIsClosing
        {
            get { return mClosing; }
            set
            {
                mClosing = value;
                foreach (Button button in GetComponentsInChildren<Button>())
                {
                    button.interactable = !value;
                }
            }
        }

        public bool IsClosing
        {
            get { return mIsClosing; }
        }

        public virtual void Init(object[] initParams)
        {
        }

        public void Pop()
        {
            Pop(false, true);
        }

        public virtual void Pop(bool byBackKey, bool closeEffect = true)
        {
            // Any Pop after the first is ignored.
            if (mIsClosing)
                return;
            // Set before PopupManager.OnPop, which finds this popup by IsClosing.
            mIsClosing = true;

            SingletonMono<PopupManager>.instance.OnPop();

            if (byBackKey)
            {
                OnPop();
            }

            if (closeEffect && BG != null)
            {
                // Scales BG to half in 0.2 s with an InBack ease and destroys the popup when done.
                BG.DOScale(0.5f, 0.2f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    Destroy(gameObject);
                });
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public virtual void OnPop()
        {
        }
    }
}
