using System.IO;
using System.IO.Compression;
using System.Text;

namespace Evtenix.QuibleSphere
{
    /// <summary>
    /// The compressed form of exported levels and replays (UTF-8 text, gzip), and file names.
    /// </summary>
    public static class FileUtil
    {
        public static byte[] ZipString(string text)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    zip.Write(bytes, 0, bytes.Length);
                }

                return output.ToArray();
            }
        }

        /// <summary>
        /// Data that is not in the compressed form throws InvalidDataException.
        /// </summary>
        public static string UnZipString(byte[] data)
        {
            using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(zip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The name without the characters a file name may not hold.
        /// </summary>
        public static string RemoveInvalidFileCharacters(string name)
        {
            StringBuilder result = new StringBuilder(name.Length);
            char[] invalid = Path.GetInvalidFileNameChars();

            foreach (char c in name)
            {
                if (System.Array.IndexOf(invalid, c) < 0 && c != '\\' && c != ':' && c != '*' && c != '?' && c != '"' && c != '<' && c != '>' && c != '|')
                    result.Append(c);
            }

            return result.ToString();
        }
    }
}
