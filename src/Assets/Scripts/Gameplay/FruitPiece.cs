/*
 * A sliced fruit fragment that is thrown off and falls. Init sets its launch velocity from the
 * collider, Start moves the mesh pivot to the collider centre and then removes the collider, and
 * Update applies gravity, damping and spin until the piece falls below y = -10. Init reads the
 * collider that Start destroys, so Init must be called first.
 */
using UnityEngine;
using DG.Tweening;
namespace Idle_Knife
{
    public class FruitPiece : MonoBehaviour
    {
        private Vector3 mVelocity;

        private float mAngleVelocity;

        private Mesh mMesh;

        public void Init(Vector3 direction)
        {

            var center = GetComponent<PolygonCollider2D>().bounds.center;
            // Half the slice direction plus half the outward direction from the pivot to the
            // piece's centre, scaled by 7.5; a zero direction uses only the outward push at 27.5.
            mVelocity = (direction * 0.5F + (center - transform.position).normalized * 0.5F) * 7.5F;
            mAngleVelocity = 360;
            mVelocity.z = 0;
            if (direction == Vector3.zero)
            {
                mVelocity = (center - transform.position).normalized * 27.5F;
                mVelocity.z = 0;
            }
            if (mVelocity.y < 0)
            {
                mVelocity.y = -mVelocity.y;
            }
            // Overrides the earlier y values, so every piece starts rising at 7 and only x depends
            // on the direction.
            mVelocity.y = 7F;
        }

        private void Start()
        {
            var center = GetComponent<PolygonCollider2D>().bounds.center;
            var oldPos = transform.position;
            transform.position = center;
            var meshFilter = gameObject.GetComponent<MeshFilter>();
            var mesh = mMesh = meshFilter.mesh;
            var verticles = mesh.vertices;
            for (int i = 0; i < verticles.Length; i++)
            {
                // Shifts each vertex by the centre offset rotated into local space, so the mesh
                // stays where it was on screen while the transform now sits at its centre and
                // spins around it.
                verticles[i] = verticles[i] + (Quaternion.Euler(-transform.localEulerAngles) * (-(center - oldPos)));
            }
            mesh.vertices = verticles;
            mesh.RecalculateBounds();
            meshFilter.mesh = mesh;
            Destroy(GetComponent<PolygonCollider2D>());
        }

        private void OnDestroy()
        {
            // Reading meshFilter.mesh made a per-object copy, which has to be freed here.
            Destroy(mMesh);
        }
        void Update()
        {
            // Gravity of 19.6 units/s², then damping: at 60 fps a y speed of 7 becomes about 6.67
            // and then about 6.56 in one frame.
            mVelocity.y += -9.8F * Time.deltaTime * 2F;
            mVelocity.x = Mathf.Lerp(mVelocity.x, 0F, Time.deltaTime);
            mVelocity.y = Mathf.Lerp(mVelocity.y, 0F, Time.deltaTime);
            mAngleVelocity = Mathf.Lerp(mAngleVelocity, 0F, Time.deltaTime * 2F);
            transform.Translate(mVelocity * Time.deltaTime, Space.World);
            transform.Rotate(new Vector3(0, 0, mAngleVelocity * Time.deltaTime));

            if (transform.position.y <= -10F)
            {
                Destroy(gameObject);
            }


        }
    }
}
