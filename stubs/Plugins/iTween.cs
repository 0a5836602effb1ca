// Stand-in for the iTween plug-in: MoveTo along a path or to a position with an ease, run by a
// component on the moved object in scaled time, then "oncomplete"; Pause and Resume per object.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeInSine,
        easeOutSine,
        easeInOutSine,
        easeInQuad,
        easeOutQuad,
        easeInOutQuad,
        easeInCubic,
        easeOutCubic,
        easeInOutCubic,
    }

    // The points in world space, the first where the move starts.
    private Vector3[] _points;
    private EaseType _easeType;
    private float _time;
    private float _elapsed;
    private string _onComplete;
    private bool _paused;
    private bool _finished;

    // Key, value pairs, as the callers write them.
    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        if (args.Length % 2 != 0)
            Debug.LogError("iTween.Hash needs key, value pairs; the last key has no value");
        for (int i = 0; i + 1 < args.Length; i += 2)
            table[args[i]] = args[i + 1];
        return table;
    }

    // "path" (Vector3[], world positions) or "position" (Vector3); "easetype" (EaseType or its
    // name, linear when missing); "time" in seconds (1 when missing); "oncomplete", a method name
    // sent to the target when the move ends. A move already running on the target stops.
    public static void MoveTo(GameObject target, Hashtable args)
    {
        Vector3 from = target.transform.position;
        Vector3[] points;
        if (args["path"] is Vector3[] path && path.Length > 0)
        {
            // A path that does not start where the object is gets a first leg from there.
            bool fromHere = path[0] == from;
            points = new Vector3[fromHere ? path.Length : path.Length + 1];
            points[0] = from;
            Array.Copy(path, fromHere ? 1 : 0, points, 1, fromHere ? path.Length - 1 : path.Length);
        }
        else if (args["position"] is Vector3 position)
        {
            points = new Vector3[] { from, position };
        }
        else
        {
            Debug.LogError("iTween.MoveTo on " + target.name + " needs a \"path\" or a \"position\"");
            return;
        }

        EaseType easeType = EaseType.linear;
        object ease = args["easetype"];
        if (ease is EaseType e)
            easeType = e;
        else if (ease is string name && !Enum.TryParse(name, out easeType))
            Debug.LogError("iTween has no ease type " + name);

        foreach (iTween running in target.GetComponents<iTween>())
            if (!running._finished)
                running.Stop();

        iTween tween = target.AddComponent<iTween>();
        tween._points = points;
        tween._easeType = easeType;
        tween._time = args["time"] != null ? Convert.ToSingle(args["time"]) : 1f;
        tween._onComplete = args["oncomplete"] as string;
    }

    // Every move on the target holds until Resume, and then goes on from where it was.
    public static void Pause(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
            tween._paused = true;
    }

    public static void Resume(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
            tween._paused = false;
    }

    private void Stop()
    {
        _finished = true;
        Destroy(this);
    }

    private void Update()
    {
        if (_finished || _paused)
            return;
        if (_points == null)
        {
            // A copy made by Instantiate has no move of its own.
            Stop();
            return;
        }

        _elapsed += Time.deltaTime;
        if (_elapsed < _time)
        {
            transform.position = PointAt(Ease(_easeType, _elapsed / _time));
            return;
        }

        // The receiver may start another move at once; this one is already out of its way.
        Stop();
        transform.position = _points[_points.Length - 1];
        if (!string.IsNullOrEmpty(_onComplete))
            gameObject.SendMessage(_onComplete, SendMessageOptions.DontRequireReceiver);
    }

    // The legs of the path take equal shares of the eased progress.
    private Vector3 PointAt(float progress)
    {
        int legs = _points.Length - 1;
        if (legs == 0)
            return _points[0];
        float along = Mathf.Clamp01(progress) * legs;
        int leg = Mathf.Min(Mathf.FloorToInt(along), legs - 1);
        return Vector3.Lerp(_points[leg], _points[leg + 1], along - leg);
    }

    private static float Ease(EaseType type, float t)
    {
        switch (type)
        {
            case EaseType.easeInSine:
                return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case EaseType.easeOutSine:
                return Mathf.Sin(t * Mathf.PI / 2f);
            case EaseType.easeInOutSine:
                return (1f - Mathf.Cos(t * Mathf.PI)) / 2f;
            case EaseType.easeInQuad:
                return t * t;
            case EaseType.easeOutQuad:
                return 1f - (1f - t) * (1f - t);
            case EaseType.easeInOutQuad:
                return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(2f - 2f * t, 2f) / 2f;
            case EaseType.easeInCubic:
                return t * t * t;
            case EaseType.easeOutCubic:
                return 1f - Mathf.Pow(1f - t, 3f);
            case EaseType.easeInOutCubic:
                return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(2f - 2f * t, 3f) / 2f;
            default:
                return t;
        }
    }
}
