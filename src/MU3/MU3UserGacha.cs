using System;
using CardMaker.Common;

namespace CardMaker.MU3 {
	/// <summary>
	/// Per-gacha draw counters and select points mirrored from the server packet. The counters are
	/// saved by the server from the draw upserts, so no change flags are kept here.
	/// </summary>
	public class MU3UserGacha {
		public Int32 ID {
			get => gachaId_;
		}
		private Int32 gachaId_;

		public Int32 TotalGachaCount { get; set; }
		public Int32 CeilingGachaCount { get; set; }
		public Int32 SelectPoint { get; set; }
		public Int32 UseSelectPoint { get; set; }
		public Int32 DailyGachaCount { get; set; }
		public Int32 FiveGachaCount { get; set; }
		public Int32 ElevenGachaCount { get; set; }
		public DateTime DailyGachaDate { get; set; }

		//============================================================
		public MU3UserGacha(Int32 gachaId) {
			gachaId_ = gachaId;
		}

		public void copyFrom(UserGacha userGacha) {
			gachaId_          = userGacha.gachaId;
			TotalGachaCount   = userGacha.totalGachaCnt;
			CeilingGachaCount = userGacha.ceilingGachaCnt;
			SelectPoint       = userGacha.selectPoint;
			UseSelectPoint    = userGacha.useSelectPoint;
			DailyGachaCount   = userGacha.dailyGachaCnt;
			FiveGachaCount    = userGacha.fiveGachaCnt;
			ElevenGachaCount  = userGacha.elevenGachaCnt;
			DailyGachaDate    = NetPacketUtil.toDateTime(userGacha.dailyGachaDate);
		}
	}
}
