/*
 * Reserves one card print on the server for a queued print job and records the server's answer on
 * that job. The constructor stamps the job with the current local time and a log date string. It
 * then fills a reserve record, a detail record carrying the job's option flags, and a parameter
 * record built from the card's local stock and date fields, all with order id 0. On return code 1,
 * proc copies the server's orderId and serialId onto the same job object, and
 * PacketUpsertUserPrintlog later reads them when it logs the finished print.
 */
using System;
using CardMaker.Common;

namespace CardMaker
{
    namespace MU3
    {
        public class PacketUpsertUserPrint : Packet
        {
            private MU3User user_;
            /// <summary>
            /// This is the caller's queue entry itself, not a copy, and both the constructor and
            /// proc write into it.
            /// </summary>
            private MU3PrintQueue.MU3Query printQuery_;

            public PacketUpsertUserPrint(MU3User user, MU3UserCard userCard, MU3PrintQueue.MU3Query query, string printerSerial)
            {
                user_ = user;
                printQuery_ = query;

                DateTime nowTime = NetPacketUtil.LocalNow;
                // Writes into the caller's job, so reservedTime_ and printDate_ are set as soon as
                // the packet is built, even if the upsert later fails.
                query.reservedTime_ = nowTime;
                query.printDate_ = NetPacketUtil.toLogDateString(nowTime, 7);    //プリント予約日

                UserPrintReserve userPrintReserve = UserPrintReserve.create();
                // Order id 0 is sent in every record; the real order id is taken from the response
                // instead.
                userPrintReserve.orderId = 0;
                userPrintReserve.printDate = query.printDate_;
                userPrintReserve.reserveCount = 1;

                UserPrintDetail userPrintDetail = UserPrintDetail.create();
                userPrintDetail.orderId = 0;
                userPrintDetail.printNumber = query.reserveNo_;
                userPrintDetail.printDate = query.printDate_;
                // Left empty because the serial id comes back in the response and is stored on the
                // job in proc.
                userPrintDetail.serialId = string.Empty;
                userPrintDetail.placeId = AMDaemon.Allnet.Auth.LocationId;
                userPrintDetail.clientId = AMDaemon.System.KeychipId.ShortValue;
                userPrintDetail.cardId = query.cardId_;
                userPrintDetail.printerSerialId = printerSerial;
                userPrintDetail.cardType = (int)MU3.UserPrintlog.CardType.Normal;   //0:通常 1:枚数なし
                // Each flag tests one PrintOption value on the job, so the options are independent
                // and any mix of them can be sent.
                userPrintDetail.isHolograph = query.check((uint)MU3PrintQueue.PrintOption.Holograph);     //ホログラフ
                userPrintDetail.isAutographed = query.check((uint)MU3PrintQueue.PrintOption.Autograph);   //直筆サイン
                userPrintDetail.printOption1 = query.check((uint)MU3PrintQueue.PrintOption.COM);           //COM裏プリント
                userPrintDetail.printOption2 = query.check((uint)MU3PrintQueue.PrintOption.WideStamp);     //ワイドスタンプ
                userPrintDetail.printOption3 = query.check((uint)MU3PrintQueue.PrintOption.Tekitou);       //てきとー
                userPrintDetail.printOption4 = query.check((uint)MU3PrintQueue.PrintOption.CharProf);      //キャラプロフ
                userPrintDetail.printOption5 = query.check((uint)MU3PrintQueue.PrintOption.ResistMail);    //抽選発表メール（東方蓬莱伝のみ）
                userPrintDetail.printOption6 = query.check((uint)MU3PrintQueue.PrintOption.Auction);       //競り
                userPrintDetail.printOption7 = query.check((uint)MU3PrintQueue.PrintOption.Nightmare);     //ナイトメア
                userPrintDetail.printOption8 = query.check((uint)MU3PrintQueue.PrintOption.SlumpCard);     //不調印刷
                userPrintDetail.printOption9 = query.check((uint)MU3PrintQueue.PrintOption.GoldStamp);     //Gold地金文字印字（CHUNITHMのみ）
                userPrintDetail.printOption10 = false;  //!!!不使用!!!

                UserPrintParameter userPrintParameter = UserPrintParameter.create();
                userPrintParameter.orderId = 0;
                // The stock and the two dates come from the card as it is held locally at
                // reservation time.
                userPrintParameter.digitalStock = userCard.LocalOwnCount;
                userPrintParameter.kaikaDate = NetPacketUtil.toString(userCard.KaikaDate);
                userPrintParameter.choKaikaDate = NetPacketUtil.toString(userCard.ChoKaikaDate);

                //システム使用料追加時のレスポンスに依存する処理は無しなのでQuery自前で
                UpsertUserPrint impl = new UpsertUserPrint();
                impl.request_.userId = user_.UserID;
                impl.request_.orderId = 0;
                impl.request_.userPrintReserve = userPrintReserve;
                impl.request_.userPrintDetail = userPrintDetail;
                impl.request_.userPrintParameter = userPrintParameter;
                create(impl);
            }

            public MU3PrintQueue.MU3Query PrintQuery
            {
                get { return printQuery_; }
            }

            public override PacketBase.State proc()
            {
                switch (procImpl())
                {
                    case State.Done:
                        {
                            UpsertUserPrintResponse resp = (query_ as UpsertUserPrint).response_;
                            switch (resp.returnCode)
                            {
                                case 1:     //正常
                                    {
                                        // These must be set before PacketUpsertUserPrintlog is
                                        // built, because that packet copies orderId_ and serialId_
                                        // from this job into its log.
                                        printQuery_.orderId_ = resp.orderId;
                                        printQuery_.serialId_ = resp.serialId;
                                        break;
                                    }
                                // Any code other than 1 sets Error and leaves orderId_ and
                                // serialId_ on the job unchanged.
                                default:    //失敗
                                    state_ = State.Error;
                                    break;
                            }
                            break;
                        }
                    case State.Error:
                        break;
                }

                return state_;
            }
        }

    }
}
