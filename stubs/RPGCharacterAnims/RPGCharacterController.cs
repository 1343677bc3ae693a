// Stand-in for RPGCharacterAnims.RPGCharacterController: the character controller that the first-commit action handlers name.
using UnityEngine;

namespace RPGCharacterAnims
{
    public class RPGCharacterController : MonoBehaviour
    {
    }
}
