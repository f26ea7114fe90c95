/*
 * Keeps one stat's upgrade row in step with GameManager, refreshing on Start and whenever soft
 * currency or stats change. The upgrade button calls UpgradeStatLevel and plays its sound only
 * when that returns true. The optional ads button, shown only while the price can't be paid,
 * checks the connection, then plays a video and calls UpgradeStatLevelWithAds once it ends without
 * error. Level comes from GameManager; value and price come from FormularManager.
 */
using RalraLia;
using RalraLia.Localization;

namespace Idle_Knife
{
    using RalraLia.UI;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    // A row of the Upgrade tab: one stat, its level, value and price
    public class UpgradeContent : UIBehaviour
    {
        public eStat Stat;

        public Text LevelText;
        public Text ValueText;
        public Button UpgradeButton;
        public Text PriceText;
        public Button AdsButton;

        private void Start()
        {
            // These events only report changes after this point; the UpdateUI call at the end of
            // Start draws the state from before it.
            SingletonMono<GameManager>.instance.EventSoftCurrencyChanged += UpdateUI;
            SingletonMono<GameManager>.instance.EventOnStatChanged += UpdateUI;
            UpgradeButton.onClick.AddListener(() =>
            {
                // UpgradeStatLevel decides whether the upgrade happens, so the upgrade sound plays
                // only when it returns true.
                if (SingletonMono<GameManager>.instance.UpgradeStatLevel(Stat))
                {
                    SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.BTN_UPGRADE);
                }
            });
            // only the stats that an ad may upgrade have the ads button
            if (AdsButton != null) AdsButton.onClick.AddListener(() =>
            {
                SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                // Without internet the no-internet popup opens; with internet but no video ready,
                // the click does nothing beyond its sound.
                if (!SingletonMono<GameManager>.instance.IsInternetAvailable())
                {
                    SingletonMono<PopupManager>.instance.Push("PopupNoInternet");
                }
                else if (SingletonMono<AdsManager>.instance.IsVideoAvaiable())
                {
                    SingletonMono<AdsManager>.instance.ShowVideo((error) =>
                    {
                        // Any other AdsVideoEndError leaves the stat unchanged.
                        if (error == AdsManager.AdsVideoEndError.None)
                        {
                            SingletonMono<GameManager>.instance.UpgradeStatLevelWithAds(Stat);
                        }
                    });
                }
            });
            UpgradeButton.gameObject.AddComponent<EventTrigger>();
            UpgradeButton.gameObject.AddComponent<HoldButton>();
            UpdateUI();
        }

        private void UpdateUI()
        {
            var price = FormularManager.GetUpgradeRequire(Stat);
            LevelText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.LEVEL, SingletonMono<GameManager>.instance.GetStatLevel(Stat));
            // Example: CritChange 0.125 shows "12.5%" and 0.1 shows "10%", since {0:0.#} keeps at
            // most one optional decimal; CritDamage 1.5 shows "x1.5"; other stats use their plain
            // ToString.
            ValueText.text = Stat == eStat.CritChange ? string.Format("{0:0.#}%", FormularManager.GetStatValue(Stat) * 100)
                : Stat == eStat.CritDamage ? string.Format("x{0:0.##}", FormularManager.GetStatValue(Stat))
                : FormularManager.GetStatValue(Stat).ToString();
            PriceText.text = price.ToDisplayString();
            // A price equal to the current soft currency counts as affordable.
            UpgradeButton.interactable = price <= SingletonMono<GameManager>.instance.GetSoftCurrency();
            if (AdsButton != null)
            {
                // Exactly one of the two buttons is usable: the ads button appears only while the
                // upgrade button is not interactable.
                AdsButton.gameObject.SetActive(!UpgradeButton.interactable);
            }
        }
    }
}
