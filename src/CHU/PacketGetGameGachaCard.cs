/*
 * Asks the server for the card list of one gacha, by gacha id and a detail flag, and rebuilds that
 * gacha's Cards list from the reply. The constructor builds the query and hands it to create. proc
 * first lets the base Packet advance the exchange, and acts only when it reports Done.
 */
using CardMaker.Common;
using System.Collections.Generic;

namespace CardMaker.CHU {

    public class PacketGetGameGachaCard : Packet {

        private CHUGameGacha gacha_;	//	ガチャ情報

        public PacketGetGameGachaCard( CHUGameGacha gacha, int gachaId, bool isDetail ) {
            gacha_ = gacha;

            // パケット作成
            var param = new GetGameGachaCard();
            param.request_.gachaId = gachaId;
            param.request_.isDetail = isDetail;
            create( param );
        }

        public CHUGameGacha Gacha { get { return gacha_; } }

        public override State proc() {
            State state = base.proc();
            switch ( state ) {
            case State.Done:
                // 検索成功
                GetGameGachaCardResponse response
                    = ( query_ as GetGameGachaCard ).response_;
                if ( null != response.gameGachaCardList ) {
                    GameGachaCard[] srcList = response.gameGachaCardList;
                    List<CHUGameGachaCard> cards = gacha_.Cards;
                    // The list object already on the gacha is reused. It is cleared and refilled
                    // rather than replaced, and a new list is made only when Cards is null.
                    if ( null == cards ) {
                        cards = new List<CHUGameGachaCard>( srcList.Length );
                    } else {
                        cards.Clear();
                        // Setting Capacity is legal only because Clear has just brought Count to
                        // 0. A capacity below Count would throw.
                        cards.Capacity = srcList.Length;
                    }
                    for ( int i = 0; i < srcList.Length; ++i ) {
                        // Null entries are skipped, so Cards can end up shorter than the server
                        // array.
                        if ( null == srcList[i] ) {
                            continue;
                        }
                        var card = new CHUGameGachaCard( srcList[i] );
                        cards.Add( card );
                    }
                    gacha_.Cards = cards;
                } else {
                    // A reply without a card list turns a transport-level Done into Error. This is
                    // why the method returns state_ rather than the local state.
                    state_ = State.Error;
                }
                break;
            case State.Error:
                break;
            }
            return state_;
        }
    }

}
