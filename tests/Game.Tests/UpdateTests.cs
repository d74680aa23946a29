using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using App.Configuration;
using App.FriendDuels;
using App.States;
using App2;
using ClientUpdate;
using Player;
using Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Client update, live assets, the launcher handshake and the developer profile.
    /// </summary>
    [Collection("engine")]
    public class UpdateTests
    {
        private const string Target = "versions/game/Android/default/";

        // The history fetched at boot is cached, and the check before going online lets the user on.
        // Without a history from the server boot goes on with the shipped one, and the check offers Retry,
        // which lets the user on once it is back.
        [Fact]
        public void VersionCheckRetriesUntilTheHistoryIsBackAndLetsTheUserOn()
        {
            string name = "upd" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string data = Start.NewFolder();
            Start.Account(name, "secret1", true, Start.Menu(data: data));
            Assert.True(File.Exists(Path.Combine(data, "UpdateManager", "CachedVersionHistory.xml")));
            Assert.True(File.Exists(Path.Combine(data, "UpdateManager", "cachedversion.xml")));
            string hidden = null;
            Serve(folder =>
            {
                hidden = Path.Combine(folder, Target, "_default.txt.bin");
                File.Move(hidden, hidden + ".away");
            }, () =>
            {
                Host host = Start.Menu();
                LogIn(host, name, "secret1");
                host.WaitFor(() => host.Texts().Any(t => t != null && t.Contains("Could not check for a new version")));
                Assert.Contains(host.Texts(), t => t.Contains("Could not check for a new version"));
                File.Move(hidden + ".away", hidden);
                Assert.True(host.Tap("Retry"));
                host.WaitFor(() => SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Player.Nickname == name);
                Assert.Equal(name, SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Player.Nickname);
            });
        }

        // A version that needs a new client: the dialog sends the user to the store, and the login is not sent.
        [Fact]
        public void NewClientRequiredOpensTheStore()
        {
            Serve(folder => File.WriteAllBytes(Path.Combine(folder, Target, "_default.txt.bin"), Gzip(Encoding.UTF8.GetBytes(
                "<VersionHistory><Version Id=\"1\" /><Version Id=\"2\" Mandatory=\"true\" MainBundle=\"true\"><Servers>" +
                "<Server Type=\"LIVE\">http://127.0.0.1:8787/,http://127.0.0.1:8787/</Server></Servers></Version></VersionHistory>"))), () =>
            {
                Host host = Start.Menu();
                LogIn(host, "someone", "someone");
                host.Frames(5);
                Assert.Contains(host.Texts(), t => t.Contains("Google Play"));
                host.TakeEntered();
                Assert.True(host.Tap("Retry"));
                host.Frames(5);
                Assert.Contains("http://127.0.0.1:8787/store?platform=Android&id=com.example.game", Engine.OpenedUrls);
                Assert.DoesNotContain("StateNetworkTransfer", host.TakeEntered());
                Assert.DoesNotContain(host.Texts(), t => t.Contains("Google Play"));
            });
        }

        // A bundle download that fails: ErrorState "Download failed"; Cancel enters safe mode and restarts,
        // and Retry loads the bundle once the server has it back.
        [Fact]
        public void FailedBundleCancelsIntoSafeModeAndRetriesOnceItIsBack()
        {
            Start.Init();
            string assets = Start.Server.AssetsFolder;
            Start.Server.AssetsFolder = Start.NewFolder();
            try
            {
                string data = Start.NewFolder();
                Host host = Start.Init(data: data);
                Assert.True(host.Until<ErrorState>());
                host.Frames(2);
                Assert.Contains("Download failed", host.Texts());
                host.TakeEntered();
                Assert.True(host.Tap("Cancel"));
                host.Frames(10);
                Assert.Contains("GestureState", host.TakeEntered());
                Assert.Contains("SafeMode=\"true\"", File.ReadAllText(Path.Combine(data, "UpdateManager", "cachedversion.xml")));
                Assert.True(host.Until<ErrorState>());
                Assert.Contains("ErrorState", host.TakeEntered());
                Start.Server.AssetsFolder = assets;
                Assert.True(host.Tap("Retry"));
                Assert.True(host.Until<LoadWaitState>(60));
            }
            finally
            {
                Start.Server.AssetsFolder = assets;
            }
        }

        // The first start downloads the bundles the version history names, the splash showing
        // the bytes loaded of their sizes; the second start loads them from the cache, needing no server.
        [Fact]
        public void BundlesAreDownloadedOnceThenLoadedFromTheCache()
        {
            string data = Start.NewFolder();
            Host host = Start.Init(data: data);
            Assert.True(host.Until<ConfigLoadState>());
            System.Collections.Generic.List<string> shown = new System.Collections.Generic.List<string>();
            for (int i = 0; i < 300 && !UnityEngine.Object.FindObjectsOfType<LoadWaitState>().Any(s => s.IsActive()); i++)
            {
                host.Frames(1);
                shown.AddRange(host.Texts());
            }
            byte[] shipped = File.ReadAllBytes(Path.Combine(Host.FindAssets(), "Resources", "__VERSIONHISTORY__", "clientversionhistory.bytes"));
            int target = System.Xml.Linq.XDocument.Parse(Encoding.UTF8.GetString(BundleCompression.A(shipped))).Descendants("Bundle").Sum(b => (int)b.Attribute("Size"));
            Assert.Equal(SplashScreenState.FormatProgress(0, target), shown.First(t => t != null && t.Contains("/")));
            string assets = Start.Server.AssetsFolder;
            Start.Server.AssetsFolder = Start.NewFolder();
            try
            {
                Host again = Start.Init(data: data);
                Assert.True(again.Until<LoadWaitState>(), string.Join("|", again.Texts()));
            }
            finally
            {
                Start.Server.AssetsFolder = assets;
            }
        }

        // On Android "Cancel Download" during the download enters safe mode and restarts.
        [Fact]
        public void CancelDownloadEntersSafeModeAndRestarts()
        {
            string data = Start.NewFolder();
            Host host = Start.Init(data: data);
            for (int i = 0; i < 300 && !host.Texts().Contains("Cancel Download"); i++)
            {
                host.Frames(1);
            }
            host.TakeEntered();
            Assert.True(host.Tap("Cancel Download"));
            host.Frames(10);
            Assert.Contains("GestureState", host.TakeEntered());
            Assert.Contains("SafeMode=\"true\"", File.ReadAllText(Path.Combine(data, "UpdateManager", "cachedversion.xml")));
        }

        // A newer version needs a bundle loaded at an older version: the check before logging in
        // answers "restart required", and the restart downloads and loads the new version.
        [Fact]
        public void NewerBundleVersionRestartsIntoIt()
        {
            string history = null;
            Serve(folder =>
            {
                history = Path.Combine(folder, Target, "_default.txt.bin");
                File.Move(history, history + ".away");
            }, () =>
            {
                string data = Start.NewFolder();
                Host host = Start.Menu(data: data);
                string url = "http://127.0.0.1:8787/bundles/Strings_v2.txt.bin";
                File.WriteAllBytes(history, Gzip(Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(BundleCompression.A(File.ReadAllBytes(history + ".away"))).Replace("</VersionHistory>",
                    "<Version Id=\"2\" Mandatory=\"true\"><Bundles><Bundle Name=\"Strings\" UrlLive=\"" + url + "\" UrlTest=\"" + url + "\" Size=\"1\" /></Bundles><Servers>" +
                    "<Server Type=\"LIVE\">http://127.0.0.1:8787/,http://127.0.0.1:8787/</Server></Servers></Version></VersionHistory>"))));
                LogIn(host, "someone", "someone");
                host.Frames(10);
                Assert.Contains(host.Texts(), t => t.Contains("The game restarts to apply it"));
                host.TakeEntered();
                Assert.True(host.Tap("Retry"));
                Assert.True(host.Until<LoadWaitState>());
                Assert.Contains("GestureState", host.TakeEntered());
                Assert.Equal(2, SceneState.TickGuarded<ResourceLoader>().g("Strings"));
                Assert.Contains("Id=\"2\"", File.ReadAllText(Path.Combine(data, "UpdateManager", "cachedversion.xml")));
            });
        }

        // The live-asset archive is fetched at start, cached under "par" and overrides the AppConfig content.
        [Fact]
        public void LiveAssetsOverrideAppConfig()
        {
            string packages = File.ReadAllText(Path.Combine(Host.FindAssets(), "AppConfig", "Packages.xml")).Replace("com.example.game", "com.example.live");
            Serve(folder => File.WriteAllBytes(Path.Combine(folder, Target, "liveassets.par.bin"), Archive("AppConfig/Packages.xml", Encoding.UTF8.GetBytes(packages))), () =>
            {
                Host host = Start.Menu();
                Assert.True(SceneState.TickGuarded<LiveAssets>().IsLoaded);
                Assert.Equal("com.example.live", AppConfigLoader.GetSection<XmlAppSectionPackages>().Packages[0].ProductIdentifier);
                Assert.NotNull(new LocalStorage().b<ProfileData>("par").A("AppConfig/Packages.xml"));
            });
            // A start that fetches the shipped archive again, for the tests after this one.
            Start.Init().Frames(120);
        }

        // The program runs with the updater's arguments and quits without them.
        [Fact]
        public void StandaloneNeedsTheUpdatersArguments()
        {
            string magic = Core.Logger.A(new byte[] { 0x00, 0x00 });
            string with = RunPlayer("-magic " + magic + " -edition default -game game -versionhash dev -testserver 0", "frames 400\nquit\n", out bool _);
            Assert.Contains("Accept", with);
            Assert.DoesNotContain("Please start the Application with the Updater", with);
            string without = RunPlayer(string.Empty, "frames 100\n", out bool quitByItself);
            Assert.True(quitByItself);
            Assert.Contains("Please start the Application with the Updater", without);
            Assert.DoesNotContain("Accept", without);
        }

        // A circle on the start screen opens the dev-profile download; the profile becomes a live-asset override.
        [Fact]
        public async System.Threading.Tasks.Task CircleDownloadsTheDeveloperProfile()
        {
            string name = "dev" + Guid.NewGuid().ToString("N");
            string entry = "tests/" + name + ".xml";
            byte[] profile = Archive(entry, Encoding.UTF8.GetBytes("<dev />"));
            using (HttpClient client = new HttpClient())
            {
                Start.Init();
                (await client.PostAsync(ClientUpdate.ff.A().ProfileExchangeServer, new FormUrlEncodedContent(new[]
                {
                    new System.Collections.Generic.KeyValuePair<string, string>("cmd", "PutProfile"),
                    new System.Collections.Generic.KeyValuePair<string, string>("name", name),
                    new System.Collections.Generic.KeyValuePair<string, string>("data", Convert.ToBase64String(profile)),
                }))).EnsureSuccessStatusCode();
            }
            string data = Start.NewFolder();
            Host host = Start.Init(data: data);
            host.Frames(3);
            for (int i = 0; i < 80; i++)
            {
                host.Move(512 + 150 * (float)Math.Cos(i * Math.PI / 12), 384 + 150 * (float)Math.Sin(i * Math.PI / 12));
            }
            Assert.True(host.Until<DevProfileState>(5));
            Assert.True(host.Tap("Send"));
            host.Frames(5);
            Assert.Contains(host.Texts(), t => t.StartsWith("Download failed"));
            host.Type(name);
            Assert.True(host.Tap("Send"));
            Assert.True(host.Until<InitState>(30));
            Assert.Equal(profile, File.ReadAllBytes(Path.Combine(data, DevProfileState.DevProfileFileName)));
            Assert.Equal("<dev />", Encoding.UTF8.GetString(LiveAssets.OnBundleLoadFailed(entry)));
        }

        /// <summary>
        /// From the main menu, through the user bar's Login, logs in with that name and password as Start.Account
        /// does, up to the tap on the login screen's button.
        /// </summary>
        private static void LogIn(Host host, string name, string password)
        {
            Assert.True(host.Tap("Play"), "Play");
            host.Frames(60);
            Assert.True(host.Tap("Login"), "Login");
            host.Frames(30);
            host.SubmitLogin(name, password);
        }

        /// <summary>
        /// Runs body while the server stand-in serves a copy of its files that change altered.
        /// </summary>
        internal static void Serve(Action<string> change, Action body)
        {
            Start.Init();
            string shipped = Start.Server.FilesFolder;
            string folder = Start.NewFolder();
            Copy(shipped, folder);
            change(folder);
            Start.Server.FilesFolder = folder;
            try
            {
                body();
            }
            finally
            {
                Start.Server.FilesFolder = shipped;
            }
        }

        private static void Copy(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        private static byte[] Gzip(byte[] data)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// A live-asset archive (as the server hands it out) with one file.
        /// </summary>
        private static byte[] Archive(string name, byte[] data)
        {
            ProfileData archive = new ProfileData();
            archive.Entries.Add(new ProfileData.Entry { Name = name, Data = data });
            using (MemoryStream stream = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(stream, archive);
                return Gzip(stream.ToArray());
            }
        }

        /// <summary>
        /// Runs the built program as a standalone player; quitByItself is true when it ended before its input did.
        /// </summary>
        private static string RunPlayer(string arguments, string input, out bool quitByItself)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(System.AppContext.BaseDirectory, "Player.dll") + "\" --platform LinuxPlayer --data \"" + Start.NewFolder() + "\" " + arguments)
            {
                WorkingDirectory = Path.GetDirectoryName(Host.FindAssets()),
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            using (Process process = Process.Start(info))
            {
                System.Threading.Tasks.Task<string> output = process.StandardOutput.ReadToEndAsync();
                process.StandardInput.Write(input);
                process.StandardInput.Flush();
                quitByItself = process.WaitForExit(60000);
                if (!quitByItself)
                {
                    process.StandardInput.Close();
                    if (!process.WaitForExit(10000))
                    {
                        process.Kill();
                    }
                }
                return output.Result;
            }
        }
    }
}
