// Stand-in for the NUnrar library: the one call TTUpdate makes, handed on to SharpCompress.
using System;
using NUnrar.Common;
using SharpCompress.Archives;
using SharpCompress.Common;

namespace NUnrar.Common
{
    [Flags]
    public enum ExtractOptions
    {
        None = 0,
        Overwrite = 1
    }
}

namespace NUnrar.Archive
{
    public static class RarArchive
    {
        public static void WriteToDirectory(string rarPath, string destDir, ExtractOptions options)
        {
            using (var archive = SharpCompress.Archives.Rar.RarArchive.OpenArchive(rarPath, null))
            {
                foreach (var entry in archive.Entries)
                {
                    if (entry.IsDirectory)
                        continue;
                    // Archive folders are always dropped and files land flat in destDir, whereas
                    // NUnrar keeps them under its ExtractFullPath option.
                    entry.WriteToDirectory(destDir, new ExtractionOptions
                    {
                        ExtractFullPath = false,
                        Overwrite = (options & ExtractOptions.Overwrite) != 0
                    });
                }
            }
        }
    }
}
