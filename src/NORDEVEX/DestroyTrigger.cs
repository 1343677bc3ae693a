/*
 * Destroys its own GameObject whenever another component calls DestroyNow.
 */
using UnityEngine;

namespace NORDEVEX
{
    public class DestroyTrigger : MonoBehaviour
    {
        public void DestroyNow()
        {
            Destroy(gameObject);
        }
    }
}
