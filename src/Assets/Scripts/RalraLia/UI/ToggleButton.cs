/*
 * Shows OnState or OffState for a boolean and flips it on each click of the Button on the same
 * object, raising OnStatusChange with the new value. Init sets the starting state without raising
 * the event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RalraLia
{
    [RequireComponent(typeof(Button))]
    public class ToggleButton : RalraLia.UI.UIBehaviour
    {
        public GameObject OnState;
        public GameObject OffState;

        public event Action<bool> OnStatusChange;

        private bool mStatus;

        public void Init(bool status)
        {
            mStatus = status;
            UpdateUI();
            // Each Init call adds another listener, so Init should run once per object; two calls
            // would flip the state twice per click.
            GetComponent<Button>().onClick.AddListener(() =>
            {
                mStatus = !mStatus;
                UpdateUI();
                if (OnStatusChange != null)
                {
                    OnStatusChange(mStatus);
                }
            });
        }

        private void UpdateUI()
        {
            OnState.SetActive(mStatus);
            OffState.SetActive(!mStatus);
        }
    }
}
