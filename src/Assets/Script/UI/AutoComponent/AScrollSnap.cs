/*
 * Snaps a horizontally scrolling ScrollRect to one of its content's children when a drag ends. The
 * first OnDrag of each gesture records the content's x offset and the nearest active child.
 * OnEndDrag then either keeps the newly nearest child or, if that child has not changed but the
 * drag went far enough, steps to the next or previous active child. ScrollTo tweens the content
 * with DOTween and, only when the tween completes, stores the index and raises
 * EventSnapIndexChanged. Start queues the first scroll to StartingIndex through a coroutine.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections;

[DisallowMultipleComponent]
public class AScrollSnap : ScrollRect
{
    /// <summary>
    /// Percent of the average active child's width that a drag must cover to step to a neighbour.
    /// For example, with content width 1000, 4 active children and a value of 5, the threshold is
    /// 1000*5/100/4 = 12.5 units.
    /// </summary>
    public float TriggerPercent = 5f;
    public Action<int> EventSnapIndexChanged;
    public int StartingIndex;

    private bool mOnDrag;
    private Tweener mMoveTween;
    private float mBeginOffset;
    private int mLastIndex;

    protected override void Start()
    {
        base.Start();
        // The call goes through a coroutine with zero delay, so the first snap starts after a
        // yield instead of inside Start.
        StartCoroutine(CRScrollTo(0, StartingIndex, 0));
    }

    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);
        // OnDrag fires on every pointer move, so this flag keeps the start offset and index from
        // the first call of the gesture; OnEndDrag clears it.
        if (mOnDrag)
        {
            return;
        }
        if (mMoveTween != null)
        {
            // A snap tween that is still running would fight the finger, so it is stopped before
            // the drag takes over.
            mMoveTween.Kill();
        }
        mBeginOffset = content.anchoredPosition.x;
        mLastIndex = GetCurrentIndex();
        mOnDrag = true;
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        float endOffset = content.anchoredPosition.x;
        int index = GetCurrentIndex();
        // The threshold step only applies when the drag did not already move the nearest child;
        // otherwise the newly nearest child is used as it is.
        if (index == mLastIndex)
        {
            if (Mathf.Abs(endOffset - mBeginOffset) > content.sizeDelta.x * TriggerPercent / 100 / GetChildCount(content, false))
            {
                // A smaller x means the content moved left, which brings later children into view,
                // so the index goes up and skips inactive children.
                if (endOffset < mBeginOffset)
                {
                    do
                    {
                        index++;
                    } while (index < content.childCount && content.GetChild(index).gameObject.activeSelf == false);
                }
                else if (endOffset > mBeginOffset)
                {
                    do
                    {
                        // This loop stops at index 0 whether or not child 0 is active.
                        index--;
                    } while (index > 0 && content.GetChild(index).gameObject.activeSelf == false);
                }
                // The increasing loop can run one past the last child, so the index is pulled back
                // into the valid child range.
                index = Mathf.Clamp(index, 0, content.childCount - 1);
            }
        }
        ScrollTo(index);
        mOnDrag = false;
    }

    private int GetCurrentIndex()
    {
        int index = 0;
        float offset = float.MaxValue;

        for (int i = 0; i < content.childCount; i++)
        {
            Transform child = content.GetChild(i);
            if (child.gameObject.activeSelf == false)
            {
                continue;
            }
            // A child's distance is its left edge (offsetMin.x) shifted by the content offset. The
            // strict comparison below keeps the lower index on ties, and the method returns 0 when
            // no child is active.
            float distance = Mathf.Abs(content.GetChild(i).GetComponent<RectTransform>().offsetMin.x + content.anchoredPosition.x);

            if (distance < offset)
            {
                offset = distance;
                index = i;
            }
        }
        return index;
    }

    public void ScrollTo(int index, float time = 0.3f)
    {
        if (mMoveTween != null)
        {
            mMoveTween.Kill();
        }
        int cacheIndex = index;
        RectTransform container = content.GetChild(index).GetComponent<RectTransform>();
        // The first child's left edge serves as the reference, so the target child lands where
        // child 0 sits when the content is at x = 0. For example, if child 0 has offsetMin.x 20
        // and child 2 has 420, the content tweens to x = -400.
        RectTransform paddingtransform = content.GetChild(0).GetComponent<RectTransform>();
        mMoveTween = content.DOAnchorPosX(-container.offsetMin.x + paddingtransform.offsetMin.x, time).OnComplete(() =>
        {
            // These updates run only on completion. A tween killed by a new drag or another
            // ScrollTo leaves mLastIndex unchanged and fires no event.
            mMoveTween = null;
            mLastIndex = cacheIndex;
            EventSnapIndexChanged?.Invoke(mLastIndex);
        });
    }

    private IEnumerator CRScrollTo(float delay, int index, float time = 0.3f)
    {
        yield return new WaitForSeconds(delay);
        ScrollTo(index, time);
    }

    public static int GetChildCount(Transform trans, bool includeInactive)
    {
        if (includeInactive)
        {
            return trans.childCount;
        }
        else
        {
            int count = 0;
            for (int i = 0; i < trans.childCount; i++)
            {
                if (trans.GetChild(i).gameObject.activeSelf)
                {
                    count++;
                }
            }
            return count;
        }
    }
}
