/*
 * Unit tests for the global messenger, the self-creating controller singleton and child
 * coroutines. Messenger tests register listeners on MessengerGlobal, broadcast to them, compare
 * the lines gathered in _heard and then unregister, because the registry is static and outlives
 * each test. For the same reason, and because Host holds a single scene, the assembly turns off
 * parallel test runs. The singleton and coroutine tests start from Host.Reset, build levels
 * through Host.RegisterLevel, load them and advance frames with Host.Step.
 */
using System.Collections;
using System.Collections.Generic;
using Oblanix.Entities.ExplicitActions.Movements;
using UnityEngine;
using valdetix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class FrameworkTests
    {
        /// <summary>
        /// Each listener adds a tagged line here. xUnit builds a new class instance for every test,
        /// so the list starts empty each time.
        /// </summary>
        readonly List<string> _heard = new List<string>();

        void HeardInt(int value) { _heard.Add("int " + value); }
        void HeardIntFloat(int value, float f) { _heard.Add("int,float " + value); }
        void HeardOtherKey(int value) { _heard.Add("other " + value); }

        [Fact]
        public void BroadcastReachesOnlyItsKeyAndSignature()
        {
            MessengerGlobal<int>.AddListener("T1_KEY", HeardInt);
            MessengerGlobal<int, float>.AddListener("T1_KEY", HeardIntFloat);
            MessengerGlobal<int>.AddListener("T1_OTHER", HeardOtherKey);

            MessengerGlobal<int>.Broadcast("T1_KEY", 1);
            MessengerGlobal<int, float>.Broadcast("T1_KEY", 2, 0f);
            // The same key with a long argument matches neither listener's signature, so this
            // broadcast adds nothing.
            MessengerGlobal<long>.Broadcast("T1_KEY", 3);

            Assert.Equal(new[] { "int 1", "int,float 2" }, _heard);
            // The listeners are removed because the static registry would otherwise keep them for
            // the rest of the run.
            MessengerGlobal<int>.RemoveListener("T1_KEY", HeardInt);
            MessengerGlobal<int, float>.RemoveListener("T1_KEY", HeardIntFloat);
            MessengerGlobal<int>.RemoveListener("T1_OTHER", HeardOtherKey);
        }

        [Fact]
        public void ADelegateBuiltAnewRemovesTheListener()
        {
            MessengerGlobal<int>.AddListener("T2_KEY", new Callback<int>(HeardInt));
            // A newly built delegate for the same method and instance compares equal to the one
            // that was added, so the removal works without keeping the original, and the broadcast
            // then reaches no one.
            MessengerGlobal<int>.RemoveListener("T2_KEY", new Callback<int>(HeardInt));
            MessengerGlobal<int>.Broadcast("T2_KEY", 1);
            Assert.Empty(_heard);
        }

        void RemovesItself(int value)
        {
            _heard.Add("self " + value);
            // Removing itself mid-broadcast must not throw and must not skip HeardInt, which was
            // added after it. The second broadcast reaches HeardInt alone: "self 1", "int 1", "int
            // 2".
            MessengerGlobal<int>.RemoveListener("T3_KEY", RemovesItself);
        }

        [Fact]
        public void AListenerMayRemoveItselfDuringABroadcast()
        {
            MessengerGlobal<int>.AddListener("T3_KEY", RemovesItself);
            MessengerGlobal<int>.AddListener("T3_KEY", HeardInt);
            MessengerGlobal<int>.Broadcast("T3_KEY", 1);
            MessengerGlobal<int>.Broadcast("T3_KEY", 2);
            Assert.Equal(new[] { "self 1", "int 1", "int 2" }, _heard);
            MessengerGlobal<int>.RemoveListener("T3_KEY", HeardInt);
        }

        [Fact]
        public void SingletonIsTheOneInTheLevelElseANewOneKeptAcrossLoads()
        {
            Host.Reset(null);
            TimeTriggeredMovementsCtrl placed = null;
            Host.RegisterLevel(0, () => placed = new GameObject("Placed").AddComponent<TimeTriggeredMovementsCtrl>());
            Host.RegisterLevel(1, () => new GameObject("Other"));
            Host.LoadLevel(0);
            Assert.Same(placed, TimeTriggeredMovementsCtrl.Instance);

            Application.LoadLevel(1);
            Host.Step();
            // Unity's bool conversion of an Object is false once it has been destroyed, so this
            // checks that the placed controller outlived the load of level 1.
            Assert.True(placed);
            Assert.Same(placed, TimeTriggeredMovementsCtrl.Instance);

            Host.Reset(null);
            Host.RegisterLevel(0, () => new GameObject("Empty"));
            Host.LoadLevel(0);
            TimeTriggeredMovementsCtrl made = TimeTriggeredMovementsCtrl.Instance;
            Assert.True(made);
            Assert.NotSame(placed, made);
        }

        IEnumerator Child(List<string> log)
        {
            log.Add("child starts");
            yield return null;
            yield return new WaitForSeconds(0.1f);
            log.Add("child ends");
        }

        IEnumerator Parent(MonoBehaviourExtend owner, List<string> log)
        {
            // The parent yields the child's coroutine, so its next line runs only after Child has
            // passed both of its waits.
            yield return owner.StartChildCoroutine(Child(log));
            log.Add("parent goes on at frame " + Time.frameCount);
        }

        [Fact]
        public void TheCallerOfAChildCoroutineGoesOnOnlyAfterTheChildEnds()
        {
            Host.Reset(null);
            var log = new List<string>();
            Host.RegisterLevel(0, () => new GameObject("Owner").AddComponent<MonoBehaviourExtend>());
            Host.LoadLevel(0);
            MonoBehaviourExtend owner = Object.FindObjectOfType<MonoBehaviourExtend>();
            owner.StartForkCoroutine(Parent(owner, log));
            for (int i = 0; i < 3; i++) Host.Step();
            // After three steps the child has started but is still waiting, and the parent has not
            // resumed.
            Assert.Equal(new[] { "child starts" }, log);
            for (int i = 0; i < 10; i++) Host.Step();
            Assert.Equal("child ends", log[1]);
            Assert.StartsWith("parent goes on", log[2]);
        }
    }
}
