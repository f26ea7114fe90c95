/*
 * Builds a collection popup with one swipeable page for knives and one for food, plus a tab button
 * for each page. Every Init dims the fade background and shows the popup, but the pages, tabs and
 * listeners are created only on the first call. Tabs drive the outer snap scroller. The scroller's
 * snap event then disables the tab of the page now shown, so tab state follows both clicks and
 * swipes.
 */
using RalraLia;
using RalraLia.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class PopupCollection : PopupBase
    {
        [SerializeField]
        private GameObject TabHolder;
        [SerializeField]
        private GameObject CollectionHolder;
        [SerializeField]
        private AScrollSnap ScrollSnapHolder;
        [SerializeField]
        private Button TabButtonPrefab;
        [SerializeField]
        private CollectionPage CollectionPagePrefab;
        [SerializeField]
        private Button CloseButton;

        CollectionPage[] mPages;
        Button[] mTabButtons;

        /// <summary>
        /// Set once the pages and tabs exist, so later Init calls stop after re-showing the popup
        /// and no listeners are added twice.
        /// </summary>
        bool mInit = false;

        public override void Init(object[] initParams)
        {
            Color color = FadeBG.color;
            color.a = 180f / 255f;
            FadeBG.color = color;
            gameObject.SetActive(true);
            
            if (mInit)
                return;
            CloseButton.onClick.AddListener(OnClosePressed);
            mPages = new CollectionPage[2];
            mTabButtons = new Button[2];

            // Knife page data has one entry per knife config, in config order, and each entry
            // carries only that knife's UI sprite.
            CollectionConfigData[] knifes = new CollectionConfigData[SingletonMono<GameManager>.instance.KnivesConfig.Configs.Count];
            for (int i = 0; i < knifes.Length; ++i)
            {
                knifes[i] = new CollectionConfigData(SingletonMono<GameManager>.instance.KnivesConfig.Configs[i].KnifeUISprite);
            }

            mPages[0] = Instantiate(CollectionPagePrefab, CollectionHolder.transform);
            mPages[0].Init(knifes, SingletonMono<GameManager>.instance.IsKnifeUnlocked, 0.5f);
            mPages[0].GetComponent<SecondScrollRect>().OtherScrollRect = ScrollSnapHolder;

            mTabButtons[0] = Instantiate(TabButtonPrefab, TabHolder.transform);
            mTabButtons[0].GetComponentInChildren<LocalizationText>().SetStringID(eLocalizationID.KNIFE);

            mPages[1] = Instantiate(CollectionPagePrefab, CollectionHolder.transform);
            mPages[1].Init(Singleton<CollectionManager>.instance.Food1ConfigData, Singleton<CollectionManager>.instance.IsFoodUnlocked, 0.75f);
            mPages[1].GetComponent<SecondScrollRect>().OtherScrollRect = ScrollSnapHolder;

            mTabButtons[1] = Instantiate(TabButtonPrefab, TabHolder.transform);
            mTabButtons[1].GetComponentInChildren<LocalizationText>().SetStringID(eLocalizationID.FOOD);

            for (int i = 0; i < mTabButtons.Length; ++i)
            {
                // Each tab's closure needs its own copy of the loop variable, so it scrolls to its
                // own page; capturing i would give every tab the final value 2.
                var index = i;
                mTabButtons[i].onClick.AddListener(() =>
                {
                    SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                    ScrollSnapHolder.ScrollTo(index, 0.3f);
                });
            }
            // For example, when page index 1 is shown, the food tab becomes non-interactable and
            // the knife tab becomes clickable again.
            ScrollSnapHolder.EventSnapIndexChanged += (int index) =>
            {
                for (int i = 0; i < mTabButtons.Length; ++i)
                {
                    mTabButtons[i].interactable = (i != index);
                }
            };

            // The templates are destroyed after use, so this build path can only run once, which
            // mInit ensures.
            Destroy(CollectionPagePrefab.gameObject);
            Destroy(TabButtonPrefab.gameObject);
            mInit = true;
        }

        private void OnClosePressed()
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
            Pop(false, true);
        }
    }
}
