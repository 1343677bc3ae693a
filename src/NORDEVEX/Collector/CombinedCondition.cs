using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.Collector
{
    /// <summary>
    /// A condition met when all of its child conditions are met at once.
    /// </summary>
    [CreateAssetMenu(menuName = "CollectorSystem/CombinedCondition")]
    public class CombinedCondition : Condition
    {
        public Condition[] childrenConditions;

        /// <summary>
        /// Every event type used by the children (and their children), each once.
        /// </summary>
        public override IEnumerable<CollectorEventType> UsedEventTypes
        {
            get
            {
                var result = new List<CollectorEventType>();
                if (childrenConditions == null)
                {
                    return result;
                }
                foreach (var child in childrenConditions)
                {
                    if (child == null)
                    {
                        continue;
                    }
                    foreach (var eventType in child.UsedEventTypes)
                    {
                        if (!result.Contains(eventType))
                        {
                            result.Add(eventType);
                        }
                    }
                }
                return result;
            }
        }
    }
}
