// Stand-in for DuloGames.UI.UIHighlightTransition: the highlight effect of a slot, switched on and off by enabling it (draws nothing).
using UnityEngine;

namespace DuloGames.UI
{
    public class UIHighlightTransition : MonoBehaviour
    {
    }
}
