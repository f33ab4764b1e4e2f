/*
 * Groups the per-title server Uris with a GameSetting and an update flag; unlike the strings in
 * TitleServersUri, the Uri fields default to null.
 */
using System;

namespace CardMaker.Common.Operation
{
    public struct OperationData
    {
        public Uri commonServerUri_;

        public Uri ongekiServerUri_;

        public Uri chunithmServerUri_;

        public Uri maimaiServerUri_;

        public GameSetting gameSetting_;

        public bool isUpdate_;
    }
}
