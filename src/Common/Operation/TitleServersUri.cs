/*
 * Holds three title server addresses as strings, each null in a default struct.
 */
namespace CardMaker.Common.Operation
{
    public struct TitleServersUri
    {
        public string ongekiServerUri;

        public string chunithmServerUri;

        public string maimaiServerUri;
    }
}
