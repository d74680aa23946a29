using System.Collections.Generic;
using Magic.Game.Common.User;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The race's scenes as the scene files would hold them: the track (its level setup with one
    /// track setup per game mode, ground, gates, curve and camera), the rider prefab and the HUD.
    /// </summary>
    public static class RaceScenes
    {
        /// <summary>
        /// The one short track: a straight of this length along +z, 40 wide, flat at height 0.
        /// </summary>
        public const float Length = 200f;

        public const float HalfWidth = 20f;

        /// <summary>
        /// The ground beyond each edge of the road, marked crash on the feature map.
        /// </summary>
        public const float Verge = 20f;

        /// <summary>
        /// The circuit's loop on the same road, ridden with left turns only: up the right half, round
        /// the far end, down the left half and round the near end. Its points in riding order from
        /// the start gate; the even ones are gates across the loop (the last one before the start
        /// is the finish), the odd ones track points at the turns.
        /// </summary>
        public static readonly Vector3[] CircuitPoints =
        {
            new Vector3(10f, 0f, 30f), new Vector3(10f, 0f, 70f), new Vector3(0f, 0f, 80f), new Vector3(-10f, 0f, 70f),
            new Vector3(-10f, 0f, 45f), new Vector3(-10f, 0f, 20f), new Vector3(0f, 0f, 10f), new Vector3(10f, 0f, 20f)
        };

        private static readonly GameMode[] modes =
        {
            GameMode.DEFAULT, GameMode.POINTRACE, GameMode.POINTLIMIT, GameMode.TIMELIMIT,
            GameMode.CIRCUITRACE, GameMode.BEACON, GameMode.MINIMODE_TIMEATTACK, GameMode.MINIMODE_ARCADE
        };

        public static void Build(string name)
        {
            if (name == "Track1")
            {
                BuildTrack();
            }
            else if (name == "Biker")
            {
                BuildBiker();
            }
            else if (name == "Hud")
            {
                BuildHud();
            }
        }

        /// <summary>
        /// Adds a component whose fields are set before it wakes, as a scene's saved values are.
        /// </summary>
        private static T Add<T>(GameObject owner, System.Action<T> values) where T : Component
        {
            bool active = owner.activeSelf;
            owner.SetActive(false);
            T component = owner.AddComponent<T>();
            values(component);
            owner.SetActive(active);
            return component;
        }

        private static void Sound(GameObject parent, string name)
        {
            GameObject sound = Child(parent, name, parent.transform.position);
            sound.AddComponent<AudioSource>();
            sound.AddComponent<ScriptSoundGroup>();
        }

        private static void Quad(GameObject owner, float size)
        {
            owner.transform.localScale = new Vector3(size, size, 1f);
            Mesh mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
            mesh.triangles = new[] { 0, 2, 1, 1, 2, 3 };
            owner.AddComponent<MeshFilter>().sharedMesh = mesh;
            owner.AddComponent<MeshRenderer>();
        }

        private static Material NewMaterial()
        {
            return new Material((Shader)null);
        }

        private static GameObject Child(GameObject parent, string name, Vector3 position)
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            child.transform.position = position;
            return child;
        }

        private static void BuildTrack()
        {
            GameObject world = new GameObject("World");
            world.AddComponent<AudioListener>();
            LevelSetup setup = world.AddComponent<LevelSetup>();
            // The ground's materials: the first makes contacts crash, the second is the road.
            FeatureMaterialList materials = world.AddComponent<FeatureMaterialList>();
            PhysicMaterial road = new PhysicMaterial("concrete");
            materials.Materials.Add(new FeatureMaterial("crash", false, false, 0f, 0f, null, 0, 0, new PhysicMaterial("crash")));
            materials.Materials.Add(new FeatureMaterial("concrete", false, false, 0f, 0f, null, 0, 0, road));

            // The ground: one box whose top face is the road and the verges beside it.
            GameObject ground = Child(world, "Ground", new Vector3(0f, -0.5f, Length / 2f));
            ground.transform.localScale = new Vector3((HalfWidth + Verge) * 2f, 1f, Length + 40f);
            ground.AddComponent<BoxCollider>().sharedMaterial = road;
            setup.GroundCollision = new List<GameObject> { ground };
            setup.WorldObstacles = new List<GameObject>();

            // The feature map lies over the ground: its alpha is the material index under a wheel,
            // the road's material (1) on the road, 255 (always crash) on the verges. One texel
            // across each verge and two across the road, laid out as the world runs (no flips).
            GameObject featureMap = Child(world, "FeatureMap", Vector3.zero);
            setup.FeatureMap = featureMap;
            float edge = HalfWidth + Verge;
            Mesh quad = new Mesh();
            quad.vertices = new[] { new Vector3(-edge, 0f, -20f), new Vector3(edge, 0f, -20f), new Vector3(-edge, 0f, Length + 20f), new Vector3(edge, 0f, Length + 20f) };
            quad.triangles = new[] { 0, 2, 1, 1, 2, 3 };
            featureMap.AddComponent<MeshFilter>().sharedMesh = quad;
            Texture2D bitmap = new Texture2D(4, 1);
            Color32 verge = new Color32(0, 0, 0, FeatureMaterialList.ALWAYS_CRASH_MATERIAL_IDX);
            Color32 surface = new Color32(0, 0, 0, FeatureMaterialList.DEFAULT_MATERIAL);
            bitmap.SetPixels(new Color[] { verge, surface, surface, verge });
            Add<FeatureMap>(featureMap, f =>
            {
                f.Bitmap = bitmap;
                f.FlipHorizontal = false;
                f.FlipVertical = false;
            });
            Child(world, "Directional light", new Vector3(0f, 50f, 0f)).AddComponent<Light>();

            // A billboard over the middle of the road, facing the rider: its slot waits disabled
            // till AdManager fills it from Ads/Tracks/Track1.ad.xml.
            GameObject billboard = Child(world, "Billboard01", new Vector3(0f, 6f, Length / 2f));
            Quad(billboard, 6f);
            billboard.renderer.sharedMaterial = NewMaterial();
            Add<Ads.AdSlot>(billboard, s =>
            {
                s.SceneName = "Track1";
                s.enabled = false;
            });

            // The driving curve down the middle of the road.
            GameObject curve = Child(world, "TrackCurve", Vector3.zero);
            curve.AddComponent<DSplineInterpolator>();
            curve.AddComponent<DSplineController>();
            for (int i = 0; i <= 4; i++)
            {
                Child(curve, "Node" + i, new Vector3(0f, 0f, i * Length / 4f));
            }

            GameObject camera = Child(world, "Camera", new Vector3(0f, 5f, -10f));
            camera.AddComponent<IsometricCam>();
            Child(camera, "CameraInternal", new Vector3(0f, 5f, -10f)).AddComponent<Camera>();

            setup.Tracks = new List<GameObject>();
            setup.AmbientLight = new List<Color>();
            foreach (GameMode mode in modes)
            {
                GameObject track = Child(world, "Track" + mode, Vector3.zero);
                TrackSetup trackSetup = track.AddComponent<TrackSetup>();
                trackSetup.GameMode = mode;
                trackSetup.LightmapsFar = new List<string>();
                trackSetup.LightmapsNear = new List<string>();
                trackSetup.StarParts = new List<GameObject>();
                trackSetup.Obstacles = Child(track, "Obstacles", Vector3.zero);
                trackSetup.ExtraItems = Child(track, "ExtraItems", Vector3.zero);
                trackSetup.Interactives = Child(track, "Interactives", Vector3.zero);
                // Gates are sorted by name: start, middle, finish, each a pair of posts.
                trackSetup.Gates = Child(track, "Gates", Vector3.zero);
                float[] gates = mode == GameMode.CIRCUITRACE ? new float[0] : new[] { 5f, Length / 2f, Length - 5f };
                for (int i = 0; i < gates.Length; i++)
                {
                    GameObject gate = Child(trackSetup.Gates, "Gate" + i, new Vector3(0f, 0f, gates[i]));
                    Child(gate, "Post", new Vector3(-HalfWidth / 2f, 0f, gates[i]));
                    Child(gate, "Post", new Vector3(HalfWidth / 2f, 0f, gates[i]));
                }
                // The modes' own pieces: the circuit's loop and its laps, beacons to reach in name
                // order, a score item on the road, the time attack's starting time.
                if (mode == GameMode.CIRCUITRACE)
                {
                    BuildCircuit(trackSetup.Gates);
                    Add<CircuitConfig>(track, c => c.Laps = 2);
                }
                else if (mode == GameMode.BEACON)
                {
                    Child(trackSetup.ExtraItems, "Beacon0", new Vector3(0f, 0.5f, 60f));
                    Child(trackSetup.ExtraItems, "Beacon1", new Vector3(0f, 0.5f, 120f));
                }
                else if (mode == GameMode.MINIMODE_ARCADE)
                {
                    Child(trackSetup.ExtraItems, "Item0", new Vector3(0f, 0.5f, 60f));
                }
                else if (mode == GameMode.MINIMODE_TIMEATTACK)
                {
                    Add<TimeAttackConfig>(track, c => c.BonusTime = 3f);
                }
                setup.Tracks.Add(track);
            }
        }

        /// <summary>
        /// The circuit's points under the gate root, named in riding order: a gate is a pair of
        /// posts 16 apart across the loop, a track point holds one node.
        /// </summary>
        private static void BuildCircuit(GameObject root)
        {
            int count = CircuitPoints.Length;
            for (int i = 0; i < count; i++)
            {
                Vector3 point = CircuitPoints[i];
                GameObject child = Child(root, "Point" + i, point);
                if (i % 2 == 1)
                {
                    Child(child, "Node", point);
                    continue;
                }
                Vector3 along = CircuitPoints[(i + 1) % count] - CircuitPoints[(i + count - 1) % count];
                Vector3 across = new Vector3(along.z, 0f, -along.x).normalized * 8f;
                Child(child, "Post", point - across);
                Child(child, "Post", point + across);
            }
        }

        private static void BuildBiker()
        {
            GameObject scene = new GameObject("BikerScene");
            GameObject model = Child(scene, "BikerModel_Base", Vector3.zero);
            BikerBaseSetup baseSetup = model.AddComponent<BikerBaseSetup>();
            baseSetup.CamTarget = Child(model, "CamTarget", new Vector3(0f, 1f, 0f)).transform;
            baseSetup.FrontSuspensionNode = Child(model, "SuspensionFront", new Vector3(0f, 0.4f, 0.6f)).transform;
            baseSetup.BackSuspensionNode = Child(model, "SuspensionBack", new Vector3(0f, 0.4f, -0.6f)).transform;
            baseSetup.FrontWheelAxis = Child(model, "WheelFront", new Vector3(0f, 0.3f, 0.6f)).transform;
            baseSetup.BackWheelAxis = Child(model, "WheelBack", new Vector3(0f, 0.3f, -0.6f)).transform;
            // The rider: its animations, and its sounds under the mount point.
            Animation animation = model.AddComponent<Animation>();
            foreach (string clip in new[] { "start", "cycling", "leanLeft", "leanRight", "suspensionFront", "suspensionBack" })
            {
                animation.AddClip(new AnimationClip { length = 1f }, clip);
            }
            GameObject mount = Child(model, "MountPoint", new Vector3(0f, 1f, 0f));
            baseSetup.MountPoint = mount.transform;
            GameObject sound = Child(Child(mount, "biker_anim1_2013", mount.transform.position), "sound", mount.transform.position);
            foreach (string name in new[] { "jump", "crash1", "click", "bounce", "breakslide" })
            {
                Sound(sound, name);
            }
            GameObject groundSounds = Child(sound, "ground", mount.transform.position);
            foreach (string name in new[] { "gravel", "metal", "mud", "sand", "water", "wood", "oil", "deepsand", "crash", "concrete", "grass", "snow" })
            {
                Sound(groundSounds, name);
            }
            Material bike = NewMaterial();
            Material biker = NewMaterial();
            Add<BikerAppearance>(model, a =>
            {
                a.OriginalBikeMaterial = bike;
                a.OriginalBikerMaterial = biker;
                a.BikeMaterials = new[] { bike, NewMaterial(), NewMaterial(), NewMaterial(), NewMaterial() };
                a.BikerMaterials = new[] { biker, NewMaterial(), NewMaterial(), NewMaterial(), NewMaterial() };
            });
            Child(model, "Shadow", Vector3.zero).AddComponent<ShadowBlobCaster>();
        }

        private static readonly string[] hudPanels =
        {
            "HudSpeed", "HudPlayer", "HudGhost", "HudPlayerTime", "HudGhostTime", "HudTimeAttack", "HudOnlineTime",
            "HudReplay", "HudReplaySpeed", "HudLaps", "HudStarSplinter", "HudHealth", "GUIFps"
        };

        private static void BuildHud()
        {
            GameObject scene = new GameObject("HudScene");
            GameObject hud = Child(scene, "Hud", Vector3.zero);
            Child(hud, "HudCamera", Vector3.zero).AddComponent<Camera>();
            for (int i = 0; i < hudPanels.Length; i++)
            {
                GameObject panel = Child(hud, hudPanels[i], new Vector3(480f, 40f + i * 40f, 1f));
                Child(panel, "Text", panel.transform.position).AddComponent<TextMesh>();
            }
            // The ghost panel's lamps: neutral, behind and ahead.
            Transform ghost = hud.transform.Find("HudGhost");
            foreach (string lamp in new[] { "HudGhostBg", "HudGhostRed", "HudGhostGreen" })
            {
                Child(ghost.gameObject, lamp, ghost.position);
            }
            // The touch driving buttons of each control scheme (ControlSchemeSelector), in HUD
            // units around the screen's centre: a background and a button quad each. Input sits
            // beside Hud: hiding the HUD objects (RaceHud.HideAllHudObjects) leaves it to be found
            // (DrivingControlsView, ReplayControlPanel).
            GameObject input = Child(scene, "Input", Vector3.zero);
            string[] buttons = { "Left", "Right", "Brake", "Throttle" };
            foreach (string scheme in new[] { "ControlsA", "ControlsAM", "ControlsB", "ControlsBM" })
            {
                GameObject controls = Child(input, scheme, Vector3.zero);
                for (int i = 0; i < buttons.Length; i++)
                {
                    Vector3 position = new Vector3(-400f + i * 160f + (i > 1 ? 320f : 0f), -260f, 1f);
                    GameObject button = Child(controls, buttons[i], position);
                    Quad(Child(button, "Bg", position), 120f);
                    Quad(Child(button, "Button", position), 100f);
                }
            }
            // The replay speed buttons (ReplayControlPanel), bottom left and right, under Input:
            // the panel activates Input's whole tree before it reads their backgrounds.
            GameObject replay = Child(input, "Replay", Vector3.zero);
            foreach (string name in new[] { "Slower", "Faster" })
            {
                Vector3 position = new Vector3(name == "Slower" ? -400f : 400f, -260f, 1f);
                GameObject button = Child(replay, name, position);
                Quad(Child(button, "Bg", position), 120f);
                Quad(Child(button, "Button", position), 100f);
            }
        }
    }
}
