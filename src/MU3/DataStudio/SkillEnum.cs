namespace CardMaker.MU3.DataStudio
{
	/// <summary>
	///　スキルの名前空間
	/// </summary>
	public enum SkillEnum
	{
		/// <summary>
		/// The value 0 is the default of an unset SkillEnum field. The real skills start at 100000.
		/// </summary>
		skill0000000 = 0,
		/// <summary>
		///　全て100%
		/// </summary>
		skill100000 = 100000,
		/// <summary>
		///　ビートレベル100%
		/// </summary>
		skill100001 = 100001,
		/// <summary>
		///　ランク100%
		/// </summary>
		skill100002 = 100002,
		/// <summary>
		///　大事なボタン1点減
		/// </summary>
		skill100003 = 100003,
		/// <summary>
		///　ショミ ソロライブスキル+30%UP
		/// </summary>
		skill1000010 = 1000010,
		/// <summary>
		///　スクールアイドル倶楽部 ソロライブスキル+30%UP
		/// </summary>
		skill1000020 = 1000020,
		/// <summary>
		///　同じ学校 ソロライブスキル+20%UP
		/// </summary>
		skill1000030 = 1000030,
		/// <summary>
		///　サニーパッション ソロライブスキル+30%UP
		/// </summary>
		skill1000040 = 1000040,
		/// <summary>
		///　同じ学年 ソロライブスキル+20%UP
		/// </summary>
		skill1000050 = 1000050,
		/// <summary>
		///　楽しそう ソロライブスキル+30%UP
		/// </summary>
		skill1000060 = 1000060,
		/// <summary>
		///　優しい ソロライブスキル+40%UP
		/// </summary>
		skill1000070 = 1000070,
		/// <summary>
		///　大人しめ ソロライブスキル+10%UP
		/// </summary>
		skill1000080 = 1000080,
		/// <summary>
		///　魔術部 ソロライブスキル+40%UP
		/// </summary>
		skill1000090 = 1000090,
		/// <summary>
		///　アンスラックス ソロライブスキル+40%UP
		/// </summary>
		skill1000100 = 1000100,
		/// <summary>
		///　同じ学年 ソロライブスキル+20%UP
		/// </summary>
		skill1000110 = 1000110,
		/// <summary>
		///　東雲荘 ソロライブスキル+50%UP
		/// </summary>
		skill1000120 = 1000120,
		/// <summary>
		///　エモーショナル ソロライブスキル+50%UP
		/// </summary>
		skill1000130 = 1000130,
		/// <summary>
		///　おしゃれ ソロライブスキル+10%UP
		/// </summary>
		skill1000140 = 1000140,
		/// <summary>
		///　音楽狂い ソロライブスキル+30%UP
		/// </summary>
		skill1000150 = 1000150,
		/// <summary>
		///　リズミカル ソロライブスキル+40%UP
		/// </summary>
		skill1000160 = 1000160,
		/// <summary>
		///　努力家 ソロライブスキル+10%UP
		/// </summary>
		skill1000170 = 1000170,
		/// <summary>
		///　虹ヶ咲 ソロライブスキル+30%UP
		/// </summary>
		skill1000180 = 1000180,
		/// <summary>
		///　R 10点増加
		/// </summary>
		skill1000190 = 1000190,
		/// <summary>
		///　SR 10点増加
		/// </summary>
		skill1000200 = 1000200,
		/// <summary>
		///　SSR 10点増加
		/// </summary>
		skill1000210 = 1000210,
		/// <summary>
		///　同じ衣装 ソロライブスキル+30%UP
		/// </summary>
		skill1000220 = 1000220,
		/// <summary>
		///　クール ソロライブスキル+20%UP
		/// </summary>
		skill1000230 = 1000230,
		/// <summary>
		///　セクシー ソロライブスキル+20%UP
		/// </summary>
		skill1000240 = 1000240,
		/// <summary>
		///　歌 35点追加
		/// </summary>
		skill1000250 = 1000250,
		/// <summary>
		///　ソロ66.6%、2人き88.8%
		/// </summary>
		skill1000260 = 1000260,
		/// <summary>
		///　ソロ88.8%、2人き77.7%
		/// </summary>
		skill1000270 = 1000270,
		/// <summary>
		///　ダンス 35点追加
		/// </summary>
		skill1000280 = 1000280,
		/// <summary>
		///　ソロ150%
		/// </summary>
		skill1000290 = 1000290,
		/// <summary>
		///　1人非所属 ソロライブスキル+100%UP
		/// </summary>
		skill1000300 = 1000300,
		/// <summary>
		///　3人中2人同じ ソロライブスキル+20%UP
		/// </summary>
		skill1000310 = 1000310,
		/// <summary>
		///　3人中3人同じ ソロライブスキル+40%UP
		/// </summary>
		skill1000320 = 1000320,
		/// <summary>
		///　2人同じ ソロライブスキル+20%UP
		/// </summary>
		skill1000330 = 1000330,
		/// <summary>
		///　楽しすぎて食べすぎ ソロライブスキル+20%UP
		/// </summary>
		skill1000340 = 1000340,
		/// <summary>
		///　好奇心 ソロライブスキル+30%UP
		/// </summary>
		skill1000350 = 1000350,
		/// <summary>
		///　お腹を空かせて ソロライブスキル+20%UP
		/// </summary>
		skill1000360 = 1000360,
		/// <summary>
		///　嫉妬で今だけ ソロライブスキル+30%UP
		/// </summary>
		skill1000370 = 1000370,
		/// <summary>
		///　勘は切さない ソロライブスキル+30%UP
		/// </summary>
		skill1000380 = 1000380,
		/// <summary>
		///　素直になれ ソロライブスキル+40%UP
		/// </summary>
		skill1000390 = 1000390,
		/// <summary>
		///　何も放せない ソロライブスキル+40%UP
		/// </summary>
		skill1000400 = 1000400,
		/// <summary>
		///　自分を責めて ソロライブスキル+30%UP
		/// </summary>
		skill1000410 = 1000410,
		/// <summary>
		///　笑顔トラブル ソロライブスキル+20%UP
		/// </summary>
		skill1000420 = 1000420,
		/// <summary>
		///　理系の努力 ソロライブスキル+20%UP
		/// </summary>
		skill1000430 = 1000430,
		/// <summary>
		///　文系の真理 ソロライブスキル+20%UP
		/// </summary>
		skill1000440 = 1000440,
		/// <summary>
		///　同級生 ソロライブスキル+20%UP
		/// </summary>
		skill1000450 = 1000450,
		/// <summary>
		///　年長者 ソロライブスキル+20%UP
		/// </summary>
		skill1000460 = 1000460,
		/// <summary>
		///　年下 ソロライブスキル+30%UP
		/// </summary>
		skill1000470 = 1000470,
		/// <summary>
		///　循環型生徒会長 ソロライブスキル+30%UP
		/// </summary>
		skill1000480 = 1000480,
		/// <summary>
		///　友達想い ソロライブスキル+30%UP
		/// </summary>
		skill1000490 = 1000490,
		/// <summary>
		///　夢を追って ソロライブスキル+40%UP
		/// </summary>
		skill1000500 = 1000500,
		/// <summary>
		///　夢を叶えて ソロライブスキル+40%UP
		/// </summary>
		skill1000510 = 1000510,
		/// <summary>
		///　食いしん坊 ソロライブスキル+20%UP
		/// </summary>
		skill1000520 = 1000520,
		/// <summary>
		///　やんややんや ソロライブスキル+20%UP
		/// </summary>
		skill1000530 = 1000530,
		/// <summary>
		///　部員5人で ソロライブスキル+30%UP
		/// </summary>
		skill1000540 = 1000540,
		/// <summary>
		///　もう6人3年 ソロライブスキル+30%UP
		/// </summary>
		skill1000550 = 1000550,
		/// <summary>
		///　共通点は学校 ソロライブスキル+30%UP
		/// </summary>
		skill1000560 = 1000560,
		/// <summary>
		///　挨拶合言葉 ソロライブスキル+30%UP
		/// </summary>
		skill1000570 = 1000570,
		/// <summary>
		///　まくしこティ ソロライブスキル+30%UP
		/// </summary>
		skill1000580 = 1000580,
		/// <summary>
		///　自分を変えて ソロライブスキル+30%UP
		/// </summary>
		skill1000590 = 1000590,
		/// <summary>
		///　East/風紀委員 ソロライブスキル+40%UP
		/// </summary>
		skill1000600 = 1000600,
		/// <summary>
		///　West/文化委員 ソロライブスキル+40%UP
		/// </summary>
		skill1000610 = 1000610,
		/// <summary>
		///　いつの世代も ソロライブスキル+20%UP
		/// </summary>
		skill1000620 = 1000620,
		/// <summary>
		///　まず生徒手帳 ソロライブスキル+20%UP
		/// </summary>
		skill1000630 = 1000630,
		/// <summary>
		///　休憩はまだ ソロライブスキル+20%UP
		/// </summary>
		skill1000640 = 1000640,
		/// <summary>
		///　諦めたら負け ソロライブスキル+20%UP
		/// </summary>
		skill1000650 = 1000650,
		/// <summary>
		///　感性を磨いて ソロライブスキル+20%UP
		/// </summary>
		skill1000660 = 1000660,
		/// <summary>
		///　気持ちを込めて ソロライブスキル+20%UP
		/// </summary>
		skill1000670 = 1000670,
		/// <summary>
		///　虹ヶ咲 SR以下50%UP
		/// </summary>
		skill1000680 = 1000680,
		/// <summary>
		///　たのしさ優先 R ソロライブスキル+20%UP
		/// </summary>
		skill1000690 = 1000690,
		/// <summary>
		///　たのしさ優先 SR ソロライブスキル+15%UP
		/// </summary>
		skill1000700 = 1000700,
		/// <summary>
		///　たのしさ優先 SSR ソロライブスキル+10%UP
		/// </summary>
		skill1000710 = 1000710,
		/// <summary>
		///　自分を信じて ソロライブスキル+20%UP
		/// </summary>
		skill1000720 = 1000720,
		/// <summary>
		///　わたしだけの世界 ソロライブスキル+20%UP
		/// </summary>
		skill1000730 = 1000730,
		/// <summary>
		///　清楚 歌20 ダンス20 ソロライブスキル+50%UP
		/// </summary>
		skill1000740 = 1000740,
		/// <summary>
		///　元気◎ ソロライブスキル+30%UP
		/// </summary>
		skill1000750 = 1000750,
		/// <summary>
		///　エレガント ソロライブスキル+30%UP
		/// </summary>
		skill1000760 = 1000760,
		/// <summary>
		///　遊び心 ソロライブスキル+30%UP
		/// </summary>
		skill1000770 = 1000770,
		/// <summary>
		///　可愛い ソロライブスキル+10%UP
		/// </summary>
		skill1000780 = 1000780,
		/// <summary>
		///　ダンスも頑張る ソロライブスキル+70%UP
		/// </summary>
		skill1000790 = 1000790,
		/// <summary>
		///　熱唱でサプライズ ソロライブスキル+20%UP
		/// </summary>
		skill1000800 = 1000800,
		/// <summary>
		///　歌もセンターの意地 ソロライブスキル+70%UP
		/// </summary>
		skill1000810 = 1000810,
		/// <summary>
		///　スクールアイドルの輝き ソロライブスキル+50%UP
		/// </summary>
		skill1000820 = 1000820,
		/// <summary>
		///　歌もダンスも頑張る ソロライブスキル+110%UP
		/// </summary>
		skill1000830 = 1000830,
		/// <summary>
		///　好きを込めて百顔相 ソロライブスキル+50%UP
		/// </summary>
		skill1000840 = 1000840,
		/// <summary>
		///　君に届け5人のモニ 歌とダンス50%UP 3人以上で発動
		/// </summary>
		skill1000850 = 1000850,
		/// <summary>
		///　アンスラックス 3人なら第4列SPのみ 4人以上で発動
		/// </summary>
		skill1000860 = 1000860,
		/// <summary>
		///　虹ヶ咲 ソロライブスキル+30%UP
		/// </summary>
		skill1000880 = 1000880,
	}
}
