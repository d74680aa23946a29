using System.Collections.Generic;
using Client;
using i;
using Startup;

namespace H {
    /// <summary>
    /// Fetches the player's friend duels (alr), result "duels" as DuelStatus tuples followed by
    /// ",inviter,invitee,inviterwins,inviteewins".
    /// </summary>
    public class Hq : GhostData {
        /// <summary>
        /// A friend duel: who invited (alS) whom (als) and their wins against each other.
        /// </summary>
        public class HR : DuelStatus {
            public string alS;
            public string als;
            private int inviterWins;
            private int inviteeWins;

            /// <summary>Wins of the inviter.</summary>
            public int A() {
                return inviterWins;
            }

            /// <summary>Wins of the invitee.</summary>
            public int a() {
                return inviteeWins;
            }

            public new void Fill(string l) {
                base.Fill(l);
                string[] f = TupleTokenizer.Fields(l);
                alS = f.Length > 13 ? f[13] : string.Empty;
                als = f.Length > 14 ? f[14] : string.Empty;
                inviterWins = Int(f, 15);
                inviteeWins = Int(f, 16);
            }
        }

        public List<HR> alr;

        public Hq(SceneState l) : base(l, "getduels") {
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            alr = new List<HR>();
            string s;
            if (GetResult("duels", out s)) {
                TupleTokenizer tokenizer = new TupleTokenizer(ref s);
                while (tokenizer.Next()) {
                    HR duel = new HR();
                    duel.Fill(tokenizer.Current());
                    alr.Add(duel);
                }
            }
            return true;
        }
    }
}
