/*
 * Compresses and decompresses whole byte arrays in memory with the gzip format, so the caller
 * handles only byte arrays and never a stream.
 */
using System.IO;
using System.IO.Compression;

namespace Zalnonex.Platform.Utilities
{
    public static class GZip
    {
        public static byte[] Compress(byte[] uncompressed)
        {
            using (MemoryStream memory = new MemoryStream()) {
                using (GZipStream zip = new GZipStream(memory, CompressionLevel.Optimal)) {
                    using (MemoryStream uncompressedStream = new MemoryStream(uncompressed)) {
                        uncompressedStream.CopyTo(zip);
                        zip.Flush();
                    }
                }
                // The GZipStream is disposed before this line, and disposing it writes the
                // remaining compressed data and the gzip footer. MemoryStream.ToArray still works
                // after the stream is closed, so the result is complete.
                return memory.ToArray();
            }
        }
    
        public static byte[] Decompress(byte[] compressed)
        {
            using (MemoryStream memory = new MemoryStream(compressed)) {
                using (MemoryStream uncompressed = new MemoryStream()) {
                    using (GZipStream zip = new GZipStream(memory, CompressionMode.Decompress)) {
                        zip.CopyTo(uncompressed);
                    }
                    // The GZipStream is disposed before the copy is returned.
                    return uncompressed.ToArray();
                }
            }
        }
    }
}
