/*
 * Drives a game session from text commands. Execute splits a line into a verb and an argument,
 * then maps it onto waits, simulated touches, swipes, button clicks, key presses, pause changes or
 * text reports. Every advance goes through Frame, which steps Host once, possibly with an input
 * action, and collects the sounds and triggers Host hands back into lists. Screen prints those
 * lists and then clears them. Touch commands share one order: set the touch and mouse state, run a
 * frame that sends pointer events to the target found then, set the ending touch, and release in a
 * last frame that resets the input. Once Ended is set, by quit or by a quit request seen after a
 * frame, Execute ignores every command and Wait stops early.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Plays the engine's part for the game: loads the levels, runs frames at 60 a second, turns
    /// commands into touches, clicks and keys, and prints what the player sees and hears.
    /// </summary>
    public class GameHost
    {
        /// <summary>
        /// Size of the character grid that Screen draws; Picture scales viewport coordinates onto
        /// it, so viewport x 0.5 lands in column 30 and viewport y 0.75 in row 4.
        /// </summary>
        public const int Columns = 60, Rows = 16;
        /// <summary>
        /// Panel types that count as covering the screen: while one exists, TouchTarget gives
        /// touches no target, and Reachable rejects buttons drawn beneath it.
        /// </summary>
        static readonly UIPanel.PanelType[] Overlays =
        {
            UIPanel.PanelType.PAUSE, UIPanel.PanelType.RESULT, UIPanel.PanelType.COLLECTION, UIPanel.PanelType.COLORS,
            UIPanel.PanelType.SETTINGS, UIPanel.PanelType.MESSAGE, UIPanel.PanelType.CONNECTING,
            UIPanel.PanelType.UNPAUSE_COUNTER, UIPanel.PanelType.GAME_OVER,
        };

        /// <summary>
        /// Sound and trigger names gathered over every frame since the last Screen call, which
        /// prints and then empties both lists.
        /// </summary>
        readonly List<string> _sounds = new List<string>(), _triggers = new List<string>();

        public bool Ended { get; private set; }

        /// <summary>
        /// Order matters: Host is reset with the prefs file first, levels are registered before the
        /// splash level is loaded, and the seed fixes UnityEngine.Random so repeated runs match;
        /// the optional file is passed to holdScores only when given.
        /// </summary>
        public GameHost(int seed, string prefsFile, string facebookFile = null)
        {
            Host.Reset(prefsFile);
            if (facebookFile != null) Prime31.FacebookAndroid.holdScores(facebookFile);
            Levels.Register();
            UnityEngine.Random.InitState(seed);
            Host.LoadLevel(Levels.Splash);
        }

        public string Execute(string line)
        {
            // A null separator array splits on any whitespace and RemoveEmptyEntries drops runs of
            // it, so "  click  UI/Play " gives ["click", "UI/Play"].
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // A blank line, or any line once the session has ended, returns empty output without
            // running a frame.
            if (words.Length == 0 || Ended) return string.Empty;
            // The remaining words are rejoined with single spaces so an argument may contain
            // spaces, though runs of spaces collapse: "click UI/A   B" gives "UI/A B"; with no
            // argument this is null.
            string arg = words.Length > 1 ? string.Join(" ", words.Skip(1)) : null;
            switch (words[0])
            {
                case "wait":
                    // Invariant culture makes "wait 0.5" parse the same under every locale; a
                    // missing argument is null, fails TryParse and yields the message.
                    if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) return "wait needs seconds\n";
                    Wait(seconds);
                    return string.Empty;
                case "tap": Tap(); return string.Empty;
                case "swipe": return Swipe(arg);
                case "click": return Click(arg);
                case "back":
                    // Escape is held for exactly one frame and then cleared, so the key does not
                    // stay down into later frames.
                    Host.PressKey(KeyCode.Escape);
                    Frame();
                    Host.ClearKeys();
                    return string.Empty;
                // Each pause change gets one frame so the game can react before the next command.
                case "suspend": Host.ApplicationPause(true); Frame(); return string.Empty;
                case "resume": Host.ApplicationPause(false); Frame(); return string.Empty;
                case "screen": return Screen();
                case "prefs": return Prefs();
                case "quit":
                    // Ended is set straight away here, with no frame run after Application.Quit.
                    Application.Quit();
                    Ended = true;
                    return string.Empty;
                default: return "unknown command: " + words[0] + "\n";
            }
        }

        public void Wait(float seconds)
        {
            // Seconds become a rounded frame count; if FrameTime is 1/60, 0.5 s is 30 frames, 0.01
            // s is 0.6 and rounds to 1 frame, and 0.008 s rounds to 0 frames.
            int frames = (int)Math.Round(seconds / Host.FrameTime);
            for (int i = 0; i < frames && !Ended; i++) Frame();
        }

        void Frame(Action input = null)
        {
            // The optional input action is passed to Host.Step, so pointer events are delivered
            // with the touch state already set for this frame.
            Host.Step(input);
            _sounds.AddRange(Host.TakeSounds());
            _triggers.AddRange(Host.TakeTriggers());
            // A quit requested from inside the game ends the session just as the quit command
            // does.
            if (Host.QuitRequested) Ended = true;
        }

        /// <summary>
        /// Taps and clicks all land here, and every PointerEventData uses it as pressPosition.
        /// </summary>
        static Vector2 Center { get { return new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f); } }

        static T Panel<T>() where T : UIPanel { return UnityEngine.Object.FindObjectOfType<T>(); }

        static bool OverlayShown()
        {
            // True when any UIPanel returned by FindObjectsOfType has a type listed in Overlays.
            return UnityEngine.Object.FindObjectsOfType(typeof(UIPanel)).Cast<UIPanel>().Any(p => Overlays.Contains(p.Type));
        }

        // Where a finger on the screen lands: the start button while it is shown, else the touch
        // area, unless a panel covers the screen.
        static EventTrigger TouchTarget()
        {
            // Outside the in-game level a touch reaches nothing; taps there only advance frames.
            if (Host.LoadedLevel != Levels.InGame) return null;
            TouchToStartUI start = Panel<TouchToStartUI>();
            // The start button wins even when an overlay is present, because overlays are checked
            // only after it.
            if (start != null) return start.GetComponentInChildren<EventTrigger>();
            if (OverlayShown()) return null;
            GameObject area = GameObject.Find("UI/TouchArea");
            return area == null ? null : area.GetComponent<EventTrigger>();
        }

        static PointerEventData Pointer(Vector2 position, Vector2 delta)
        {
            // pressPosition is always Center, even for a swipe whose position has moved away from
            // it.
            return new PointerEventData(EventSystem.current) { position = position, delta = delta, pressPosition = Center };
        }

        static void Touch(TouchPhase phase, Vector2 position, Vector2 delta)
        {
            // One finger, id 0 with tapCount 1; the mouse mirrors it: held unless the phase is
            // Ended, pressed this frame on Began, released this frame on Ended.
            Host.SetTouches(new UnityEngine.Touch { fingerId = 0, phase = phase, position = position, deltaPosition = delta, tapCount = 1 });
            Host.SetMouse(phase != TouchPhase.Ended, phase == TouchPhase.Began, phase == TouchPhase.Ended, position);
        }

        // The finger lifts in a frame of its own, after which the screen is untouched.
        void Release(Action up)
        {
            // The up action runs while the Ended touch is still set; afterwards touches are
            // emptied and the mouse is put back at Center with no button held, so the next command
            // starts from an untouched screen.
            Frame(up);
            Host.SetTouches();
            Host.SetMouse(false, false, false, Center);
        }

        // A finger lifted over a button presses it, whether or not it moved.
        static void Up(EventTrigger target, Vector2 position)
        {
            if (target == null) return;
            // OnPointerUp comes first; then a Button on the same object is clicked without
            // checking position, which is why a drag ending there still presses it.
            target.OnPointerUp(Pointer(position, Vector2.zero));
            Button button = target.GetComponent<Button>();
            if (button != null) button.OnPointerClick(Pointer(position, Vector2.zero));
        }

        public void Tap()
        {
            // The target is found once, in the press frame, and the same object later receives the
            // release even if the panels change in between.
            EventTrigger target = null;
            Touch(TouchPhase.Began, Center, Vector2.zero);
            Frame(() =>
            {
                target = TouchTarget();
                if (target != null) target.OnPointerDown(Pointer(Center, Vector2.zero));
            });
            Touch(TouchPhase.Ended, Center, Vector2.zero);
            Release(() => Up(target, Center));
        }

        // Press, drag a third of the screen height that way over a few frames, release; on the
        // shop's pages while the collection or colours panel is up.
        public string Swipe(string direction)
        {
            // Only these four words are accepted; a missing argument is null and falls to the
            // message.
            Vector2 way;
            switch (direction)
            {
                case "up": way = Vector2.up; break;
                case "down": way = Vector2.down; break;
                case "left": way = Vector2.left; break;
                case "right": way = Vector2.right; break;
                default: return "swipe needs up, down, left or right\n";
            }
            const int steps = 8;
            // A third of the screen height split over 8 steps, also for left and right; with a
            // height of 480, each step moves 20 pixels, 160 in total.
            Vector2 step = way * (UnityEngine.Screen.height / 3f / steps);
            ScrollRect pages = null;
            EventTrigger target = null;
            Vector2 position = Center;
            Touch(TouchPhase.Began, position, Vector2.zero);
            Frame(() =>
            {
                pages = ShownPages();
                // While the collection or colours panel is up, drags go to its ScrollRect and to
                // any EventTrigger on that same object; otherwise they go to the usual touch
                // target.
                target = pages != null ? pages.GetComponent<EventTrigger>() : TouchTarget();
                if (pages != null) pages.OnBeginDrag(Pointer(position, Vector2.zero));
                else if (target != null) target.OnPointerDown(Pointer(position, Vector2.zero));
            });
            // Each of the 8 frames moves the finger one step; the lambdas capture position itself,
            // so each event sees the value already advanced.
            for (int i = 0; i < steps; i++)
            {
                position += step;
                Touch(TouchPhase.Moved, position, step);
                Frame(() =>
                {
                    if (pages != null) pages.OnDrag(Pointer(position, step));
                    if (target != null) target.OnDrag(Pointer(position, step));
                });
            }
            Touch(TouchPhase.Ended, position, Vector2.zero);
            // Paged drags end with OnEndDrag; otherwise the release goes through Up at the final
            // position, so a swipe over a button still presses it.
            Release(() =>
            {
                if (pages != null) pages.OnEndDrag(Pointer(position, Vector2.zero));
                else Up(target, position);
            });
            return string.Empty;
        }

        static ScrollRect ShownPages()
        {
            // The collection panel is checked first; the cast gives both operands of ?? the type
            // UIPanel.
            UIPanel panel = (UIPanel)Panel<CollectionUI>() ?? Panel<ColorsUI>();
            return panel == null ? null : panel.GetComponentInChildren<ScrollRect>();
        }

        // Presses the button at that path, as a finger would: not one that a shown panel covers.
        public string Click(string path)
        {
            // A missing argument or an object not found gives the message, with an empty path when
            // the argument was null.
            GameObject go = path == null ? null : GameObject.Find(path);
            Button button = go == null ? null : go.GetComponent<Button>();
            if (button == null || !Reachable(button)) return "no button to press at " + path + "\n";
            // The same press and release frames as a tap at Center, but the chosen button is
            // clicked directly, with no pointer down and no check of where it sits.
            Touch(TouchPhase.Began, Center, Vector2.zero);
            Frame();
            Touch(TouchPhase.Ended, Center, Vector2.zero);
            Release(() => button.OnPointerClick(Pointer(Center, Vector2.zero)));
            return string.Empty;
        }

        // Shown, pressable, and under no overlay panel drawn after it on the same canvas.
        static bool Reachable(Button button)
        {
            if (!button.isActiveAndEnabled || !button.interactable) return false;
            // The walk climbs to the ancestor that sits just below a root; for the path
            // UI/Pause/Panel/Button, top ends at UI/Pause and top.parent is UI.
            Transform top = button.transform;
            while (top.parent != null && top.parent.parent != null) top = top.parent;
            // When top has no parent, the button is itself a root and nothing can cover it.
            if (top.parent == null) return true;
            // The root's children in sibling order: a later sibling is drawn over an earlier one,
            // so only an overlay that is a direct child of the same root and comes after top hides
            // the button; a button inside the overlay itself has an equal index and stays
            // reachable.
            List<Transform> layers = top.parent.Cast<Transform>().ToList();
            return !UnityEngine.Object.FindObjectsOfType(typeof(UIPanel)).Cast<UIPanel>()
                .Any(p => Overlays.Contains(p.Type) && p.transform.parent == top.parent && layers.IndexOf(p.transform) > layers.IndexOf(top));
        }

        public static string PathOf(Transform t)
        {
            // Recurses up to the root and joins names with '/', giving paths of the form that
            // Click passes to GameObject.Find.
            return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        }

        // What the player sees and hears: the level, the main camera's picture, the texts, the
        // buttons that can be pressed, and what started playing since the last screen.
        public string Screen()
        {
            var sb = new StringBuilder();
            Camera camera = Camera.main;
            // The header is formatted with invariant culture so the time reads like "1.50" on
            // every machine.
            sb.AppendFormat(CultureInfo.InvariantCulture, "level {0}  time {1:0.00}  background {2}\n", Host.LoadedLevel, Time.timeSinceLevelLoad,
                camera == null ? "none" : camera.backgroundColor.ToString());
            char[,] picture = Picture(camera);
            sb.Append('+').Append('-', Columns).Append("+\n");
            for (int r = 0; r < Rows; r++)
            {
                sb.Append('|');
                for (int c = 0; c < Columns; c++) sb.Append(picture[r, c]);
                sb.Append("|\n");
            }
            sb.Append('+').Append('-', Columns).Append("+\n");
            // Only Text components that are active and enabled are listed, each under its full
            // path.
            foreach (Text text in Host.SceneObjects().SelectMany(go => go.GetComponents<Text>()).Where(t => t.isActiveAndEnabled))
                sb.Append("text ").Append(PathOf(text.transform)).Append(": ").Append(text.text).Append('\n');
            // Buttons pass the same Reachable test that Click applies, so each listed path is one
            // a click is meant to press.
            foreach (Button button in Host.SceneObjects().SelectMany(go => go.GetComponents<Button>()).Where(Reachable))
                sb.Append("button ").Append(PathOf(button.transform)).Append('\n');
            sb.Append("sounds: ").Append(string.Join(", ", _sounds)).Append('\n');
            sb.Append("triggers: ").Append(string.Join(", ", _triggers)).Append('\n');
            // Clearing here makes each report show only what started since the previous one.
            _sounds.Clear();
            _triggers.Clear();
            Audio.MusicCtrl music = UnityEngine.Object.FindObjectOfType<Audio.MusicCtrl>();
            // The music source is read from the controller's private _audioSource field through
            // Host.Get.
            AudioSource source = music == null ? null : Host.Get<AudioSource>(music, "_audioSource");
            if (source != null && source.clip != null)
                sb.AppendFormat(CultureInfo.InvariantCulture, "music: {0} at volume {1:0.00}{2}\n", source.clip.name, source.volume, source.isPlaying ? "" : " (stopped)");
            else
                sb.Append("music: none\n");
            // Lists the URLs that Host.TakeOpenedUrls returns.
            foreach (string url in Host.TakeOpenedUrls()) sb.Append("page opened: ").Append(url).Append('\n');
            return sb.ToString();
        }

        // Each object with an enabled renderer drawn as the first letter of its name where it
        // projects, nearer ones over farther ones, the player as @.
        static char[,] Picture(Camera camera)
        {
            // Every cell starts as a space, so with no camera the picture is blank.
            var picture = new char[Rows, Columns];
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Columns; c++) picture[r, c] = ' ';
            if (camera == null) return picture;
            var marks = new List<(float depth, int row, int col, char mark)>();
            foreach (GameObject go in Host.SceneObjects())
            {
                Renderer renderer = go.GetComponent<Renderer>();
                // Skipped: objects without an enabled renderer, inactive ones, and nameless ones,
                // since the mark is the name's first character.
                if (renderer == null || !renderer.enabled || !go.activeInHierarchy || go.name.Length == 0) continue;
                Vector3 v = camera.WorldToViewportPoint(go.transform.position);
                // The viewport bounds are half-open, so the row and column indices stay inside the
                // grid: x just below 1 gives column 59, never 60.
                if (v.z <= camera.nearClipPlane || v.x < 0 || v.x >= 1 || v.y < 0 || v.y >= 1) continue;
                bool player = go.GetComponentInParent<Oblanix.Entities.Characters.Character>() != null;
                // The row flips y, because viewport y grows upward; (0.5, 0.75) gives row 4,
                // column 30. The player gets depth -1, so it is written last and covers anything
                // in the same cell.
                marks.Add((player ? -1f : v.z, (int)((1 - v.y) * Rows), (int)(v.x * Columns), player ? '@' : go.name[0]));
            }
            // Farthest marks are written first and nearer ones overwrite them in shared cells.
            foreach (var m in marks.OrderByDescending(m => m.depth)) picture[m.row, m.col] = m.mark;
            return picture;
        }

        public static string Prefs()
        {
            var sb = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in Host.Prefs())
                sb.Append(pair.Key).Append(" = ").Append(Convert.ToString(pair.Value, CultureInfo.InvariantCulture)).Append('\n');
            return sb.ToString();
        }
    }
}
