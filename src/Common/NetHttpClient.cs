/*
 * Sends HTTP requests through a native library and collects their responses, with optional deflate
 * compression and encryption of the body. A private singleton Context owns the native handle, a
 * background thread that services every active socket, and the scratch buffers, stream and
 * allocator that all clients share. initialize must run before any client is created, and
 * terminate after the last one is done. A client is built with a target and path and sends once
 * through request. It is then polled with update until that returns false, after which State,
 * ErrorCode, HttpStatus and getResponse report the outcome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using UnityEngine;

namespace CardMaker.Common
{
    /// <summary>
    /// Each instance carries one request through a builder handle, a socket handle and a result.
    /// Dispose releases the native handles and returns the response buffer to the shared allocator.
    /// </summary>
    public class NetHttpClient : IDisposable
    {
        /// <summary>
        /// Selects the body format. request sets Deflate or Raw from its compress flag, and
        /// onCompleted decodes the response the same way.
        /// </summary>
        public enum Encoding
        {
            Raw,
            Deflate,
            GZip,
        }
        /// <summary>
        /// Marks a builder or socket handle that is not held. Native create and build calls also
        /// return it on failure, and descrypt returns it for a bad size.
        /// </summary>
        public const int InvalidID = -1;

        /// <summary>
        /// Method codes passed unchanged to the native create calls; the client constructors
        /// default to POST.
        /// </summary>
        public const int HttpMethod_Unknown = 0;
        public const int HttpMethod_GET = 1;
        public const int HttpMethod_HEAD = 2;
        public const int HttpMethod_POST = 3;

        /// <summary>
        /// State codes as returned by the native getState. update treats Connect to ResponseRead as
        /// in progress, Finish as done and Error as failed. Context.getState returns State_Error
        /// for a handle it does not hold.
        /// </summary>
        public const int State_Connect = 0;
        public const int State_RequestWrite = 1;
        public const int State_ResponseRead = 2;
        public const int State_Finish = 3;
        public const int State_Clean = 4;
        public const int State_Close = 5;
        public const int State_Error = 6;

        /// <summary>
        /// Values stored in ErrorCode: None on success, a native last-error code on network
        /// failure, or UNKNOWN for local failures such as a failed build, decryption or hash check.
        /// </summary>
        public const int ErrorCode_None = 0;
        public const int ErrorCode_ETIMEDOUT = 10060;
        public const int ErrorCode_ABORTED_BY_USER = 90000;
        public const int ErrorCode_UNKNOWN = 90001;
        public const int ErrorCode_CORRUPTED = 90002;

        /// <summary>
        /// Default request timeout in milliseconds, compared against the stopwatch on each update
        /// pass.
        /// </summary>
        public const int DefaultTimeout = 60000;
        /// <summary>
        /// Initial size of the shared scratch buffers and the step by which resizeBuffer grows
        /// buffer_.
        /// </summary>
        public const int BufferSize = 1024;

        /// <summary>
        /// Header names and values sent by request. The charset is sent as a header of its own, not
        /// as a Content-Type parameter.
        /// </summary>
        public const string ContentType_Name = "Content-Type";
        public const string ContentType_Json = "application/json";
        public const string ContextLength_Name = "Content-Length";
        public const string UserAgent_Name = "User-Agent";
        public const string Host_Name = "Host";
        public const string Charset_Name = "charset";
        public const string CharSet_UTF8 = "UTF-8";

        public const string ContentEncoding_Name = "Content-Encoding";
        public const string ContentEncoding_Deflate = "deflate";

        public const string Connection_Name = "Connection";
        public const string Connection_Close = "close";

        /// <summary>
        /// Bodies of at most this many bytes are written as one stored deflate block instead of
        /// going through DeflateStream.
        /// </summary>
        public const int MaxRawByteSize = 128;
        /// <summary>
        /// Header bits for a stored block: bit 0 marks the final block and bits 1-2 hold block type
        /// 0, so the combined header byte is 1.
        /// </summary>
        public const byte DEFLATE_BLOCK_END_FLAG = 1;
        public const byte DEFLATE_BLOCK_TYPE_NOCOMPRESSION = (0 << 1);

        /// <summary>
        /// Upper bound on how long one update call keeps polling before returning to the caller.
        /// </summary>
        public const double UpdateMaxDurationInMilliSec = 2.0;

        /// <summary>
        /// Header names for the encryption version, indexed by gameID. request reads this only when
        /// cryptVersion is positive, so gameID must then be between 0 and 3.
        /// </summary>
        public static readonly string[] AppEncoding_Names =
        {
            "CardMaker-Encoding",
            "Ongeki-Encoding",
            "Chuni-Encoding",
            "Mai2Cm-Encoding",
        };
        /// <summary>
        /// Process-wide singleton that serialises every native call behind sync_ and runs a
        /// background thread that pumps the sockets.
        /// </summary>
        private class Context : IDisposable
        {
            /// <summary>
            /// The background thread sleeps 8 ms per pass when no socket is active and 0 ms (just
            /// yielding) while at least one is. buildRequest and destroy switch between the two.
            /// </summary>
            private const int DefaultSleepTIme = 8;
            private const int BoostSleepTime = 0;
            private static Context instance_ = null;

            private object sync_ = new object();
            private bool disposed_ = false;
            private bool stopRequest_ = false;
            private IntPtr libhttp_;
            private int sleepTime_ = DefaultSleepTIme;
            /// <summary>
            /// Shared scratch space. buffer_ carries request bodies into buildRequest and responses
            /// out of getResult, temporary_ is the read chunk for copyTo, and memoryStream_ stages
            /// compressed or decompressed data. None of them is guarded by sync_, and their
            /// contents last only until the next client uses them.
            /// </summary>
            public byte[] buffer_;
            public byte[] temporary_;
            public StringBuilder stringBuilder_ = new StringBuilder(64);
            public MemoryStream memoryStream_;
            /// <summary>
            /// Hands out response buffers; NetHttpClient.dispose returns them with free.
            /// </summary>
            public NetAllocator allocator_ = new NetAllocator();

            /// <summary>
            /// Started in the constructor with this Context as its argument; it leaves its loop
            /// once stopRequest_ is seen.
            /// </summary>
            private Thread thread_ = new Thread(new ParameterizedThreadStart(update));
            /// <summary>
            /// Socket handles returned by buildRequest and not yet destroyed. The update thread
            /// services each of them, and the getters refuse any handle missing from this list.
            /// </summary>
            private List<int> sockets_ = new List<int>(8);

            /// <summary>
            /// Allocates the scratch buffers and creates the native handle before starting the
            /// thread, so the first pass already has a valid handle.
            /// </summary>
            public Context(int bufferSize)
            {
                buffer_ = new byte[bufferSize];
                temporary_ = new byte[bufferSize];
                memoryStream_ = new MemoryStream(bufferSize);
                libhttp_ = LibHTTP.HTTP_Initialize(1);
                thread_.Start(this);
            }
            /// <summary>
            /// Creates the singleton once; later calls while it exists do nothing.
            /// </summary>
            public static void initialize()
            {
                if (instance_ != null)
                {
                    return;
                }
                instance_ = new Context(BufferSize);
            }
            /// <summary>
            /// Disposes and clears the singleton, which stops the thread and terminates the native
            /// handle. Afterwards Instance returns null, and of the client methods only destroy and
            /// dispose check for that.
            /// </summary>
            public static void terminate()
            {
                if (instance_ != null)
                {
                    instance_.Dispose();
                    instance_ = null;
                }
            }
            public static Context Instance
            {
                get { return instance_; }
            }
            ~Context()
            {
                dispose(false);
            }
            public void Dispose()
            {
                dispose(true);
            }
            private void dispose(bool disposing)
            {
                // Stops a second run when Dispose is followed by the finalizer.
                if (disposed_)
                {
                    return;
                }
                if (disposing)
                {
                    GC.SuppressFinalize(this);
                }
                // The flag is set under the lock, and the thread checks it before touching any
                // socket in the same lock. A sleeping thread therefore wakes, sees it and exits
                // without calling the library again.
                lock (sync_)
                {
                    stopRequest_ = true;
                }
                // Waits up to about 32 ms for the update thread to leave the Running state (a
                // sleeping thread reports WaitSleepJoin, so the loop usually ends on the first
                // check); only if it still reports Running is it waited for, as it leaves on its
                // next pass.
                bool abort = true;
                for (int ii = 0; ii < 32; ++ii)
                {
                    if (thread_.ThreadState != System.Threading.ThreadState.Running)
                    {
                        abort = false;
                        break;
                    }
                    Thread.Sleep(1);
                }
                if (abort)
                {
                    thread_.Join();
                }
                // Taken under the lock so that no native call from another method overlaps
                // terminate.
                lock (sync_)
                {
                    LibHTTP.HTTP_terminate(libhttp_);
                    libhttp_ = IntPtr.Zero;
                }
                thread_ = null;
                disposed_ = true;
            }

            /// <summary>
            /// Grows buffer_ in whole BufferSize steps and never shrinks it; Array.Resize keeps the
            /// old contents. Example: with length 1024 and newSize 2500, it grows to 2048 and then
            /// 3072. temporary_ keeps its size.
            /// </summary>
            public void resizeBuffer(int newSize)
            {
                if (buffer_.Length < newSize)
                {
                    int size = buffer_.Length;
                    while (size < newSize)
                    {
                        size += BufferSize;
                    }
                    Array.Resize(ref buffer_, size);
                }
            }

            public int NumSockets
            {
                get
                {
                    lock (sync_)
                    {
                        return sockets_.Count;
                    }
                }
            }
            public int ThreadSleepTime
            {
                get
                {
                    lock (sync_)
                    {
                        return sleepTime_;
                    }
                }
            }

            /// <summary>
            /// Each pass reads the stop flag and the sleep time and calls the native procSocket for
            /// every registered socket, all under one lock. It then sleeps outside the lock so
            /// client calls can get in.
            /// </summary>
            private static void update(object obj)
            {
                var inst = obj as Context;
                for (; ; )
                {
                    int sleepTime;
                    lock (inst.sync_)
                    {
                        if (inst.stopRequest_)
                        {
                            break;
                        }
                        sleepTime = inst.sleepTime_;
                        for (int ii = 0; ii < inst.sockets_.Count; ++ii)
                        {
                            LibHTTP.HTTP_procSocket(inst.libhttp_, inst.sockets_[ii]);
                        }
                    }
                    Thread.Sleep(sleepTime);
                }
            }
            /// <summary>
            /// Both create calls return a builder handle, not a socket. It is not added to sockets_
            /// until buildRequest turns it into one.
            /// </summary>
            public int createTCP(uint ipv4, ushort port, int method, int pathLength, string path)
            {
                lock (sync_)
                {
                    return LibHTTP.HTTP_createTCP(libhttp_, ipv4, port, method, pathLength, path);
                }
            }
            public int createTLS(uint ipv4, ushort port, int hostLength, string host, int method, int pathLength, string path)
            {
                lock (sync_)
                {
                    return LibHTTP.HTTP_createTLS(libhttp_, ipv4, port, hostLength, host, method, pathLength, path);
                }
            }
            /// <summary>
            /// Releases a builder that was never built; NetHttpClient.destroy uses this.
            /// </summary>
            public void cancelBuild(int handle)
            {
                lock (sync_)
                {
                    LibHTTP.HTTP_cancelBuild(libhttp_, handle);
                }
            }
            /// <summary>
            /// Only a registered socket is destroyed; an unknown handle is ignored. Removing the
            /// last socket restores the idle sleep time.
            /// </summary>
            public void destroy(int handle)
            {
                lock (sync_)
                {
                    for (int ii = 0; ii < sockets_.Count; ++ii)
                    {
                        if (sockets_[ii] == handle)
                        {
                            LibHTTP.HTTP_destroy(libhttp_, handle);
                            sockets_.RemoveAt(ii);
                            if (sockets_.Count <= 0)
                            {
                                sleepTime_ = DefaultSleepTIme;
                            }
                            break;
                        }
                    }
                }
            }
            /// <summary>
            /// Each getter below returns a fallback instead of calling the library for an
            /// unregistered handle: State_Error, ErrorCode_UNKNOWN, 0 or -1.
            /// </summary>
            public int getState(int handle)
            {
                lock (sync_)
                {
                    if (!findSocket(handle))
                    {
                        return State_Error;
                    }
                    return LibHTTP.HTTP_getState(libhttp_, handle);
                }
            }
            public int getLastError(int handle)
            {
                lock (sync_)
                {
                    if (!findSocket(handle))
                    {
                        return ErrorCode_UNKNOWN;
                    }
                    return LibHTTP.HTTP_getLastError(libhttp_, handle);
                }
            }
            public int getStatus(int handle)
            {
                lock (sync_)
                {
                    if (!findSocket(handle))
                    {
                        return 0;
                    }
                    return LibHTTP.HTTP_getStatus(libhttp_, handle);
                }
            }
            public int getResultSize(int handle)
            {
                lock (sync_)
                {
                    if (!findSocket(handle))
                    {
                        return 0;
                    }
                    return LibHTTP.HTTP_getResultSize(libhttp_, handle);
                }
            }
            /// <summary>
            /// Copies size bytes of the result to data and writes the HTTP status into httpStatus.
            /// data must stay pinned for the call.
            /// </summary>
            public void getResult(int handle, ref int httpStatus, int size, IntPtr data)
            {
                lock (sync_)
                {
                    if (!findSocket(handle))
                    {
                        return;
                    }
                    LibHTTP.HTTP_getResult(libhttp_, handle, ref httpStatus, size, data);
                }
            }
            public int existField(int handle, int keyLength, string key)
            {
                lock (sync_)
                {
                    if (!findSocket(handle))
                    {
                        return -1;
                    }
                    return LibHTTP.HTTP_existField(libhttp_, handle, keyLength, key);
                }
            }
            public int getField(int handle, int keyLength, string key, int valueLength, StringBuilder value)
            {
                lock (sync_)
                {
                    if (!findSocket(handle))
                    {
                        return -1;
                    }
                    return LibHTTP.HTTP_getField(libhttp_, handle, keyLength, key, valueLength, value);
                }
            }
            public void abort(int handle)
            {
                lock (sync_)
                {
                    if (!findSocket(handle))
                    {
                        return;
                    }
                    LibHTTP.HTTP_abort(libhttp_, handle);
                }
            }
            /// <summary>
            /// Headers are added to a builder handle, so they are not checked against sockets_.
            /// </summary>
            public void addHeader(int handle, int keyLength, string key, int valueLength, string value)
            {
                lock (sync_)
                {
                    LibHTTP.HTTP_addHeader(libhttp_, handle, keyLength, key, valueLength, value);
                }
            }
            public void addHeader_int(int handle, int keyLength, string key, int value)
            {
                lock (sync_)
                {
                    LibHTTP.HTTP_addHeader_int(libhttp_, handle, keyLength, key, value);
                }
            }
            /// <summary>
            /// Turns a builder into a socket. A valid new socket is registered and switches the
            /// thread to the fast sleep time. The client drops its builder handle after this call
            /// either way.
            /// </summary>
            public int buildRequest(int handle, int size, IntPtr data)
            {
                lock (sync_)
                {
                    var socket = LibHTTP.HTTP_buildRequest(libhttp_, handle, size, data);
                    if ((socket != InvalidID) && !findSocket(socket))
                    {
                        sockets_.Add(socket);
                        sleepTime_ = BoostSleepTime;
                    }
                    return socket;
                }
            }
            /// <summary>
            /// Linear scan; its callers already hold sync_.
            /// </summary>
            private bool findSocket(int socket)
            {
                for (int ii = 0; ii < sockets_.Count; ++ii)
                {
                    if (socket == sockets_[ii])
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        private bool disposed_ = false;
        private int state_;
        private int errorCode_;
        private int gameID_;
        /// <summary>
        /// Native builder handle from the constructor until request passes it to buildRequest.
        /// socket_ then holds the resulting handle until destroy.
        /// </summary>
        private int builder_ = InvalidID;
        private int socket_ = InvalidID;
        /// <summary>
        /// InvalidID until a status is known. It is set from the native status on a non-2xx
        /// response, or by getResult on success.
        /// </summary>
        private int httpStatusCode_ = InvalidID;
        /// <summary>
        /// A positive value turns on body encryption, the AppEncoding header and response
        /// decryption.
        /// </summary>
        private int cryptVersion_;
        private int timeoutMSec_ = DefaultTimeout;
        /// <summary>
        /// Started by request and read by update for the timeout; stopped by setError and
        /// setSuccess.
        /// </summary>
        private Stopwatch stopwatch_ = new Stopwatch();
        private int responseLength_;
        /// <summary>
        /// Response bytes from the shared allocator, owned by this client and freed in dispose;
        /// responseLength_ is the valid count.
        /// </summary>
        private byte[] response_;
        private Encoding encoding_;

        public NetHttpClient()
        {
        }
        /// <summary>
        /// ipv4 arrives already resolved by Create. Creates a TLS builder, which also receives the
        /// host name, or a plain TCP one. The Host header with hostPort is added only when the
        /// builder was created.
        /// </summary>
        public NetHttpClient(int gameID, uint ipv4, ushort port, string host, string hostPort, string path, int cryptVersion, bool tls, int method = HttpMethod_POST)
        {
            this.timeoutMSec_ = DefaultTimeout;
            this.builder_ = InvalidID;
            this.socket_ = InvalidID;
            this.httpStatusCode_ = InvalidID;
            this.stopwatch_ = new Stopwatch();
            this.gameID_ = gameID;
            var inst = Context.Instance;
            if (tls)
            {
                builder_ = inst.createTLS(ipv4, port, host.Length, host, method, path.Length, path);
            }
            else
            {
                builder_ = inst.createTCP(ipv4, port, method, path.Length, path);
            }
            if (builder_ != InvalidID)
            {
                inst.addHeader(builder_, Host_Name.Length, Host_Name, hostPort.Length, hostPort);
            }
            cryptVersion_ = cryptVersion;
        }
        /// <summary>
        /// Timeout in milliseconds. A change takes effect on the next update pass, since the
        /// stopwatch is compared on every pass.
        /// </summary>
        public int TimeOutInMSec
        {
            get { return timeoutMSec_; }
            set { timeoutMSec_ = value; }
        }
        public int TimeOutInSec
        {
            // Integer division, so 1500 ms reports 1.
            get { return timeoutMSec_ / 1000; }
        }
        public int ErrorCode
        {
            get { return errorCode_; }
        }
        public int State
        {
            get
            {
                return state_;
            }
            set
            {
                state_ = value;
            }
        }
        public int HttpStatus
        {
            get { return httpStatusCode_; }
        }
        /// <summary>
        /// Hands out the owned buffer itself, not a copy. Read only length bytes, and do not keep
        /// the buffer past Dispose, which frees it.
        /// </summary>
        public void getResponse(out int length, out byte[] response)
        {
            length = responseLength_;
            response = response_;
        }

        public static void initialize()
        {
            Context.initialize();
        }
        public static void terminate()
        {
            Context.terminate();
        }

        /// <summary>
        /// Resolves host to its first IPv4 address and builds a client. A failed lookup, which
        /// gives 0, or any exception during construction returns null instead of throwing.
        /// </summary>
        public static NetHttpClient Create(int gameID, ushort port, string host, string hostPort, string path, int encryptVersion, bool tls, int method = HttpMethod_POST)
        {
            try
            {
                uint ipv4 = resolveIp(host);
                if (ipv4 <= 0)
                {
                    return null;
                }
                return new NetHttpClient(gameID, ipv4, port, host, hostPort, path, encryptVersion, tls, method);
            }
            catch (Exception)
            {
                return null;
            }
        }
        ~NetHttpClient()
        {
            dispose(false);
        }

        public void Dispose()
        {
            dispose(true);
        }

        /// <summary>
        /// destroy runs before the response buffer is returned to the allocator; once Context has
        /// been terminated there is no allocator left to return it to.
        /// </summary>
        private void dispose(bool disposing)
        {
            if (disposed_)
            {
                return;
            }
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
            destroy();
            Context.Instance?.allocator_.free(response_);
            responseLength_ = 0;
            response_ = null;
            disposed_ = true;
        }

        /// <summary>
        /// Sends the body once. Headers go onto the builder, and the body is optionally compressed
        /// and encrypted into the shared buffer, which buildRequest reads while it is pinned. A
        /// null or empty body sends Content-Length 0 with no Content-Encoding or encryption header.
        /// </summary>
        public bool request(byte[] bytes, string userAgent, bool compress)
        {
            if (string.IsNullOrEmpty(userAgent))
            {
                userAgent = string.Empty;
            }
            var inst = Context.Instance;
            inst.addHeader(builder_, ContentType_Name.Length, ContentType_Name, ContentType_Json.Length, ContentType_Json);
            inst.addHeader(builder_, UserAgent_Name.Length, UserAgent_Name, userAgent.Length, userAgent);
            inst.addHeader(builder_, Charset_Name.Length, Charset_Name, CharSet_UTF8.Length, CharSet_UTF8);
            // The response is decoded with the same setting, so a compressed request expects a
            // deflate response.
            encoding_ = compress ? Encoding.Deflate : Encoding.Raw;
            resetStatus();

            int size = 0;
            byte[] content = null;
            if (bytes != null && 0 < bytes.Length)
            {
                if (compress)
                {
                    inst.addHeader(builder_, ContentEncoding_Name.Length, ContentEncoding_Name, ContentEncoding_Deflate.Length, ContentEncoding_Deflate);
                }
                bool encrypt = 0 < cryptVersion_;
                if (encrypt)
                {
                    // The header value is the crypt version number; its name depends on gameID_.
                    inst.addHeader_int(builder_, AppEncoding_Names[gameID_].Length, AppEncoding_Names[gameID_], cryptVersion_);
                }
                if (!preprocess(out size, out content, gameID_, bytes, inst.memoryStream_, encoding_, encrypt))
                {
                    // mem alloc failed
                    setError(ErrorCode_UNKNOWN, State_Error);
                    return false;
                }
            }

            // size is the prepared length after compression and encryption, not bytes.Length.
            inst.addHeader_int(builder_, ContextLength_Name.Length, ContextLength_Name, size);
            inst.addHeader(builder_, Connection_Name.Length, Connection_Name, Connection_Close.Length, Connection_Close);
            // Pinning keeps the buffer in place while the native call reads it. The handle is
            // freed right after, so the body sits at that address only for the duration of
            // buildRequest.
            GCHandle gch = GCHandle.Alloc(content, GCHandleType.Pinned);
            socket_ = inst.buildRequest(builder_, size, gch.AddrOfPinnedObject());
            gch.Free();
            // Cleared whether or not the build succeeded, so destroy never cancels a builder that
            // buildRequest has already taken.
            builder_ = InvalidID;

            if (socket_ == InvalidID)
            {
                // mem alloc failed
                setError(ErrorCode_UNKNOWN, State_Error);
                return false;
            }
            // The stopwatch starts only after a successful build, so the timeout counts from here.
            State = State_Connect;
            stopwatch_.Start();
            return true;
        }
        /// <summary>
        /// Bodiless variant: it adds no headers besides the Host header from the constructor, and
        /// it expects a raw response.
        /// </summary>
        public bool request()
        {
            encoding_ = Encoding.Raw;
            resetStatus();

            var inst = Context.Instance;
            socket_ = inst.buildRequest(builder_, 0, IntPtr.Zero);
            builder_ = InvalidID;

            if (socket_ == InvalidID)
            {
                // mem alloc failed
                setError(ErrorCode_UNKNOWN, State_Error);
                return false;
            }
            State = State_Connect;
            stopwatch_.Start();
            return true;
        }
        /// <summary>
        /// Polls the socket state for up to about 2 ms per call. Returns true while the request is
        /// in progress, and false once it has finished or failed.
        /// </summary>
        public bool update()
        {
            var inst = Context.Instance;
            var oldTime = stopwatch_.Elapsed;
            do
            {
                if (socket_ != InvalidID)
                {
                    // Once socket_ is cleared, the last stored state_ is reused, so a finished
                    // client keeps reporting the same state.
                    state_ = inst.getState(socket_);
                }
                switch (state_)
                {
                    case State_Connect:
                    case State_RequestWrite:
                    case State_ResponseRead:
                        // Abort is issued on every pass past the timeout until the library reports
                        // another state.
                        if (TimeOutInMSec <= stopwatch_.ElapsedMilliseconds)
                        {
                            // timeout
                            inst.abort(socket_);
                        }
                        break;
                    case State_Finish:
                        // complete to communicate
                        onCompleted();
                        return false;
                    case State_Clean:
                    case State_Close:
                        // do nothing
                        break;
                    case State_Error:
                        // network error
                        setError(inst.getLastError(socket_), State_Error);
                        return false;
                    default:
                        // invalid state
                        break;
                }

                var newTime = stopwatch_.Elapsed;
                var updateTime = newTime - oldTime;
                // Example: with the stopwatch at 5.0 ms on entry, passes continue until Elapsed
                // reaches 7.0 ms, and then the method returns true.
                if (UpdateMaxDurationInMilliSec <= updateTime.TotalMilliseconds)
                {
                    break;
                }
            } while (true);
            return true;
        }
        /// <summary>
        /// Collects the result in a fixed order: native error, HTTP status, size, copy into
        /// buffer_, optional decryption, then decoding into an owned buffer. Each failure ends with
        /// State_Error and the socket destroyed.
        /// </summary>
        private void onCompleted()
        {
            if (socket_ == InvalidID)
            {
                return;
            }
            var inst = Context.Instance;
            var lastError = inst.getLastError(socket_);
            if (lastError != ErrorCode_None)
            {
                errorCode_ = lastError;
                destroy();
                state_ = State_Error;
                return;
            }
            var httpStatus = inst.getStatus(socket_);
            // Only 2xx counts as success. For a 404, HttpStatus becomes 404 while ErrorCode stays
            // None, which tells a server status apart from a network error.
            if ((httpStatus < 200) || (300 <= httpStatus))
            {
                httpStatusCode_ = httpStatus;
                destroy();
                state_ = State_Error;
                return;
            }

            var receiveSize = inst.getResultSize(socket_);

            // buffer_ is grown to hold the whole result before it is pinned and filled.
            inst.resizeBuffer(receiveSize);
            GCHandle gch = GCHandle.Alloc(inst.buffer_, GCHandleType.Pinned);
            inst.getResult(socket_, ref httpStatusCode_, receiveSize, gch.AddrOfPinnedObject());
            gch.Free();

            if (0 < cryptVersion_)
            {
                // Decrypts buffer_ in place and replaces receiveSize with the length from
                // checkPadding. A negative value means the size was not a multiple of 16 or the
                // padding check failed.
                receiveSize = descrypt(gameID_, receiveSize, inst.buffer_);
                if (receiveSize < 0)
                {
                    // crypt error
                    setError(ErrorCode_UNKNOWN, State_Error);
                    return;
                }
            }

            switch (encoding_)
            {
                case Encoding.Deflate:
                    using (MemoryStream receivedStream = new MemoryStream(inst.buffer_, 0, receiveSize))
                    {
                        receivedStream.ReadByte(); // header 2byte remove
                        receivedStream.ReadByte();
                        // leaveOpen true keeps receivedStream open after the inflater is disposed,
                        // so checkHash can still read its last four bytes.
                        using (DeflateStream deflateStream = new DeflateStream(receivedStream, CompressionMode.Decompress, true))
                        {
                            copyTo(out responseLength_, out response_, deflateStream);
                        }
                        // On a mismatch, response_ stays allocated and is freed with the client in
                        // dispose.
                        if (!checkHash(receivedStream, responseLength_, response_))
                        {
                            setError(ErrorCode_UNKNOWN, State_Error);
                            return;
                        }
                    }
                    break;
                case Encoding.GZip:
                    setError(ErrorCode_UNKNOWN, State_Error);
                    return;
                case Encoding.Raw:
                default:
                    // Raw responses are copied out of the shared buffer_ so they survive the next
                    // client's use of it.
                    responseLength_ = receiveSize;
                    response_ = inst.allocator_.allocate(responseLength_);
                    Array.Copy(inst.buffer_, response_, receiveSize);
                    break;
            }

            // state_ stays at State_Finish as read by update; destroy only releases the socket.
            setSuccess();
            destroy();
        }
        /// <summary>
        /// Releases each held handle once and clears it, so repeated calls do nothing more. With no
        /// Context the handles are only cleared, since nothing is left to release them with.
        /// </summary>
        private void destroy()
        {
            if (Context.Instance == null)
            {
                builder_ = InvalidID;
                socket_ = InvalidID;
                return;
            }
            var inst = Context.Instance;
            if (builder_ != InvalidID)
            {
                inst.cancelBuild(builder_);
                builder_ = InvalidID;
            }
            if (socket_ != InvalidID)
            {
                inst.destroy(socket_);
                socket_ = InvalidID;
            }
        }
        /// <summary>
        /// Runs before each build so an earlier outcome does not carry into the new request; state_
        /// is left for the caller to set.
        /// </summary>
        private void resetStatus()
        {
            errorCode_ = ErrorCode_None;
            httpStatusCode_ = InvalidID;
            stopwatch_.Reset();
        }
        /// <summary>
        /// Writes the body into the shared stream either unchanged or as a zlib-format stream: a
        /// two-byte header, deflate data and a big-endian Adler-32 of the uncompressed bytes. It
        /// then copies the result into buffer_, encrypting in place when asked. content is buffer_
        /// itself and length is the byte count to send. Returns false only when DeflateStream
        /// throws.
        /// </summary>
        private static bool preprocess(out int length, out byte[] content, int gameID, byte[] bytes, MemoryStream memoryStream, Encoding encoding, bool encrypt)
        {
            clearStream(memoryStream);

            switch (encoding)
            {
                case Encoding.Deflate:
                    {
                        uint adler32 = calcAdler32(bytes.LongLength, bytes);
                        // header
                        memoryStream.WriteByte(0b_0111_1000); // 16bit
                        memoryStream.WriteByte(0b_1001_1100); // FCHECK(5), FDICT(0), FLEVEL(default)
                                                              // body
                        if (bytes.Length <= MaxRawByteSize)
                        {
                            // A single stored block holds short bodies unchanged and is still
                            // valid deflate data.
                            deflateRawBlock(memoryStream, bytes, 0, bytes.Length);
                        }
                        else
                        {
                            // leaveOpen true keeps memoryStream usable for the footer, and
                            // disposing the DeflateStream here completes its output before the
                            // footer bytes follow.
                            using (DeflateStream deflateStream = new DeflateStream(memoryStream, CompressionMode.Compress, true))
                            {
                                try
                                {
                                    deflateStream.Write(bytes, 0, bytes.Length);
                                }
                                catch
                                {
                                    length = default;
                                    content = default;
                                    return false;
                                }
                            }
                        }
                        // footer
                        memoryStream.WriteByte((byte)((adler32 >> 24) & 0xFF)); // 32bit
                        memoryStream.WriteByte((byte)((adler32 >> 16) & 0xFF));
                        memoryStream.WriteByte((byte)((adler32 >> 8) & 0xFF));
                        memoryStream.WriteByte((byte)((adler32 >> 0) & 0xFF));
                    }
                    break;
                case Encoding.GZip:
                    break;
                case Encoding.Raw:
                default:
                    memoryStream.Write(bytes, 0, bytes.Length);
                    break;
            }

            var inst = Context.Instance;
            if (encrypt)
            {
                // crypt
                memoryStream.Position = 0;
                int inSize = (int)memoryStream.Length;
                int outSize = Cryptography.calcEncryptedSize(inSize);
                inst.resizeBuffer(outSize);
                content = inst.buffer_;
                memoryStream.Read(content, 0, outSize);
                Cryptography.padding(inSize, content);
                // Input and output are the same buffer, so encryption happens in place.
                Cryptography.Instance.encrypt(gameID, outSize, content, outSize, content);
                length = outSize;
            }
            else
            {
                // set to stream
                length = (int)memoryStream.Length;
                // buffer_ is grown before reading, since the prepared body can exceed its current
                // length.
                inst.resizeBuffer(length);
                memoryStream.Position = 0;
                content = inst.buffer_;
                memoryStream.Read(content, 0, length);
            }

            checkAES(gameID, length, content);

            return true;
        }
        /// <summary>
        /// Records the error, stops the timer and releases the native handles before setting the
        /// state, so a caller seeing State_Error has nothing left to release.
        /// </summary>
        private void setError(int errorCode, int state)
        {
            errorCode_ = errorCode;
            stopwatch_.Stop();
            destroy();
            State = state;
        }
        private void setSuccess()
        {
            // ok success
            errorCode_ = ErrorCode_None;
            stopwatch_.Stop();
        }
        /// <summary>
        /// Rewinds and truncates so a reused stream carries no bytes from an earlier request.
        /// </summary>
        private static void clearStream(Stream stream)
        {
            stream.Position = 0;
            stream.SetLength(0);
        }
        /// <summary>
        /// Drains inStream in temporary_-sized chunks into the shared stream, then copies the total
        /// into an allocator buffer requested for outSize bytes. Example: 2500 inflated bytes are
        /// read as 1024, 1024 and 452, and a read of 0 ends the loop.
        /// </summary>
        private void copyTo(out int outSize, out byte[] outBuffer, Stream inStream)
        {
            var inst = Context.Instance;
            MemoryStream memoryStream = inst.memoryStream_;
            clearStream(memoryStream);
            byte[] temporary = inst.temporary_;
            for (; ; )
            {
                int size = inStream.Read(temporary, 0, temporary.Length);
                if (size <= 0)
                {
                    break;
                }
                memoryStream.Write(temporary, 0, size);
            }
            outSize = (int)memoryStream.Length;
            // 不要なコピーはしたくないので直接allocatorから確保したメモリがほしい！
            outBuffer = inst.allocator_.allocate(outSize);
            memoryStream.Position = 0;
            memoryStream.Read(outBuffer, 0, outSize);
            memoryStream.Position = 0;
            // A DeflateStream cannot seek, so only seekable sources are rewound.
            if (inStream.CanSeek)
            {
                inStream.Position = 0;
            }
        }
        /// <summary>
        /// Requires whole 16-byte blocks: a size of 48 passes, while 50 returns InvalidID. Decrypts
        /// in place and returns the result of checkPadding as the new length.
        /// </summary>
        private static int descrypt(int gameID, int size, byte[] inBuffer)
        {
            if (0 != (size & 0xF))
            {
                return InvalidID;
            }
            Cryptography inst = Cryptography.Instance;
            inst.decrypt(gameID, size, inBuffer, size, inBuffer);
            return inst.checkPadding(size, inBuffer);
        }

        // these methods are little endian
        private static void write(Stream stream, ushort x)
        {
            stream.WriteByte((byte)((x >> 0) & 0xFF));
            stream.WriteByte((byte)((x >> 8) & 0xFF));
        }
        /// <summary>
        /// Writes one final stored deflate block: header byte 1, then LEN and its one's complement
        /// NLEN, then the raw bytes. For 5 bytes that is 01, 05 00, FA FF and the data. size must
        /// fit in 16 bits, which MaxRawByteSize ensures here.
        /// </summary>
        private static void deflateRawBlock(Stream stream, byte[] buffer, int offset, int size)
        {
            byte control = DEFLATE_BLOCK_TYPE_NOCOMPRESSION | DEFLATE_BLOCK_END_FLAG;
            ushort length = (ushort)size;
            ushort inv_length = (ushort)(~length);
            stream.WriteByte(control);
            write(stream, length);
            write(stream, inv_length);
            stream.Write(buffer, offset, size);
        }
        /// <summary>
        /// Adler-32 over the first length bytes. digest1 is 1 plus the sum of the bytes, and
        /// digest2 is the sum of the running digest1 values, both modulo 65521. For the single byte
        /// 0x61 both become 0x62, giving 0x00620062.
        /// </summary>
        private static uint calcAdler32(long length, byte[] buffer)
        {
            uint digest1 = 1;
            uint digest2 = 0;
            unchecked
            {
                const uint MOD_ADLER = 65521u;
                for (long n = 0; n < length; n++)
                {
                    uint value = buffer[n];
                    digest1 = (digest1 + value) % MOD_ADLER;
                    digest2 = (digest2 + digest1) % MOD_ADLER;
                }
                return (digest2 << 16) + digest1;
            }
        }
        /// <summary>
        /// Reads the last four bytes of the received stream as a big-endian Adler-32 and compares
        /// it with the digest of the inflated data. A stream shorter than four bytes fails.
        /// </summary>
        private static bool checkHash(Stream received, int decompressedLength, byte[] decompressed)
        {
            if (received.Length < 4)
            {
                return false;
            }
            received.Seek(-4, SeekOrigin.End);
            uint adler32 = 0;
            adler32 = ((uint)((byte)(received.ReadByte()) << 24));
            adler32 |= ((uint)((byte)(received.ReadByte()) << 16));
            adler32 |= ((uint)((byte)(received.ReadByte()) << 8));
            adler32 |= ((uint)((byte)(received.ReadByte()) << 0));
            uint digest = calcAdler32(decompressedLength, decompressed);
            return (digest == adler32);
        }

        [Conditional("UNITY_EDITOR"), Conditional("APP_DEBUG")]
        private static void checkAES(int gameID, int length, byte[] bytes)
        {
        }
        /// <summary>
        /// Takes the first IPv4 address from the lookup and packs its four bytes with BitConverter
        /// in this machine's byte order. Returns 0 when the lookup throws or finds no IPv4 address,
        /// and Create treats 0 as failure.
        /// </summary>
        private static uint resolveIp(string host)
        {
            uint ipv4 = 0;
            try
            {
                var entry = Dns.GetHostEntry(host);
                foreach (var address in entry.AddressList)
                {
                    if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        ipv4 = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
                        break;
                    }
                }
            }
            catch
            {
            }
            return ipv4;
        }
    }
}
