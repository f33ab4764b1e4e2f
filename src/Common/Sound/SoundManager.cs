/*
 * Plays CRI audio cues through a fixed pool of 32 reusable players. It loads one bank per project
 * at startup and caches per-track music banks on demand. Each play call takes a handle from
 * HandleTable, a free list with generation counters, evicting a running sound when the pool is
 * full, and appends it to _handleInfo; callers keep that handle to stop or adjust the sound.
 * execute runs each frame to push global AISAC values, flush player updates and return the handles
 * of finished players, and executePost then clears the per-frame record that blocks repeated
 * one-shot cues.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace CardMaker.Common.Sound
{
    public class SoundManager
    {
        /// <summary>
        /// These three arrays are indexed by (int)Project, so their entries must stay in Project
        /// enum order and number exactly Project.Max.
        /// </summary>
        public static readonly string[] ProjectSafix = { "Common/Sound", "MU3/Sound", "CHU/Sound", "MAI/Sound" };
        public static readonly string[] ProjectFile = { "Common", "MU3", "CHU", "MAI" };
        /// <summary>
        /// play ORs a prefix with the cue id to build a per-project key for _playedRecords; for
        /// example, MU3 cue 5 becomes 0x04000005.
        /// </summary>
        public static readonly int[] IDPrefix = { 0x02000000, 0x04000000, 0x08000000, 0x10000000 };
        /// <summary>
        /// Number of music banks getMusicAcb keeps loaded before it disposes the oldest one.
        /// </summary>
        private const int LoadMusicAdbMax = 4;
        /// <summary>
        /// Size shared by the player pool, the handle table and the _handleInfo array.
        /// </summary>
        private const int PLAY_MAX = 32;

        /// <summary>
        /// CRIWAREである事を表すトップレベルのgameObject
        /// </summary>
        public Transform CRIWARE
        {
            get { return _parent; }
        }

        public void initialize(GameObject prefabCriWareErrorHandler, GameObject prefabCriWareLibraryInitializer, bool isWasapiExclusive)
        {
            // The root object survives scene loads, so the library objects created under it
            // persist for the whole run.
            var parentGameObject = new GameObject("CRIWARE");
            GameObject.DontDestroyOnLoad(parentGameObject);
            _parent = parentGameObject.transform;

            // The exclusive output format is applied before the library initializer prefab is
            // instantiated under the root.
            if (isWasapiExclusive)
            {
                setWasapiExclusive();
            }
            Utility.Instantiate(prefabCriWareLibraryInitializer, _parent, null);

            // Loads one bank per project. Index 1, for example, reads MU3.acb and MU3.awb from the
            // MU3/Sound folder under streaming assets.
            for (var i = 0; i < (int)Project.Max; i++)
            {
                _acb[i] = loadAcbFile(ProjectSafix[i], ProjectFile[i]);
            }
            for (var i = 0; i < PLAY_MAX; i++)
            {
                _soundPlayers[i] = new SoundPlayer();
                _soundPlayers[i].initialize();
                // All slots start invalid, and _handleInfoCount starts at 0, so execute has
                // nothing to walk until the first play.
                _handleInfo[i] = HandleInfo.Invalid;
            }
            _handleTable = new HandleTable(PLAY_MAX);
            _handleInfoCount = 0;
            _isReady = true;
        }
        public void terminate()
        {
            // stopAll runs first so every handle is returned and every player stopped before the
            // players and banks are disposed.
            stopAll();
            for (int i = 0; i < _soundPlayers.Length; ++i)
            {
                if (_soundPlayers[i] != null)
                {
                    _soundPlayers[i].terminate();
                    _soundPlayers[i] = null;
                }
            }
            for (var i = 0; i < (int)Project.Max; i++)
            {
                _acb[i].Dispose();
            }
            // Cached music banks are disposed as well; clearing the map drops the disposed
            // objects.
            foreach (var kv in _musicAcbMap) { kv.Value.Dispose(); }
            _musicAcbMap.Clear();
            Utility.destroyGameObject(ref _parent);
        }

        public void execute()
        {
            // Active handles occupy the first _handleInfoCount entries. Each one receives the
            // dirty global AISAC values before update flushes its pending changes.
            for (var handleInfoIndex = 0; handleInfoIndex < this._handleInfoCount; handleInfoIndex++)
            {
                var soundPlayer = this._soundPlayers[this._handleInfo[handleInfoIndex].Index];
                foreach (var controlPair in this._globalAisacControls)
                {
                    var control = controlPair.Value;
                    if (control.isDirty)
                    {
                        soundPlayer.setAisac((uint)control.aisacId, control.value);
                    }
                }
                soundPlayer.update();
            }
            // Dirty flags are cleared only after every active player has received the new value,
            // so each change reaches each player once.
            foreach (var controlPair in this._globalAisacControls)
            {
                var control = controlPair.Value;
                control.isDirty = false;
            }

            // returnHandleAt shifts later entries down, so index stays put after a removal. With
            // handles [A, B, C] and B finished, C moves to index 1 and is checked next.
            var index = 0;
            while (index < this._handleInfoCount)
            {
                var soundPlayer = this._soundPlayers[this._handleInfo[index].Index];
                if (!soundPlayer.isPlaying)
                {
                    returnHandleAt(index);
                    continue;
                }
                index++;
            }
        }

        public void executePost()
        {
            // Clearing the record lets the same one-shot cue play again in the next frame.
            this._playedRecords.Clear();
        }

        public HandleInfo playMusic(SoundManager.Project project, int musicId, bool isLoop = false, int cueId = 0)
        {
            if (!_isReady)
            {
                return HandleInfo.Invalid;
            }

            // The bank is loaded or taken from the cache before a handle is requested, so a load
            // can happen even when no handle is free.
            var musicAcb = getMusicAcb(project, musicId);
            // Music is not added to _playedRecords and always plays at volume 1.0.
            HandleInfo handle = getHandle(Priority.Music);
            if (!handle.IsValid)
                return handle;

            var soundPlayerBuilder = new SoundPlayer.Builder(_soundPlayers[handle.Index], musicAcb, cueId, 1.0f, isLoop);
            soundPlayerBuilder.play();
            onStartPlayHandle(handle);
            return handle;
        }

        public HandleInfo play(Project project, int id, float volume = 1.0f, bool isLoop = false, Priority priority = Priority.SE)
        {
            if (!_isReady)
            {
                return HandleInfo.Invalid;
            }
            var playId = IDPrefix[(int)project] | id;
            // A second request for the same non-looping cue in the same frame, before executePost
            // runs, returns Invalid.
            if (_playedRecords.Contains(playId))
            {
                return HandleInfo.Invalid;
            }

            // A looping SE is promoted to LoopSE, so eviction in getHandle compares it under that
            // priority.
            if (priority == Priority.SE && isLoop) { priority = Priority.LoopSE; }
            HandleInfo handle = getHandle(priority);
            if (!handle.IsValid)
                return handle;
            // Only one-shot cues are recorded, so looping cues are never blocked as repeats.
            if (!isLoop)
            {
                _playedRecords.Add(playId);
            }
            var soundPlayerBuilder = new SoundPlayer.Builder(_soundPlayers[handle.Index], _acb[(int)project], id, volume, isLoop);
            soundPlayerBuilder.play();
            onStartPlayHandle(handle);
            return handle;
        }

        public HandleInfo play(Project project, uint id, float volume = 1.0f, bool isLoop = false, Priority priority = Priority.SE)
        {
            return play(project, (int)id, volume, isLoop, priority);
        }

        public HandleInfo playCharaVoice(Project project, int id, int charaId)
        {
            if (!_isReady) { return HandleInfo.Invalid; }
            var playId = IDPrefix[(int)project] | id;
            // Same per-frame repeat check as play, using the same project-prefixed key.
            if (_playedRecords.Contains(playId)) { return HandleInfo.Invalid; }

            var handle = getHandle(Priority.Voice);
            if (!handle.IsValid) { return HandleInfo.Invalid; }

            var soundPlayerBuilder = new SoundPlayer.Builder(_soundPlayers[handle.Index], _acb[(int)project], id, 1.0f, false);
            // The selector label is charaId zero-padded to six digits; for example, 42 becomes
            // "000042".
            soundPlayerBuilder.setSelector("Voice_Character", charaId.ToString("000000"));
            soundPlayerBuilder.play();
            onStartPlayHandle(handle);
            return handle;
        }

        public void stop(HandleInfo handle)
        {
            if (!_isReady)
            {
                return;
            }

            // checkHandle rejects handles of an older generation and handles whose player has
            // already stopped, so stopping a finished sound does nothing.
            if (checkHandle(handle))
            {
                _soundPlayers[handle.Index].stop();
            }
        }

        public void stopAll()
        {
            if (!_isReady)
            {
                return;
            }

            int index = 0;
            // returnHandleAt shrinks the count and shifts entries down, so index stays 0 until
            // every handle is returned.
            while (index < _handleInfoCount)
            {
                returnHandleAt(index);
            }

            // This loop stops every pooled player, not only the ones that still had handles.
            foreach (var sp in _soundPlayers)
            {
                if (sp.isPlaying) { sp.stop(); }
            }
        }

        public void setVolume(HandleInfo handle, float volume)
        {
            if (!_isReady)
            {
                return;
            }
            if (checkHandle(handle))
            {
                _soundPlayers[handle.Index].setVolume(volume);
            }
        }

        public void setAisac(HandleInfo handle, uint controlID, float value)
        {
            if (!_isReady)
            {
                return;
            }

            if (checkHandle(handle))
            {
                _soundPlayers[handle.Index].setAisac(controlID, value);
            }
        }

        public void setGlobalAisac(AisacID aisacId, float value)
        {
            if (!_isReady)
            {
                return;
            }

            // An entry is created on first use. execute applies the value to active players, and
            // onStartPlayHandle applies it to players as they start.
            AisacControl targetControl = null;
            if (!this._globalAisacControls.TryGetValue(aisacId, out targetControl))
            {
                targetControl = new AisacControl();
                targetControl.aisacId = aisacId;
                this._globalAisacControls.Add(aisacId, targetControl);
            }

            targetControl.value = value;
            targetControl.isDirty = true;
        }

        /// <summary>
        /// WASAPIの排他モードと出力フォーマットを設定する。
        /// </summary>
        private void setWasapiExclusive()
        {
            CriAtomUserExtension.WaveFormatExtensible audioFormat;
            audioFormat = new CriAtomUserExtension.WaveFormatExtensible();
            audioFormat.Format = new CriAtomUserExtension.WaveFormatEx(); //構造体にメンバで別の構造体が含まれているのでデフォルトコンストラクタで初期化する必要あり
            audioFormat.Format.wFormatTag = 0xFFFE; //WAVE_FORMAT_EXTENSIBLE
            audioFormat.Format.nChannels = 6;       //6チャンネル（5.1ch）
            audioFormat.Format.nSamplesPerSec = 48000;
            audioFormat.Format.wBitsPerSample = 32; //8bit単位
            // 32 / 8 * 6 gives 24 bytes per sample frame, and 48000 * 24 gives 1,152,000 bytes per
            // second.
            audioFormat.Format.nBlockAlign = (ushort)(audioFormat.Format.wBitsPerSample / 8 * audioFormat.Format.nChannels);
            audioFormat.Format.nAvgBytesPerSec = audioFormat.Format.nSamplesPerSec * audioFormat.Format.nBlockAlign; //（サンプリング周波数[Hz]）*（ブロックサイズ[byte]）
            audioFormat.Format.cbSize = 22;         //22バイト

            //audioFormat.Format.nBlockAlign * 8 に対してどの程度のビット深度を使用するのかをあらわす
            audioFormat.Samples.wValidBitsPerSample = 24;
            audioFormat.dwChannelMask = 0x3F;//6chの場合はここが0x3F 5.1chの場合は0x3D
            audioFormat.SubFormat = new System.Guid("00000001-0000-0010-8000-00aa00389b71");// WAVE_FORMAT_PCM

            CriAtomUserExtension.SetAudioClientShareMode(CriAtomUserExtension.AudioClientShareMode.Exclusive);//排他モード
            CriAtomUserExtension.SetAudioClientFormat(ref audioFormat);
        }


        /// <summary>
        /// Free list of pool slots. Free slots chain through their Index fields from empty_, and
        /// each pop bumps the slot's generation so older handles to that slot stop validating.
        /// </summary>
        public struct HandleTable
        {
            public HandleTable(int capacity)
            {
                capacity_ = capacity;
                handles_ = new HandleInfo[capacity];
                for (int i = 0; i < capacity; i++)
                {
                    // Slot i links to i + 1 and the last slot gets the end marker 65535, so with
                    // 32 slots the chain runs 0, 1, …, 31, end.
                    handles_[i].Index = i + 1;
                }
                handles_[capacity - 1].Index = 65535;
                empty_ = 0;
            }

            public int Capacity
            {
                get { return capacity_; }
            }

            public bool IsEmpty
            {
                // The head equals the end marker once every slot has been handed out.
                get { return 65535 == empty_; }
            }

            public HandleInfo pop()
            {
                if (IsEmpty)
                {
                    return HandleInfo.Invalid;
                }
                // Detaches the head slot, advances the head to its link, bumps its generation, and
                // then restores Index to the slot's own number. The returned copy therefore
                // carries the slot and its new generation.
                int index = empty_;
                empty_ = handles_[index].Index;

                handles_[index].setNextGegeration();
                handles_[index].Index = index;

                return handles_[index];
            }

            public void push(HandleInfo handle)
            {
                int index = handle.Index;
                // The slot's Index is reused as the next link. With head 5, pushing slot 2 sets
                // handles_[2].Index to 5 and the head to 2.
                handles_[index].Index = empty_;
                empty_ = index;
            }

            public bool validate(HandleInfo handle)
            {
                if (!handle.IsValid)
                {
                    return false;
                }

                int index = handle.Index;
                // A handle issued before the slot's most recent pop carries an older generation
                // and fails here.
                return handle.Generation == handles_[index].Generation;
            }

            private int capacity_;
            private int empty_;
            private HandleInfo[] handles_;
        }

        /// <summary>
        /// AisacControl is a class, so changes made through a dictionary value, as in execute and
        /// setGlobalAisac, update the stored entry in place.
        /// </summary>
        class AisacControl
        {
            public AisacID aisacId;
            public float value;
            public bool isDirty;
        }

        /// <summary>
        /// Every stored global value is applied, dirty or not, so a newly started player matches
        /// the current global state at once.
        /// </summary>
        private void onStartPlayHandle(HandleInfo handle)
        {
            var playerIndex = handle.Index;
            foreach (var controlPair in this._globalAisacControls)
            {
                var control = controlPair.Value;
                this._soundPlayers[playerIndex].setAisac((uint)control.aisacId, control.value);
            }
            this._soundPlayers[playerIndex].update();
        }

        /// <summary>
        /// The handle is appended to _handleInfo, which keeps active handles in start order.
        /// Callers must ensure the table is not empty; getHandle does so.
        /// </summary>
        private HandleInfo popHandle(Priority priority)
        {
            HandleInfo handle = _handleTable.pop();
            handle.Priority = priority;
            _handleInfo[_handleInfoCount] = handle;
            _handleInfoCount++;
            return handle;
        }

        private HandleInfo getHandle(Priority priority)
        {
            if (!_isReady)
            {
                return HandleInfo.Invalid;
            }

            // With the pool full, the candidates are playing handles whose Priority value is at
            // least the requested one. Of these, the one with the largest getTime, meaning the one
            // that has played longest, is stopped and returned. The pop below then reuses its slot
            // with a new generation, so the old holder's handle no longer validates.
            if (_handleTable.IsEmpty)
            {
                HandleInfo overlapedHandle = HandleInfo.Invalid;
                for (int i = 0; i < _handleInfoCount; i++)
                {
                    HandleInfo handle = _handleInfo[i];
                    SoundPlayer player = _soundPlayers[handle.Index];
                    if (player.isPlaying && (int)handle.Priority >= (int)priority)
                    {
                        if (!overlapedHandle.IsValid || player.getTime() > _soundPlayers[overlapedHandle.Index].getTime())
                        {
                            overlapedHandle = handle;
                        }
                    }
                }
                if (overlapedHandle.IsValid)
                {
                    stop(overlapedHandle);
                    returnHandle(overlapedHandle);
                }
                else
                {
                    // When no candidate exists the request fails, and the caller plays nothing.
                    return HandleInfo.Invalid;
                }
            }
            return popHandle(priority);
        }

        private void returnHandle(HandleInfo handle)
        {
            // Handles are matched by slot index only.
            for (int i = 0; i < _handleInfoCount; i++)
            {
                if (handle.Index == _handleInfo[i].Index)
                {
                    returnHandleAt(i);
                    break;
                }
            }
        }

        private void returnHandleAt(int index)
        {
            if (!_isReady)
            {
                return;
            }

            // Shifting keeps start order, and the vacated last entry is reset to Invalid.
            HandleInfo handle = _handleInfo[index];

            for (int i = index + 1; i < _handleInfoCount; i++)
            {
                _handleInfo[i - 1] = _handleInfo[i];
            }
            _handleInfoCount--;
            _handleInfo[_handleInfoCount] = HandleInfo.Invalid;

            _handleTable.push(handle);
        }

        private bool checkHandle(HandleInfo handle, bool checkPlaying = true)
        {
            if (!_handleTable.validate(handle))
            {
                return false;
            }
            if (checkPlaying && !_soundPlayers[handle.Index].isPlaying)
            {
                return false;
            }
            return true;
        }

        private AcbObject loadAcbFile(string prefix, string baseName)
        {
            // The shared builder is reset by setting Length to 0 before each path is built.
            _stringBuilder.Length = 0;
            var projectRoot = _stringBuilder.Append(Application.streamingAssetsPath).Append('/').Append(prefix).Append('/').ToString();
            _stringBuilder.Length = 0;
            var acbPath = _stringBuilder.Append(projectRoot).Append(baseName).Append(".acb").ToString();
            _stringBuilder.Length = 0;
            var awbPath = _stringBuilder.Append(projectRoot).Append(baseName).Append(".awb").ToString();
            CriAtomExAcb acb = CriAtomExAcb.LoadAcbFile(null, acbPath, awbPath);
            return new AcbObject(acb, baseName);
        }

        private AcbObject getMusicAcb(Project project, int musicId)
        {
            AcbObject acbObject;
            // A cache hit does not reorder the queue, so eviction follows load order rather than
            // use. Load 1, 2, 3 and 4, play 1 again, then load 5, and bank 1 is evicted.
            if (this._musicAcbMap.TryGetValue(musicId, out acbObject))
            {
                return acbObject;
            }

            if (this._acbLoadedMusicQueue.Count >= LoadMusicAdbMax)
            {
                var deleteMusicId = this._acbLoadedMusicQueue.Dequeue();
                acbObject = this._musicAcbMap[deleteMusicId];
                acbObject.Dispose();
                this._musicAcbMap.Remove(deleteMusicId);
            }

            // musicId 12 gives "music0012", loaded from the project's sound folder.
            var fileName = String.Format("music{0:0000}", musicId);
            acbObject = loadAcbFile(ProjectSafix[(int)project], fileName);
            // Only a bank whose Acb is non-null is cached. A failed load is returned uncached and
            // is attempted again on the next call.
            if (null != acbObject.Acb)
            {
                this._acbLoadedMusicQueue.Enqueue(musicId);
                this._musicAcbMap.Add(musicId, acbObject);
            }
            return acbObject;
        }

        private Transform _parent;
        private bool _isReady;
        private int _handleInfoCount;
        /// <summary>
        /// Active handles, packed at the front in start order; entries past _handleInfoCount are
        /// Invalid.
        /// </summary>
        private HandleInfo[] _handleInfo = new HandleInfo[PLAY_MAX];
        /// <summary>
        /// HandleTable is a struct, so it must stay a field mutated in place; calling pop or push
        /// on a local copy would leave this table unchanged.
        /// </summary>
        private HandleTable _handleTable;
        private SoundPlayer[] _soundPlayers = new SoundPlayer[PLAY_MAX];
        private StringBuilder _stringBuilder = new StringBuilder(128);

        private AcbObject[] _acb = new AcbObject[(int)Project.Max];
        private Dictionary<int, AcbObject> _musicAcbMap = new Dictionary<int, AcbObject>();
        private Queue<int> _acbLoadedMusicQueue = new Queue<int>();

        /// <summary>
        /// Project-prefixed ids of one-shot cues started this frame; it is emptied by executePost.
        /// </summary>
        private List<int> _playedRecords = new List<int>();

        private Dictionary<AisacID, AisacControl> _globalAisacControls = new Dictionary<AisacID, AisacControl>();

        /// <summary>
        /// Alert cues of the MU3 bank that CommonAimeDialog plays.
        /// </summary>
        public enum UI : uint
        {
            Alert001 = 1,
            Alert002 = 2,
        }

        /// <summary>
        /// CHU bank cues named by their cue sheet.
        /// </summary>
        public enum CHUCueSheetIndex
        {
            P_2_StartPrint = SoundID.CHU.VO_CM_PRINT_START,
        }

        public enum Project
        {
            Common,
            MU3,
            CHU,
            MAI,
            /// <summary>
            /// Max is the number of projects and sizes the per-project arrays and loops.
            /// </summary>
            Max
        }
    }
}
