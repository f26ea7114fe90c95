/*
 * Chooses at drag start, from the first movement's direction, whether the whole gesture belongs to
 * this scroll or to OtherScrollRect, and sends that gesture's begin, drag and end events to the
 * same one. The choice is held in mPassToOther until OnEndDrag clears it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalraLia
{
    // A scroll inside a page of another scroll: sideways drags go to the other one
    public class SecondScrollRect : ScrollRect
    {
        public ScrollRect OtherScrollRect;

        private bool mPassToOther;

        public override void OnBeginDrag(PointerEventData eventData)
        {
            // Example: a first delta of (5, 3) goes to the other scroll; (3, 5) or a tie such as
            // (4, 4) stays here. With no OtherScrollRect every drag stays here.
            mPassToOther = OtherScrollRect != null && Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y);
            if (mPassToOther)
            {
                OtherScrollRect.OnBeginDrag(eventData);
            }
            else
            {
                base.OnBeginDrag(eventData);
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (mPassToOther)
            {
                OtherScrollRect.OnDrag(eventData);
            }
            else
            {
                base.OnDrag(eventData);
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (mPassToOther)
            {
                OtherScrollRect.OnEndDrag(eventData);
            }
            else
            {
                base.OnEndDrag(eventData);
            }
            mPassToOther = false;
        }
    }
}
