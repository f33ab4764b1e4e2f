// Stand-in for AMDaemon.AppImage: the version of the installed program image.
namespace AMDaemon
{
    public struct Version
    {
        public Version(uint major, uint minor, uint patch)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
        }

        public uint Major { get; private set; }

        public uint Minor { get; private set; }

        public uint Patch { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}.{1:00}.{2:00}", Major, Minor, Patch);
        }
    }

    public static class AppImage
    {
        public static Version CurrentVersion { get { return new Version(1, 0, 0); } }
    }
}
