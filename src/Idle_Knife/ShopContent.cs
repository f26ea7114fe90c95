/*
 * On Start, reports this item's ProductID for its Type to ShopManager, shows the sprite at index
 * (int)Type of ShopManager.IconSprites, and makes the buy button play a click sound and call Buy
 * with that Type.
 */
using RalraLia;

namespace Idle_Knife
{
    using RalraLia.UI;
    using UnityEngine.UI;

    // An item of the Shop tab
    public class ShopContent : UIBehaviour
    {
        public ShopManager.eShopItemType Type;
        public string ProductID;

        public Image IconImage;
        public Button BuyButton;

        private void Start()
        {
            SingletonMono<ShopManager>.instance.SetProductID(Type, ProductID);
            // IconSprites must follow the enum's order, with a sprite at every index an item uses.
            IconImage.sprite = SingletonMono<ShopManager>.instance.IconSprites[(int)Type];
            IconImage.preserveAspect = true;
            BuyButton.onClick.AddListener(() =>
            {
                SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                SingletonMono<ShopManager>.instance.Buy(Type);
            });
        }
    }
}
