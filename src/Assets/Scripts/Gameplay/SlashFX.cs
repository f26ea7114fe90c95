using UnityEngine;
using RalraLia;

namespace Idle_Knife
{
    public class SlashFX : MonoBehaviour
    {
        public ParticleSystem[] Particles;
        public ParticleSystem[] ChangeColorParticles;

        /// <summary>
        /// Places a slash effect. Splash particles are hidden when a coconut is hit; otherwise they
        /// are turned, tinted and sometimes enlarged. It then recolors the other particles, rotates
        /// the object and destroys it after two seconds.
        /// </summary>
        public void Init(Color fxColor, float startRotation, bool isHitCoconut, Color splashColor)
        {
            for (int i = 0; i < Particles.Length; i++)
            {
                if (isHitCoconut)
                {
                    Particles[i].gameObject.SetActive(false);
                }
                else
                {
                    var main = Particles[i].main;
                    // Both branches of the ternary add 0, so the angle is 130 minus startRotation
                    // in degrees; for example, 40 gives 90°, about 1.571 radians.
                    main.startRotation = (130F - startRotation + (startRotation <= 180 ? 0 : 0)) * Mathf.Deg2Rad;
                    main.startColor = splashColor;
                    // Any splash color other than white scales the size range by 1.5, so 0.2 to
                    // 0.4 becomes 0.3 to 0.6.
                    if (splashColor != Color.white)
                    {
                        main.startSize = new ParticleSystem.MinMaxCurve(main.startSize.constantMin * 1.5F,
                                                                        main.startSize.constantMax * 1.5F);
                    }
                }
            }
            for (int i = 0; i < ChangeColorParticles.Length; i++)
            {
                var main = ChangeColorParticles[i].main;
                // Keeps each system's own alpha and takes only the RGB from fxColor.
                fxColor.a = main.startColor.color.a;
                main.startColor = fxColor;
            }
            // Adding 390 is the same as adding 30 modulo 360, so a startRotation of 40 gives 430,
            // which shows as 70.
            transform.localEulerAngles = new Vector3(0, 0, startRotation + 210 + 180);
            Destroy(gameObject, 2F);
        }
    }
}
