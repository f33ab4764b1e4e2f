/*
 * Binds the native libhttp plugin through P/Invoke and names the int codes its calls use.
 * HTTP_Initialize returns the IntPtr context that every later call takes except the two allocation
 * counters, and HTTP_terminate receives that context at the end. HTTP_createTCP or HTTP_createTLS
 * yields an int handle, which each per-request call takes after the context.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CardMaker.Common
{
    public static class LibHTTP
    {
        public const int InvalidID = -1;

        /// <summary>
        /// The HttpMethod_ codes run from 0 to 3 for the int method parameter of the create calls.
        /// </summary>
        public const int HttpMethod_Unknown = 0;

        public const int HttpMethod_GET = 1;

        public const int HttpMethod_HEAD = 2;

        public const int HttpMethod_POST = 3;

        /// <summary>
        /// The State_ codes run from 0 to 6, matching the int state read by HTTP_getState and
        /// written by HTTP_setState.
        /// </summary>
        public const int State_Connect = 0;

        public const int State_RequestWrite = 1;

        public const int State_ResponseRead = 2;

        public const int State_Finish = 3;

        public const int State_Clean = 4;

        public const int State_Close = 5;

        public const int State_Error = 6;

        public const int ErrorCode_None = 0;

        public const int ErrorCode_ETIMEDOUT = 10060;

        public const int ErrorCode_ABORTED_BY_USER = 90000;

        public const int ErrorCode_UNKNOWN = 90001;

        public const int ErrorCode_CORRUPTED = 90002;

        /// <summary>
        /// The DllImport attributes repeat the literal rather than reading this constant, so both
        /// must change together.
        /// </summary>
        public const string PluginName = "libhttp";

        [DllImport("libhttp")]
        public static extern IntPtr HTTP_Initialize(int importCerts);

        [DllImport("libhttp")]
        public static extern void HTTP_terminate(IntPtr context);

        /// <summary>
        /// CharSet.Unicode marshals path as UTF-16, and its length travels as a separate int, so
        /// the two must agree.
        /// </summary>
        [DllImport("libhttp", CharSet = CharSet.Unicode)]
        public static extern int HTTP_createTCP(IntPtr context, uint ipv4, ushort port, int method, int pathLength,
            string path);

        /// <summary>
        /// Like HTTP_createTCP, but with a host string and its length placed before the method.
        /// </summary>
        [DllImport("libhttp", CharSet = CharSet.Unicode)]
        public static extern int HTTP_createTLS(IntPtr context, uint ipv4, ushort port, int hostLength, string host,
            int method, int pathLength, string path);

        [DllImport("libhttp")]
        public static extern void HTTP_cancelBuild(IntPtr context, int handle);

        [DllImport("libhttp")]
        public static extern void HTTP_destroy(IntPtr context, int handle);

        [DllImport("libhttp")]
        public static extern int HTTP_procSocket(IntPtr context, int handle);

        [DllImport("libhttp")]
        public static extern int HTTP_getState(IntPtr context, int handle);

        [DllImport("libhttp")]
        public static extern void HTTP_setState(IntPtr context, int handle, int state);

        [DllImport("libhttp")]
        public static extern int HTTP_getLastError(IntPtr context, int handle);

        [DllImport("libhttp")]
        public static extern int HTTP_getStatus(IntPtr context, int handle);

        [DllImport("libhttp")]
        public static extern int HTTP_getResultSize(IntPtr context, int handle);

        /// <summary>
        /// data is a raw pointer that the marshaller neither allocates nor pins, so the caller must
        /// supply at least size bytes, for example a buffer sized by HTTP_getResultSize; httpStatus
        /// comes back by ref.
        /// </summary>
        [DllImport("libhttp", CharSet = CharSet.Unicode)]
        public static extern void HTTP_getResult(IntPtr context, int handle, ref int httpStatus, int size, IntPtr data);

        [DllImport("libhttp", CharSet = CharSet.Unicode)]
        public static extern int HTTP_existField(IntPtr context, int handle, int keyLength, string key);

        /// <summary>
        /// The StringBuilder is the buffer that the native side writes the value into, so its
        /// capacity should cover valueLength characters.
        /// </summary>
        [DllImport("libhttp", CharSet = CharSet.Unicode)]
        public static extern int HTTP_getField(IntPtr context, int handle, int keyLength, string key, int valueLength,
            StringBuilder value);

        [DllImport("libhttp")]
        public static extern void HTTP_abort(IntPtr context, int handle);

        [DllImport("libhttp", CharSet = CharSet.Unicode)]
        public static extern void HTTP_addHeader(IntPtr context, int handle, int keyLength, string key, int valueLength,
            string value);

        [DllImport("libhttp", CharSet = CharSet.Unicode)]
        public static extern void HTTP_addHeader_int(IntPtr context, int handle, int keyLength, string key, int value);

        /// <summary>
        /// As with HTTP_getResult, data must point to size bytes that stay valid for the call.
        /// </summary>
        [DllImport("libhttp")]
        public static extern int HTTP_buildRequest(IntPtr context, int handle, int size, IntPtr data);

        /// <summary>
        /// Unlike the other calls, the version outputs come first here and the context third.
        /// </summary>
        [DllImport("libhttp")]
        public static extern void HTTP_getTLS_Version(ref int major, ref int minor, IntPtr context,
            int handle);

        [DllImport("libhttp")]
        public static extern ulong HTTP_getTotalAllocated();

        [DllImport("libhttp")]
        public static extern ulong HTTP_getTotalFreed();
    }
}
