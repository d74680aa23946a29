using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Core;
using Startup;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Does the host's part: settings, the scenes as the scene files would hold them, frames, input.
    /// </summary>
    public class Host
    {
        private readonly HashSet<SceneState> active = new HashSet<SceneState>();
        private readonly List<string> entered = new List<string>();
        private bool down;

        /// <summary>
        /// Sets up the engine for the platform, with the game's data under assets and saved data under data.
        /// </summary>
        public Host(RuntimePlatform platform, string assets, string data)
        {
            Engine.Reset();
            ReloadStatics(typeof(App.MainGame).Assembly);
            Engine.Platform = platform;
            Engine.AssetsPath = assets;
            // Like the engine, the game runs in its project folder: config paths start with "Assets/".
            Directory.SetCurrentDirectory(Path.GetDirectoryName(assets));
            Engine.PersistentDataPath = data;
            Directory.CreateDirectory(data);
            Engine.SceneBuilder = BuildScene;
            // The Facebook SDK starts without a session, and without a user till Facebook() names one.
            FB.LoginUser = null;
            FB.Logout();
            Application.LoadLevel("Init");
        }

        /// <summary>
        /// The Facebook user a login signs in to and that user's friends, separated by ';': the
        /// user "ID,NAME[,EMAIL]" first, then each friend "ID,NAME[,installed]" (installed: the
        /// friend has the game). Without it a login is cancelled.
        /// </summary>
        public void Facebook(string setting)
        {
            FB.TestUser user = null;
            foreach (string entry in setting.Split(';'))
            {
                string[] fields = entry.Split(',').Select(f => f.Trim()).ToArray();
                FB.TestUser person = new FB.TestUser { Id = fields[0], Name = fields[1] };
                foreach (string field in fields.Skip(2))
                {
                    if (field == "installed")
                    {
                        person.Installed = true;
                    }
                    else
                    {
                        person.Email = field;
                    }
                }
                if (user == null)
                {
                    user = person;
                }
                else
                {
                    user.Friends.Add(person);
                }
            }
            FB.LoginUser = user;
        }

        private static Dictionary<System.Reflection.FieldInfo, object> initialStatics;

        /// <summary>
        /// What the engine's domain reload does at each start: the scripts' static fields begin anew.
        /// Their values after the static initializers are kept at the first start and put back at each
        /// later one, collections as fresh copies. Generic types and ProtobufSerializer (whose model
        /// lives in protobuf-net) are left as they are.
        /// </summary>
        private static void ReloadStatics(System.Reflection.Assembly assembly)
        {
            if (initialStatics == null)
            {
                initialStatics = new Dictionary<System.Reflection.FieldInfo, object>();
                const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
                foreach (System.Type type in assembly.GetTypes())
                {
                    if (type.ContainsGenericParameters || type == typeof(App.Configuration.ProtobufSerializer))
                    {
                        continue;
                    }
                    System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                    foreach (System.Reflection.FieldInfo field in type.GetFields(flags))
                    {
                        if (!field.IsLiteral && !field.IsInitOnly)
                        {
                            initialStatics[field] = Copy(field.GetValue(null));
                        }
                    }
                }
                return;
            }
            foreach (KeyValuePair<System.Reflection.FieldInfo, object> pair in initialStatics)
            {
                pair.Key.SetValue(null, Copy(pair.Value));
            }
        }

        private static object Copy(object value)
        {
            System.Collections.IDictionary map = value as System.Collections.IDictionary;
            if (map != null)
            {
                System.Collections.IDictionary copy = (System.Collections.IDictionary)Activator.CreateInstance(value.GetType());
                foreach (System.Collections.DictionaryEntry entry in map)
                {
                    copy.Add(entry.Key, entry.Value);
                }
                return copy;
            }
            System.Reflection.MethodInfo add = value is System.Collections.IEnumerable && !(value is string) && !(value is Array) ? value.GetType().GetMethod("Add") : null;
            if (add != null && add.GetParameters().Length == 1 && value.GetType().GetConstructor(System.Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(value.GetType());
                foreach (object item in (System.Collections.IEnumerable)value)
                {
                    add.Invoke(copy, new[] { item });
                }
                return copy;
            }
            return value;
        }

        /// <summary>
        /// Starts the server stand-in on 127.0.0.1:port unless one already answers there; null then.
        /// </summary>
        public static GameServer.Server StartServer(int port, string data)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect("127.0.0.1", port);
                    return null;
                }
            }
            catch (SocketException)
            {
            }
            GameServer.Server server = new GameServer.Server();
            server.Start(port, data, Path.Combine(Path.GetDirectoryName(FindAssets()), "stubs", "GameServer", "files"));
            server.AssetsFolder = FindAssets();
            return server;
        }

        /// <summary>
        /// The repository's Assets folder, found from the working folder or the program's folder.
        /// </summary>
        public static string FindAssets()
        {
            // The source folder too: builds with another artifacts path run outside the repository.
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory, SourceFolder() })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string path = Path.Combine(dir.FullName, "Assets");
                    if (Directory.Exists(Path.Combine(path, "Resources")))
                    {
                        return path;
                    }
                }
            }
            throw new DirectoryNotFoundException("Assets folder not found");
        }

        private static string SourceFolder([System.Runtime.CompilerServices.CallerFilePath] string path = "")
        {
            return Path.GetDirectoryName(path);
        }

        /// <summary>
        /// Scenes are not shipped: each holds what the code expects of it.
        /// </summary>
        private static void BuildScene(string name)
        {
            if (name.StartsWith("Init"))
            {
                new GameObject("MainGame").AddComponent<App.MainGame>();
                // The services the code uses without ever adding them: the scene holds them, and
                // each registers with the application.
                new GameObject("GameStartup").AddComponent<App.GameStartup>();
                new GameObject("MenuBarManager").AddComponent<Client.MenuBarManager>();
                new GameObject("SoundGroupManager").AddComponent<SoundGroupManager>();
                new GameObject("AdManager").AddComponent<Ads.AdManager>();
                // The billboard texture override by country or location; it leaves at once when
                // the edition configures none.
                new GameObject("AdOverrideState").AddComponent<App.States.AdOverrideState>();
                new GameObject("KeyboardState").AddComponent<KeyboardState>();
                // The touch toggle is the debug menu (TouchToggleState -> DebugMenuScreen ->
                // EconomyDebugMenu, which HealthEconomy reads); a corner tap opens it where the
                // TouchToggle flag allows.
                new GameObject("TouchToggleState").AddComponent<App.EconomyDebugMenu>();
                // The game's mode: the main menu, which the races replace and return to.
                ModeGameMenu menu = new GameObject("ModeGameMenu").AddComponent<ModeGameMenu>();
                // Play: the race mode replaces the menu; leaving the race (quit, back to the
                // menu) replaces the race with the menu again.
                menu.GotoModePlayAction = delegate
                {
                    App.Hud.RaceManager race = SceneState.TickGuarded<App.Hud.RaceManager>();
                    race.OnCleanupComplete = delegate { race.ChangeToState(menu); };
                    ((SceneState)menu).ChangeToState(race);
                };
            }
            else if (name == "Menu")
            {
                // ModeGameMenu destroys this object when it leaves.
                new GameObject("Menu").AddComponent<Camera>();
            }
            else
            {
                // The race's scenes: the track, the rider and the HUD.
                RaceScenes.Build(name);
            }
        }

        /// <summary>
        /// Runs n frames and notes the states that became active.
        /// </summary>
        public void Frames(int n)
        {
            for (int i = 0; i < n && Engine.Running; i++)
            {
                Engine.Step();
                foreach (SceneState state in UnityEngine.Object.FindObjectsOfType<SceneState>())
                {
                    if (state.IsActive() && active.Add(state))
                    {
                        entered.Add(state.GetType().Name);
                    }
                }
                active.RemoveWhere(state => !state || !state.IsActive());
            }
        }

        /// <summary>
        /// The names of the states entered since the last call.
        /// </summary>
        public List<string> TakeEntered()
        {
            List<string> result = new List<string>(entered);
            entered.Clear();
            return result;
        }

        public List<GUI.DrawCall> Screen
        {
            get { return GUI.Frame; }
        }

        /// <summary>
        /// Taps the first drawn element whose text is text; false when none is drawn.
        /// </summary>
        public bool Tap(string text)
        {
            GUI.DrawCall call = GUI.Frame.FirstOrDefault(c => c.Text == text) ?? GUI.Frame.FirstOrDefault(c => c.Text != null && c.Text.Contains(text));
            if (call == null)
            {
                return false;
            }
            Input.QueueTap(call.Rect.center.x, call.Rect.center.y);
            Frames(3);
            return true;
        }

        public void Tap(float x, float y)
        {
            Input.QueueTap(x, y);
            Frames(3);
        }

        /// <summary>
        /// Puts a finger (on a desktop the mouse button) down at a point in GUI coordinates and
        /// runs a frame: Move drags it, Up lifts it.
        /// </summary>
        public void Down(float x, float y)
        {
            Input.Hold(x, y);
            down = true;
            Frames(1);
        }

        /// <summary>
        /// Moves the pointer (mouse), or the finger while it is down, to a point in GUI coordinates
        /// and runs a frame.
        /// </summary>
        public void Move(float x, float y)
        {
            if (down)
            {
                Input.Hold(x, y);
            }
            else
            {
                Input.SetMousePosition(x, y);
            }
            Frames(1);
        }

        public void Up()
        {
            Input.Release();
            down = false;
            Frames(1);
        }

        /// <summary>
        /// The app goes to the background (the engine's OnApplicationPause(true)); no frames run there.
        /// </summary>
        public void Pause()
        {
            Engine.Broadcast("OnApplicationPause", true);
        }

        /// <summary>
        /// The app comes back (OnApplicationPause(false)) and runs frames.
        /// </summary>
        public void Resume()
        {
            Engine.Broadcast("OnApplicationPause", false);
            Frames(3);
        }

        public void Key(KeyCode key)
        {
            Input.QueueKey(key);
            Frames(3);
        }

        /// <summary>
        /// Holds a key down and runs a frame; KeyUp lets it go.
        /// </summary>
        public void KeyDown(KeyCode key)
        {
            Input.HoldKey(key);
            Frames(1);
        }

        public void KeyUp(KeyCode key)
        {
            Input.ReleaseKey(key);
            Frames(1);
        }

        public void Type(string text)
        {
            Input.QueueText(text);
            Frames(2);
        }
    }
}
