/*
 * Shows health as an instant fill bar plus a trailing effect bar that drains toward it.
 */
namespace Idle_Knife
{
    using RalraLia.UI;
    using UnityEngine.UI;
    using UnityEngine;

    public class HPBar : UIBehaviour
    {
        public Image FXBar;
        public Image ProgressBar;
        /// <summary>
        /// The value -1 means nothing is set yet, so the first SetProgress snaps the effect bar
        /// rather than animating it.
        /// </summary>
        private float fProgress = -1;
        public void SetProgress(float p)
        {
            if (fProgress == -1)
            {
                FXBar.fillAmount = p;
            }
            fProgress = p;
            ProgressBar.fillAmount = fProgress;
        }

        private void Update()
        {
            if (fProgress == -1)
            {
                return;
            }
            // The effect bar snaps when a drop is within 0.05 or when health rises; larger drops
            // drain at one third of a fill per second.
            if (FXBar.fillAmount - fProgress <= 0.05f)
            {
                FXBar.fillAmount = fProgress;
                return;
            }
            FXBar.fillAmount = Mathf.Max(FXBar.fillAmount - Time.deltaTime / 3, fProgress);
        }
    }
}
