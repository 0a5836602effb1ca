/*
 * Runs game actions through a pipeline on one controller, which is found in the scene by name.
 * Push forwards an action to PushAction, which either starts it at once or appends it to a queue.
 * ExecuteActionCoroutine runs the before, coroutine and after phases, and after each one it
 * notifies the subclass's ExecutedAction and the action's Listener. An action with UseCoroutine
 * marks the controller busy while it runs. When an action finishes, its prioritized follow-ups run
 * first; otherwise the next queued action starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace valdetix.Ctrl
{
    public abstract class GameCtrl : MonoBehaviourExtend
    {
        public enum StartingSequence
        {
            BEFORE_INTERNAL_INIT = 0,
            AFTER_INTERNAL_INIT = 1,
            AFTER_STARTING_COROUTINE = 2,
        }

        public abstract class GCAction
        {
            /// <summary>
            /// This flag only has effect for actions without UseCoroutine. Such actions skip the
            /// queue and run alongside whatever is already running.
            /// </summary>
            public bool ExecuteImmediately = false;

            /// <summary>
            /// When true, the DoActionCoroutine phase runs, and the controller counts as busy until
            /// the whole action ends.
            /// </summary>
            public bool UseCoroutine = false;

            public IGCListener Listener;
            private List<GCAction> _prioritizedActionsOnEnd;

            public delegate void OnCoroutineStartHandler(string name);
            public delegate void OnCoroutineEndHandler();
            /// <summary>
            /// The controller adds these handlers each time the action is executed. They fire just
            /// before and just after the coroutine phase, and the start handler receives the
            /// action's ToString().
            /// </summary>
            private event OnCoroutineStartHandler OnCoroutineStart;
            private event OnCoroutineEndHandler OnCoroutineEnd;

            /// <summary>
            /// The controller sets this to BEFORE_COROUTINE, then IN_COROUTINE (only for coroutine
            /// actions), then AFTER_COROUTINE, and finally END.
            /// </summary>
            private ProgressState _progressState = ProgressState.START;

            public void SetOnCoroutineStartHandler(OnCoroutineStartHandler handler)
            {
                OnCoroutineStart += handler;
            }

            public void SetOnCoroutineEndHandler(OnCoroutineEndHandler handler)
            {
                OnCoroutineEnd += handler;
            }

            /// <summary>
            /// Result is passed to Listener after every phase. A subclass sets it in the phase that
            /// produces the outcome, and the listener can receive the same value up to three times.
            /// </summary>
            public GCResult Result { get; protected set; }

            public void AddPrioritizedActionOnEnd(GCAction action)
            {
                if (_prioritizedActionsOnEnd == null)
                    _prioritizedActionsOnEnd = new List<GCAction>();

                _prioritizedActionsOnEnd.Add(action);
            }

            public List<GCAction> GetPrioritizedActionsOnEnd()
            {
                return _prioritizedActionsOnEnd;
            }

            public void ProcessOnCoroutineStart()
            {
                if (OnCoroutineStart != null)
                    OnCoroutineStart(ToString());
            }

            public void ProcessOnCoroutineEnd()
            {
                if (OnCoroutineEnd != null)
                    OnCoroutineEnd();
            }

            public ProgressState Progress { get { return _progressState; } }

            public enum ProgressState
            {
                START = 0,
                BEFORE_COROUTINE,
                IN_COROUTINE,
                AFTER_COROUTINE,
                END,
            }

            public virtual GCResult DoActionBeforeCoroutine(GameCtrl controller) { return null; }

            public virtual IEnumerator DoActionCoroutine(GameCtrl controller)
            {
                yield break;
            }

            public virtual GCResult DoActionAfterCoroutine(GameCtrl controller) { return null; }

            public void SetActualExecuteOrder(ProgressState progress)
            {
                _progressState = progress;
            }
        }

        public abstract class GCResult { }

        public interface IGCListener 
        {
            void PerformResult(GCResult result);
        }

        /// <summary>
        /// The queue is created in Awake, so Push must not reach this controller before its Awake
        /// has run. It holds actions that are waiting for a running coroutine action or for actions
        /// queued ahead of them.
        /// </summary>
        private List<GCAction> _queue;

        public string RunningCoroutine { get { return _runningCoroutinedActionName; } }

        public bool IsReady { get { return _ready; } protected set { _ready = value; } }

        private bool _ready = false;

        protected abstract void InternalInit();

        protected abstract void ExecutedAction(GCAction action);

        protected abstract IEnumerator StartCoroutine();

        protected abstract void OnActionCoroutineStart(string name);

        protected abstract void OnActionCoroutineEnd();

        public int State { get { return _state; } }

        protected int _state = -1;
        protected int _previousState = -1;

        /// <summary>
        /// An empty string means no coroutine action is running.
        /// </summary>
        private string _runningCoroutinedActionName = string.Empty;

        public GCAction ActualAction { get; private set; }

        private static GameCtrl _gameCtrl = null;

        public static void Push(GCAction action)
        {
            // If no object named GameController exists, or it has no GameCtrl component, the
            // action is dropped without error. The lookup is tried again on the next Push.
            if (_gameCtrl == null)
            {
                GameObject go = GameObject.Find(valdetix.Config.EDITOR_PATH_GAMECONTROLLER);
                if (go)
                {
                    _gameCtrl = go.GetComponent<GameCtrl>();
                }
            }

            if (_gameCtrl)
            {
                _gameCtrl.PushAction(action);
            }
        }

        public GameObject InstantiateEntity(string EntityName, GameObject parent)
        {
            // Loads the prefab from Resources under Prefabs/Entities. The rename drops the (Clone)
            // suffix that Unity adds to instantiated copies.
            GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/Entities/" + EntityName));
            go.name = EntityName;
            go.transform.parent = parent.transform;
            go.transform.position = Vector3.zero;
            return go;
        }

        public void SetState(int state)
        {
            _previousState = _state;
            _state = state;
        }

        void Start()
        {
            MessengerGlobal<int>.Broadcast("COMMON_GAME_CONTROLLER_STARTED", (int)StartingSequence.BEFORE_INTERNAL_INIT);
            // Listeners of COMMON_GAME_CONTROLLER_STARTED receive 0 just before the subclass
            // initialises and 1 just after. The startup coroutine is then launched without waiting
            // for it to finish.
            InternalInit();
            MessengerGlobal<int>.Broadcast("COMMON_GAME_CONTROLLER_STARTED", (int)StartingSequence.AFTER_INTERNAL_INIT);
            StartForkCoroutine(StartCoroutine());
        }

        private void PushAction(GCAction action)
        {
            // Example: while a coroutine action is running, an immediate non-coroutine action
            // starts now, but any other action is queued. When nothing is running and the queue is
            // empty, any action starts now.
            if (action.ExecuteImmediately && !action.UseCoroutine)
            {
                StartForkCoroutine(ExecuteActionCoroutine(action));
            }
            else
            {
                if (_runningCoroutinedActionName == string.Empty && _queue.Count == 0)
                {
                    StartForkCoroutine(ExecuteActionCoroutine(action));
                }
                else
                {
                    _queue.Add(action);
                }
            }
        }

        void Awake()
        {
            _queue = new List<GCAction>();
        }

        IEnumerator ExecuteActionCoroutine(GCAction action)
        {
            if (action.UseCoroutine)
            {
                // The name is set before the before-phase, so actions pushed from inside that
                // phase are queued instead of started.
                _runningCoroutinedActionName = action.ToString();
            }

            ExecuteDoBeforeCoroutine(action);

            if (action.UseCoroutine)
            {
                action.SetOnCoroutineStartHandler(OnActionCoroutineStart);
                action.SetOnCoroutineEndHandler(OnActionCoroutineEnd);

                ActualAction = action;

                action.ProcessOnCoroutineStart();

                MessengerGlobal<GCAction>.Broadcast("COMMON_ACTION_COROUTINE_STARTED", action);

                yield return StartChildCoroutine(ExecuteDoCoroutine(action));

                MessengerGlobal<GCAction>.Broadcast("COMMON_ACTION_COROUTINE_ENDED", action);

                action.ProcessOnCoroutineEnd();

                ActualAction = null;
            }

            ExecuteDoAfterCoroutine(action);

            if (action.UseCoroutine)
            {
                // The name is cleared only after the after-phase, so actions pushed during that
                // phase are still queued and are then picked up below.
                _runningCoroutinedActionName = string.Empty;
            }

            action.SetActualExecuteOrder(GCAction.ProgressState.END);

            // Prioritized follow-ups run before the queue, one per completion; the first takes
            // the rest over and chains the next when it finishes.
            if (action.GetPrioritizedActionsOnEnd() != null && action.GetPrioritizedActionsOnEnd().Count > 0)
            {
                GCAction next = action.GetPrioritizedActionsOnEnd()[0];
                // Example: with follow-ups P1, P2 and P3, P1 starts with P2 and P3 appended to its
                // own list, so P2 runs when P1 ends and P3 runs after P2. Clearing this action's
                // list keeps the follow-ups from running twice if the same action is pushed again.
                for (int i = 1; i < action.GetPrioritizedActionsOnEnd().Count; i++) next.AddPrioritizedActionOnEnd(action.GetPrioritizedActionsOnEnd()[i]);
                StartForkCoroutine(ExecuteActionCoroutine(next));
                action.GetPrioritizedActionsOnEnd().Clear();
            }
            else
            {
                // Non-coroutine actions also reach this point, so an immediate action that
                // finishes while nothing is busy can start the next queued action.
                if (_queue.Count != 0 && _runningCoroutinedActionName == string.Empty)
                {
                    // Queued actions are removed from the queue when they start, so the finished
                    // action is usually not found and the index is -1. For example, with the queue
                    // [A, B], -1 selects A, which is removed and started, leaving [B].
                    int indexActual = _queue.FindIndex(delegate(GCAction x) { return x == action; });

                    if (indexActual < _queue.Count - 1)
                    {
                        GCAction nextAction = _queue[indexActual + 1];
                        _queue.RemoveAt(indexActual + 1);
                        StartForkCoroutine(ExecuteActionCoroutine(nextAction));
                    }
                }
            }

            yield break;
        }

        private void ExecuteDoBeforeCoroutine(GCAction action)
        {
            action.SetActualExecuteOrder(GCAction.ProgressState.BEFORE_COROUTINE);
            action.DoActionBeforeCoroutine(GetComponent<GameCtrl>());
            FinishExecutedActionEvent(action);
        }

        private IEnumerator ExecuteDoCoroutine(GCAction action)
        {
            action.SetActualExecuteOrder(GCAction.ProgressState.IN_COROUTINE);
            yield return StartChildCoroutine(action.DoActionCoroutine(GetComponent<GameCtrl>()));
            FinishExecutedActionEvent(action);
        }

        private void ExecuteDoAfterCoroutine(GCAction action)
        {
            action.SetActualExecuteOrder(GCAction.ProgressState.AFTER_COROUTINE);
            action.DoActionAfterCoroutine(GetComponent<GameCtrl>());
            FinishExecutedActionEvent(action);
        }

        private void FinishExecutedActionEvent(GCAction action)
        {
            // This runs after every phase, so ExecutedAction can read Progress to tell which phase
            // just ended.
            ExecutedAction(action);

            if (action.Listener != null)
                action.Listener.PerformResult(action.Result);
        }
    }
}
