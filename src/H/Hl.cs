using System.Collections.Generic;

namespace H {
    /// <summary>
    /// A public duel: a duel with the opponent's ranking entry (alB: competition id and score),
    /// tuple as DuelStatus followed by ",competition,score".
    /// </summary>
    public class Hl : DuelStatus {
        public KeyValuePair<int, int> alB;

        public new void Fill(string l) {
            base.Fill(l);
            string[] f = Client.TupleTokenizer.Fields(l);
            alB = new KeyValuePair<int, int>(Int(f, 13), Int(f, 14));
        }
    }
}
