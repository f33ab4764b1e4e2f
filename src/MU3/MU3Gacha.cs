/*
 * Holds client-side copies of gacha event data received from the game web API and answers date
 * checks against them. MU3Gacha copies its fields from a Gacha packet in copyFrom. It then tests
 * whether a date falls in the held, notice or ceiling-conversion period, and whether the gacha can
 * be played given the user's tickets. MU3GachaCard copies one card entry of a gacha, converting
 * the server rarity to the client value and taking its sort order from the caller.
 */
using System;
using System.Collections.Generic;

using CardMaker.Common;
using CardMaker.MU3.DataStudio;

using UnityEngine;

namespace CardMaker.MU3 {
    public class MU3Gacha {
        private int id_;
        private string name_;
        private int registId_;
        private MU3Static.GachaType type_;
        private MU3Static.GachaKind kind_;
        private bool isCeiling_;
        private int ceilingCnt_;
        private int maxSelectPoint_;
        private int changeRateCnt1_;
        private int changeRateCnt2_;
        private DateTime startDate_;
        private DateTime endDate_;
        private DateTime noticeStartDate_;
        private DateTime noticeEndDate_;
        private DateTime convertEndDate_;

        /// <summary>
        /// Set only through the property; copyFrom does not touch it.
        /// </summary>
        private GachaType gachaDataType_;

        /// <summary>
        /// Assigned from outside and left unchanged by copyFrom; HasCards treats null and an empty
        /// list alike.
        /// </summary>
        private List<MU3GachaCard> cards_;

        public MU3Gacha() {
        }

        public int ID {
            get { return id_; }
        }

        public string Name {
            get { return name_; }
        }

        public GachaType GachaDataType {
            get { return gachaDataType_; }
            set { gachaDataType_ = value; }
        }

        //登録ID
        public int RegistId {
            get { return registId_; }
            set { registId_ = value; }
        }

        //JSONから
        public MU3Static.GachaType Type {
            get { return type_; }
        }

        //JSONから
        public MU3Static.GachaKind Kind {
            get { return kind_; }
        }

        /// <summary>
        /// ドリームガチャの天井=1が有効
        /// </summary>
        public bool IsCeiling {
            get { return isCeiling_; }
        }

        /// <summary>
        /// ドリームガチャの天井回数
        /// </summary>
        public int MaxSelectPoint {
            get { return maxSelectPoint_; }
        }

        /// <summary>
        /// ドリームガチャの確率変動
        /// </summary>
        public int ChangeRateCount1 {
            get { return changeRateCnt1_; }
        }

        /// <summary>
        /// ドリームガチャの確率変動
        /// </summary>
        public int ChangeRateCount2 { get { return changeRateCnt2_; } }

        /// <summary>
        /// ガチャの開催開始日時
        /// </summary>
        public DateTime StartDate {
            get { return startDate_; }
        }

        /// <summary>
        /// ガチャの開催終了日時
        /// </summary>
        public DateTime EndDate {
            get { return endDate_; }
        }

        /// <summary>
        /// 指定日はガチャの開催期間内か在庫によるつまり値ごとの開催期間内に当てはまっていて有限回かを判断しないので注意
        /// </summary>
        public bool inHeldPeriod( DateTime date ) {
            // Both ends are inclusive, so a date equal to EndDate still counts as held.
            return StartDate <= date && date <= EndDate;
        }

        /// <summary>
        /// 無限では無い使用回数のガチャであることを判断して開催期間の中、ガチャ回数があるガチャのみを有効と判断する
        /// </summary>
        public bool Enabled( DateTime date, GachaData gachaData, MU3User user ) {
            // Outside the held period nothing else is checked.
            if( !inHeldPeriod( date ) ) {
                return false;
            }

            // A null gachaData skips the ticket check, so any in-period gacha is enabled in that
            // case.
            if( ( gachaData != null ) && MU3Static.isFreeGacha( gachaData ) ) {

                for( int i = 0; i < MU3Static.GachaRollCounts.Length; ++i ) {
                    MU3User.GachaTicket ticket;
                    // For a free gacha, returns true as soon as a ticket found for it has stock
                    // covering one of the GachaTicketCost entries, and false if none does.
                    if( user.findGachaTicket( out ticket, gachaData.GetID(), MU3Static.GachaRollCounts[ 0 ] ) ) {
                        if( MU3Static.GachaTicketCost[ i ] <= ticket.item_.Stock ) {
                            return true;
                        }
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// ガチャのお知らせ開始日時
        /// </summary>
        public DateTime NoticeStartDate {
            get { return noticeStartDate_; }
        }

        /// <summary>
        /// ガチャのお知らせ終了日時
        /// </summary>
        public DateTime NoticeEndDate {
            get { return noticeEndDate_; }
        }

        /// <summary>
        /// 天井カードへ変換完了日時
        /// </summary>
        public DateTime ConvertEndDate {
            get { return convertEndDate_; }
        }

        /// <summary>
        /// 天井期間(天井有りかつ開催終了よりも天井カードへ変換完了日が後ならこのガチャは天井期間かもしれない。)中かを判断する。
        /// </summary>
        public bool inConvertPeriod( DateTime date ) {
            // Example: with the ceiling on, EndDate on day 10 and ConvertEndDate on day 20, day 10
            // is still held and gives false, day 15 gives true, day 20 is inclusive and gives
            // true, and day 21 gives false.
            if( !IsCeiling ) { return false; }

            // 開催中
            if( EndDate >= date ) { return false; }

            // 終了済み
            if( date > ConvertEndDate ) { return false; }

            return true;
        }

        /// <summary>
        /// お知らせ期間中であることを判断する
        /// </summary>
        public bool inNoticePeriod( DateTime date ) {
            // Inclusive at both ends, like inHeldPeriod.
            return NoticeStartDate <= date && date <= NoticeEndDate;
        }

        public bool HasCards {
            get { return ( null != cards_ ) && ( 0 < cards_.Count ); }
        }

        public List<MU3GachaCard> Cards {
            get { return cards_; }
            set { cards_ = value; }
        }

        /// <summary>
        /// ゲームwebapiからデータをコピー
        /// </summary>
        public void copyFrom( Gacha gacha ) {
            id_ = gacha.gachaId;
            // A null or empty name is stored as string.Empty, so Name is not null after copying.
            name_ = ( !string.IsNullOrEmpty( gacha.gachaName ) ) ? gacha.gachaName : string.Empty;
            type_ = (MU3Static.GachaType) Mathf.Min( gacha.type, 0 );
            // Kind values above 4 are capped at 4 before the cast.
            kind_ = (MU3Static.GachaKind) Mathf.Min( gacha.kind, 4 );
            isCeiling_ = gacha.isCeiling;
            ceilingCnt_ = gacha.ceilingCnt;
            maxSelectPoint_ = gacha.maxSelectPoint;
            changeRateCnt1_ = gacha.changeRateCnt1;
            changeRateCnt2_ = gacha.changeRateCnt2;
            // Each of the five timestamps is converted with NetPacketUtil.toDateTime.
            startDate_ = NetPacketUtil.toDateTime( gacha.startDate );
            endDate_ = NetPacketUtil.toDateTime( gacha.endDate );
            noticeStartDate_ = NetPacketUtil.toDateTime( gacha.noticeStartDate );
            noticeEndDate_ = NetPacketUtil.toDateTime( gacha.noticeEndDate );
            convertEndDate_ = NetPacketUtil.toDateTime( gacha.convertEndDate );
        }
    }

    /// <summary>
    /// Plain value copy of one gacha card entry; because copyFrom writes the struct's own fields,
    /// it has to be called on a variable, not on a temporary copy.
    /// </summary>
    public struct MU3GachaCard {
        public Int32 gachaId_;
        public Int32 cardId_;
        public Int32 sortOrder_;

        /// <summary>
        /// サーバ側のレアリティをクライアント側のレアリティに変換した値
        /// </summary>
        public Int32 rarity_;

        public Int32 weight_;

        public Boolean isPickup_;

        public Boolean isSelect_;

        /// <summary>
        /// ゲームwebapiからデータをコピー
        /// </summary>
        public void copyFrom( GachaCard card, Int32 sortOrder ) {
            this.gachaId_ = card.gachaId;
            this.cardId_ = card.cardId;
            this.sortOrder_ = sortOrder;
            this.rarity_ = (int) MU3Static.rarityServerToClient( card.rarity );
            this.weight_ = card.weight;
            this.isPickup_ = card.isPickup;
            this.isSelect_ = card.isSelect;
        }
    }
}
