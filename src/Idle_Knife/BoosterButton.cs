/*
 * Drives a button for one booster type. Init stores the type and wires the click to
 * BoosterManager.PlayBooster, disabling the button when the call returns true. It also takes the
 * icon from BoosterIcon and calls UpdateUI. UpdateUI then shows the remaining count or a mm:ss
 * cooldown for unlocked boosters, or a localized stage label for locked ones.
 */
using RalraLia;
using RalraLia.Localization;
using RalraLia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class BoosterButton : UIBehaviour
    {
        private BoosterManager.eBoosterType mBoosterType;
        public Text CooldownText;
        public Image IconImage;

        public BoosterManager.eBoosterType BoosterType
        {
            get { return mBoosterType; }
        }

        public void Init(BoosterManager.eBoosterType type)
        {
            mBoosterType = type;
            GetComponent<Button>().onClick.AddListener(() =>
            {
                if (ManualSingletonMono<BoosterManager>.instance.PlayBooster(mBoosterType))
                {
                    GetComponent<Button>().interactable = false;
                }
            }
            );
            // The enum value is used as an array index, so BoosterIcon must follow the order of
            // eBoosterType.
            IconImage.sprite = ManualSingletonMono<BoosterManager>.instance.BoosterIcon[(int)mBoosterType];
            IconImage.preserveAspect = true;
            UpdateUI();
        }

        public void UpdateUI()
        {
            if (ManualSingletonMono<BoosterManager>.instance.IsUnlockedBooster(mBoosterType))
            {
                float cooldown = ManualSingletonMono<BoosterManager>.instance.GetCooldown(mBoosterType);
                int remain = ManualSingletonMono<BoosterManager>.instance.GetRemainBooster(mBoosterType);
                // The count is shown when there is no cooldown or none remain; otherwise the
                // cooldown is truncated to whole seconds and shown as a timer.
                CooldownText.text = cooldown <= 0 || remain == 0 ? string.Format("x{0}", remain) : ToTimeStr((int)cooldown);
                GetComponent<Button>().interactable = ManualSingletonMono<BoosterManager>.instance.IsReadyBooster(mBoosterType);
            }
            else
            {
                GetComponent<Button>().interactable = false;
                // The stored unlock level is shown plus one.
                CooldownText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.STAGE, ManualSingletonMono<BoosterManager>.instance.GetUnlockLV(mBoosterType) + 1);
            }
        }

        private string ToTimeStr(int second)
        {
            int min = second / 60;
            // Minutes are not capped at an hour. For example, 125 seconds gives "02:05" and 3600
            // gives "60:00".
            return string.Format("{0:00}:{1:00}", min, second - min * 60);
        }
    }
}
