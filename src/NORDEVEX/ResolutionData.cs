using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The inventory screen layouts per screen shape.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/ResolutionData")]
    public class ResolutionData : ScriptableObject
    {
        [SerializeField] private List<ResolutionDefinition> definitions = new List<ResolutionDefinition>();

        /// <summary>
        /// The layout of the given shape; the Normal one (or the first) when the shape has none.
        /// </summary>
        public ResolutionDefinition GetResolutionData(ResolutionMode mode)
        {
            var definition = definitions.Find(x => x != null && x.resolutionMode == mode);
            if (definition == null)
            {
                definition = definitions.Find(x => x != null && x.resolutionMode == ResolutionMode.Normal);
            }
            if (definition == null && definitions.Count > 0)
            {
                definition = definitions[0];
            }
            return definition;
        }
    }
}
