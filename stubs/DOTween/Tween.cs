// Stand-in for DOTween (DG.Tweening): tweens, their settings and DOTween.To/Kill, advanced by the
// stand-in engine's frame loop (Engine.TweenUpdate, scaled time). Only what the game calls.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    /// <summary>
    /// The stub has only these seven eases, while DOTween's Ease enum has many more (InOutQuad,
    /// OutBounce and others), so code using any other ease will not compile against it.
    /// </summary>
    public enum Ease { Linear, OutQuad, InBack, OutBack, OutCubic, OutExpo, OutSine }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360 }
    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Full3D, TopDown2D }

    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class Tween
    {
        internal Object mTarget;                // what Kill(target) matches; once destroyed the tween stops
        internal float mDuration, mDelay, mLookAhead;
        internal double mTime;
        internal int mLoops = 1;                // -1: forever
        internal LoopType mLoopType;
        internal Ease mEase = Ease.OutQuad;     // DOTween's default ease
        internal TweenCallback mOnComplete, mOnUpdate;
        internal Action mStartup;               // captures the start values
        internal Action<float> mApply;          // eased progress (+ loops done, for Incremental)
        internal bool mStarted, mDone;

        internal Tween() { }

        bool TargetGone => !ReferenceEquals(mTarget, null) && mTarget == null;

        // complete: jump to the end and call OnComplete first (not for infinite loops, like DOTween)
        public void Kill(bool complete = false)
        {
            if (mDone) return;
            mDone = true;
            if (!complete || mLoops < 0 || TargetGone) return;
            if (!mStarted)
            {
                mStarted = true;
                mStartup?.Invoke();
            }
            Apply(mLoops - 1, 1);
            mOnUpdate?.Invoke();
            mOnComplete?.Invoke();
        }

        internal void Step(float dt)
        {
            if (TargetGone) { mDone = true; return; }
            if (!mStarted)
            {
                mDelay -= dt;
                if (mDelay > 0) return;
                dt = -mDelay;
                mStarted = true;
                mStartup?.Invoke();
            }
            mTime += dt;
            bool end = mLoops >= 0 && mTime >= (double)mDuration * mLoops;
            if (end || mDuration <= 0) Apply(Math.Max(mLoops, 1) - 1, 1);
            else
            {
                double n = mTime / mDuration;
                int k = (int)Math.Floor(n);
                Apply(k, (float)(n - k));
            }
            mOnUpdate?.Invoke();
            if (mDone || !end) return;
            mDone = true;
            mOnComplete?.Invoke();
        }

        void Apply(int loop, float f)
        {
            float e = Eased(mEase, mLoopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - f : f);
            mApply(mLoopType == LoopType.Incremental ? loop + e : e);
        }

        static float Eased(Ease ease, float t)
        {
            if (t <= 0) return 0;
            if (t >= 1) return 1;
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
                case Ease.OutCubic: t = 1 - t; return 1 - t * t * t;
                case Ease.OutExpo: return 1 - (float)Math.Pow(2, -10 * t);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                default: return t * (2 - t);
            }
        }
    }

    public class Tweener : Tween
    {
        internal Tweener() { }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.mEase = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.mDelay = delay; return t; }
        /// <summary>
        /// The stub only stores the value and nothing reads mLookAhead, whereas DOTween's path
        /// tweens use it to turn the target to face a point ahead on the path.
        /// </summary>
        public static T SetLookAt<T>(this T t, float lookAhead) where T : Tween { t.mLookAhead = lookAhead; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.mOnComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.mOnUpdate = action; return t; }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.mLoops = loops < 0 ? -1 : Math.Max(loops, 1);
            t.mLoopType = loopType;
            return t;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> sTweens = new List<Tween>();

        static DOTween() { Engine.TweenUpdate += Update; }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Float(null, duration, () => getter(), x => setter(x), endValue);
        }

        // kills every tween of that target
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            var mine = sTweens.FindAll(t => !t.mDone && ReferenceEquals(t.mTarget, targetOrId));
            foreach (var t in mine) t.Kill(complete);
            return mine.Count;
        }

        // each tween steps on its own: an exception stops that tween only and is rethrown to the frame loop
        static void Update(float deltaTime, float unscaledDeltaTime)
        {
            List<ExceptionDispatchInfo> errors = null;
            foreach (var t in sTweens.ToArray())
            {
                if (t.mDone) continue;
                try
                {
                    t.Step(deltaTime);
                }
                catch (Exception e)
                {
                    t.mDone = true;
                    (errors ??= new List<ExceptionDispatchInfo>()).Add(ExceptionDispatchInfo.Capture(e));
                }
            }
            sTweens.RemoveAll(t => t.mDone);
            if (errors == null) return;
            if (errors.Count == 1) errors[0].Throw();
            throw new AggregateException(errors.ConvertAll(e => e.SourceException));
        }

        internal static Tweener New(Object target, float duration, Action startup, Action<float> apply)
        {
            var t = new Tweener { mTarget = target, mDuration = duration, mStartup = startup, mApply = apply };
            sTweens.Add(t);
            return t;
        }

        internal static Tweener Float(Object target, float duration, Func<float> get, Action<float> set, float end)
        {
            float from = 0;
            return New(target, duration, () => from = get(), p => set(Lerp(from, end, p)));
        }

        internal static Tweener Vec(Object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end)
        {
            Vector3 from = default;
            return New(target, duration, () => from = get(), p => set(Lerp(from, end, p)));
        }

        internal static Tweener Col(Object target, float duration, Func<Color> get, Action<Color> set, Color end)
        {
            Color from = default;
            return New(target, duration, () => from = get(), p => set(Lerp(from, end, p)));
        }

        // a + (b - a) * p, landing exactly on b at the end
        internal static float Lerp(float a, float b, float p) => p == 1 ? b : a + (b - a) * p;
        internal static Vector3 Lerp(Vector3 a, Vector3 b, float p) => new Vector3(Lerp(a.x, b.x, p), Lerp(a.y, b.y, p), Lerp(a.z, b.z, p));
        static Color Lerp(Color a, Color b, float p) => new Color(Lerp(a.r, b.r, p), Lerp(a.g, b.g, p), Lerp(a.b, b.b, p), Lerp(a.a, b.a, p));
    }
}
