/*
 * Prepares API query types by scrambling an id together with each type's URL and passing the
 * result to that type's Safix setter; initialize does this with id 0 for five query types.
 */
namespace CardMaker.Common {
    public static class APIInitializer {
        private const string SafixFieldName = "Safix_";

        public static void setSafix<T>(int id) where T : INetQuery, IURLMangling, new() {
            // インスタンス化
            var o = new T();
            var safix = Cryptography.Instance.scramble(id, o.URL);
            o.Safix = safix;
        }

        private static void setSafix<T>() where T : INetQuery, IURLMangling, new() {
            setSafix<T>(0);
        }

        public static void setSafix(IURLMangling query, string safix) {
            query.Safix = safix;
        }

        public static void initialize() {
            setSafix<GetClientBookkeeping>();
            setSafix<GetGameConnect>();
            setSafix<GetGameSetting>();
            setSafix<UpsertClientBookkeeping>();
            setSafix<UpsertClientSetting>();
        }
    }
}
