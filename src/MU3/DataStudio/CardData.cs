using System;
using System.Collections.ObjectModel;

namespace CardMaker.MU3.DataStudio
{
	/// <summary>
	///　カード (card/*/Card.xml)。IDは Name の id
	/// </summary>
	public class CardData : IIdentify
	{
		public StringID Name { get; set; }

		/// <summary>
		///　カード番号 (例: "No.0001")
		/// </summary>
		public string CardNumberString { get; set; }

		public StringID CharaID { get; set; }

		/// <summary>
		///　汎用モデルのカードは NameForCommonModel をキャラ名として表示する
		/// </summary>
		public bool IsCommonModel { get; set; }

		public string NameForCommonModel { get; set; }

		public string NickName { get; set; }

		public StringID School { get; set; }

		/// <summary>
		///　学年 (id は GakunenEnum の値)
		/// </summary>
		public StringID Gakunen { get; set; }

		public RarityType Rarity { get; set; }

		public AttributeType Attribute { get; set; }

		/// <summary>
		///　レベル区切りごとのパワー値 (1, 50, 55, 60, 65, 70, 80, 90, 100)
		/// </summary>
		public ReadOnlyCollection<int> LevelParam { get; set; }

		public StringID SkillID { get; set; }

		/// <summary>
		///　超開花後のスキル
		/// </summary>
		public StringID ChoKaikaSkillID { get; set; }

		public StringID LicenseID { get; set; }

		public StringID CardRightsName { get; set; }

		public StringID VersionID { get; set; }

		public int SortOrder { get; set; }

		/// <summary>
		///　デジタル限定のカード
		/// </summary>
		public bool IsDigital { get; set; }

		/// <summary>
		///　印刷できる最終日時
		/// </summary>
		public DateTime PrintEndDateTime { get; set; }

		public CardData()
		{
			Name = new StringID();
			CardNumberString = string.Empty;
			CharaID = new StringID();
			IsCommonModel = false;
			NameForCommonModel = string.Empty;
			NickName = string.Empty;
			School = new StringID();
			Gakunen = new StringID();
			// The defaults are N and Fire, so a card whose data omits these fields reads as a Fire
			// N card.
			Rarity = RarityType.N;
			Attribute = AttributeType.Fire;
			// The list starts empty, so code that reads a level break by index must check Count
			// first.
			LevelParam = new ReadOnlyCollection<int>(new int[0]);
			SkillID = new StringID();
			ChoKaikaSkillID = new StringID();
			LicenseID = new StringID();
			CardRightsName = new StringID();
			VersionID = new StringID();
			SortOrder = 0;
			IsDigital = false;
			// DateTime.MaxValue is later than any other time, so a card whose data sets no end
			// date is never past it.
			PrintEndDateTime = DateTime.MaxValue;
		}

		/// <summary>
		/// The card ID is Name.id, which stays -1 (invalid) until Name is set.
		/// </summary>
		public int GetID()
		{
			return Name.id;
		}

		public bool IsInvalid()
		{
			return !Name.IsValid();
		}
	}
}
