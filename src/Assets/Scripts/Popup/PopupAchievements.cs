/*
 * Builds a popup with a daily quest list and an achievement list, switched by tab buttons that
 * drive a snap scroller. Init runs on every open, but its one-time setup (listeners, element
 * creation) is guarded by mInit. After that, OnEnable rebuilds only the daily list, and only when
 * the manager's Is5Daily flag differs from the value saved at the last build. Each snap index
 * change disables the tab for the page being shown.
 */
using RalraLia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupAchievement : PopupBase
    {
        [SerializeField] AScrollSnap ScrollSnapHolder;
        [SerializeField] Button CloseButton;
        [SerializeField]GameObject DailyQuestHolder;
        [SerializeField] DailyQuestElement DailyQuestPrefab;
        [SerializeField]GameObject AchievementHolder;
        [SerializeField] AchievementElement AchievementPrefab;
        bool mInit;

        [SerializeField] Button[] TabButton;

        bool mIs5Daily;
        DailyQuestElement[] mDailyElements;
        AchievementElement[] mAchievementElements;

        public override void Init(object[] initParams)
        {
            var color = FadeBG.color;
            color.a = 0.7058824f;
            FadeBG.color = color;

            gameObject.SetActive(true);
            // Everything below runs only once, so reopening reapplies the background alpha and
            // activation without adding listeners or elements twice.
            if (mInit) return;

            CloseButton.onClick.AddListener(OnClosePressed);

            InitDaily();
            //init achievement
            var achievementConfigs = Singleton<AchievementManager>.instance.ConfigData;
            mAchievementElements = new AchievementElement[achievementConfigs.Length];
            for (int i = 0; i < achievementConfigs.Length; i++)
            {
                AchievementElement element = Instantiate(AchievementPrefab, AchievementHolder.transform);
                element.gameObject.SetActive(true);
                element.Init(achievementConfigs[i]);
                mAchievementElements[i] = element;
            }

            //init tab buttons
            for (int i = 0; i < TabButton.Length; ++i)
            {
                // Copying the loop variable gives each lambda its own tab index instead of the
                // final value of i.
                var index = i;
                TabButton[i].onClick.AddListener(() =>
                {
                    SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                    ScrollSnapHolder.ScrollTo(index, 0.3f);
                });
            }
            ScrollSnapHolder.EventSnapIndexChanged += (index) =>
            {
                for (int i = 0; i < TabButton.Length; i++)
                {
                    // Only the tab matching the current page is disabled; for example, index 1
                    // disables TabButton[1] and enables all the others.
                    TabButton[i].interactable = !(i == index);
                }
            };

            // The prefabs are hidden after cloning, and each clone was activated explicitly above.
            DailyQuestPrefab.gameObject.SetActive(false);
            AchievementPrefab.gameObject.SetActive(false);
            mInit = true;
        }

        void InitDaily()
        {
            // Destroying the old elements first keeps repeated rebuilds from stacking duplicate
            // rows under the holder.
            if (mDailyElements != null)
            {
                for (int i = 0; i < mDailyElements.Length; i++)
                {
                    if (mDailyElements[i] != null) Destroy(mDailyElements[i].gameObject);
                }
                mDailyElements = null;
            }
            mIs5Daily = Singleton<DailyQuestManager>.instance.Is5Daily;
            var configs = Singleton<DailyQuestManager>.instance.ConfigData;
            mDailyElements = new DailyQuestElement[configs.Length];
            for (int i = 0; i < configs.Length; i++)
            {
                // NUM-type configs get no element, which leaves a null slot so the array index
                // still matches the config index passed to Init.
                if (configs[i].RequirementType == eDailyQuestType.NUM) continue;
                DailyQuestElement element = Instantiate(DailyQuestPrefab, DailyQuestHolder.transform);
                element.gameObject.SetActive(true);
                element.Init(configs[i], i);
                mDailyElements[i] = element;
            }

            // UpdateUI runs only after every element exists, and the null slots are skipped.
            for (int i = 0; i < mDailyElements.Length; i++)
            {
                if (mDailyElements[i] != null) mDailyElements[i].UpdateUI();
            }
        }

        private void OnEnable()
        {
            // Before the first Init finishes, this does nothing, because Init builds the daily
            // list itself.
            if (mInit)
            {
                bool is5daily = Singleton<DailyQuestManager>.instance.Is5Daily;
                if(is5daily!=mIs5Daily)
                {
                    InitDaily();
                }
            }
        }

        void OnClosePressed()
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
            Pop();
        }
    }
}
