using System;
using System.Collections.Generic;
using System.IO;

namespace CardMaker.Common.AM
{
    /// <summary>
    /// The option images delivered to the cabinet (the A### folders of the option directory), for
    /// the game system information pages of test mode.
    /// </summary>
    public class Delivery
    {
        public const int OptionsPerPage = 10;

        public class OptionImageInfo
        {
            public string Name;
            public DateTime CreationTime;
        }

        List<OptionImageInfo> options_ = new List<OptionImageInfo>();

        public Delivery()
        {
            try
            {
                if (Directory.Exists(CommonStatic.OptionDirectory))
                {
                    DirectoryInfo[] dirs = new DirectoryInfo(CommonStatic.OptionDirectory).GetDirectories("A???", SearchOption.TopDirectoryOnly);
                    Array.Sort(dirs, (a, b) => string.CompareOrdinal(a.Name, b.Name));
                    foreach (DirectoryInfo dir in dirs)
                    {
                        options_.Add(new OptionImageInfo { Name = dir.Name, CreationTime = dir.CreationTime });
                    }
                }
            }
            catch
            {
            }
        }

        public void execute()
        {
        }

        public void terminate()
        {
        }

        public int TestModeOptionPageCount
        {
            get { return (options_.Count + OptionsPerPage - 1) / OptionsPerPage; }
        }

        /// <summary>
        /// The options of a page (0 first); null past the last page.
        /// </summary>
        public List<OptionImageInfo> getTestModeOptionImageInfo(int page)
        {
            if (page < 0 || TestModeOptionPageCount <= page)
            {
                return null;
            }
            int start = page * OptionsPerPage;
            return options_.GetRange(start, Math.Min(OptionsPerPage, options_.Count - start));
        }
    }
}
