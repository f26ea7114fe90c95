/*
 * Holds canvas-wide UI references and converts between viewport and canvas-local coordinates using
 * the canvas RectTransform size. It also fades a full-screen FX image with the tap power reported
 * by KnifeManager, subscribing in Start.
 */
using RalraLia;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class CanvasManager : SingletonMono<CanvasManager>
    {
        [SerializeField] private Material _GrayscaleMat;
        public Material GrayscaleMat => _GrayscaleMat;
        
        public Image FXImage;
        public GameObject EventSystem;
        public GameObject UpgradeFX;
        
        public Sprite AdsIcon;

        private RectTransform mRectTransform;
        public Vector2 GetUISize()
        {
            return mRectTransform.sizeDelta;
        }
        void Start()
        {
            mRectTransform = GetComponent<RectTransform>();
            SingletonMono<KnifeManager>.instance.EventTapPowerChanged += OnTapPowerChanged;
        }

        /// <summary>
        /// Moves the viewport origin to the canvas center. With a width of 1080, x = 1 maps to 540
        /// and x = 0.5 maps to 0. It reads the RectTransform directly, so it also works before
        /// Start caches it.
        /// </summary>
        public Vector3 ViewportToCanvasPoint(Vector3 vpPoint)
        {
            return new Vector3((vpPoint.x - 0.5f) * this.GetComponent<RectTransform>().sizeDelta.x, (vpPoint.y - 0.5f) * this.GetComponent<RectTransform>().sizeDelta.y, 0);
        }
        
        /// <summary>
        /// Divides by size times local scale and adds no 0.5 offset, so the result is relative to
        /// the canvas center.
        /// </summary>
        public Vector3 CanvasPointToViewport(Vector3 canvasPoint)
        {
            return new Vector3(canvasPoint.x / (mRectTransform.sizeDelta.x * mRectTransform.localScale.x), canvasPoint.y / (mRectTransform.sizeDelta.y * mRectTransform.localScale.y), 0);
        }
        
        /// <summary>
        /// Alpha is (p - 1) / 3: power 1 gives alpha 0 and power 4 gives alpha 1.
        /// </summary>
        private void OnTapPowerChanged(float p)
        {
            FXImage.DOKill();
            FXImage.DOFade((p - 1) / 3f, 0.3f);
        }

        /// <summary>
        /// Reads a member name from an anonymous object's ToString. new { Foo = 1 } prints "{ Foo =
        /// 1 }", which becomes "Foo". A null item gives an empty string.
        /// </summary>
        public static string GetParameterNameSlow<T>(T item) where T : class
        {
            if (item == null) return string.Empty;
            return item.ToString().TrimStart('{').TrimEnd('}').Split('=')[0].Trim();
        }
    }
}
