/*
 * Runs one HTTP exchange for an INetQuery as a state machine, driven by repeated proc calls.
 * create resolves the game ID, builds the request path with a plain or scrambled API name
 * depending on the crypt version, and opens a NetHttpClient. procImpl then sends the serialized
 * request, polls the client, decodes the reply through the query, and moves to Done or Error.
 * Failures pass through procResult, which schedules a timed wait and a rebuild through reset until
 * NetConfig.MaxRetry runs out.
 */
using System.Text;
using UnityEngine;
using AMDaemon;

namespace CardMaker.Common
{
    public abstract class PacketBase
    {
        public PacketBase.State state
        {
            get
            {
                return this.state_;
            }
        }
        public PacketBase.Status status
        {
            get
            {
                return this.status_;
            }
        }
        public int httpStatus
        {
            get
            {
                return this.httpStatus_;
            }
        }
        /// <summary>
        /// Maps each Status to a fixed display label; any value outside the enum gives an empty
        /// string.
        /// </summary>
        public static string toString(PacketBase.Status status)
        {
            switch (status)
            {
                case PacketBase.Status.OK: return "成功";
                case PacketBase.Status.Error_Create: return "ソケット生成エラー";
                case PacketBase.Status.Error_EcodeRequest: return "要求メッセージエンコードエラー";
                case PacketBase.Status.Error_DecodeResponse: return "応答メッセージデコードエラー";
                case PacketBase.Status.Error_Timeout: return "タイムアウト";
                case PacketBase.Status.Error_Connection: return "接続エラー";
                case PacketBase.Status.Error_Internal: return "内部システムエラー";
                case PacketBase.Status.Error_HttpStatus: return "HTTPエラー";
                default: return string.Empty;
            }
        }
        /// <summary>
        /// Builds a four-line text from the query's plain API name (not the scrambled path), the
        /// status label, and the last recorded HTTP status and error code. It reads query_, so a
        /// create must come first.
        /// </summary>
        public string createErrorString()
        {
            string url = this.query_.URL;
            string strStatus = PacketBase.toString(status);
            int httpStatus = this.httpStatus;
            return string.Format("API:{0}\nStatus:{1}\nHTTP:{2}\nErro Code{3}", url, strStatus, httpStatus, this.errorCode_);
        }
        /// <summary>
        /// Unknown servers fall back to 0, the same ID as CardMaker. This ID selects the crypt
        /// version, the scramble and the user agent.
        /// </summary>
        protected static int toGameID(CommonStatic.Server server)
        {
            switch (server)
            {
                case CommonStatic.Server.CardMaker: return 0;
                case CommonStatic.Server.Ongeki: return 1;
                case CommonStatic.Server.Chunithm: return 2;
                case CommonStatic.Server.Maimai: return 3;
                default: return 0;
            }
        }
        /// <summary>
        /// For a query that also implements IURLMangling, the scrambled name is computed only while
        /// Safix is empty. It is stored through APIInitializer.setSafix and then read back from
        /// Safix, so later calls skip scrambling even when they pass another gameID. Other queries
        /// are scrambled on every call.
        /// </summary>
        private static string scrambleAPI(int gameID, INetQuery query)
        {
            string url;
            if (query is IURLMangling)
            {
                IURLMangling mangling = query as IURLMangling;
                if (string.IsNullOrEmpty(mangling.Safix))
                {
                    string scrambled = Cryptography.Instance.scramble(gameID, query.URL);
                    APIInitializer.setSafix(mangling, scrambled);
                }
                url = mangling.Safix;
            }
            else
            {
                url = Cryptography.Instance.scramble(gameID, query.URL);
            }
            return url;
        }
        /// <summary>
        /// Looks up the host, port and base path for the server in the operation manager, and
        /// registers its onPacketFinish as the finish callback.
        /// </summary>
        protected bool create(CommonStatic.Server server, INetQuery query)
        {
            CardMaker.Common.Operation.OperationManager opMgr = ContextBase<CommonContext>.Instance.OperationManager;
            CardMaker.Common.Operation.Uri uri = opMgr.getUri(server);
            return this.create(query, uri.port_, uri.host_, uri.hostPort_, uri.path_, opMgr.onPacketFinish, server);
        }
        /// <summary>
        /// A crypt version of zero or below sends the plain API name and is clamped to 0. Otherwise
        /// the scrambled name is used. The shared builder comes back empty, so the path starts
        /// with basePath.
        /// </summary>
        private static string getPath(out int cryptVersion, int gameID, INetQuery query, string basePath)
        {
            cryptVersion = Cryptography.Instance.getCryptVersion(gameID);
            StringBuilder sb = ContextBase<CommonContext>.Exists ? ContextBase<CommonContext>.Instance.StringBuilder : new StringBuilder();
            string path;
            if (cryptVersion <= 0)
            {
                // The clamped value also goes out through the parameter, so the client is created
                // with 0; for example, -1 becomes 0.
                cryptVersion = 0;
                path = sb.Append(basePath).Append(query.URL).ToString();
            }
            else
            {
                string url = scrambleAPI(gameID, query);
                path = sb.Append(basePath).Append(url).ToString();
            }
            return path;
        }
        /// <summary>
        /// Disposes any previous client first, recording its HTTP status and error code. It keeps
        /// the query and server so reset can rebuild the same connection. retryCount_ is zeroed
        /// only here, so retries count across the whole packet.
        /// </summary>
        protected bool create(INetQuery query, ushort port, string host, string hostPort, string basePath, PacketBase.OnFinishDeligate onFinishDelegate, CommonStatic.Server server)
        {
            this.clear();
            this.query_ = query;
            this.server_ = server;
            if (string.IsNullOrEmpty(host))
            {
                this.state_ = PacketBase.State.Error;
                this.status_ = PacketBase.Status.Error_Create;
                return false;
            }
            int gameId = PacketBase.toGameID(server);
            int cryptVersion;
            string path = getPath(out cryptVersion, gameId, query, basePath);

            // TLS is turned off for Chunithm and Maimai, the same as in reset, so every attempt
            // uses the same scheme.
            bool isTls;
            switch (server)
            {
                case CommonStatic.Server.Chunithm:
                case CommonStatic.Server.Maimai: isTls = false; break;
                default: isTls = NetConfig.UseTLS; break;
            }
            const ushort DefaultNetHttpVersion = 3;
            this.client_ = NetHttpClient.Create(gameId, port, host, hostPort, path, cryptVersion, isTls, DefaultNetHttpVersion);
            this.onFinishDelegate_ = onFinishDelegate;
            this.retryCount_ = 0;
            if (this.client_ != null)
            {
                this.client_.TimeOutInMSec = NetConfig.TimeOutInMSec;
                this.state_ = PacketBase.State.Ready;
                this.status_ = PacketBase.Status.OK;
                return true;
            }
            this.state_ = PacketBase.State.Error;
            this.status_ = PacketBase.Status.Error_Create;
            return false;
        }
        /// <summary>
        /// Rebuilds the client for a retry from the stored server and query, reading the URI from
        /// the operation manager again. It leaves retryCount_ alone and clears time_. The old
        /// client was already disposed by procResult.
        /// </summary>
        protected bool reset()
        {
            int gameId = PacketBase.toGameID(this.server_);
            CardMaker.Common.Operation.OperationManager opMgr = ContextBase<CommonContext>.Instance.OperationManager;
            CardMaker.Common.Operation.Uri uri = opMgr.getUri(this.server_);
            if (string.IsNullOrEmpty(uri.host_))
            {
                this.state_ = PacketBase.State.Error;
                this.status_ = PacketBase.Status.Error_Create;
                return false;
            }
            int cryptVersion;
            string path = getPath(out cryptVersion, gameId, this.query_, uri.path_);

            bool isTls;
            switch (this.server_)
            {
                case CommonStatic.Server.Chunithm:
                case CommonStatic.Server.Maimai: isTls = false; break;
                default: isTls = NetConfig.UseTLS; break;
            }
            const ushort DefaultNetHttpVersion = 3;
            this.client_ = NetHttpClient.Create(gameId, uri.port_, uri.host_, uri.hostPort_, path, cryptVersion, isTls, DefaultNetHttpVersion);
            this.time_ = 0f;
            if (this.client_ != null)
            {
                this.client_.TimeOutInMSec = NetConfig.TimeOutInMSec;
                this.state_ = PacketBase.State.Ready;
                this.status_ = PacketBase.Status.OK;
                return true;
            }
            this.state_ = PacketBase.State.Error;
            this.status_ = PacketBase.Status.Error_Create;
            return false;
        }

        public abstract PacketBase.State proc();
        /// <summary>
        /// Advances one step per call and returns the resulting state. Done and Error are left as
        /// they are, so calling again after the finish does nothing.
        /// </summary>
        protected PacketBase.State procImpl()
        {
            PacketBase.State beforeState = this.state_;
            switch (this.state_)
            {
                case PacketBase.State.Ready:
                    {
                        try
                        {
                            string requestJson = this.query_.getRequest();
                            int gameID = PacketBase.toGameID(this.server_);
                            string userAgent = NetPacketUtil.getUserAgent(gameID, this.query_);
                            // A false return from request goes straight to procResult, which reads
                            // the client's error code and HTTP status to choose Done, a retry or
                            // Error.
                            if (!this.client_.request(Encoding.UTF8.GetBytes(requestJson), userAgent, this.query_.Compress))
                            {
                                this.procResult();
                            }
                            else
                            {
                                this.state_ = PacketBase.State.Process;
                            }
                        }
                        catch
                        {
                            // Any exception while encoding or sending ends the packet with this
                            // status and no retry.
                            this.state_ = PacketBase.State.Error;
                            this.status_ = PacketBase.Status.Error_EcodeRequest;
                        }
                        break;
                    }
                case PacketBase.State.Process:
                    {
                        // While update returns true the request is still running. When it returns
                        // false, client State 3 carries the reply and State 6 goes to procResult;
                        // any other value leaves the packet in Process to be polled again.
                        if (!this.client_.update())
                        {
                            switch (this.client_.State)
                            {
                                case 3:
                                    {
                                        int size;
                                        byte[] responseData;
                                        this.client_.getResponse(out size, out responseData);
                                        // A null payload becomes an empty string, which
                                        // setResponse rejects, giving Error_DecodeResponse. Only
                                        // the first size bytes are decoded.
                                        string responseJson = responseData != null ? Encoding.UTF8.GetString(responseData, 0, (int)size) : string.Empty;
                                        try
                                        {
                                            if (this.query_.setResponse(responseJson))
                                            {
                                                this.state_ = PacketBase.State.Done;
                                                this.status_ = PacketBase.Status.OK;
                                            }
                                            else
                                            {
                                                this.state_ = PacketBase.State.Error;
                                                this.status_ = PacketBase.Status.Error_DecodeResponse;
                                            }
                                        }
                                        catch
                                        {
                                            this.state_ = PacketBase.State.Error;
                                            this.status_ = PacketBase.Status.Error_DecodeResponse;
                                        }
                                        // Disposes the client after decoding and records its HTTP
                                        // status and error code. Decode failures are not retried.
                                        this.clear();
                                        break;
                                    }
                                case 6:
                                    {
                                        this.procResult();
                                        break;
                                    }
                            }
                        }
                        break;
                    }
                case PacketBase.State.RetryWait:
                    {
                        // Adds Unity's frame time on each call. For example, with a two-second
                        // wait at 60 frames per second, reset runs after about 120 calls; if it
                        // fails, the state becomes Error.
                        this.time_ += Time.deltaTime;
                        if (NetConfig.RetryWaitInSec <= this.time_)
                        {
                            this.reset();
                        }
                        break;
                    }
            }
            // The callback fires only on the call whose step moves the state into Done or Error. A
            // packet that starts in Done or Error never triggers it.
            if (beforeState != this.state_)
            {
                if (this.state_ == PacketBase.State.Done || this.state_ == PacketBase.State.Error)
                {
                    if (this.onFinishDelegate_ != null)
                    {
                        this.onFinishDelegate_(this.status_, this.server_);
                    }
                }
            }
            return this.state_;
        }
        /// <summary>
        /// Saves the client's HTTP status and error code before disposing of it. With no client,
        /// the last saved values remain and nothing changes.
        /// </summary>
        protected void clear()
        {
            if (this.client_ != null)
            {
                this.httpStatus_ = this.client_.HttpStatus;
                this.errorCode_ = this.client_.ErrorCode;
                this.client_.Dispose();
                this.client_ = null;
            }
        }
        /// <summary>
        /// Error code 0 ends the packet: HTTP 200 gives Done, and anything else gives
        /// Error_HttpStatus with no retry. Other codes set a status and retry while retryCount_ is
        /// below NetConfig.MaxRetry. With MaxRetry 3, failures one to three go to RetryWait and the
        /// fourth goes to Error, keeping the last status.
        /// </summary>
        protected void procResult()
        {
            this.clear();
            switch (this.errorCode_)
            {
                case 0:
                    if (this.httpStatus_ == 200)
                    {
                        // This Done path never calls setResponse, so the query's response stays as
                        // it was.
                        this.state_ = PacketBase.State.Done;
                        this.status_ = PacketBase.Status.OK;
                    }
                    else
                    {
                        this.state_ = PacketBase.State.Error;
                        this.status_ = PacketBase.Status.Error_HttpStatus;
                    }
                    return;
                // 90000 and 10060 are reported as timeouts; 90001 and every other nonzero code
                // become Error_Internal. Both retry the same way.
                case 90000:
                case 10060:
                    this.status_ = PacketBase.Status.Error_Timeout;
                    break;
                case 90001:
                default:
                    this.status_ = PacketBase.Status.Error_Internal;
                    break;
            }
            if (this.retryCount_ < NetConfig.MaxRetry)
            {
                this.retryCount_++;
                this.state_ = PacketBase.State.RetryWait;
            }
            else
            {
                this.state_ = PacketBase.State.Error;
            }
        }
        /// <summary>
        /// The usual flow is Ready, Process, Done; failures go through RetryWait back to Ready, or
        /// on to Error.
        /// </summary>
        public enum State
        {
            Ready,
            Process,
            Done,
            RetryWait,
            Error
        }
        /// <summary>
        /// OK is 0 and every failure is negative.
        /// </summary>
        public enum Status
        {
            OK,
            Error_Create = -1,
            Error_EcodeRequest = -2,
            Error_DecodeResponse = -3,
            Error_Timeout = -4,
            Error_Connection = -5,
            Error_Internal = -6,
            Error_HttpStatus = -7
        }
        public delegate void OnFinishDeligate(PacketBase.Status status, CommonStatic.Server server);
        protected PacketBase.State state_;
        protected PacketBase.Status status_;
        /// <summary>
        /// Stays -1 until clear copies a value from a client.
        /// </summary>
        protected int httpStatus_ = -1;
        protected int errorCode_;
        protected INetQuery query_;
        protected NetHttpClient client_;
        protected PacketBase.OnFinishDeligate onFinishDelegate_;
        protected int retryCount_;
        protected float time_;
        protected CommonStatic.Server server_;
    }
}
