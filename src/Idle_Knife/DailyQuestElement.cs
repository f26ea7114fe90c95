/*
 * Displays one daily quest. Init binds a DailyQuestConfigData and quest id, fills in the name,
 * description and reward icon, and wires the claim button to DailyQuestManager.ClaimQuest.
 * UpdateUI reads claim state and progress from DailyQuestManager to set the claim label, fade,
 * progress bar, button state and the element's position among its siblings. While enabled after
 * Init, the element listens to the static EventQuestUpdated.
 */
using RalraLia;
using RalraLia.Localization;
using RalraLia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class DailyQuestElement : UIBehaviour
    {
        [SerializeField]
        private Sprite[] CacheRewardIcon;
        [SerializeField]
        private Text NameText;
        [SerializeField]
        private Text DescriptionText;
        [SerializeField]
        private Image ProgressImage;
        [SerializeField]
        private Text CurrentProgressText;
        [SerializeField]
        private Button ClaimButton;
        [SerializeField]
        private Text ClaimText;
        [SerializeField]
        private Text RewardText;
        [SerializeField]
        private Image RewardIcon;

        private DailyQuestConfigData mData;
        private int mId;
        /// <summary>
        /// Guards OnEnable and OnDisable, which can run before Init has supplied mData. It is set
        /// only after the first UpdateUI.
        /// </summary>
        private bool mInit = false;

        public void Init(DailyQuestConfigData data, int id)
        {
            mData = data;
            mId = id;

            NameText.text = mData.DailyQuestName;
            // The description id is parsed from the configured string as an eLocalizationID member
            // name. Enum.Parse throws if the string names no member.
            DescriptionText.GetComponent<LocalizationText>().SetStringID((eLocalizationID)System.Enum.Parse(typeof(eLocalizationID), mData.DailyQuestDescription), mData.RequirementValue);

            // Booster rewards take the icon of the booster DailyQuestManager assigns to this
            // quest. Other reward types index CacheRewardIcon by their enum value, so that array
            // must follow DailyRewardType's order.
            if (mData.RewardType == DailyRewardManager.DailyRewardType.Booster)
            {
                RewardIcon.sprite = ManualSingletonMono<BoosterManager>.instance.UIBoosterIcon[(int)Singleton<DailyQuestManager>.instance.GetBoosterForQuest(mId)];
            }
            else
            {
                RewardIcon.sprite = CacheRewardIcon[(int)mData.RewardType];
            }

            // The handler does not check CanClaim itself. It relies on UpdateUI keeping the button
            // non-interactable until the quest can be claimed.
            ClaimButton.onClick.AddListener(() =>
            {
                SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.BTN_UPGRADE);
                Singleton<DailyQuestManager>.instance.ClaimQuest(mId);
                UpdateUI();
            });

            UpdateUI();
            mInit = true;
        }

        private void OnEnable()
        {
            // The icon lookup is repeated on each enable because the booster for the quest is read
            // fresh from DailyQuestManager. The event subscription is made only here, so an
            // element initialised while already enabled is not subscribed until it is next
            // re-enabled.
            if (mInit)
            {
                if (mData.RewardType == DailyRewardManager.DailyRewardType.Booster)
                {
                    RewardIcon.sprite = ManualSingletonMono<BoosterManager>.instance.UIBoosterIcon[(int)Singleton<DailyQuestManager>.instance.GetBoosterForQuest(mId)];
                }
                else
                {
                    RewardIcon.sprite = CacheRewardIcon[(int)mData.RewardType];
                }
                UpdateUI();
                DailyQuestManager.EventQuestUpdated += UpdateUI;
            }
        }

        private void OnDisable()
        {
            if (mInit)
            {
                DailyQuestManager.EventQuestUpdated -= UpdateUI;
            }
        }

        public void UpdateUI()
        {
            bool canClaim = Singleton<DailyQuestManager>.instance.CanClaim(mId);
            bool claimed = Singleton<DailyQuestManager>.instance.IsClaimed(mId);
            // Expects a CanvasGroup on the same GameObject. Claimed quests fade to 0.4 alpha.
            var canvasGroup = GetComponent<CanvasGroup>();
            if (claimed)
            {
                ClaimText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.CLAIMED);
                canvasGroup.alpha = 0.4f;
            }
            else
            {
                ClaimText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.CLAIM);
                canvasGroup.alpha = 1f;
            }
            // Gold rewards are scaled by FormularManager.GetReward(). Other amounts are shown
            // rounded to the nearest integer.
            if (mData.RewardType == DailyRewardManager.DailyRewardType.Gold)
            {
                RewardText.text = (FormularManager.GetReward() * mData.RewardAmount).ToDisplayString();
            }
            else
            {
                RewardText.text = Mathf.RoundToInt(mData.RewardAmount).ToString();
            }

            long progress = Singleton<DailyQuestManager>.instance.GetProgress(mData.RequirementType);
            long requirement = mData.RequirementValue;
            // The division is done in double and clamped to 0..1, so over-completion fills the bar
            // while the text still shows the raw numbers. For example, 7 of 5 gives a full bar and
            // "7/5".
            ProgressImage.fillAmount = Mathf.Clamp01((float)((double)progress / requirement));
            CurrentProgressText.text = $"{progress}/{requirement}";
            ClaimButton.interactable = canClaim;

            // Grayscale is applied only to a quest that is neither claimable nor claimed. A
            // claimed quest keeps the normal material.
            ClaimButton.targetGraphic.material = ClaimButton.interactable || claimed ? null : SingletonMono<CanvasManager>.instance.GrayscaleMat;

            // Claimed quests move to the end of the list and claimable ones to the front. The rest
            // keep their place.
            if (ClaimText.GetComponent<LocalizationText>().StringID == eLocalizationID.CLAIMED)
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
