/*
 * Shows a bonus result dialog that counts a total up from its old value to a new one, then waits,
 * plays an exit animation, calls back and destroys itself. One of the two initialize methods must
 * run first: it fills the texts, sets the start and target values and puts mode_ into an intro
 * state. Each state is then handled every frame by the method named after it. The eco-bonus path
 * can follow the main count with a second count of select points, while the card-limit path counts
 * money only. A touch that begins at any time latches a skip, which jumps counts to their targets
 * and cuts the wait short.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.Linq;
using UnityEngine.UI;
using CardMaker.Common;
using CardMaker.Common.Sound;
using CardMaker.MU3.DB;
using TMPro;

namespace CardMaker.MU3 {
	public class MU3UIBonusDialog : MonoBehaviour {
		public const string FormatNumAlmighty	= "オールマイティジュエル　×{0}";
		public const string FormatNumMoney		= "マニー　×{0}";
		public const float	CountTime			= 1f;
		public const float	InvCountTime		= 1f;
		/// <summary>
		/// Whole dialog time in seconds. Both initializers subtract InvCountTime from it, so Wait
		/// ends once time_ reaches 4.
		/// </summary>
		public const float	TotalTime			= 5f;
		public const float  DispTime			= 1f;
		/// <summary>
		/// Minimum spacing in seconds between count-up ticks played by playCoutUpSE.
		/// </summary>
		private const float SEStep				= 0.08f;
		private const float SESelectMaxVoiceDelay = 1f;

		[SerializeField] private Animator				animator_				= null;
		[SerializeField] private GameObject				content0_				= null;
		[SerializeField] private GameObject				content1_				= null;

		[SerializeField] private TextMeshProUGUI		textAlmightyBonus_		= null;
		[SerializeField] private TextMeshProUGUI		textTotalAlmighty_		= null;
		[SerializeField] private TextMeshProUGUI		textMoneyBonus_			= null;
		[SerializeField] private TextMeshProUGUI		textTotalMoney_			= null;
		[SerializeField] private MU3Text				textLimitBreak_			= null;
		[SerializeField] private MU3UIImageChanger		imageTitle_				= null;
		[SerializeField] private MU3UIGachaSelectPoint	selectPoint_			= null;

		private float									totalTime_				= TotalTime;
		private float									time_					= 0f;
		private System.Action							onFinish_				= null;
		private Mode<MU3UIBonusDialog,State>			mode_					= null;
		/// <summary>
		/// prev_ is the start value, next_ the target and current_ the last value shown. current_
		/// is compared each frame so a tick sounds only when the shown number changes.
		/// </summary>
		private long									prev_					= 0;
		private long									current_				= 0;
		private long									next_					= 0;

		private int										selectPointPrev_		= 0;
		private int										selectPointCurrent_		= 0;
		private int										selectPointNext_		= 0;
		/// <summary>
		/// Set once the main count ends with the select-point widget enabled; update then reruns
		/// the count for select points with time_ restarted.
		/// </summary>
		private bool									startCountSelectPoints_ = false;
		
		/// <summary>
		/// The total text being animated, pointing at either the almighty total or the money total.
		/// </summary>
		private TextMeshProUGUI							textValue_				= null;
		/// <summary>
		/// Latched true on the first touch and never cleared for this dialog.
		/// </summary>
		private bool									isSkip_					= false;
		private float									seTime_					= 0f;
		/// <summary>
		/// Seconds since the count finished; skipping the wait needs at least DispTime of it.
		/// </summary>
		private float									distTime_				= 0.0f;

		/// <summary>
		/// The select-point target is CountCurrent_ capped at CountMax_, and counting starts from
		/// prevSelectPoint; for example prev 2, current 7 and max 5 count from 2 to 5.
		/// </summary>
		public void initializeEcoBonus(int almity, int add, bool isGacha, System.Action onFinish,MU3UIGachaSelectPoint.SelectPoint selectPoint = new MU3UIGachaSelectPoint.SelectPoint(), int prevSelectPoint = 0) {
			totalTime_ = TotalTime;
			content1_.SetActive(false)
			;
			imageTitle_.patternNumber = isGacha ? 0 : 1;
			
			prev_			= current_ = almity;
			next_			= Utility.addClamped(prev_, add, GamePointIDEnum.getValue(GamePointID.MaxAlmighty));

			selectPointPrev_ = prevSelectPoint;
			selectPointCurrent_ = selectPointPrev_;
			selectPointNext_ = selectPoint.CountCurrent_;
			if(selectPointNext_ > selectPoint.CountMax_) {
				selectPointNext_ = selectPoint.CountMax_;
			}

			textAlmightyBonus_.text = getStringBuilder().AppendFormat(FormatNumAlmighty, add).ToString();
			textTotalAlmighty_.text = almity.ToString();
			textValue_		= textTotalAlmighty_;

			onFinish_		= onFinish;
			animator_.SetTrigger(MU3Static.AnimID_In0);
			// With TotalTime 5 and InvCountTime 1 this leaves 4 seconds, measured on time_, which
			// already holds about 1 second when Wait begins.
			totalTime_		= Mathf.Max(0, totalTime_ - InvCountTime);

			// Built with the previous count so the widget first shows the old value before
			// counting up.
			MU3UIGachaSelectPoint.SelectPoint select = new MU3UIGachaSelectPoint.SelectPoint(selectPoint.State_, selectPointPrev_, selectPoint.CountMax_);
			this.InitializeSelectPoint(select);

			ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, 226, CountTime, false, Priority.SE);

			mode_			= new Mode<MU3UIBonusDialog, MU3UIBonusDialog.State>(this);
			mode_.set(State.InitEcoBonus);
		}
		
		/// <summary>
		/// total swaps the limit-break label for the text of TextID.TotalLimitBreak; otherwise the
		/// label keeps its existing text.
		/// </summary>
		public void initializeCardLimitBonus(long money, long add, bool total, System.Action onFinish) {
			totalTime_ = TotalTime;
			content0_.SetActive(false);

			prev_			= current_ = money;
			next_			= Utility.addClamped(prev_, add, GamePointIDEnum.getValue(GamePointID.MaxCurrency));

			textMoneyBonus_.text = getStringBuilder().AppendFormat(FormatNumMoney, add).ToString();
			textTotalMoney_.text = money.ToString();
			textValue_		= textTotalMoney_;

			onFinish_		= onFinish;
			animator_.SetTrigger(MU3Static.AnimID_In1);
			totalTime_		= Mathf.Max(0, totalTime_ - InvCountTime);
			if(total)
			{
				textLimitBreak_.text = TextIDEnum.getText(TextID.TotalLimitBreak);
			}

			ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, 226, CountTime, false, Priority.SE);
			
			mode_			= new Mode<MU3UIBonusDialog, MU3UIBonusDialog.State>(this);
			mode_.set(State.InitCardMax);
		}

		private void InitializeSelectPoint(MU3UIGachaSelectPoint.SelectPoint selectPoint) {
			if(selectPoint_ == null) {
				return;
			}

			// A zero or negative maximum counts as no select points: the widget is hidden and left
			// idle instead of looping.
			bool inited = selectPoint.CountMax_ > 0;
			if(!inited) {
				selectPoint.State_ = MU3UIGachaSelectPoint.State.Hide;
			}

			selectPoint_.Initialize(selectPoint);
			MU3UIGachaSelectPoint.AnimState state = (inited) ? MU3UIGachaSelectPoint.AnimState.Loop : MU3UIGachaSelectPoint.AnimState.Idle;
			selectPoint_.PlayAnimation(state);
		}

		/// <summary>
		/// Skip is polled before the state update so a touch on this frame already takes effect.
		/// </summary>
		void Update() {
			if(isSkip_ == false) {
				isSkip_ = isSkip();
			}
			mode_.update();
		}

		private void InitEcoBonus_Proc() {
			var current = animator_.GetCurrentAnimatorStateInfo(0);
			// Waits for the intro clip to reach its end before triggering the next animation and
			// starting the count.
			if(MU3Static.AnimID_In0 == current.shortNameHash && 1f <= current.normalizedTime) {
				animator_.SetTrigger(MU3Static.AnimID_In);

				mode_.set(State.ProcEcoBonus);
			}
		}

		private void  InitCardMax_Proc() {
			var current = animator_.GetCurrentAnimatorStateInfo(0);
			if(MU3Static.AnimID_In1 == current.shortNameHash && 1f <= current.normalizedTime) {
				animator_.SetTrigger(MU3Static.AnimID_In);

				mode_.set(State.ProcCardMax);
			}
		}

		private void ProcEcoBonus_Proc() {
			update(194);
		}

		private void ProcEcoBonus_Term() {
			startCountSelectPoints_ = false;
		}

		private void  ProcCardMax_Proc() {
			update(264);
		}

		private void Wait_Proc() {
			float deltaTime = Time.deltaTime;
			time_ += deltaTime;
			distTime_ += deltaTime;
			// Skipping adds the whole totalTime_ so the next check passes at once, but only after
			// the final value has been shown for DispTime.
			if(isSkip_ && distTime_ >= DispTime) time_ += totalTime_;
			

			if(totalTime_ <= time_) {
				animator_.SetTrigger(MU3Static.AnimID_Out);
				ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, 227, DispTime, false, Priority.SE);

				mode_.set(State.End);
			}
		}

		private void End_Proc() {
			var current = animator_.GetCurrentAnimatorStateInfo(0);
			// Either exit clip is accepted, since the dialog may have entered through either
			// intro.
			if(current.shortNameHash == MU3Static.AnimID_Out0 || current.shortNameHash == MU3Static.AnimID_Out1) {
				if(1f <= current.normalizedTime) {
					onFinish_?.Invoke();
					Destroy(gameObject);
				}
			}
		}

		/// <summary>
		/// Advances the count by frame time. The shown value is prev_ plus the elapsed fraction of
		/// the difference; for example prev_ 100, next_ 300 and time_ 0.25 give
		/// (long)(200*0.25)+100 = 150. se is the sound ID for each tick of the main count.
		/// </summary>
		private void update(int se) {
			time_ += Time.deltaTime;
			seTime_ -= Time.deltaTime;

			float delta = time_ * InvCountTime;
			long add = (long)((next_ - prev_) * delta) + prev_;
			int selectPointAdd = 0;

			// During the select-point phase the main total is left at its final value.
			if(!startCountSelectPoints_) {
				textValue_.text = add.ToString();
			}
			if(selectPoint_.Enable && startCountSelectPoints_) {
				selectPointAdd = (int)((selectPointNext_ - selectPointPrev_) * delta) + selectPointPrev_;
				selectPoint_.SetCountCurrent(selectPointAdd);
			}

			// On finish the target is written exactly, since truncation could leave the last step
			// short. If select points are enabled and not yet counted, time_ restarts for a second
			// pass over them. Otherwise the final select count is set, with a separate sound when
			// it reaches the widget's maximum, and Wait begins.
			if(time_ >= InvCountTime || isSkip_) {
				textValue_.text = next_.ToString();
				distTime_ = 0;

				if(!startCountSelectPoints_) {
					playCoutUpSE(se);
				}

				if(!startCountSelectPoints_ && selectPoint_.Enable) {
					time_ = 0f;
					startCountSelectPoints_ = true;
				}
				else {
					if(selectPoint_.Enable) {
						bool isMax = (selectPointNext_ >= selectPoint_.Max);
						playCountUpSEForSelect(isMax);
						selectPoint_.SetCountCurrent(selectPointNext_);
					}

					mode_.set(State.Wait);
				}
			}
			else {
				if(startCountSelectPoints_) {
					// Ticks only when the integer shown changes, not every frame.
					if(selectPoint_.Enable && selectPointAdd != selectPointCurrent_) {
						selectPointCurrent_ = selectPointAdd;
						playCountUpSEForSelect(false);
					}
				}
				else if(add != current_) {
					current_ = add;
					playCoutUpSE(se);
				}
			}
		}

		/// <summary>
		/// Plays at most once per SEStep. seTime_ falls with frame time, and once it is at or below
		/// zero it is raised in SEStep steps until positive; for example -0.2 becomes 0.04 after
		/// three steps.
		/// </summary>
		private void playCoutUpSE(int se) {
			if(seTime_ <= 0) {
				while(seTime_ <= 0) {
					seTime_ += SEStep;
				}
				ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, se, DispTime, false, Priority.SE);
			}
		}

		private void playCountUpSEForSelect(bool isMax) {
			if(!selectPoint_.Enable) {
				return;
			}

			if(isMax) {
				ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, 971, DispTime, false, Priority.SE);
				// The follow-up sound comes sooner when skipping.
				float delay = isSkip_ ? 0.3f : 1f;

				StartCoroutine(this.DelayPlaySE(delay));
			}
			else {
				ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, 970, DispTime, false, Priority.SE);
			}
		}

		private IEnumerator DelayPlaySE(float time) {
			yield return new WaitForSeconds(time);
			ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, 972, DispTime, false, Priority.SE);
			yield return null;
		}

		private static StringBuilder getStringBuilder() {
			// Uses the context's shared builder when the context exists, otherwise a fresh one.
			return ContextBase<CommonContext>.Exists ? ContextBase<CommonContext>.Instance.StringBuilder : new StringBuilder();
		}

		private static bool isSkip() {
			IInput input = ContextBase<CommonContext>.Instance.ContextUI.getInput();
			// True only on the frame a first touch begins, not while it is held.
			return (input.getTouchCount() > 0) && (input.getTouch(0).phase == TouchPhase.Began);
		}

		private enum State {
			InitEcoBonus,
			InitCardMax,
			ProcEcoBonus,
			ProcCardMax,
			Wait,
			End,
		}
	}
}
