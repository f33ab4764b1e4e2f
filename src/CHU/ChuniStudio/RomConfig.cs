/*
 * Holds the ROM configuration: project name, version, output directory and IP mask, which start as
 * empty strings and a zeroed Version. As an IIdentify it reports the fixed ID 0, and IsInvalid
 * returns false.
 */
using CardMaker.CHU.ChuniStudio.Serialize;
using CardMaker.Common;
using System;


namespace CardMaker.CHU.ChuniStudio
{
    // Romコンフィグデータ
    public class RomConfig : IIdentify
    {
        public RomConfig()
        {
            projectName = string.Empty;
            version = new Version();
            optDir = string.Empty;
            ipMask = string.Empty;
        }

        // プロジェクト名
        public string projectName { get; private set; }

        // バージョン
        public Version version { get; private set; }

        // 出力先ディレクトリ。
        public string optDir { get; private set; }

        // IPアドレス。
        public string ipMask { get; private set; }

        // IDを取得する。
        public int GetID()
        {
            return 0;
        }

        // 無効かどうかを判定する。
        public bool IsInvalid()
        {
            return false;
        }
    }
}
