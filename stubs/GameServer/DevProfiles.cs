// Stands in for the game's dev-profile server (ProfileExchangeServer, path /sc14m/server): developer profiles stored and fetched by name.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Text;

namespace GameServer {
    public class DevProfilesData {
        /// <summary>Profile name -> profile bytes as base64.</summary>
        public Dictionary<string, string> Profiles = new Dictionary<string, string>();
    }

    /// <summary>
    ///   ?cmd=GetProfile&amp;name=N            200 "&lt;profile&gt;&lt;data&gt;base64&lt;/data&gt;&lt;/profile&gt;" (what Startup.DevProfileState reads), 404 when none
    ///   POST cmd=PutProfile&amp;name=N&amp;data=B  stores the profile (B base64); 200 "error=0"
    /// </summary>
    public class DevProfiles {
        private const string FileName = "devprofiles.json";
        private readonly Server server;
        public DevProfilesData Data;

        public DevProfiles(Server l) {
            server = l;
            Data = JsonFile.Load<DevProfilesData>(server.DataFolder, FileName);
        }

        public void Answer(HttpListenerContext context, Dictionary<string, string> form) {
            string command;
            form.TryGetValue("cmd", out command);
            string name;
            form.TryGetValue("name", out name);
            Reply reply = new Reply();
            if (string.IsNullOrEmpty(name)) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "name missing");
                Server.WriteText(context, 400, reply.Render());
                return;
            }
            if (command == "GetProfile") {
                string data;
                if (!Data.Profiles.TryGetValue(name, out data)) {
                    Server.WriteText(context, 404, "no profile " + name);
                    return;
                }
                Server.WriteBytes(context, 200, "text/xml; charset=utf-8",
                    Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><profile><name>" + SecurityElement.Escape(name) + "</name><data>" + data + "</data></profile>"));
                return;
            }
            if (command == "PutProfile" && context.Request.HttpMethod == "POST") {
                string data;
                form.TryGetValue("data", out data);
                try {
                    Convert.FromBase64String(data ?? string.Empty);
                } catch (FormatException) {
                    reply.Fail(ErrorCode.INVALIDPARAMETER, "data is not base64");
                    Server.WriteText(context, 400, reply.Render());
                    return;
                }
                Data.Profiles[name] = data ?? string.Empty;
                JsonFile.Save(server.DataFolder, FileName, Data);
                Server.WriteText(context, 200, reply.Render());
                return;
            }
            reply.Fail(ErrorCode.UNKNOWN, "unknown command " + command);
            Server.WriteText(context, 400, reply.Render());
        }
    }
}
