/*
 * Builds the two levels out of the game's components and the shared prefabs, filling serialized
 * fields by name through Build.Add so that path and field lookups find what the scenes would hold.
 * Register has to run before any level loads: it makes the prefabs and binds each level number to
 * its builder through Host.RegisterLevel. The splash level holds a timed splash controller and the
 * music controller. The in-game level adds sound effects, the player from resources, the segment
 * generator, camera, light, themes, background and a pause listener, then hands the light to
 * Ui.Build.
 */
using System.Collections.Generic;
using Colors;
using Common;
using Oblanix.Bg;
using Oblanix.Common;
using Oblanix.Playground;
using UI;
using UI.Collection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The two levels, built from the game's real components: what the code looks up by path or
    /// through serialized fields, wired as the scenes would hold it.
    /// </summary>
    static class Levels
    {
        /// <summary>
        /// GameHost compares Host.LoadedLevel with InGame to decide whether touches reach anything.
        /// </summary>
        public const int Splash = 0;
        public const int InGame = 1;

        // Behind the track, its pieces chained along the way the track starts.
        public static readonly Vector3 BackgroundPlace = new Vector3(-14f, 0f, 0f);
        /// <summary>
        /// Applied as the background's world rotation, turned -90 degrees around the vertical axis.
        /// </summary>
        public static readonly Quaternion BackgroundTurn = Quaternion.Euler(0f, -90f, 0f);

        public static void Register()
        {
            // Prefabs must exist before BuildInGame runs, because it reads their lists and
            // materials.
            Prefabs.MakeAll();
            Host.RegisterLevel(Splash, BuildSplash);
            Host.RegisterLevel(InGame, BuildInGame);
        }

        static void BuildSplash()
        {
            Add<UI.SplashCtrl>(Node("Splash"), "_duration", 1f);
            GameObject music = Node("Music");
            // Looping, and silent until something raises the volume.
            AudioSource source = music.AudioSourceWith(loop: true);
            // The scene's source holds the normal clip, not playing until StartGame plays it.
            source.clip = AudioClip.Create("Music", 90f);
            Add<Audio.MusicCtrl>(music,
                "_soundClipNormal", source.clip,
                "_soundClipZombie", AudioClip.Create("MusicZombie", 60f),
                "_audioSource", source);
        }

        /// <summary>
        /// Every source made here starts at volume 0.
        /// </summary>
        static AudioSource AudioSourceWith(this GameObject go, bool loop)
        {
            AudioSource source = go.AddComponent<AudioSource>();
            source.loop = loop;
            source.volume = 0f;
            return source;
        }

        static void BuildInGame()
        {
            GameObject audio = Node("Audio");
            GameObject sfx = Node("Sfx", audio);
            var clips = new List<AudioClip>();
            // One clip per public field of SfxClips, named by the field's string value; a name
            // ending in "_", such as "hit_", becomes "hit_0", and repeated names yield a single
            // clip.
            foreach (System.Reflection.FieldInfo f in typeof(Audio.SfxClips).GetFields())
            {
                var name = (string)f.GetValue(null);
                if (name.EndsWith("_")) name += "0";
                if (!clips.Exists(c => c.name == name)) clips.Add(AudioClip.Create(name, 0.5f));
            }
            // Four plain sources as children of Sfx.
            for (int i = 0; i < 4; i++) Node("Source" + i, sfx).AddComponent<AudioSource>();
            Add<Audio.SfxCtrl>(sfx, "_clips", clips);

            GameObject characters = Node("Characters", Node("GObjects"));
            // Instantiate appends "(Clone)" to the name, so the name is set back to the model
            // name.
            var player = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Entities/Characters/" + GameSingleton.DEFAULT_CHARACTER_MODEL));
            player.name = GameSingleton.DEFAULT_CHARACTER_MODEL;
            player.transform.SetParent(characters.transform, false);
            player.transform.localPosition = new Vector3(0, 0.5f, 0);

            GameObject segments = Node("Segments", Node("Playground"));
            // Copies of the prefab lists, so the generator does not hold the Prefabs collections
            // themselves.
            Add<Playground.Segments.SegmentsGenerator>(segments,
                "_availableSegmentsEASY", new List<GameObject>(Prefabs.Easy),
                "_availableSegmentsMEDIUM", new List<GameObject>(Prefabs.Medium),
                "_availableSegments", new List<GameObject>(Prefabs.Main));

            GameObject cameraContainer = Node("CameraContainer");
            GameObject cameraObj = Node("Main Camera", Node("CamPivot", cameraContainer).transform, new Vector3(12f, 2.5f, 4f));
            cameraObj.transform.localRotation = Quaternion.Euler(8f, -90f, 0f);
            // The tag lets Camera.main find this camera, which is the one Screen draws.
            cameraObj.tag = "MainCamera";
            Camera camera = cameraObj.AddComponent<Camera>();
            cameraContainer.AddComponent<CamCtrl>();

            GameObject common = Node("Common");
            GameObject banner = Node("Banner", Node("NewRecord", common));
            Add<Playground.NewRecord>(banner, "_container", banner, "_animator", banner.AddComponent<Animator>());

            GameObject lightObj = Node("Light");
            Light light = lightObj.AddComponent<Light>();
            Add<LightCtrl>(lightObj, "_animator", lightObj.AddComponent<Animator>());
            Add<StartGame>(Node("StartGame", common), "_light", light);

            GameObject materials = Node("Materials", Node("Colors"));
            // Holds every prefab material but stays disabled, so Picture skips it.
            Renderer themed = materials.AddComponent<Renderer>();
            themed.sharedMaterials = new List<Material>(Prefabs.Materials.Values).ToArray();
            themed.enabled = false;
            Add<ColorsManager>(materials.transform.parent.gameObject,
                "_renderer", themed, "_camera", camera,
                "_zombieTheme", Themes.Zombie(), "_themes", Themes.All(), "_characters", new List<ColorsManager.CharacterColors>());

            GameObject background = Node("Background", null, BackgroundPlace);
            background.transform.rotation = BackgroundTurn;
            background.AddComponent<BgCtrl>();
            Add<BgSegmentsGenerator>(Node("Pieces", background), "_availableSegments", new List<BgSegment>(Prefabs.Background));

            GameObject listener = Node("ListenerInPause", audio);
            // Created disabled; AudioListenerInPause receives it through its field.
            AudioListener pauseListener = listener.AddComponent<AudioListener>();
            pauseListener.enabled = false;
            Add<AudioListenerInPause>(listener, "_audioListener", pauseListener);

            // The UI is built last and is given the light.
            Ui.Build(light);
        }
    }
}
