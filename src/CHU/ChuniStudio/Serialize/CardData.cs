using System;

namespace CardMaker.CHU.ChuniStudio.Serialize
{
	/// <summary>
	/// Plain fields for deserialization; code converts this to ChuniStudio.CardData instead of
	/// reading it directly.
	/// </summary>
	[Serializable]
	public class CardData
	{
		/// <summary> ネット公開の名称. </summary>
		public StringID	netOpenName;

		/// <summary> カード使用停止フラグ.(使用停止 :true, 使用できる :false). </summary>
		public bool disableFlag;

		/// <summary> 名前.(キャラクター名(表示用)). </summary>
		public StringID name;

		/// <summary> Glossaryに登録してある名前. </summary>
		public StringID chuniCharaName;

		/// <summary> プレゼント先の名前(一致しないとプレゼントに入らない)(書かなくてもいいかも). </summary>
		public StringID chuniPresentName;

		/// <summary> カードのイメージ画像. </summary>
		public FilePath image;

		/// <summary> カードの小さなイメージ画像. </summary>
		public FilePath imageSmall;

		/// <summary> キャラクター名. </summary>
		public string charaName;

		/// <summary> カードのレアリティ(ゲームタイプ, ショップタイプやSR等). </summary>
		public CardRareType	rareType;

		/// <summary> タグ(Animeなど). </summary>
		public CardLabelType labelType;

		/// <summary> 難易度がレベル何に適用するか(BAS :1, ADV :2, EXP :3). </summary>
		public CardDifType difType;

		/// <summary> ゲーム開始時保有値(ミス). </summary>
		public int miss;

		/// <summary> ゲーム開始時保有値(コンボ). </summary>
		public int combo;

		/// <summary> ゲーム開始時保有値(チェイン). </summary>
		public int chain;

		/// <summary> ゲーム開始時保有値(スキル). </summary>
		public string skillName;

		/// <summary> ゲーム開始時保有値(スキルの説明. </summary>
		public string skillText;

		/// <summary> プレゼント優先度(その他含めた総合的な計算に使用). </summary>
		public int priority;

		/// <summary> データベース名称(管理者用?). </summary>
		public string dataName;

		/// <summary> 記述フォーマット(ジャンクション). </summary>
		public string formatVersion;

		/// <summary> リソースバージョン(プレゼントの整合性チェック?). </summary>
		public StringID	resourceVersion;

		/// <summary>
		/// Every reference field is given a value, so data without these entries still converts
		/// without null members.
		/// </summary>
		public CardData()
		{
			netOpenName = new StringID();
			disableFlag = false;
			name = new StringID();
			chuniCharaName = new StringID();
			chuniPresentName = new StringID();
			image = new FilePath();
			imageSmall = new FilePath();
			charaName = string.Empty;
			rareType = CardRareType.None;
			labelType = CardLabelType.Anime;
			difType = CardDifType.BAS;
			miss = 0;
			combo = 0;
			chain = 0;
			skillName = string.Empty;
			skillText = string.Empty;
			priority = 0;
			dataName = string.Empty;
			formatVersion = string.Empty;
			resourceVersion = new StringID();
		}

		/// <summary>
		/// The cast builds a new view and copies the fields once, so later changes here do not
		/// reach it.
		/// </summary>
		public static explicit operator ChuniStudio.CardData(CardMaker.CHU.ChuniStudio.Serialize.CardData sz)
		{
			ChuniStudio.CardData	ret = new ChuniStudio.CardData();
			ret.Init( sz);
			return ret;
		}
	}
}
