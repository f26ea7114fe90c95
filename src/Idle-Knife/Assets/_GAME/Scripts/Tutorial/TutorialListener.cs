/*
 * Hides or disables a UI element until its tutorial step begins, then shows it again when the
 * matching tutorial event arrives.
 */
using RalraLia;
using UnityEngine;
using UnityEngine.UI;

namespace RalraLia
{
    public class TutorialListener : MonoBehaviour
    {
        public int TutorialID;
        public TutorialManager.ETutorialEventTrigger Trigger = TutorialManager.ETutorialEventTrigger.BEGIN;

        public bool GrayScaleWhenDisable;
        private bool forceEnable = false;

        private void Awake()
        {
            // Subscribing in Awake, before Start, lets an event that arrives early set forceEnable
            // so Start does not hide the element. The subscription also stays while the object is
            // inactive, so an event can reactivate it.
            SingletonMono<TutorialManager>.instance.OnTutorialEvent += onTutorialEvent;
        }

        private void OnDestroy()
        {
            SingletonMono<TutorialManager>.instance.OnTutorialEvent -= onTutorialEvent;
        }

        private void Start()
        {
            if (!forceEnable)
            {
                // The element is hidden only when its tutorial is neither finished nor in
                // progress.
                if (!SingletonMono<TutorialManager>.instance.IsCompleteTutorial(TutorialID) &&
                    !SingletonMono<TutorialManager>.instance.IsOnTutorial(TutorialID))
                {
                    // With grayscale, the image stays visible and the parent button is made
                    // non-interactable instead of the object being deactivated.
                    if (GrayScaleWhenDisable && GetComponent<Image>() != null)
                    {
                        GetComponent<Image>().material = null;
						GetComponentInParent<Button>().interactable = false;
                    }
                    else
                    {
                        gameObject.SetActive(false);
                    }
                }
            }
        }

        private void onTutorialEvent(int id, TutorialManager.ETutorialEventTrigger trigger)
        {
            if (TutorialID == id && Trigger == trigger)
            {
                // Only a BEGIN event sets forceEnable, so Start never hides the element
                // afterwards.
                if (Trigger == TutorialManager.ETutorialEventTrigger.BEGIN)
                {
                    forceEnable = true;
                }
                if (GrayScaleWhenDisable && GetComponent<Image>() != null)
                {
                    GetComponent<Image>().material = null;
					GetComponentInParent<Button>().interactable = true;
                }
                else
                {
                    gameObject.SetActive(true);
                }
            }
        }
    }
}
