/*
 * Loads the card master data from XML through a virtual file system and serves it by numeric ID.
 * initialize creates a Loader, which reads RomConfig from a plain file, mounts versioned
 * directories and pack files, and then reads DataConfig through those mounts. The caller then
 * calls moveNext repeatedly. Each call advances an iterator that reads one XML file per
 * subdirectory for the current table, and each finished table is stored on the manager before the
 * next one starts. After the last table the card data are filtered, the Loaded flag is set and
 * moveNext returns false. IsErrorOccurred then tells success from failure.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Linq;
using System.Text;
using UnityEngine;
using CardMaker.MAI.MaiStudio;
using CardMaker.MAI.VFS;
using CardMaker.Common;

namespace CardMaker.MAI
{
    /// <summary>
    /// MAIマスターデータを管理するマネージャ.
    /// </summary>
    public class MAIDataManager
    {
        /// <summary>
        /// プロジェクトルート.
        /// </summary>
        public const string ProjectRoot = "/MAI/Data/";

        /// <summary>
        /// オプションデータの読み込みに使用するサブディレクトリ.
        /// </summary>
        public const string OptionSubDirectory = "/MAI";

        /// <summary>
        /// ロムコンフィグの名称.
        /// </summary>
        public const string RomConfigPath = "RomConfig.xml";

        /// <summary>
        /// データコンフィグの名称.
        /// </summary>
        public const string DataConfigName = "DataConfig.xml";

        /// <summary>
        /// マスターデータを前方検索するパターン.
        /// </summary>
        public const string DirectoryPattern = "A???";

        /// <summary>
        /// パックファイルを前方検索するパターン.
        /// </summary>
        public const string PackFilePattern = "A???.pac";

        /// <summary>
        /// ロード完了フラグ.
        /// </summary>
        public const int Flag_Loaded = 1 << 0;

        /// <summary>
        /// 一回の飛び越しに処理するデータの数.
        /// </summary>
        public const int Step = 32;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public MAIDataManager() { }

        /// <summary>
        /// Returns null when no CommonContext exists, so static helpers that call it, such as
        /// normalizeUserCard, need the context to be set up.
        /// </summary>
        public static MAIDataManager GetInstance()
        {
            if (!ContextBase<CommonContext>.Exists) return null;
            return ContextBase<CommonContext>.Instance.MAIDataManager;
        }

        /// <summary>
        /// The loader is returned only if the configs were read and the mounts succeeded. The
        /// caller must then drive it with moveNext until it returns false before the tables are
        /// usable.
        /// </summary>
        public Loader initialize(string path = null)
        {
            Loader loader = new Loader(this);
            return loader.initialize(path) ? loader : null;
        }

        /// <summary>
        /// ロード完了しているかどうか.
        /// </summary>
        public bool IsLoaded { get { return flags_[Flag_Loaded]; } }

        /// <summary>
        /// ロムコンフィグ.
        /// </summary>
        public RomConfig RomConfig { get { return romConfig_; } }

        /// <summary>
        /// データコンフィグ.
        /// </summary>
        public MAIDataConfig DataConfig { get { return dataConfig_; } }

        /// <summary>
        /// カードデータの一覧.
        /// </summary>
        public Dictionary<int, CardData> CardDataAll { get { return cardData_; } }

        /// <summary>
        /// MAIデータ管理を破棄します.
        /// </summary>
        public void dispose()
        {
            // Later calls after the first do nothing, because fileSystem_ is cleared to null.
            if (fileSystem_ != null)
            {
                fileSystem_.dispose();
                fileSystem_ = null;
            }
        }

        /// <summary>
        /// フォールバックした階層のファイルを開く.
        /// </summary>
        /// <param name="path">相対パス.</param>
        /// <returns>取得したファイルの参照を返す.</returns>
        public IFile openFile(string path)
        {
            // Requires that dispose has not run, since fileSystem_ is null afterwards.
            return fileSystem_.openFile(path);
        }

        /// <summary>
        /// カードを取得.
        /// </summary>
        /// <param name="id">カード識別子.</param>
        /// <returns>正しく見つかったら登録しているアドレスを返します.<br/>
        /// ハッシュに登録されていない要素を指定した場合、nullを返します.</returns>
        public CardData getCard(int id)
        {
            // cardData_ stays null until the loader finishes the card step, so these lookups only
            // work after loading. A missing ID gives null rather than an exception.
            CardData result = null;
            cardData_.TryGetValue(id, out result);
            return result;
        }

        public CardTypeData getCardTypeData(CardTypeName.Table id)
        {
            CardTypeData result = null;
            cardTypeData_.TryGetValue((int)id, out result);
            return result;
        }

        /// <summary>
        /// カードキャラクタを取得.
        /// </summary>
        /// <param name="id">カードキャラクタ識別子.</param>
        /// <returns>正しく見つかったら登録しているアドレスを返します.<br/>
        /// ハッシュに登録されていない要素を指定した場合、nullを返します.</returns>
        public CardCharaData getCardChara(int id)
        {
            CardCharaData result = null;
            cardCharaData_.TryGetValue(id, out result);
            return result;
        }

        /// <summary>
        /// カードキャラクタのパックを取得.
        /// </summary>
        /// <param name="id">カードキャラクタのパック識別子.</param>
        /// <returns>正しく見つかったら登録しているアドレスを返します.<br/>
        /// ハッシュに登録されていない要素を指定した場合、nullを返します.</returns>
        public CardCharaPackData getCardCharaPack(int id)
        {
            CardCharaPackData result;
            cardCharaPack_.TryGetValue(id, out result);
            return result;
        }

        /// <summary>
        /// Drops every card that MAIStudioHelper.isValid rejects. It runs once, at the end of
        /// loading.
        /// </summary>
        public void updateNormalizeCardData()
        {
            // カードデータが有効であるかチェック
            // 無効な場合は削除する
            List<int> removeList = new List<int>();
            // Keys are collected first and removed afterwards, because removing from a Dictionary
            // while enumerating it throws.
            foreach (var c in cardData_)
            {
                if (!MAIStudioHelper.isValid(c.Value))
                {
                    removeList.Add(c.Key);
                }
            }
            foreach (var id in removeList)
            {
                cardData_.Remove(id);
            }
        }

        public static UserCard normalizeUserCard(UserCard userCard)
        {
            if (userCard == null) return null;
            // Relies on GetInstance returning a loaded manager. The card type is looked up by
            // casting cardTypeId to the table enum.
            var cardType = GetInstance().getCardTypeData((CardTypeName.Table)userCard.cardTypeId);
            if (cardType == null) return null; // カードタイプなし
            // The caller receives a clone, and MAIRecoveryPrintInfo stores that clone back in
            // place of the original.
            var ucClone = userCard.Clone();
            return ucClone;
        }

        /// <summary>
        /// MAIのデータコンフィグの仕様.
        /// </summary>
        public struct MAIDataConfig
        {
            /// <summary>
            /// コンストラクタ.
            /// </summary>
            /// <param name="dataConfig">マスターデータのコンフィグを指定する.</param>
            public MAIDataConfig(DataConfig dataConfig)
            {
                // Each version component is cast to uint to build a Common.Version.
                Version = new Common.Version((uint)dataConfig.version.major, (uint)dataConfig.version.minor, (uint)dataConfig.version.release);
                CardMakerVersion = new Common.Version((uint)dataConfig.cardMakerVersion.major, (uint)dataConfig.cardMakerVersion.minor, (uint)dataConfig.cardMakerVersion.release);
            }
            /// <summary>
            /// データベースのバージョン.
            /// </summary>
            public Common.Version Version { get; private set; }
            /// <summary>
            /// カードメーカーのバージョン.
            /// </summary>
            public Common.Version CardMakerVersion { get; private set; }
        }

        /// <summary>
        /// 初期化シーケンサ.
        /// </summary>
        public class Loader : ILoader
        {
            /// <summary>
            /// ロムコンフィグとデータコンフィグを初期化する.
            /// </summary>
            /// <param name="path">優先的に初期化を行いたいマウントオブジェクトのパス.</param>
            /// <returns>ロムコンフィグとデータコンフィグの初期化が成功したかどうかを返す.</returns>
            /// <remarks>全てのフラグを落す</remarks>
            public bool initialize(string path)
            {
                // Cleared first so that IsLoaded reads false for the whole load, including when a
                // later step fails.
                dataManager_.flags_[Flag_Loaded] = false;

                // The default root is the streaming assets path plus ProjectRoot, which ends with
                // '/'. A caller-supplied path is joined to file names directly, so it needs a
                // trailing separator as well.
                if (string.IsNullOrEmpty(path))
                { stringBuilder_.Length = 0; dataManager_.projectRoot_ = stringBuilder_.Append(Application.streamingAssetsPath).Append(MAIDataManager.ProjectRoot).ToString(); }
                else { dataManager_.projectRoot_ = path; }

                stringBuilder_.Length = 0;
                stringBuilder_.Append(dataManager_.projectRoot_); stringBuilder_.Append(MAIDataManager.RomConfigPath);
                // RomConfig comes from the real file system because its optDir decides what
                // mount() adds.
                if (!deserialize<RomConfig>(out romConfig_, stringBuilder_.ToString())) { return false; }
                dataManager_.romConfig_ = romConfig_;

                // DataConfig is read only after mounting, because it is looked up through the
                // mounts rather than on disk.
                if (!mount()) { return false; }

                if (!deserializeFromVFS<DataConfig>(out dataConfig_, MAIDataManager.DataConfigName)) { return false; }
                dataManager_.dataConfig_ = new MAIDataConfig(dataConfig_);

                IsErrorOccurred = false;

                // Creates the first table iterator. Its body, including the directory scan, does
                // not run until the first moveNext.
                setNext(State.CardData);

                return true;
            }

            internal Loader(MAIDataManager dataManager)
            {
                dataManager_ = dataManager;
            }

            /// <summary>
            /// エラー引っ掛かった.
            /// </summary>
            public bool IsErrorOccurred { get; set; }

            /// <summary>
            /// A null or mistyped Current means the table iterator ended without producing its
            /// dictionary, as happens after loadData's yield break. The loader then switches to
            /// Error.
            /// </summary>
            private T getResult<T>(State nextState) where T : class
            {
                T result = proc_.Current as T;
                if (result == null) { IsErrorOccurred = true; setNext(State.Error); }
                else { setNext(nextState); }
                return result;
            }

            /// <summary>
            /// 次の状態へ遷移させることを表明します.
            /// </summary>
            /// <returns>処理が継続中ならtrueを返す.</returns>
            public bool moveNext()
            {
                if (proc_ == null) { return false; }
                // Returns true while the current table is still loading, including the pauses
                // yielded every Step files.
                if (proc_.MoveNext()) { return true; }

                // The transitions are fixed here, not by the enum's declared order: CardData,
                // CardTypeData, CardCharaData, CardCharaPackData, then End. Each finished result
                // is stored on the manager before setNext replaces the iterator.
                switch (state_)
                {
                    case State.CardData:
                        dataManager_.cardData_ = getResult<Dictionary<int, CardData>>(State.CardTypeData);
                        break;

                    case State.CardTypeData:
                        dataManager_.cardTypeData_ = getResult<Dictionary<int, CardTypeData>>(State.CardCharaData);
                        break;

                    case State.CardCharaData:
                        dataManager_.cardCharaData_ = getResult<Dictionary<int, CardCharaData>>(State.CardCharaPackData);
                        break;

                    case State.CardCharaPackData:
                        dataManager_.cardCharaPack_ = getResult<Dictionary<int, CardCharaPackData>>(State.End);
                        break;

                    case State.End:
                    case State.Error:
                        return false;
                }

                // Becomes false once setNext has reached End or Error, since both clear proc_.
                // Otherwise the next table has just been started and loading continues.
                return proc_ != null;
            }

            private void setNext(State state)
            {
                state_ = state;

                switch (state)
                {
                    case State.CardData:
                        proc_ = loadData<CardData>("card", "Card.xml");
                        break;

                    case State.CardTypeData:
                        proc_ = loadData<CardTypeData>("cardType", "CardType.xml");
                        break;

                    case State.CardCharaData:
                        proc_ = loadData<CardCharaData>("cardChara", "CardChara.xml");
                        break;

                    case State.CardCharaPackData:
                        proc_ = loadData<CardCharaPackData>("cardCharaPack", "CardCharaPack.xml");
                        break;

                    case State.End:
                        {
                            // The config is published to the shared context only if one exists.
                            // The card filtering and the Loaded flag below run either way.
                            Config config = new Config(
                                new Common.Version((byte)dataConfig_.version.major, (byte)dataConfig_.version.minor, (byte)dataConfig_.version.release),
                                new Common.Version((byte)dataConfig_.cardMakerVersion.major, (byte)dataConfig_.cardMakerVersion.minor, (byte)dataConfig_.cardMakerVersion.release)
                            );

                            if (ContextBase<CommonContext>.Exists) {
                                ContextBase<CommonContext>.Instance.MAIConfig = config;
                            }
                            // Normalization runs after all tables are stored, and the flag is set
                            // last, so IsLoaded becomes true only once the data are final.
                            dataManager_.updateNormalizeCardData();
                            dataManager_.flags_[Flag_Loaded] = true;
                            proc_ = null;
                            break;
                        }

                    case State.Error:
                        proc_ = null;
                        break;
                }
            }

            private void reserveBuffer(int size)
            {
                if (buffer_.Length < size) {
                    // Rounds the size up to a multiple of 1024; for example, 1500 becomes (1500 +
                    // 1023) & ~1023 = 2048. The old contents are not kept, and the buffer never
                    // shrinks.
                    size = (size + 1023) & ~1023;
                    buffer_ = new byte[size];
                }
            }

            /// <summary>
            /// Any exception while opening or parsing gives false and a null result.
            /// </summary>
            private bool deserialize<T>(out T result, string path) where T : class
            {
                try
                {
                    using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
                        using (var streamReader = new StreamReader(fileStream)) {
                            XElement element = XElement.Load(streamReader);
                            MAIXmlDeserializer deserializer = new MAIXmlDeserializer(typeof(T));
                            result = deserializer.deserialize(element) as T;
                        }
                    }
                    return true;
                }
                catch (Exception)
                {
                    result = default(T);
                    return false;
                }
            }

            private bool deserializeFromVFS<T>(out T result, string path) where T : class
            {
                // The path is resolved through the mounts, and null means no mount provides it.
                IFile file = dataManager_.fileSystem_.openFile(path);
                result = default(T);
                if (file == null) { return false; }
                reserveBuffer(file.Size);
                try
                {
                    // buffer_ can be larger than the file, so reading and the stream are limited
                    // to file.Size bytes.
                    if (file.read(0, file.Size, buffer_) < 0) { return false; }
                    using (var memoryStream = new MemoryStream(buffer_, 0, file.Size, false))
                    {
                        using (var streamReader = new StreamReader(memoryStream)) {
                            XElement element = XElement.Load(streamReader);
                            MAIXmlDeserializer deserializer = new MAIXmlDeserializer(typeof(T));
                            result = deserializer.deserialize(element) as T;
                        }
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    // Once the file is open it is closed on every path, including the early return
                    // after a failed read.
                    if (file != null) { file.close(); }
                }
                return true;
            }

            /// <summary>
            /// One mount candidate: the three-digit version from its name, whether it is a
            /// directory or a pack file, and the full path to mount.
            /// </summary>
            private struct Entry
            {
                public const int Type_OS = 0;
                public const int Type_Pack = 1;
                public int version_;
                public int type_;
                public string path_;
            }

            /// <summary>
            /// Example: the directories A001 and A002 plus the file A001.pac sort as A001
            /// directory, A001.pac, A002 directory. Version is compared first, and for equal
            /// versions Type_OS (0) comes before Type_Pack (1).
            /// </summary>
            private void find(List<Entry> entries, string directory, string optionPath)
            {
                var beginIndex = entries.Count;
                var parentDirectoryInfo = new DirectoryInfo(directory);
                var directories = parentDirectoryInfo.GetDirectories(MAIDataManager.DirectoryPattern, SearchOption.TopDirectoryOnly);
                for (int i = 0; i < directories.Length; ++i) {
                    Entry entry;
                    entry = new Entry();
                    // Characters 1 to 3 of the name must parse as an integer, and names where they
                    // do not are skipped.
                    if (!int.TryParse(directories[i].Name.Substring(1, 3), out entry.version_)) { continue; }
                    entry.type_ = Entry.Type_OS;
                    // optionPath is appended to each versioned directory, and a directory without
                    // that subpath is skipped.
                    if (!Directory.Exists(directories[i].FullName + optionPath)) { continue; }
                    entry.path_ = directories[i].FullName + optionPath;
                    entries.Add(entry);
                }
                var files = parentDirectoryInfo.GetFiles(MAIDataManager.PackFilePattern);
                for (int i = 0; i < files.Length; ++i) {
                    Entry entry;
                    entry = new Entry();
                    if (!int.TryParse(files[i].Name.Substring(1, 3), out entry.version_)) { continue; }
                    entry.type_ = Entry.Type_Pack;
                    entry.path_ = files[i].FullName;
                    entries.Add(entry);
                }
                var length = entries.Count - beginIndex;
                // Only the range added by this call is sorted, so the project root entries stay
                // ahead of the option directory entries in mount order.
                if (0 < length) { entries.Sort(beginIndex, length, default(EntryComparer)); }
            }

            private struct EntryComparer : IComparer<Entry>
            {
                public int Compare(Entry x0, Entry x1) { return (x0.version_ == x1.version_) ? (x0.type_ - x1.type_) : (x0.version_ - x1.version_); }
            }

            private bool mount()
            {
                List<Entry> entries = new List<Entry>(16);
                // Exceptions while scanning are swallowed, and whatever entries were gathered
                // before the failure are still mounted.
                try {
                    find(entries, dataManager_.projectRoot_, string.Empty);
                    find(entries, romConfig_.optDir, MAIDataManager.OptionSubDirectory);
                }
                catch (Exception)
                {
                }

                try
                {
                    bool result = true;
                    for (int i = 0; i < entries.Count; ++i) {
                        switch (entries[i].type_) {
                            // Every entry is attempted even after a failure, and the result
                            // becomes false if any mount fails.
                            case Entry.Type_OS: result &= dataManager_.fileSystem_.mountOS(entries[i].path_); break;
                            case Entry.Type_Pack: result &= dataManager_.fileSystem_.mountPack(entries[i].path_); break;
                        }
                    }

                    return result;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            /// <summary>
            /// Scans the mount indices from highest to lowest. The first index found for a
            /// subdirectory name is kept, so a name present in several mounts maps to the highest
            /// index that holds the file.
            /// </summary>
            private Dictionary<string, int> getDirectories(string directoryName, string fileName)
            {
                // 指定した名称を含む最上位ディレクトリを探す
                // 最上位ディレクトリに含まれるサブディレクトリの名称を返します
                tmpDirectories_.Clear();
                for (int i = dataManager_.fileSystem_.Size - 1; 0 <= i; --i)
                {
                    IDirectory directory = dataManager_.fileSystem_.openDirectory(i, directoryName);
                    if (directory == null) { continue; }
                    for (int j = 0; j < directory.NumDirectories; ++j)
                    {
                        IDirectory subDirectory = directory.openDirectory(j);
                        if (0 <= subDirectory.findFile(fileName, 0, fileName.Length))
                        {
                            string name = subDirectory.Name;
                            if (!tmpDirectories_.ContainsKey(name)) { tmpDirectories_.Add(name, i); }
                        }
                        subDirectory.close();
                        subDirectory = null;
                    }
                }
                // The returned dictionary is the shared tmpDirectories_, which the next call
                // clears. Only one table iterator runs at a time, so it is not cleared while
                // loadData is still enumerating it.
                return tmpDirectories_;
            }

            private static void dispose<T>(T x) where T : IDisposable
            {
                if (x != null) { x.Dispose(); }
            }

            /// <summary>
            /// The iterator yields null at intervals so the caller can spread the work, then
            /// finally yields a Dictionary keyed by GetID. On a parse error it ends with yield
            /// break instead, and no dictionary is produced.
            /// </summary>
            private IEnumerator loadData<T>(string directoryName, string fileName) where T : AccessorBase
            {
                IFile file = null;

                // The stream wraps buffer_ directly, so it has to be rebuilt whenever
                // reserveBuffer replaces the array.
                MemoryStream memoryStream = new MemoryStream(buffer_, 0, buffer_.Length);
                StreamReader streamReader = new StreamReader(memoryStream);

                Dictionary<string, int> directories = getDirectories(directoryName, fileName);
                // The initial capacity is twice the subdirectory count.
                Dictionary<int, T> idToData = new Dictionary<int, T>(directories.Count << 1);
                MAIXmlDeserializer deserializer = new MAIXmlDeserializer(typeof(T));

                stringBuilder_.Length = 0;

                {
                    int count = 0;
                    foreach (var keyValue in directories)
                    {
                        // Yields before the 33rd entry and then every 33 entries, because the
                        // check follows the increment and count restarts at 0.
                        if (Step < ++count) { count = 0; yield return null; }

                        // 文字列連結
                        stringBuilder_.Length = 0; string path = stringBuilder_.Append(directoryName).Append('/').Append(keyValue.Key).Append('/').Append(fileName).ToString();

                        // Example: directoryName "card", key "X" and fileName "Card.xml" give
                        // "card/X/Card.xml", opened in the mount index recorded for that key. A
                        // subdirectory whose file cannot be opened is skipped without error.
                        file = dataManager_.fileSystem_.openFile(keyValue.Value, path);
                        if (file == null) { continue; }

                        reserveBuffer(file.Size);

                        // A MemoryStream over a fixed array cannot grow, so after buffer_ has been
                        // enlarged a new stream and reader over the new array are needed.
                        if (memoryStream.Capacity < file.Size) {
                            dispose(streamReader);
                            dispose(memoryStream);
                            memoryStream = new MemoryStream(buffer_, 0, buffer_.Length);
                            streamReader = new StreamReader(memoryStream); 
                        }

                        memoryStream.Position = 0;
                        // Position and length are reset so the parser sees only this file's bytes,
                        // not leftovers from a larger earlier file.
                        memoryStream.SetLength(file.Size);
                        file.read(0, file.Size, buffer_);
                        file.close(); file = null;

                        T data = null;
                        try
                        {
                            // One malformed file aborts the whole table. moveNext then finds no
                            // dictionary and the loader goes to Error.
                            XElement element = XElement.Load(streamReader);
                            data = deserializer.deserialize(element) as T;
                        }
                        catch (Exception) { dispose(streamReader); dispose(memoryStream); yield break; }
                        // Entries that are null or disabled are left out without error.
                        if (data == null || data.IsDisable()) { continue; }
                        // The record receives its mount's directory path followed by
                        // directoryName/key/.
                        string addPath = dataManager_.fileSystem_.getDirectoryPath(keyValue.Value) + directoryName + "/" + keyValue.Key + "/";
                        data.AddPath(addPath);
                        // A later subdirectory with the same ID overwrites the earlier entry.
                        idToData[data.GetID()] = data;
                    }
                    dispose(streamReader);
                    dispose(memoryStream);
                    if (file != null) { file.close(); }
                }

                yield return idToData;
            }

            private enum State
            {
                CardData,             // カードデータ
                CardCharaData,        // カードキャラデータ
                CardCharaPackData,    // カードキャラパックデータ
                CardTypeData,         // カードタイプデータ
                End,                  // 正常終了
                Error,                // エラー終了
            }

            private MAIDataManager dataManager_;                                // データ管理オブジェクト
            private RomConfig romConfig_;                                       // ロムコンフィグ
            private DataConfig dataConfig_;                                     // データコンフィグ
            private StringBuilder stringBuilder_ = new StringBuilder();         // 文字列連結用
            private State state_;                                               // 状態
            private IEnumerator proc_;                                          // 処理生成器
            /// <summary>
            /// Starts at 1 KB and grows through reserveBuffer. It is shared by deserializeFromVFS
            /// and by every loadData iterator.
            /// </summary>
            private byte[] buffer_ = new byte[1024];                            // 作業用(バッファ)
            private Dictionary<string, int> tmpDirectories_ = new Dictionary<string, int>(128);        // 作業用(テンポラリディレクトリ)
        }

        private string projectRoot_;                                      // プロジェクトルート
        private RomConfig romConfig_;                                     // ロムコンフィグ
        private MAIDataConfig dataConfig_;                                // データコンフィグ
        private Dictionary<int, CardData> cardData_;                      // カードデータ
        private Dictionary<int, CardCharaData> cardCharaData_;            // カードキャラデータ
        private Dictionary<int, CardCharaPackData> cardCharaPack_;        // カードキャラパックデータ
        private Dictionary<int, CardTypeData> cardTypeData_;              // カードタイプデータ
        /// <summary>
        /// Flag_Loaded is a bit mask, and it serves as the BitVector32 index.
        /// </summary>
        private BitVector32 flags_ = new BitVector32();                   // 状態フラグ
        /// <summary>
        /// Created together with the manager, filled by the Loader's mounts and released in
        /// dispose.
        /// </summary>
        private VFS.FileSystem fileSystem_ = new VFS.FileSystem();        // 仮想FS
    }
}
