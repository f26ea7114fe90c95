/*
 * Handles shop purchases. Chests cost in-game hard currency and are paid in Buy directly; the
 * other items send a store product ID to SIS.IAPManager.PurchaseProduct. When a purchase succeeds,
 * OnIAPPurchaseSuccess maps the returned product ID back to an item by its position in mProductIDs
 * and grants the goods. SetProductID must fill in the IDs before real-money items are bought.
 */
using System;
using UnityEngine;
using RalraLia;
using SIS;

namespace  Idle_Knife
{
    public class ShopManager : SingletonMono<ShopManager>
    {
        /// <summary>
        /// The numeric values double as indices into mProductIDs, and NUM gives the array length.
        /// </summary>
        public enum eShopItemType
        {
            Booster_Chest = 0,
            Orange_Chest,
            Remove_Ads,
            Diamond_Pack_1,
            Diamond_Pack_2,
            Diamond_Pack_3,
            VIP,
            NUM
        }

        public Sprite[] IconSprites;

        /// <summary>
        /// Unset entries stay null until SetProductID fills them.
        /// </summary>
        private string[] mProductIDs = new string[(int)eShopItemType.NUM];

        /// <summary>
        /// Subscribes to the purchase event once the component starts; purchases that succeed
        /// before then are not seen by this handler.
        /// </summary>
        void Start()
        {
            SIS.IAPManager.purchaseSucceededEvent += OnIAPPurchaseSuccess;
        }

        public void SetProductID(eShopItemType type, string productID)
        {
            mProductIDs[(int)type] = productID;
        }

        /// <summary>
        /// Chest purchases deduct hard currency and grant the goods at once. A booster chest costs
        /// 30 and needs at least one unlocked booster; an orange chest costs 20 and gives 100 ×
        /// GetReward(). If the player cannot afford it, nothing happens. Store items only start a
        /// purchase here, and goods are granted later in OnIAPPurchaseSuccess.
        /// </summary>
        public void Buy(eShopItemType type)
        {
            switch(type)
            {
                case eShopItemType.Booster_Chest:
                {
                    if(ManualSingletonMono<BoosterManager>.instance.GetUnlockedBooster() > 0 && SingletonMono<GameManager>.instance.GetHardCurrency() >= 30)
                    {
                        SingletonMono<GameManager>.instance.UseHardCurrency(30);
                        ManualSingletonMono<BoosterManager>.instance.AddRandomBooster(10);
                    }
                }
                break;
                case eShopItemType.Orange_Chest:
                {
                    if(SingletonMono<GameManager>.instance.GetHardCurrency() >= 20)
                    {
                        SingletonMono<GameManager>.instance.UseHardCurrency(20);
                        SingletonMono<GameManager>.instance.AddSoftCurrency(100f * FormularManager.GetReward());
                    }
                }
                break;
                case eShopItemType.Remove_Ads:
                {
                    SIS.IAPManager.PurchaseProduct(mProductIDs[(int)eShopItemType.Remove_Ads]);
                }
                break;
                case eShopItemType.VIP:
                {
                    SIS.IAPManager.PurchaseProduct(mProductIDs[(int)eShopItemType.VIP]);
                }
                break;
                case eShopItemType.Diamond_Pack_1:
                {
                    SIS.IAPManager.PurchaseProduct(mProductIDs[(int)eShopItemType.Diamond_Pack_1]);
                }
                break;
                case eShopItemType.Diamond_Pack_2:
                {
                    SIS.IAPManager.PurchaseProduct(mProductIDs[(int)eShopItemType.Diamond_Pack_2]);
                }
                break;
                case eShopItemType.Diamond_Pack_3:
                {
                    SIS.IAPManager.PurchaseProduct(mProductIDs[(int)eShopItemType.Diamond_Pack_3]);
                }
                break;
            }
        }

        /// <summary>
        /// FindIndex returns -1 for an unknown ID, and that case returns early. If two item types
        /// share an ID, the lower enum value wins.
        /// </summary>
        public void OnIAPPurchaseSuccess(string productID)
        {
            var index = Array.FindIndex(mProductIDs, (x) => { return x == productID; });
            if(index < 0 || index >= mProductIDs.Length)
            {
                return;
            }

            switch((eShopItemType)index)
            {
                case eShopItemType.Booster_Chest:
                {
                    // Chests reached through this path run the same currency checks as Buy and
                    // also push a popup that shows what was opened.
                    if(ManualSingletonMono<BoosterManager>.instance.GetUnlockedBooster() > 0 && SingletonMono<GameManager>.instance.GetHardCurrency() >= 30)
                    {
                        SingletonMono<GameManager>.instance.UseHardCurrency(30);
                        var listBooster = ManualSingletonMono<BoosterManager>.instance.AddRandomBooster(10);

                        SingletonMono<PopupManager>.instance.Push("PopupOpenBoosterChest", new object[]{listBooster});
                    }
                }
                break;
                case eShopItemType.Orange_Chest:
                {
                    if(SingletonMono<GameManager>.instance.GetHardCurrency() >= 20)
                    {
                        SingletonMono<GameManager>.instance.UseHardCurrency(20);
                        var prevSoftCurrency = SingletonMono<GameManager>.instance.GetSoftCurrency();
                        // A basic reward of 0 is treated as 1. For example, 0 gives 200 and 5
                        // gives 1000.
                        var reward           = 200f * (FormularManager.GetBasicReward() == 0 ? 1 : FormularManager.GetBasicReward());
                        SingletonMono<GameManager>.instance.AddSoftCurrency(reward);
                        SingletonMono<PopupManager>.instance.Push("PopupOpenOrangeChest", new object[]{prevSoftCurrency, reward});
                    }
                }
                break;
                case eShopItemType.Remove_Ads:
                {
                    // Remove_Ads and VIP grant the same three effects: ads removed, VIP enabled,
                    // and banner hidden.
                    SingletonMono<GameManager>.instance.RemoveAds();
                    SingletonMono<GameManager>.instance.EnableVIP();
                    SingletonMono<AdsManager>.instance.HideBanner();
                }
                break;
                case eShopItemType.VIP:
                {
                    SingletonMono<GameManager>.instance.EnableVIP();
                    SingletonMono<GameManager>.instance.RemoveAds();
                    SingletonMono<AdsManager>.instance.HideBanner();
                }
                break;
                case eShopItemType.Diamond_Pack_1:
                {
                    // Diamond packs add 200, 500 and 1500 hard currency respectively.
                    SingletonMono<GameManager>.instance.AddHardCurrency(200);
                }
                break;
                case eShopItemType.Diamond_Pack_2:
                {
                    SingletonMono<GameManager>.instance.AddHardCurrency(500);
                }
                break;
                case eShopItemType.Diamond_Pack_3:
                {
                    SingletonMono<GameManager>.instance.AddHardCurrency(1500);
                }
                break;
            }
        }
    }
}
