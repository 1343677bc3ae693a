// Stand-in for Rewired.ReInput: the input manager's entry, handing out one Player per id.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        private static readonly PlayerHelper _players = new PlayerHelper();

        static ReInput()
        {
            EngineLoop.Resetting += _players.Clear;
            EngineLoop.LateTick += _players.ReleaseButtons;
        }

        public static PlayerHelper players => _players;

        public sealed class PlayerHelper
        {
            private readonly Dictionary<int, Player> _byId = new Dictionary<int, Player>();

            /// <summary>The player with this id; the same object on every call.</summary>
            public Player GetPlayer(int playerId)
            {
                if (!_byId.TryGetValue(playerId, out var player))
                {
                    player = new Player(playerId);
                    _byId[playerId] = player;
                }
                return player;
            }

            internal void Clear() => _byId.Clear();

            /// <summary>At the end of each frame every button pressed in it is up again.</summary>
            internal void ReleaseButtons()
            {
                foreach (var player in _byId.Values)
                {
                    player.ReleaseButtons();
                }
            }
        }
    }
}
