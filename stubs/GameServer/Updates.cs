// Stands in for the game's update and live-asset server: files (version history _<package>.txt.bin, bundles, liveassets.par.bin) served from a folder.
using System;
using System.IO;
using System.Net;

namespace GameServer {
    /// <summary>
    /// GET {path} answers the file {files folder}/{path} (the query is ignored), e.g.
    /// /{GameId}/{build target}/live/{package}/_{package}.txt.bin or .../liveassets.par.bin;
    /// 404 when it is missing or no folder is set, which the client takes as "no update".
    /// </summary>
    public class Updates {
        private readonly Server server;

        public Updates(Server l) {
            server = l;
        }

        public void Answer(HttpListenerContext context, string path) {
            string file = Resolve(path);
            if (file == null || !File.Exists(file)) {
                Server.WriteText(context, 404, "not found: " + path);
                return;
            }
            Server.WriteBytes(context, 200, "application/octet-stream", File.ReadAllBytes(file));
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
