/*
 * Loads card and gacha definitions for the CHU data set into dictionaries keyed by id.
 * Loader.initialize reads RomConfig.xml from disk under the project root. It then mounts the
 * numbered directories and .pac files found under that root and under the ROM config's option
 * directory into one virtual file system, and reads DataConfig.xml through it. The caller then
 * calls moveNext repeatedly: each call advances an iterator that parses one XML file per data
 * directory and pauses at regular intervals, and a state machine moves from card data to gacha
 * data to the end, where the loaded flag is set. The manager's lookups read the dictionaries the
 * Loader filled.
 */
using CardMaker;
using CardMaker.CHU;
using CardMaker.CHU.VFS;
using System;
using System.Xml.Linq;
using IO = System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using CardMaker.CHU.ChuniStudio;
using CardData = CardMaker.CHU.ChuniStudio.CardData;
using AccessorBase = CardMaker.CHU.ChuniStudio.AccessorBase;
using CardMaker.Common;
using System.Text;
namespace CardMaker.CHU
{
  public class CHUDataManager
  {
    public CHUDataManager()
    {
      ;
    }
    /// <summary>
    /// Returns a Loader that has already read both configs and mounted the data, or null if any of
    /// those steps failed; the caller must still call moveNext until it returns false before the
    /// card and gacha lookups work.
    /// </summary>
    public Loader initialize(string path=null)
    {
      Loader result = new Loader(this);
      return result.initialize(path)==true ? result : null;
    }
    /// <summary>
    /// True only after the Loader reaches its End state; initialize clears it first, so a failed or
    /// unfinished load reads false.
    /// </summary>
    public bool IsLoaded
    {
      get { return flags_[Flag_Loaded]; }
    }
    public const string ProjectRoot = "/CHU/Data/";
    public const string OptionSubDirectory = "/CHU";
    public const string RomConfigPath = "RomConfig.xml";
    public const string DataConfigName = "DataConfig.xml";
    /// <summary>
    /// Data directories and pack files are named as one letter plus three digits; find parses those
    /// digits as the version that orders mounting.
    /// </summary>
    public const string DirectoryPattern = "A???";
    public const string PackFilePattern = "A???.pac";
    public const int Flag_Loaded = 1;
    /// <summary>
    /// Number of data directories loadData processes between pauses.
    /// </summary>
    public const int Step = 32;
    private string projectRoot_;
    private ChuniStudio.RomConfig romConfig_;
    private CHUDataConfig dataConfig_;
    private Dictionary<int, ChuniStudio.CardData> cardData_;
    private Dictionary<int, ChuniStudio.GachaData> gachaData_;
    private BitVector32 flags_ = new BitVector32();
    private FileSystem fileSystem_ = new FileSystem();
    public ChuniStudio.RomConfig RomConfig { get { return romConfig_; }}
    public CHUDataConfig DataConfig { get { return dataConfig_; } }
    /// <summary>
    /// Releases the file system and clears the reference, so a second call does nothing, but
    /// openFile afterwards would hit the null field.
    /// </summary>
    public void dispose()
    {
      if(fileSystem_ != null)
      {
        fileSystem_.dispose();
        fileSystem_ = null;
      }
    }
    public IFile openFile(string path)
    {
      return fileSystem_.openFile(path);
    }
    /// <summary>
    /// Returns null for an id that is not loaded; the dictionary exists only once the card stage of
    /// loading has finished.
    /// </summary>
    public CardData getCard(int id)
    {
      CardData result = null;
      cardData_.TryGetValue(id, out result);
      return result;
    }
    public IEnumerator<KeyValuePair<int, CardData>> getCardEnumerator()
    {
      return cardData_.GetEnumerator();
    }
    public GachaData getGacha(int id)
    {
      GachaData result = null;
      gachaData_.TryGetValue(id, out result);
      return result;
    }
    public int CardIdToCharaId(int cardId)
    {
      CardData data = getCard(cardId);
      if(data == null) return -1;
      // Rounds the card's character name id down to a multiple of ten, e.g. 12345 becomes 12340,
      // so all ids in one block of ten map to one character; an unknown card gives -1.
      return (data.chuniCharaName.id / 10) * 10;
    }
    public int CardIdToCharaPresentId(int cardId)
    {
      CardData data = getCard(cardId);
      if(data == null) return -1;
      return data.chuniPresentName.id;
    }
    /// <summary>
    /// Copies the data config's two major/minor/release triples into Version values for callers of
    /// DataConfig.
    /// </summary>
    public struct CHUDataConfig
    {
      public CHUDataConfig(DataConfig dataConfig) : this()
      {
        Version = new Common.Version((uint)dataConfig.version.major,
                                (uint)dataConfig.version.minor,
                                (uint)dataConfig.version.release);
        CardMakerVersion = new Common.Version((uint)dataConfig.cardMakerVersion.major,
                                            (uint)dataConfig.cardMakerVersion.minor,
                                            (uint)dataConfig.cardMakerVersion.release);
      }
      public Common.Version Version{get;private set;}
      public Common.Version CardMakerVersion{get;private set;}
    }
    /// <summary>
    /// Stepwise loader: each moveNext call advances the current stage's iterator, and when that
    /// iterator finishes, its result is stored on the manager and the next stage starts.
    /// </summary>
    public class Loader : ILoader
    {
      enum State
      {
        CardData,
        GachaData,
        End,
        Error,
      };
      private CHUDataManager dataManager_;
      private ChuniStudio.RomConfig romConfig_;
      private ChuniStudio.DataConfig dataConfig_;
      private State state_;
      /// <summary>
      /// Iterator for the current stage; it is null once the End or Error state is reached, which
      /// is how moveNext reports completion.
      /// </summary>
      private System.Collections.IEnumerator proc_;
      private StringBuilder stringBuilder_=new StringBuilder();
      /// <summary>
      /// Shared read buffer for XML files, grown by reserveBuffer and reused by every stage;
      /// loadData's memory stream wraps it directly.
      /// </summary>
      private byte[] buffer_ = new byte[1024];
      /// <summary>
      /// Reused result of getDirectories; it is cleared at each call, which works because only one
      /// stage's iterator enumerates it at a time.
      /// </summary>
      private Dictionary<string, int> tmpDirectories_ = new Dictionary<string, int>(128);
      internal Loader(CHUDataManager dataManager)
      {
        dataManager_ = dataManager;
      }
      public bool initialize(string path)
      {
        dataManager_.flags_[Flag_Loaded] = false;
        // With no path, the root is the streaming assets path plus ProjectRoot; a caller-supplied
        // path is used as is, so it needs its own trailing separator before RomConfig.xml is
        // appended.
        if(string.IsNullOrEmpty(path) == true)
        {
          stringBuilder_.Length = 0;
          dataManager_.projectRoot_ = stringBuilder_.Append(UnityEngine.Application.streamingAssetsPath)
                                                     .Append(CHUDataManager.ProjectRoot)
                                                     .ToString();
        }
        else dataManager_.projectRoot_ = path;
        stringBuilder_.Length = 0;
        stringBuilder_.Append(dataManager_.projectRoot_);
        stringBuilder_.Append(RomConfigPath);
        if(deserialize<ChuniStudio.RomConfig>(out romConfig_,
                                               stringBuilder_.ToString()) == false)
        {
          return false;
        }
        dataManager_.romConfig_ = romConfig_;
        // DataConfig.xml is read through the virtual file system, so mounting has to come first.
        if(mount() == false) return false;
        if(deserializeFromVFS<ChuniStudio.DataConfig>(out dataConfig_,
                                                     DataConfigName)==false)
        {
          return false;
        }
        dataManager_.dataConfig_ = new CHUDataConfig(dataConfig_);
        IsErrorOccurred = false;
        // Starts the card stage; nothing is parsed until the first moveNext.
        setNext(State.CardData);
        return true;
      }
      public bool IsErrorOccurred
      {
        get;
        set;
      }
      /// <summary>
      /// Takes the finished iterator's last value as the stage result; a null value or one of
      /// another type moves to Error and sets IsErrorOccurred, otherwise the next stage begins.
      /// </summary>
      private T getResult<T>(State nextState) where T: class
      {
        T result = proc_.Current as T;
        if(result == null)
        {
          IsErrorOccurred = true;
          setNext(State.Error);
        }
        else setNext(nextState);
        return result;
      }
      public bool moveNext()
      {
        if(proc_ == null) return false;
        // While the iterator still yields, there is more work; the stage result is collected only
        // when it ends.
        if(proc_.MoveNext()==true) return true;
        switch(state_)
        {
        case State.CardData:
          dataManager_.cardData_ = getResult<Dictionary<int, CardData>>(State.GachaData);
          break;
        case State.GachaData:
          dataManager_.gachaData_ = getResult<Dictionary<int, GachaData>>(State.End);
          break;
        case State.End:
        case State.Error:
          return false;
        }
        // True here means a new stage's iterator was created; End and Error clear proc_ and so
        // report false.
        return (null!=proc_);
      }
      private void setNext(State state)
      {
        state_ = state;
        switch(state)
        {
        case State.CardData:
          proc_ = loadData<ChuniStudio.CardData>("card", "Card.xml");
          break;
        case State.GachaData:
          proc_ = loadData<ChuniStudio.GachaData>("gacha", "Gacha.xml");
          break;
        case State.End:
          // Publishes the data config versions to the common context, if one exists, and marks the
          // manager loaded; here each version part is cast to byte.
          Common.Config config = new Common.Config(
                      new Common.Version((byte)dataConfig_.version.major,
                                          (byte)dataConfig_.version.minor,
                                          (byte)dataConfig_.version.release),
                      new Common.Version((byte)dataConfig_.cardMakerVersion.major,
                                          (byte)dataConfig_.cardMakerVersion.minor,
                                          (byte)dataConfig_.cardMakerVersion.release));
          if(CommonContext.Exists == true)
          {
            CommonContext.Instance.CHUConfig = config;
          }
          dataManager_.flags_[Flag_Loaded] = true;
          proc_ = null;
          break;
        case State.Error:
          proc_ = null;
          break;
        }
      }
      private void reserveBuffer(int size)
      {
        // Grows the buffer only when it is too small, rounding up to a multiple of 1024: for 1500,
        // adding 1023 gives 2523 and clearing the low ten bits gives 2048. Existing contents are
        // not kept.
        if(buffer_.Length < size)
        {
          size += 1024 - 1;
          size &= ~(1024 - 1);
          buffer_ = new byte[size];
        }
      }
      /// <summary>
      /// Reads an XML file from the real file system; any exception, including a missing file,
      /// gives false with a null result, while a parse whose cast yields null still returns true.
      /// </summary>
      private bool deserialize<T>(out T result, string path) where T: class
      {
        try
        {
          using(var fileStream = new IO.FileStream(path,
                                                     IO.FileMode.Open,
                                                     IO.FileAccess.Read))
          {
            using(var reader = new IO.StreamReader(fileStream))
            {
              var element = XElement.Load(reader);
              CHUXmlDeserializer deserializer = new CHUXmlDeserializer(typeof(T));
              result = deserializer.deserialize(element) as T;
            }
          }
          return true;
        }
        catch(Exception)
        {
          result = null;
          return false;
        }
      }
      /// <summary>
      /// Like deserialize, but reads through the virtual file system into the shared buffer; the
      /// memory stream covers only file.Size bytes so leftover bytes beyond it are not parsed, and
      /// the opened file is closed on every path.
      /// </summary>
      private bool deserializeFromVFS<T>(out T result, string path) where T: class
      {
        IFile file = dataManager_.fileSystem_.openFile(path);
        result = null;
        if(file == null) return false;
        reserveBuffer(file.Size);
        try
        {
          if(file.read(0, file.Size, buffer_) < 0) return false;
          using(var fileStream = new IO.MemoryStream(buffer_, 0, file.Size, false))
          {
            using(var reader = new IO.StreamReader(fileStream))
            {
              var element = XElement.Load(reader);
              CHUXmlDeserializer deserializer = new CHUXmlDeserializer(typeof(T));
              result = deserializer.deserialize(element) as T;
            }
          }
        }
        catch(Exception)
        {
          return false;
        }
        finally
        {
          if(file != null) file.close();
        }
        return true;
      }
      /// <summary>
      /// One mount candidate: a version directory (Type_OS) or a pack file (Type_Pack) with its
      /// parsed three-digit version.
      /// </summary>
      private struct Entry
      {
        public const int Type_OS = 0;
        public const int Type_Pack = 1;
        public int version_;
        public int type_;
        public string path_;
      }
      private struct EntryComparer : IComparer<Entry>
      {
        public int Compare(Entry x0, Entry x1)
        {
          // Orders by version ascending, and at equal versions a directory before a pack, e.g.
          // A001 directory, A001.pac, A002 directory.
          return (x0.version_==x1.version_ ? x0.type_ - x1.type_ : x0.version_ - x1.version_);
        }
      }
      /// <summary>
      /// Appends the entries found in one directory and sorts only the newly added range, so
      /// entries from an earlier call stay ahead of these regardless of version.
      /// </summary>
      private void find(List<Entry> entries, string directory, string optionPath)
      {
        int numEntries = entries.Count;
        var info = new IO.DirectoryInfo(directory);
        var osDirs = info.GetDirectories(CHUDataManager.DirectoryPattern, IO.SearchOption.TopDirectoryOnly);
        for(int i = 0; i < osDirs.Length; ++i)
        {
          var item = new Entry();
          // Characters 1 to 3 of the name give the version; names whose digits don't parse are
          // skipped.
          if(int.TryParse(osDirs[i].Name.Substring(1, 3), out item.version_) == false) continue;
          item.type_ = Entry.Type_OS;
          // A version directory counts only if it contains optionPath, which is empty for the
          // project root and /CHU under the option directory.
          if(IO.Directory.Exists(osDirs[i].FullName + optionPath) == false)
          {
            continue;
          }
          item.path_ = osDirs[i].FullName + optionPath;
          entries.Add(item);
        }
        var packs = info.GetFiles(CHUDataManager.PackFilePattern);
        for(int i = 0; i < packs.Length; ++i)
        {
          var item = new Entry();
          if(int.TryParse(packs[i].Name.Substring(1, 3), out item.version_) == false) continue;
          item.type_ = Entry.Type_Pack;
          item.path_ = packs[i].FullName;
          entries.Add(item);
        }
        if(numEntries < entries.Count)
        {
          entries.Sort(numEntries, entries.Count - numEntries, new EntryComparer());
        }
        return;
      }
      private bool mount()
      {
        var entries = new List<Entry>(16);
        try
        {
          // Project root entries are collected first, so they are mounted before the option
          // directory's; an exception in either search keeps whatever entries were gathered, and
          // mounting goes on.
          find(entries, dataManager_.projectRoot_, string.Empty);
          find(entries, romConfig_.optDir, CHUDataManager.OptionSubDirectory);
        }
        catch(Exception)
        {
        }
        try
        {
          bool result = true;
          // Every entry is mounted even after a failure, and any single failure makes the result
          // false.
          for(int i = 0; i < entries.Count; ++i)
          {
            switch(entries[i].type_)
            {
            case Entry.Type_OS       : result &= dataManager_.fileSystem_.mountOS(entries[i].path_);   break;
            case Entry.Type_Pack     : result &= dataManager_.fileSystem_.mountPack(entries[i].path_); break;
            }
          }
          return result;
        }
        catch(Exception)
        {
          return false;
        }
      }
      /// <summary>
      /// Maps each subdirectory name under directoryName that contains fileName to the file system
      /// index where it was found; indices are walked from Size-1 down and the first hit is kept,
      /// so a name present at several indices resolves to the highest one.
      /// </summary>
      private Dictionary<string, int> getDirectories(string directoryName, string fileName)
      {
        tmpDirectories_.Clear();
        for(int i = dataManager_.fileSystem_.Size - 1; 0 <= i; --i)
        {
          IDirectory directory = dataManager_.fileSystem_.openDirectory(i, directoryName);
          if(directory == null) continue;
          for(int j = 0; j < directory.NumDirectories; ++j)
          {
            IDirectory openDirectory = directory.openDirectory(j);
            if(0 <= openDirectory.findFile(fileName, 0, fileName.Length))
            {
              var directoryName_ = openDirectory.Name;
              if(tmpDirectories_.ContainsKey(directoryName_) == false)
              {
                tmpDirectories_.Add(directoryName_, i);
              }
            }
            openDirectory.close();
          }
        }
        return tmpDirectories_;
      }
      private static void dispose<T>(T x) where T: IDisposable
      {
        if(x!=null) x.Dispose();
      }
      /// <summary>
      /// Iterator body for one stage: it yields null to pause every Step directories and yields the
      /// id-to-data dictionary as its final value; a parse exception ends it without that
      /// dictionary, which getResult turns into the Error state.
      /// </summary>
      private System.Collections.IEnumerator loadData<T>(string directoryName, string fileName) where T: AccessorBase
      {
        IFile file = null;
        IO.MemoryStream memoryStream = new IO.MemoryStream(buffer_, 0, buffer_.Length);
        IO.StreamReader streamReader = new IO.StreamReader(memoryStream);
        var directories = getDirectories(directoryName, fileName);
        var idToData = new Dictionary<int, T>(directories.Count << 1);
        CHUXmlDeserializer deserializer = new CHUXmlDeserializer(typeof(T));
        stringBuilder_.Length = 0;
        int count = 0;
        foreach(var keyValue in directories)
        {
          // count first exceeds Step on the 33rd entry and is then reset, so the pauses come
          // before entries 33, 66, and so on.
          if(Step < ++count)
          {
            count = 0;
            yield return null;
          }
          stringBuilder_.Length = 0;
          string path = stringBuilder_.Append(directoryName)
                                      .Append('/')
                                      .Append(keyValue.Key)
                                      .Append('/')
                                      .Append(fileName)
                                      .ToString();
          file = dataManager_.fileSystem_.openFile(keyValue.Value, path);
          if(file == null) continue;
          reserveBuffer(file.Size);
          // reserveBuffer may have replaced buffer_ with a larger array while the stream and
          // reader still wrap the old one, so both are rebuilt over the new buffer.
          if(memoryStream.Capacity < file.Size)
          {
            dispose(streamReader);
            dispose(memoryStream);
            memoryStream = new IO.MemoryStream(buffer_, 0, buffer_.Length);
            streamReader = new IO.StreamReader(memoryStream);
          }
          memoryStream.Position = 0;
          // Setting the length to the file size makes the reader see only this file's bytes within
          // the larger buffer.
          memoryStream.SetLength(file.Size);
          file.read(0, file.Size, buffer_);
          file.close();
          file = null;
          T data = null;
          try
          {
            var element = XElement.Load(streamReader);
            data = deserializer.deserialize(element) as T;
          }
          catch(Exception)
          {
            dispose(streamReader);
            dispose(memoryStream);
            yield break;
          }
          // Null or invalid data is skipped rather than failing the stage.
          if(data == null || data.IsInvalid()==true) continue;
          // Records where this entry came from: the directory path at that index plus
          // directoryName/name/.
          var addPath = dataManager_.fileSystem_.getDirectoryPath(keyValue.Value)
                      + directoryName + "/" + keyValue.Key + "/";
          data.AddPath(addPath);
          // A duplicate id overwrites the earlier entry, so the directory enumerated later wins.
          idToData[data.GetID()] = data;
        }
        dispose(streamReader);
        dispose(memoryStream);
        if(file != null) file.close();
        yield return idToData;
      }
    }
  }
}
