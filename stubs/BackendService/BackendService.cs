// Stand-in for the game's run-record server client (NORDEVEX.BackendService): the runs sent are kept in memory; there is no network.
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    public class BackendService : MonoBehaviour
    {
        private static readonly List<RunData> _sentRuns = new List<RunData>();

        static BackendService() => EngineLoop.Resetting += () => _sentRuns.Clear();

        /// <summary>The runs sent to the server, oldest first.</summary>
        internal static IReadOnlyList<RunData> SentRuns => _sentRuns;

        public static void SaveRun(RunData data) => _sentRuns.Add(data);
    }
}
