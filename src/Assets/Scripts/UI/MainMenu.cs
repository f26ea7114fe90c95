/*
 * Runs the main menu HUD. It shows both currencies, the five-stage progress strip, the shield and
 * coconut HP bars, the tap power gauge and the time-boss panels, and it drives a
 * sideways-scrolling strip of tab pages. Init must be called once: it fills the texts, adds button
 * listeners, subscribes handlers to GameManager, TimeBossManager, AchievementManager and the
 * static WoodShied and CoconutController events, builds one KnifeContent per knife config, and
 * defers an opening jump to the knife tab. SelectTab tweens the pages into view, while
 * OnScrollValueChanged works out the tab from a manual drag; both keep mCurrentTab and the white
 * label in step. OnGenerateNewEnemy refreshes the widgets that depend on the enemy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using DG.Tweening;
using RalraLia;
using TMPro;
using System.Collections.Generic;

namespace Idle_Knife
{
    public class MainMenu : SingletonUI<MainMenu>
    {
        [Header("Top")]
        public Text SoftCurrencyText;
        public RectTransform SoftCurrencyIcon;
        public RectTransform SoftCurrencyPrefab;
        public Vector3 SoftCurrencyPos;
        public Image BossImage;
        public Text[] StageText;
        public Image[] LevelLineImage;
        public GameObject LevelLine;
        public Button HardCurrencyButton;
        public Text HardCurrencyText;
        public RectTransform ShiedHP_BG;
        public HPBar ShiedHP;
        public Text ShiedHPText;
        public RectTransform BossHP_BG;
        public HPBar BossHP;
        public Text BossHPText;
        public Button SettingButton;
        public Button CollectionButton;
        public Button AchievementButton;
        public GameObject AchievementButtonNotify;
        public Button FBButton;
        public Image TimeBossProgressBar;
        public Text TimeBossText;
        public Text TimeBossSoftCurrencyText;

        [Header("Middle")]
        public CountdownButton BonusButton;
        public Text BonusCooldownText;
        public Image TapPowerProgress;
        public Button TimeBossButton;
        public Button CooldownBoosterButton;
        public Text CooldownBoosterText;

        [Header("Booster")]
        public BoosterButton[] BoosterButton;

        [Header("Tab Buttons")]
        public Button KnifeButton;
        public Button UpgradeButton;
        public Button BoosterTabButton;
        public Button ShopButton;

        [Header("Scroll View")]
        public RectTransform Content;
        public RectTransform[] TabContent;
        public KnifeContent KnifeContentPrefab;

        /// <summary>
        /// Values index both mTabButtons and TabContent, so TabContent must list the pages in this
        /// order, left to right; NUM is the count and sizes mTabButtons.
        /// </summary>
        public enum eTab
        {
            Knife,
            Upgrade,
            Booster,
            Shop,
            NUM
        }
        /// <summary>
        /// The tab whose label is drawn white; every other label is drawn at half alpha.
        /// </summary>
        eTab mCurrentTab = eTab.Upgrade;
        Button[] mTabButtons;
        /// <summary>
        /// Cleared while a SelectTab tween moves Content, so the scroll handler cannot pick a tab
        /// from halfway positions.
        /// </summary>
        bool mDetectScrollChanged = true;

        [Header("Leaderboard")]
        public LeaderboardManager leaderboardManager;

        public void Init()
        {
            // The time-boss copy of the soft currency is kept current even while hidden, because
            // OnEnteredTimeBoss only swaps which of the two is visible.
            SoftCurrencyText.text = SingletonMono<GameManager>.instance.GetSoftCurrency().ToDisplayString();
            TimeBossSoftCurrencyText.text = SingletonMono<GameManager>.instance.GetSoftCurrency().ToDisplayString();
            HardCurrencyText.text = $"{SingletonMono<GameManager>.instance.GetHardCurrency()}";
            HardCurrencyButton.onClick.AddListener(() =>
            {
                SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                SelectTab(eTab.Shop);
            });

            SingletonMono<GameManager>.instance.EventSoftCurrencyChanged += OnSoftCurrencyChanged;
            SingletonMono<GameManager>.instance.EventOnHardCurrencyChanged += OnHardCurrencyChanged;

            WoodShied.EventShiedHPChanged += OnShiedHPChanged;
            CoconutController.EventCoconutHPChanged += OnCoconutHPChanged;

            SettingButton.onClick.AddListener(() =>
            {
                SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                SingletonMono<PopupManager>.instance.Push("PopupSetting", null);
            });
            CollectionButton.onClick.AddListener(() =>
            {
                SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                SingletonMono<PopupManager>.instance.Push("PopupCollection", null);
            });
            AchievementButton.onClick.AddListener(() =>
            {
                SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                SingletonMono<PopupManager>.instance.Push("PopupAchievement", null);
            });
            AchievementManager.EventOnAchievementStateChanged += OnAchievementChanged;

            // The button is disabled before a popup opens, and its remaining time goes to either
            // popup. The reward is 1.5 times the basic reward. With no boosters left, one random
            // booster is granted and shown in the lucky popup.
            BonusButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                BonusButton.Disable();
                BigInteger reward = FormularManager.GetBasicReward() * 1.5f;
                if (ManualSingletonMono<BoosterManager>.instance.GetAllRemainBooster() <= 0)
                {
                    List<BoosterManager.eBoosterType> boosters = ManualSingletonMono<BoosterManager>.instance.AddRandomBooster(1);
                    // boosters[0] assumes AddRandomBooster(1) returns at least one entry.
                    SingletonMono<PopupManager>.instance.Push("PopupLuckyBonus", reward, boosters[0], BonusButton.GetRemainTime());
                }
                else
                {
                    SingletonMono<PopupManager>.instance.Push("PopupBonus", reward, BonusButton.GetRemainTime());
                }
            });
            // The bonus appears only past level 1; OnGenerateNewEnemy checks this again for each
            // new enemy.
            BonusButton.gameObject.SetActive(SingletonMono<GameManager>.instance.CurrentLevel() > 1);
            BonusButton.Disable();
            SingletonMono<KnifeManager>.instance.EventTapPowerChanged += OnTapPowerChanged;
            // The gauge starts empty; OnTapPowerChanged later sets its Y scale to p - 1.
            TapPowerProgress.transform.localScale = new Vector3(1, 0, 1);

            mTabButtons = new Button[(int)eTab.NUM];
            mTabButtons[(int)eTab.Knife] = KnifeButton;
            mTabButtons[(int)eTab.Upgrade] = UpgradeButton;
            mTabButtons[(int)eTab.Booster] = BoosterTabButton;
            mTabButtons[(int)eTab.Shop] = ShopButton;
            for (int i = 0; i < (int)eTab.NUM; i++)
            {
                // The copy gives each lambda its own tab number; the shared loop variable would
                // hold NUM by click time.
                int index = i;
                mTabButtons[i].onClick.AddListener(() =>
                {
                    SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                    // The Knife tab goes through SelectKnifeTab so it scrolls to a knife entry;
                    // the other tabs scroll to the start of their page.
                    if (index == (int)eTab.Knife) SelectKnifeTab();
                    else SelectTab((eTab)index, false);
                });
            }

            //Init Knife
            var knifeConfig = SingletonMono<GameManager>.instance.KnivesConfig;
            // Cards are cloned while the prefab is still active, so the clones stay active after
            // the prefab is hidden.
            for (int i = 0; i < knifeConfig.Configs.Count; ++i)
            {
                KnifeContent knifeContent = Instantiate(KnifeContentPrefab, TabContent[0]);
                knifeContent.Init(knifeConfig.Configs[i], i);
            }
            KnifeContentPrefab.gameObject.SetActive(false);

            // The knife page is 315 units wide per config, so 8 knives give a width of 2520.
            Vector2 knifeSize = TabContent[0].sizeDelta;
            knifeSize.x = SingletonMono<GameManager>.instance.KnivesConfig.Configs.Count * 315f;
            TabContent[0].sizeDelta = knifeSize;


            // The ScrollRect sits two levels above Content, on its grandparent.
            Content.transform.parent.parent.GetComponent<ScrollRect>().onValueChanged.AddListener(OnScrollValueChanged);

            // Converted to canvas scale in place, so a second Init call would scale it again.
            SoftCurrencyPos *= CanvasManager.instance.transform.localScale.x;

            SingletonMono<TimeBossManager>.instance.EventEnteredTimeBoss += OnEnteredTimeBoss;
            SingletonMono<TimeBossManager>.instance.EventLeavedTimeBoss += OnLeavedTimeBoss;
            TimeBossText.transform.parent.gameObject.SetActive(false);
            TimeBossSoftCurrencyText.transform.parent.gameObject.SetActive(false);

            // The first tab jump goes through GameManager.RunFunctionWithDelay instead of running
            // inside Init.
            SingletonMono<GameManager>.instance.RunFunctionWithDelay(SelectKnifeTab);

        }

        void SelectKnifeTab()
        {
            // Aims at child (unlocked knives - 1), never below 1. With 5 unlocked it aims at child
            // 4; with 0, 1 or 2 unlocked it aims at child 1.
            SelectTab(eTab.Knife, false, Mathf.Max(1, SingletonMono<GameManager>.instance.GetNumUnlockedKnife() - 1));
        }

        /// <summary>
        /// The reverse of OnEnteredTimeBoss: the time-boss panels hide, and the level line and
        /// normal currency text come back.
        /// </summary>
        private void OnLeavedTimeBoss()
        {
            TimeBossText.transform.parent.gameObject.SetActive(false);
            TimeBossSoftCurrencyText.transform.parent.gameObject.SetActive(false);

            LevelLine.SetActive(true);
            SoftCurrencyText.gameObject.SetActive(true);
        }

        private void OnEnteredTimeBoss()
        {
            TimeBossText.transform.parent.gameObject.SetActive(true);
            TimeBossSoftCurrencyText.transform.parent.gameObject.SetActive(true);

            LevelLine.SetActive(false);
            SoftCurrencyText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Any drag inertia stops first. The target x is the negative of the page's left offset,
        /// minus the chosen child's own left offset. For example, a page at 1000 with a child at
        /// 630 gives -1630. mCurrentTab and the label colour change at once, before the 0.3 s tween
        /// ends. When it ends, scroll detection turns back on and the handler runs once to recheck
        /// the tab. force tweens again even when the tab is unchanged.
        /// </summary>
        public void SelectTab(eTab selectedTab, bool force = false, int tabChildIndex = -1)
        {
            //stop scrollrect
            Content.GetComponentInParent<ScrollRect>().StopMovement();
            //set gray text ussed tab
            if (mCurrentTab < eTab.NUM)
            {
                mTabButtons[(int)mCurrentTab].GetComponentInChildren<Text>().color = new Color(1, 1, 1, 0.5f);
            }
            if (mCurrentTab != selectedTab || force)
            {
                mDetectScrollChanged = false;
                // Killing the earlier tween also drops its OnComplete, so detection stays off
                // until this new tween finishes.
                Content.DOKill();
                var pos = -TabContent[(int)selectedTab].offsetMin.x;
                if (tabChildIndex >= 0)
                {
                    pos -= TabContent[(int)selectedTab].transform.GetChild(tabChildIndex).GetComponent<RectTransform>().offsetMin.x;
                }
                Content.DOAnchorPosX(pos, 0.3f).OnComplete(() =>
                {
                    mDetectScrollChanged = true;
                    OnScrollValueChanged(Vector2.zero);
                });

            }
            mCurrentTab = selectedTab;
            mTabButtons[(int)mCurrentTab].GetComponentInChildren<Text>().color = Color.white;
        }

        /// <summary>
        /// Takes the first page whose right edge, less a 250-unit margin, lies at or left of the
        /// view. For example, with page 0 ending at 1000, x = -600 gives Knife (-750 &lt;= -600),
        /// but x = -800 moves on to page 1. If no page matches, index stays 0.
        /// </summary>
        private void OnScrollValueChanged(Vector2 _value)
        {
            if (!mDetectScrollChanged) return;

            int index = 0;
            for (int i = 0; i < TabContent.Length; i++)
            {
                if (-TabContent[i].offsetMax.x + 250 <= Content.anchoredPosition.x)
                {
                    index = i;
                    break;
                }
            }
            eTab selectedTab = (eTab)index;
            if (selectedTab == mCurrentTab) return;

            if (mCurrentTab < eTab.NUM)
            {
                mTabButtons[(int)mCurrentTab].GetComponentInChildren<Text>().color = new Color(1, 1, 1, 0.5f);
            }

            mCurrentTab = selectedTab;
            mTabButtons[(int)mCurrentTab].GetComponentInChildren<Text>().color = Color.white;
        }

        private void OnSoftCurrencyChanged()
        {
            SoftCurrencyText.text = SingletonMono<GameManager>.instance.GetSoftCurrency().ToDisplayString();
            TimeBossSoftCurrencyText.text = SingletonMono<GameManager>.instance.GetSoftCurrency().ToDisplayString();
        }
        private void OnHardCurrencyChanged()
        {
            HardCurrencyText.text = $"{SingletonMono<GameManager>.instance.GetHardCurrency()}";
        }

        void OnTapPowerChanged(float p)
        {
            TapPowerProgress.transform.DOKill();
            // p is capped at 2 and shifted down by 1, so p from 1 to 2 fills the gauge from 0 to
            // 1; 1.5 gives half.
            TapPowerProgress.transform.DOScaleY(Mathf.Min(p, 2f) - 1, 0.2f);
        }
        void OnShiedHPChanged()
        {
            // Updates are skipped while the bar is hidden; OnGenerateNewEnemy resets it when it is
            // shown again.
            if (!ShiedHP_BG.gameObject.activeSelf) return;
            BigInteger progress = SingletonMono<LevelManager>.instance.GetCurrentShiedHP() / SingletonMono<LevelManager>.instance.GetMaxShiedHP();
            ShiedHP.SetProgress(progress.ToFloat());
            ShiedHPText.text = $"{SingletonMono<LevelManager>.instance.GetCurrentShiedHP().ToDisplayString()}";
        }
        void OnCoconutHPChanged()
        {
            if (!BossHP_BG.gameObject.activeSelf) return;
            CoconutController coconut = SingletonMono<LevelManager>.instance.CurrentEnemy as CoconutController;
            // The event can fire when the current enemy is not a coconut; the cast then gives null
            // and nothing changes.
            if (coconut == null) return;
            BigInteger progress = coconut.CurrentHP / coconut.MaxHP;
            BossHP.SetProgress(progress.ToFloat());
            BossHPText.text = $"{coconut.CurrentHP.ToDisplayString()}";
        }

        public void OnGenerateNewEnemy()
        {
            // The shield bar shows only when the level config has shields. The bar is still reset
            // below either way.
            ShiedHP_BG.gameObject.SetActive(SingletonMono<LevelManager>.instance.CurrentLevelConfig.Shieds.Length > 0);
            BonusButton.gameObject.SetActive(SingletonMono<GameManager>.instance.CurrentLevel() > 1);

            // The stage strip is left as it is during a time boss.
            if (!SingletonMono<TimeBossManager>.instance.OnTimeBoss)
            {
                int level = SingletonMono<GameManager>.instance.CurrentLevel();
                // Levels fall in groups of five. At level 7, curStageIndex is 1, so the labels
                // read 6 to 10 for stages 5 to 9, and labels 6, 7 and 8 turn green.
                int curStageIndex = level / 5;
                for (int i = 0; i < StageText.Length; i++)
                {
                    int stage = curStageIndex * 5 + i;
                    StageText[i].text = (stage + 1).ToString();
                    if (stage <= level)
                    {
                        StageText[i].color = Color.green;
                        StageText[i].transform.parent.GetComponent<Image>().color = Color.green;
                    }
                    else
                    {
                        StageText[i].color = Color.white;
                        StageText[i].transform.parent.GetComponent<Image>().color = Color.white;
                    }
                }
                for (int i = 0; i < LevelLineImage.Length; i++)
                {
                    // Each level line copies the colour of the matching stage badge, so
                    // LevelLineImage must not be longer than StageText.
                    LevelLineImage[i].color = StageText[i].transform.parent.GetComponent<Image>().color;
                }

                // The boss icon turns green once the level reaches the last stage of the group,
                // which is stage 9 when curStageIndex is 1.
                BossImage.color = (curStageIndex * 5 + 4) <= level ? Color.green : Color.white;
                BossImage.transform.parent.GetComponent<Image>().color = (curStageIndex * 5 + 4) <= level ? Color.green : Color.white;
            }


            ShiedHP.SetProgress(1);
            ShiedHPText.text = $"{SingletonMono<LevelManager>.instance.GetCurrentShiedHP().ToDisplayString()}";

            // The boss bar is shown only when the current enemy is a CoconutController, and it is
            // reset to full.
            BossHP_BG.gameObject.SetActive(SingletonMono<LevelManager>.instance.CurrentEnemy is CoconutController);
            CoconutController coconut = SingletonMono<LevelManager>.instance.CurrentEnemy as CoconutController;
            if (coconut != null)
            {
                BossHP.SetProgress(1);
                BossHPText.text = $"{coconut.CurrentHP.ToDisplayString()}";
            }
        }

        /// <summary>
        /// Each call stops any running pulse and resets the scale first, so quick calls start again
        /// from 1. The text then grows to 1.5 over 0.4 s and goes back to 1 over 0.3 s.
        /// </summary>
        public void SoftCurrencyFX(Vector3 startPos)
        {
            SoftCurrencyText.transform.DOKill();
            SoftCurrencyText.transform.localScale = Vector3.one;
            SoftCurrencyText.transform.DOScale(1.5f, 0.4f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                SoftCurrencyText.transform.DOScale(1f, 0.3f);
            });
        }

        public Vector3 GetTapPowerPos()
        {
            // The gauge's transform position is passed to the main camera as a screen point and
            // converted to world space.
            Vector3 targetPos = Camera.main.ScreenToWorldPoint(TapPowerProgress.transform.position);
            return targetPos;
        }

        /// <summary>
        /// Searches the booster buttons under this menu for one whose type equals index. It returns
        /// that button's position raised by 60 units times the canvas Y scale, or Vector3.zero if
        /// none matches.
        /// </summary>
        public Vector3 FindBoosterButtonPos(int index)
        {
            var boosterButtons = GetComponentsInChildren<BoosterButton>();
            for (int i = 0; i < boosterButtons.Length; ++i)
            {
                if (index == (int)boosterButtons[i].BoosterType)
                    return boosterButtons[i].transform.position + new Vector3(0, 60 * CanvasManager.instance.transform.localScale.y);
            }
            return Vector3.zero;
        }

        void OnAchievementChanged(bool result)
        {
            // The achievement notify dot follows the state passed in by the event.
            AchievementButtonNotify.SetActive(result);
        }

    }
}
