/*
 * Moves a token toward a target point by a fixed step each frame until it is within a given
 * distance. Callers can poll InProgress to learn when the move has finished. On Awake, the token's
 * right axis is turned to match the forward axis of the main camera's parent.
 */
using UnityEngine;
using System.Collections;

public class ZombieTokenMovable : valdetix.MonoBehaviourExtend
{
    public bool InProgress { get; private set; }

    private Vector3 _destinationPos;
    private float _movementSpeed = 0.4f;

    public void SetDestinationPosition(Vector3 pos)
    {
        _destinationPos = pos;
    }
   
    public void StartMovement(Vector3 pos, float lerpFactor, float distanceDelta)
    {
        InProgress = true;
        _destinationPos = pos;

        StartForkCoroutine(
            MoveToDestinationCoroutine(lerpFactor, distanceDelta)
        );
    }

    void Awake()
    {
        InProgress = false;
        gameObject.transform.right = valdetix.Sys.Singleton<Common.GameSingleton>.Instance.MainCamera.transform.parent.transform.forward;
    }

    IEnumerator MoveToDestinationCoroutine(float lerpFactor, float distanceDelta)
    {
        while (Vector3.Distance(transform.position, _destinationPos) > distanceDelta)
        {
            // The step is 0.4 world units per frame and does not depend on frame time. Example:
            // from 2 units away with distanceDelta 0.5, the distance goes 1.6, 1.2, 0.8 and then
            // 0.4, so the loop stops after four frames.
            transform.position += Vector3.Normalize(_destinationPos - transform.position) * _movementSpeed;
            yield return null;
        }

        InProgress = false;
        yield break;
    }
}
