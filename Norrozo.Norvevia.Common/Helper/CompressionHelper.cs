/*
 * Converts text to GZip-compressed Base64 and back; GZipDecompress reverses GZipCompress, and both
 * use UTF-8.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Norrozo.Norvevia.Common.Helper
{
    public static class CompressionHelper
    {
        public static string GZipCompress(string text)
        {
            // A null text throws ArgumentNullException here, before any stream is created.
            byte[] rawInput = Encoding.UTF8.GetBytes(text);
            using (var memoryStream = new MemoryStream())
            {
                // Disposing the GZip stream writes its final block and trailer, so it has to close
                // before the buffer is read.
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress))
                {
                    gZipStream.Write(rawInput, 0, rawInput.Length);
                }
                // ToArray still works on the closed MemoryStream and returns all compressed bytes.
                return System.Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        public static string GZipDecompress(string compressed)
        {
            // Throws FormatException for input that is not Base64 and InvalidDataException for
            // bytes that are not GZip.
            using (var memoryStream = new MemoryStream(System.Convert.FromBase64String(compressed)))
            {
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                {
                    // Without a byte-order mark the reader defaults to UTF-8, which matches
                    // GZipCompress, because it writes none.
                    using (var streamReader = new StreamReader(gZipStream))
                    {
                        return streamReader.ReadToEnd();
                    }
                }
            }
        }
    }
}
