using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

using CardMaker.Common.AM;
using CardMaker.Common.Operation;
using CardMaker.Common.Sound;
using CardMaker.MU3;
using CardMaker.CHU;
using CardMaker.MAI;

namespace CardMaker.Common
{
    /// <summary>
    /// The one context every screen hangs on. It lives for the whole run, owns the subsystems, ticks
    /// them each frame and loads the scenes.
    /// </summary>
    public class CommonContext : ContextBase<CommonContext>
    {
        public enum RebootMode
        {
            None,
            SystemTest,
        }

        public static bool PseudoPrint = false;

        private AMManager amManager_;
        private OperationManager operationManager_;
        private SoundManager soundManager_;
        private ContextUI contextUI_;
        private Aime aime_;
        private EMoney emoney_;
        private PrintLib printLib_;
        private IntervalTimer intervalTimer_;
        private MU3DataManager mu3DataManager_;
        /// <summary>
        /// The card viewer of CHU sets this field by reflection: keep its name.
        /// </summary>
        private CHUDataManager chuDataManager_;
        private MAIDataManager maiDataManager_;
        private MU3GachaContext mu3GachaContext_;
        private CHUGachaContext chuGachaContext_;
        private StringBuilder stringBuilder_ = new StringBuilder(256);

        private Scenes.Scene currentScene_ = Scenes.Scene.None;
        private Scenes.Scene prevScene_ = Scenes.Scene.None;
        private HandleInfo bgm_ = HandleInfo.Invalid;
        private RebootMode rebootRequest_ = RebootMode.None;
        private bool enableTestMode_ = true;

        public AMManager AMManager { get { return amManager_; } }
        public OperationManager OperationManager { get { return operationManager_; } }
        public SoundManager SoundManager { get { return soundManager_; } }
        public ContextUI ContextUI { get { return contextUI_; } }
        public Aime Aime { get { return aime_; } }
        public EMoney EMoney { get { return emoney_; } }
        public PrintLib PrintLib { get { return printLib_; } }
        public IntervalTimer IntervalTimer { get { return intervalTimer_; } }
        public MU3DataManager MU3DataManager { get { return mu3DataManager_; } }
        public CHUDataManager CHUDataManager { get { return chuDataManager_; } }
        public MAIDataManager MAIDataManager { get { return maiDataManager_; } }
        public MU3GachaContext MU3GachaContext { get { return mu3GachaContext_; } }
        public CHUGachaContext CHUGachaContext { get { return chuGachaContext_; } }

        /// <summary>
        /// Shared scratch builder, handed back empty: callers append to it at once.
        /// </summary>
        public StringBuilder StringBuilder
        {
            get
            {
                // Setting Length to 0 empties the builder but keeps its capacity; a second caller
                // wipes what the first appended, so hold it for no longer than one use.
                stringBuilder_.Length = 0;
                return stringBuilder_;
            }
        }

        public Version CardMakerDataVersion { get; set; }
        public Version CardMakerRomVersion { get; set; }
        public Config MU3Config { get; set; }
        public Config CHUConfig { get; set; }
        public Config MAIConfig { get; set; }
        public CommonStatic.Game Game { get; set; }
        public Scenes.Scene CurrentScene { get { return currentScene_; } }
        public Scenes.Scene PrevScene { get { return prevScene_; } }

        /// <summary>
        /// While false the Test button does not open test mode (a printer error dialog is open).
        /// </summary>
        public bool EnableTestMode
        {
            get { return enableTestMode_; }
            set { enableTestMode_ = value; }
        }

        /// <summary>
        /// Picked up on the next frame: the cabinet reboots.
        /// </summary>
        public RebootMode RebootRequest
        {
            get { return rebootRequest_; }
            set { rebootRequest_ = value; }
        }

        public void setContextUI(ContextUI contextUI)
        {
            contextUI_ = contextUI;
        }

        public void setSoundManager(SoundManager soundManager)
        {
            soundManager_ = soundManager;
        }

        /// <summary>
        /// Reads the text and time tables; keeps the built-in ones where a file is missing.
        /// </summary>
        public static void loadDB()
        {
            // The trailing slash lets the loader append file names directly.
            DB.DBLoader.loadAll(Application.streamingAssetsPath + "/");
        }

        public static void putErrorLogToAbaas(string log)
        {
            // Without the log service the message is dropped.
            if (AMDaemon.Abaas.Log.IsAvailable)
            {
                AMDaemon.Abaas.Log.PutErrorMessage(log);
            }
        }

        private new void Awake()
        {
            // The base Awake runs before anything here.
            base.Awake();

            Cryptography.initialize();
            NetHttpClient.initialize();

            amManager_ = new AMManager();
            amManager_.initialize();
            operationManager_ = new OperationManager();
            operationManager_.initialize();
            // Aime is a component on this object, so it lives and dies with the context.
            aime_ = gameObject.AddComponent<Aime>();
            emoney_ = new EMoney();
            printLib_ = new PrintLib();
            intervalTimer_ = new IntervalTimer();
            mu3DataManager_ = new MU3DataManager();
            chuDataManager_ = new CHUDataManager();
            maiDataManager_ = new MAIDataManager();
            mu3GachaContext_ = new MU3GachaContext();
            chuGachaContext_ = new CHUGachaContext();

            // Records the starting scene so CurrentScene is right before the first loadScene.
            currentScene_ = find(SceneManager.GetActiveScene().name);
        }

        private void Update()
        {
            amManager_.execute();
            // Until the daemon is ready, neither reboot requests nor the Test button are handled.
            if (!amManager_.IsReady)
            {
                // The rest needs the daemon's parts.
                return;
            }
            operationManager_.execute();
            emoney_.execute();
            if (null != soundManager_)
            {
                soundManager_.execute();
            }

            // A pending reboot wins over the Test button, and the rest of the frame is skipped.
            if (RebootMode.None != rebootRequest_)
            {
                reboot();
                return;
            }
            // Test is ignored during the power-on test and inside test mode itself.
            if (enableTestMode_ && amManager_.JVS.getTriggerOn(JVS.Button.Test)
                && Scenes.Scene.PowerOnTest != currentScene_ && Scenes.Scene.TestMode != currentScene_)
            {
                loadTestMode();
            }
        }

        private void LateUpdate()
        {
            // Runs after every Update of the frame, so the sound post step sees all of that
            // frame's requests.
            if (null != soundManager_)
            {
                soundManager_.executePost();
            }
        }

        private void OnDestroy()
        {
            // A second context being destroyed must not tear down the subsystems the live one
            // owns.
            if (instance_ != this)
            {
                return;
            }
            // Shutdown runs printing first, then operation, then the daemon manager, the reverse
            // of how they came up.
            if (null != printLib_)
            {
                printLib_.requestTerminate();
            }
            if (null != operationManager_)
            {
                operationManager_.terminate();
            }
            if (null != amManager_)
            {
                amManager_.terminate();
            }
            NetHttpClient.terminate();
            instance_ = null;
        }

        /// <summary>
        /// The cabinet restarts, and the daemon's system test comes up on the way.
        /// </summary>
        private void reboot()
        {
            // Cleared first so a later frame does not take the request again.
            rebootRequest_ = RebootMode.None;
            AMDaemon.Core.Reboot();
            Application.Quit();
        }

        private static Scenes.Scene find(string name)
        {
            int index = System.Array.IndexOf(Scenes.Names, name);
            // Both not found (-1) and index 0 of Names give None.
            return (0 < index) ? (Scenes.Scene)index : Scenes.Scene.None;
        }

        private void setScene(Scenes.Scene scene)
        {
            // The previous scene changes when a load starts, not when it completes.
            prevScene_ = currentScene_;
            currentScene_ = scene;
        }

        /// <summary>
        /// Loads in the background; onLoad is called with SceneLoader's states, the last one
        /// State_Completed.
        /// </summary>
        public void loadScene(Scenes.Scene scene, LoadSceneMode mode = LoadSceneMode.Single, SceneLoader.OnLoadDelegate onLoad = null)
        {
            setScene(scene);
            // The loader hangs on this context's object, which lives for the whole run.
            SceneLoader.create(Scenes.get(scene), mode, gameObject, onLoad);
        }

        public void loadSceneImmediate(Scenes.Scene scene)
        {
            setScene(scene);
            SceneManager.LoadScene(Scenes.get(scene), LoadSceneMode.Single);
        }

        public void unloadScene(Scenes.Scene scene)
        {
            // Unloading leaves CurrentScene and PrevScene as they are.
            SceneManager.UnloadSceneAsync(Scenes.get(scene));
        }

        public void loadTestMode()
        {
            loadSceneImmediate(Scenes.Scene.TestMode);
        }

        public void playBGM(SoundManager.Project project, int id)
        {
            // Only one BGM handle is kept, so a new BGM always stops the old one.
            stopBGM();
            // Needs setSoundManager to have been called before.
            bgm_ = soundManager_.play(project, id, 1.0f, true, Priority.BGM);
        }

        public void playMusicAsBGM(SoundManager.Project project, int musicId)
        {
            stopBGM();
            bgm_ = soundManager_.playMusic(project, musicId, true);
        }

        public void stopBGM()
        {
            if (null != soundManager_ && bgm_.IsValid)
            {
                soundManager_.stop(bgm_);
            }
            // The handle is forgotten even when there was no sound manager to stop it.
            bgm_ = HandleInfo.Invalid;
        }

        /// <summary>
        /// Destroys every root object of the loaded scenes and of the scene kept across loads
        /// (where this context lives), except the ones given and the ones holding them.
        /// </summary>
        public void destroyAllGameObjects(params Transform[] keep)
        {
            // This context's own scene is not in SceneManager's list, so it is added by hand.
            List<GameObject> roots = new List<GameObject>(gameObject.scene.GetRootGameObjects());
            for (int i = 0; i < SceneManager.sceneCount; ++i)
            {
                roots.AddRange(SceneManager.GetSceneAt(i).GetRootGameObjects());
            }
            foreach (GameObject root in roots)
            {
                bool kept = false;
                foreach (Transform t in keep)
                {
                    // IsChildOf is also true for the root itself, so a kept root stays; null
                    // entries are skipped.
                    if (null != t && t.IsChildOf(root.transform))
                    {
                        kept = true;
                        break;
                    }
                }
                if (!kept)
                {
                    // The context's own root goes too unless a kept transform lies under it;
                    // Destroy takes effect at the end of the frame.
                    Destroy(root);
                }
            }
        }

        /// <summary>
        /// Forgets what the destroyed scene objects left here, before a scene starts afresh.
        /// </summary>
        public void clear()
        {
            stopBGM();
            Game = CommonStatic.Game.None;
            // Test mode is open again for the next scene.
            enableTestMode_ = true;
        }
    }
}
