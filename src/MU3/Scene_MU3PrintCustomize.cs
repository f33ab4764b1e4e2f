/*
 * Runs the card print customization screen as a per-frame state machine: it shows one card, lets
 * the player hide parts of it with nine toggles, choose normal or hologram printing, confirm
 * through dialogs, then reserves the print on the server, renders the card and pushes the result
 * to the print queue. Update drives mode_, whose handlers here are named after the State values
 * with _Init and _Proc suffixes, while button, toggle, timer and dialog callbacks move it between
 * states. cardData_ is the shared description of what is shown and printed: toggles edit its hide
 * fields, both preview widgets redraw from it, and Reserve_Init turns it into bits on printQuery_.
 * When entered from the gacha flow, the screen loops once per print, re-running initUI for the
 * next card until all are reserved, then loads the home scene.
 */
namespace CardMaker.MU3
{
	using UnityEngine;
	using UnityEngine.UI;
	using System.Collections.Specialized;
	
	/// <summary>
	/// Event handlers hooked in Init_Proc are removed by destroy() before every print start and
	/// before game end, and are hooked again when the Init state reruns for the next gacha card, so
	/// additions and removals must stay paired.
	/// </summary>
	public class Scene_MU3PrintCustomize : MonoBehaviour {

		#region Member Objects

			/// <summary>
			/// Prefabs are instantiated once in Start as children of the matching placeholder
			/// RectTransforms below; both print buttons come from prefabButtonPrint_.
			/// </summary>
			[SerializeField] private GameObject prefabButtonPrint_;
			[SerializeField] private GameObject prefabButtonCheck_;
			[SerializeField] private GameObject prefabButtonAllUncheck_;
			[SerializeField] private GameObject prefabCard_;
			[SerializeField] private GameObject prefabBonusDialog_;
			
			[SerializeField] private Canvas canvas_;
			[SerializeField] private Canvas canvasBG_;
			[SerializeField] private GameObject customizeBlock_;
			/// <summary>
			/// Produces the hologram mask and the final card image from cardPreview_, delivering
			/// each through a callback.
			/// </summary>
			[SerializeField] private MU3CardRenderer cardRenderer_;

			[SerializeField] private Animator animCenter_;
			[SerializeField] private Animator animHeader_;
			[SerializeField] private Animator animCardPreview_;
			[SerializeField] private Animator animBackground_;

			/// <summary>
			/// Placeholders: Start hides each one's own Image and instantiates the live control as
			/// its child.
			/// </summary>
			[SerializeField] private RectTransform transButtonPrintNormal_;
			[SerializeField] private RectTransform transButtonPrintHolo_;
			/// <summary>
			/// Needs at least nine entries, since Start wires handlers by index up to
			/// PrintFlag_Awaken (8); a tenth entry would make 1 &lt;&lt; 9 share bit 512 with
			/// PrintFlag_AllUnCheck in printFlags_.
			/// </summary>
			[SerializeField] private RectTransform[] transButtonCheck_;
			[SerializeField] private RectTransform transButtonAllUncheck_;
			[SerializeField] private RectTransform transCardPreview_;
			[SerializeField] private RectTransform transCardPreview2_;

			/// <summary>
			/// Backdrop of the frame toggle, grayed while that toggle is disabled.
			/// </summary>
			[SerializeField] private Image imageBaseToggleFrame_;
		
		#endregion
		
		#region Constant Members

			/// <summary>
			/// Indices into transButtonCheck_ and togglePrintFlag_, and bit positions in
			/// printFlags_ through 1 &lt;&lt; index, so PrintFlag_Frame (7) is mask 128. They are
			/// separate from the bit values Reserve_Init writes into printQuery_, where the frame
			/// is 32.
			/// </summary>
			public const int PrintFlag_AttrRarity		= 0;
			public const int PrintFlag_AttackLimit		= 1;
			public const int PrintFlag_SKill				= 2;
			public const int PrintFlag_Grade				= 3;
			public const int PrintFlag_Name				= 4;
			public const int PrintFlag_UserName			= 5;
			public const int PrintFlag_QRCode			= 6;
			public const int PrintFlag_Frame				= 7;
			public const int PrintFlag_Awaken			= 8;
			
			/// <summary>
			/// A mask, not an index: bit 9 of printFlags_, just above the nine toggle masks 1
			/// through 256.
			/// </summary>
			public const int PrintFlag_AllUnCheck		= 0x00000200;
			
		#endregion

		#region Member Variables

			/// <summary>
			/// Proc is the interactive state; SendHolo, Reserve and Render run a print; End and
			/// GameEnd play the exit animation and unload the scene; TimeOut holds while the forced
			/// timeout dialog is shown.
			/// </summary>
			private enum State
			{
				Init,
				Proc,
				End,
				Confirm,
				Render,
				SendHolo,
				Reserve,
				ReserveError,
				SkipPrint,
				GameEnd,
				TimeOut,
			};

			/// <summary>
			/// Set back to State.Init by onClickPrintReserved to replay the intro for each further
			/// gacha card.
			/// </summary>
			private CardMaker.Common.Mode<Scene_MU3PrintCustomize, State> mode_ = null;
			/// <summary>
			/// Checked state of each toggle, indexed by mask (1 &lt;&lt; index), plus the
			/// PrintFlag_AllUnCheck bit; the cardData_ hide fields carry the same choices inverted.
			/// </summary>
			private BitVector32 printFlags_ = new BitVector32(0);
			private CardMaker.Common.Scenes.Scene previousScene_;

			private MU3UIFooter footer_;
			private CardMaker.Common.MU3UIToggleButton[] togglePrintFlag_ = null;
			private CardMaker.Common.MU3UIToggleButton buttonCheckTreats_ = null;
			private Button buttonPrint_ = null;
			private Button buttonPrintHolo_ = null;
			private UI_CMN_CardData_00 cardPreview_ = null;
			private UI_CMN_CardData_00 cardPreview2_ = null;
			/// <summary>
			/// Single source for both previews and for the print query; toggles and the print-type
			/// buttons write into it.
			/// </summary>
			private UI_CMN_CardData_00.CardData cardData_;
			/// <summary>
			/// Created by the first mask render at that size and reused afterwards, so later masks
			/// must have the same width and height for SetPixels32; released in OnDestroy.
			/// </summary>
			private Texture2D textureHoloMask_ = null;
			/// <summary>
			/// Created anew per card in initUI, so a bit set there (2048) survives until
			/// Reserve_Init adds the rest.
			/// </summary>
			private MU3PrintQueue.MU3Query printQuery_;
			/// <summary>
			/// The in-flight server request polled by SendHolo_Proc and Reserve_Proc; cleared on
			/// Done or Error.
			/// </summary>
			private Packet packet_ = null;
			/// <summary>
			/// Non-null while a dialog is open; the toggle handlers, onClickStart and the
			/// print-type buttons return early in that case.
			/// </summary>
			private MU3Dialog dialog_ = null;

		#endregion

		#region Frame System
			 
			void Start() {
				// Generic.
				previousScene_ = CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance.PrevScene;
				mode_ = new CardMaker.Common.Mode<Scene_MU3PrintCustomize, State>(this);
				CardMaker.Common.CommonContext commonContext = CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance;
				commonContext.playBGM(Common.Sound.SoundManager.Project.MU3, 236);
				CardMaker.Common.ContextUI contextMU3 = commonContext.ContextUI;
				// Both canvases render through the shared main camera.
				canvas_.worldCamera = contextMU3.MainCamera;
				canvasBG_.worldCamera = contextMU3.MainCamera;
				contextMU3.Background = CardMaker.Common.ContextUI.BackType.No00;
				
				MU3Context contextMU3_ = MU3Context.Instance;
				MU3Context.unloadUnusedResources();
				
				// The placeholder image is hidden so only the instantiated card shows.
				CardMaker.Common.Utility.disableImageComponent(transCardPreview_);
				cardPreview_ = CardMaker.Common.Utility.Instantiate2D(prefabCard_, transCardPreview_).GetComponent<UI_CMN_CardData_00>();
				
				CardMaker.Common.Utility.disableImageComponent(transCardPreview2_);
				cardPreview2_ = CardMaker.Common.Utility.Instantiate2D(prefabCard_, transCardPreview2_).GetComponent<UI_CMN_CardData_00>();
				// The second preview is shown only inside dialogs, which are handed its
				// GameObject.
				cardPreview2_.gameObject.SetActive(false);
				
				cardData_ = new UI_CMN_CardData_00.CardData();
				
				// Print flags.
				{
					// One toggle per placeholder, in the same index order as the PrintFlag
					// constants.
					togglePrintFlag_ = new CardMaker.Common.MU3UIToggleButton[transButtonCheck_.Length];
					for (int i = 0; i < transButtonCheck_.Length; i++) {
						CardMaker.Common.Utility.disableImageComponent(transButtonCheck_[i]);
						togglePrintFlag_[i] = CardMaker.Common.Utility.Instantiate2D(prefabButtonCheck_, transButtonCheck_[i]).GetComponent<CardMaker.Common.MU3UIToggleButton>();
					}
					
					togglePrintFlag_[PrintFlag_AttrRarity].OnClick	= onToggleAttrRarity;
					togglePrintFlag_[PrintFlag_AttackLimit].OnClick	= onToggleAttackLimit;
					togglePrintFlag_[PrintFlag_SKill].OnClick		= onToggleSKill;
					togglePrintFlag_[PrintFlag_Grade].OnClick		= onToggleGrade;
					togglePrintFlag_[PrintFlag_Frame].OnClick		= onToggleFrame;
					togglePrintFlag_[PrintFlag_Name].OnClick		= onToggleName;
					togglePrintFlag_[PrintFlag_Awaken].OnClick		= onToggleAwaken;
					togglePrintFlag_[PrintFlag_UserName].OnClick	= onToggleUserName;
					togglePrintFlag_[PrintFlag_QRCode].OnClick		= onToggleQRCode;
				}
				
				// "Check all" button.
				{
					CardMaker.Common.Utility.disableImageComponent(transButtonAllUncheck_);
					buttonCheckTreats_ = CardMaker.Common.Utility.Instantiate2D(prefabButtonAllUncheck_, transButtonAllUncheck_).GetComponent<CardMaker.Common.MU3UIToggleButton>();
					// Its state drives checking or clearing all toggles at once; see
					// onClickCheckTreats.
					buttonCheckTreats_.OnClick = onClickCheckTreats;
				}

				// Print buttons.
				CardMaker.Common.Utility.disableImageComponent(transButtonPrintNormal_);
				buttonPrint_ = CardMaker.Common.Utility.Instantiate2D(prefabButtonPrint_, transButtonPrintNormal_).GetComponent<Button>();
				buttonPrint_.onClick.AddListener(onClickNormal);
				
				CardMaker.Common.Utility.disableImageComponent(transButtonPrintHolo_);
				buttonPrintHolo_ = CardMaker.Common.Utility.Instantiate2D(prefabButtonPrint_, transButtonPrintHolo_).GetComponent<Button>();
				buttonPrintHolo_.onClick.AddListener(onClickHolo);

				// Navigation.
				footer_ = contextMU3_.UIFooter;
				
				// Customize card.
				initUI();
			}
			
			void Update() {
				mode_.update();
				
				// Timer state is refreshed only while the player can interact.
				if((int)State.Proc == mode_.get()) {
					MU3Context contextMU3 = MU3Context.Instance;
					contextMU3.updateTimerState();
				}
			}
			
			void OnDestroy() {
				// Frees the mask texture created by onFinishRenderHoloMask.
				destroy(ref textureHoloMask_);
			}
		#endregion
		
		#region UI Methods

			/// <summary>
			/// Shows or hides the frame toggle's colored image and grays its backdrop; the
			/// placeholder image under transButtonCheck_[7] is shown only while disabled. No flag
			/// changes here: on enable the toggle is re-synced from printFlags_ mask 128, so an
			/// earlier choice reappears.
			/// </summary>
			void enableToggleFrameButton(bool enable) {
				int printFlag_Frame = (1 << PrintFlag_Frame);
				Image colorImage = togglePrintFlag_[PrintFlag_Frame].GetComponentInChildren<Image>();
				colorImage.enabled = enable;
				
				if(enable) {
					togglePrintFlag_[PrintFlag_Frame].init(printFlags_[printFlag_Frame]);
					imageBaseToggleFrame_.color = Color.white;
				} else {
					// Gray at 180 of 255 per channel, fully opaque.
					imageBaseToggleFrame_.color = new Color32(0xb4, 0xb4, 0xb4, 0xff);
				}

				transButtonCheck_[PrintFlag_Frame].GetComponent<Image>().enabled = !enable;
			}
			
			void initUI() {
				CardMaker.Common.CommonContext commonContext = CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance;
				MU3Context contextMU3 = MU3Context.Instance;
				
				// Card-list flow: the card selected on the previous screen.
				if(previousScene_ == CardMaker.Common.Scenes.Scene.MU3CardList) {
					printQuery_ = new MU3PrintQueue.MU3Query();
					
					MU3UserCard card = contextMU3.SelectedCard;
					card.Selected = false;
					
					// Customization is offered only for a card with no local prints yet; for
					// example LocalPrintedCount 1 hides customizeBlock_.
					bool command = 0 >= card.LocalPrintedCount;
					customizeBlock_.SetActive(command);

					cardData_.clear(card.CardData, card.CharaData, contextMU3.User.Data.UserName, card.LocalOwnCount);
					
					// The preview's awaken level follows IsChoKaika.
					if(card.IsChoKaika) {
						cardData_.awaken_ = UI_CMN_CardData_00.Awaken.Level1;
					} else {
						cardData_.awaken_ = UI_CMN_CardData_00.Awaken.Level0;
					}
					
					cardPreview_.set(cardData_);
					cardPreview2_.set(cardData_);
					cardPreview_.CardMask = true;
					
				} else {
					// Gacha flow: take the next card from the roll log and make it the selected
					// card.
					MU3GachaRollInfo		rollInfo = contextMU3.User.GachaRollInfo;
					MU3GachaRollInfo.UserCardLog	userCard = rollInfo.getNextPrintCard();
					
					contextMU3.SelectedCard = contextMU3.User.getCard(userCard.cardId_, false);
					printQuery_ = new MU3PrintQueue.MU3Query();
					
					MU3UserCard card = contextMU3.SelectedCard;
					card.Selected = false;
					
					bool command = 0 >= card.LocalPrintedCount;
					customizeBlock_.SetActive(command);
					
					cardData_.clear(card.CardData, card.CharaData, contextMU3.User.Data.UserName, card.LocalOwnCount);
					
					if(card.IsChoKaika) {
						cardData_.awaken_ = UI_CMN_CardData_00.Awaken.Level1;
					} else {
						cardData_.awaken_ = UI_CMN_CardData_00.Awaken.Level0;
					}
					
					cardPreview_.set(cardData_);
					cardPreview2_.set(cardData_);
					cardPreview_.CardMask = true;
					
					// Bit 2048 is set when the rolled card is not IsCharge; the card-list branch
					// does not set it.
					printQuery_.set(2048, !userCard.IsCharge);
				}
				
				// The frame is offered only when the rarity index is below 4; for example index 2
				// enables the frame toggle with its flag on, while index 5 disables it with the
				// flag off.
				int	index	= MU3Static.RarityToIndex[(int)cardData_.rarity_];
				bool	isamba	= index < 4;

				// Every toggle starts enabled and checked, then the frame entry is overridden
				// below.
				for (int i = 0; i < transButtonCheck_.Length; i++) {
					togglePrintFlag_[i].Enable = true;
					togglePrintFlag_[i].init(true);
					
					printFlags_[1 << i] = true;
				}
				
				printFlags_[1 << PrintFlag_Frame] = isamba;
				enableToggleFrameButton(isamba);
				
				// The all-uncheck button starts off, matching the checked toggles.
				buttonCheckTreats_.Enable = true;
				buttonCheckTreats_.init(false);
				printFlags_[PrintFlag_AllUnCheck] = false;
				
				// Print type buttons are re-enabled here, but updateHoloMask disables the UI again
				// until the mask render returns.
				buttonPrint_.interactable = true;
				buttonPrintHolo_.interactable = true;
				updateHoloMask();
				
				MU3UIHeader	uiHeader		= contextMU3.UIHeader;
				// The customize timer restarts for each card; Init_Proc unpauses it and sets its
				// timeout handler.
				uiHeader.Timer.start(DB.TimerIDEnum.getValue(DB.TimerID.Customize), null, true, true, false);
				uiHeader.DispGameOver = false;
			}
			
			/// <summary>
			/// Deactivating and reactivating restarts the buttons' Animators from their default
			/// state, dropping the selected look set through AnimID_State for the previous card.
			/// </summary>
			void resetUI() {
				buttonPrint_.gameObject.SetActive(false);
				buttonPrintHolo_.gameObject.SetActive(false);
				buttonPrint_.gameObject.SetActive(true);
				buttonPrintHolo_.gameObject.SetActive(true);
			}
			
		#endregion
		
		#region States
		
			/// <summary>
			/// Plays the intro; the footer print button is shown but disabled until a print type is
			/// chosen in activateFooterButtons.
			/// </summary>
			private void Init_Init() {
				// Start UI transition.
				animCenter_.SetTrigger(MU3Static.AnimID_In);
				animHeader_.SetTrigger(MU3Static.AnimID_In);
				animCardPreview_.SetTrigger(MU3Static.AnimID_In);
				animBackground_.SetTrigger(MU3Static.AnimID_In);
				
				// Navigation.
				footer_.start();
				footer_.ShowButtonPrint = true;
				footer_.EnableButtonPrint = false;
			}
			
			private void Init_Proc() {
				// Wait until transition has ended.
				if (MU3Static.AnimID_Loop == animCenter_.GetCurrentAnimatorStateInfo(0).shortNameHash) {
					MU3Context		contextMU3		= MU3Context.Instance;
					MU3UIHeader	uiHeader		= contextMU3.UIHeader;
					MU3PrintQueue	printQueue		= uiHeader.PrintQueue;
					
					// Header.
					uiHeader.Timer.Pause = false;
					uiHeader.Timer.State = 1;
					// When the customize timer runs out, this handler forces the confirmation
					// dialog.
					uiHeader.Timer.OnTimeOut = onTimeOutPrintCustomize;
					
					// Navigation.
					footer_.setButtonPrint(onClickStart);
					uiHeader.OnGameEnd = onClickGameEnd;
					
					// Events.
					printQueue.addOnStateChanged(onPrintStateChanged);
					printQueue.addOnNetworkError(onNetworkError);

					uiHeader.DispGameOver = false;
					
					// Play sound.
					CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance.SoundManager.play(Common.Sound.SoundManager.Project.MU3, 298, 1.0f, false, Common.Sound.Priority.SE);
					
					mode_.set(State.Proc);
				}
			}
			
			/// <summary>
			/// Exit animations, started once the home scene has loaded (onLoadNext).
			/// </summary>
			private void End_Init() {
				animCenter_.SetTrigger(MU3Static.AnimID_Out);
				animHeader_.SetTrigger(MU3Static.AnimID_NextOut);
				animCardPreview_.SetTrigger(MU3Static.AnimID_Out);
				animBackground_.SetTrigger(MU3Static.AnimID_Out);
			}
			
			private void End_Proc() {
				AnimatorStateInfo state = animCenter_.GetCurrentAnimatorStateInfo(0);
				// Unloads this scene once the out animation has played fully (normalizedTime at
				// least 1).
				if((MU3Static.AnimID_Out == state.shortNameHash) &&
				    (1.0f <= state.normalizedTime)) {
					CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance.unloadScene(CardMaker.Common.Scenes.Scene.MU3PrintCustomize);
				}
			}
		
			/// <summary>
			/// Answering the network error dialog ends the session: UI off, footer ended, MU3End
			/// loaded additively, and GameEnd then plays the exit.
			/// </summary>
			private void onClickNetError(MU3Dialog dialog, int selected) {
				enableUI(false);
				
				// Navigation.
				footer_.end();

				CardMaker.Common.CommonContext commonContext = CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance;
				commonContext.loadScene(CardMaker.Common.Scenes.Scene.MU3End, UnityEngine.SceneManagement.LoadSceneMode.Additive, onLoadGameEnd);
			}

			private void toNetworkError() {
				MU3Context	contextMU3 = MU3Context.Instance;

				contextMU3.createNetworkErrorDialog(onClickNetError);
				mode_.set(State.ReserveError);
			}
			
			// Send Holo.
			private void SendHolo_Init() {
				MU3Context contextMU3 = MU3Context.Instance;
				// A print queue network error diverts to the error dialog before any request is
				// sent.
				if(contextMU3.PrintQueue.NetworkErrored) {
					toNetworkError();
					return;
				}
				
				// Records an eco bonus amount for this card id in the user data, then creates the
				// holo playlog packet that SendHolo_Proc polls.
				contextMU3.User.Data.addEcoBonusAlmity(cardData_.data_.GetID(), 4);
				packet_ = new PacketUpsertUserPrintPlaylog(contextMU3.User, 3, 1);
			}
			
			private void SendHolo_Proc() {
				// Polled every frame; other packet states keep waiting. Done continues to Reserve,
				// Error opens the network error dialog.
				switch(packet_.proc()) {
					case Common.PacketBase.State.Done:
						packet_ = null;
						mode_.set(State.Reserve);
						break;

					case Common.PacketBase.State.Error:
						{
							packet_ = null;
							toNetworkError();
						}
						break;
				}
			}

			// Reserve.
			private void Reserve_Init() {
				CardMaker.Common.CommonContext	commonContext	= CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance;
				CardMaker.Common.PrintLib		printLib		= commonContext.PrintLib;
				// The print job carries the holo choice; image data is copied into it later by
				// onFinishRender.
				CardMaker.Common.PrintLib.PrintQuery	printQuery	= new CardMaker.Common.PrintLib.PrintQuery(cardData_.holo_, false);
				
				MU3Context contextMU3 = MU3Context.Instance;
				if(contextMU3.PrintQueue.NetworkErrored) {
					toNetworkError();
					return;
				}
				
				// Generate print query.
				MU3UserCard card = contextMU3.SelectedCard;
				// The frame is forced off for SSR, and for SR and SR+ when printing holo. This
				// must happen before the flag bits below are built, and the preview is refreshed,
				// so bit 32 matches what gets rendered.
				if(DataStudio.RarityType.SSR == card.Rarity) {
					cardData_.hideFrame_ = true;
				} else if(cardData_.holo_) {
					if((DataStudio.RarityType.SR == card.Rarity) ||
					    (DataStudio.RarityType.SRPlus == card.Rarity)) {
						cardData_.hideFrame_ = true;
					}
				}
				cardPreview_.set(cardData_);
				
				// Local counts change as soon as the reservation is built, before the server
				// answers.
				card.addLocalPrintedCount(1);
				card.subLocalPrintableCount(1);
				
				printQuery_.printQuery_ = printQuery;
				
				printQuery_.cardId_ = cardData_.data_.GetID();
				printQuery_.licenseId_ = cardData_.data_.LicenseID.GetID();
				
				printQuery_.serialId_ = string.Empty;
				printQuery_.reservedTime_ = Common.NetPacketUtil.LocalNow;
				// The reservation number is the queue's reserved count at this moment.
				printQuery_.reserveNo_ = contextMU3.PrintQueue.NumReserved;
				
				// Each set call writes one bit: 1 holo, 1024 signed holo, 2 through 512 one per
				// element shown (true when its hide field is false), 4096 and 8192 the awakening
				// events of this time. For a normal print hiding only the QR code,
				// 2+4+8+16+32+64+128+256 are set while 1, 1024 and 512 are clear.
				printQuery_.set(1, cardData_.holo_);
				printQuery_.set(1024, cardData_.isSign_ && cardData_.holo_);
				printQuery_.set(2, !cardData_.hideAttrRarity_);
				printQuery_.set(4, !cardData_.hideAttackLimit_
				                );
				printQuery_.set(8, !cardData_.hideSkill_);
				printQuery_.set(16, !cardData_.hideGrade_);
				printQuery_.set(32, !cardData_.hideFrame_);
				printQuery_.set(64, !cardData_.hideName_);
				printQuery_.set(128, !cardData_.hideAwaken_);
				printQuery_.set(256, !cardData_.hideUserName_);
				printQuery_.set(512, !cardData_.hideQRCode_);
				
				printQuery_.set(4096, card.IsKaikaInThisTime);
				printQuery_.set(8192, card.IsChoKaikaInThisTime);
				
				cardPreview_.SerialID = printQuery_.serialId_;
				// SelectedCard is cleared right after the packet is built from the card.
				packet_ = new PacketUpsertUserPrint(contextMU3.User, card, printQuery_, printLib.Serial);
				contextMU3.SelectedCard = null;
			}

			private void Reserve_Proc() {
				switch(packet_.proc()) {
					case Common.PacketBase.State.Done:
						packet_ = null;
						// SerialID is assigned again after the packet has run, so the rendered
						// preview carries whatever serialId_ holds at that point.
						cardPreview_.SerialID = printQuery_.serialId_;
						mode_.set(State.Render);
						break;

					case Common.PacketBase.State.Error:
						{
							packet_ = null;
							toNetworkError();
						}
						break;
				}
			}
			
			// Render.
			private void Render_Init() {
				// Input stays off while rendering; onFinishRender completes the print.
				enableUI(false);
				// A holo print needs a mask; if none exists yet it is rendered first and
				// onFinishPrintRenderHoloMask then starts the image render.
				if(cardData_.holo_ && (null == textureHoloMask_)) {
					cardRenderer_.renderHoloMask(cardPreview_, onFinishPrintRenderHoloMask);
				} else {
					cardRenderer_.render(cardPreview_, onFinishRender);
				}
			}

			private void Render_Proc() {
				MU3Context contextMU3 = MU3Context.Instance;
				// Closes any open dialog if the print queue reports a network error while
				// rendering.
				if(contextMU3.PrintQueue.NetworkErrored) {
					endDialog();
				}
			}
			
			/// <summary>
			/// Exit animations once MU3End has loaded; unlike End_Init the header uses AnimID_Out
			/// and the background animator is left alone.
			/// </summary>
			private void GameEnd_Init() {
				animCenter_.SetTrigger(MU3Static.AnimID_Out);
				animHeader_.SetTrigger(MU3Static.AnimID_Out);
				animCardPreview_.SetTrigger(MU3Static.AnimID_Out);
			}
			
			private void GameEnd_Proc() {
				AnimatorStateInfo state = animCenter_.GetCurrentAnimatorStateInfo(0);
				if((MU3Static.AnimID_Out == state.shortNameHash) &&
				    (1.0f <= state.normalizedTime)) {
					CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance.unloadScene(CardMaker.Common.Scenes.Scene.MU3PrintCustomize);
				}
			}
		#endregion
		
		#region Private Methods
		
			/// <summary>
			/// Destroys the texture and nulls the caller's field, so a repeat call does nothing.
			/// </summary>
			private void destroy(ref Texture2D texture) {
				if(null != texture) {
					UnityEngine.Object.Destroy(texture);
				 	texture = null;
				}
			}

			/// <summary>
			/// Detaches this scene from the shared header, print queue and footer: timer paused,
			/// its timeout, game-end and print-button callbacks cleared. The check on contextMU3
			/// uses Unity's object truth test, so a missing or destroyed context skips the header
			/// and queue part.
			/// </summary>
			private void destroy() {
				MU3Context contextMU3 = MU3Context.Instance;
				if(contextMU3) {
					MU3UIHeader uiHeader = contextMU3.UIHeader;
					MU3PrintQueue printQueue = uiHeader.PrintQueue;
					
					uiHeader.Timer.Pause = true;
					uiHeader.Timer.OnTimeOut = null;
					uiHeader.OnGameEnd = null;
					
					printQueue.removeOnStateChanged(onPrintStateChanged);
					printQueue.removeOnNetworkError(onNetworkError);
				}
				
				if(null != footer_) {
					footer_.setButtonPrint(null);
				}
			}
			
			/// <summary>
			/// Turns all toggles, the all-uncheck button, both print buttons and the footer print
			/// button on or off together.
			/// </summary>
			private void enableUI(bool enable) {
				for(int i=0 ; i<togglePrintFlag_.Length ; i++) {
					togglePrintFlag_[i].Enable = enable;
				}
				
				buttonCheckTreats_.Enable = enable;
				buttonPrint_.interactable = enable;
				buttonPrintHolo_.interactable = enable;
				
				footer_.ButtonPrintInteractative = enable;
			}
			
		#endregion
		
		#region Events
		
			/// <summary>
			/// Callback of the home scene load: changes the BGM and starts the exit, acting only
			/// when the reported state is 2.
			/// </summary>
			void onLoadNext(int state, CardMaker.Common.Intent intent, AsyncOperation asyncOp) {
				if(2 != state) return;
				
				CardMaker.Common.CommonContext commonContext = CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance;
				commonContext.playBGM(Common.Sound.SoundManager.Project.MU3, 233);
				mode_.set(State.End);
			}
			
			/// <summary>
			/// Same pattern for the MU3End load, leading to GameEnd.
			/// </summary>
			void onLoadGameEnd(int state, CardMaker.Common.Intent intent, AsyncOperation asyncOp) {
				if(2 != state) return;
				mode_.set(State.GameEnd);
			}

			/// <summary>
			/// Game-end request from the header: closes any dialog, unhooks, and loads MU3End;
			/// GameEnd then unloads this scene.
			/// </summary>
			void onClickGameEnd() {
				footer_.end();
				enableUI(false);
				endDialog();
				destroy();
				
				CardMaker.Common.CommonContext commonContext = CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance;
				commonContext.loadScene(CardMaker.Common.Scenes.Scene.MU3End, UnityEngine.SceneManagement.LoadSceneMode.Additive, onLoadGameEnd);
			}
			
			void onPrintStateChanged() {
			}
			
       		/// <summary>
       		/// Closes the open dialog, first moving cardPreview2_ back under this object and hiding
       		/// it, since the dialog was handed that GameObject. With no dialog open it does
       		/// nothing.
       		/// </summary>
       		void endDialog() {
        		if(null != dialog_) {
        			cardPreview2_.transform.SetParent(transform, false);
					cardPreview2_.gameObject.SetActive(false);
        			
					dialog_.end(true);
					dialog_ = null;
				}
       		}
			
			void onNetworkError() {
				// Blocks starting a new print; choosing a print type again re-enables it through
				// activateFooterButtons.
				footer_.EnableButtonPrint = false;
			}
			
			/// <summary>
			/// Runs when the customize timer expires: any open dialog is cancelled and a forced
			/// dialog opens with the timeout timer. Ignored while the print queue is not
			/// acceptable.
			/// </summary>
			void onTimeOutPrintCustomize(CardMaker.Common.CommonTimer timer) {
				MU3Context		contextMU3		= MU3Context.Instance;
				MU3UIHeader		uiHeader		= contextMU3.UIHeader;
				MU3PrintQueue	printQueue		= uiHeader.PrintQueue;

				if(!printQueue.Acceptable) {
					return;
				}

				if(dialog_ != null) {
					dialog_.playCancelClick();
				}
				endDialog();
				
				footer_.playClickButtonPrint();
				dialog_ = contextMU3.createDialog(CardMaker.Common.CommonStatic.CanvasLayer.Dialog);
				
				cardPreview2_.set(cardData_);
				cardPreview2_.CardMask = true;
				
				cardPreview2_.gameObject.SetActive(true);
				cardPreview2_.setLinear();
				
				enableUI(false);
				// Holo with credit gives a confirm dialog with a countdown; holo without credit
				// gives a credit dialog whose timer expiry falls back to normal through
				// onTimeOutHoloDialog; normal gives the print dialog with a countdown.
				if(cardData_.holo_) {
					int needCredit = getNeedCredits();
					if(needCredit <= 0 || MU3Context.Instance.User.isEnoughCredit(needCredit)) {
						timer.start(DB.TimerIDEnum.getValue(DB.TimerID.CustomizeTimeout), null, false, false, false);
						dialog_.initializeHoloPrintTimeout(0, cardPreview2_.gameObject, onClickTimeoutHoloConfirmDialog, DB.TimerIDEnum.getValue(DB.TimerID.CustomizeTimeout), 1);
					} else {
						timer.start(DB.TimerIDEnum.getValue(DB.TimerID.CustomizeTimeout), onTimeOutHoloDialog, false, false, false);
						dialog_.initializeHoloPrintTimeout(needCredit, cardPreview2_.gameObject, onClickTimeoutHoloCreditDialog, -1f, 1);
					}
				} else {
					timer.start(DB.TimerIDEnum.getValue(DB.TimerID.CustomizeTimeout), null, false, false, false);
					dialog_.initializeCardPrint(-1, cardData_.holo_, cardPreview2_.gameObject, onClickConfirmDialog, DB.TimerIDEnum.getValue(DB.TimerID.CustomizeTimeout), 1);
				}
				// The TimeOut state keeps onFinishRenderHoloMask from re-enabling the UI.
				mode_.set(State.TimeOut);
			}
			
			void onTimeOutHoloDialog(CardMaker.Common.CommonTimer timer) {
				// Timer expiry on the credit dialog counts as declining (selection 1), so printing
				// falls back to normal.
				onClickTimeoutHoloCreditDialog(null, 1);
			}
			
			/// <summary>
			/// Called after any change to what is shown; the UI stays disabled until the mask
			/// callback returns.
			/// </summary>
			void updateHoloMask() {
				enableUI(false);
				cardRenderer_.renderHoloMask(cardPreview_, onFinishRenderHoloMask);
			}
			
			void onFinishRenderHoloMask(int width, int height, bool isSign, Color32[] holoMask) {
				// The UI is left off while the timeout dialog forces a decision.
				if((int)State.TimeOut != mode_.get()) {
					enableUI(true);
				}
				
				// The texture is sized by the first mask; later masks reuse it.
				if(null == textureHoloMask_) {
					textureHoloMask_ = new Texture2D(width, height, TextureFormat.ARGB32, false, false);
				}
				
				textureHoloMask_.SetPixels32(holoMask);
				textureHoloMask_.Apply(false, false);
				
				// The mask render also reports whether the card is signed, which Reserve_Init uses
				// for bit 1024.
				cardData_.isSign_ = isSign;
				cardPreview_.Holo = cardData_.holo_;
				cardPreview_.setHoloMask(textureHoloMask_);
				cardPreview2_.Holo = cardData_.holo_;
				cardPreview2_.setHoloMask(textureHoloMask_);
			}
			
			int getNeedCredits() {
				// One credit for holo, none for normal.
				return (cardData_.holo_) ? 1 : 0;
			}
			
			/// <summary>
			/// Footer print button: with the QR code hidden, a QR dialog comes first and
			/// createNextDialog then opens the print dialog; otherwise the print dialog opens
			/// directly, in its credit form when the user lacks the holo credit.
			/// </summary>
			void onClickStart(CardMaker.Common.MU3UIButton button) {
				if(dialog_ != null) {
					return;
				}
				
				MU3Context		contextMU3 = MU3Context.Instance;
				MU3PrintQueue	printQueue = contextMU3.PrintQueue;
				if(!printQueue.Acceptable) {
					return;
				}
				
				endDialog();
				
				CardMaker.Common.CommonContext commonContext = CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance;
				dialog_ = contextMU3.createDialog(CardMaker.Common.CommonStatic.CanvasLayer.Dialog);
				
				cardPreview2_.set(cardData_);
				cardPreview2_.CardMask = true;
				
				cardPreview2_.gameObject.SetActive(true);
				cardPreview2_.setLinear();
				if(cardData_.hideQRCode_) {
					dialog_.initializeQR(cardPreview2_.gameObject, 2, onClickQRDialog, 0f, 3);
				} else {
					int needCredit = getNeedCredits();
					if(needCredit <= 0 || MU3Context.Instance.User.isEnoughCredit(needCredit)) {
						dialog_.initializeCardPrint(0, cardData_.holo_, cardPreview2_.gameObject, onClickConfirmDialog, -1f, 3);
					} else {
						dialog_.initializeCardPrint(needCredit, cardData_.holo_, cardPreview2_.gameObject, onClickCreditDialog, -1f, 3);
					}
				}
			}
			
			void activateFooterButtons() {
				// Enables the footer print button the first time a print type is chosen, playing
				// the attention effect only on that change.
				if(!footer_.EnableButtonPrint) {
					footer_.EnableButtonPrint = true;
					footer_.playAttention();
				}
			}
			
			// Normal.
			void onClickNormal() {
				if(dialog_ != null) {
					return;
				}
				// When the button is not interactable, as after the timeout flow disabled the UI,
				// only the holo flag is cleared, with no sound or animation;
				// onClickTimeoutHoloConfirmDialog relies on this.
				if(!buttonPrint_.interactable) {
					cardPreview2_.Holo = cardPreview_.Holo = cardData_.holo_ = false;					
					return;
				}
				
				buttonPrint_.GetComponent<Animator>().SetInteger(MU3Static.AnimID_State, 1);
				buttonPrintHolo_.GetComponent<Animator>().SetInteger(MU3Static.AnimID_State, 0);
				
				// SR and SR+ regain the frame toggle when switching back from holo, since a holo
				// print forces their frame off in Reserve_Init.
				if((DataStudio.RarityType.SR == cardData_.rarity_) ||
				    (DataStudio.RarityType.SRPlus == cardData_.rarity_)) {
					enableToggleFrameButton(true);
				}
				
				// The sound plays only when switching away from holo.
				if(cardData_.holo_) {
					CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance.SoundManager.play(Common.Sound.SoundManager.Project.MU3, 46, 1.0f, false, Common.Sound.Priority.SE);
				}
				
				cardPreview2_.Holo = cardPreview_.Holo = cardData_.holo_ = false;
				activateFooterButtons();
			}
			
			// Hologram.
			void onClickHolo() {
				if(dialog_ != null) {
					return;
				}
				// Same bypass as onClickNormal: when not interactable, holo is set silently.
				if(!buttonPrintHolo_.interactable) {
					cardPreview2_.Holo = cardPreview_.Holo = cardData_.holo_ = true;					
					return;
				}
				
				buttonPrint_.GetComponent<Animator>().SetInteger(MU3Static.AnimID_State, 0);
				buttonPrintHolo_.GetComponent<Animator>().SetInteger(MU3Static.AnimID_State, 1);
				
				// For SR and SR+ the frame toggle is disabled, matching the forced frame-off in
				// Reserve_Init.
				if((DataStudio.RarityType.SR == cardData_.rarity_) ||
				    (DataStudio.RarityType.SRPlus == cardData_.rarity_)) {
					enableToggleFrameButton(false);
				}
				
				if(!cardData_.holo_) {
					CardMaker.Common.Sound.SoundManager soundManager = CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance.SoundManager;
					soundManager.play(Common.Sound.SoundManager.Project.MU3, 337, 1.0f, false, Common.Sound.Priority.SE);
					soundManager.play(Common.Sound.SoundManager.Project.MU3, 46, 1.0f, false, Common.Sound.Priority.SE);
				}
				
				cardPreview2_.Holo = cardPreview_.Holo = cardData_.holo_ = true;
				activateFooterButtons();
			}
			
			/// <summary>
			/// Opens the print dialog after the QR or credit dialog. The old dialog is ended
			/// without endDialog so cardPreview2_ stays visible for the new one; if credit is still
			/// short, the credit dialog reopens, repeating until credit suffices or the user
			/// declines.
			/// </summary>
			void createNextDialog() {
				MU3Context		contextMU3		= MU3Context.Instance;
				MU3PrintQueue	printQueue		= contextMU3.PrintQueue;
				if(!printQueue.Acceptable) {
					cardPreview2_.gameObject.SetActive(false);
					return;
				}
				
				CardMaker.Common.CommonContext commonContext = CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance;
				
        		if(null != dialog_) {
					dialog_.end(true);
					dialog_ = null;
				}
				dialog_ = contextMU3.createDialog(CardMaker.Common.CommonStatic.CanvasLayer.Dialog);
				
				int needCredit = getNeedCredits();
				if(needCredit <= 0 || MU3Context.Instance.User.isEnoughCredit(needCredit)) {
					dialog_.initializeCardPrint(0, cardData_.holo_, cardPreview2_.gameObject, onClickConfirmDialog, -1f, 3);
				} else {
					dialog_.initializeCardPrint(needCredit, cardData_.holo_, cardPreview2_.gameObject, onClickCreditDialog, -1f, 3);
				}
			}
			
			void onClickConfirmDialog(MU3Dialog dialog, int selected) {
				endDialog();
				
				// Selection 0 with enough credit starts printing; destroy() unhooks header and
				// queue first. Holo goes through SendHolo before Reserve, normal goes straight to
				// Reserve.
				if(0 == selected && MU3Context.Instance.User.isEnoughCredit(getNeedCredits())) {
					destroy();
					enableUI(false);
					if(cardData_.holo_) {
						mode_.set(State.SendHolo);
					} else {
						mode_.set(State.Reserve);
					}
				} else {
					onPrintStateChanged();
				}
			}
			
			void onClickCreditDialog(MU3Dialog dialog, int selected) {
				// Puts the preview back under its own holder before the next dialog opens or
				// before hiding it.
				cardPreview2_.transform.SetParent(transCardPreview2_, false);
				if(0 == selected) {
					createNextDialog();
				} else {
					cardPreview2_.gameObject.SetActive(false);
					onPrintStateChanged();
				}
			}
			
			/// <summary>
			/// Timeout confirm for holo: accepting sends the holo; declining switches to normal and
			/// reopens the timeout dialog, now in its normal form.
			/// </summary>
			void onClickTimeoutHoloConfirmDialog(MU3Dialog dialog, int selected) {
				MU3Context contextMU3 = MU3Context.Instance;
				endDialog();
				
				if(0 == selected) {
					destroy();
					// The UI was already disabled when the timeout dialog opened.
					mode_.set(State.SendHolo);
				} else {
					onClickNormal();
					onTimeOutPrintCustomize(contextMU3.UIHeader.Timer);
				}
			}
			
			void onClickTimeoutHoloCreditDialog(MU3Dialog dialog, int selected) {
				MU3Context contextMU3 = MU3Context.Instance;
				endDialog();
				
				// Declining, or still lacking credit, drops to a normal print; either way the
				// timeout dialog reopens, showing the confirm form if holo is still set with
				// credit.
				if(0 != selected || !contextMU3.User.isEnoughCredit(getNeedCredits())) {
					onClickNormal();
				}
				
				onTimeOutPrintCustomize(contextMU3.UIHeader.Timer);
			}
			
			void onFinishBonusAlmityDialog() {
				endDialog();				
				destroy();
				
				onClickPrintReserved(null, 0);
			}
			
			void onClickSkipPrintDialog(MU3Dialog dialog, int selected) {
				endDialog();
				
				if(0 == selected) {
					destroy();
					MU3Context contextMU3 = MU3Context.Instance;
					Canvas canvas = CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance.ContextUI.getCanvas(CardMaker.Common.CommonStatic.CanvasLayer.Dialog, true);
					MU3UIBonusDialog bonusDialog = CardMaker.Common.Utility.Instantiate(prefabBonusDialog_, canvas.transform).GetComponent<MU3UIBonusDialog>();
					
					MU3UserData userData = contextMU3.User.Data;
					int eco1 = userData.AlmityJewel - userData.findEcoBonusAlmity(cardData_.data_.GetID());
					int eco2 = userData.AlmityJewel;
					userData.fixEcoBonusAlmity(cardData_.data_.GetID());
					
					bonusDialog.initializeEcoBonus(eco1, eco2, false, onFinishBonusAlmityDialog, default(MU3UIGachaSelectPoint.SelectPoint), 0);
					mode_.set(State.SkipPrint);
				} else {
					cardPreview2_.gameObject.SetActive(false);
				}
			}
			
			void onClickQRDialog(MU3Dialog dialog, int selected) {
				cardPreview2_.transform.SetParent(transCardPreview2_, false);
				if(0 == selected) {
					createNextDialog();
				} else {
					cardPreview2_.gameObject.SetActive(false);
					onPrintStateChanged();
				}
			}
			
			/// <summary>
			/// Last step of each print. From the card list it returns home. From gacha it counts
			/// the reservation and either returns home or readies the next card: with NumPrints 3,
			/// the first two confirmations reload the screen and the third (NumReserved 3) goes
			/// home.
			/// </summary>
			void onClickPrintReserved(MU3Dialog dialog, int selected) {
				CardMaker.Common.CommonContext commonContext = CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance;
				
				MU3Context contextMU3 = MU3Context.Instance;
				contextMU3.PrintTipsRequired = true;
				contextMU3.ComicRequired = true;
				
				endDialog();
				
				if(previousScene_ == CardMaker.Common.Scenes.Scene.MU3CardList) {
					footer_.end();
					enableUI(false);
					destroy();
					commonContext.loadScene(CardMaker.Common.Scenes.Scene.MU3Home, UnityEngine.SceneManagement.LoadSceneMode.Additive, onLoadNext);

				} else {
					MU3GachaRollInfo rollInfo = contextMU3.User.GachaRollInfo;
					
					rollInfo.NumReserved++;
					if(rollInfo.NumPrints <= rollInfo.NumReserved) {
						footer_.end();
						enableUI(false);
						destroy();
						commonContext.loadScene(CardMaker.Common.Scenes.Scene.MU3Home, UnityEngine.SceneManagement.LoadSceneMode.Additive, onLoadNext);
					} else {
						// Clears the print button selection, loads the next card and replays Init,
						// which hooks again the handlers destroy() removed.
						resetUI();
						initUI();
						MU3Context.unloadUnusedResources();
						mode_.set(State.Init);
					}
				}
			}
		
		#endregion
		
		#region Print Methods
		
			/// <summary>
			/// Mask first, then the image, each through a cardRenderer_ callback.
			/// </summary>
			void onFinishPrintRenderHoloMask(int width, int height, bool isSign, Color32[] holoMask) {
				onFinishRenderHoloMask(width, height, isSign, holoMask);
				cardRenderer_.render(cardPreview_, onFinishRender);
			}
		
			void onFinishRender(int width, int height, bool isSign, Color32[] image) {
				CardMaker.Common.CommonContext	commonContext		= CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance;
				MU3Context					contextMU3			= MU3Context.Instance;
				
				// The image is copied into the print job, plus the mask texture for holo, before
				// queueing.
				printQuery_.printQuery_.copyTexture(image);
				if(cardData_.holo_) {
					printQuery_.printQuery_.copyTextureHolo(textureHoloMask_);
				}
				
				contextMU3.PrintQueue.push(printQuery_);
				// The holo credit is consumed only after the job is queued.
				if(cardData_.holo_) {
					contextMU3.User.consumeCreditHolo(1, cardData_.data_.LicenseID.GetID());
				}
				
			 	endDialog();
			 	dialog_ = contextMU3.createDialog(CardMaker.Common.CommonStatic.CanvasLayer.Dialog);
				
				cardPreview2_.gameObject.SetActive(true);
				cardPreview2_.setLinear();
				// The confirm timer bounds this dialog; onClickPrintReserved handles the answer.
				dialog_.initializePrintReserved(cardPreview2_.gameObject, onClickPrintReserved, DB.TimerIDEnum.getValue(DB.TimerID.Confirm), 3);
			}
			
		#endregion

		#region Toggle Button Methods

			/// <summary>
			/// Keeps the all-uncheck button in step after a single toggle changes. It counts
			/// checked toggles; when all are checked it sets the AllUnCheck bit and turns the
			/// button off, otherwise it clears the bit and turns it on, each only when the bit
			/// actually changes.
			/// </summary>
			void setCheckTreatsState() {
				int numChecked = 0;
				for (int i = 0; i < transButtonCheck_.Length; i++) {
					if (printFlags_[1 << i]) {
						numChecked++;
					}
				}
				
				if (transButtonCheck_.Length <= numChecked) {	// All checked.
					if (!printFlags_[PrintFlag_AllUnCheck]) {
						printFlags_[PrintFlag_AllUnCheck] = true;
						buttonCheckTreats_.set(false, false);
					}
				} else {
					if (printFlags_[PrintFlag_AllUnCheck]) {
						printFlags_[PrintFlag_AllUnCheck] = false;
						buttonCheckTreats_.set(true, false);
					}
				}
			}

			// Treats.
			void onClickCheckTreats(CardMaker.Common.MU3UIToggleButton button) {
				// With button.On false every toggle flag becomes true and every hide field false;
				// with On true the reverse.
				printFlags_[PrintFlag_AllUnCheck] = !button.On;
				
				bool changeFlag = printFlags_[PrintFlag_AllUnCheck];
				for (int i = 0; i < transButtonCheck_.Length; i++) {
					printFlags_[1 << i] = changeFlag;
					
					switch(i) {
						case PrintFlag_AttrRarity: 	 cardData_.hideAttrRarity_ = !changeFlag;	break;
						case PrintFlag_AttackLimit:	 cardData_.hideAttackLimit_ = !changeFlag;	break;
						case PrintFlag_SKill:		 cardData_.hideSkill_ = !changeFlag;		break;
						case PrintFlag_Grade:		cardData_.hideGrade_ = !changeFlag;		break;
						case PrintFlag_Name:		cardData_.hideName_ = !changeFlag;			break;
						case PrintFlag_UserName:cardData_.hideUserName_ = !changeFlag;		break;
						case PrintFlag_QRCode:	cardData_.hideQRCode_ = !changeFlag;		break;
						case PrintFlag_Frame:		cardData_.hideFrame_ = !changeFlag;		break;
						case PrintFlag_Awaken:			cardData_.hideAwaken_ = !changeFlag;		break;
					}
				}
				
				// Toggle visuals are updated only where they differ from the new flags.
				for (int i = 0; i < transButtonCheck_.Length; i++) {
					if (printFlags_[1 << i]) {
						if (!togglePrintFlag_[i].On) {
							togglePrintFlag_[i].set(true, false);
						}
					} else {
						if (togglePrintFlag_[i].On) {
							togglePrintFlag_[i].set(false, false);
						}
					}
				}
				
				// Preview and mask are redrawn once for the whole batch.
				cardPreview_.set(cardData_);
				updateHoloMask();
			}

			/// <summary>
			/// Acts only when the flag actually changes. The caller has already updated the hide
			/// field, so the preview redraws first, then the flag, the all-uncheck state and the
			/// mask follow.
			/// </summary>
			void setToggle(int index, bool value) {
				if (printFlags_[1 << index] != value) {
					cardPreview_.set(cardData_);
					printFlags_[1 << index] = value;
					
					setCheckTreatsState();
					updateHoloMask();
				}
			}
			
			// Flag.
			void onToggleAttrRarity(CardMaker.Common.MU3UIToggleButton toggle) {
				// Ignored while a dialog is open. Each toggle handler hides its element when the
				// toggle is off, then records the flag through setToggle.
				if(null != dialog_) return;
				
				cardData_.hideAttrRarity_ = !toggle.On;
				setToggle(PrintFlag_AttrRarity, toggle.On);
			}
			
			void onToggleAttackLimit(CardMaker.Common.MU3UIToggleButton toggle) {
				if(null != dialog_) return;
				
				cardData_.hideAttackLimit_ = !toggle.On;
				setToggle(PrintFlag_AttackLimit, toggle.On);
			}
			
			void onToggleSKill(CardMaker.Common.MU3UIToggleButton toggle) {
				if(null != dialog_) return;
				
				cardData_.hideSkill_ = !toggle.On;
				setToggle(PrintFlag_SKill, toggle.On);
			}
			
			void onToggleGrade(CardMaker.Common.MU3UIToggleButton toggle) {
				if(null != dialog_) return;
				
				cardData_.hideGrade_ = !toggle.On;
				setToggle(PrintFlag_Grade, toggle.On);
			}
		
			void onToggleFrame(CardMaker.Common.MU3UIToggleButton toggle) {
				if(null != dialog_) return;
				
				cardData_.hideFrame_ = !toggle.On;
				setToggle(PrintFlag_Frame, toggle.On);
			}
			
			void onToggleName(CardMaker.Common.MU3UIToggleButton toggle) {
				if(null != dialog_) return;
				
				cardData_.hideName_ = !toggle.On;
				setToggle(PrintFlag_Name, toggle.On);
			}
			
			void onToggleAwaken(CardMaker.Common.MU3UIToggleButton toggle) {
				if(null != dialog_) return;
				
				cardData_.hideAwaken_ = !toggle.On;
				setToggle(PrintFlag_Awaken, toggle.On);
			}
			
			void onToggleUserName(CardMaker.Common.MU3UIToggleButton toggle) {
				if(null != dialog_) return;
				
				cardData_.hideUserName_ = !toggle.On;
				setToggle(PrintFlag_UserName, toggle.On);
			}
			
			void onToggleQRCode(CardMaker.Common.MU3UIToggleButton toggle) {
				if(null != dialog_) return;
				
				cardData_.hideQRCode_ = !toggle.On;
				setToggle(PrintFlag_QRCode, toggle.On);
			}
		
		#endregion
	}
}
