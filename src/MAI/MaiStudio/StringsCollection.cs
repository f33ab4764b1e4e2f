/*
 * Converts a serialized list of string IDs into a read-only accessor. The explicit operator on
 * Serialize.StringsCollection creates a new accessor and calls Init. Init casts each serialized
 * StringID to the accessor type and wraps the results in a ReadOnlyCollection. AddPath passes the
 * parent path on to every entry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SerializeStringsCollection = CardMaker.MAI.MaiStudio.Serialize.StringsCollection;

namespace CardMaker.MAI.MaiStudio {
    public class StringsCollection : AccessorBase {
        public ReadOnlyCollection<StringID> list { get; private set; }

        public StringsCollection() {
            // Starts as an empty read-only list, so list is never null before Init runs.
            this.list = new ReadOnlyCollection<StringID>( new List<StringID>() );
        }

        public void Init( SerializeStringsCollection sz ) {
            List<StringID> list = new List<StringID>();
            foreach( CardMaker.MAI.MaiStudio.Serialize.StringID id in sz.list ) {
                list.Add( (StringID)id );
            }
            this.list = new ReadOnlyCollection<StringID>( list );
        }
    }

    namespace Serialize {
        [System.Serializable]
        public class StringsCollection : SerializeBase {
            public List<StringID> list;

            public StringsCollection() {
                list = new List<StringID>();
            }

            public static explicit operator MaiStudio.StringsCollection( StringsCollection sz ) {
                MaiStudio.StringsCollection acc = new MaiStudio.StringsCollection();
                acc.Init( sz );
                return acc;
            }

            public override void AddPath( string parentPath ) {
                foreach( StringID s in list ) {
                    s.AddPath( parentPath );
                }
            }
        }
    }
}
