/*
 * Recolors particle systems, then destroys its own object two seconds later.
 */
using UnityEngine;
using DG.Tweening;
namespace Idle_Knife
{
    public class BubbleFX : MonoBehaviour
    {
        public ParticleSystem[] ChangeColorParticles;


        public void Init(Color fxColor)
        {
            for (int i = 0; i < ChangeColorParticles.Length; i++)
            {
                var main = ChangeColorParticles[i].main;
                // fxColor is a local copy, so each pass overwrites its alpha with the current
                // system's alpha and keeps that system's transparency.
                fxColor.a = main.startColor.color.a;
                main.startColor = fxColor;
            }
            Destroy(gameObject, 2F);

        }
    }
}
