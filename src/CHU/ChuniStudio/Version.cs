/*
 * Holds a three-part version number that starts at 0.0.0 and converts to Common.Version by casting
 * each part to uint.
 */
namespace CardMaker.CHU.ChuniStudio
{
    // バージョンデータ
    public class Version
    {
        // コンストラクタ。
        public Version()
        {
            major = 0;
            minor = 0;
            release = 0;
        }

        // メジャーバージョンを取得する。
        public int major { get; private set; }

        // マイナーバージョンを取得する。
        public int minor { get; private set; }

        // リリースバージョンを取得する。
        public int release { get; private set; }

        // 本体で使うテキストバージョン型に変換する。
        public Common.Version ToCommonVersion()
        {
            // Under the default unchecked conversion a negative part wraps around, so -1 becomes
            // 4294967295.
            return new Common.Version((uint)major, (uint)minor, (uint)release);
        }
    }
}
