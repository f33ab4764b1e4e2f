/*
 * Locates asset bundles on disk, loads them with their dependencies, counts references to them,
 * and runs the start-up steps that read configuration and move between scenes. AssetBundleDB keeps
 * one instance per Title. Each instance reads a binary list of bundles from the streaming assets
 * folder. Option directories can then add bundles or replace ones with the same name. A bundle is
 * found by searching its roots from the last one added. CommonDataLoader runs four loaders one
 * after another across frames. SceneLoader loads a scene asynchronously, reports progress to a
 * callback, and then hands an Intent to a handler in the new scene.
 */
namespace CardMaker.Common
{
    public class AssetBundleDB
    {
        /// <summary>
        /// Entry is the in-memory form of one editor build entry. object_ is not saved, and load
        /// always leaves it null.
        /// </summary>
        public struct Entry
        {
            public int type_;
            public string name_;
            public string path_;
            public bool divide_;
            public bool recurse_;
            public UnityEngine.Object object_;

            public Entry(int type, string name, string path, bool divide, bool recurse)
            {
                type_ = type;
                name_ = name;
                path_ = path;
                divide_ = divide;
                recurse_ = recurse;
                object_ = null;
            }

            /// <summary>
            /// The defaults are an empty name and path, no divide, and recurse on.
            /// </summary>
            public Entry(int type)
            {
                type_ = type;
                name_ = string.Empty;
                path_ = string.Empty;
                divide_ = false;
                recurse_ = true;
                object_ = null;
            }
        }

        /// <summary>
        /// EntrySave has the same fields as Entry except object_, so JsonUtility can read it as
        /// part of EntrySet.
        /// </summary>
        [System.Serializable]
        public struct EntrySave
        {
            public int type_;
            public string name_;
            public string path_;
            public bool divide_;
            public bool recurse_;

            public EntrySave(int type, string name, string path, bool divide, bool recurse)
            {
                type_ = type;
                name_ = name;
                path_ = path;
                divide_ = divide;
                recurse_ = recurse;
            }
        }

        public struct AssetBundleInfo
        {
            public int id_;
            public string name_;
            public int numDependencies_;
            public int[] dependencies_;

            /// <summary>
            /// The values are read in this order: an int32 id, a length-prefixed BinaryReader
            /// string for the name, an int32 count, and then that many int32 dependency values.
            /// Each dependency value is later used as an index into the set's arrays. A negative
            /// count makes the array allocation throw, and that exception ends the whole read.
            /// </summary>
            public static AssetBundleInfo read(System.IO.BinaryReader reader)
            {
                AssetBundleInfo info = new AssetBundleInfo();
                info.id_ = reader.ReadInt32();
                info.name_ = reader.ReadString();
                info.numDependencies_ = reader.ReadInt32();
                info.dependencies_ = new int[info.numDependencies_];
                for (int i = 0; i < info.numDependencies_; ++i)
                {
                    info.dependencies_[i] = (int)reader.ReadInt32();
                }
                return (info);
            }
        }

        public struct AssetBundleSet
        {
            public int numAssetBundles_;
            public AssetBundleInfo[] assetBundles_;

            /// <summary>
            /// Maps each bundle name to its array index. It is null until read has run initialize,
            /// so IsValid reports whether a set was actually read.
            /// </summary>
            private System.Collections.Generic.Dictionary<string, int> nameToIndex_;

            public static AssetBundleSet read(System.IO.BinaryReader reader)
            {
                AssetBundleSet assetBundleSet = new AssetBundleSet();
                assetBundleSet.numAssetBundles_ = (int)reader.ReadInt32();
                assetBundleSet.assetBundles_ = new AssetBundleInfo[assetBundleSet.numAssetBundles_];
                for (int i = 0; i < assetBundleSet.numAssetBundles_; ++i)
                {
                    assetBundleSet.assetBundles_[i] = AssetBundleInfo.read(reader);
                }
                assetBundleSet.initialize();
                return (assetBundleSet);
            }

            public bool IsValid
            {
                get
                {
                    return (null != nameToIndex_);
                }
            }

            /// <summary>
            /// Merges a second list in the same format into this set. A name that is not yet known
            /// is added at the end. A name that is already known replaces the entry at its existing
            /// index, so its cache slot and any dependency values that point to that index stay
            /// valid.
            /// </summary>
            public void append(System.IO.BinaryReader reader)
            {
                int numAssetBundles = (int)reader.ReadInt32();
                // The array is grown by the full incoming count before reading. When entries are
                // replaced, the array ends up longer than numAssetBundles_, so numAssetBundles_ is
                // the real count, not the array length.
                System.Array.Resize<AssetBundleInfo>(ref assetBundles_, (numAssetBundles_ + numAssetBundles));
                for (int i = 0; i < numAssetBundles; ++i)
                {
                    AssetBundleInfo info = AssetBundleInfo.read(reader);
                    int index = findIndex(info.name_);
                    if (index < 0)
                    {
                        assetBundles_[numAssetBundles_] = info;
                        nameToIndex_.Add(info.name_, numAssetBundles_);
                        ++numAssetBundles_;
                    }
                    else
                    {
                        assetBundles_[index] = info;
                    }
                }
            }

            public int findIndex(string name)
            {
                int index;
                // The lookup is case-sensitive. Because of this, the string overloads in
                // AssetBundleDB lowercase the name before calling it.
                return ((true == nameToIndex_.TryGetValue(name, out index)) ? index : -1);
            }

            /// <summary>
            /// Dictionary.Add throws on a duplicate key. A file that lists the same name twice
            /// therefore fails to read, and the caller's catch handles the failure.
            /// </summary>
            private void initialize()
            {
                if (null == nameToIndex_)
                {
                    nameToIndex_ = new System.Collections.Generic.Dictionary<string, int>(numAssetBundles_);
                }
                for (int i = 0; i < numAssetBundles_; ++i)
                {
                    nameToIndex_.Add(assetBundles_[i].name_, i);
                }
            }
        }

        /// <summary>
        /// Holds the runtime state for one bundle index: the loaded bundle, a reference count and a
        /// Status_ value. The methods are called on array elements, such as
        /// assetBundles_[id].inc(), so they change the stored element. Copying an element into a
        /// local variable first would lose the change.
        /// </summary>
        protected struct AssetBundleCache
        {
            public UnityEngine.AssetBundle assetBundle_;
            public int referenceCount_;
            public int status_;
            public void inc()
            {
                ++referenceCount_;
            }
            /// <summary>
            /// The count never goes below zero, so extra dec calls have no effect.
            /// </summary>
            public void dec()
            {
                if (0 < referenceCount_)
                {
                    --referenceCount_;
                }
            }
            /// <summary>
            /// Unloads only when no references remain. The status is reset only if a bundle was
            /// actually held.
            /// </summary>
            public void unload(bool unloadLoaded)
            {
                if (referenceCount_ <= 0)
                {
                    referenceCount_ = 0;
                    if (null != assetBundle_)
                    {
                        assetBundle_.Unload(unloadLoaded);
                        assetBundle_ = null;
                        status_ = 0;
                    }
                }
            }
            /// <summary>
            /// Ignores the reference count and always clears the count and the status, even when no
            /// bundle is held.
            /// </summary>
            public void forceUnload(bool unloadLoaded)
            {
                referenceCount_ = 0;
                status_ = 0;
                if (null != assetBundle_)
                {
                    assetBundle_.Unload(unloadLoaded);
                    assetBundle_ = null;
                }
            }
        }

        public struct BuildSettings
        {
            public int targetPlatform_;
            public bool useLZMA_;
        }

        [System.Serializable]
        public struct EntrySet
        {
            public int targetPlatform_;
            public bool useLZMA_;
            public System.Collections.Generic.List<EntrySave> entries_;
        }

        public const string DataDir = "/EditorData/EditorAssetBundleBuilder/";
        public const int Type_DirectoryPath = 0;
        public const int Type_PackBegin = 1;
        public const int Type_PackEntry = 2;
        public const int Type_PackEnd = 3;

        public const int Status_NotLoaded = 0;
        public const int Status_Loading = 1;
        public const int Status_Loaded = 2;

        /// <summary>
        /// The _Option values use the same asset directory and set file as their base title, as the
        /// arrays below show. Only their DataNames entries differ.
        /// </summary>
        public enum Title : int
        {
            MU3,
            Chunithm,
            Maimai,
            Common,
            MU3_Option,
            Chunithm_Option,
            Maimai_Option,
            Num,
        };

        public static readonly string[] DataNames = new string[(int)Title.Num]{
            "assets_mu3.txt",
            "assets_chu.txt",
            "assets_mai.txt",
            "assets_com.txt",
            "assets_mu3_option.txt",
            "assets_chu_option.txt",
            "assets_mai_option.txt"
        };

        public static readonly string[] AssetDirs = new string[(int)Title.Num]{
            "/assets_mu3/",
            "/assets_chu/",
            "/assets_mai/",
            "/assets_com/",
            "/assets_mu3/",
            "/assets_chu/",
            "/assets_mai/"
        };

        public static readonly string[] AssetSetNames = new string[(int)Title.Num]{
            "assets_mu3.bytes",
            "assets_chu.bytes",
            "assets_mai.bytes",
            "assets_com.bytes",
            "assets_mu3.bytes",
            "assets_chu.bytes",
            "assets_mai.bytes"
        };

        /// <summary>
        /// One slot per Title. A slot is null until initialize fills it and again after terminate.
        /// </summary>
        private static AssetBundleDB[] instance_ = new AssetBundleDB[(int)Title.Num];

        private int title_;
        protected AssetBundleSet assetBundleSet_;
        /// <summary>
        /// Runtime cache slots that match assetBundleSet_.assetBundles_ index for index. It is
        /// resized whenever the set grows.
        /// </summary>
        protected AssetBundleCache[] assetBundles_;
        /// <summary>
        /// A shared scratch buffer. Every method that uses it sets Length to 0 first, because each
        /// one builds a new path in it.
        /// </summary>
        protected System.Text.StringBuilder stringBuilder_ = new System.Text.StringBuilder(128);
        /// <summary>
        /// Search roots for bundle files. The streaming assets directory is added first, and option
        /// directories follow in the order they were appended.
        /// </summary>
        protected System.Collections.Generic.List<string> root_ = new System.Collections.Generic.List<string>(2);

        /// <summary>
        /// Reads the editor's JSON entry list for a title. A missing file gives an empty list and
        /// the default settings.
        /// </summary>
        public static System.Collections.Generic.List<Entry> load(out BuildSettings buildSettings, int title, bool loadObject)
        {
            buildSettings = new BuildSettings();
            // This platform value is the default. It is also used when the file holds a value of
            // zero or less.
            buildSettings.targetPlatform_ = 5;
            buildSettings.useLZMA_ = false;

            System.Collections.Generic.List<Entry> entries = new System.Collections.Generic.List<Entry>(16);
            string path = UnityEngine.Application.dataPath + "/../EditorData/EditorAssetBundleBuilder/" + AssetBundleDB.DataNames[title];
            if (false == System.IO.File.Exists(path))
            {
                return (entries);
            }

            // Read and parse errors are swallowed. The result keeps any entries and settings that
            // were set before the failure.
            try
            {
                string text = System.IO.File.ReadAllText(path);
                AssetBundleDB.EntrySet entrySet = new AssetBundleDB.EntrySet();
                entrySet = UnityEngine.JsonUtility.FromJson<EntrySet>(text);
                buildSettings.targetPlatform_ = entrySet.targetPlatform_;
                buildSettings.useLZMA_ = entrySet.useLZMA_;
                if (buildSettings.targetPlatform_ <= 0)
                {
                    buildSettings.targetPlatform_ = 5;
                }
                if (null == entrySet.entries_)
                {
                    return (entries);
                }
                for (int i = 0; i < entrySet.entries_.Count; ++i)
                {
                    AssetBundleDB.Entry entry = new Entry(
                        entrySet.entries_[i].type_,
                        entrySet.entries_[i].name_,
                        entrySet.entries_[i].path_,
                        entrySet.entries_[i].divide_,
                        entrySet.entries_[i].recurse_
                    );
                    entries.Add(entry);
                }
            }
            catch
            {
            }

            return (entries);
        }

        public static AssetBundleDB getInstance(Title title)
        {
            return (instance_[(int)title]);
        }

        /// <summary>
        /// Does nothing if the title already has an instance, so repeated calls keep the first
        /// instance and its loaded state.
        /// </summary>
        public static void initialize(Title title)
        {
            int titleIndex = (int)title;
            if (null != instance_[titleIndex])
            {
                return;
            }
            instance_[titleIndex] = new AssetBundleDB();
            instance_[titleIndex].title_ = titleIndex;
            instance_[titleIndex].loadAssetBundleSet();
        }

        /// <summary>
        /// The order of the directories matters. Later directories are searched first by findFile,
        /// and their entries replace earlier entries that have the same name.
        /// </summary>
        public static void initialize(Title title, System.Collections.Generic.List<string> optionDirectories)
        {
            int titleIndex = (int)title;
            if (null != instance_[titleIndex])
            {
                return;
            }
            instance_[titleIndex] = new AssetBundleDB();
            instance_[titleIndex].title_ = titleIndex;
            instance_[titleIndex].loadAssetBundleSet();
            if (null != optionDirectories)
            {
                for (int i = 0, numDirectories = optionDirectories.Count; i < numDirectories; ++i)
                {
                    instance_[titleIndex].appendAssetBundleSet(optionDirectories[i]);
                }
            }
        }

        /// <summary>
        /// Unloads every bundle regardless of its reference count and then frees the slot, so
        /// initialize can build a new instance.
        /// </summary>
        public static void terminate(Title title)
        {
            int titleIndex = (int)title;
            if (null == instance_[titleIndex])
            {
                return;
            }
            instance_[titleIndex].forceUnloadAll(false);
            instance_[titleIndex] = null;
        }

        /// <summary>
        /// There is no range check. The id must be a valid index into assetBundles_, or the array
        /// access throws.
        /// </summary>
        public void incRefCount(int assetBundleId)
        {
            assetBundles_[assetBundleId].inc();
        }
        public void decRefCount(int assetBundleId)
        {
            assetBundles_[assetBundleId].dec();
        }

        /// <summary>
        /// Respects reference counts. Bundles that still have references stay loaded.
        /// </summary>
        public virtual void unloadAll(bool unloadLoaded = false)
        {
            if (null == assetBundles_)
            {
                return;
            }
            for (int i = 0; i < assetBundles_.Length; ++i)
            {
                assetBundles_[i].unload(unloadLoaded);
            }
        }

        public virtual void forceUnloadAll(bool unloadLoaded = false)
        {
            if (null == assetBundles_)
            {
                return;
            }
            for (int i = 0; i < assetBundles_.Length; ++i)
            {
                assetBundles_[i].forceUnload(unloadLoaded);
            }
        }

        public virtual void unload(string assetBundleName, bool unloadDependencies = false, bool unloadLoaded = false)
        {
            int assetBundleId = assetBundleSet_.findIndex(assetBundleName.ToLower());
            if (0 > assetBundleId)
            {
                return;
            }
            unload(assetBundleId, unloadDependencies, unloadLoaded);
        }

        /// <summary>
        /// When unloadDependencies is set, it goes depth-first through all transitive dependencies
        /// before the bundle itself. Each one is unloaded only if its own reference count is zero
        /// or less.
        /// </summary>
        public virtual void unload(int assetBundleId, bool unloadDependencies = false, bool unloadLoaded = false)
        {
            if (0 > assetBundleId || assetBundleSet_.numAssetBundles_ <= assetBundleId)
            {
                return;
            }
            if (true == unloadDependencies)
            {
                for (int i = 0; i < assetBundleSet_.assetBundles_[assetBundleId].numDependencies_; ++i)
                {
                    unload(assetBundleSet_.assetBundles_[assetBundleId].dependencies_[i], true, unloadLoaded);
                }
            }
            assetBundles_[assetBundleId].unload(unloadLoaded);
        }

        /// <summary>
        /// Returns the bundle's index, or -1 when the lowercased name is not in the set.
        /// </summary>
        public virtual int exists(string assetBundleName)
        {
            return assetBundleSet_.findIndex(assetBundleName.ToLower());
        }

        public virtual UnityEngine.AssetBundle getAssetBundle(int assetBundleId)
        {
            return (assetBundles_[assetBundleId].assetBundle_);
        }
        
        /// <summary>
        /// A null bundle is ignored. A bundle already held in the slot is unloaded with false, so
        /// assets already loaded from it stay alive, and then it is replaced. The status becomes
        /// Loaded.
        /// </summary>
        public virtual void setAssetBundle(int assetBundleId, UnityEngine.AssetBundle assetBundle)
        {
            if (null == assetBundle)
            {
                return;
            }
            if (null != assetBundles_[assetBundleId].assetBundle_)
            {
                assetBundles_[assetBundleId].assetBundle_.Unload(false);
            }
            assetBundles_[assetBundleId].assetBundle_ = assetBundle;
            assetBundles_[assetBundleId].status_ = AssetBundleDB.Status_Loaded;
        }

        /// <summary>
        /// Returns the set's own dependency array, not a copy, so writing to it changes the set.
        /// </summary>
        public virtual void getAssetBundleDependencies(out int numDependencies, out int[] dependencies, int assetBundleId)
        {
            numDependencies = assetBundleSet_.assetBundles_[assetBundleId].numDependencies_;
            dependencies = assetBundleSet_.assetBundles_[assetBundleId].dependencies_;
        }

        public virtual int getAssetBundleStatus(int assetBundleId)
        {
            return (assetBundles_[assetBundleId].status_);
        }

        public virtual void setAssetBundleStatus(int assetBundleId, int status)
        {
            assetBundles_[assetBundleId].status_ = status;
        }

        /// <summary>
        /// Loads the bundle and all of its dependencies on demand, then loads one asset from it by
        /// name. The method returns null when the bundle is unknown or cannot be loaded. Reference
        /// counts are not changed.
        /// </summary>
        public virtual UnityEngine.Object load(string assetBundleName, string name)
        {
            int assetBundleId = assetBundleSet_.findIndex(assetBundleName.ToLower());
            if (0 > assetBundleId)
            {
                return (null);
            }
            UnityEngine.AssetBundle assetBundle = this.loadAssetBundleInternal(assetBundleId);
            if (null == assetBundle)
            {
                return (null);
            }
            return (assetBundle.LoadAsset(name));
        }

        public virtual UnityEngine.Object load(int assetBundleId, string name)
        {
            if (0 > assetBundleId || assetBundleSet_.numAssetBundles_ <= assetBundleId)
            {
                return (null);
            }
            UnityEngine.AssetBundle assetBundle = this.loadAssetBundleInternal(assetBundleId);
            if (null == assetBundle)
            {
                return (null);
            }
            return (assetBundle.LoadAsset(name));
        }

        /// <summary>
        /// Returns the first existing file, searching roots from last to first. For example, with
        /// roots [streaming/assets_x/, D:/opt/assets_x/], a file in D:/opt wins over the same file
        /// in streaming. The method returns null if no root has the file.
        /// </summary>
        private string findFile(string name)
        {
            for (int i = root_.Count - 1; 0 <= i; --i)
            {
                stringBuilder_.Length = 0;
                string path = stringBuilder_.Append(root_[i]).Append(name).ToString();
                if (true == System.IO.File.Exists(path))
                {
                    return (path);
                }
            }
            return (null);
        }

        /// <summary>
        /// Loads dependencies first by recursing on their indices, then this bundle. A bundle
        /// already in the cache is reused without touching the disk.
        /// </summary>
        private UnityEngine.AssetBundle loadAssetBundleInternal(int id)
        {
            for (int i = 0; i < assetBundleSet_.assetBundles_[id].numDependencies_; ++i)
            {
                int dependencyId = assetBundleSet_.assetBundles_[id].dependencies_[i];
                // The result is ignored, so a dependency that fails to load does not stop this
                // bundle from loading.
                this.loadAssetBundleInternal(dependencyId);
            }

            UnityEngine.AssetBundle assetBundle = null;
            if (null != assetBundles_[id].assetBundle_)
            {
                assetBundle = assetBundles_[id].assetBundle_;
            }
            else
            {
                string path = findFile(assetBundleSet_.assetBundles_[id].name_);
                if (null != path)
                {
                    assetBundle = UnityEngine.AssetBundle.LoadFromFile(path);
                }
                // When no root holds the file, or LoadFromFile fails, the slot is left unchanged
                // and null is returned.
                if (null == assetBundle)
                {
                    return (null);
                }
                assetBundles_[id].assetBundle_ = assetBundle;
                assetBundles_[id].status_ = AssetBundleDB.Status_Loaded;
            }
            return (assetBundle);
        }

        /// <summary>
        /// Starts an asynchronous load without loading dependencies. The status stays Loading until
        /// setAssetBundle or setAssetBundleStatus changes it, and the bundle is not stored here.
        /// </summary>
        public virtual UnityEngine.AssetBundleCreateRequest createAssetBundleRequest(int id)
        {
            // Roots are searched through findFile, as in the synchronous load; the streaming
            // assets root path is used when no root holds the file.
            string path = findFile(assetBundleSet_.assetBundles_[id].name_);
            if (null == path)
            {
                this.stringBuilder_.Length = 0;
                this.stringBuilder_.Append(UnityEngine.Application.streamingAssetsPath).Append(AssetDirs[title_]).Append(assetBundleSet_.assetBundles_[id].name_);
                path = this.stringBuilder_.ToString();
            }
            UnityEngine.AssetBundleCreateRequest request = UnityEngine.AssetBundle.LoadFromFileAsync(path);
            assetBundles_[id].status_ = AssetBundleDB.Status_Loading;
            return (request);
        }

        public void printReferenceCount()
        {
            for (int i = 0; i < assetBundleSet_.numAssetBundles_; ++i)
            {

            }
        }

        /// <summary>
        /// Adds an option root and merges that root's set file into the current set. The root is
        /// added to root_ before the file is opened, so it stays searchable even if reading the set
        /// fails.
        /// </summary>
        public void appendAssetBundleSet(string root)
        {
            try
            {
                stringBuilder_.Length = 0;
                stringBuilder_.Append(root);
                // Backslashes are replaced only in the root part. The directory and file names
                // appended after it already use forward slashes.
                stringBuilder_.Replace('\\', '/');
                string path = stringBuilder_.Append(AssetDirs[title_]).ToString();
                root_.Add(path);
                path = stringBuilder_.Append(AssetSetNames[title_]).ToString();
                using (System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open))
                {
                    using (System.IO.BinaryReader reader = new System.IO.BinaryReader(stream))
                    {
                        assetBundleSet_.append(reader);
                        reader.Close();
                    }
                }
                // Array.Resize keeps the existing cache slots, so bundles that are already loaded
                // and their counts survive the append.
                System.Array.Resize<AssetBundleCache>(ref assetBundles_, assetBundleSet_.numAssetBundles_);
            }
            catch
            {
                System.Diagnostics.Debug.Assert(false);
            }
        }

        /// <summary>
        /// Reads the base set from the streaming assets directory, then starts an empty cache of
        /// the same size.
        /// </summary>
        protected void loadAssetBundleSet()
        {
            AssetBundleSet assetBundleSet = new AssetBundleSet();
            assetBundleSet.numAssetBundles_ = 0;
            assetBundleSet.assetBundles_ = null;

            try
            {
                stringBuilder_.Length = 0;
                string path = stringBuilder_.Append(UnityEngine.Application.streamingAssetsPath).Append(AssetDirs[title_]).ToString();
                root_.Add(path);
                path = stringBuilder_.Append(AssetSetNames[title_]).ToString();
                using (System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open))
                {
                    using (System.IO.BinaryReader reader = new System.IO.BinaryReader(stream))
                    {
                        assetBundleSet = AssetBundleSet.read(reader);
                    }
                }
                // Bundles held by an earlier cache are released, subject to their counts, before
                // the cache array is replaced.
                this.unloadAll();
                assetBundles_ = new AssetBundleCache[assetBundleSet.numAssetBundles_];
            }
            catch
            {
                System.Diagnostics.Debug.Assert(false);
            }
            // This is assigned even when reading failed. In that case the set has zero bundles and
            // a null name map, so IsValid is false.
            assetBundleSet_ = assetBundleSet;
        }
    }
}


namespace CardMaker.Common
{
    public class CommonResourceManager
    {
        /// <summary>
        /// Picks one texture name for each of the two named games, and uses the third name for any
        /// other value. It loads that texture from the Common instance, where the bundle and the
        /// asset have the same name. AssetBundleDB.initialize(Title.Common) must have run first,
        /// because getInstance returns null before that.
        /// </summary>
        public static UnityEngine.Sprite loadLogo(CommonStatic.Game gameId)
        {
            string name;
            switch (gameId)
            {
                case CommonStatic.Game.Ongeki:
                    name = "UI_CMN_Logo_Ongeki";
                    break;
                case CommonStatic.Game.Chunithm:
                    name = "UI_CMN_TitleBt_CHUNITHM";
                    break;
                default:
                    name = "UI_CMN_TitleBt_Maimai";
                    break;
            }
            UnityEngine.Texture2D tex = AssetBundleDB.getInstance(AssetBundleDB.Title.Common).load(name, name) as UnityEngine.Texture2D;
            if (null != tex)
            {
                // The sprite covers the whole texture.
                UnityEngine.Rect rect = new UnityEngine.Rect(0, 0, tex.width, tex.height);
                UnityEngine.Vector2 pivot = new UnityEngine.Vector2(0.5f, 0.5f);     // センターを軸に
                return (Utility.createSprite(tex, rect, pivot));
            }
            return (null);
        }
    }
}


namespace CardMaker.Common
{
    /// <summary>
    /// Runs the version-config loader and then the three data-manager loaders, one at a time across
    /// frames. Result reports the combined outcome.
    /// </summary>
    public class CommonDataLoader : UnityEngine.MonoBehaviour
    {
        public enum Status
        {
            Loading,
            Success,
            Fail
        }
        public enum Title
        {
            Common,
            Ongeki,
            Chunithm,
            Maimai,
            Num
        }

        public const string Name = "CommonDataLoader";

        /// <summary>
        /// Describes the XML shape that XmlDeserializer fills for DataConfig.xml: a version element
        /// with major, minor and release.
        /// </summary>
        private class DataConfig
        {
            public class Version
            {
                public uint major {
                    get;
                    private set;
                }
                public uint minor {
                    get;
                    private set;
                }
                public uint release {
                    get;
                    private set;
                }
            }
            public Version version {
                get; private set;
            }
        }

        private class RomConfig
        {
            public class Version
            {
                public uint major {
                    get;
                    private set;
                }
                public uint minor {
                    get;
                    private set;
                }
                public uint release {
                    get;
                    private set;
                }
            }
            public Version version {
                get; private set;
            }
        }

        /// <summary>
        /// Reads the data and rom configuration XML files and stores their versions in
        /// CommonContext.
        /// </summary>
        private class Loader : ILoader
        {
            public const string RomConfigPath = "/RomConfig.xml";
            private const string DataConfigPath = "/DataConfig.xml";
            /// <summary>
            /// Each ? matches exactly one character, so only four-character directory names that
            /// start with A are considered.
            /// </summary>
            private const string DirectoryPattern = "A???";

            private enum State
            {
                Load,
                Success,
                Error,
            }

            private State state_;

            public Loader()
            {}

            public bool IsErrorOccurred {
                get {
                    return (state_ == State.Error);
                }
            }

            /// <summary>
            /// Does all of its work in the first call and always returns false, so Update finishes
            /// it in one frame. A call that does not throw leaves state_ at Load, which
            /// IsErrorOccurred counts as success.
            /// </summary>
            public bool moveNext()
            {
                switch (state_) {
                case State.Load:
                    try {
                        CommonContext context = ContextBase<CommonContext>.Instance;

                        byte[] data = System.IO.File.ReadAllBytes(getDataConfigPath());
                        using (System.IO.MemoryStream stream = new System.IO.MemoryStream(data)) {
                            using (System.IO.StreamReader reader = new System.IO.StreamReader(stream)) {                            
                                System.Xml.Linq.XElement xml = System.Xml.Linq.XElement.Load(reader);
                                XmlDeserializer deserializer = new XmlDeserializer(typeof(DataConfig));
                                DataConfig dataConfig = deserializer.deserialize(xml) as DataConfig;
                                context.CardMakerDataVersion = new Version(
                                    dataConfig.version.major,
                                    dataConfig.version.minor,
                                    dataConfig.version.release);
                            }
                        }

                        // This runs only if the data config succeeded. Any exception before it
                        // skips the rom config and sets Error.
                        data = System.IO.File.ReadAllBytes(getRomConfigPath());
                        using (System.IO.MemoryStream stream = new System.IO.MemoryStream(data)) {
                            using (System.IO.StreamReader reader = new System.IO.StreamReader(stream)) {
                                System.Xml.Linq.XElement xml = System.Xml.Linq.XElement.Load(reader);
                                XmlDeserializer deserializer = new XmlDeserializer(typeof(RomConfig));
                                RomConfig romConfig = deserializer.deserialize(xml) as RomConfig;
                                context.CardMakerRomVersion = new Version(
                                    romConfig.version.major,
                                    romConfig.version.minor,
                                    romConfig.version.release);
                            }
                        }
                    }
                    catch {
                        state_ = State.Error;
                    }
                    break;
                case State.Success:
                case State.Error:
                    break;
                default:
                    break;
                }
                return (false);
            }

            private string getRomConfigPath()
            {
                return (UnityEngine.Application.streamingAssetsPath + RomConfigPath);
            }

            /// <summary>
            /// Uses the data config from the highest-numbered A??? option directory that contains
            /// one. If there is no such directory, it falls back to the streaming assets copy.
            /// </summary>
            private string getDataConfigPath()
            {
                string path = UnityEngine.Application.streamingAssetsPath + DataConfigPath;
                if (false == System.IO.Directory.Exists("C:/mount/Option/")) {
                    return (path);
                }
                
                int maxId = 0;
                string optionFile = string.Empty;
                try {
                    System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo("C:/mount/Option/");
                    System.IO.DirectoryInfo[] dirs =
                        directoryInfo.GetDirectories(
                            DirectoryPattern,
                            System.IO.SearchOption.TopDirectoryOnly);
                    for (int i = dirs.Length - 1; 0 <= i; --i) {
                        int num = 0;
                        // The three characters after A must parse as an int. For example, A012
                        // gives 12, and names that don't parse are skipped.
                        if (false == int.TryParse(dirs[i].Name.Substring(1, 3), out num)) {
                            continue;
                        }
                        // Equal numbers still replace the current choice, and maxId starts at 0,
                        // so A000 can win. For example, with A001 and A003 both holding the file,
                        // A003 is chosen.
                        if (num < maxId) {
                            continue;
                        }
                        string file = dirs[i] + CommonDataLoader.Loader.DataConfigPath;
                        if (false == System.IO.File.Exists(file)) {
                            continue;
                        }
                        maxId = num;
                        optionFile = file;
                    }
                }
                catch {
                }
                // Errors while scanning are swallowed, and so is a scan that finds no file. Both
                // fall back to the streaming assets path.
                return (string.IsNullOrEmpty(optionFile) ? path : optionFile);
            }
        }

        /// <summary>
        /// loading_ is the index of the loader that is running, and it reaches 4 when all loaders
        /// are done. succeeded_ counts the loaders that finished without an error.
        /// </summary>
        private int loading_;
        private int succeeded_;
        private ILoader[] loader_ = new ILoader[4];

        public CommonDataLoader()
        {
        }

        public static CommonDataLoader create()
        {
            UnityEngine.GameObject gameObject = new UnityEngine.GameObject(Name);
            return (gameObject.AddComponent<CommonDataLoader>());
        }

        /// <summary>
        /// Success needs all four loaders counted as successful. A loader that errored, or was null
        /// and skipped, gives Fail. For example, three successes give loading_ 4 and succeeded_ 3,
        /// so the result is Fail.
        /// </summary>
        public Status Result {
            get {
                if (loading_ < 4) {
                    return (Status.Loading);
                }
                else if (loading_ <= succeeded_) {
                    return (Status.Success);
                }
                return (Status.Fail);
            }
        }

        /// <summary>
        /// The object survives scene changes, so loading continues while scenes are switched.
        /// </summary>
        private void Start()
        {
            UnityEngine.Object.DontDestroyOnLoad(this.gameObject);

            CommonContext context = ContextBase<CommonContext>.Instance;

            loader_[0] = new Loader();

            loader_[1] = context.MU3DataManager.initialize(null);

            loader_[2] = context.CHUDataManager.initialize(null);

            loader_[3] = context.MAIDataManager.initialize(null);
        }

        /// <summary>
        /// Loaders that finish are dropped and the next one is tried in the same frame. A loader
        /// that returns true from moveNext stops the loop until the next frame.
        /// </summary>
        private void Update()
        {
            for (; loading_ < 4; ++loading_) {
                if (null == loader_[loading_]) {
                    continue;
                }
                if (false == loader_[loading_].moveNext()) {
                    if (false == loader_[loading_].IsErrorOccurred) {
                        ++succeeded_;
                    }
                    loader_[loading_] = null;
                }
                else {
                    break;
                }
            }
        }
    }
}


namespace CardMaker.Common
{
    /// <summary>
    /// Carries the target scene, the previous and the loaded scenes, and an untyped argument list
    /// from the caller to the loaded scene's handler.
    /// </summary>
    public class Intent
    {
        public UnityEngine.SceneManagement.LoadSceneMode loadSceneMode_;
        public string sceneName_;
        public UnityEngine.SceneManagement.Scene prevScene_;
        public UnityEngine.SceneManagement.Scene scene_;
        private System.Collections.Generic.List<object> arguments_ = new System.Collections.Generic.List<object>(8);

        public Intent() { }

        public void clear()
        {
            sceneName_ = string.Empty;
            prevScene_ = default(UnityEngine.SceneManagement.Scene);
            scene_ = default(UnityEngine.SceneManagement.Scene);
            arguments_.Clear();
        }

        public void clearArguments()
        {
            arguments_.Clear();
        }

        /// <summary>
        /// Returns this, so calls can be chained, as in add(a).add(b).
        /// </summary>
        public Intent add(object arg)
        {
            arguments_.Add(arg);
            return (this);
        }

        public int numArguments()
        {
            return (arguments_.Count);
        }

        public object get(int index)
        {
            return (arguments_[index]);
        }

        /// <summary>
        /// Only a boxed int matches. Any other type, including other number types, gives defValue.
        /// Like every accessor here, an index out of range throws.
        /// </summary>
        public int asInt(int index, int defValue = 0)
        {
            return (arguments_[index] is int ? (int)arguments_[index] : defValue);
        }

        public float asFloat(int index, float defValue = 0)
        {
            return (arguments_[index] is float ? (float)arguments_[index] : defValue);
        }

        /// <summary>
        /// Null, or a value that is not a string, gives string.Empty.
        /// </summary>
        public string asString(int index)
        {
            return (arguments_[index] is string ? (string)arguments_[index] : string.Empty);
        }

        public T asClass<T>(int index) where T : class
        {
            return (arguments_[index] as T);
        }

        public T asStruct<T>(int index) where T : struct
        {
            return (arguments_[index] is T ? (T)arguments_[index] : default(T));
        }
    }

    /// <summary>
    /// Keeps one component per target object and reuses it for later loads.
    /// </summary>
    public class SceneLoader : UnityEngine.MonoBehaviour
    {
        public delegate void OnLoadDelegate(int state, Intent intent, UnityEngine.AsyncOperation asyncOp);
        public const int State_Preload = 0;
        public const int State_Loading = 1;
        public const int State_Completed = 2;
        /// <summary>
        /// The states above as the callbacks name them.
        /// </summary>
        public enum LoadState
        {
            Start = State_Preload,
            Loading = State_Loading,
            End = State_Completed,
        }
        /// <summary>
        /// A load that ends is Ok; an Error state is never reported.
        /// </summary>
        public enum ResultCode
        {
            Error = -1,
            Ok = State_Completed,
        }
        public Intent intent_;
        private OnLoadDelegate onLoad_;
        private UnityEngine.AsyncOperation async_;

        public SceneLoader() { }

        public bool IsLoading
        {
            get
            {
                // True while the component is enabled and a load started by create is pending.
                return (true == this.enabled && null != async_);
            }
        }

        /// <summary>
        /// Reuses an existing component and its Intent, clearing it, or adds new ones. It records
        /// the active scene as the previous scene and starts LoadSceneAsync. The Preload callback
        /// runs synchronously, before the method returns.
        /// </summary>
        public static SceneLoader create(string sceneName, UnityEngine.SceneManagement.LoadSceneMode mode, UnityEngine.GameObject target, OnLoadDelegate onLoad = null)
        {
            SceneLoader component = target.GetComponent<SceneLoader>();
            if (null == component)
            {
                component = target.AddComponent<SceneLoader>();
            }
            else
            {
                component.enabled = true;
            }
            if (null == component.intent_)
            {
                component.intent_ = new Intent();
            }
            else
            {
                component.intent_.clear();
            }
            component.intent_.loadSceneMode_ = mode;
            component.intent_.sceneName_ = sceneName;
            component.intent_.prevScene_ = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
            component.async_ = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName, mode);
            component.onLoad_ = onLoad;
            if (null != onLoad)
            {
                onLoad(SceneLoader.State_Preload, component.intent_, component.async_);
            }
            return (component);
        }
        /// <summary>
        /// Drops the intent and the callback, so the scene still loads but no callback runs and no
        /// handler receives anything. Returns null when there is no component or no load is
        /// pending.
        /// </summary>
        public static SceneLoader cancelLoading(UnityEngine.GameObject target)
        {
            SceneLoader component = target.GetComponent<SceneLoader>();
            if (null == component)
            {
                return (null);
            }
            if (null == component.async_)
            {
                return (null);
            }
            component.intent_ = null;
            component.onLoad_ = null;

            return (component);
        }

        /// <summary>
        /// While the load is pending, the callback gets Loading every frame. When it is done, the
        /// callback gets Completed once, the intent is delivered and cleared, and the component
        /// disables itself so Update stops running.
        /// </summary>
        private void Update()
        {
            if (true == async_.isDone)
            {
                if (null != onLoad_) {
                    onLoad_(SceneLoader.State_Completed, intent_, async_);
                    this.onLoad_ = null;
                }
                if (null != intent_) {
                    sendIntent();
                    intent_.clear();
                }
                async_ = null;
                this.enabled = false;
            }
            else if (null != onLoad_)
            {
                onLoad_(SceneLoader.State_Loading, intent_, async_);
            }
        }

        /// <summary>
        /// Scans loaded scenes from the last to the first. For the scene whose name matches, it
        /// records that scene in intent_.scene_ and returns the first root object's IIntentHandler
        /// component. It returns null when no such component exists.
        /// </summary>
        private IIntentHandler findHandler()
        {
            for (int i = UnityEngine.SceneManagement.SceneManager.sceneCount - 1; 0 <= i; --i)
            {
                UnityEngine.SceneManagement.Scene scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
                if (scene.name == intent_.sceneName_)
                {
                    intent_.scene_ = scene;
                    scene.GetRootGameObjects(gameObjects_);
                    for (int j = 0; j < gameObjects_.Count; ++j)
                    {
                        IIntentHandler handler = gameObjects_[j].GetComponent<IIntentHandler>();
                        if (null != handler)
                        {
                            gameObjects_.Clear();
                            return (handler);
                        }
                    }
                    gameObjects_.Clear();
                }
            }
            return (null);
        }

        private void sendIntent()
        {
            IIntentHandler handler = findHandler();
            if (null != handler)
            {
                handler.recieve(intent_);
            }
        }

        /// <summary>
        /// A static buffer shared by all loaders. It is cleared after each scene is examined, so
        /// the root objects it holds are not kept between calls.
        /// </summary>
        private static System.Collections.Generic.List<UnityEngine.GameObject> gameObjects_ = new System.Collections.Generic.List<UnityEngine.GameObject>(16);
    }
}


namespace CardMaker.Common
{
    public static class Search
    {
        public delegate int CompFunc<T, U>(T v0, U v1);

        /// <summary>
        /// elements must be sorted so that compFunc(element, value) is negative before a match,
        /// zero at a match and positive after it. Only the first num elements are searched. Any
        /// matching index may be returned, and -1 means there is no match. For example, [1,3,5,7]
        /// with value 5 checks mid 1 (3 &lt; 5, so begin becomes 2), then mid 2, which matches and
        /// returns 2.
        /// </summary>
        public static int binarySearchIndex<T, U>(int num, T[] elements, U value, CompFunc<T, U> compFunc)
        {
            int mid;
            int begin = 0;
            int end = num - 1;
            while (begin <= end)
            {
                // Shifting right by one halves the sum. With num 0, end is -1 and the loop never
                // runs.
                mid = (begin + end) >> 1;
                int res = compFunc(elements[mid], value);
                if (res < 0)
                {
                    begin = mid + 1;
                }
                else if (0 < res)
                {
                    end = mid - 1;
                }
                else
                {
                    return (mid);
                }
            }
            return (-1);
        }

        public static int binarySearchIndex<T, U>(System.Collections.Generic.List<T> elements, U value, CompFunc<T, U> compFunc)
        {
            int mid;
            int begin = 0;
            int end = elements.Count - 1;
            while (begin <= end)
            {
                mid = (begin + end) >> 1;
                int res = compFunc(elements[mid], value);
                if (res < 0)
                {
                    begin = mid + 1;
                }
                else if (0 < res)
                {
                    end = mid - 1;
                }
                else
                {
                    return (mid);
                }
            }
            return (-1);
        }

        public delegate bool Predicate<T, U>(T v0, U v1);

        /// <summary>
        /// Returns the index of the first element, among the first num, for which match returns
        /// true, or -1.
        /// </summary>
        public static int linearSearchIndex<T, U>(int num, T[] elements, U value, Predicate<T, U> match)
        {
            for (int i = 0; i < num; ++i)
            {
                if (match(elements[i], value))
                {
                    return (i);
                }
            }
            return (-1);
        }

        public static int linearSearchIndex<T, U>(System.Collections.Generic.List<T> elements, U value, Predicate<T, U> match)
        {
            for (int i = 0; i < elements.Count; ++i)
            {
                if (match(elements[i], value))
                {
                    return (i);
                }
            }
            return (-1);
        }
    }
}


namespace CardMaker.Common.Sound
{
    /// <summary>
    /// Because of the Conditional attribute, calls to these methods, including the evaluation of
    /// their arguments, are compiled out unless the SOUND_LOG symbol is defined.
    /// </summary>
    public class SoundLog
    {
        [System.Diagnostics.Conditional("SOUND_LOG")]
        public static void log(string msg)
        {
        }
        [System.Diagnostics.Conditional("SOUND_LOG")]
        public static void logFormat(string msg, params object[] args)
        {
        }
        [System.Diagnostics.Conditional("SOUND_LOG")]
        public static void logWarning(string msg)
        {
        }
    }
}


namespace CardMaker.Common.Sound
{
    /// <summary>
    /// Packs a handle into one int. Bits 0–15 hold Index, bits 16–23 hold Priority, bits 24–30 hold
    /// Generation, and the sign bit marks the handle invalid. For example, 0x01020003 gives Index
    /// 3, Priority 2 and Generation 1.
    /// </summary>
    public struct HandleInfo
    {
        /// <summary>
        /// The sign bit is set, so IsValid is false.
        /// </summary>
        public static readonly HandleInfo Invalid = new HandleInfo(unchecked((int)0x8000FFFF));

        private int id_;

        public HandleInfo(int id)
        {
            id_ = id;
        }

        public int Index {
            get { return (id_ & 0xFFFF); }
            // All three setters mask out bit 31, so setting any field on Invalid makes the handle
            // valid.
            set { id_ = (id_ & 0x7FFF0000) | (value & 0xFFFF); }
        }
        public Priority Priority {
            get { return ((Priority)((id_ >> 16) & 0xFF)); }
            set { id_ = (id_ & 0x7F00FFFF) | ((((int)value) & 0xFF) << 16); }
        }
        public int Generation {
            get { return ((id_ >> 24) & 0x7F); }
            set { id_ = (id_ & 0xFFFFFF) | ((value & 0x7F) << 24); }
        }
        /// <summary>
        /// Increments Generation. 127 wraps to 1, so 0 is never produced again after the first
        /// step.
        /// </summary>
        public void setNextGegeration()
        {
            int gen = this.Generation;
            if (127 < ++gen) {
                this.Generation = 1;
            }
            else {
                this.Generation = gen;
            }
        }
        public bool IsValid {
            get { return (0 <= id_); }
        }
    }
}


namespace CardMaker.Common.Sound
{
    /// <summary>
    /// Pairs an acb with its name. Because this is a struct, copies share the same acb reference.
    /// </summary>
    public struct AcbObject
    {
        private CriAtomExAcb _acb;
        private string _name;

        public AcbObject(CriAtomExAcb acb, string name)
        {
            _acb = acb;
            _name = name;
        }
        public CriAtomExAcb Acb {
            get { return (_acb); }
        }
        public string Name {
            get { return (_name); }
        }
        /// <summary>
        /// Disposes the acb and clears the field only in this copy. Other copies still refer to the
        /// disposed acb.
        /// </summary>
        public void Dispose()
        {
            if (null != _acb) {
                _acb.Dispose();
                _acb = null;
            }
        }
    }
}
