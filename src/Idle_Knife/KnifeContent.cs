/*
 * Drives one knife's row in the upgrade list. Init binds a knife index and config, hooks the
 * upgrade button and subscribes UpdateUI to GameManager's soft-currency event. Upgrades go through
 * GameManager.UpgradeKnife, whose second argument is true for the VIP and successful-ad paths and
 * false for a normal paid upgrade. Levels ending in 9 put the button into a special mode: VIP
 * players upgrade directly, others get the PopupUnlockWithAds popup with this row, and
 * UpgradeWithAds performs that step. Any upgrade that leaves the knife at level 1 pushes the
 * new-knife popup.
 */
using RalraLia;
using RalraLia.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class KnifeContent : UIBehaviour
    {
        public int mKnifeIndex;

        public Text KnifeNameText;
        public Text LevelText;
        public Button UpgradeButton;
        public Text PriceText;
        public Text DescriptionText;
        public Text SpawnText;
        public Image IconImage;
        public Image IconLock;
        public Image CurrencyImage;
        /// <summary>
        /// Set by UpdateUI when the current level ends in 9, such as 9, 19 or 29, because 19 % 10
        /// == 9. It switches the button into its VIP or ad mode.
        /// </summary>
        private bool mIsAdsUpdate = false;
        /// <summary>
        /// The currency sprite as assigned in the scene, kept so UpdateUI can restore it after
        /// showing the ad icon.
        /// </summary>
        private Sprite mCurrencySprite;
        public void Init(KnifeConfig config, int index)
        {
            mKnifeIndex = index;
            // The name id is the eLocalizationID member named by config.KnifeName. Enum.Parse
            // throws if no member matches.
            KnifeNameText.GetComponent<RalraLia.Localization.LocalizationText>().SetStringID((RalraLia.Localization.eLocalizationID)System.Enum.Parse(typeof(RalraLia.Localization.eLocalizationID), config.KnifeName));
            IconImage.sprite = config.KnifeSprite;
            mCurrencySprite = CurrencyImage.sprite;
            UpgradeButton.onClick.AddListener(() =>
            {
                // UpdateUI forces the button interactable in this mode, so this branch runs even
                // when the upgrade is unaffordable. The VIP path does not check UpgradeKnife's
                // result before refreshing.
                if (mIsAdsUpdate)
                {
                    SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.BTN_UPGRADE);
                    if (SingletonMono<GameManager>.instance.IsVIPBenefit())
                    {
                        SingletonMono<GameManager>.instance.UpgradeKnife(mKnifeIndex, true);
                        UpdateUI();
                        FXUpgrade();
                        // Level 1 right after an upgrade means the knife has just gone from locked
                        // (0) to owned.
                        if (SingletonMono<GameManager>.instance.GetKnifeLevel(mKnifeIndex) == 1)
                        {
                            SingletonMono<RalraLia.PopupManager>.instance.Push("PopupUnlockNewKnife", mKnifeIndex);
                        }
                    }
                    else
                    {
                        SingletonMono<RalraLia.PopupManager>.instance.Push("PopupUnlockWithAds", this);
                    }
                }
                else if (SingletonMono<GameManager>.instance.UpgradeKnife(mKnifeIndex, false))
                {
                    SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.BTN_UPGRADE);
                    UpdateUI();
                    FXUpgrade();
                    if (SingletonMono<GameManager>.instance.GetKnifeLevel(mKnifeIndex) == 1)
                    {
                        SingletonMono<RalraLia.PopupManager>.instance.Push("PopupUnlockNewKnife", mKnifeIndex);
                    }
                }
            });
            UpgradeButton.gameObject.AddComponent<EventTrigger>();
            UpgradeButton.gameObject.AddComponent<HoldButton>();
            SingletonMono<GameManager>.instance.EventSoftCurrencyChanged += UpdateUI;
            UpdateUI();
        }

        /// <summary>
        /// A watched ad upgrades through the true path. A failed ad falls back to a normal paid
        /// upgrade, and if that also fails the method returns with no sound, refresh or effect.
        /// </summary>
        public void UpgradeWithAds(bool isWatchAdsSuccess)
        {
            if (isWatchAdsSuccess)
            {
                SingletonMono<GameManager>.instance.UpgradeKnife(mKnifeIndex, true);
                SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.BTN_UPGRADE);
            }
            else if (SingletonMono<GameManager>.instance.UpgradeKnife(mKnifeIndex, false))
            {
                SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.BTN_UPGRADE);
            }
            else
            {
                return;
            }
            // Clears the flag before UpdateUI recomputes it from the new level, so a step from 9
            // to 10 leaves ad mode.
            mIsAdsUpdate = false;
            UpdateUI();
            FXUpgrade();
            if (SingletonMono<GameManager>.instance.GetKnifeLevel(mKnifeIndex) == 1)
            {
                SingletonMono<RalraLia.PopupManager>.instance.Push("PopupUnlockNewKnife", mKnifeIndex);
            }
        }

        private void UpdateUI()
        {
            var level = SingletonMono<GameManager>.instance.GetKnifeLevel(mKnifeIndex);
            mIsAdsUpdate = level % 10 == 9;
            // Level 0 shows LOCKED in red with the grayscale material on the icon. Otherwise, the
            // level and per-second value fill LV_KNIFE in white.
            if (level == 0)
            {
                LevelText.GetComponent<RalraLia.Localization.LocalizationText>().SetStringID(RalraLia.Localization.eLocalizationID.LOCKED);
            }
            else
            {
                LevelText.GetComponent<RalraLia.Localization.LocalizationText>().SetStringID(RalraLia.Localization.eLocalizationID.LV_KNIFE, level, SingletonMono<GameManager>.instance.GetKnifePerSecond(mKnifeIndex));
            }
            LevelText.color = level == 0 ? Color.red : Color.white;
            // The lock image is hidden in every state.
            IconLock.gameObject.SetActive(false);
            IconImage.material = level == 0 ? SingletonMono<CanvasManager>.instance.GrayscaleMat : null;
            var upgradePrice = SingletonMono<GameManager>.instance.GetKnifeUpgradePrice(mKnifeIndex);
            PriceText.text = upgradePrice.ToDisplayString();
            // A paid upgrade is allowed only for an index no higher than GetNumUnlockedKnife() and
            // only when the soft currency covers the price. For example, with 2 unlocked, indices
            // 0 to 2 qualify.
            UpgradeButton.interactable = mKnifeIndex <= SingletonMono<GameManager>.instance.GetNumUnlockedKnife() && SingletonMono<GameManager>.instance.GetSoftCurrency() >= upgradePrice;
            DescriptionText.GetComponent<RalraLia.Localization.LocalizationText>().SetStringID(RalraLia.Localization.eLocalizationID.HIT, SingletonMono<GameManager>.instance.GetKnifeDamage(mKnifeIndex).ToDisplayString());
            // This mode replaces the price text and makes the button interactable whatever the
            // unlock and currency checks gave. The VIP case leaves CurrencyImage's sprite
            // unchanged.
            if (mIsAdsUpdate)
            {
                if (SingletonMono<GameManager>.instance.IsVIPBenefit())
                {
                    PriceText.text = "VIP Free";
                }
                else
                {
                    PriceText.text = "Big Offer";
                    CurrencyImage.sprite = SingletonMono<CanvasManager>.instance.AdsIcon;
                }
                UpgradeButton.interactable = true;
            }
            else
            {
                CurrencyImage.sprite = mCurrencySprite;
            }
        }

        private void FXUpgrade()
        {
            // Running tweens are killed and the scale reset first so rapid upgrades restart the
            // pop cleanly. The level text grows to 1.5 over 0.25 s and returns to 1 over 0.1 s,
            // and the spawned effect is destroyed after 1.5 seconds.
            DOTween.Kill(LevelText.transform, false);
            LevelText.transform.localScale = Vector3.one;
            LevelText.transform.DOScale(1.5f, 0.25f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                LevelText.transform.DOScale(1f, 0.1f);
            });
            var fx = Instantiate(SingletonMono<CanvasManager>.instance.UpgradeFX, SingletonMono<CanvasManager>.instance.transform);
            fx.transform.position = UpgradeButton.transform.position;
            Destroy(fx, 1.5f);
        }
    }
}
