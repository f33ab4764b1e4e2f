/*
 * Wraps HttpWebRequest in a poll-driven asynchronous HTTP client for Unity. create builds a
 * request for a URI, one of the request overloads starts it, and the caller polls IsDone before
 * reading Text, Bytes or Error. A body is written through BeginGetRequestStream in
 * requestCallback, which then starts BeginGetResponse. responseCallback and readCallback pull the
 * reply in BufferSize chunks into a temporary stream and copy it into memoryStream_ when the
 * stream ends. A thread-pool wait on the response handle aborts the request after TimeOutInMSec.
 * State, error text and buffers are shared between the caller's thread and the callback threads,
 * and both setError and setSuccess end in State.Done.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine;

namespace CardMaker.Common {
	public class UniHttp {
		/// <summary>
		/// 10 * 1000 milliseconds is ten seconds; request() passes it as the timeout of the
		/// thread-pool wait.
		/// </summary>
		public const int DefaultTimeout = 10 * 1000;            // Default Timeout.
		public const int BufferSize     = 1024;                 // read&write to buffer size.

		public        int TimeOutInMSec { get { return timeoutMSec_; } set { timeoutMSec_ = value; } }
		public string Error   { get { return error_; } }                // Error string.
		/// <summary>
		/// True after failure as well as success, so an empty Error is what tells them apart.
		/// </summary>
		public bool    IsDone  { get { return (State.Done == state_); } }   // done.

		public const string   GET         = "GET";                 // Method.
		public const string   POST        = "POST";                // Method.
		public const string   UserAgent   = "UniHttp";             // user agent name.

		public enum State {
			Init    = 0,
			Ready    ,
			Request  ,
			Process  ,
			Done     ,
			Error    ,
		};

		int timeoutMSec_ = DefaultTimeout;

		HttpWebRequest              request_;           // WebRequest.
		HttpWebResponse             response_;          // WebResponse.
		System.Threading.WaitHandle         waitHandle_;
		System.Threading.RegisteredWaitHandle   timeoutWaitHandle_;
		System.IO.Stream                responseStream_;

		/// <summary>
		/// NoCacheNoStore is applied to every request built by create(), so responses bypass the
		/// cache.
		/// </summary>
		System.Net.Cache.RequestCachePolicy    cachePolicy_    = new System.Net.Cache.RequestCachePolicy( System.Net.Cache.RequestCacheLevel.NoCacheNoStore );

		/// <summary>
		/// Read chunks gather here until the response ends; only then are they copied into
		/// memoryStream_, which Text, Bytes and getResponse expose.
		/// </summary>
		System.IO.MemoryStream  temporaryStream_    = new System.IO.MemoryStream( BufferSize );
		System.IO.MemoryStream  memoryStream_       = new System.IO.MemoryStream( BufferSize );

		/// <summary>
		/// Shared by readCallback and copyToMemoryStream; the copy runs only after the last read
		/// has returned zero.
		/// </summary>
		byte[]  buffer_      = new byte[BufferSize];
		/// <summary>
		/// Holds the body between writeToRequest and requestCallback, which clears it in its
		/// finally block.
		/// </summary>
		byte[]  bytes_;

		string  error_       = string.Empty;

		State   state_;

		public MemoryStream getResponse(){
			return memoryStream_;
		}

		public string Text  {
			get {
				if( IsDone == false ){ return string.Empty; }
				byte[] bytes = memoryStream_.ToArray();
				return (null != bytes)?System.Text.Encoding.UTF8.GetString( bytes ):string.Empty;
			}
		}

		public byte[]  Bytes  {
			get {
				// ToArray returns a fresh copy, so changing the result does not touch the stored
				// response.
				if( IsDone == false ){ return null; }
				return memoryStream_.ToArray();
			}
		}

		//==============================================================
		// Create interface.
		//==============================================================

		public static UniHttp Create( string uri ){
			// If create fails the instance is still returned, with Error set and the state left at
			// Init, so IsDone stays false; check Error after Create.
			var inst = new UniHttp();
			inst.create( uri );
			return inst;
		}

		//==============================================================
		// Dispose interface.
		//==============================================================

		public void dispose(){
			// The streams are disposed here, so the instance cannot be reused afterwards.
			releaseTimeoutWaitHandle();
			destroyRequest();
			destroyReponse();
			temporaryStream_.Dispose();
			memoryStream_.Dispose();
		}

		//==============================================================
		// Main interface.
		//==============================================================

		// create.
		public bool create( string uri ){
			// Calling create again aborts any earlier request and closes its response before the
			// new one is built.
			destroyRequest();
			destroyReponse();
			resetStatus();
			state_  = State.Init;

			try {
				// For a non-HTTP scheme the cast gives null, the next line throws
				// NullReferenceException, and the catch returns false with the exception text in
				// Error.
				request_    = WebRequest.Create( uri ) as HttpWebRequest;
				request_.CachePolicy = cachePolicy_;
				state_      = State.Ready;
				return true;

			} catch( System.Exception e ){
				error_      = e.ToString();
				return false;
			}
		}

		// set proxy.
		public void setProxy( string uri, int port = 80 ){
			// Needs a successful create first, because it writes to request_.
			var proxy = new WebProxy( uri, port );
			proxy.BypassProxyOnLocal = true;
			request_.Proxy = proxy;
		}

		// request ( GET, DELETE )
		public bool request( string method = GET ){
			request_.Method     = method;
			request_.UserAgent  = UserAgent;
			resetStatus();

			try {
				request_.ContentLength  = 0;
				return request();

			} catch( WebException e ){
				setError( e.Message );
				return false;

			} catch( System.Exception e ){
				setError( e.Message );
				return false;
			}
		}

		// request ( PUT, POST )
		public bool request( byte[] bytes, string method = POST ){
			request_.Method     = method;
			request_.UserAgent  = UserAgent;
			resetStatus();

			try {
				// With a non-empty body this returns true in State.Request before anything is
				// sent; the response is started later by requestCallback. A null or empty body
				// goes straight to request() as for GET.
				if( null != bytes && 0 < bytes.Length ){
					writeToRequest( bytes );
					state_  = State.Request;
					return true;
				} else {
					request_.ContentLength  = 0;
					return request();
				}

			} catch( WebException e ){
				setError( e.Message );
				return false;

			} catch( System.Exception e ){
				setError( e.Message );
				return false;
			}
		}

		// request ( PUT, POST ) with WWWForm.
		public bool request( WWWForm form, string method = POST ){
			request_.Method     = method;
			request_.UserAgent  = UserAgent;

			var headers = form.headers;
			// Taking Content-Type from the form keeps any multipart boundary that form.data was
			// encoded with.
			request_.ContentType    = headers["Content-Type"];

			var bytes   = form.data;
			resetStatus();

			try {
				if( null != bytes && 0 < bytes.Length ){
					writeToRequest( bytes );
					state_  = State.Request;
					return true;
				} else {
					request_.ContentLength  = 0;
					return request();
				}

			} catch( WebException e ){
				setError( e.Message );
				return false;

			} catch( System.Exception e ){
				setError( e.Message );
				return false;
			}
		}

		bool request(){
			try {
				// the internal buffer is empty.
				memoryStream_.SetLength( 0 );

				releaseTimeoutWaitHandle();
				var result = request_.BeginGetResponse( new System.AsyncCallback( UniHttp.responseCallback), this );
				waitHandle_ = result.AsyncWaitHandle;
				// executeOnlyOnce is true; timeoutCallback fires once, either when the response
				// completes (timedout false) or, with the default, after 10000 ms with no
				// response.
				timeoutWaitHandle_  = ThreadPool.RegisterWaitForSingleObject( waitHandle_, new WaitOrTimerCallback( UniHttp.timeoutCallback ), this, timeoutMSec_, true );
				state_  = State.Process;
				return true;

			} catch( WebException e ){
				setError( e.Message );
				return false;

			} catch( System.Exception e ){
				setError( e.Message );
				return false;
			}
		}

		void destroyRequest(){
			if( null != request_ ){
				request_.Abort();
				request_    = null;
			}
			bytes_  = null;
		}

		void destroyReponse(){
			if( null != responseStream_ ){
				responseStream_.Dispose();
				responseStream_ = null;
			}
			if( null != response_ ){
				response_.Close();
				response_   = null;
			}
		}

		void resetStatus(){
			error_      = string.Empty;
		}

		void releaseTimeoutWaitHandle(){
			if( null != timeoutWaitHandle_ ){
				if( null != waitHandle_ ){
					timeoutWaitHandle_.Unregister( waitHandle_ );
				}
				timeoutWaitHandle_  = null;
			}
			if( null != waitHandle_ ){
				// The wait is unregistered above before this handle is closed.
				waitHandle_.Close();
				waitHandle_ = null;
			}
		}

		// Timeout.
		static void timeoutCallback( object state, bool timedout ) {
			// Completion signals arrive with timedout false and are ignored, so only an expired
			// wait aborts the request.
			if( true != timedout ){
				return;
			}

			var inst    = state as UniHttp;

			if( null == inst.request_ ){
				// setError turns the empty message into "Unknown error".
				inst.setError( string.Empty );
			} else {
				// setError marks the state Done before Abort, so responseCallback returns on its
				// Done check and Error stays "Timeout".
				inst.setError( "Timeout" );
				inst.request_.Abort();
			}
		}

		// Error.
		void setError( string error ){
			// A finished failed request therefore always has a non-empty Error.
			error_      = ( string.IsNullOrEmpty( error ) )? "Unknown error" : error;
			releaseTimeoutWaitHandle();
			destroyReponse();
			state_      = State.Done;
		}

		// Success.
		void setSuccess(){
			error_      = string.Empty;
			destroyReponse();
			state_      = State.Done;
		}

		//==============================================================
		// WebRequest.
		//==============================================================
		static void requestCallback( System.IAsyncResult asynchronousResult ) {
			var inst    = asynchronousResult.AsyncState as UniHttp;
			System.IO.Stream stream = null;

			try {
				HttpWebRequest  request = inst.request_;
				// Runs on a pool thread; after the body is written, request() starts the response
				// and the timeout, so the timeout does not cover the upload.
				stream  = request.EndGetRequestStream( asynchronousResult );
				stream.Write( inst.bytes_, 0, inst.bytes_.Length );
				inst.request();

			} catch( WebException e ){
				inst.setError( e.Message );

			} catch( System.Exception e ){
				inst.setError( e.Message );

			} finally {
				inst.bytes_ = null;
				if( null != stream ){
					stream.Close();
				}
			}
		}

		//==============================================================
		// WebResponse.
		//==============================================================
		static void responseCallback( System.IAsyncResult asynchronousResult ) {
			var inst    = asynchronousResult.AsyncState as UniHttp;
			// Drops a callback that arrives after a timeout or error has already finished the
			// request.
			if( State.Done == inst.state_ ){ return; }

			try {
				HttpWebRequest  request = inst.request_;
				inst.response_  = request.EndGetResponse( asynchronousResult ) as HttpWebResponse;

				inst.responseStream_    = inst.response_.GetResponseStream() ;
				inst.temporaryStream_.SetLength( 0 );

				// Reads up to BufferSize bytes; readCallback chains each further read.
				inst.responseStream_.BeginRead( inst.buffer_, 0, BufferSize, new System.AsyncCallback( readCallback ), inst );

			} catch( WebException e ){
				inst.setError( e.Message );

			} catch( System.Exception e ){
				inst.setError( e.Message );
			}
		}

		static void readCallback( System.IAsyncResult asynchronousResult ) {
			var inst    = asynchronousResult.AsyncState as UniHttp;
			if( State.Done == inst.state_ ){ return; }

			try {
				System.IO.Stream  stream    = inst.responseStream_;
				int readSize    = stream.EndRead( asynchronousResult );

				// A 2500-byte body needs at least three reads of at most 1024 bytes before the
				// zero-byte read that ends the loop.
				if( 0 < readSize ){

					// read to temporary.
					//  wait until the response is complete.
					inst.temporaryStream_.Write( inst.buffer_, 0, readSize );
					stream.BeginRead( inst.buffer_, 0, BufferSize, new System.AsyncCallback( readCallback ), inst );

				} else if( asynchronousResult.IsCompleted ){

					// copy from temporary to internal buffer.
					inst.copyToMemoryStream();
					inst.setSuccess();
				}

			} catch( WebException e ){
				inst.setError( e.Message );

			} catch( System.Exception e ){
				inst.setError( e.Message );
			}
		}

		void writeToRequest( byte[] bytes ){
			try {
				bytes_  = bytes;
				// If starting the upload throws, bytes_ is cleared and the exception is rethrown
				// to the calling overload, which records it with setError.
				request_.BeginGetRequestStream( new System.AsyncCallback( UniHttp.requestCallback), this );

			} catch {
				this.bytes_ = null;
				throw;
			}
		}

		void copyToMemoryStream(){
			memoryStream_.SetLength( 0 );
			temporaryStream_.Seek( 0, System.IO.SeekOrigin.Begin );

			for(;;){
				int readSize    = temporaryStream_.Read( buffer_, 0, BufferSize );
				if( 0 >= readSize ){
					break;
				}
				memoryStream_.Write( buffer_, 0, readSize );
			}
			temporaryStream_.SetLength( 0 );
			// Rewound so a reader of getResponse starts at the first byte.
			memoryStream_.Seek( 0, System.IO.SeekOrigin.Begin );
		}

	}
}
