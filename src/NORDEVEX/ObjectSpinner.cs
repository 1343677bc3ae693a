/*
 * Spins its object about the world Y axis at SpinSpeed degrees per second.
 */
using UnityEngine;

namespace NORDEVEX
{
    public class ObjectSpinner : MonoBehaviour
    {

        [SerializeField]
        private float spinSpeed = 5;

        public float SpinSpeed
        {
            get
            {
                return spinSpeed;
            }
            set
            {
                spinSpeed = value;
            }
        }

        private void Update()
        {
            Vector3 angle = transform.rotation.eulerAngles;
            // Scaling by deltaTime keeps the speed independent of frame rate. For example, at
            // speed 5 and 0.02 s per frame, each frame adds 0.1 degrees.
            angle.y += spinSpeed * Time.deltaTime;
            transform.rotation = Quaternion.Euler(angle);
        }
    }
}
