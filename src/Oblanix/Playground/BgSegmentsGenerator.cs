/*
 * Spawns random background segments as children of this object, one per BG_GENERATE_NEXT_SEGMENT
 * request. The listener is added in Awake, and Start creates the first segment at its prefab
 * position. Each later segment is placed after the one that asked for it.
 */
using System;
using System.Collections.Generic;
using valdetix.Sys;
using UnityEngine;

namespace Oblanix.Playground
{
    public class BgSegmentsGenerator : valdetix.MonoBehaviourExtend
    {
        [SerializeField]
        private List<BgSegment> _availableSegments;
        private List<BgSegment> _aliveSegments;

        [SerializeField]
        private int _maxAliveSegments = 3;

        private void Awake()
        {
            MessengerGlobal<BgSegment>.AddListener("BG_GENERATE_NEXT_SEGMENT", GenerateSegment);
        }

        void Start()
        {
            GenerateSegment(null);
        }
        private void OnDestroy()
        {
            MessengerGlobal<BgSegment>.RemoveListener("BG_GENERATE_NEXT_SEGMENT", GenerateSegment);
        }

        private void GenerateSegment(BgSegment previousBgSegment)
        {
            // Integer Random.Range excludes the upper bound, so every index can be chosen; an
            // empty list throws here.
            GameObject toGenerate = Instantiate(_availableSegments[UnityEngine.Random.Range(0, _availableSegments.Count)].gameObject);
            BgSegment bgSegment = toGenerate.GetComponent<BgSegment>();
            toGenerate.transform.parent = this.gameObject.transform;

            if (previousBgSegment == null) return;
            
            // New x is the previous local x plus its end point's local x plus the size of the new
            // start point's x. For example, 10 + 20 + |-5| = 35, which puts a start point at -5 on
            // the previous end at 30.
            float deltaX = previousBgSegment.EndObj.transform.localPosition.x;
            deltaX += Mathf.Abs(bgSegment.StartObj.transform.localPosition.x);

            toGenerate.transform.forward = previousBgSegment.transform.forward;
            toGenerate.transform.localPosition = new Vector3(previousBgSegment.gameObject.transform.localPosition.x + deltaX,
                previousBgSegment.gameObject.transform.localPosition.y,
                previousBgSegment.gameObject.transform.localPosition.z);
        }
    }
}
