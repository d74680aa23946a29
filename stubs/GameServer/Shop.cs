// Stands in for the game's shop server: push registration, shop handshake, inventory store and transfers, ad impression stats.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GameServer {
    public class ShopAccount {
        /// <summary>Inventory as the client serializes it: "id,count,...,tail".</summary>
        public string Inventory = string.Empty;
        /// <summary>Items granted by the server and not yet handed out in a handshake ("id,count,...,").</summary>
        public string Grant = string.Empty;
        public List<long> Transfers = new List<long>();
    }

    public class PushRegistration {
        public string Token;
        public string Edition;
        public string Language;
        public string Account;
    }

    public class AdRecord {
        public string Edition;
        public string Line;
        public long Time;
    }

    public class ShopData {
        public Dictionary<string, ShopAccount> Accounts = new Dictionary<string, ShopAccount>();
        public List<PushRegistration> Push = new List<PushRegistration>();
        public List<AdRecord> AdStats = new List<AdRecord>();
    }

    public class Shop {
        private const string FileName = "shop.json";
        private readonly Server server;
        public ShopData Data;

        public Shop(Server l) {
            server = l;
            Data = JsonFile.Load<ShopData>(server.DataFolder, FileName);
            server.On("registerpush", RegisterPush, false);
            server.On("shophandshake", Handshake, false);
            server.On("setinventory", SetInventory, false);
            server.On("inventorytransfer", InventoryTransfer, false);
            server.On("stats_diga", Stats, false);
        }

        public void Save() {
            JsonFile.Save(server.DataFolder, FileName, Data);
        }

        /// <summary>
        /// The shop account of a call: the logged-in account, else (the shop connection is
        /// anonymous) the installation the call names.
        /// </summary>
        public ShopAccount For(Call call) {
            string key = call.Account != null ? "account:" + Accounts.Key(call.Account.Name) : "installation:" + call.Text("installation");
            ShopAccount account;
            if (!Data.Accounts.TryGetValue(key, out account)) {
                account = new ShopAccount();
                Data.Accounts[key] = account;
            }
            return account;
        }

        private void RegisterPush(Call call, Reply reply) {
            string account = call.Account == null ? string.Empty : call.Account.Name;
            string token = call.Text("token");
            PushRegistration push = Data.Push.Find(p => token.Length > 0 ? p.Token == token : p.Token.Length == 0 && p.Edition == call.Text("edition") && p.Account == account);
            if (push == null) {
                push = new PushRegistration { Token = token };
                Data.Push.Add(push);
            }
            push.Edition = call.Text("edition");
            push.Language = call.Text("language");
            push.Account = account;
        }

        /// <summary>
        /// token: the pending grant (handed out once), inventory: the stored inventory.
        /// </summary>
        private void Handshake(Call call, Reply reply) {
            ShopAccount account = For(call);
            reply.Add("token", account.Grant);
            reply.Add("inventory", account.Inventory);
            account.Grant = string.Empty;
        }

        private void SetInventory(Call call, Reply reply) {
            For(call).Inventory = call.Text("inventory");
        }

        /// <summary>
        /// Moves sourcecount of sourceid into destcount of destid in the stored inventory; a
        /// timestamp already applied is not applied again.
        /// </summary>
        private void InventoryTransfer(Call call, Reply reply) {
            ShopAccount account = For(call);
            long stamp = call.Long("timestamp");
            if (account.Transfers.Contains(stamp)) {
                return;
            }
            string tail;
            List<KeyValuePair<string, int>> items = ParseItems(account.Inventory, out tail);
            int have = Count(items, call.Text("sourceid"));
            if (call.Text("sourceid").Length > 0 && have < call.Int("sourcecount")) {
                reply.Fail(ErrorCode.INVALIDCREDIT, "not enough " + call.Text("sourceid"));
                return;
            }
            SetCount(items, call.Text("sourceid"), have - call.Int("sourcecount"));
            SetCount(items, call.Text("destid"), Count(items, call.Text("destid")) + call.Int("destcount"));
            account.Inventory = Serialize(items, tail);
            account.Transfers.Add(stamp);
        }

        private void Stats(Call call, Reply reply) {
            foreach (string line in call.Text("data").Split('|')) {
                if (line.Length > 0) {
                    Data.AdStats.Add(new AdRecord { Edition = call.Text("edition"), Line = line, Time = JsonFile.NowMs() });
                }
            }
            reply.Add("records", Data.AdStats.Count);
        }

        public static List<KeyValuePair<string, int>> ParseItems(string l, out string tail) {
            List<KeyValuePair<string, int>> items = new List<KeyValuePair<string, int>>();
            string[] fields = (l ?? string.Empty).Split(',');
            int i;
            for (i = 0; i + 1 < fields.Length; i += 2) {
                int count;
                if (int.TryParse(fields[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out count)) {
                    items.Add(new KeyValuePair<string, int>(fields[i], count));
                }
            }
            tail = i < fields.Length ? fields[i] : string.Empty;
            return items;
        }

        private static int Count(List<KeyValuePair<string, int>> items, string id) {
            foreach (KeyValuePair<string, int> item in items) {
                if (item.Key == id) {
                    return item.Value;
                }
            }
            return 0;
        }

        private static void SetCount(List<KeyValuePair<string, int>> items, string id, int count) {
            if (string.IsNullOrEmpty(id)) {
                return;
            }
            int index = items.FindIndex(item => item.Key == id);
            KeyValuePair<string, int> entry = new KeyValuePair<string, int>(id, count < 0 ? 0 : count);
            if (index < 0) {
                items.Add(entry);
            } else {
                items[index] = entry;
            }
        }

        public static string Serialize(List<KeyValuePair<string, int>> items, string tail) {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, int> item in items) {
                text.Append(item.Key).Append(',').Append(item.Value.ToString(CultureInfo.InvariantCulture)).Append(',');
            }
            return text.Append(tail).ToString();
        }
    }
}
