// Stands in for the game's update and live-asset server: files (version history _<package>.txt.bin, bundles, liveassets.par.bin) served from a folder.
using System;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace GameServer {
    /// <summary>
    /// GET {path} answers the file {files folder}/{path} (the query is ignored), e.g.
    /// /{GameId}/{build target}/live/{package}/_{package}.txt.bin or .../liveassets.par.bin;
    /// 404 when it is missing or no folder is set, which the client takes as "no update".
    /// A bundle the folder doesn't hold, /bundles/{Name}_v{version}.txt.bin, is the folder {Name} of
    /// the Assets folder, packed.
    /// </summary>
    public class Updates {
        private readonly Server server;

        public Updates(Server l) {
            server = l;
        }

        public void Answer(HttpListenerContext context, string path) {
            string file = Resolve(path);
            byte[] bundle = file != null && !File.Exists(file) ? Pack(path) : null;
            if (bundle != null) {
                Server.WriteBytes(context, 200, "application/octet-stream", bundle);
                return;
            }
            if (file == null || !File.Exists(file)) {
                Server.WriteText(context, 404, "not found: " + path);
                return;
            }
            Server.WriteBytes(context, 200, "application/octet-stream", File.ReadAllBytes(file));
        }

        /// <summary>
        /// The Assets folder a bundle path names, as the client unpacks it: a tar of its files (paths
        /// below it, sorted, no times) compressed with gzip; null when there is no such folder.
        /// </summary>
        public byte[] Pack(string path) {
            Match bundle = Regex.Match(path, "^/bundles/([A-Za-z0-9]+)_v[0-9]+\\.txt\\.bin$");
            string folder = bundle.Success && server.AssetsFolder != null ? Path.Combine(server.AssetsFolder, bundle.Groups[1].Value) : null;
            if (folder == null || !Directory.Exists(folder)) {
                return null;
            }
            using (MemoryStream output = new MemoryStream()) {
                using (GZipStream gzip = new GZipStream(output, CompressionLevel.Optimal))
                using (TarWriter tar = new TarWriter(gzip, TarEntryFormat.Ustar)) {
                    foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal)) {
                        UstarTarEntry entry = new UstarTarEntry(TarEntryType.RegularFile, Path.GetRelativePath(folder, file).Replace('\\', '/'));
                        entry.ModificationTime = DateTimeOffset.UnixEpoch;
                        entry.DataStream = new MemoryStream(File.ReadAllBytes(file));
                        tar.WriteEntry(entry);
                    }
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// The file for a URL path, or null when there is no folder or the path leaves it.
        /// </summary>
        public string Resolve(string path) {
            if (server.FilesFolder == null) {
                return null;
            }
            string relative = Uri.UnescapeDataString(path ?? string.Empty).TrimStart('/');
            string full = Path.GetFullPath(Path.Combine(server.FilesFolder, relative));
            string root = server.FilesFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.Ordinal) ? full : null;
        }
    }
}
