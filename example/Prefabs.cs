/*
 * Builds, inside Host.Assets, the resources the levels load: shared cube materials, particle
 * prefabs, one character per model plus a zombie, the zombie token pieces, the rain drop, three
 * groups of track segments and two background pieces. MakeAll clears and refills Materials first,
 * since the cube looks and the background pieces take their materials from it. SegmentMaker lays
 * cubes from rows of letters, then calls each cube's Create and hands the start cube, end cube and
 * collider data to the segment script. Each character gets its hop clips, and its fellers are
 * built by reflection.
 */
using System.Collections.Generic;
using Oblanix.Entities.Characters;
using Oblanix.Playground;
using Oblanix.Playground.Cubes;
using UnityEngine;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The prefabs, made as the editor made them, with blank placeholder art: the characters with
    /// their hop clips, the cubes, the track's segments, the background pieces and the particles.
    /// </summary>
    static class Prefabs
    {
        /// <summary>
        /// Each name becomes a character prefab under Prefabs/Entities/Characters, and that
        /// character's model gets a material of its own name.
        /// </summary>
        public static readonly string[] CharacterModels =
        {
            "Monkey", "Mouse", "Pig", "Octopus", "Turkey", "Hedgehog", "Lion", "Penguin", "Elephant",
            "Emu", "Giraffe", "Turtle", "Cat", "Dog", "Unicorn", "Digger", "SnailNew",
        };

        public static readonly string[] ThemeNames = { "Orange", "Forest", "Night", "Ocean", "Pink", "Army", "Volcano" };

        /// <summary>
        /// Each name gets a shared material in Materials and a child of the CubesMaterials prefab
        /// carrying it.
        /// </summary>
        public static readonly string[] CubeMaterialNames = { "StaticCube", "Coin", "LiftCube", "MovableCube", "RainCube", "VolatileCube", "ZombieToken" };

        // The shared materials that the colour themes tint.
        public static readonly Dictionary<string, Material> Materials = new Dictionary<string, Material>();

        /// <summary>
        /// Filled by MakeAll: Easy holds one segment, Medium two, Main three and Background two;
        /// they stay null until MakeAll runs.
        /// </summary>
        public static List<GameObject> Easy, Medium, Main;
        public static List<BgSegment> Background;

        public static void MakeAll()
        {
            // Cleared first, so a second MakeAll replaces every material instead of keeping the
            // old ones.
            Materials.Clear();
            foreach (string name in CubeMaterialNames) Materials[name] = new Material(name);
            Materials["Background"] = new Material("Background");
            using (Host.Assets())
            {
                GameObject container = Node("CubesMaterials");
                foreach (string name in CubeMaterialNames) Look(Node(name, container), Materials[name]);
                Host.RegisterPrefab("Prefabs/SharedMaterials/CubesMaterials", container);

                foreach (string name in new[] { "DeathParticles", "ZombieOutParticles", "ZombieTokenEnd", "CoinsParticles", "ZombieTokenParticles", "VolatileParticles" })
                    Host.RegisterPrefab("Prefabs/Particles/" + name, ParticlesPrefab(name));
                // The rain particles also carry RainParticles, so they are made apart from the
                // other particle prefabs.
                GameObject rain = ParticlesPrefab("RainParticles");
                rain.AddComponent<Playground.RainParticles>();
                Host.RegisterPrefab("Prefabs/Particles/RainParticles", rain);

                foreach (string model in CharacterModels) Host.RegisterPrefab("Prefabs/Entities/Characters/" + model, Character(model));
                // The zombie is not in CharacterModels and is registered on its own.
                Host.RegisterPrefab("Prefabs/Entities/Characters/Zombie", Character("Zombie"));

                GameObject token = Node("ZombieToken");
                Look(token, null);
                ZombieToken tokenScript = token.AddComponent<ZombieToken>();
                Set(tokenScript, "_cubeRenderer", token.GetComponent<Renderer>());
                // The token is created with itself as its segment and no materials before it is
                // registered.
                tokenScript.Create(token, null);
                Host.RegisterPrefab("Prefabs/Entities/Collectables/ZombieToken", token);

                GameObject movable = Node("ZombieTokenUIMovable");
                Look(movable, Materials["ZombieToken"]);
                movable.AddComponent<ZombieTokenMovable>();
                Host.RegisterPrefab("Prefabs/Entities/ZombieTokenUIMovable", movable);

                GameObject rainHolder = Node("RainPrefab");
                // The drop's path falls 20 units from its start.
                RainCube drop = Mover<RainCube>("Rain", rainHolder, new[] { Vector3.zero, new Vector3(0, -20, 0) });
                drop.Create(rainHolder, null);
                Host.RegisterPrefab("Prefabs/Playground/Cubes/Rain", drop.gameObject);

                Easy = new List<GameObject> { EasySegment() };
                Medium = new List<GameObject> { ClimbSegment(), LiftSegment() };
                Main = new List<GameObject> { VolatileSegment(), RainSegment(), MovableSegment() };
                // Hills get three pieces and Mountains two; see BackgroundPiece for their placing.
                Background = new List<BgSegment> { BackgroundPiece("Hills", 3), BackgroundPiece("Mountains", 2) };
            }
        }

        static GameObject ParticlesPrefab(string name)
        {
            GameObject root = Node(name);
            Particles(Node("Particles", root));
            return root;
        }

        // The hops: the root motion lands on the next cube without touching the one it climbs, and
        // passes through the cell above the cubes, where the coins float.
        static List<AnimationClip> HopClips()
        {
            var clips = new List<AnimationClip>();
            // Adds each clip and a copy turned 180 degrees with every z negated, so "MoveForward",
            // ending at (0, 0, 1), gets "MoveForward_rotated", ending at (0, 0, -1).
            void Hop(string name, float length, params Vector3[] path)
            {
                clips.Add(AnimationClip.Create(name, length, 0f, path));
                Vector3[] back = new Vector3[path.Length];
                for (int i = 0; i < path.Length; i++) back[i] = new Vector3(path[i].x, path[i].y, -path[i].z);
                clips.Add(AnimationClip.Create(name + "_rotated", length, 180f, back));
            }
            // MoveForward rises one unit and lands one cube on; Move1stAbove lands one up and
            // Move1stUnder one down; JumpUp comes back to where it started.
            Hop("MoveForward", 0.4f, Vector3.zero, new Vector3(0, 1, 0.25f), new Vector3(0, 1, 0.75f), new Vector3(0, 0, 1));
            Hop("Move1stAbove", 0.45f, Vector3.zero, new Vector3(0, 1.5f, 0), new Vector3(0, 1.5f, 1), new Vector3(0, 1, 1));
            Hop("Move1stUnder", 0.45f, Vector3.zero, new Vector3(0, 1, 0.25f), new Vector3(0, 1, 0.75f), new Vector3(0, -1, 1));
            Hop("JumpUp", 0.4f, Vector3.zero, new Vector3(0, 1, 0), Vector3.zero);
            return clips;
        }

        static GameObject Character(string model)
        {
            GameObject root = Node(model);
            Animator animator = root.AddComponent<Animator>();
            // The clips are written into the animator's m_Clips field through Host.Set.
            Host.Set(animator, "m_Clips", HopClips());
            AudioListener listener = root.AddComponent<AudioListener>();
            GameObject modelObj = Node("Model", root.transform, new Vector3(0, 0.5f, 0));
            Renderer look = Look(modelObj, new Material(model));
            GameObject body = Node("Body", root.transform, new Vector3(0, 0.5f, 0));
            SphereCollider bodyCollider = body.AddComponent<SphereCollider>();
            bodyCollider.radius = 0.3f;
            bodyCollider.isTrigger = true;
            // Four points one cube ahead, each half a unit above its cube like the body: level,
            // one up, one down and two down.
            var fellers = new Dictionary<string, Vector3>
            {
                { "Straight", new Vector3(0, 0.5f, 1) }, { "1stAbove", new Vector3(0, 1.5f, 1) },
                { "1stUnder", new Vector3(0, -0.5f, 1) }, { "2ndUnder", new Vector3(0, -1.5f, 1) },
            };
            // Feller is a non-public type nested in Character, so the list is made as a List of
            // that exact type; only such a list fits the _fellers field.
            System.Type fellerType = typeof(Character).GetNestedType("Feller", System.Reflection.BindingFlags.NonPublic);
            var fellerListTyped = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(fellerType));
            foreach (KeyValuePair<string, Vector3> f in fellers)
            {
                // The true argument lets Activator use a non-public constructor.
                object feller = System.Activator.CreateInstance(fellerType, true);
                fellerType.GetField("Name").SetValue(feller, f.Key);
                fellerType.GetField("FellerObject").SetValue(feller, Node(f.Key, root.transform, f.Value));
                fellerListTyped.Add(feller);
            }
            GameObject floorTest = Node("FloorTestPoint", root.transform, new Vector3(0, 0.25f, 0));
            ParticleSystem jump = Particles(Node("JumpParticles", root));
            ParticleSystem teleportMove = Particles(Node("TeleportMovementParticles", root));
            ParticleSystem teleportStart = Particles(Node("TeleportStartParticles", root));
            ParticleSystem teleportEnd = Particles(Node("TeleportEndParticles", root));

            var character = root.AddComponent<Entities.Characters.PlayerCharacter>();
            Set(character,
                "_characterObj", root, "_characterModelObj", modelObj, "_deathParticlesColor", Color.red,
                "_audioListener", listener, "_jumpParticles", jump, "_floorTestPoint", floorTest,
                "_visualRenderers", new List<Renderer> { look }, "_bodyColliders", new List<Collider> { bodyCollider },
                "_teleportMovementParticles", teleportMove, "_teleportMovementParticlesRenderer", teleportMove.GetComponent<Renderer>(),
                "_teleportStartParticles", teleportStart, "_teleportStartParticlesRenderer", teleportStart.GetComponent<Renderer>(),
                "_teleportEndParticles", teleportEnd, "_teleportEndParticlesRenderer", teleportEnd.GetComponent<Renderer>(),
                "_fellers", fellerListTyped);
            // The body's handler points back at the character it belongs to.
            Add<BodyCollisionHandler>(body, "_character", character);
            return root;
        }

        // A segment as the level editor left it: cubes placed, then each cube's Create(segment, materials).
        sealed class SegmentMaker
        {
            /// <summary>
            /// Root is the segment's prefab root and Script the Segment component on its child;
            /// _cubes collects every cube that Done creates.
            /// </summary>
            public readonly GameObject Root;
            public readonly Playground.Segments.Segment Script;
            readonly List<Cube> _cubes = new List<Cube>();
            Cube _start, _end;

            // Zombie tokens come only on the main segments, once the player has learnt the moves.
            public SegmentMaker(string name, int length)
            {
                Root = Node(name);
                // The Segment node sits at the middle of the length, so a length of 12 puts it at
                // z 6.
                Script = Node("Segment", Root.transform, new Vector3(0, 0, length / 2f)).AddComponent<Playground.Segments.Segment>();
                // Example: "Main_Rain" enables tokens and "Medium_Lift" does not.
                Set(Script, "_zombieTokenEnabled", name.StartsWith("Main_"));
            }

            // One row of the side view at height y: S static, V volatile, C coin, anything else empty.
            public SegmentMaker Row(int y, string cells)
            {
                // Each character's index is its z, so the rows line up as columns of one side
                // view.
                for (int z = 0; z < cells.Length; z++)
                {
                    Cube cube = cells[z] == 'S' ? Block<StaticCube>("Static", y, z)
                        : cells[z] == 'V' ? Block<VolatileCube>("Volatile", y, z)
                        : cells[z] == 'C' ? Block<Coin>("Coin", y, z)
                        : null;
                    if (cube == null) continue;
                    // Every coin gets an existence percentage of 70.
                    if (cube is Coin) Set(cube, "_existencePercentage", 70f);
                    // Only a cube at y 0 and z 0 can be the start; a segment without one keeps
                    // _start null.
                    if (y == 0 && z == 0) _start = cube;
                    // _end is the non-coin cube with the largest z; with >=, a later cube at the
                    // same z replaces an earlier one. Rows are given top to bottom, so in
                    // ClimbSegment the y 0 static at z 9 ends the segment.
                    if (!(cube is Coin)) _end = _end == null || cube.transform.localPosition.z >= _end.transform.localPosition.z ? cube : _end;
                }
                return this;
            }

            Cube Block<T>(string name, int y, int z) where T : Cube
            {
                GameObject go = Node(name, Root.transform, new Vector3(0, y, z));
                T cube = go.AddComponent<T>();
                Set(cube, "_cubeRenderer", Look(go, null));
                _cubes.Add(cube);
                return cube;
            }

            public T Mover<T>(string name, Vector3[] path, params object[] fields) where T : MovableCube
            {
                // Movers join _cubes, so Done creates them too, but they never become the start or
                // end.
                T cube = Prefabs.Mover<T>(name, Root, path, fields);
                _cubes.Add(cube);
                return cube;
            }

            public GameObject Done()
            {
                // Every cube's Create runs before any ColliderData is read; cubes whose
                // ColliderData is null are left out of the list.
                foreach (Cube cube in _cubes) cube.Create(Root, null);
                var colliders = new List<ColliderData>();
                foreach (Cube cube in _cubes)
                    if (cube.ColliderData != null) colliders.Add(cube.ColliderData);
                Set(Script, "_startConnectionCube", _start, "_endConnectionCube", _end, "_collidersData", colliders);
                return Root;
            }
        }

        // A moving cube: the root with its Start piece, which moves, then the Middle markers and
        // the End marker of its path.
        static T Mover<T>(string name, GameObject segment, Vector3[] path, params object[] fields) where T : MovableCube
        {
            // The root stands at path[0] and each marker at its offset from it. For the lift's
            // path at z 3, 4 and 5, the root is at z 3, Middle at (0, 0, 1) and End at (0, 0, 2);
            // a two-point path gets only End.
            GameObject root = Node(name, segment.transform, path[0]);
            GameObject startPiece = Node("Start", root.transform);
            for (int i = 1; i < path.Length; i++) Node(i < path.Length - 1 ? "Middle" : "End", root.transform, path[i] - path[0]);
            T cube = root.AddComponent<T>();
            Set(cube, "_cubeRenderer", Look(startPiece, null));
            // fields is passed on as name and value pairs for the cube's own settings.
            Set(cube, fields);
            // A rain cube's moving Start piece gets a collision listener pointing back at the
            // cube.
            if (cube is RainCube) Add<Oblanix.Playground.Cubes.Extend.CubeCollisionListener>(startPiece, "_cube", cube);
            return cube;
        }

        static GameObject EasySegment()
        {
            // Twelve statics on the ground with three pairs of coins two units above.
            return new SegmentMaker("Easy_Flat", 12)
                .Row(2, "..CC.CC.CC..")
                .Row(0, "SSSSSSSSSSSS").Done();
        }

        static GameObject ClimbSegment()
        {
            // The ground has a gap at z 3 to 5, bridged one unit up, with coins above both.
            return new SegmentMaker("Medium_Climb", 10)
                .Row(3, "....C.....")
                .Row(2, ".C......C.")
                .Row(1, "...SSS....")
                .Row(0, "SSS...SSSS").Done();
        }

        static GameObject LiftSegment()
        {
            var s = new SegmentMaker("Medium_Lift", 11);
            s.Row(2, ".C......C..").Row(0, "SSS...SSSSS");
            // The lift runs along the ground's gap at z 3 to 5 in 0.6 seconds.
            s.Mover<LiftCube>("Lift", new[] { new Vector3(0, 0, 3), new Vector3(0, 0, 4), new Vector3(0, 0, 5) }, "_duration", 0.6f);
            return s.Done();
        }

        static GameObject VolatileSegment()
        {
            return new SegmentMaker("Main_Volatile", 10)
                .Row(2, ".C..C..C..")
                .Row(0, "SSSVVVSSSS").Done();
        }

        static GameObject RainSegment()
        {
            var s = new SegmentMaker("Main_Rain", 10);
            s.Row(2, ".C.C...C..").Row(0, "SSSSSSSSSS");
            // The rain cube falls from y 6 to y -14 at z 5 over three seconds; the next drop is
            // timed at 2.5.
            s.Mover<RainCube>("Rain", new[] { new Vector3(0, 6, 5), new Vector3(0, -14, 5) }, "_duration", 3f, "_nextCubeTime", 2.5f);
            return s.Done();
        }

        static GameObject MovableSegment()
        {
            var s = new SegmentMaker("Main_Movable", 10);
            s.Row(2, ".C.C....C.").Row(0, "SSSSSSSSSS");
            // The movable cube rises from y 1 to y 4 at z 6; Min and Max are both 0.5, so its
            // starting delay is always half a second.
            s.Mover<MovableCube>("Movable", new[] { new Vector3(0, 1, 6), new Vector3(0, 4, 6) }, "_duration", 0.8f, "_waitingTime", 1f,
                "_startingDelay", new MovableCube.StartingDelay { Min = 0.5f, Max = 0.5f });
            return s.Done();
        }

        // A background piece along its own X axis, with the trigger that asks for the next one. It
        // stands where the level's background lies, since the first piece stays where its prefab stands.
        static BgSegment BackgroundPiece(string name, int count)
        {
            // The pieces stand and turn as Levels places the background.
            GameObject root = Node(name, null, Levels.BackgroundPlace);
            root.transform.rotation = Levels.BackgroundTurn;
            // Pieces are spread from x -8 over 16 units with y alternating 2 and 3. Hills with
            // three pieces get x -8, -2.67 and 2.67; Mountains with two get x -8 and 0.
            for (int i = 0; i < count; i++) Look(Node(name, root.transform, new Vector3(-8 + 16f * i / count, 2 + i % 2, 0)), Materials["Background"]);
            // Start and End sit ten units either side of the root, and the trigger four units
            // along X.
            return Add<BgSegment>(root,
                "_startObj", Node("Start", root.transform, new Vector3(-10, 0, 0)),
                "_endObj", Node("End", root.transform, new Vector3(10, 0, 0)),
                "_triggerObj", Node("Trigger", root.transform, new Vector3(4, 0, 0)));
        }
    }
}
