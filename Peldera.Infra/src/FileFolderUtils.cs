using System.IO;

namespace Peldera.Infra
{
    public static class FileFolderUtils
    {
        /// <summary>
        /// True when a file named <paramref name="fileName"/> lies in the folder of <paramref name="filePath"/>.
        /// </summary>
        public static bool DoesFileExistInSameFolder(this string filePath, string fileName)
        {
            return File.Exists(Path.Combine(Path.GetDirectoryName(filePath) ?? string.Empty, fileName));
        }
    }
}
