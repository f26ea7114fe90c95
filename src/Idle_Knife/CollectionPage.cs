/*
 * Builds a set of clickable icons from collection config data and greys out the ones the caller
 * reports as locked. Init must run first: it clones one element per data entry under the holder,
 * wires each button to play a click sound and push an item popup showing that icon, then applies
 * lock state. After Init, each re-enable asks the callback again, passing the element's index, so
 * unlocks made elsewhere show up.
 */
using RalraLia;
using UnityEngine;
using UnityEngine.UI;
using RalraLia.UI;

namespace Idle_Knife
{
    public class CollectionPage : UIBehaviour
    {
        [SerializeField]
        private GameObject CollectionElementHolder;
        [SerializeField]
        private CollectionElement CollectionElementPrefab;
        private CollectionConfigData[] mData;
        private bool_Int mCheckUnlockCallback;

        private CollectionElement[] mAllElements;
        private bool mInit;

        public delegate bool bool_Int(int i1);

        public void Init(CollectionConfigData[] data ,bool_Int checkUnlockCallback, float ratio)
        {
            this.mData = data;
            this.mCheckUnlockCallback = checkUnlockCallback;
            float cacheRatio = ratio;
            Vector2 screenSize = SingletonMono<CanvasManager>.instance.GetUISize();
            mAllElements = new CollectionElement[mData.Length];
            for (int i = 0; i < mData.Length; i++)
            {
                // The sprite is held in a per-iteration local so each click lambda keeps its own
                // entry's sprite.
                var spriteCache = mData[i].IconSprite;
                mAllElements[i] = Instantiate(CollectionElementPrefab, CollectionElementHolder.transform);
                mAllElements[i].Icon.sprite = spriteCache;
                mAllElements[i].GetComponent<Button>().onClick.AddListener(() =>
                {
                    SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.SFX_BTN);
                    // Popup size is the shorter UI side, read once in Init, times the ratio; e.g.
                    // a 1080x1920 UI with ratio 0.8 gives 864.
                    SingletonMono<RalraLia.PopupManager>.instance.Push("PopupViewCollectionItem", spriteCache, Mathf.Min(screenSize.x, screenSize.y) * cacheRatio);
                });
            }
            // Only the template is hidden; the clones made above stay active.
            CollectionElementPrefab.gameObject.SetActive(false);
            UpdateUI();
            mInit = true;
        }

        private void OnEnable()
        {
            // Before Init there are no elements or callback, so the refresh is skipped.
            if (mInit)
            {
                UpdateUI();
            }
        }

        private void UpdateUI()
        {
            bool isUnlock;
            Color cache = Color.white;
            for (int i = 0; i < mAllElements.Length; i++)
            {
                isUnlock = this.mCheckUnlockCallback.Invoke(i);
                // Locked entries get the grayscale material and 0.3 alpha on both icon and
                // background, and their button is disabled so they cannot open the popup.
                mAllElements[i].Icon.material = isUnlock ? null : SingletonMono<CanvasManager>.instance.GrayscaleMat;
                cache.a = isUnlock ? 1 : 0.3f;
                mAllElements[i].Icon.color = cache;
                mAllElements[i].GetComponent<Image>().color = cache;
                mAllElements[i].GetComponent<Button>().interactable = isUnlock;
            }
        }
    }
}
