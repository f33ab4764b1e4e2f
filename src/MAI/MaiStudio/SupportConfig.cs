/*
 * Holds a support mode and a window flag. The serialized form is converted through an explicit
 * operator that creates the accessor and copies both values in Init. Both classes default to
 * SupportConfigMode.Target and false when nothing is loaded.
 */
using SerializeSupportConfig = CardMaker.MAI.MaiStudio.Serialize.SupportConfig;

namespace CardMaker.MAI.MaiStudio {
    public class SupportConfig : AccessorBase {
        public SupportConfigMode mode { get; private set; }
        public bool window { get; private set; }

        public SupportConfig() {
            this.mode = SupportConfigMode.Target;
            this.window = false;
        }

        public void Init( SerializeSupportConfig sz ) {
            this.mode = sz.mode;
            this.window = sz.window;
        }
    }

    namespace Serialize {
        [System.Serializable]
        public class SupportConfig : SerializeBase {
            public SupportConfigMode mode;
            public bool window;

            public SupportConfig() {
                this.mode = SupportConfigMode.Target;
                this.window = false;
            }

            public static explicit operator MaiStudio.SupportConfig( SupportConfig sz ) {
                MaiStudio.SupportConfig acc = new MaiStudio.SupportConfig();
                acc.Init( sz );
                return acc;
            }

            /// <summary>
            /// Does nothing, because neither field holds entries to pass parentPath on to.
            /// </summary>
            public override void AddPath( string parentPath ) {
            }
        }
    }
}
