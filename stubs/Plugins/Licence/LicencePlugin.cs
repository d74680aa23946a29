// Stands in for the store's licence-check native plugin. It always refuses: the answer is "notlicensed".
using System;

namespace Plugins.Licence {
    public static class LicencePlugin {
        public static void Check(Action<string> reply) {
            reply("notlicensed");
        }
    }
}
