/*
 * Loads MU3 ROM game data from version folders and .pac archives into in-memory dictionaries keyed
 * by ID, and answers lookups from them. MU3DataManager.initialize creates a Loader. The Loader
 * reads RomConfig.xml under the project root, mounts the base entries to find the newest
 * DataConfig.xml, then rebuilds the shared file system from base and option entries. The caller
 * then calls Loader.moveNext repeatedly. Each call advances a coroutine that reads one kind of
 * data (card, chara, skill, gacha, gacha ticket, book) in batches; when a kind finishes, its
 * dictionary is stored on the manager and the next kind starts. After the last kind, IsLoaded
 * becomes true and the data version is published to the common context.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using CardMaker.Common;
using CardMaker.Common.VFS;
using CardMaker.MU3.DataStudio;

using UnityEngine;

using Version = CardMaker.Common.Version;

namespace CardMaker.MU3 {
    /// <summary>
    /// Holds the loaded data tables and the virtual file system they came from; the nested Loader
    /// writes its private fields directly.
    /// </summary>
    public class MU3DataManager {
        #region struct
        [System.Runtime.InteropServices.StructLayout( System.Runtime.InteropServices.LayoutKind.Sequential, Size = 1 )]
        public struct MU3DataConfig {
            public Version Version { get; private set; }
            public Version CardMakerVersion { get; private set; }

            /// <summary>
            /// Converts each DataStudio version component to uint, for both the data version and
            /// the card maker version; the properties have private setters, so this constructor is
            /// the only way to fill them.
            /// </summary>
            public MU3DataConfig( DataConfig dataConfig ) {
                this.Version
                        = new Version(
                            (uint) dataConfig.version.major,
                            (uint) dataConfig.version.minor,
                            (uint) dataConfig.version.release );

                this.CardMakerVersion
                        = new Version(
                            (uint) dataConfig.cardMakerVersion.major,
                            (uint) dataConfig.cardMakerVersion.minor,
                            (uint) dataConfig.cardMakerVersion.release );
            }
        }

        /// <summary>
        /// DataStudioが生成するエクスポートディレクトリの各エントリ
        /// </summary>
        public struct DirectoryEntry {
            public const int Type_Rom    = 0;
            public const int Type_Option = 1;

            public int type_;
            public int version_;
            public string path_;
        };

        /// <summary>
        /// DirectoryEntryの比較
        /// </summary>
        private struct DirectoryEntryComparer : IComparer<DirectoryEntry> {
            public int Compare( DirectoryEntry x0, DirectoryEntry x1 ) {
                return x0.type_ == x1.type_ ? ( x1.version_ - x0.version_ ) : ( x1.type_ - x0.version_ );
            }
        }
        #endregion

        #region constants
        /// <summary>
        /// パス指定がない場合にStreamingAssetsを起点にするROMデータのルートディレクトリ
        /// </summary>
        public const string ProjectRoot = "/MU3/Data/";

        /// <summary>
        /// Name of the subfolder looked up inside each version folder of the option directory; only
        /// version folders that contain it are mounted as options.
        /// </summary>
        public const string OptionSubDirectory = "MU3";

        /// <summary>
        /// Appended directly to the project root, so a root passed to initialize needs its trailing
        /// separator.
        /// </summary>
        public const string RomConfigPath = "RomConfig.xml";

        /// <summary>
        /// Read from the root of each mounted entry; the one with the highest version code decides
        /// the data version, and option entries must match its major and minor.
        /// </summary>
        public const string DataConfigName = "DataConfig.xml";
        #endregion
        #region constants
        /// <summary>
        /// バージョンフォルダのパターン
        /// </summary>
        public const string DirectoryPattern = "A???";
        /// <summary>
        /// mu3.package互換のpacファイルのパターン
        /// </summary>
        public const string PackFilePattern = "A???.pac";
        #endregion

        #region accessor
        /// <summary>
        /// Cleared at the start of Loader.initialize and set only when the loader reaches its End
        /// state, so a failed or unfinished load reads false.
        /// </summary>
        public bool IsLoaded {
            get { return this.flags_[ Flag_Loaded ]; }
        }

        public RomConfig RomConfig {
            get { return this.romConfig_; }
        }

        public MU3DataConfig DataConfig {
            get { return this.dataConfig_; }
        }

        /// <summary>
        /// Full paths of the option folders (not packs) whose DataConfig matched; the list is
        /// rebuilt on each mount.
        /// </summary>
        public List<string> OptionPath {
            get { return this.optionPath_; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Returns null when RomConfig.xml cannot be read, no DataConfig.xml is found, or mounting
        /// fails. Otherwise the returned loader has already set up its first state and must be
        /// pumped with moveNext.
        /// </summary>
        public Loader initialize( string path = null ) {
            Loader loader = new Loader( this );
            return loader.initialize( path ) ? loader : null;
        }

        /// <summary>
        /// LoadのたびにDispose()を呼び出し、解放されていないリソースがあれば解放する必要がある
        /// </summary>
        public void dispose() {
            // Disposes the file system once; later calls see null and do nothing.
            if( this.fileSystem_ != null ) {
                this.fileSystem_.dispose();
                this.fileSystem_ = null;
            }
        }

        /// <summary>
        /// Goes through the mounted file system, so it depends on a completed initialize and on
        /// dispose not having been called.
        /// </summary>
        public IFile openFile( string path ) {
            return this.fileSystem_.openFile( path );
        }

        /// <summary>
        /// Returns null for an unknown ID; the dictionary itself stays null until the loader
        /// finishes the card state.
        /// </summary>
        public CardData getCard( int id ) {
            CardData data = null;
            this.cardData_.TryGetValue( id, out data );
            return data;
        }

        public IEnumerator<KeyValuePair<int, CardData>> getCardEnumerator() {
            return this.cardData_.GetEnumerator();
        }

        public CharaData getChara( int id ) {
            CharaData data = null;
            this.charaData_.TryGetValue( id, out data );
            return data;
        }

        /// <summary>
        /// Uses the card's ChoKaika skill ID when the flag is set, otherwise its normal skill ID;
        /// returns null if no skill has that ID.
        /// </summary>
        public SkillData getSkill( CardData cardData, bool isChoKaika ) {
            int id = isChoKaika ? cardData.ChoKaikaSkillID.GetID() : cardData.SkillID.GetID();
            SkillData data = null;
            this.skillData_.TryGetValue( id, out data );
            return data;
        }

        public GachaData getGacha( int id ) {
            GachaData data = null;
            this.gachaData_.TryGetValue( id, out data );
            return data;
        }

        public GachaTicketData getGachaTicket( int id ) {
            GachaTicketData data = null;
            this.gachaTicketData_.TryGetValue( id, out data );
            return data;
        }

        /// <summary>
        /// Scans all tickets linearly for the first whose gacha name ID and shot count both match,
        /// and returns null when none do. If several match, the one returned follows dictionary
        /// enumeration order.
        /// </summary>
        public GachaTicketData findGachaTicket( int gachaId, int rollCount ) {
            foreach( KeyValuePair<int, GachaTicketData> keyValue in this.gachaTicketData_ ) {
                GachaTicketData data = keyValue.Value;
                if( data.GachaName.GetID() == gachaId && data.GachaShotCount == rollCount ) {
                    return data;
                }
            }

            return null;
        }

        public BookData getBook( int id ) {
            BookData data = null;
            this.bookData_.TryGetValue( id, out data );
            return data;
        }
        #endregion
        #region private methods/fields
        public MU3DataManager() { }

        /// <summary>
        /// Bit mask used as the BitVector32 index for the loaded flag.
        /// </summary>
        public const int Flag_Loaded = 1 << 0;

        /// <summary>
        /// 一度のロードで処理する最大数
        /// </summary>
        public const int Step = 32;

        /// <summary>
        /// Either the StreamingAssets path plus ProjectRoot, or the caller's path as given.
        /// </summary>
        private string projectRoot_;
        private RomConfig romConfig_;
        private MU3DataConfig dataConfig_;
        private BitVector32 flags_ = new BitVector32();

        /// <summary>
        /// These tables are assigned one per loader state, in the order card, chara, skill, gacha,
        /// gacha ticket, book, and stay null until their state completes.
        /// </summary>
        private Dictionary<int, CardData> cardData_;
        private Dictionary<int, CharaData> charaData_;
        private Dictionary<int, SkillData> skillData_;
        private Dictionary<int, GachaData> gachaData_;
        private Dictionary<int, GachaTicketData> gachaTicketData_;
        private Dictionary<int, BookData> bookData_;

        /// <summary>
        /// Shared by the manager and its loader. Mount order sets the index of each mounted entry,
        /// and getDirectories uses that index for priority.
        /// </summary>
        private FileSystem fileSystem_ = new FileSystem();

        /// <summary>
        /// "MU3"オプションのサブディレクトリまでのパス
        /// </summary>
        private List<string> optionPath_ = new List<string>( 2 /* based OS and based Pack */ );
        #endregion

        /// <summary>
        /// Runs the load as a state machine. initialize mounts the data and sets up the first
        /// state. Each moveNext call advances the current coroutine until it ends, then stores its
        /// result and starts the next state.
        /// </summary>
        public class Loader : ILoader {
            #region nested types
            /// <summary>
            /// States run in declaration order from CardData to BookData, then End; Error is
            /// entered when any state ends without yielding a dictionary.
            /// </summary>
            private enum State {
                CardData,
                CharaData,
                SkillData,
                GachaData,
                GachaTicketData,
                BookData,
                End,
                Error,
            }
            #endregion

            /// <summary>
            /// Reused for building paths, so the per-file loop avoids allocating new builders.
            /// </summary>
            private StringBuilder stringBuilder_ = new StringBuilder();
            /// <summary>
            /// Shared read buffer grown by reserveBuffer; loadData's MemoryStream wraps it, so
            /// replacing the array requires recreating the stream.
            /// </summary>
            private byte[] buffer_ = new byte[ 1024 ];

            /// <summary>
            /// バージョンディレクトリでなく、各データディレクトリを保持する 結果ディレクトリ名 -> index
            /// </summary>
            private Dictionary<string, int> tmpDirectories_ = new Dictionary<string, int>( 128 );

            private MU3DataManager dataManager_;
            private RomConfig romConfig_;
            /// <summary>
            /// Chosen by deserializeLastDataConfig, and mount may replace it with an option config
            /// that has a newer card maker version. It is finally copied to the manager and to the
            /// common context.
            /// </summary>
            private DataConfig dataConfig_;
            private State state_;
            /// <summary>
            /// Current loadData coroutine; null before initialize and after End or Error, which
            /// makes moveNext return false.
            /// </summary>
            private IEnumerator proc_;

            internal Loader( MU3DataManager dataManager ) {
                this.dataManager_ = dataManager;
            }

            public bool initialize( string path ) {
                // Cleared first, so the manager reports not loaded if any step below fails.
                this.dataManager_.flags_[ Flag_Loaded ] = false;

                // 指定がなければStreamingAssetsからの相対パスでROMの起点ディレクトリを決める
                if( string.IsNullOrEmpty( path ) ) {
                    this.stringBuilder_.Length = 0;
                    this.dataManager_.projectRoot_
                            = this.stringBuilder_
                                .Append( UnityEngine.Application.streamingAssetsPath )
                                .Append( ProjectRoot )
                                .ToString();
                } else {
                    this.dataManager_.projectRoot_ = path;
                }

                // ROM設定をロードしてワーキングディレクトリを決める
                this.stringBuilder_.Length = 0;
                this.stringBuilder_.Append( this.dataManager_.projectRoot_ );
                this.stringBuilder_.Append( RomConfigPath );
                // A missing or unreadable RomConfig.xml makes deserialize return false instead of
                // throwing.
                if( !this.deserialize( out this.romConfig_, this.stringBuilder_.ToString() ) ) {
                    // 何もデータがなければ失敗
                    return false;
                }

                // ROMの場所は決まったが、決め打ちで優先順が高いから、場合によっては上書きする
                this.mountWithoutOptions();

                // ROM上のデータが最新かを確認するため
                this.dataConfig_ = this.deserializeLastDataConfig();
                if( this.dataConfig_ == null ) {
                    // データコンフィグが見つからなければROMデータとして扱えない
                    return false;
                }

                // The base-only mounts served only to find the DataConfig. They are dropped here
                // so mount can rebuild the file system from base and option entries with fresh
                // indices.
                this.dataManager_.fileSystem_.dispose();

                // ROM設定
                this.dataManager_.romConfig_ = this.romConfig_;

                // 必要なデータの入ったアーカイブをマウント
                if( !this.mount() ) {
                    return false;
                }

                // データコンフィグ
                this.dataManager_.dataConfig_ = new MU3DataConfig( this.dataConfig_ );

                // Reset before starting, because getResult sets it on failure. setNext then
                // creates the card coroutine without running any of it.
                this.IsErrorOccurred = false;
                this.setNext( State.CardData );

                return true;
            }

            public bool IsErrorOccurred { get; set; }

            /// <summary>
            /// Reads the value last yielded by the finished coroutine. If it is not a T, the loader
            /// switches to Error, and the returned null is what gets stored on the manager.
            /// </summary>
            private T getResult<T>( State nextState ) where T : class {
                T result = this.proc_.Current as T;
                if( result == null ) {
                    this.IsErrorOccurred = true;
                    this.setNext( State.Error );
                } else {
                    this.setNext( nextState );
                }

                return result;
            }

            /// <summary>
            /// Returns true while there is more to do. A call either advances the current coroutine
            /// one step, or, once it has finished, stores its result and starts the next state.
            /// After false is returned, check IsErrorOccurred to tell success from failure.
            /// </summary>
            public bool moveNext() {
                if( this.proc_ == null ) { return false; }

                // True means the coroutine paused after a batch or has just yielded its result;
                // false means the result in Current is ready to collect.
                if( this.proc_.MoveNext() ) { return true; }

                switch( this.state_ ) {
                    case State.CardData:
                        this.dataManager_.cardData_ = this.getResult<Dictionary<int, CardData>>( State.CharaData );
                        break;
                    case State.CharaData:
                        this.dataManager_.charaData_ = this.getResult<Dictionary<int, CharaData>>( State.SkillData );
                        break;
                    case State.SkillData:
                        this.dataManager_.skillData_ = this.getResult<Dictionary<int, SkillData>>( State.GachaData );
                        break;
                    case State.GachaData:
                        this.dataManager_.gachaData_ = this.getResult<Dictionary<int, GachaData>>( State.GachaTicketData );
                        break;
                    case State.GachaTicketData:
                        this.dataManager_.gachaTicketData_ = this.getResult<Dictionary<int, GachaTicketData>>( State.BookData );
                        break;
                    case State.BookData:
                        this.dataManager_.bookData_ = this.getResult<Dictionary<int, BookData>>( State.End );
                        break;
                    case State.End:
                    case State.Error:
                        return false;
                }

                // False right after entering End or Error, because setNext clears proc_ for both.
                return null != this.proc_;
            }

            /// <summary>
            /// Creating the iterator runs none of loadData's body; it starts on the next moveNext.
            /// </summary>
            private void setNext( State state ) {
                this.state_ = state;
                switch( state ) {
                    case State.CardData:
                        this.proc_ = this.loadData<CardData>( "card", "Card.xml" );
                        break;
                    case State.CharaData:
                        this.proc_ = this.loadData<CharaData>( "chara", "Chara.xml" );
                        break;
                    case State.SkillData:
                        this.proc_ = this.loadData<SkillData>( "skill", "Skill.xml" );
                        break;
                    case State.GachaData:
                        this.proc_ = this.loadData<GachaData>( "gacha", "Gacha.xml" );
                        break;
                    case State.GachaTicketData:
                        this.proc_ = this.loadData<GachaTicketData>( "gachaticket", "GachaTicket.xml" );
                        break;
                    case State.BookData:
                        this.proc_ = this.loadData<BookData>( "book", "Book.xml" );
                        break;
                    case State.End:
                        // データのバージョンを共通コンテキストのコンフィグにセットする
                        Config config
                                = new Config(
                                        new Version( (byte) this.dataConfig_.version.major, (byte) this.dataConfig_.version.minor, (byte) this.dataConfig_.version.release ),
                                        new Version( (byte) this.dataConfig_.cardMakerVersion.major, (byte) this.dataConfig_.cardMakerVersion.minor, (byte) this.dataConfig_.cardMakerVersion.release ) );

                        // The common context may not exist; the data is still marked loaded
                        // without it.
                        if( ContextBase<CommonContext>.Exists ) {
                            ContextBase<CommonContext>.Instance.MU3Config = config;
                        }

                        // The only place the loaded flag is set, so a load that ends in Error
                        // leaves IsLoaded false.
                        this.dataManager_.flags_[ Flag_Loaded ] = true;

                        this.proc_ = null;

                        break;
                    case State.Error:
                        this.proc_ = null;
                        break;
                }
            }

            /// <summary>
            /// Only grows, rounding up to a multiple of 1024: a request of 1500 becomes 1500 + 1023
            /// = 2523, masked to 2048. Existing contents are not kept.
            /// </summary>
            private void reserveBuffer( int size ) {
                if( this.buffer_.Length < size ) {
                    size += 1024 - 1;
                    size &= ~( 1024 - 1 );
                    this.buffer_ = new byte[ size ];
                }
            }

            /// <summary>
            /// Reads an XML file from an OS path and deserializes it as T. Any exception, including
            /// a missing file, gives false with a null result. A parse whose output is not a T
            /// still returns true, with a null result.
            /// </summary>
            private bool deserialize<T>( out T result, string path ) where T : class {
                try {
                    using( FileStream stream = new FileStream( path, FileMode.Open, FileAccess.Read ) ) {
                        using( StreamReader reader = new StreamReader( stream ) ) {
                            XElement node = XElement.Load( reader );
                            XmlDeserializer deserializer = new XmlDeserializer( typeof( T ) );
                            result = deserializer.deserialize( node ) as T;
                        }
                    }

                    return true;
                } catch( System.Exception ) {
                    result = null;
                    return false;
                }
            }

            /// <summary>
            /// Reads the whole file into the shared buffer and parses it from there; returns null
            /// when the read reports an error. Parse exceptions are not caught here, so callers
            /// wrap this call.
            /// </summary>
            private T deserialize<T>( IFile file ) where T : class {
                this.reserveBuffer( file.Size );
                if( file.read( 0, file.Size, this.buffer_ ) < 0 ) {
                    return null;
                }

                using( MemoryStream stream = new MemoryStream( this.buffer_, 0, file.Size, false ) ) {
                    using( StreamReader reader = new StreamReader( stream ) ) {
                        XElement node = XElement.Load( reader );
                        XmlDeserializer deserializer = new XmlDeserializer( typeof( T ) );
                        return deserializer.deserialize( node ) as T;
                    }
                }
            }

            /// <summary>
            /// Opens DataConfig.xml at the root of each mounted entry by index and keeps the one
            /// with the highest version code. Entries without the file, or whose parse throws, are
            /// skipped. Returns null when none parses.
            /// </summary>
            private DataConfig deserializeLastDataConfig() {
                DataConfig config = null;
                for( int i = 0; i < this.dataManager_.fileSystem_.Size; ++i ) {
                    IFile file = this.dataManager_.fileSystem_.openFile( i, DataConfigName );
                    if( file == null ) {
                        continue;
                    }

                    this.reserveBuffer( file.Size );

                    try {
                        DataConfig dataConfig = this.deserialize<DataConfig>( file );
                        // Example: configs with codes 10 and 12, mounted in that order, end with
                        // the 12 one; on equal codes the earlier entry is kept.
                        if( config == null || config.version.GetCode() < dataConfig.version.GetCode() ) {
                            config = dataConfig;
                        }
                    } catch( System.Exception ) {
                        continue;
                    } finally {
                        if( file != null ) {
                            file.close();
                        }
                    }
                }

                return config;
            }

            #region mount
            /// <summary>
            /// Orders by version ascending, and within one version puts non-option entries before
            /// option ones; entry type and path are not compared.
            /// </summary>
            private struct EntryComparer : IComparer<Entry> {
                public int Compare( Entry x0, Entry x1 ) {
                    return x0.version_ == x1.version_ ? x0.option_ - x1.option_ : x0.version_ - x1.version_;
                }
            }

            /// <summary>
            /// One mount candidate: a version folder (Type_OS) or a .pac file (Type_Pack). It
            /// carries the version parsed from its name and whether it came from the option
            /// directory.
            /// </summary>
            private struct Entry {
                public const short Type_OS   = 0;
                public const short Type_Pack = 1;

                public const short Option_No  = 0;
                public const short Option_Yes = 1;

                public int version_;
                public short type_;
                public short option_;
                public string path_;
            } // struct Entry

            /// <summary>
            /// バージョンディレクトリとパックファイルを列挙してエントリに追加する
            /// </summary>
            private void find( List<Entry> entries, string directory, bool option ) {
                // Only the entries added by this call are sorted, so entries from an earlier call
                // stay ahead of them.
                int beginEntries = entries.Count;

                DirectoryInfo rom = new DirectoryInfo( directory );
                // Throws when the directory does not exist; both callers catch this and mount
                // whatever was found before it.
                DirectoryInfo[] directories = rom.GetDirectories( DirectoryPattern, SearchOption.TopDirectoryOnly );

                for( int i = 0; i < directories.Length; ++i ) {
                    Entry entry = new Entry();

                    // The version is the three characters after the leading letter, so A012 gives
                    // 12; names that are not numeric there are skipped.
                    if( !int.TryParse( directories[ i ].Name.Substring( 1, 3 ), out entry.version_ ) ) {
                        continue;
                    }

                    if( option ) {
                        // For option folders the entry points at the MU3 subfolder inside the
                        // version folder, and version folders without that subfolder are skipped.
                        DirectoryInfo[] optionDirectories = directories[ i ].GetDirectories( OptionSubDirectory, SearchOption.TopDirectoryOnly );
                        if( optionDirectories.Length <= 0 ) {
                            continue;
                        }

                        entry.path_ = optionDirectories[ 0 ].FullName;
                    } else {
                        entry.path_ = directories[ i ].FullName;
                    }

                    entry.type_ = Entry.Type_OS;
                    entry.option_ = option ? Entry.Option_Yes : Entry.Option_No;
                    entries.Add( entry );
                }

                // Packs are taken as they are, even from the option directory, with no MU3
                // subfolder lookup.
                FileInfo[] files = rom.GetFiles( PackFilePattern );
                for( int i = 0; i < files.Length; ++i ) {
                    Entry entry = new Entry();

                    if( !int.TryParse( files[ i ].Name.Substring( 1, 3 ), out entry.version_ ) ) {
                        continue;
                    }

                    entry.type_ = Entry.Type_Pack;
                    entry.option_ = option ? Entry.Option_Yes : Entry.Option_No;
                    entry.path_ = files[ i ].FullName;
                    entries.Add( entry );
                }

                if( beginEntries < entries.Count ) {
                    entries.Sort( beginEntries, entries.Count - beginEntries, new EntryComparer() );
                }
            }

            /// <summary>
            /// Mounts only the project root's version folders and packs, in version order, so
            /// deserializeLastDataConfig can look for DataConfig.xml. initialize ignores its
            /// result; a missing root simply leaves nothing mounted.
            /// </summary>
            private bool mountWithoutOptions() {
                List<Entry> entries = new List<Entry>( 4 /* based OS and based Pack */ );

                try {
                    this.find( entries, this.dataManager_.projectRoot_, false );
                } catch( System.Exception ) {
                    // ex. C#.System.IO.DirectoryNotFoundException
                }

                try {
                    bool succeeded = true;
                    for( int i = 0; i < entries.Count; ++i ) {
                        switch( entries[ i ].type_ ) {
                            case Entry.Type_OS:
                                // The &= keeps mounting the remaining entries after a failure
                                // while still remembering that one failed.
                                succeeded &= this.dataManager_.fileSystem_.mountOS( entries[ i ].path_ );
                                break;
                            case Entry.Type_Pack:
                                succeeded &= this.dataManager_.fileSystem_.mountPack( entries[ i ].path_ );
                                break;
                        }
                    }

                    return succeeded;
                } catch( System.Exception ) {
                    return false;
                }
            }

            /// <summary>
            /// Compares major and minor only and ignores release, so 1.2.0 and 1.2.5 count as
            /// equal.
            /// </summary>
            private static bool equals( DataStudio.Version x0, DataStudio.Version x1 ) {
                return x0.major == x1.major && x0.minor == x1.minor;
            }

            /// <summary>
            /// Mounts base entries from the project root and option entries from romConfig_.optDir.
            /// Base entries stay mounted. An option entry is unmounted unless its DataConfig.xml
            /// exists and matches the chosen data version. A failed mount makes the result false,
            /// but the loop goes on.
            /// </summary>
            private bool mount() {
                List<Entry> entries = new List<Entry>( 8 /* RomDataのバージョン数 * (ベース, オプション) */ );

                try {
                    this.find( entries, this.dataManager_.projectRoot_, false );
                    this.find( entries, this.romConfig_.optDir, true );
                } catch( System.Exception ) {
                    // ex. C#.System.IO.DirectoryNotFoundException
                }

                IFile file = null;

                try {
                    this.dataManager_.optionPath_.Clear();

                    // これまで通り、適切な引数がなければマウントが失敗するような状態なら成功しないように
                    bool succeeded = true;
                    for( int i = 0; i < entries.Count; ++i ) {
                        // マウント前のマウント数がマウント先のインデックスになる
                        bool mounted = false;
                        int index = this.dataManager_.fileSystem_.Size;
                        switch( entries[ i ].type_ ) {
                            case Entry.Type_OS:
                                mounted = this.dataManager_.fileSystem_.mountOS( entries[ i ].path_ );
                                break;
                            case Entry.Type_Pack:
                                mounted = this.dataManager_.fileSystem_.mountPack( entries[ i ].path_ );
                                break;
                        }

                        if( !mounted ) {
                            succeeded = false;
                            continue;
                        }

                        // ROMファイルから追加したデータはオプションの必要性が無いので無視
                        if( entries[ i ].option_ == Entry.Option_No ) {
                            continue;
                        }

                        file = this.dataManager_.fileSystem_.openFile( index, DataConfigName );
                        if( file == null ) {
                            this.dataManager_.fileSystem_.unmount( index );
                            continue;
                        }

                        try {
                            DataConfig dataConfig = this.deserialize<DataConfig>( file );
                            // A different major or minor version unmounts the option; for example,
                            // data 1.2 with an option built for 1.3 is dropped.
                            if( this.dataConfig_ == null || !equals( dataConfig.version, this.dataConfig_.version ) ) {
                                this.dataManager_.fileSystem_.unmount( index );
                                continue;
                            }

                            // CardMakerバージョンがより新しいデータコンフィグを採用する
                            if( this.dataConfig_.cardMakerVersion.GetCode() < dataConfig.cardMakerVersion.GetCode() ) {
                                this.dataConfig_ = dataConfig;
                            }
                        } catch {
                            continue;
                        } finally {
                            file.close();
                        }

                        // Only folder options are recorded in optionPath_; pack options are
                        // mounted but not listed.
                        if( entries[ i ].type_ == Entry.Type_OS ) {
                            this.dataManager_.optionPath_.Add( entries[ i ].path_ );
                        }
                    }

                    return succeeded;
                } catch( System.Exception ) {
                    return false;
                } finally {
                    if( file != null ) {
                        file.close();
                    }
                }
            }
            #endregion

            /// <summary>
            /// 現状としては、すべて同じバージョンのものが存在し、開く対象のファイルまで同じなら、最後にマウントしたものを優先して開く
            /// </summary>
            private Dictionary<string, int> getDirectories( string directoryName, string fileName ) {
                // The returned dictionary is this reused field, so it is cleared and refilled on
                // every call.
                this.tmpDirectories_.Clear();

                // Walking from the highest mount index down, and keeping only the first index seen
                // for each folder name, makes later mounts win: if folder X holding the file
                // exists in mounts 0 and 3, X maps to 3.
                for( int i = this.dataManager_.fileSystem_.Size - 1; 0 <= i; --i ) {
                    IDirectory directory = this.dataManager_.fileSystem_.openDirectory( i, directoryName );
                    if( directory == null ) {
                        continue;
                    }

                    for( int j = 0; j < directory.NumDirectories; ++j ) {
                        IDirectory versionDirectory = directory.openDirectory( j );
                        // Version subfolders that lack the target file are left out.
                        if( 0 <= versionDirectory.findFile( fileName, 0, fileName.Length ) ) {
                            string key = versionDirectory.Name;
                            if( !this.tmpDirectories_.ContainsKey( key ) ) {
                                this.tmpDirectories_.Add( key, i );
                            }
                        }

                        versionDirectory.close();
                    }
                }

                return this.tmpDirectories_;
            }

            /// <summary>
            /// Disposes the object and clears the reference, so a second call does nothing.
            /// </summary>
            private static void dispose<T>( ref T x ) where T : class, IDisposable {
                if( x != null ) {
                    x.Dispose();
                    x = null;
                }
            }

            /// <summary>
            /// Coroutine that loads every fileName found under directoryName's subfolders into a
            /// dictionary keyed by GetID. It yields null to pause between batches, then yields the
            /// dictionary as its last value. On a parse exception it stops without yielding a
            /// dictionary, so Current holds none and getResult switches the loader to Error.
            /// </summary>
            private IEnumerator loadData<T>( string directoryName, string fileName ) where T : class, IIdentify {
                IFile file = null;

                MemoryStream memoryStream = new MemoryStream( this.buffer_, 0, this.buffer_.Length );
                StreamReader streamReader = new StreamReader( memoryStream );

                // ファイルからデータを読み込むシーケンスでは 数千の有効なデータをロードするので、 文字列処理をメモリ確保無しで終わらせたい
                this.stringBuilder_.Length = 0;

                // ロードするフレーム間隔を保つ為のカウント
                int count = 0;

                Dictionary<string, int> directories = this.getDirectories( directoryName, fileName );
                // Capacity is twice the folder count, so 100 folders reserve 200 slots.
                Dictionary<int, T> idToData = new Dictionary<int, T>( directories.Count << 1 );

                XmlDeserializer deserializer = new XmlDeserializer( typeof( T ) );

                foreach( KeyValuePair<string, int> keyValue in directories ) {
                    // 1フレームあたりの最大処理数
                    if( MU3DataManager.Step < ++count ) {
                        count = 0;
                        yield return null;
                    }

                    this.stringBuilder_.Length = 0;
                    // Builds a path such as card/<folder>/Card.xml, relative to the mount index
                    // that getDirectories chose.
                    string path = this.stringBuilder_.Append( directoryName ).Append( '/' ).Append( keyValue.Key ).Append( '/' ).Append( fileName ).ToString();

                    file = this.dataManager_.fileSystem_.openFile( keyValue.Value, path );
                    // A file missing from its chosen mount is skipped.
                    if( file == null ) {
                        continue;
                    }

                    this.reserveBuffer( file.Size );

                    // reserveBuffer may have replaced buffer_ while the old stream still wraps the
                    // old array, so both the reader and the stream are rebuilt over the new array.
                    if( memoryStream.Capacity < file.Size ) {
                        // 現実的には、すべてのデータがほとんど同じサイズで、 最初にサイズが大きくなることを想定しているので、
                        // リソース確保は一度にしたい
                        dispose( ref streamReader );
                        dispose( ref memoryStream );
                        memoryStream = new MemoryStream( this.buffer_, 0, this.buffer_.Length );
                        streamReader = new StreamReader( memoryStream );
                    }

                    memoryStream.Position = 0;
                    // Limits the stream to this file's bytes, so a larger earlier file left in the
                    // buffer is not read as part of this one.
                    memoryStream.SetLength( file.Size );

                    file.read( 0, file.Size, this.buffer_ );
                    file.close(); // file.openFile()したファイルを、別のオープン処理前に閉じる
                    file = null;

                    T data = null;
                    try {
                        XElement node = XElement.Load( streamReader );
                        data = deserializer.deserialize( node ) as T;
                    } catch( System.Exception ) {
                        dispose( ref streamReader );
                        dispose( ref memoryStream );
                        yield break;
                    }

                    // Null or IsInvalid entries are dropped without failing the load.
                    if( data == null || data.IsInvalid() ) {
                        continue;
                    }

                    // A later folder with the same ID replaces the earlier entry.
                    idToData[ data.GetID() ] = data;
                }

                dispose( ref streamReader );
                dispose( ref memoryStream );

                // Final yield; getResult reads it from Current once MoveNext returns false.
                yield return idToData;
            }
        } // public class Loader
    } // MU3DataManager
} // namespace CardMaker.MU3
