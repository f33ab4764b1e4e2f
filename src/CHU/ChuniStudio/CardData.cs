using CardMaker.CHU.ChuniStudio.Serialize;

namespace CardMaker.CHU.ChuniStudio
{
	/// <summary>
	/// Read-only view built from Serialize.CardData; the setters are private so only Init can fill
	/// it.
	/// </summary>
	public class CardData : AccessorBase
	{
		/// <summary> ネット公開の名称. </summary>
		public StringID	netOpenName { get; private set; }

		/// <summary> カード使用停止フラグ.(使用停止 :true, 使用できる :false). </summary>
		public bool disableFlag { get; private set; }

		/// <summary> 名前.(キャラクター名(表示用)). </summary>
		public StringID name { get; private set; }

		/// <summary> Glossaryに登録してある名前. </summary>
		public StringID chuniCharaName { get; private set; }

		/// <summary> プレゼント先の名前(一致しないとプレゼントに入らない)(書かなくてもいいかも). </summary>
		public StringID chuniPresentName { get; private set; }

		/// <summary> カードのイメージ画像. </summary>
		public FilePath image { get; private set; }

		/// <summary> カードの小さなイメージ画像. </summary>
		public FilePath imageSmall { get; private set; }

		/// <summary> キャラクター名. </summary>
		public string charaName { get; private set; }

		/// <summary> カードのレアリティ(ゲームタイプ, ショップタイプやSR等). </summary>
		public CardRareType	rareType { get; private set; }

		/// <summary> タグ(Animeなど). </summary>
		public CardLabelType labelType { get; private set; }

		/// <summary> 難易度がレベル何に適用するか(BAS :1, ADV :2, EXP :3). </summary>
		public CardDifType difType { get; private set; }

		/// <summary> ゲーム開始時保有値(ミス). </summary>
		public int miss { get; private set; }

		/// <summary> ゲーム開始時保有値(コンボ). </summary>
		public int combo { get; private set; }

		/// <summary> ゲーム開始時保有値(チェイン). </summary>
		public int chain { get; private set; }

		/// <summary> ゲーム開始時保有値(スキル). </summary>
		public string skillName { get; private set; }

		/// <summary> ゲーム開始時保有値(スキルの説明. </summary>
		public string skillText { get; private set; }

		/// <summary> プレゼント優先度(その他含めた総合的な計算に使用). </summary>
		public int priority { get; private set; }

		/// <summary> データベース名称(管理者用?). </summary>
		public string dataName { get; private set; }

		/// <summary> 記述フォーマット(ジャンクション). </summary>
		public string formatVersion { get; private set; }

		/// <summary> リソースバージョン(プレゼントの整合性チェック?). </summary>
		public StringID	resourceVersion { get; private set; }

		/// <summary>
		/// Defaults mirror the serialized class, so an object that was never Init'ed still has no
		/// null members.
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
		/// Sz側で初期化.
		/// </summary>
		/// <param name="sz">Sz.</param>
		public void Init(Serialize.CardData sz)
		{
			netOpenName = (StringID)sz.netOpenName;
			disableFlag = sz.disableFlag;
			name = (StringID)sz.name;
			chuniCharaName = (StringID)sz.chuniCharaName;
			chuniPresentName = (StringID)sz.chuniPresentName;
			// FilePath is converted into a new object, so AddPath on this view does not change the
			// serialized data.
			image = (FilePath)sz.image;
			imageSmall = (FilePath)sz.imageSmall;
			charaName = sz.charaName;
			rareType = sz.rareType;
			labelType = sz.labelType;
			difType = sz.difType;
			miss = sz.miss;
			combo = sz.combo;
			chain = sz.chain;
			skillName = sz.skillName;
			skillText = sz.skillText;
			priority = sz.priority;
			dataName = sz.dataName;
			formatVersion = sz.formatVersion;
			resourceVersion = (StringID)sz.resourceVersion;
		}

		#region AccessorBase

		/// <summary>
		/// Only the string and path members take the prefix. Calling this twice adds the prefix
		/// twice.
		/// </summary>
		public override void AddPath(string parentPath)
		{
			netOpenName.AddPath( parentPath);
			name.AddPath( parentPath);
			chuniCharaName.AddPath( parentPath);
			chuniPresentName.AddPath( parentPath);
			image.AddPath( parentPath);
			imageSmall.AddPath( parentPath);
			resourceVersion.AddPath( parentPath);
		}

		/// <summary>
		/// The id comes from the name StringID; no separate id field exists.
		/// </summary>
		public override int GetID() { return name.id; }
		public override bool IsInvalid() { return false; }
		#endregion
	}
}
