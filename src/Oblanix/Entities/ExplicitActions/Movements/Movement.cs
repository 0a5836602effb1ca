/*
 * Base for actions that play a queue of animation names on the Character in this object's
 * children. Process takes one name per call from the list chosen by GetAnimationsListForExecute,
 * broadcasts it as CHARACTER_ANIMATION_TRIGGER_FIRED and removes it. Once the list is empty, the
 * action is marked executed. Subclasses pick between the success and fail lists by overriding that
 * method.
 */
using System;
using System.Collections.Generic;
using Oblanix.Entities.Characters;
using UnityEngine;

namespace Oblanix.Entities.ExplicitActions.Movements
{
    public abstract class Movement : Action
    {
        [SerializeField]
        private List<string> _successAnimationsList;
        [SerializeField]
        private List<string> _failAnimationsList;

        #region Constructor

        protected Movement()
        {
        }
        
        #endregion

        // ===========================================================
        // Public Properties
        // ===========================================================
        public List<string> AnimationsForExecute
        {
            // Re-runs the virtual selector on every access and returns the stored list itself, so
            // RemoveAt in Process uses up the configured animations.
            get
            {
                return GetAnimationsListForExecute();
            }
        }

        protected List<string> SuccessAnimationsList
        {
            get
            {
                return _successAnimationsList;
            }
        }

        protected List<string> FailAnimationsList
        {
            get
            {
                return _failAnimationsList;
            }
        }

        // ===========================================================
        // PUBLIC METHODS
        // ===========================================================
        public override void Process()
        {
            // =======================================
            // Control if this action have been executed
            // =======================================
            if (Executed) return;
            // =======================================
            //  Control and execute 
            // =======================================
            if (AnimationsForExecute.Count > 0)
            {
                // =======================================
                // Access the target animator through the character
                // =======================================
                Character targetCharacter = GetComponentInChildren<Character>();
                // A list of n names takes n + 1 calls: n broadcasts, then one that only sets
                // Executed. For example, ["A","B"] sends A, then B, then finishes.
                string toPerformAnimation = AnimationsForExecute[0];

                MessengerGlobal<Character, string, bool>
                    .Broadcast("CHARACTER_ANIMATION_TRIGGER_FIRED", targetCharacter, toPerformAnimation, false);

                AnimationsForExecute.RemoveAt(0);
            }
            else
                Executed = true;
        }
        // ===========================================================
        // Protected Methodds
        // ===========================================================
        protected virtual List<string> GetAnimationsListForExecute()
        {
            // The default choice is the success list; TimeTriggeredMovement switches to the fail
            // list when its timing check fails.
            return _successAnimationsList;
        }
        // ===========================================================
        // Private Methods
        // ===========================================================
        private void Awake()
        {
            // Missing lists are replaced with empty ones, so Process and subclasses can read Count
            // without null checks.
            if (_successAnimationsList == null)
                _successAnimationsList = new List<string>();

            if (_failAnimationsList == null)
                _failAnimationsList = new List<string>();
        }


    }
}
