/*
 * Reads and writes whole text files as UTF-8. Writing adds no byte order mark and replaces any
 * existing file.
 */
using System.IO;
using System.Text;

namespace Utilities
{
    public static class FileUtils
    {
        public static string ReadFile(string path)
        {
            return File.ReadAllText(path, Encoding.UTF8);
        }

        public static void WriteInFile(string path, string text)
        {
            File.WriteAllText(path, text, new UTF8Encoding(false));
        }
    }
}
