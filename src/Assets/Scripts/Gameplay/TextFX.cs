using UnityEngine;
using RalraLia;
using DG.Tweening;
namespace Idle_Knife
{
    /// <summary>
    /// A pooled floating label that sets its text, color and size, rises 1.2 units, and then
    /// returns itself to the pool.
    /// </summary>
    public class TextFX : PooledObject
    {

        private TextMesh mTextMesh;

        public void Init(string content, Vector3 startPos, Color color, int fontSize)
        {
            if (mTextMesh == null)
            {
                mTextMesh = GetComponent<TextMesh>();
            }
            mTextMesh.text = content;
            mTextMesh.color = color;
            mTextMesh.fontSize = fontSize;
            // Killing without completing drops the old tween's OnComplete, so a reused label is
            // not sent back to the pool partway through its new rise.
            DOTween.Kill(transform);
            transform.position = startPos;
            // White text takes 5 seconds to rise and any other color takes 1 second.
            transform.DOMove(startPos + new Vector3(0, 1.2F, 0), color == Color.white ? 5F : 1F).OnComplete(() =>
            {
                ReturnToPool();
            });

        }

    }
}
