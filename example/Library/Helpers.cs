/*
 * Builds a small scene of a tilted camera, three posts, a scaled canvas with Config, two
 * camera-facing objects and three badges across the view, then logs what the helpers return and
 * where the components left their transforms after one frame. The scene objects sit in static
 * fields set by Build, so Run can read them once Load has run it.
 */
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;
using valdetix;
using valdetix.Utils;
using static Example.Build;
using static Example.Library.Scene;

namespace Example.Library
{
    /// <summary>
    /// L6: the small helpers, and the components that face the camera or shrink toward the
    /// screen's edges.
    /// </summary>
    public static class HelpersJob
    {
        /// <summary>
        /// Badge i is placed at ViewportXs[i]; Run relies on this shared index to label each scale.
        /// </summary>
        static readonly float[] ViewportXs = { 0.25f, 0.5f, 1f };

        static Camera _camera;
        static List<Transform> _posts;
        static Transform _billboard, _billboarding;
        static List<HalfScreenScale> _badges;

        public static List<string> Run()
        {
            Load(Build);
            Frames(1);
            Say("Tools.Round(3.14159, 2) = " + N(Tools.Round(3.14159f, 2)));
            Say("Tools.KConversion: " + string.Join(", ", new[] { 999, 1250, 12980 }.Select(v => v + " -> \"" + Tools.KConversion(v) + "\"")));
            Say(Listed(new List<string> { "a", "b", "c" }, 7));
            // An empty list with index 0 shows how null results print as "(none)".
            Say(Listed(new List<string>(), 0));
            // The posts stand at x 0, 3 and 6, so this point is 0.4 from Post1 and 2.6 from Post0.
            var point = new Vector3(2.6f, 0, 0);
            Transform nearest = Tools.FindNearestTransform(point, _posts);
            Say("Tools.FindNearestTransform(" + point + ") = " + nearest.name + " at " + nearest.position);
            Say("Config.Instance.ScaleFactor " + N(Config.Instance.ScaleFactor) + ", the UI canvas's");
            Say("camera at " + _camera.transform.position + " facing " + _camera.transform.forward);
            Say("Billboard faces " + _billboard.forward);
            Say("Billboarding 5 units ahead at " + _billboarding.position + " faces " + _billboarding.forward);
            Say("HalfScreenScale at viewport x " + string.Join(", ", _badges.Select((b, i) => N(ViewportXs[i]) + ": scale " + N(b.transform.localScale.x))));
            return Done();
        }

        static string Listed(List<string> list, int past)
        {
            // Maps a null result to "(none)" so that empty lookups still print.
            string Shown(string s) { return s ?? "(none)"; }
            return "Containers of [" + string.Join(", ", list) + "]: First " + Shown(Containers.First<string, List<string>>(list))
                + ", Last " + Shown(Containers.Last<string, List<string>>(list))
                + ", AtOrLast(1) " + Shown(Containers.AtOrLast<string, List<string>>(list, 1))
                + ", AtOrLast(" + past + ") " + Shown(Containers.AtOrLast<string, List<string>>(list, past));
        }

        static void Build()
        {
            GameObject eye = Node("Main Camera", null, new Vector3(0, 2, -10));
            // Tilted down by 20 degrees and turned 30 degrees, so the facing directions logged
            // later are not axis-aligned.
            eye.transform.rotation = Quaternion.Euler(20, 30, 0);
            eye.tag = "MainCamera";
            _camera = eye.AddComponent<Camera>();

            _posts = Enumerable.Range(0, 3).Select(i => Node("Post" + i, null, new Vector3(3 * i, 0, 0)).transform).ToList();

            GameObject canvas = Node("Canvas");
            // The 1.5 set here is what Config.Instance.ScaleFactor is logged against.
            canvas.AddComponent<Canvas>().scaleFactor = 1.5f;
            Add<Config>(Node("Config"), "_UICanvas", canvas.GetComponent<Canvas>());

            _billboard = Node("Billboard", null, new Vector3(1, 0, 0)).AddComponent<Billboard>().transform;
            _billboarding = Add<Billboarding>(Node("Billboarding"), "_camera", _camera, "_distance", 5f).transform;

            // Each badge sits 10 units in front of the camera at mid height, one at the left
            // quarter, one at the centre and one at the right edge of the view.
            _badges = ViewportXs.Select(x => Add<HalfScreenScale>(Node("Badge", null, _camera.ViewportToWorldPoint(new Vector3(x, 0.5f, 10))), "_cam", _camera)).ToList();
        }
    }
}
