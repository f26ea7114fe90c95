// Stand-in for DOTween (DG.Tweening): the shortcut extensions (DOMove, DOScale, DORotate, DOPath,
// DOShakePosition, DOAnchorPosX, DOFade, DOColor, DOKill) on the stand-in engine's components.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// The snapping argument is ignored in this stub, unlike DOTween, which rounds the tweened
        /// values to whole numbers when it is true; the same holds for DOLocalMoveY, DOAnchorPosX
        /// and DOShakePosition.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.Vec(target, duration, () => target.position, v => target.position = v, endValue);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Float(target, duration, () => target.localPosition.y,
                y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z), endValue);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Vec(target, duration, () => target.localScale, v => target.localScale = v, endValue);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return DOTween.Float(target, duration, () => target.localScale.y,
                y => target.localScale = new Vector3(target.localScale.x, y, target.localScale.z), endValue);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, endValue, duration, mode, false);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, endValue, duration, mode, true);
        }

        // euler angles interpolated numerically; Fast takes the short way round on each axis
        static Tweener Rotate(Transform target, Vector3 endValue, float duration, RotateMode mode, bool local)
        {
            // Any mode but Fast goes straight to endValue as absolute euler angles in this stub,
            // unlike DOTween, where WorldAxisAdd and LocalAxisAdd add endValue to the current
            // rotation.
            Vector3 from = default, to = endValue;
            return DOTween.New(target, duration, () =>
            {
                from = local ? target.localEulerAngles : target.eulerAngles;
                if (mode == RotateMode.Fast) to = from + new Vector3(Turn(from.x, endValue.x), Turn(from.y, endValue.y), Turn(from.z, endValue.z));
            }, p =>
            {
                var v = DOTween.Lerp(from, to, p);
                if (local) target.localEulerAngles = v;
                else target.eulerAngles = v;
            });
        }

        static float Turn(float from, float to) => ((to - from) % 360 + 540) % 360 - 180;

        // through the points from the current position; TopDown2D + SetLookAt turns the up axis the way it moves
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            Path curve = null;
            Tweener tween = null;
            tween = DOTween.New(target, duration, () =>
            {
                var points = new Vector3[path.Length + 1];
                points[0] = target.position;
                Array.Copy(path, 0, points, 1, path.Length);
                curve = new Path(points, pathType == PathType.CatmullRom ? Math.Max(resolution, 1) : 1);
            }, p =>
            {
                target.position = curve.At(p);
                float ahead = tween.mLookAhead;
                if (pathMode != PathMode.TopDown2D || ahead <= 0) return;
                float q = Math.Min(Math.Max(p, 0) + ahead, 1);
                var d = curve.At(q) - curve.At(q - ahead);
                if (d.sqrMagnitude > 1e-12f) target.rotation = Quaternion.Euler(0, 0, (float)(Math.Atan2(-d.x, d.y) * 180 / Math.PI));
            });
            return tween;
        }

        // random offsets in x and y, each turned away from the last, fading out; ends at the start position
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10,
            float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            Vector3 start = default;
            Vector3[] offsets = null;
            return DOTween.New(target, duration, () =>
            {
                start = target.position;
                int n = Math.Max(2, (int)(vibrato * duration));
                offsets = new Vector3[n + 1];
                float angle = UnityEngine.Random.Range(0f, 360f);
                for (int i = 1; i < n; i++)
                {
                    float s = fadeOut ? strength * (n - i) / n : strength;
                    angle += 180 + UnityEngine.Random.Range(-randomness, randomness);
                    double a = angle * Math.PI / 180;
                    offsets[i] = new Vector3((float)Math.Cos(a) * s, (float)Math.Sin(a) * s, 0);
                }
            }, p =>
            {
                if (p >= 1 || p <= 0) { target.position = start; return; }
                float x = p * (offsets.Length - 1);
                int i = (int)x;
                target.position = start + DOTween.Lerp(offsets[i], offsets[i + 1], x - i);
            }).SetEase(Ease.Linear);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Float(target, duration, () => target.anchoredPosition.x,
                x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return DOTween.Float(target, duration, () => target.color.a, a => target.color = Alpha(target.color, a), endValue);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return DOTween.Float(target, duration, () => target.color.a, a => target.color = Alpha(target.color, a), endValue);
        }

        static Color Alpha(Color c, float a) => new Color(c.r, c.g, c.b, a);

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return DOTween.Col(target, duration, () => target.color, c => target.color = c, endValue);
        }

        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            return DOTween.Col(target, duration, () => target.color, c => target.color = c, endValue);
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);
    }

    // a polyline or Catmull-Rom curve through the points, walked at constant speed (by sampled length)
    sealed class Path
    {
        readonly Vector3[] mPoints;
        readonly int mSteps;
        readonly float[] mLength;

        internal Path(Vector3[] points, int stepsPerSegment)
        {
            mPoints = points;
            mSteps = stepsPerSegment;
            mLength = new float[(points.Length - 1) * mSteps + 1];
            for (int i = 1; i < mLength.Length; i++)
            {
                mLength[i] = mLength[i - 1] + (Eval((float)i / mSteps) - Eval((float)(i - 1) / mSteps)).magnitude;
            }
        }

        Vector3 Eval(float u)
        {
            int s = Math.Min((int)u, mPoints.Length - 2);
            float t = u - s;
            Vector3 a = mPoints[s], b = mPoints[s + 1];
            if (mSteps == 1) return a + (b - a) * t;
            Vector3 p0 = mPoints[Math.Max(s - 1, 0)], p3 = mPoints[Math.Min(s + 2, mPoints.Length - 1)];
            return 0.5f * (2 * a + (b - p0) * t + (2 * p0 - 5 * a + 4 * b - p3) * (t * t) + (3 * a - p0 - 3 * b + p3) * (t * t * t));
        }

        internal Vector3 At(float p)
        {
            float total = mLength[mLength.Length - 1];
            if (p >= 1 || total <= 0) return mPoints[mPoints.Length - 1];
            if (p <= 0) return mPoints[0];
            float d = p * total;
            int i = 0;
            while (i < mLength.Length - 2 && mLength[i + 1] <= d) i++;
            float seg = mLength[i + 1] - mLength[i];
            return Eval((i + (seg > 0 ? Math.Min((d - mLength[i]) / seg, 1) : 0)) / mSteps);
        }
    }
}
