// Stand-in for Rewired.Data.ControllerDataFiles: the data asset of controller definitions that a controller map points to.
using UnityEngine;

namespace Rewired.Data
{
    public class ControllerDataFiles : ScriptableObject
    {
    }
}
