/*
 * Shows one achievement as a list row. Init binds the static config data: the icon, a localized
 * name parsed from a string into an eLocalizationID, the claim button, and one star per
 * requirement tier, all greyed out. It then calls UpdateUI. UpdateUI asks the AchievementManager
 * singleton for max state, reward, claimed level, progress, requirement and claimability. It
 * redraws the row and moves it within its parent: fully claimed rows go last and claimable rows go
 * first. OnEnable refreshes the row once Init has run and subscribes to EventOnClaimed; OnDisable
 * unsubscribes.
 */
using RalraLia;
using RalraLia.Localization;
using RalraLia.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class AchievementElement : UIBehaviour
    {
        [SerializeField] private Image IconImage;
        [SerializeField] private Text NameText;
        [SerializeField] private Text DescriptionText;
        [SerializeField] private Image ProgressImage;
        [SerializeField] private Text CurrentProgressText;
        [SerializeField] private Button ClaimButton;
        [SerializeField] private Text ClaimText;
        [SerializeField] private Text RewardText;
        [SerializeField] private Image[] StarImage;

        private AchievementConfigData mData;
        private bool mInit = false;

        public void Init(AchievementConfigData data)
        {
            mData = data;

            IconImage.sprite = mData.AchievementIcon;
            // Enum.Parse throws if AchievementName is not a member name of eLocalizationID.
            NameText.GetComponent<LocalizationText>().SetStringID((eLocalizationID)Enum.Parse(typeof(eLocalizationID), mData.AchievementName));
            ClaimButton.onClick.AddListener(() =>
            {
                SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.BTN_UPGRADE);
                // After claiming, the row is refreshed directly; the EventOnClaimed subscription
                // refreshes every enabled row.
                Singleton<AchievementManager>.instance.ClaimReward(mData.AchievementType);
                UpdateUI();
            });
            int length = mData.Requirement.Length;
            {
                for (int i = 0; i < StarImage.Length; i++)
                {
                    // Stars beyond the number of requirement tiers are hidden. Every star starts
                    // with the grayscale material, which UpdateUI later removes for claimed tiers.
                    StarImage[i].gameObject.SetActive(i < length);
                    StarImage[i].material = CanvasManager.instance.GrayscaleMat;
                }
            }
            UpdateUI();
            mInit = true;
        }

        private void OnEnable()
        {
            // Before Init, mData is not set, so the refresh is skipped; Init calls UpdateUI
            // itself.
            if (mInit)
            {
                UpdateUI();
            }
            AchievementManager.EventOnClaimed += UpdateUI;
        }

        private void OnDisable()
        {
            AchievementManager.EventOnClaimed -= UpdateUI;
        }

        private void UpdateUI()
        {
            bool max = Singleton<AchievementManager>.instance.IsMaxClaim(mData.AchievementType);
            if (max)
            {
                ClaimText.text = "Max";
                RewardText.gameObject.SetActive(false);
            }
            else
            {
                ClaimText.text = "Claim";
                RewardText.gameObject.SetActive(true);
                RewardText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.REWARD, Singleton<AchievementManager>.instance.GetCurrentReward(mData.AchievementType));
            }
            int claimedLevel = Singleton<AchievementManager>.instance.GetClaimedLevel(mData.AchievementType);
            for (int i = 0; i < StarImage.Length; i++)
            {
                // Stars are only ever un-greyed here, so a star stays lit once its tier has been
                // claimed.
                if (claimedLevel > i)
                {
                    StarImage[i].material = null;
                }
            }

            long progress = Singleton<AchievementManager>.instance.GetProgress(mData.AchievementType);
            long requirement = Singleton<AchievementManager>.instance.GetRequirement(mData.AchievementType);
            // The division is done in double and then clamped. For example, progress 30 of 120
            // fills 0.25, and progress 150 of 120 clamps to 1.
            ProgressImage.fillAmount = Mathf.Clamp01((float)((double)progress / requirement));
            CurrentProgressText.text = string.Format("{0}/{1}", progress, requirement);

            ClaimButton.interactable = Singleton<AchievementManager>.instance.CanClaim(mData.AchievementType);
            // The button is greyed only when it cannot be claimed and the achievement is not
            // maxed, so a maxed button keeps its normal look.
            ClaimButton.targetGraphic.material = ClaimButton.interactable || max ? null : CanvasManager.instance.GrayscaleMat;

            // The requirement is wrapped in BigInteger only to use its display formatting, and the
            // result is passed as the argument of the localized description.
            string valueStr = new BigInteger(requirement).ToDisplayString(true);
            DescriptionText.GetComponent<LocalizationText>().SetStringID((eLocalizationID)Enum.Parse(typeof(eLocalizationID), mData.AchievementDescription), valueStr);
            // Maxed rows sink to the end of the list and claimable rows rise to the front; other
            // rows keep their place.
            if (ClaimText.text == "Max")
            {
                transform.SetAsLastSibling();
            }
            else if (ClaimButton.interactable)
            {
                transform.SetAsFirstSibling();
            }
        }
    }
}
