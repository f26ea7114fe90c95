/*
 * Runs scripted tutorials defined in a TutorialConfig loaded from Resources, and persists the IDs
 * of completed tutorials through SaveGameManager. TriggerTutorial queues a request, and Update
 * starts the next queued one only when none is running. The CRStartTutorial coroutine then walks
 * the config steps: it places a mask over a named TutorialButton, a 2D collider or a viewport
 * area, shows the hand and the fairy text, and waits for enough taps or a timeout. Taps are
 * counted by OnTouch, which Update feeds with touches that land inside the mask. QuitTutorial
 * restores popups and time scale and clears the current tutorial, which frees the queue and stops
 * a coroutine that is still waiting. Init, called from Start, must build the overlay before any
 * tutorial runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RalraLia.Localization;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace RalraLia
{
    public class TutorialManager : SingletonMono<TutorialManager>, ISaveData
    {
        #region ISaveData
        /// <summary>
        /// Serialized with JsonUtility, so only public fields are saved.
        /// </summary>
        private class TutorialSave
        {
            public int SaveVersion = CurrentSaveVersion;
            public List<int> CompleteTutorialIDs = new List<int>();
        }
        /// <summary>
        /// New saves are stamped with this value; nothing in this class reads SaveVersion back.
        /// </summary>
        private static int CurrentSaveVersion = 2;

        public object GetData()
        {
            // This returns the live save object, which is null until SetData has run.
            return Save;
        }

        public void RegisterSaveData()
        {
            SaveGameManager.instance.RegisterMandatoryData("tutorial_save", this);
        }

        public void SetData(string data)
        {
            // Missing or empty data starts a fresh save with no completed tutorials.
            if (string.IsNullOrEmpty(data))
            {
                Save = new TutorialSave();
            }
            else
            {
                Save = JsonUtility.FromJson<TutorialSave>(data);
            }
        }
        #endregion

        #region Event
        public Action<int, ETutorialEventTrigger> OnTutorialEvent;
        public enum ETutorialEventTrigger
        {
            StartTutorial,
            CompleteTutorial,
            /// <summary>
            /// BEGIN is an alias with the same value as StartTutorial.
            /// </summary>
            BEGIN = StartTutorial,
        }
        public enum eTutorialId
        {
            THROW_KNIFE = 1,
        }
        #endregion

        TutorialSave Save;

        public GameObject FadePrefab;
        /// <summary>
        /// A value of -1 means the running tutorial did not change Time.timeScale, so QuitTutorial
        /// leaves the time scale alone.
        /// </summary>
        private float mScaleTimeSave = 1;
        private bool mOnTutorial;

        public bool OnTutorial => mOnTutorial;

        public bool IsOnTutorial(int id)
        {
            return mCurrentTutorial != null && mCurrentTutorial.ID == id;
        }

        private bool mCanContinue;
        private TutorialConfig mTutorialConfigs;
        private GameObject mTutorialFade;
        private GameObject mTutorialFadeBG;
        private RectTransform mMask;
        private LocalizationText mTutorialText;
        private GameObject mTapAnimation;
        private Transform mFairyGroup;
        private Button mSkipButton;
        private Rect mCanvasTouchRect;
        private GameObject mTargetObject;
        private Queue<Tutorial> mWaitingTutorialQueue = new Queue<Tutorial>();
        private int mTutorialStep;
        private Tutorial mCurrentTutorial;

        void Start()
        {
            Init();
        }

        void Update()
        {
            // Only one tutorial runs at a time, and requests are taken first in, first out.
            if (mCurrentTutorial == null && mWaitingTutorialQueue.Count > 0)
            {
                mCurrentTutorial = mWaitingTutorialQueue.Dequeue();
                if (mCurrentTutorial != null)
                {
                    StartCoroutine(CRStartTutorial(mTutorialConfigs.GetConfig(mCurrentTutorial.ID), mCurrentTutorial.OnStartTutorialCallback, mCurrentTutorial.OnDoneTutorialCallback, mCurrentTutorial.OnTouchTutorialCallback));
                }
            }

            if (mOnTutorial)
            {
                foreach (var touch in Input.touches)
                {
                    if (touch.phase == TouchPhase.Ended)
                    {
                        // The touch goes from screen to world through the main camera and then
                        // into canvas coordinates centred on the canvas middle, matching the
                        // mask-local space of mCanvasTouchRect. Only the first ended touch inside
                        // the rect counts in each frame.
                        if (mCanvasTouchRect.Contains(WorldToUICanvasPos(Camera.main.ScreenToWorldPoint(touch.position))))
                        {
                            OnTouch(touch.position);
                            break;
                        }
                    }
                }
            }
        }

        IEnumerator CRStartTutorial(TutorialInfo _info, Action _onStart, Action _onDone, Action<Vector3>[] _onTouchs)
        {
            // Realtime waits are used so that a time_scale of 0 set by a tutorial does not stall
            // the coroutine.
            yield return new WaitForSecondsRealtime(_info.delay);
            // The tutorial waits for open popups to close unless it disables the popup layer or is
            // meant to show over the popups.
            if (_info.disable_popup == false && _info.stay_popup == false)
            {
                yield return new WaitUntil(() => !PopupManager.instance.HavePopup());
            }
            mOnTutorial = true;
            OnTutorialEvent?.Invoke(_info.id, ETutorialEventTrigger.StartTutorial);
            if (_info.disable_popup)
            {
                PopupManager.instance.gameObject.SetActive(false);
            }
            else if (_info.stay_popup == false)
            {
                PopupManager.instance.PopAllPopup();
            }
            mTutorialFade.SetActive(true);
            // A negative time_scale in the config leaves the game speed untouched.
            if (_info.time_scale >= 0)
            {
                mScaleTimeSave = Time.timeScale;
                Time.timeScale = _info.time_scale;
            }
            else
            {
                mScaleTimeSave = -1;
            }

            var startTime = Time.realtimeSinceStartup;
            _onStart?.Invoke();
            // The done callback is kept so that SkipTutorial can invoke it.
            OnDoneTutorial = _onDone;

            mTutorialStep = 0;
            for (int i = 0; i < _info.steps.Count; i++)
            {
                var step = _info.steps[i];
                mTutorialStep = i;
                mTargetObject = null;
                mCanContinue = false;
                mTapCounter = 0;
                mNeededTap = step.needed_tap;
                // Button steps target the first TutorialButton whose name matches either field. If
                // none exists, the tutorial is recorded as complete and ends at once, so
                // IsCompleteTutorial reports it done.
                if (string.IsNullOrEmpty(step.button) == false || string.IsNullOrEmpty(step.button2) == false)
                {
                    var targetButton = Array.Find(FindObjectsOfType<TutorialButton>(), x => x.name == step.button || x.name == step.button2);
                    if (targetButton == null)
                    {
                        Debug.LogError(string.Format("TutorialButton {0} not found, Tutorial ID: {1} Step {2}", step.button, _info.id, i));
                        Save.CompleteTutorialIDs.Add(_info.id);
                        QuitTutorial(_info.id);
                        _onDone?.Invoke();
                        OnDoneTutorial = null;
                        yield break;
                    }
                    mTargetObject = targetButton.gameObject;
                    mMask.gameObject.SetActive(false);
                    // Rect.zero blocks taps only until UpdateMaskPosition rebuilds the rect from
                    // the button on the next loop frame.
                    mCanvasTouchRect = Rect.zero;
                    mTapAnimation.SetActive(false);
                }
                else if (step.area != null)
                {
                    // area holds viewport fractions [xmin, ymin, xmax, ymax]. For example, on a
                    // 1080x1920 canvas, [0.25, 0.25, 0.75, 0.5] gives min (-270, -480) and max
                    // (270, 0), so the mask is 540x480 centred at (0, -240).
                    Vector2 min = ViewportToUICanvasPos(new Vector2(step.area[0], step.area[1]));
                    Vector2 max = ViewportToUICanvasPos(new Vector2(step.area[2], step.area[3]));
                    mMask.GetComponent<RectTransform>().sizeDelta = max - min;
                    mMask.GetComponent<RectTransform>().localPosition = (max + min) / 2;
                    mCanvasTouchRect = mMask.GetComponent<RectTransform>().rect;
                    mCanvasTouchRect.center = mMask.GetComponent<RectTransform>().localPosition;
                    mTapAnimation.SetActive(step.show_hand);
                    mTapAnimation.transform.position = mMask.transform.position - new Vector3(0, 200);

                }
                mTutorialFadeBG.SetActive(step.show_fade_bg);

                if (step.flip_hand_animation)
                {
                    mTapAnimation.transform.rotation = Quaternion.Euler(0, 0, 180);
                }
                else
                {
                    mTapAnimation.transform.rotation = Quaternion.identity;
                }

                if (string.IsNullOrEmpty(step.text) == false)
                {
                    mFairyGroup.gameObject.SetActive(true);
                    mFairyGroup.transform.localPosition = ViewportToUICanvasPos(new Vector2(step.fairy_pos[0], step.fairy_pos[1]));
                    mTutorialText.SetStringID((eLocalizationID)Enum.Parse(typeof(eLocalizationID), step.text));
                }
                else
                {
                    mFairyGroup.gameObject.SetActive(false);
                }

                if (step.delay > 0)
                {
                    yield return new WaitForSecondsRealtime(step.delay);
                }


                // The step timer restarts after the step delay, so duration counts from the moment
                // the mask appears.
                startTime = Time.realtimeSinceStartup;
                DG.Tweening.DOTween.Kill(mMask);
                // Any earlier mask tween is killed, then the mask pops in from 1.5 times its size
                // to normal size over 0.2 seconds.
                mMask.localScale = Vector3.one * 1.5f;
                mMask.DOScale(1, 0.2f);
                while (mCanContinue == false)
                {
                    // mCurrentTutorial becomes null when the tutorial is skipped or quit
                    // elsewhere. The coroutine then exits without calling the done callback a
                    // second time.
                    if (mCurrentTutorial == null)
                    {
                        yield break;
                    }
                    // The mask is re-placed every frame, so it follows a target that moves.
                    UpdateMaskPosition(step);
                    // A duration of 0 or less means no timeout. On timeout the step either
                    // advances or ends the whole tutorial as complete.
                    if (step.duration > 0 && Time.realtimeSinceStartup - startTime >= step.duration)
                    {
                        if (step.continue_on_overtime)
                        {
                            mCanContinue = true;
                        }
                        else
                        {
                            Save.CompleteTutorialIDs.Add(_info.id);
                            QuitTutorial(_info.id);
                            _onDone?.Invoke();
                            OnDoneTutorial = null;
                            yield break;
                        }
                    }
                    yield return null;
                }

                // Once the step is satisfied, the first Button under the target has its onClick
                // invoked by code.
                if (mTargetObject != null)
                {
                    var button = mTargetObject.GetComponentInChildren<Button>();
                    if (button != null)
                    {
                        button.onClick.Invoke();
                    }
                }

                if (step.delay_after > 0)
                {
                    yield return new WaitForSecondsRealtime(step.delay_after);
                }

                // Commands run after delay_after; unknown command strings are ignored by
                // ProcessCommand.
                if (step.on_done_commands != null && step.on_done_commands.Count > 0)
                {
                    foreach (string _command in step.on_done_commands)
                    {
                        ProcessCommand(_command);
                    }
                }
            }

            Save.CompleteTutorialIDs.Add(_info.id);
            QuitTutorial(_info.id);

            _onDone?.Invoke();
            OnDoneTutorial = null;
        }

        private void ProcessCommand(string command)
        {
            switch (command)
            {
                case "POP_POPUP":
                    PopupManager.instance.PopTop();
                    break;
            }
        }

        private void QuitTutorial(int id)
        {
            // The popup layer is re-enabled whether or not this tutorial disabled it.
            PopupManager.instance.gameObject.SetActive(true);
            mTutorialFade.SetActive(false);
            if (mScaleTimeSave >= 0)
            {
                Time.timeScale = mScaleTimeSave;
            }
            mOnTutorial = false;
            // Clearing this lets Update start the next queued tutorial and makes a waiting
            // coroutine exit at its next check.
            mCurrentTutorial = null;
            OnTutorialEvent?.Invoke(id, ETutorialEventTrigger.CompleteTutorial);
        }

        private void Init()
        {
            mTutorialConfigs = Resources.Load<TutorialConfig>("Config/TutorialConfig");

            mTutorialFade = Instantiate(FadePrefab);
            mTutorialFade.transform.SetParent(transform, false);
            mTutorialFade.SetActive(false);
            // The overlay prefab must have the mask as child 0 with the fade background as its
            // first child, the fairy group as child 2, and a child named TutorialTap.
            mTutorialFadeBG = mTutorialFade.transform.GetChild(0).GetChild(0).gameObject;
            mMask = mTutorialFade.transform.GetChild(0) as RectTransform;
            mTutorialText = mTutorialFade.GetComponentInChildren<LocalizationText>();
            mSkipButton = mTutorialFade.GetComponentInChildren<Button>();
            mSkipButton.onClick.AddListener(() =>
            {
                Idle_Knife.SoundManager.instance.PlaySFX(Idle_Knife.SoundManager.SOUND_SFX.SFX_BTN);
                SkipTutorial();
            });
            mSkipButton.gameObject.SetActive(false);
            mTapAnimation = mTutorialFade.transform.Find("TutorialTap").gameObject;
            var tapAnimationAnim = mTapAnimation.transform.GetChild(0);
            // The hand graphic bobs 50 units down and back every 0.5 seconds, looping forever.
            tapAnimationAnim.DOLocalMoveY(tapAnimationAnim.localPosition.y - 50, 0.5f).SetLoops(-1, LoopType.Yoyo);
            mFairyGroup = mTutorialFade.transform.GetChild(2);
        }

        /// <summary>
        /// Places the mask over a UI button, over a 2D collider converted to canvas space, or, with
        /// neither, leaves the area mask where it is and puts the hand 250 units below it. It then
        /// rebuilds the tap rect from the mask.
        /// </summary>
        private void UpdateMaskPosition(TutorialSubStep _step)
        {
            Button button = null;
            BoxCollider2D collider2D = null;
            if (mTargetObject != null)
            {
                button = mTargetObject.GetComponentInChildren<Button>();
                collider2D = mTargetObject.GetComponentInChildren<BoxCollider2D>();
            }

            Vector3 position = Vector3.zero;
            Vector2 size = Vector2.zero;

            mMask.gameObject.SetActive(true);
            mTapAnimation.SetActive(_step.show_hand);
            if (button != null)
            {
                position = button.transform.position;
                var rect = button.GetComponent<RectTransform>().rect;
                // The highlight is 20% larger than the button, so a 200x80 button gets a 240x96
                // mask.
                size = rect.size * 1.2f;
                position.x += rect.center.x;
                position.y += rect.center.y;
                mMask.GetComponent<RectTransform>().position = position;
                mMask.GetComponent<RectTransform>().sizeDelta = size;
                mTapAnimation.transform.position = position;
            }
            else if (collider2D != null)
            {
                position = WorldToUICanvasPos(collider2D.transform.position + new Vector3(
                                                    collider2D.offset.x * collider2D.transform.lossyScale.x,
                                                    collider2D.offset.y * collider2D.transform.lossyScale.y,
                                                    0));
                // The collider size, scaled by lossyScale, is mapped with the same
                // world-to-viewport-to-canvas formula used for positions.
                size = WorldToUICanvasSize(new Vector2(collider2D.size.x * collider2D.transform.lossyScale.x,
                                            collider2D.size.y * collider2D.transform.lossyScale.y));
                mMask.GetComponent<RectTransform>().localPosition = position;
                mMask.GetComponent<RectTransform>().sizeDelta = size;
                mTapAnimation.transform.localPosition = position;
            }
            else
            {
                position = mMask.localPosition;
                mTapAnimation.transform.localPosition = position - new Vector3(0, 250);

            }
            mCanvasTouchRect = mMask.rect;
            mCanvasTouchRect.center = mMask.localPosition;
        }

        int mTapCounter;
        int mNeededTap;
        void OnTouch(Vector3 touchPos)
        {
            // Touch callbacks are indexed by step, and a missing or short array simply skips the
            // callback.
            if (mCurrentTutorial != null && mCurrentTutorial.OnTouchTutorialCallback != null && mCurrentTutorial.OnTouchTutorialCallback.Length > mTutorialStep
                && mCurrentTutorial.OnTouchTutorialCallback[mTutorialStep] != null)
            {
                mCurrentTutorial.OnTouchTutorialCallback[mTutorialStep](touchPos);
            }
            mTapCounter++;
            // With needed_tap at 0 or 1, the first counted tap finishes the step.
            if (mTapCounter >= mNeededTap && mCanContinue == false)
            {
                mCanContinue = true;
            }
        }

        #region Publics
        public RectTransform CanvasTransform;

        public void TriggerTutorial(int _id, Action _onStart = null, Action _onDone = null, Action<Vector3>[] _onTouch = null)
        {
            // A tutorial already running or already queued is ignored. Completion is not checked
            // here, so callers use IsCompleteTutorial for that.
            if (mCurrentTutorial != null && mCurrentTutorial.ID == _id)
            {
                return;
            }
            if (Array.Exists(mWaitingTutorialQueue.ToArray(), x => x.ID == _id))
            {
                return;
            }
            mWaitingTutorialQueue.Enqueue(new Tutorial(_id, _onStart, _onDone, _onTouch));
        }

        public bool IsCompleteTutorial(int id)
        {
            return Save != null && Save.CompleteTutorialIDs.Contains(id);
        }

        public bool IsCompleteTutorialStep(int id, int step)
        {
            // This is only true while that tutorial is running, so it turns false again when the
            // tutorial ends.
            return IsOnTutorial(id) && mTutorialStep > step;
        }

        public void RegisterTutorialListener(int id, ETutorialEventTrigger trigger)
        {

        }

        public void ForceDoneTutorial(int id)
        {
            // Marks the tutorial as complete without adding a duplicate; a run already in progress
            // is not stopped.
            if (!Save.CompleteTutorialIDs.Contains(id))
            {
                Save.CompleteTutorialIDs.Add(id);
            }
        }

        private Action OnDoneTutorial;
        private class Tutorial
        {
            public int ID;
            public Action OnStartTutorialCallback;
            public Action OnDoneTutorialCallback;
            public Action<Vector3>[] OnTouchTutorialCallback;

            public Tutorial(int _id, Action _onStart, Action _onDone, Action<Vector3>[] _onTouch)
            {
                ID = _id;
                OnStartTutorialCallback = _onStart;
                OnDoneTutorialCallback = _onDone;
                OnTouchTutorialCallback = _onTouch;
            }
        }

        /// <summary>
        /// Skipping clears popups, records the tutorial as complete, quits it and calls the stored
        /// done callback. The coroutine then sees mCurrentTutorial as null and exits.
        /// </summary>
        private void SkipTutorial()
        {
            if (mCurrentTutorial == null)
            {
                return;
            }
            PopupManager.instance.PopAllPopup();
            Save.CompleteTutorialIDs.Add(mCurrentTutorial.ID);
            QuitTutorial(mCurrentTutorial.ID);
            OnDoneTutorial?.Invoke();
        }

        public Vector2 WorldToUICanvasPos(Vector3 _pos)
        {
            // Viewport 0..1 is mapped onto canvas units centred on the middle. For example,
            // viewport (0.75, 0.5) on a 1080x1920 canvas gives (270, 0).
            Vector3 vec = Camera.main.WorldToViewportPoint(_pos);
            return new Vector2((vec.x - 0.5f) * CanvasTransform.sizeDelta.x, (vec.y - 0.5f) * CanvasTransform.sizeDelta.y);
        }

        public Vector2 WorldToUICanvasSize(Vector2 _size)
        {
            Vector3 vec = Camera.main.WorldToViewportPoint(_size);
            return new Vector2((vec.x - 0.5f) * CanvasTransform.sizeDelta.x, (vec.y - 0.5f) * CanvasTransform.sizeDelta.y);
        }

        public Vector2 ViewportToUICanvasPos(Vector2 _pos)
        {
            // Uses the same centred mapping as WorldToUICanvasPos, starting from viewport
            // fractions.
            return new Vector2((_pos.x - 0.5f) * CanvasTransform.sizeDelta.x, (_pos.y - 0.5f) * CanvasTransform.sizeDelta.y);
        }
        #endregion
    }
}
