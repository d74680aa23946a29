/*
 * Searches players by a pattern and turns the first response result into PlayerSearchResult
 * entries, one id and name per tuple token. Parsing stops at the first bad token and reports
 * failure, but keeps the entries already added.
 */
using System;
using System.Collections.Generic;
using Core;
using i;
using Startup;

namespace Client
{
    public class FindPlayersRequest : GhostData
    {
        public List<PlayerSearchResult> Players = new List<PlayerSearchResult>();

        private string pattern;

        public FindPlayersRequest(SceneState l, string m) : base(l, "findplayers")
        {
            pattern = m;
            AddParameter("pattern", m);
        }

        public string Pattern()
        {
            return pattern;
        }

        public override bool ParseResponse()
        {
            if (HasError())
            {
                return false;
            }

            int num = GetResultCount();
            if (num > 0)
            {
                string l;
                GetResult(0, out l);
                // Only the first result is tokenized, even when the response holds more.
                var tokenizer = new TupleTokenizer(ref l);
                while (tokenizer.Next())
                {
                    string l2 = tokenizer.Current();
                    var result = new PlayerSearchResult();
                    bool flag = result.Parse(l2);
                    if (!flag)
                    {
                        return false;
                    }

                    Players.Add(result);
                }
            }

            return true;
        }

        public class PlayerSearchResult
        {
            public int PlayerId;

            public string PlayerName;

            /// <summary>
            /// Drops the first and last characters when the text starts with '(', then splits on
            /// commas: "(42,Ann)" gives id 42 and name "Ann". Only the second field is kept, so
            /// "7,Ann,Lee" names Ann. A non-numeric id makes Convert.ToInt32 throw.
            /// </summary>
            public bool Parse(string l)
            {
                if (l.Length >= 2 && l[0] == '(')
                {
                    l = l.Substring(1, l.Length - 2);
                }

                string[] array = l.Split(new char[]
                {
                    ','
                });
                if (array.Length >= 2)
                {
                    PlayerId = Convert.ToInt32(array[0]);
                    PlayerName = array[1];
                    return true;
                }

                return false;
            }
        }
    }
}
