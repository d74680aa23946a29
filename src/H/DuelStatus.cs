using System.Globalization;
using Client;

namespace H {
    /// <summary>
    /// A duel between two players: id (aLY), track (aLy), game mode (aLX), weather (aLZ), the
    /// opponent's ghost (aLv id, aLx race data), player 1 (alR, the own side) and player 2 (alq),
    /// their wins against each other (alQ, alp), the outcome (ala: player 1 won) and flags.
    /// On the wire a duel is the tuple
    /// "(id,track,gamemode,weather,ghostid,ghostdata,name1,score1,name2,score2,wins1,wins2,started)".
    /// </summary>
    public class DuelStatus {
        public int aLY;
        public int aLy;
        public int aLX;
        public int aLZ;
        public int aLv;
        public string aLx;
        /// <summary>Start data of the accepted duel: ghost id and score of the own side.</summary>
        public int aLW;
        public int aLw;
        public QualifyingEntry.RaceSetupInfo alR;
        public QualifyingEntry.RaceSetupInfo alq;
        public int alQ;
        public int alp;
        public bool ala;
        /// <summary>The duel is raced (not only watched).</summary>
        public bool alA;
        /// <summary>The race only watches the duel.</summary>
        public bool aLz;

        public QualifyingEntry.RaceSetupInfo Player1 {
            get { return alR; }
        }

        public QualifyingEntry.RaceSetupInfo Player2 {
            get { return alq; }
        }

        public bool Player1Won {
            get { return ala; }
        }

        public int Player1FriendWins {
            get { return alQ; }
        }

        public int Player2FriendWins {
            get { return alp; }
        }

        public bool ShowDuelCanvas {
            get { return alA; }
        }

        /// <summary>
        /// Reads the tuple fields described above into this duel.
        /// </summary>
        public void Fill(string l) {
            string[] f = TupleTokenizer.Fields(l);
            aLY = Int(f, 0);
            aLy = Int(f, 1);
            aLX = Int(f, 2);
            aLZ = Int(f, 3);
            aLv = Int(f, 4);
            aLx = f.Length > 5 ? f[5] : null;
            alR = new QualifyingEntry.RaceSetupInfo();
            alR.ajP = f.Length > 6 ? f[6] : string.Empty;
            alR.ajR = Int(f, 7);
            alq = new QualifyingEntry.RaceSetupInfo();
            alq.ajP = f.Length > 8 ? f[8] : string.Empty;
            alq.ajR = Int(f, 9);
            alQ = Int(f, 10);
            alp = Int(f, 11);
            alR.ajS = alQ;
            alq.ajS = alp;
            alA = Int(f, 12) != 0;
        }

        protected static int Int(string[] l, int m) {
            int value = 0;
            if (m < l.Length) {
                int.TryParse(l[m], NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            }
            return value;
        }
    }
}
