/*
 * Shows the sprite from initParams[0] in a square whose side is the float in initParams[1]; Close
 * dismisses it.
 */
using RalraLia;
using UnityEngine;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupViewCollectionItem : PopupBase
    {
        public Button CloseButton;
        public Image ItemImage;

        public override void Init(object[] initParams)
        {
            // Unboxing needs a boxed float; a boxed int or double throws InvalidCastException.
            float size = (float)initParams[1];

            ItemImage.sprite = initParams[0] as Sprite;
            ItemImage.preserveAspect = true;
            ItemImage.rectTransform.sizeDelta = new Vector2(size, size);

            CloseButton.onClick.AddListener(() =>
            {
                SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                Pop();
            });
        }
    }
}
