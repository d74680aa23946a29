using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Player;
using Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Starts the program as player/ does, in a fresh data folder, with the server stand-in on 127.0.0.1:8787.
    /// </summary>
    public static class Start
    {
        private static readonly object serverLock = new object();
        private static GameServer.Server server;

        /// <summary>
        /// The tests' own server stand-in, started at first use; a test fails when another process
        /// serves its port.
        /// </summary>
        public static GameServer.Server Server
        {
            get
            {
                lock (serverLock)
                {
                    if (server == null)
                    {
                        server = Host.StartServer(8787, NewFolder());
                        Assert.True(server != null, "127.0.0.1:8787 is served by another process, not by the tests' own server stand-in");
                    }
                    return server;
                }
            }
        }

        public static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Android by default: a mobile build has no desktop launcher whose arguments a test process can't pass.
        /// </summary>
        public static Host Init(RuntimePlatform platform = RuntimePlatform.Android, string data = null)
        {
            Assert.NotNull(Server);
            // The new host first lets the last one's requests reach the server.
            return new Host(platform, Host.FindAssets(), data ?? NewFolder());
        }

        /// <summary>
        /// Runs frames until the state of type T is active; false when it isn't within max frames.
        /// </summary>
        public static bool Until<T>(this Host host, int max = 600) where T : SceneState
        {
            for (int i = 0; i < max; i++)
            {
                if (UnityEngine.Object.FindObjectsOfType<T>().Any(s => s.IsActive()))
                {
                    return true;
                }
                host.Frames(1);
            }
            return false;
        }

        /// <summary>
        /// The texts drawn in the last frame.
        /// </summary>
        public static List<string> Texts(this Host host)
        {
            return host.Screen.Select(c => c.Text).ToList();
        }

        /// <summary>
        /// Runs frames until the main menu is drawn: it is built once the economy runs, which waits for the server's answers.
        /// </summary>
        public static Host Ready(this Host host)
        {
            for (int i = 0; i < 2000 && !host.Texts().Contains("Play"); i++)
            {
                host.Frames(1);
                System.Threading.Thread.Sleep(2);
            }
            return host;
        }

        /// <summary>
        /// Starts and accepts the licence, as a new user would, and stops at the main menu.
        /// </summary>
        public static Host Menu(RuntimePlatform platform = RuntimePlatform.Android, string data = null)
        {
            Host host = Init(platform, data);
            Assert.True(host.Until<App.FriendDuels.LicenseMenu>(), "licence screen");
            // Till the main menu is drawn the economy's dialog covers the licence.
            host.Ready().Frames(5);
            Assert.True(host.Tap("Accept"), "Accept on the licence screen");
            host.Frames(10);
            return host.Located();
        }

        /// <summary>
        /// A new user is asked for the home location at the main menu: keeps the one given.
        /// </summary>
        public static Host Located(this Host host)
        {
            if (host.Until<App.FriendDuels.LocationSelectState>(5))
            {
                Assert.True(host.Tap("OK"), "OK on the location screen");
                host.Frames(10);
            }
            return host;
        }

        /// <summary>
        /// Starts with the data folder of a new device, accepts the licence and stops on the
        /// home-location screen a new user is asked.
        /// </summary>
        public static Host LocationScreen(string data)
        {
            Host host = Init(data: data);
            Assert.True(host.Until<App.FriendDuels.LicenseMenu>());
            host.Ready().Frames(5);
            Assert.True(host.Tap("Accept"));
            Assert.True(host.Until<App.FriendDuels.LocationSelectState>(10));
            host.Frames(2);
            return host;
        }

        /// <summary>
        /// Holds a finger on the drawn flag for two frames.
        /// </summary>
        public static void HoldFlag(this Host host, string flag)
        {
            Rect rect = host.Screen.First(c => c.Text == flag).Rect;
            Input.Hold(rect.center.x, rect.center.y);
            host.Frames(2);
            Input.Release();
        }

        /// <summary>
        /// Boots to the main menu and, through the user bar on the level selection, registers the
        /// account (register) or logs in with it, as AccountsTests does; stops on the level selection.
        /// Given a host at the main menu, starts from there.
        /// </summary>
        public static Host Account(string name, string password, bool register, Host host = null)
        {
            host = host ?? Menu();
            host.Ready().Frames(30);
            Assert.True(host.Tap("Play"), "Play");
            host.Frames(60);
            Assert.True(host.Tap("Login"), "Login");
            host.WaitFor(() => host.Until<App.Screens.OfflineLoginScreen>(1));
            if (register)
            {
                host.Tap(512, 395);
                host.WaitFor(() => host.Texts().Contains("I accept the terms"));
                Assert.True(host.Tap("I accept the terms"));
                TapLast(host, "Next");
                host.WaitFor(() => host.Screen.Count(c => c.Kind == "TextField") >= 4);
                string[] fields = { name, password, password, name + "@mail.example" };
                for (int i = 0; i < fields.Length; i++)
                {
                    host.TypeInto(i, fields[i]);
                }
                Assert.True(TapLast(host, "Register"), "Register");
                WaitFor(host, () => SceneState.TickGuarded<App.States.ProfileStore>().GetCurrentProfile().Player.Nickname == name);
                // the Facebook connect offer that follows a registration
                TapLast(host, "Cancel");
                host.Frames(30);
            }
            else
            {
                host.SubmitLogin(name, password);
                WaitFor(host, () => SceneState.TickGuarded<App.States.ProfileStore>().GetCurrentProfile().Player.Nickname == name);
            }
            Assert.Equal(name, SceneState.TickGuarded<App.States.ProfileStore>().GetCurrentProfile().Player.Nickname);
            return host;
        }

        /// <summary>
        /// Runs frames, giving the server time to answer, until done() holds (at most ~3000 frames),
        /// then 30 more.
        /// </summary>
        public static void WaitFor(this Host host, Func<bool> done)
        {
            for (int i = 0; i < 3000 && !done(); i++)
            {
                host.Frames(1);
                System.Threading.Thread.Sleep(2);
            }
            host.Frames(30);
        }

        /// <summary>
        /// In the racing state before the first input: taps the screen to start, after the given
        /// frames holds the throttle button of the touch controls and runs frames till the mode
        /// reports its end (or max frames); returns the mode.
        /// </summary>
        public static App.Achievements.GameModeBase Drive(this Host host, int max = 700, int delay = 0)
        {
            App.Hud.RaceManager race = SceneState.TickGuarded<App.Hud.RaceManager>();
            host.Tap(512f, 400f);
            host.Frames(delay);
            Rect throttle = (race.ResetSubstate() as App.ControlSchemeSelector).MarkDirty().GetThrottleButton().Bounds;
            Input.Hold(throttle.center.x, Screen.height - throttle.center.y);
            App.Achievements.GameModeBase rules = race.GetWorld().PlayerBiker.GetRaceMode();
            for (int i = 0; i < max && !rules.IsCompleted(); i++)
            {
                host.Frames(1);
            }
            Input.Release();
            return rules;
        }

        /// <summary>
        /// In a running race: turns right (a finger held on Right, tapping the throttle) and, once
        /// facing across the road, holds the throttle till the rider rides off the road's edge and
        /// the crash is counted (at most 300 frames).
        /// </summary>
        public static void Crash(this Host host)
        {
            App.Hud.RaceManager race = SceneState.TickGuarded<App.Hud.RaceManager>();
            App.DrivingControls controls = (App.DrivingControls)(race.ResetSubstate() as App.ControlSchemeSelector).MarkDirty();
            Rect throttle = controls.GetThrottleButton().Bounds;
            Rect right = controls.UpdateTouches().Bounds;
            App.Achievements.GameModeBase rules = race.GetWorld().PlayerBiker.GetRaceMode();
            int crashes = rules.GetLapCount();
            Input.Hold(right.center.x, Screen.height - right.center.y);
            bool turning = true;
            for (int i = 0; i < 300 && rules.GetLapCount() == crashes; i++)
            {
                // Facing across the road, the finger moves to the throttle (lifted for a frame).
                if (turning && race.GetWorld().PlayerBiker.GetBikeState().CurrentPosition().X > 1f)
                {
                    Input.Release();
                    turning = false;
                }
                else if (turning && i % 2 == 0)
                {
                    Input.QueueTap(throttle.center.x, Screen.height - throttle.center.y);
                }
                else if (!turning)
                {
                    Input.Hold(throttle.center.x, Screen.height - throttle.center.y);
                }
                host.Frames(1);
            }
            Input.Release();
        }

        /// <summary>
        /// Taps the n-th text field on screen and types text into it.
        /// </summary>
        public static void TypeInto(this Host host, int n, string text)
        {
            GUI.DrawCall field = host.Screen.Where(c => c.Kind == "TextField").ElementAt(n);
            host.Tap(field.Rect.center.x, field.Rect.center.y);
            host.Type(text);
        }

        /// <summary>
        /// On the login screen: its Login, then the name and password typed into the form and the
        /// form's button tapped.
        /// </summary>
        public static void SubmitLogin(this Host host, string name, string password)
        {
            host.Tap(512, 305);
            host.WaitFor(() => host.Screen.Count(c => c.Kind == "TextField") >= 2);
            host.TypeInto(0, name);
            host.TypeInto(1, password);
            host.Tap(914, 718);
        }

        /// <summary>
        /// Taps the topmost (last drawn) element with that text; false when none is drawn.
        /// </summary>
        public static bool TapLast(this Host host, string text)
        {
            GUI.DrawCall call = host.Screen.LastOrDefault(c => c.Text == text);
            if (call == null)
            {
                return false;
            }
            host.Tap(call.Rect.center.x, call.Rect.center.y);
            return true;
        }

        /// <summary>
        /// The game modes in the order of Level 1's tracks (Assets/AppConfig/Levels.xml): the track
        /// of mode m is labelled "1-(index+1)" on the track selection.
        /// </summary>
        public static readonly Magic.Game.Common.User.GameMode[] Modes =
        {
            Magic.Game.Common.User.GameMode.DEFAULT, Magic.Game.Common.User.GameMode.POINTRACE,
            Magic.Game.Common.User.GameMode.POINTLIMIT, Magic.Game.Common.User.GameMode.TIMELIMIT,
            Magic.Game.Common.User.GameMode.CIRCUITRACE, Magic.Game.Common.User.GameMode.BEACON,
            Magic.Game.Common.User.GameMode.MINIMODE_TIMEATTACK, Magic.Game.Common.User.GameMode.MINIMODE_ARCADE
        };

        /// <summary>
        /// From the level selection: picks Level 1 and the track and waits for the race start menu
        /// till its Start button shows.
        /// </summary>
        public static Host StartMenu(this Host host, string track)
        {
            Assert.True(host.Tap("Level 1"), "Level 1");
            Assert.True(host.Until<App.FriendDuels.TrackSelectionScreen>(), "track selection");
            host.Frames(5);
            Assert.True(host.Tap(track), "track " + track);
            Assert.True(host.Until<App.RaceResults.RaceStartMenu>(900), "race start menu");
            for (int i = 0; i < 300 && !host.Texts().Contains("Start"); i++)
            {
                host.Frames(1);
            }
            return host;
        }

        /// <summary>
        /// From the main menu: Play, then Settings; waits for the settings screen (OptionsMenu).
        /// </summary>
        public static Host Settings(this Host host)
        {
            Assert.True(host.Tap("Play"), string.Join("|", host.Texts()));
            host.Frames(10);
            Assert.True(host.Tap("Settings"), string.Join("|", host.Texts()));
            Assert.True(host.Until<App.OptionsMenu>(30));
            host.Frames(5);
            return host;
        }

        /// <summary>
        /// From the main menu: Play, the track's race start menu, Start; stops in the racing state
        /// before the first input (tap the screen, e.g. host.Tap(512, 400), to start the race).
        /// </summary>
        public static Host ToRace(this Host host, string track = "1-1")
        {
            Assert.True(host.Tap("Play"), "Play");
            Assert.True(host.Until<App.FriendDuels.LevelSelectionMenu>(), "level selection");
            host.Frames(5);
            host.StartMenu(track);
            Assert.True(host.Tap("Start"), "Start");
            Assert.True(host.Until<App.RaceResults.RaceRacingState>(), "racing");
            host.Frames(5);
            return host;
        }

        /// <summary>
        /// Boots to the main menu and goes into the race of the mode's track of Level 1.
        /// </summary>
        public static Host Race(Magic.Game.Common.User.GameMode mode = Magic.Game.Common.User.GameMode.DEFAULT)
        {
            return Start.Menu().ToRace("1-" + (Array.IndexOf(Modes, mode) + 1));
        }
    }

    // The engine stand-in is one process-wide loop: tests that run it take turns.
    [CollectionDefinition("engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    [Collection("engine")]
    public class StartTests
    {
        [Fact]
        public void StartReachesInitAndConfigLoad()
        {
            Host host = Start.Init();
            host.Frames(120);
            List<string> entered = host.TakeEntered();
            Assert.Contains("GestureState", entered);
            Assert.Contains("InitState", entered);
            Assert.Contains("ConfigLoadState", entered);
        }
    }
}
