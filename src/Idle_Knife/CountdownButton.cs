/*
 * Makes a button clickable only for a limited window, draining a fill image as the time runs out
 * and then greying the button out. Enable restarts the window, and the remaining time can be read
 * or set so a caller can carry it over.
 */
using RalraLia.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class CountdownButton : MonoBehaviour
    {
        public float LifeTime = 1f;
        private float mCurrentTime;
        public Image ProgressImage;
        public Text CooldownText;

        public void Enable()
        {
            GetComponent<Button>().interactable = true;
            mCurrentTime = LifeTime;
            CooldownText.GetComponent<LocalizationText>().SetStringID(eLocalizationID.BONUS);
            ProgressImage.color = Color.white;
        }

        /// <summary>
        /// Update keeps counting down from this value only while the button is interactable.
        /// </summary>
        public void SetRemainTime(float remain)
        {
            mCurrentTime = remain;
        }

        public float GetRemainTime()
        {
            return mCurrentTime;
        }

        public void Disable()
        {
            GetComponent<Button>().interactable = false;
            ProgressImage.fillAmount = 1;
            ProgressImage.color = new Color(0.5f,0.5f,0.5f,0.5f);
        }

        private void Update()
        {
            // Once disabled, the countdown freezes until Enable is called.
            if (GetComponent<Button>().interactable == false)
            {
                return;
            }
            mCurrentTime -= Time.deltaTime;
            // On expiry, Disable resets the fill to full but tints it half-transparent grey.
            if (mCurrentTime < 0)
            {
                Disable();
                return;
            }
            else
            {
                // Fill is the fraction of LifeTime left, e.g. 0.25 s of 1 s gives 0.25.
                ProgressImage.fillAmount = mCurrentTime / LifeTime;
            }
        }
    }
}
