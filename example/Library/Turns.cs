/*
 * Drives the framework's turn controller through four moves and records what it reports. Build
 * gives it Ann with two moves a turn and Bob with one. Run hooks the player-changed handler and
 * COMMON_MOVE_PROCESSED, calls ProcessMove three times as is and once with the moves count set to
 * zero, then removes the message listener.
 */
using System.Collections.Generic;
using UnityEngine;
using valdetix.Common;
using static Example.Build;
using static Example.Library.Scene;

namespace Example.Library
{
    /// <summary>
    /// The caller's turn controller: the framework's, as it is.
    /// </summary>
    public class Turns : PlayersController
    {
    }

    /// <summary>
    /// L4: Ann has two moves a turn, Bob one.
    /// </summary>
    public static class TurnsJob
    {
        /// <summary>
        /// Set by Build on Load; Run and MoveProcessed read it.
        /// </summary>
        static Turns _turns;

        public static List<string> Run()
        {
            Load(Build);
            Frames(1);
            // Registered after Load, so it sits on the controller Build has just made.
            _turns.SetOnPlayerChangedHandler((previous, actual) => Say("turn passes from " + previous.Name + " to " + actual.Name));
            MessengerGlobal<bool>.AddListener("COMMON_MOVE_PROCESSED", MoveProcessed);
            Say(_turns.GetActualPlayer.Name + "'s turn, " + Count(_turns.GetActualPlayer.ActualMovesCount, "move"));
            for (int i = 0; i < 3; i++) Move(false);
            Move(true);
            MessengerGlobal<bool>.RemoveListener("COMMON_MOVE_PROCESSED", MoveProcessed);
            return Done();
        }

        static void Move(bool toZero)
        {
            Say(toZero ? "ProcessMove, the moves count set to zero" : "ProcessMove");
            _turns.ProcessMove(toZero);
        }

        static void MoveProcessed(bool changed)
        {
            PlayersController.Player actual = _turns.GetActualPlayer;
            Say("COMMON_MOVE_PROCESSED " + changed + ": " + actual.Name + " has " + Count(actual.ActualMovesCount, "move") + " left");
        }

        static void Build()
        {
            // Players is set as a list of two, Ann with id 1 and Bob with id 2, in that order.
            _turns = Add<Turns>(Node("PlayersController", Node("Common")), "Players", new List<PlayersController.Player> { Player("Ann", 1, 2), Player("Bob", 2, 1) });
        }

        static PlayersController.Player Player(string name, int id, int moves)
        {
            var player = new PlayersController.Player();
            // The player's fields are written directly: name, id, moves per turn and a white
            // colour.
            Set(player, "_name", name, "_id", id, "_maxMovesCount", moves, "_color", Color.white);
            return player;
        }
    }
}
