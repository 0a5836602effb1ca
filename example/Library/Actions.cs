using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using valdetix.Ctrl;
using static Example.Build;
using static Example.Library.Scene;

namespace Example.Library
{
    /// <summary>
    /// The caller's game controller: says when it starts and when an action's coroutine starts
    /// and ends, and counts the steps it is told of.
    /// </summary>
    public class Director : GameCtrl
    {
        public int ExecutedSteps { get; private set; }

        protected override void InternalInit() { Say("frame " + Time.frameCount + ": controller InternalInit"); }

        protected override IEnumerator StartCoroutine()
        {
            yield return null;
            IsReady = true;
        }

        protected override void ExecutedAction(GCAction action) { ExecutedSteps++; }

        protected override void OnActionCoroutineStart(string name) { Say("frame " + Time.frameCount + ": " + name + " coroutine starts"); }

        protected override void OnActionCoroutineEnd() { Say("frame " + Time.frameCount + ": " + RunningCoroutine + " coroutine ends"); }
    }

    /// <summary>
    /// The caller's action: a coroutine of some frames (none: no coroutine step); each step leaves
    /// a result saying what it did.
    /// </summary>
    public class Step : GameCtrl.GCAction
    {
        readonly string _name;
        readonly int _frames;

        public Step(string name, int frames)
        {
            _name = name;
            _frames = frames;
            UseCoroutine = frames > 0;
            Listener = new ResultLog();
        }

        public override string ToString() { return _name; }

        public override GameCtrl.GCResult DoActionBeforeCoroutine(GameCtrl controller) { return Result = new Said(_name + " before"); }

        public override IEnumerator DoActionCoroutine(GameCtrl controller)
        {
            for (int i = 0; i < _frames; i++) yield return null;
            Result = new Said(_name + " coroutine, " + Count(_frames, "frame"));
        }

        public override GameCtrl.GCResult DoActionAfterCoroutine(GameCtrl controller) { return Result = new Said(_name + " after"); }
    }

    public class Said : GameCtrl.GCResult
    {
        public readonly string Text;
        public Said(string text) { Text = text; }
    }

    /// <summary>
    /// The caller's listener: says each result it receives.
    /// </summary>
    public class ResultLog : GameCtrl.IGCListener
    {
        public void PerformResult(GameCtrl.GCResult result) { Say("frame " + Time.frameCount + ": " + ((Said)result).Text); }
    }

    /// <summary>
    /// L3: actions pushed at once while the first runs.
    /// </summary>
    public static class ActionsJob
    {
        public static List<string> Run()
        {
            Director director = Open();
            var a = new Step("A", 2);
            a.AddPrioritizedActionOnEnd(new Step("P", 0));
            var d = new Step("D", 0) { ExecuteImmediately = true };
            Say("frame " + Time.frameCount + ": push A (2 frames, then P), B (1 frame), C, D (immediate); the listener says each result");
            GameCtrl.Push(a);
            GameCtrl.Push(new Step("B", 1));
            GameCtrl.Push(new Step("C", 0));
            GameCtrl.Push(d);
            Frames(5);
            Say("ExecutedAction told of " + director.ExecutedSteps + " steps, ready " + director.IsReady);
            return Done();
        }

        // The scene: the controller where GameCtrl.Push looks for it, after its first frame.
        public static Director Open()
        {
            Load(() => Node(valdetix.Config.EDITOR_PATH_GAMECONTROLLER).AddComponent<Director>());
            Frames(1);
            return Object.FindObjectOfType<Director>();
        }
    }
}
