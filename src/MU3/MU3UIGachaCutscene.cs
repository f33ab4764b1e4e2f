/*
 * Plays a gacha reveal cutscene. On Start it draws one animation type from weighted tables, chosen
 * by the roll count, the first-reward flag and the highest rarity in MU3Context's GachaRollInfo.
 * It then spawns the background and cutscene prefabs and drives the cutscene and screen-effect
 * animators. Update forwards each frame to mode_, and mode_.set calls step through CommonIn, In,
 * Loop, Out, FadeIn, FadeOut and End; each state's Init, Proc and Term methods are named after it.
 * A tap, or five seconds in Loop, starts Out; OnEnd fires when the fade-in finishes, and End
 * destroys the object.
 */
using CardMaker.Common;
using CardMaker.Common.Sound;
using CardMaker.MU3.DataStudio;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace CardMaker.MU3
{
	/// <summary>
	/// initialize must be called before Start runs, because Start uses the screen-effect animator
	/// that initialize stores.
	/// </summary>
	public class MU3UIGachaCutscene : MonoBehaviour
	{
		#region ガシャ演出

		/// <summary>ガシャ演出の最長時間</summary>
		private const float MaxWaitTime = 5.0f;
		/// <summary>ガシャ演出抽選比率(1回:青)</summary>
		public static readonly int[] GachaAnimationRatio_1_R = new int[] { 1000 };
		/// <summary>ガシャ演出タイプ(1回:青)</summary>
		public static readonly AnimType[] GachaAnimationType_1_R = new AnimType[] { AnimType.R };
		/// <summary>ガシャ演出抽選比率(1回:金)</summary>
		public static readonly int[] GachaAnimationRatio_1_SR = new int[] { 700, 1000 };
		/// <summary>ガシャ演出タイプ(1回:金)</summary>
		public static readonly AnimType[] GachaAnimationType_1_SR = new AnimType[] { AnimType.SR, AnimType.RToSR };
		/// <summary>ガシャ演出抽選比率(1回:ピンク)</summary>
		public static readonly int[] GachaAnimationRatio_1_SSR = new int[] { 250, 400, 600, 800, 1000 };
		/// <summary>ガシャ演出タイプ(1回:ピンク)</summary>
		public static readonly AnimType[] GachaAnimationType_1_SSR = new AnimType[]
		{
			AnimType.SSR, AnimType.RToSRToSSR, AnimType.RToSRTouchSSR, AnimType.SRToSSR, AnimType.SRTouchSSR
		};
		/// <summary>ガシャ演出抽選比率(5回:青)</summary>
		public static readonly int[] GachaAnimationRatio_5_R = new int[] { 1000 };
		/// <summary>ガシャ演出タイプ(5回:青)</summary>
		public static readonly AnimType[] GachaAnimationType_5_R = new AnimType[] { AnimType.R };
		/// <summary>ガシャ演出抽選比率(5回:金)</summary>
		public static readonly int[] GachaAnimationRatio_5_SR = new int[] { 700, 1000 };
		/// <summary>ガシャ演出タイプ(5回:金)</summary>
		public static readonly AnimType[] GachaAnimationType_5_SR = new AnimType[] { AnimType.SR, AnimType.RToSR };
		/// <summary>ガシャ演出抽選比率(5回:ピンク)</summary>
		public static readonly int[] GachaAnimationRatio_5_SSR = new int[] { 250, 400, 600, 800, 1000 };
		/// <summary>ガシャ演出タイプ(5回:ピンク)</summary>
		public static readonly AnimType[] GachaAnimationType_5_SSR = new AnimType[]
		{
			AnimType.SSR, AnimType.RToSRToSSR, AnimType.RToSRTouchSSR, AnimType.SRToSSR, AnimType.SRTouchSSR
		};
		/// <summary>ガシャ演出抽選比率(5回目(初回報酬発生時):金)</summary>
		public static readonly int[] GachaAnimationRatio_5_SR_1st = new int[] { 1000 };
		/// <summary>ガシャ演出タイプ(5回目(初回報酬発生時):金)</summary>
		public static readonly AnimType[] GachaAnimationType_5_SR_1st = new AnimType[] { AnimType.SR };
		/// <summary>ガシャ演出抽選比率(5回目(初回報酬発生時):ピンク)</summary>
		public static readonly int[] GachaAnimationRatio_5_SSR_1st = new int[] { 500, 750, 1000 };
		/// <summary>ガシャ演出タイプ(5回目(初回報酬発生時):ピンク)</summary>
		public static readonly AnimType[] GachaAnimationType_5_SSR_1st = new AnimType[] { AnimType.SSR, AnimType.SRToSSR, AnimType.SRTouchSSR };
		/// <summary>ガシャ演出抽選比率(11回:金)</summary>
		public static readonly int[] GachaAnimationRatio_11_SR_1st = new int[] { 1000 };
		/// <summary>ガシャ演出タイプ(11回:金)</summary>
		public static readonly AnimType[] GachaAnimationType_11_SR_1st = new AnimType[] { AnimType.SR };
		/// <summary>ガシャ演出抽選比率(11回:ピンク)</summary>
		public static readonly int[] GachaAnimationRatio_11_SSR_1st = new int[] { 500, 750, 1000 };
		/// <summary>ガシャ演出タイプ(11回:ピンク)</summary>
		public static readonly AnimType[] GachaAnimationType_11_SSR_1st = new AnimType[] { AnimType.SSR, AnimType.SRToSSR, AnimType.SRTouchSSR };
		/// <summary>ループアニメID・白</summary>
		private static readonly int AnimID_RLoop = Animator.StringToHash("R_loop");
		/// <summary>ループアニメID・金</summary>
		private static readonly int AnimID_SRLoop = Animator.StringToHash("SR_loop");
		/// <summary>ループアニメID・ピンク</summary>
		private static readonly int AnimID_SSRLoop = Animator.StringToHash("SSR_loop");

		/// <summary>ガシャ演出タイプ</summary>
		public enum AnimType
		{
			/// <summary>
			/// Draw results kept in animType_. They are never written to the animator directly:
			/// Start maps each one to an AnimIn, and In_Init and Out_Init pick sounds and the out
			/// branch from it.
			/// </summary>
			R,
			RToSR,
			SR,
			RToSRToSSR,
			RToSRTouchSSR,
			SSR,
			SRToSSR,
			SRTouchSSR,
		}

		/// <summary>ガシャ演出種別</summary>
		private enum AnimIn
		{
			/// <summary>
			/// Each member's integer value is written to the cutscene animator's state parameter in
			/// Start, so the order matters: R=0, RToSR=1, SR=2, RToSRToSSR=3, SRToSSR=4, SSR=5. The
			/// two touch types have no entry of their own and reuse RToSR and SR.
			/// </summary>
			R,
			RToSR,
			SR,
			RToSRToSSR,
			SRToSSR,
			SSR,
		}

		#endregion ガシャ演出

		//----------

		#region 状態遷移

		/// <summary>モード</summary>
		private enum State
		{
			/// <summary>共通イン</summary>
			CommonIn,
			/// <summary>イン</summary>
			In,
			/// <summary>ループ</summary>
			Loop,
			/// <summary>アウト</summary>
			Out,
			/// <summary>フェードイン</summary>
			FadeIn,
			/// <summary>フェードアウト</summary>
			FadeOut,
			/// <summary>終了</summary>
			End,
		}

		/// <summary>モード</summary>
		private Mode<MU3UIGachaCutscene, State> mode_;
		/// <summary>ガシャ演出タイプ</summary>
		private AnimType animType_;
		/// <summary>経過時間(秒)</summary>
		private float time_;

		#endregion 状態遷移

		//----------

		#region フィールド

		/// <summary>プレハブ(ガシャ演出)</summary>
		[SerializeField]
		private GameObject prefabCutscene_;
		/// <summary>プレハブ(背景)</summary>
		[SerializeField]
		private GameObject prefabBackground_;
		/// <summary>プレハブ(フェード)</summary>
		[SerializeField]
		private GameObject prefabFade_;
		/// <summary>キャンバス(背景)</summary>
		[SerializeField]
		private Canvas canvasBackground_;
		/// <summary>キャンバス(メイン)</summary>
		[SerializeField]
		private Canvas canvasMain_;
		/// <summary>一回演出時の実効再生アニメーター</summary>
		private Animator animator_;
		/// <summary>一回演出の光エフェクト背景実行再生アニメーター</summary>
		private Animator animatorScreenEffect_;
		/// <summary>フェード再生アニメーター</summary>
		private Animator animatorFade_;
		/// <summary>画面押下ボタン</summary>
		private Button buttonScreen_;

		#endregion フィールド

		//----------

		#region プロパティ

		/// <summary>終了時コールバック</summary>
		public Action OnEnd
		{
			// Invoked at most once, from FadeIn_Proc, while the fade still covers the screen. It
			// may be null.
			get;
			private set;
		}

		#endregion プロパティ

		//----------

		#region 静的メソッド

		/// <summary>
		/// ガシャ演出設定
		/// </summary>
		/// <param name="ratio">ガシャ演出確率配列</param>
		/// <param name="types">ガシャ演出タイプ配列</param>
		/// <returns></returns>
		public static AnimType getAnimType(int[] ratio, AnimType[] types)
		{
			// ratio and types are parallel arrays, so types must have at least as many entries as
			// ratio.
			return types[getAnimTypeIndex(ratio)];
		}

		/// <summary>
		/// ガシャ演出のタイプインデックス指定
		/// </summary>
		/// <param name="ratio">ガシャ演出確率配列</param>
		/// <returns></returns>
		public static int getAnimTypeIndex(int[] ratio)
		{
			// Ranges over 0 to 999, which matches the cumulative thresholds in the tables, whose
			// last entry is 1000.
			int randomInt = getRandomInt();

			// Each ratio entry is a cumulative upper bound, and the first bound greater than the
			// draw wins. For example, with {250, 400, 600, 800, 1000} a draw of 312 returns index
			// 1. That gives the five entries shares of 25%, 15%, 20%, 20% and 20%.
			for (int i = 0; i < ratio.Length; ++i)
			{
				if (randomInt < ratio[i])
				{
					return i;
				}
			}

			// Reached only when the last bound is 1000 or less and the draw is not below it. An
			// empty ratio array returns -1 here.
			return ratio.Length - 1;
		}

		#endregion 静的メソッド

		//----------

		#region 公開メソッド

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="animatorScreenEffect">ガシャ演出時の光エフェクト背景を再生するアニメーター作成元</param>
		/// <param name="onEnd">終了時のコールバック</param>
		public void initialize(Animator animatorScreenEffect, Action onEnd)
		{
			// Start later activates this animator, points its canvas at the main camera, and uses
			// its camera for the background canvas.
			animatorScreenEffect_ = animatorScreenEffect;
			OnEnd = onEnd;
		}

		#endregion 公開メソッド

		//----------

		#region 内部処理

		/// <summary>
		/// 初期化
		/// </summary>
		private void Start()
		{
			// Must be created before Update first runs, because Update calls mode_.update
			// unconditionally.
			mode_ = new Mode<MU3UIGachaCutscene, State>(this);

			// Sets animType_, which the switch below and the In and Out handlers all read.
			setAnimType();

			AnimIn animIn = AnimIn.R;

			switch (animType_)
			{
				case AnimType.R:
					animIn = AnimIn.R;
					break;
				case AnimType.RToSR:
					animIn = AnimIn.RToSR;
					break;
				case AnimType.SR:
					animIn = AnimIn.SR;
					break;
				case AnimType.RToSRToSSR:
					animIn = AnimIn.RToSRToSSR;
					break;
				case AnimType.RToSRTouchSSR:
					// The touch variants start with the same opening as their non-touch
					// counterpart. The promotion to SSR happens only in Out_Init.
					animIn = AnimIn.RToSR;	// 最初の状態は金
					break;
				case AnimType.SRToSSR:
					animIn = AnimIn.SRToSSR;
					break;
				case AnimType.SRTouchSSR:
					animIn = AnimIn.SR;	// 最初の状態は金
					break;
				default:
					animIn = AnimIn.SSR;
					break;
			}

			var ui = ContextBase<CommonContext>.Instance.ContextUI;
			// canvasMain_ renders through the shared UI camera, while canvasBackground_ renders
			// through the screen effect's own camera further down.
			canvasMain_.worldCamera = ui.MainCamera;

			//アニメ付き背景の処理
			Utility.Instantiate(prefabBackground_, canvasBackground_.transform);

			animator_ = Utility.Instantiate<Animator>(prefabCutscene_, canvasMain_.transform);
			animator_.SetInteger(MU3Static.AnimID_State, (int)animIn);
			// Starts the In state at normalized time 10/254 instead of 0. The state parameter is
			// set just before this so the animator can branch to the matching opening.
			animator_.Play(MU3Static.AnimID_In, 0, (10.0f / 254.0f));
			// The tap target is a Button on the instantiated cutscene root. It gets a listener
			// only while in Loop.
			buttonScreen_ = animator_.GetComponent<Button>();

			animatorScreenEffect_.gameObject.SetActive(true);
			animatorScreenEffect_.GetComponentInChildren<Canvas>().worldCamera = ui.MainCamera;
			canvasBackground_.worldCamera = animatorScreenEffect_.GetComponentInChildren<Camera>();
		}

		/// <summary>
		/// 更新
		/// </summary>
		private void Update()
		{
			mode_.update();
		}

		private void CommonIn_Proc()
		{
			// 共通Inが終了したら独自のInを実行
			if (AnimatorState.isEnd(animator_, MU3Static.AnimID_In, 1.0f))
			{
				animator_.SetTrigger(MU3Static.AnimID_In);
				mode_.set(State.In);
			}
		}

		private void In_Init()
		{
			//ガシャ演出開始SE
			switch (animType_)
			{
				case AnimType.R:
					playSE(338);
					break;
				case AnimType.RToSR:
					playSE(341);
					break;
				case AnimType.SR:
					playSE(339);
					break;
				case AnimType.RToSRToSSR:
					playSE(342);
					break;
				case AnimType.RToSRTouchSSR:
					playSE(341);
					break;
				case AnimType.SRToSSR:
					playSE(343);
					break;
				case AnimType.SRTouchSSR:
					playSE(339);
					break;
				case AnimType.SSR:
					playSE(340);
					break;
				default:
					playSE(340);
					break;
			}
		}

		private void In_Proc()
		{
			AnimatorStateInfo stateInfo = animator_.GetCurrentAnimatorStateInfo(0);
			// The In state ends when the animator reaches any of the three loop states. Which one
			// it reaches depends on the opening that played.
			if (stateInfo.shortNameHash == AnimID_RLoop || stateInfo.shortNameHash == AnimID_SRLoop || stateInfo.shortNameHash == AnimID_SSRLoop)
			{
				mode_.set(State.Loop);
			}
		}

		private void Loop_Init()
		{
			// The listener exists only during Loop, so a tap during the opening cannot skip
			// straight to Out.
			buttonScreen_.onClick.AddListener(onClickScreen);
			time_ = 0.0f;
		}

		private void Loop_Proc()
		{
			time_ += Time.deltaTime;

			// Five seconds without a tap triggers the same transition as a tap.
			if (MaxWaitTime <= time_)
			{
				mode_.set(State.Out);
			}
		}

		private void Loop_Term()
		{
			// Removes the tap listener when Loop ends. Without this, a tap after leaving Loop
			// would call mode_.set(State.Out) again.
			buttonScreen_.onClick.RemoveAllListeners();
		}

		private void Out_Init()
		{
			switch (animType_)
			{
				case AnimType.R:
					animator_.SetInteger(MU3Static.AnimID_State, 0);
					playSE(364);
					break;
				case AnimType.RToSR:
					animator_.SetInteger(MU3Static.AnimID_State, 0);
					playSE(364);
					break;
				case AnimType.SR:
					animator_.SetInteger(MU3Static.AnimID_State, 0);
					playSE(364);
					break;
				case AnimType.RToSRToSSR:
					animator_.SetInteger(MU3Static.AnimID_State, 0);
					playSE(364);
					break;
				case AnimType.RToSRTouchSSR:
					// A state value of 1 on both animators selects the promotion-to-SSR branch of
					// the out animation. The other types use 0.
					animator_.SetInteger(MU3Static.AnimID_State, 1);
					animatorScreenEffect_.SetInteger(MU3Static.AnimID_State, 1);
					playSE(343);			// タッチでSSR
					// The closing sound waits until the current animator state reaches 0.68 of its
					// normalized time, instead of playing at once as in the other branches.
					playSE(364, 0.68f);		// 演出終了(G7)
					break;
				case AnimType.SRToSSR:
					animator_.SetInteger(MU3Static.AnimID_State, 0);
					playSE(364);
					break;
				case AnimType.SRTouchSSR:
					animator_.SetInteger(MU3Static.AnimID_State, 1);
					animatorScreenEffect_.SetInteger(MU3Static.AnimID_State, 1);
					playSE(343);			// タッチでSSR
					playSE(364, 0.68f);     // 演出終了(G7)
					break;
				default:
					animator_.SetInteger(MU3Static.AnimID_State, 0);
					playSE(364);
					break;
			}

			// Both animators get the Out trigger, and isEnd then waits on both of them.
			animator_.SetTrigger(MU3Static.AnimID_Out);
			animatorScreenEffect_.SetTrigger(MU3Static.AnimID_Out);
		}

		private bool isEnd(float remainTime)
		{
			AnimatorStateInfo stateInfo = animator_.GetCurrentAnimatorStateInfo(0);
			// Seconds left in the current state. For example, with a length of 2.0 and a
			// normalizedTime of 0.95, remain is 0.1. A state that has run past its end gives a
			// negative value, which still satisfies the check below.
			float remain = stateInfo.length * (1.0f - stateInfo.normalizedTime);

			AnimatorStateInfo screenEffectInfo = animatorScreenEffect_.GetCurrentAnimatorStateInfo(0);

			// True only when the cutscene animator has left every loop state, the screen effect is
			// no longer in its In state, and no more than remainTime seconds of the current state
			// are left.
			if (stateInfo.shortNameHash != AnimID_RLoop && stateInfo.shortNameHash != AnimID_SRLoop && stateInfo.shortNameHash != AnimID_SSRLoop
				&& screenEffectInfo.shortNameHash != MU3Static.AnimID_In && remain <= remainTime)
			{
				return true;
			}

			return false;
		}

		private void Out_Proc()
		{
			// Starts the fade about 0.167 seconds before the out animation ends, so the fade
			// overlaps the tail of that animation.
			if (isEnd(0.167f))
			{
				// The null check keeps the fade prefab from being created twice.
				if (null == animatorFade_)
				{
					animatorFade_ = Utility.Instantiate<Animator>(prefabFade_, canvasMain_.transform);
				}
				mode_.set(State.FadeIn);
			}
		}

		private void FadeIn_Proc()
		{
			// Waits on the cutscene animator, not on the fade animator. A threshold of 0 means the
			// out state has fully played.
			if (isEnd(0.0f))
			{
				if (null != OnEnd)
				{
					OnEnd();
				}

				// FadeOut_Init depends on animatorFade_, which is created only in Out_Proc, so
				// this state is reachable only through FadeIn.
				mode_.set(State.FadeOut);
			}
		}

		private void FadeOut_Init()
		{
			animatorFade_.SetTrigger(MU3Static.AnimID_Out);
			time_ = 0.0f;
		}

		private void FadeOut_Proc()
		{
			time_ += Time.deltaTime;

			// Gives the fade-out trigger 0.25 seconds to play before the object is destroyed.
			if (0.25f <= time_)
			{
				mode_.set(State.End);
			}
		}

		private void End_Init()
		{
			// Destroying the game object also stops any procPlaySE coroutine that is still
			// waiting.
			Destroy(gameObject);
		}

		#endregion 内部処理

		//----------

		#region privateメソッド

		private static int getRandomInt()
		{
			return UnityEngine.Random.Range(0, 1000);
		}

		/// <summary>
		/// ガシャ演出タイプの設定
		/// </summary>
		private void setAnimType()
		{
			var info = MU3Context.Instance.User.GachaRollInfo;

			// The two GachaRollCounts entries split the pull sizes into three bands. NumCards up
			// to the first bound uses the single-roll tables, up to the second uses the five-roll
			// tables, and anything above uses the eleven-roll tables.
			if (info.NumCards <= MU3Static.GachaRollCounts[0])
			{
				setAnimTypeRoll1();
			}
			else if (info.NumCards <= MU3Static.GachaRollCounts[1])
			{
				// When Roll5SRBonus is set, the first-reward tables are used. Their SR and SSR
				// choices never start from the R opening.
				if (info.Roll5SRBonus)
				{
					setAnimTypeRoll5First();
				}
				else
				{
					setAnimTypeRoll5();
				}
			}
			else
			{
				setAnimTypeRoll11();
			}
		}

		/// <summary>
		/// ガシャ演出設定 1Roll以下の場合
		/// </summary>
		private void setAnimTypeRoll1()
		{
			var info = MU3Context.Instance.User.GachaRollInfo;

			// N and R use the R table, SR and SRPlus use the SR table, and every other rarity
			// falls through to the SSR table.
			switch (info.getHighestRarity())
			{
				case RarityType.N:
				case RarityType.R:
					animType_ = getAnimType(GachaAnimationRatio_1_R, GachaAnimationType_1_R);
					break;
				case RarityType.SR:
				case RarityType.SRPlus:
					animType_ = getAnimType(GachaAnimationRatio_1_SR, GachaAnimationType_1_SR);
					break;
				default:
					animType_ = getAnimType(GachaAnimationRatio_1_SSR, GachaAnimationType_1_SSR);
					break;
			}
		}

		/// <summary>
		/// ガシャ演出設定 5Rollの場合(初回報酬付き)
		/// </summary>
		private void setAnimTypeRoll5First()
		{
			var info = MU3Context.Instance.User.GachaRollInfo;

			switch (info.getHighestRarity())
			{
				case RarityType.N:
				case RarityType.R:
					animType_ = getAnimType(GachaAnimationRatio_5_R, GachaAnimationType_5_R);
					break;
				case RarityType.SR:
				case RarityType.SRPlus:
					animType_ = getAnimType(GachaAnimationRatio_5_SR_1st, GachaAnimationType_5_SR_1st);
					break;
				default:
					// With {500, 750, 1000}, SSR wins draws 0 to 499 (50%), SRToSSR wins 500 to
					// 749, and SRTouchSSR wins 750 to 999.
					animType_ = getAnimType(GachaAnimationRatio_5_SSR_1st, GachaAnimationType_5_SSR_1st);
					break;
			}
		}

		/// <summary>
		/// ガシャ演出設定 5Rollの場合
		/// </summary>
		private void setAnimTypeRoll5()
		{
			var info = MU3Context.Instance.User.GachaRollInfo;

			switch (info.getHighestRarity())
			{
				case RarityType.N:
				case RarityType.R:
					animType_ = getAnimType(GachaAnimationRatio_5_R, GachaAnimationType_5_R);
					break;
				case RarityType.SR:
				case RarityType.SRPlus:
					animType_ = getAnimType(GachaAnimationRatio_5_SR, GachaAnimationType_5_SR);
					break;
				default:
					animType_ = getAnimType(GachaAnimationRatio_5_SSR, GachaAnimationType_5_SSR);
					break;
			}
		}

		/// <summary>
		/// ガシャ演出設定 11Rollの場合
		/// </summary>
		private void setAnimTypeRoll11()
		{
			var info = MU3Context.Instance.User.GachaRollInfo;

			switch (info.getHighestRarity())
			{
				case RarityType.N:
				case RarityType.R:
					// The eleven-roll band has no R table of its own and reuses the five-roll R
					// tables.
					animType_ = getAnimType(GachaAnimationRatio_5_R, GachaAnimationType_5_R);
					break;
				case RarityType.SR:
				case RarityType.SRPlus:
					animType_ = getAnimType(GachaAnimationRatio_11_SR_1st, GachaAnimationType_11_SR_1st);
					break;
				default:
					animType_ = getAnimType(GachaAnimationRatio_11_SSR_1st, GachaAnimationType_11_SSR_1st);
					break;
			}
		}

		/// <summary>
		/// 画面タッチ時のコールバック
		/// </summary>
		private void onClickScreen()
		{
			// Registered only during Loop, and removed by Loop_Term as soon as the state changes.
			mode_.set(State.Out);
		}

		/// <summary>
		/// SEの再生
		/// </summary>
		/// <param name="id">SEのID</param>
		private void playSE(int id)
		{
			ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, id, 1.0f, false, Priority.SE);
		}

		/// <summary>
		/// SEの再生
		/// </summary>
		/// <param name="id">SEのID</param>
		/// <param name="delay">指定のアニメ終了後に再生</param>
		private void playSE(int id, float delay)
		{
			// The delay is a normalized animation time, not a number of seconds. It is checked
			// against animator_ as it is when this is called.
			StartCoroutine(procPlaySE(id, animator_, delay));
		}
		private IEnumerator procPlaySE(int id, Animator animator, float delay)
		{
			while (true)
			{
				AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
				// Polls once per frame until the current state's normalizedTime reaches the delay.
				// If the animator never reaches it, the coroutine keeps waiting until the object
				// is destroyed.
				if (delay <= stateInfo.normalizedTime)
				{
					break;
				}

				yield return null;
			}

			ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, id, 1.0f, false, Priority.SE);
		}
		#endregion privateメソッド
	}
}
