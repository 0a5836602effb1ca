/*
 * Tracks whose turn it is among a list of players and counts moves per turn. Each ProcessMove
 * spends one of the current player's moves. When the moves run out, or the caller forces zero, the
 * turn passes to the next player in list order, wrapping to the first. Every call broadcasts
 * COMMON_MOVE_PROCESSED with whether the turn changed, and then, on a change, calls the registered
 * handlers with the previous and the new player. Start must have run before ProcessMove, because
 * Start picks the first player and fills every move count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace valdetix.Common
{
    public abstract class PlayersController : MonoBehaviourExtend
    {
        public delegate void OnPlayerChangedHandler(Player previous, Player actual);
        event OnPlayerChangedHandler OnPlayerChanged;

        [Serializable]
        public class Player
        {
            [SerializeField]
            private string _name;

            [SerializeField]
            private int _id;

            [SerializeField]
            private int _maxMovesCount;

            [SerializeField]
            private Color _color;

            private int _actualMovesCount;

            public string Name { get { return _name; } }

            public int Id { get { return _id; } }

            public Color GetColor { get { return _color; } } 

            public int MaxMovesCount { get { return _maxMovesCount; } }

            public int ActualMovesCount { get { return _actualMovesCount; } }

            public void Init()
            {
                ReinitActualMovesCount();
            }

            /// <summary>
            /// Returns FALSE when movements count is done.
            /// </summary>
            public bool ProcessMove(bool movesCountToZero)
            {
                // With a maximum of 3, successive calls leave 2 and then 1 and return true. The
                // third call reaches 0, refills to 3 and returns false. A maximum of 0 returns
                // false on every call.
                if (movesCountToZero)
                    _actualMovesCount = 0;

                if (_actualMovesCount > 0)
                    _actualMovesCount -= 1;

                if (_actualMovesCount == 0)
                {
                    ReinitActualMovesCount();

                    return false;
                }

                return true;
            }

            public void ReinitActualMovesCount()
            {
                _actualMovesCount = _maxMovesCount;
			}
        }

        public List<Player> Players;

        private Player _actualPlayer;

        public void SetOnPlayerChangedHandler(OnPlayerChangedHandler handler)
        {
            OnPlayerChanged += handler;
        }

        public Player GetActualPlayer { get { return _actualPlayer; } }
        
        public void ProcessMove(bool movesCountToZero)
        {
            int actualId = IndexOfActualPlayer();

            bool changed = false;
            Player prevPlayer = null;
            if (!_actualPlayer.ProcessMove(movesCountToZero))
            {
                actualId += 1;
                if (actualId >= Players.Count)
                    actualId = 0;

                prevPlayer = _actualPlayer;
                _actualPlayer = Players[actualId];
                changed = true;
            }

            MessengerGlobal<bool>.Broadcast("COMMON_MOVE_PROCESSED", changed);

            if (changed && OnPlayerChanged != null)
                OnPlayerChanged(prevPlayer, _actualPlayer);
        }

        public Player GetPlayer(int playerId)
        {
            return Players.Find(delegate(Player x) { return x.Id == playerId; });
        }

        private void Start()
        {
            if (Players.Count == 0)
            {
                // A player created here has Id 0 and a maximum of 0 moves, so every ProcessMove
                // passes the turn straight back to it.
                CreateDefaultPlayer();
            }

            _actualPlayer = Players[0];

            InitAllPlayers();
        }

        private void CreateDefaultPlayer()
        {
            Players.Add(new Player());
        }

        private void InitAllPlayers()
        {
            for (int i = 0; i < Players.Count; ++i)
            {
                Players[i].Init();
            }
        }

        private int IndexOfActualPlayer()
        {
            // Players are matched by Id, so if Ids repeat, the first match wins. If no player
            // matches, the result is -1, which ProcessMove turns into 0, giving the turn to the
            // first player.
            return Players.FindIndex(delegate(Player item) { return item.Id == _actualPlayer.Id; });
        }
    }
}
