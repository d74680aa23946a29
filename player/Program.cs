/*
 * Runs the game headless as a line-driven console tool: Main reads options, can stop early to
 * write the string table, then starts a local game server if none answers on port 8787 and builds
 * the Host. Each input line becomes one Host call, and after most commands Print writes the states
 * entered since the last print and the current frame's draw calls. Blank and unknown lines print
 * no screen. The loop ends when the engine stops running or standard input closes, and only a
 * server started here is stopped.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The start: reads commands from standard input and prints the screen after each.
    /// Commands: frames N, tap X Y, tap TEXT, down X Y, move X Y, up, key NAME, keydown NAME, keyup NAME, type TEXT, pause, resume, quit.
    /// Options: --platform NAME (a RuntimePlatform, default LinuxPlayer), --data FOLDER (saved data),
    /// --facebook USER;FRIEND... (the Facebook user a login signs in to, see Host.Facebook),
    /// --save-strings (writes Assets/Strings/Serialized.bytes from the workbooks, as the editor does, and ends).
    /// Other arguments are the game's own (the launcher's -magic -edition -game -versionhash -testserver).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
            string data = Path.Combine(Directory.GetCurrentDirectory(), ".data");
            string facebook = null;
            // Options are read as name–value pairs, so an option given as the last argument has no
            // value and is ignored. Other arguments are skipped here.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--platform")
                {
                    // Case-sensitive: the name must match a RuntimePlatform member exactly, such
                    // as "Android".
                    platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[i + 1]);
                }
                else if (args[i] == "--data")
                {
                    data = Path.GetFullPath(args[i + 1]);
                }
                else if (args[i] == "--facebook")
                {
                    facebook = args[i + 1];
                }
            }
            // Checked after the options and before any server or host starts, so this mode ends
            // without running the game.
            if (Array.IndexOf(args, "--save-strings") >= 0)
            {
                // The editor's step: the XML workbooks under Assets/Strings become Strings/Serialized.bytes.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Host.FindAssets()));
                Engine.IsEditor = true;
                Console.WriteLine(App2.StringTable.Save());
                return 0;
            }
            // Started before the host is built. A null result means another server already answers
            // on this port, so nothing is stopped at the end.
            GameServer.Server server = Host.StartServer(8787, Path.Combine(data, "server"));
            Host host = new Host(platform, Host.FindAssets(), data);
            // Applied after the Host constructor, which clears FB.LoginUser. Setting it earlier
            // would be undone.
            if (facebook != null)
            {
                host.Facebook(facebook);
            }
            string line;
            while (Engine.Running && (line = Console.ReadLine()) != null)
            {
                // Splits at most once: "tap Play again" gives the command "tap" and the rest "Play
                // again".
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
                switch (words[0])
                {
                    case "frames":
                        host.Frames(int.Parse(rest));
                        break;
                    case "tap":
                        string[] point = rest.Split(' ');
                        float x, y;
                        // Two numbers in invariant culture make a point tap. Anything else is
                        // text: "tap 120 45" taps at (120, 45), while "tap 120" or "tap \"Play\""
                        // look for drawn text "120" or "Play".
                        if (point.Length == 2 && float.TryParse(point[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(point[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                        {
                            host.Tap(x, y);
                        }
                        else if (!host.Tap(rest.Trim('"')))
                        {
                            Console.WriteLine("not on screen: " + rest);
                        }
                        break;
                    case "down":
                        string[] at = rest.Split(' ');
                        // Invariant culture, so "1.5" parses the same whatever the machine's
                        // locale.
                        host.Down(float.Parse(at[0], CultureInfo.InvariantCulture), float.Parse(at[1], CultureInfo.InvariantCulture));
                        break;
                    case "move":
                        string[] to = rest.Split(' ');
                        host.Move(float.Parse(to[0], CultureInfo.InvariantCulture), float.Parse(to[1], CultureInfo.InvariantCulture));
                        break;
                    case "up":
                        host.Up();
                        break;
                    case "key":
                        // Ignores case, so "key escape" gives KeyCode.Escape.
                        host.Key((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                        break;
                    case "keydown":
                        host.KeyDown((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                        break;
                    case "keyup":
                        host.KeyUp((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                        break;
                    case "type":
                        host.Type(rest);
                        break;
                    case "pause":
                        host.Pause();
                        break;
                    case "resume":
                        host.Resume();
                        break;
                    case "quit":
                        Application.Quit();
                        break;
                    // A blank line skips Print, so nothing is written for it.
                    case "":
                        continue;
                    default:
                        // Prints the command list but no screen, since continue skips Print.
                        Console.WriteLine("commands: frames N, tap X Y, tap TEXT, down X Y, move X Y, up, key NAME, keydown NAME, keyup NAME, type TEXT, pause, resume, quit");
                        continue;
                }
                Print(host);
            }
            if (server != null)
            {
                server.Stop();
            }
            return 0;
        }

        private static void Print(Host host)
        {
            Console.WriteLine("-- states entered: " + string.Join(", ", host.TakeEntered()));
            // The coordinates use {n:0}, so each is rounded to a whole number: a rect at x 10.6
            // prints as 11.
            Console.WriteLine("-- screen (frame " + Time.frameCount + "):");
            foreach (GUI.DrawCall call in host.Screen)
            {
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "   {0} [{1:0},{2:0} {3:0}x{4:0}] {5}", call.Kind, call.Rect.x, call.Rect.y, call.Rect.width, call.Rect.height, call.Text));
            }
        }
    }
}
