/*
 * Splits a server URI string into host, port, host:port and path for later requests. The raw
 * string is always kept. The other fields are filled only when the string parses as an absolute
 * URI and its host resolves through DNS; otherwise they keep their defaults of null strings and
 * port 0.
 */
using System;
using System.Net;

using UnityEngine;

using CardMaker.Common;

namespace CardMaker.Common.Operation
{
public struct Uri
{
    public string serverUri_;
    public UInt16 port_;
    public string host_;
    public string hostPort_;
    public string path_;

    public static Uri resolve(string serverUri)
    {
        Uri uri = new Uri();

        uri.serverUri_ = serverUri;

        if (!System.Uri.TryCreate(serverUri, UriKind.Absolute, out System.Uri localUri))
        {
            return uri;
        }

        try
        {
            IPHostEntry hostEntry = Dns.GetHostEntry(localUri.Host);

            uri.port_ = (0 < localUri.Port ? (UInt16)localUri.Port : (UInt16)80);
            uri.host_ = localUri.Host;
            uri.hostPort_ = string.Format("{0}:{1}", uri.host_, uri.port_);
            uri.path_ = localUri.PathAndQuery;
            if (string.IsNullOrEmpty(uri.path_))
            {
                uri.path_ = "/";
            }
        }
        catch
        {
            // do nothing
        }

        return uri;
    }
}
}
