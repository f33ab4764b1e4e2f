/*
 * Turns card print requests into rendered print queries for CHUPrintQueue, one request at a time.
 * Requests wait in a FIFO queue: Idle prepares the off-screen card for the front one, and Reserve
 * builds a CHUQuery and sends PacketUpsertUserPrint. Render then draws the card, and its callback
 * copies the image into the query and pushes it onto the print queue. The front request is
 * dequeued only after that push, so it stays queued through every step. A failed packet or the
 * print queue's network flag moves the controller into Error.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using CardMaker.Common;

namespace CardMaker.CHU
{
    public class CHUPrintReqCtrl : MonoBehaviour
    {
        /// <summary>
        /// Instantiated once in Start under transCardForRender_; that single card instance is
        /// reused for every request.
        /// </summary>
        [SerializeField]
        private GameObject prefabCard_ = null;
        /// <summary>
        /// Draws cardForRender_ and passes the resulting pixels to onFinishRender.
        /// </summary>
        [SerializeField]
        private CHUCardRenderer cardRenderer_ = null;
        [SerializeField]
        private RectTransform transCardForRender_ = null;

        //*****************************************************
        private enum State
        {
            Idle,
            Reserve,
            Render,
            Error,          // エラー
        }

        /// <summary>
        /// One pending request: the card's server print state and whether it is a recovery print.
        /// </summary>
        private class ReqInfo
        {
            public UserCardPrintState printState;
            public bool isRecoverySeq;

            private ReqInfo() { }

            public ReqInfo(UserCardPrintState card_arg, bool isRecoverySeq_arg)
            {
                printState = card_arg;
                isRecoverySeq = isRecoverySeq_arg;
            }
        };

        // request queue
        private Queue<ReqInfo> reqQueue_ = new Queue<ReqInfo>();

        /// <summary>
        /// Advanced once per frame from Update; Start puts it in Idle.
        /// </summary>
        private Mode<CHUPrintReqCtrl, State> mode_;

        //*****************************************************

        private UI_CCH_CardData_00 cardForRender_;

        private UI_CCH_CardData_00.DispInfo cardInfo_;

        //*****************************************************

        private CHUPrintQueue.CHUQuery printQuery_;

        //*****************************************************
        private Packet packet_;

        //*****************************************************
        // accesser methods

        public void StartPrintReqAsNormal(UserCardPrintState printState)
        {
            StartPrintReq_sub(printState, false);
        }

        public void StartPrintReqAsNormal(IEnumerable<UserCardPrintState> cardList)
        {
            foreach (var printState in cardList)
            {
                StartPrintReqAsNormal(printState);
            }
        }

        public void StartPrintReqAsRecovery(UserCardPrintState printState)
        {
            StartPrintReq_sub(printState, true);
        }

        private void StartPrintReq_sub(UserCardPrintState printState, bool isRecoverySeq)
        {
            reqQueue_.Enqueue(new ReqInfo(printState, isRecoverySeq));
        }

        /// <summary>
        /// False in Error or when idle with an empty queue; true while any request is queued,
        /// reserved or rendering.
        /// </summary>
        public bool IsWaitSomeCardPrintSendQueue()
        {
            if (mode_.get() == (int)State.Error)
            { return false; }   // error occured, through wait

            if (mode_.get() == (int)State.Idle && !existPrintReq())
            { return false; }   // idle, no reserved request, through wait

            return true;    // wait
        }

        /// <summary>
        /// Besides an idle controller with no request, ending the wait needs the print queue to
        /// have finished every slot and the header timer to be unpaused or absent; Error ends it at
        /// once.
        /// </summary>
        public bool IsWaitPrintComplete()
        {
            if (mode_.get() == (int)State.Error)
            { return false; }   // error occured, through wait

            CommonTimer timer = null;

            if (CHUContext.Instance != null &&CHUContext.Instance.UIHeader != null)
            {
                timer = CHUContext.Instance.UIHeader.Timer;
            }

            if (mode_.get() == (int)State.Idle && !existPrintReq() && CHUContext.Instance.PrintQueue.IsPrintAllEnd)
            {
                if (timer == null || timer.Pause2 == false)
                {
                    return false;    // idle, no reserved request, PrintQueue State is not PrintedAndWait, through wait
                }
            }

            return true;    // wait
        }

        /// <summary>
        /// Either the print queue's network flag or this controller's Error state counts as an
        /// error.
        /// </summary>
        public bool IsErrorOccur()
        {
            if (CHUContext.Instance.PrintQueue.NetworkErrored ||
                mode_.get() == (int)State.Error)
            {
                return true;
            }
            return false;  // error not occured
        }

        private bool existPrintReq()
        {
            return 0 < reqQueue_.Count;
        }

        /// <summary>
        /// Peeks without removing, so the request stays at the front through Reserve and Render.
        /// </summary>
        private ReqInfo getCurrentPrintReq()
        {
            if (reqQueue_.Count <= 0)
            { return null; }

            return reqQueue_.Peek();
        }

        /// <summary>
        /// Called only after the query has been pushed; an empty queue is ignored.
        /// </summary>
        private void goNextPrintReq()
        {
            if (reqQueue_.Count <= 0)
            { return; }

            reqQueue_.Dequeue();
        }

        /// <summary>
        /// Error_Proc does nothing, so the controller does not move on by itself from Error.
        /// </summary>
        private void toNetworkError()
        {

            mode_.set(State.Error);
        }

        //*****************************************************
        private void destroyTexture(ref Texture2D texture)
        {
            if (null != texture)
            {
                Destroy(texture);
                texture = null;
            }
        }

        //*****************************************************

        // fetch CCHU Card prefab instance on start up.
        private void Start()
        {
            mode_ = new Mode<CHUPrintReqCtrl, State>(this);

            mode_.set(State.Idle);

            Utility.disableImageComponent(transCardForRender_);

            cardForRender_ = Utility.Instantiate2D(prefabCard_, transCardForRender_).GetComponent<UI_CCH_CardData_00>();
            cardInfo_ = new UI_CCH_CardData_00.DispInfo();
        }

        // doing printing request in Update.
        private void Update()
        {
            mode_.update();
        }

        //*****************************************************
        private void Idle_Init()
        {
        }

        /// <summary>
        /// Only starts work on the front request; it stays queued until its query has been pushed.
        /// </summary>
        private void Idle_Proc()
        {
            ReqInfo cardInfo = getCurrentPrintReq();

            if (null != cardInfo)
            {
                prepareNext(cardInfo);

                mode_.set(State.Reserve);
            }
        }

        private void prepareNext(ReqInfo requestInformation)
        {
            // Resets the display info to the request's card id and masks the card; the serial is
            // filled in during Reserve.
            cardInfo_.clear(requestInformation.printState.cardId);

            cardForRender_.set(cardInfo_);
            cardForRender_.CardMask = true;
        }

        private void Reserve_Init()
        {
            var context = CHUContext.Instance;

            // A network error flagged on the print queue stops the request before any packet is
            // sent.
            if (context.PrintQueue.NetworkErrored)
            {
                toNetworkError();
                return;
            }

            // detect current req
            ReqInfo printReq = getCurrentPrintReq();

            if (printReq == null)
            {
                mode_.set(State.Idle);
                return;
            }

            // make print query
            printQuery_ = new CHUPrintQueue.CHUQuery();
            // The reserve number is the print queue's current NumReserved, which is the slot push
            // will fill if nothing else pushes in between.
            if (printReq.isRecoverySeq)
            {
                printQuery_.setupAsRecoverySeq(printReq.printState, context.PrintQueue.NumReserved);
            }
            else
            {
                printQuery_.setupAsNormal(printReq.printState, context.PrintQueue.NumReserved);
            }

            // The serial is empty at this point because setup clears it; it is shown again once
            // the packet completes.
            cardForRender_.SerialID = printQuery_.SerialId;

            packet_ = new PacketUpsertUserPrint(printQuery_);
        }

        private void Reserve_Proc()
        {
            // Done shows the query's SerialId as it stands after the exchange and starts
            // rendering; Error leaves the request queued and enters Error.
            switch (packet_.proc())
            {
                case PacketBase.State.Done:
                    packet_ = null;

                    cardForRender_.SerialID = printQuery_.SerialId;
                    mode_.set(State.Render);
                    break;

                case PacketBase.State.Error:
                    packet_ = null;
                    toNetworkError();
                    break;
            }
        }

        //*****************************************************
        private void Render_Init()
        {
            // Rendering finishes in onFinishRender; Render_Proc meanwhile only watches for a
            // network error.
            cardRenderer_.render(cardForRender_, onFinishRender);
        }

        private void Render_Proc()
        {
            if (CHUContext.Instance.PrintQueue.NetworkErrored)
            {
                toNetworkError();
            }
        }

        //*****************************************************
        // Callback method for init state of printing.
        private void onFinishRender(int width, int height, Color32[] image)
        {
            // A network error raised during rendering discards the query and its image instead of
            // pushing it.
            if (CHUContext.Instance.PrintQueue.NetworkErrored)
            {
                printQuery_ = null;
                toNetworkError();
                return;
            }

            var context = CHUContext.Instance;

            // The pixels go into the PrintLib query before the push; push drops the query if the
            // print queue is already full.
            printQuery_.CmnQuery.copyTexture(image);

            context.PrintQueue.push(printQuery_);
            printQuery_ = null;

            // Unused assets are unloaded after each handed-over card, before the request is
            // dequeued.
            CHUContext.unloadUnusedResources();

            goNextPrintReq();
            mode_.set(State.Idle);
        }

        //*****************************************************
        // エラー
        private void Error_Init()
        {
            // Empty
        }

        private void Error_Proc()
        {
            // Empty
        }
    }
}
