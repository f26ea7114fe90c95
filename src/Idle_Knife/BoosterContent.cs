/*
 * Shows one booster's upgrade row by reading level, price, damage and unlock state from
 * BoosterManager and the soft currency from GameManager, then writing them into the title,
 * description, icon, level and price widgets. Start subscribes UpdateUI to the currency-changed
 * and booster-unlock events, which OnDestroy removes again. Start also hooks the upgrade button so
 * a successful UpgradeBooster call is followed by a sound, a refresh and a short scale-and-effect
 * animation. UpdateUI rebuilds the row from the managers' current state on each call, so it can be
 * called repeatedly and in any order.
 */
using RalraLia;
using RalraLia.Localization;
using DG.Tweening;
using System;

namespace Idle_Knife
{
    using RalraLia.UI;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    public class BoosterContent : UIBehaviour
    {
        /// <summary>
        /// Selects which booster this row shows. UpdateUI uses it both for the manager queries and
        /// as the index into UIBoosterIcon.
        /// </summary>
        public BoosterManager.eBoosterType Type;

        public Text TitleText;
        public Text DescriptionText;
        public Text LevelText;
        public Image IconImage;
        public Button UpgradeButton;
        public Text PriceText;

        /// <summary>
        /// Anchored position of the price text as laid out in the scene. The affordable state uses
        /// it to put the text back after the MAX LV or LOCKED state moved it to the anchor origin.
        /// </summary>
        private Vector2 mPriceTextPosition;

        private void Start()
        {
            // This must run before the first UpdateUI below, because a booster that is already
            // maxed or locked would overwrite the position before it could be saved.
            mPriceTextPosition = PriceText.rectTransform.anchoredPosition;
            SingletonMono<GameManager>.instance.EventSoftCurrencyChanged += UpdateUI;
            ManualSingletonMono<BoosterManager>.instance.EventOnBoosterUnlock += UpdateUI;
            // Only a true result from UpgradeBooster plays the sound, refreshes the row and runs
            // the effect. On false the row stays as it was.
            UpgradeButton.onClick.AddListener(() =>
            {
                if (ManualSingletonMono<BoosterManager>.instance.UpgradeBooster(Type))
                {
                    SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.BTN_UPGRADE);
                    UpdateUI();
                    FXUpgrade();
                }
            });
            UpgradeButton.gameObject.AddComponent<EventTrigger>();
            UpgradeButton.gameObject.AddComponent<HoldButton>();
            UpdateUI();
        }

        /// <summary>
        /// Removes the two handlers added in Start, so the singletons' events no longer call into a
        /// destroyed row.
        /// </summary>
        private void OnDestroy()
        {
            SingletonMono<GameManager>.instance.EventSoftCurrencyChanged -= UpdateUI;
            ManualSingletonMono<BoosterManager>.instance.EventOnBoosterUnlock -= UpdateUI;
        }

        private void UpdateUI()
        {
            var level = ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(Type);
            var upgradePrice = ManualSingletonMono<BoosterManager>.instance.GetUpgradePrice(Type);
            int value;
            // The description number is a base plus the booster level: 3 for BigKnife, Fork and
            // Saw, and 4 for Scissor, Shuriken and Rocket. For example, a Saw at level 2 shows 5
            // and a Rocket at level 2 shows 6, next to its damage from GetBoosterDamage. A type
            // outside these six cases leaves the description text unchanged.
            switch (Type)
            {
                case BoosterManager.eBoosterType.BigKnife:
                    value = 3 + ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(BoosterManager.eBoosterType.BigKnife);
                    DescriptionText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.KNIFE_DMG, value, ManualSingletonMono<BoosterManager>.instance.GetBoosterDamage(BoosterManager.eBoosterType.BigKnife).ToDisplayString());
                    break;
                case BoosterManager.eBoosterType.Fork:
                    value = 3 + ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(BoosterManager.eBoosterType.Fork);
                    DescriptionText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.KNIFE_DMG, value, ManualSingletonMono<BoosterManager>.instance.GetBoosterDamage(BoosterManager.eBoosterType.Fork).ToDisplayString());
                    break;
                case BoosterManager.eBoosterType.Saw:
                    value = 3 + ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(BoosterManager.eBoosterType.Saw);
                    DescriptionText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.KNIFE_DMG, value, ManualSingletonMono<BoosterManager>.instance.GetBoosterDamage(BoosterManager.eBoosterType.Saw).ToDisplayString());
                    break;
                case BoosterManager.eBoosterType.Scissor:
                    value = 4 + ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(BoosterManager.eBoosterType.Scissor);
                    DescriptionText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.KNIFE_DMG, value, ManualSingletonMono<BoosterManager>.instance.GetBoosterDamage(BoosterManager.eBoosterType.Scissor).ToDisplayString());
                    break;
                case BoosterManager.eBoosterType.Shuriken:
                    value = 4 + ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(BoosterManager.eBoosterType.Shuriken);
                    DescriptionText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.KNIFE_DMG, value, ManualSingletonMono<BoosterManager>.instance.GetBoosterDamage(BoosterManager.eBoosterType.Shuriken).ToDisplayString());
                    break;
                case BoosterManager.eBoosterType.Rocket:
                    value = 4 + ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(BoosterManager.eBoosterType.Rocket);
                    DescriptionText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.KNIFE_DMG, value, ManualSingletonMono<BoosterManager>.instance.GetBoosterDamage(BoosterManager.eBoosterType.Rocket).ToDisplayString());
                    break;
            }
            // The icon array is indexed by the enum's integer value, so its order must match
            // eBoosterType and it needs an entry for every type used.
            IconImage.sprite = ManualSingletonMono<BoosterManager>.instance.UIBoosterIcon[(int)Type];
            IconImage.preserveAspect = true;

            switch (Type)
            {
                case BoosterManager.eBoosterType.BigKnife:
                    TitleText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.BIG_KNIFE);
                    break;
                case BoosterManager.eBoosterType.Fork:
                    TitleText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.FORK);
                    break;
                case BoosterManager.eBoosterType.Saw:
                    TitleText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.SAW);
                    break;
                case BoosterManager.eBoosterType.Scissor:
                    TitleText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.SCISSOR);
                    break;
                case BoosterManager.eBoosterType.Shuriken:
                    TitleText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.SHURIKEN);
                    break;
                case BoosterManager.eBoosterType.Rocket:
                    TitleText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.ROCKET);
                    break;
            }

            // Max level is tested before unlock state, so a maxed booster shows MAX LV even if it
            // would also count as locked. In both the maxed and locked states the price is centred
            // and red, its first child is hidden and the button is disabled. The maxed branch does
            // not set LevelText, so it keeps its previous text.
            if (level >= BoosterManager.sMaxLevel)
            {
                PriceText.text = "MAX LV";
                PriceText.rectTransform.anchoredPosition = Vector2.zero;
                PriceText.color = Color.red;
                PriceText.transform.GetChild(0).gameObject.SetActive(false);
                UpgradeButton.interactable = false;
            }
            else if (!ManualSingletonMono<BoosterManager>.instance.IsUnlockedBooster(Type))
            {
                PriceText.text = "LOCKED";
                PriceText.rectTransform.anchoredPosition = Vector2.zero;
                PriceText.color = Color.red;
                PriceText.transform.GetChild(0).gameObject.SetActive(false);
                UpgradeButton.interactable = false;
                // A locked booster shows level 0.
                LevelText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.LEVEL, 0);
            }
            else
            {
                // The displayed level is the stored level plus one, so a booster at stored level 0
                // shows as level 1 once unlocked.
                LevelText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.LEVEL, level + 1);
                // The button is enabled when the price is at most the current soft currency. For
                // example, a price of 100 with exactly 100 in hand enables it.
                UpgradeButton.interactable = upgradePrice <= SingletonMono<GameManager>.instance.GetSoftCurrency();
                PriceText.color = Color.white;
                PriceText.rectTransform.anchoredPosition = mPriceTextPosition;
                PriceText.transform.GetChild(0).gameObject.SetActive(true);
                PriceText.text = upgradePrice.ToDisplayString();
                // Overrides the white set above, so an unaffordable price is drawn at half alpha.
                PriceText.color = UpgradeButton.interactable ? Color.white : new Color(1, 1, 1, 0.5f);
            }
        }

        private void FXUpgrade()
        {
            // Killing running tweens and resetting the scale first makes rapid repeated upgrades
            // restart the pop from 1 instead of stacking on a half-finished scale. The text grows
            // to 1.2 over 0.25 s, then returns to 1 over 0.1 s.
            DOTween.Kill(DescriptionText.transform, false);
            DescriptionText.transform.localScale = Vector3.one;
            DescriptionText.transform.DOScale(1.2f, 0.25f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                DescriptionText.transform.DOScale(1f, 0.1f);
            });
            // The effect prefab is spawned under the CanvasManager's transform, placed at the
            // button's world position and destroyed after 1.5 seconds.
            var fx = Instantiate(SingletonMono<CanvasManager>.instance.UpgradeFX, SingletonMono<CanvasManager>.instance.transform);
            fx.transform.position = UpgradeButton.transform.position;
            Destroy(fx, 1.5f);
        }
    }
}
