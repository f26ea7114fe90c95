/*
 * Repeats a button's click while the pointer is held on it, firing once each RateTime seconds.
 * Start adds event trigger entries: pointer down starts the hold and resets the timer, while
 * pointer up or exit ends it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
[RequireComponent(typeof(EventTrigger))]
public class HoldButton : MonoBehaviour
{
    public float RateTime = 0.15f;

    private bool mOnHold = false;
    private float mHoldingTime = 0;
    private void Start()
    {
        EventTrigger.Entry pointerUp = new EventTrigger.Entry();
        pointerUp.eventID = EventTriggerType.PointerUp;
        pointerUp.callback.AddListener(eventData =>
        {
            mOnHold = false;
        });
        GetComponent<EventTrigger>().triggers.Add(pointerUp);

        EventTrigger.Entry pointerExit = new EventTrigger.Entry();
        pointerExit.eventID = EventTriggerType.PointerExit;
        pointerExit.callback.AddListener(eventData =>
        {
            mOnHold = false;
        });
        GetComponent<EventTrigger>().triggers.Add(pointerExit);

        EventTrigger.Entry pointerDown = new EventTrigger.Entry();
        pointerDown.eventID = EventTriggerType.PointerDown;
        pointerDown.callback.AddListener(eventData =>
        {
            mOnHold = true;
            mHoldingTime = 0;
        });
        GetComponent<EventTrigger>().triggers.Add(pointerDown);
    }

    private void Update()
    {
        if (mOnHold == false)
        {
            return;
        }

        // Holding a non-interactable button fires nothing, and the timer does not advance
        // meanwhile.
        if (GetComponent<Button>().interactable == false)
        {
            return;
        }

        mHoldingTime += Time.deltaTime;
        if (mHoldingTime >= RateTime)
        {
            // Subtracting keeps leftover time, so with 0.15 and a 0.2 s frame the next click is
            // due after 0.1 s; at most one click fires per frame.
            mHoldingTime -= RateTime;
            GetComponent<Button>().onClick.Invoke();
        }
    }
}
