/*
 * Opens popups from the "Popup/" folder of Resources as children and keeps them in a list whose
 * last entry is on top. While locked, Push queues each request and Unlock opens them in order.
 * Escape pops the top popup by the back-key path, or with none open and no lock opens
 * PopupExitGame. Destroyed entries are dropped from the list when it is read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RalraLia
{
    // Sits on the popup layer: popups open as its children, the last one on top
    public class PopupManager : SingletonMono<PopupManager>
    {
        private List<PopupBase> mPopups = new List<PopupBase>();
        private List<KeyValuePair<string, object[]>> mWaitingPopups = new List<KeyValuePair<string, object[]>>();
        private bool mIsLocked;

        public PopupBase Push(string name, params object[] initParams)
        {
            if (mIsLocked)
            {
                mWaitingPopups.Add(new KeyValuePair<string, object[]>(name, initParams));
                // A queued push returns null, so the caller gets no popup yet.
                return null;
            }

            PopupBase popup = Instantiate(Resources.Load<PopupBase>("Popup/" + name), transform);
            mPopups.Add(popup);
            // Listed before Init, so a popup pushed from Init lands above this one.
            popup.Init(initParams);
            return popup;
        }

        public void DelayPush(float delay, string name, object[] initParams = null, bool ignoreTimeScale = false)
        {
            StartCoroutine(CRDelayPush(delay, name, initParams, ignoreTimeScale));
        }

        private IEnumerator CRDelayPush(float delay, string name, object[] initParams, bool ignoreTimeScale)
        {
            if (ignoreTimeScale)
            {
                // Realtime, so the delay still ends while Time.timeScale is 0.
                yield return new WaitForSecondsRealtime(delay);
            }
            else
            {
                yield return new WaitForSeconds(delay);
            }
            Push(name, initParams);
        }

        // the open popup on top, or null
        private PopupBase Top()
        {
            mPopups.RemoveAll(x => x == null);
            return mPopups.Count > 0 ? mPopups[mPopups.Count - 1] : null;
        }

        public bool HavePopup()
        {
            mPopups.RemoveAll(x => x == null);
            // Queued popups count as open.
            return mPopups.Count > 0 || mWaitingPopups.Count > 0;
        }

        // the closing popup leaves the stack
        public void OnPop()
        {
            // Searches from the top for the closing or destroyed entry; with [A, B] and A closing,
            // only A goes and B stays on top.
            int index = mPopups.FindLastIndex(x => x == null || x.IsClosing);
            if (index >= 0)
            {
                mPopups.RemoveAt(index);
            }
        }

        public void PopTop()
        {
            if (Top() != null)
            {
                Top().Pop();
            }
        }

        public void PopAllPopup()
        {
            // Walks backward because each Pop removes its own entry through OnPop; Clear then
            // drops what is left, while queued popups stay queued.
            for (int i = mPopups.Count - 1; i >= 0; i--)
            {
                if (mPopups[i] != null)
                {
                    mPopups[i].Pop(false, false);
                }
            }
            mPopups.Clear();
        }

        public void Lock()
        {
            mIsLocked = true;
        }

        public void Unlock()
        {
            mIsLocked = false;
            // Copied and cleared first, so a popup that locks again in Init requeues the rest into
            // an empty list, to open at the next Unlock.
            var waiting = mWaitingPopups.ToArray();
            mWaitingPopups.Clear();
            foreach (var popup in waiting)
            {
                Push(popup.Key, popup.Value);
            }
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (Top() != null)
                {
                    Top().Pop(true);
                }
                else if (!mIsLocked)
                {
                    // When locked with no popup open, Escape does nothing.
                    Push("PopupExitGame");
                }
            }
        }
    }
}
