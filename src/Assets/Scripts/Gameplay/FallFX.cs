/*
 * Moves a falling piece by hand each frame: it flies up and sideways, spins, slows down, and is
 * destroyed once it drops below y = -10.
 */
using UnityEngine;
using DG.Tweening;
namespace Idle_Knife
{
    public class FallFX : MonoBehaviour
    {

        private Vector3 mVelocity;

        private float mAngleVelocity;

        public void Init(Vector3 direction)
        {
            // Moves the object to the Default layer when the fall begins.
            gameObject.layer = LayerMask.NameToLayer("Default");
            mVelocity = direction;
            mAngleVelocity = 360;
            // Any vertical part of direction is dropped, so every piece starts by rising at 10
            // units per second.
            mVelocity.y = 10;
        }

        void Update()
        {
            // Gravity is doubled to 19.6. At 60 fps the first frame takes y from 10 to about 9.67,
            // and the damping on the next lines then brings it to about 9.51.
            mVelocity.y += -9.8F * Time.deltaTime * 2F;
            mVelocity.x = Mathf.Lerp(mVelocity.x, 0F, Time.deltaTime);
            mVelocity.y = Mathf.Lerp(mVelocity.y, 0F, Time.deltaTime);
            mAngleVelocity = Mathf.Lerp(mAngleVelocity, 0F, Time.deltaTime / 2F);
            transform.Translate(mVelocity * Time.deltaTime, Space.World);
            transform.Rotate(new Vector3(0, 0, mAngleVelocity * Time.deltaTime));

            if (transform.position.y <= -10F)
            {
                Destroy(gameObject);
            }

        }
    }
}
