using System;

namespace Oblanix.Entities.ExplicitActions
{
    /// <summary>
    /// > Represents an action to be made by an Entity. This is a must to derive an action from this class.
    /// </summary>
    public abstract class Action : valdetix.MonoBehaviourExtend
    {
        /// <summary>
        /// Set at most once per instance; subclasses rely on it to turn later Process calls into
        /// no-ops.
        /// </summary>
        private bool _executed;

        /// <summary>
        /// Initializes a new instance of the <see cref="Oblanix.Entities.ExplicitActions.Action"/> class.
        /// </summary>
        protected Action()
        {
        }

        /// <summary>
        /// Indicates if the Action was executed.
        /// </summary>
        /// <value>The action was executed.</value>
        public bool Executed
        {
            get
            {
                return _executed;
            }

            protected set
            {
                _executed = value;
            }
        }

        /// <summary>
        /// Process this instance.
        /// </summary>
        public virtual void Process()
        {   
            // If this action has been executed, just stop
            if (_executed)
                return;
           
            // The base version marks the action done on its first call, so a subclass that calls
            // base.Process ends after a single step.
            _executed = true;
        }
    }
}
