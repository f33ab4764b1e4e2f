/*
 * Shows the operator test-mode screen. On entry it resets the Aime and EMoney state and the
 * interval timer. For each of the MU3, CHU and MAI contexts, it starts a logout coroutine if a
 * user is logged in, then destroys the context. Update then asks the printer for its print count
 * and error log roughly every half second. The scene moves through State Start, TestMode and End
 * via _mode: Start_Proc creates the top TestModePage, whose result reaches onFinishTestMode, and
 * End_Proc then ends the test sequence, requests a system-test reboot or reloads the Initialize
 * scene.
 */
using AMDaemon;

using CardMaker.Common.TestMode;
using CardMaker.CHU;
using CardMaker.MAI;
using CardMaker.MU3;

using static CardMaker.Common.PrintLib;

using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace CardMaker.Common {
	public class Scene_TestMode : MonoBehaviour {
		public const string Name = "Scene_TestMode";

		#region 設定

		[SerializeField] GameObject _prefabTopPage;
		[SerializeField] GameObject _prefabContext;

		#endregion

		private const float UpdateTime = 0.5f;

		private Mode<Scene_TestMode, State> _mode;

		//---- 周辺装置情報
		private PrintCountErrorLog printCountErrorLog_ = null;
		/// <summary>
		/// Reused for every query; its printCountErrorLog_ is copied into printCountErrorLog_ once
		/// future_ is ready.
		/// </summary>
		private GetPrintCountErrorLog queryGetInfo_ = null;
		private Future.Future<IQuery> future_;
		
		private bool updatePrinterErrorLog_ = false;
		/// <summary>
		/// True from a successful addRequest until future_ is ready; no new request is queued
		/// meanwhile.
		/// </summary>
		private bool alreadyQueried_ = false;
		private float time_;
		
		private TestModePage.Result _result;
		//-----------------

		public PRINTCNT2 PrinterInfo { get { return printCountErrorLog_.printCnt_; } }
		
		/// <summary>
		/// num_ is the count of valid errorLog_ entries; getPrinterErrorLog expects an index below
		/// it.
		/// </summary>
		public int PrinterErrorNum {
			get { return printCountErrorLog_.num_; }
		}

		public ErrorLog getPrinterErrorLog(int index) {
			return printCountErrorLog_.errorLog_[index];
		}

		public void startGetPrinterErrorLog() {
			updatePrinterErrorLog_ = true;
		}

		public void stopGetPrinterErrorLog() {
			updatePrinterErrorLog_ = false;
		}
		
		#region Unity function

		void Start() {
			var contextCommon = ContextBase<CommonContext>.Instance;
			
			contextCommon.ContextUI.Background = ContextUI.BackType.None;
			contextCommon.ContextUI.clearCanvas();
			
			contextCommon.Aime.reset();
			contextCommon.EMoney.reset();
			contextCommon.IntervalTimer.Initialize();
			
			contextCommon.AMManager.Backup.Bookkeep.stopPlayTime();
			
			// The packet is built from the user before the context is destroyed, and destroy does
			// not wait for the logout coroutine.
			if(MU3Context.Exists) {
				if(MU3Context.Instance.User.IsLogined) {
					this.StartCoroutine(procLogout(new CardMaker.MU3.PacketPrinterLogout(MU3Context.Instance.User)));
				}
				MU3Context.destroy();
			}
			if(CHUContext.Exists) {
				if(CHUContext.Instance.User.IsLogined) {
					this.StartCoroutine(procLogout(new CardMaker.CHU.PacketPrinterLogout(CHUContext.Instance.User)));
				}
				CHUContext.destroy();
			}
			if(MAIContext.Exists) {
				if(MAIContext.Instance.User.IsLogined) {
					this.StartCoroutine(procLogout(new CardMaker.MAI.PacketPrinterLogout(MAIContext.Instance.User)));
				}
				MAIContext.destroy();
			}
			
			printCountErrorLog_ = PrintCountErrorLog.create();
			queryGetInfo_ = new GetPrintCountErrorLog();

			_mode = new Mode<Scene_TestMode, State>(this);
			
			startGetPrinterErrorLog();
		}
		
		void Update() {
			_mode.update();
			
			procGetPrinterInfo();
			
		}
		
		void OnDestroy() {
		}
		
		#endregion
		
		#region Local function
		
		/// <summary>
		/// Yields a frame before each proc call and stops on Done or Error; which of the two it was
		/// is not checked.
		/// </summary>
		private IEnumerator procLogout(PacketBase packet) {
			while(packet != null) {
				yield return null;
				switch(packet.proc()) {
				case PacketBase.State.Done:
				case PacketBase.State.Error:
					packet = null;
					break;
				}
			}
		}
		
		private void procGetPrinterInfo() {
			PrintLib printLib = ContextBase<CommonContext>.Instance.PrintLib;
			if(alreadyQueried_) {
				if(future_.IsReady) {
					alreadyQueried_ = false;
					printCountErrorLog_.printCnt_ = queryGetInfo_.printCountErrorLog_.printCnt_;
					printCountErrorLog_.num_ = queryGetInfo_.printCountErrorLog_.num_;
					// Only the first num_ entries are copied; later slots keep older values.
					for(int i = 0; i < printCountErrorLog_.num_; ++i) {
						printCountErrorLog_.errorLog_[i] = queryGetInfo_.printCountErrorLog_.errorLog_[i];
					}
				}
			}
			else if(updatePrinterErrorLog_) {
				this.time_ = this.time_ + Time.deltaTime;
				// At 60 fps the timer reaches 0.5 after about 30 frames. If addRequest fails,
				// time_ stays clamped at UpdateTime so the next frame retries at once; on success
				// it restarts from zero.
				if(UpdateTime <= this.time_) {
					this.time_ = UpdateTime;
					var rt = printLib.addRequest(out this.future_, queryGetInfo_);
					if(rt == PrintLib.Result.Success) {
						this.time_ = 0.0f;
						this.alreadyQueried_ = true;
					}
				}
			}
		}
		
		#endregion

		#region シーン読込時処理

		void Start_Init() {
			var contextCommon = ContextBase<CommonContext>.Instance;

			contextCommon.destroyAllGameObjects(base.transform, contextCommon.transform, contextCommon.SoundManager.CRIWARE);
			contextCommon.clear();

			Utility.unloadUnusedAssets();

			var contextUI = Utility.Instantiate(_prefabContext).GetComponent<ContextUI>();
			contextCommon.setContextUI(contextUI);
			
			contextCommon.ContextUI.Background = ContextUI.BackType.None;
			contextCommon.ContextUI.getCanvas(CommonStatic.CanvasLayer.Main);
		}
		
		void Start_Proc() {
			// If BeginTest fails, the method returns without creating the page or leaving the
			// Start state.
			if(false == Sequence.IsTest) {
				ContextBase<CommonContext>.Instance.AMManager.CoinBlocker.IsBlockedInTestMode = true;
				var result = Sequence.BeginTest();
				if(false == result) {
					return;
				}
			}

			var contextCommon = ContextBase<CommonContext>.Instance;
			
			var canvas = contextCommon.ContextUI.getCanvas(CommonStatic.CanvasLayer.Main);
			var testModePage = Utility.Instantiate(_prefabTopPage, canvas.transform).GetComponent<TestModePage>();
			// The top page has no parent, so its finish calls this delegate.
			testModePage.onFinish = onFinishTestMode;
			
			contextCommon.AMManager.Backup.Bookkeep.updateRunningTime();
			
			this._mode.set(State.TestMode);
		}

		private void onFinishTestMode(TestModePage.Result result) {
			// Once End is set, later results are ignored.
			if(this._mode.get() == State.End) { return; }
			
			this._result = result;
			this._mode.set(State.End);
		}

		void End_Proc() {
			// During a test sequence it is only ended and _result is unused; otherwise
			// GoToSystemTest requests a reboot into system test and any other result reloads
			// Initialize.
			if(Sequence.IsTest) {
				var result = Sequence.EndTest();
			}
			else {
				if(this._result == TestModePage.Result.GoToSystemTest) {
					ContextBase<CommonContext>.Instance.RebootRequest = CommonContext.RebootMode.SystemTest;
				}
				else {
					ContextBase<CommonContext>.Instance.loadSceneImmediate(Scenes.Scene.Initialize);
				}
			}
		}
		#endregion

		enum State {
			Start,
			TestMode,
			End,
		}

	}
}
