using System.Collections.Generic;
using System.Globalization;
using i;
using Startup;

namespace Client {
    /// <summary>
    /// Fetches the members of one of the player's groups: group id (ajs, -1 when there is none,
    /// result "groupid") and members (ajT, result "members" as "(nickname,id,facebookid,state)").
    /// </summary>
    public class gp : GhostData {
        public enum GroupType {
            FB = 0,
            WEB = 1,
            PRIVATE = 2,
            GROUP = 3
        }

        /// <summary>
        /// A group member: nickname (aju), player id (ajV), Facebook id (ajU) and state (ajv).
        /// </summary>
        public class gQ {
            public string aju;
            public int ajV;
            public string ajU;
            public gq.gR ajv;
        }

        private readonly GroupType groupType;
        public int ajs = -1;
        public List<gQ> ajT;

        public gp(SceneState l, GroupType m) : base(l, "getgroup") {
            groupType = m;
            AddParameter("type", (int)m);
        }

        /// <summary>
        /// The kind of group asked for.
        /// </summary>
        public new GroupType a() {
            return groupType;
        }

        public override bool ParseResponse() {
            ajT = new List<gQ>();
            if (HasError()) {
                return false;
            }
            if (!GetResult("groupid", out ajs)) {
                ajs = -1;
            }
            string s;
            if (GetResult("members", out s)) {
                TupleTokenizer tokenizer = new TupleTokenizer(ref s);
                while (tokenizer.Next()) {
                    string[] f = TupleTokenizer.Fields(tokenizer.Current());
                    gQ member = new gQ();
                    member.aju = f[0];
                    int value;
                    member.ajV = f.Length > 1 && int.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
                    member.ajU = f.Length > 2 ? f[2] : string.Empty;
                    member.ajv = f.Length > 3 && int.TryParse(f[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? (gq.gR)value : gq.gR.NONE;
                    ajT.Add(member);
                }
            }
            return true;
        }
    }
}
