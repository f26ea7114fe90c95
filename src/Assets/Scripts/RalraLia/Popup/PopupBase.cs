using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace RalraLia
{
    public class PopupBase : MonoBehaviour
    {
        public Image FadeBG;
        public Transform BG;

        protected bool mIsClosing;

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
            if (mIsClosing)
                return;
            mIsClosing = true;

            SingletonMono<PopupManager>.instance.OnPop();

            if (byBackKey)
            {
                OnPop();
            }

            if (closeEffect && BG != null)
            {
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
