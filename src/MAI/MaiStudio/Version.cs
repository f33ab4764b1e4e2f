/*
 * Stores a three-part version number in two matching forms: a serialized one, and a read-only
 * accessor built from it through the explicit operator and Init. Both can be set from three
 * integers or from a dotted string, and both give back the dotted string or a single numeric code.
 */
using System.Collections.Generic;
using SerializeVersion = CardMaker.MAI.MaiStudio.Serialize.Version;

namespace CardMaker.MAI.MaiStudio {
    public class Version : AccessorBase {
        public int major { get; private set; }
        public int minor { get; private set; }
        public int release { get; private set; }

        public Version() {
            this.major = 0;
            this.minor = 0;
            this.release = 0;
        }

        public void Init( SerializeVersion sz ) {
            this.major = sz.major;
            this.minor = sz.minor;
            this.release = sz.release;
        }

        public void Set( int ma, int mi, int re ) {
            this.major = ma;
            this.minor = mi;
            this.release = re;
        }

        /// <summary>
        /// Accepts only exactly three dot-separated integers: "1.20.3" sets 1, 20 and 3, while
        /// "1.2" or "1.x.3" leaves the version unchanged; a null string throws
        /// NullReferenceException from Split.
        /// </summary>
        public void Set( string verStr ) {
            string[] strList = verStr.Split( '.' );
            if( strList.Length != 3 ) {
                return;
            }

            List<int> temp = new List<int>();
            foreach( string s in strList ) {
                int value = 0;
                // int.TryParse by default allows surrounding whitespace and a leading sign, so
                // parts such as " 2" or "-1" still count.
                if( int.TryParse( s, out value ) ) {
                    temp.Add( value );
                }
            }

            if( temp.Count == 3 ) {
                this.Set( temp[0], temp[1], temp[2] );
            }
        }

        public string GetStr() {
            string str = this.major.ToString() + "." +
                         this.minor.ToString() + "." +
                         this.release.ToString();
            return str;
        }

        /// <summary>
        /// Packs the parts as major × 1,000,000 + minor × 1,000 + release, so 1.20.3 gives
        /// 1,020,003. Codes sort in version order only while minor and release stay below 1000, and
        /// the unchecked uint arithmetic wraps on overflow or on negative parts.
        /// </summary>
        public uint GetCode() {
            uint code = 0;
            code += (uint)this.major * 1000 * 1000;
            code += (uint)this.minor * 1000;
            code += (uint)this.release;
            return code;
        }
    }

    namespace Serialize {
        [System.Serializable]
        public class Version : SerializeBase {
            public int major;
            public int minor;
            public int release;

            public Version() {
                this.major = 0;
                this.minor = 0;
                this.release = 0;
            }

            public static explicit operator MaiStudio.Version( Version sz ) {
                MaiStudio.Version acc = new MaiStudio.Version();
                acc.Init( sz );
                return acc;
            }

            /// <summary>
            /// Nothing to do, because the version holds no paths.
            /// </summary>
            public override void AddPath( string parentPath ) {
            }

            public void Set( int ma, int mi, int re ) {
                this.major = ma;
                this.minor = mi;
                this.release = re;
            }

            public void Set( string verStr ) {
                string[] strList = verStr.Split( '.' );
                if( strList.Length != 3 ) {
                    return;
                }

                List<int> temp = new List<int>();
                foreach( string s in strList ) {
                    int value = 0;
                    if( int.TryParse( s, out value ) ) {
                        temp.Add( value );
                    }
                }

                if( temp.Count == 3 ) {
                    this.Set( temp[0], temp[1], temp[2] );
                }
            }

            public string GetStr() {
                string str = this.major.ToString() + "." +
                             this.minor.ToString() + "." +
                             this.release.ToString();
                return str;
            }

            /// <summary>
            /// Same packing as the accessor's GetCode, so both forms give equal codes for equal
            /// parts.
            /// </summary>
            public uint GetCode() {
                uint code = 0;
                code += (uint)this.major * 1000 * 1000;
                code += (uint)this.minor * 1000;
                code += (uint)this.release;
                return code;
            }
        }
    }
}
