/*
 * Forwards pointer events on this UI object to KnifeManager.instance with the pointer's screen
 * position. A press first calls OnTouch with false, then OnPointerDown. A drag passes only the new
 * position, and a release passes nothing.
 */
using RalraLia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class TouchBox : SingletonMono<TouchBox>, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        public void OnPointerDown(PointerEventData e)
        {
            KnifeManager.instance.OnTouch(e.position, false);
            KnifeManager.instance.OnPointerDown(e.position);
        }

        public void OnPointerUp(PointerEventData e)
        {
            KnifeManager.instance.OnPointerUp();
        }

        public void OnDrag(PointerEventData e)
        {
            KnifeManager.instance.OnDrag(e.position);
        }
    }
}
