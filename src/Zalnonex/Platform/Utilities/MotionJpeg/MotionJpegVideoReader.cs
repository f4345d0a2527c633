/*
 * Builds a MotionJpegVideo from raw bytes. A RIFF AVI header leads Parse to walk the chunk tree
 * with ReadChunks, taking rate and size from the main header and each video chunk as a frame. Any
 * other data is scanned for JPEG start markers, and each image is cut out up to its end marker. A
 * frame size the container does not give is read from the first frame's JPEG header. The AVI
 * numbers are read little-endian and the JPEG ones big-endian.
 */
using System;
using System.Text;

namespace Zalnonex.Platform.Utilities.MotionJpeg
{
    /// <summary>
    /// Reads a motion JPEG file: an AVI whose video chunks are JPEG images, or a plain stream of JPEG images.
    /// </summary>
    public static class MotionJpegVideoReader
    {
        // A plain stream has no header that gives its rate.
        public const float DEFAULT_FRAME_RATE = 30f;

        public static MotionJpegVideo Parse(byte[] data)
        {
            var video = new MotionJpegVideo { frameRate = DEFAULT_FRAME_RATE };
            if (data.Length >= 12 && FourCC(data, 0) == "RIFF" && FourCC(data, 8) == "AVI ")
            {
                // The RIFF size counts the bytes after its 8-byte header, so a size of 1000 ends
                // at 1008, clipped to the data length; the chunks begin after the 4-byte form type
                // at 12.
                ReadChunks(data, 12, Math.Min(data.Length, 8 + (int)UInt32(data, 4)), video);
            }
            else
            {
                int start = 0;
                // Scanning resumes after each image; an image with no end marker ends at
                // data.Length, which stops the loop.
                while ((start = FindStartOfImage(data, start)) >= 0)
                {
                    int end = FindEndOfImage(data, start);
                    video.frames.Add(Slice(data, start, end));
                    start = end;
                }
            }
            if (video.frameCount == 0)
            {
                throw new FormatException("No JPEG frames in the motion JPEG data.");
            }
            // Plain streams, and AVIs without a main header, leave the size at 0 until this point.
            if (video.width == 0 || video.height == 0)
            {
                ReadJpegSize(video.frames[0], video);
            }
            return video;
        }

        // RIFF chunks: id, size, data padded to an even length. LIST chunks hold more chunks after their type.
        private static void ReadChunks(byte[] data, int position, int end, MotionJpegVideo video)
        {
            while (position + 8 <= end)
            {
                string id = FourCC(data, position);
                int size = (int)UInt32(data, position + 4);
                int body = position + 8;
                // The body end is clipped so that an oversized chunk cannot read past its parent.
                int bodyEnd = Math.Min(end, body + size);
                if (id == "LIST")
                {
                    // The first 4 bytes of a LIST body are its type, so the nested chunks start
                    // after them.
                    ReadChunks(data, body + 4, bodyEnd, video);
                }
                else if (id == "avih" && size >= 40)
                {
                    // The first field is the time per frame in microseconds: 40000 gives 25 frames
                    // a second. Width and height are read at offsets 32 and 36.
                    uint microSecondsPerFrame = UInt32(data, body);
                    if (microSecondsPerFrame > 0)
                    {
                        video.frameRate = 1000000f / microSecondsPerFrame;
                    }
                    video.width = (int)UInt32(data, body + 32);
                    video.height = (int)UInt32(data, body + 36);
                }
                else if ((id.EndsWith("dc") || id.EndsWith("db")) && size > 0)
                {
                    video.frames.Add(Slice(data, body, bodyEnd));
                }
                // Odd sizes are padded: a chunk of 7 bytes is followed by the next chunk at body +
                // 8.
                position = body + size + (size & 1);
            }
        }

        private static int FindStartOfImage(byte[] data, int from)
        {
            for (int i = from; i + 1 < data.Length; i++)
            {
                if (data[i] == 0xFF && data[i + 1] == 0xD8)
                {
                    return i;
                }
            }
            return -1;
        }

        // Walks the marker segments (so embedded thumbnails are skipped), then the entropy coded data up to EOI.
        private static int FindEndOfImage(byte[] data, int start)
        {
            int i = start + 2;
            while (i + 3 < data.Length)
            {
                if (data[i] != 0xFF)
                {
                    i++;
                    continue;
                }
                byte marker = data[i + 1];
                if (marker == 0xD9)
                {
                    return i + 2;
                }
                // Fill bytes and markers without a length field are stepped over without reading a
                // length.
                if (marker == 0xFF || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                {
                    i += marker == 0xFF ? 1 : 2;
                    continue;
                }
                // The length counts its own two bytes, so the marker and the segment together span
                // 2 + length.
                int length = (data[i + 2] << 8) | data[i + 3];
                i += 2 + length;
                if (marker == 0xDA)
                {
                    // After the scan header, a 0xFF followed by 0x00 or by a restart marker is
                    // still image data; the first other marker ends the scan.
                    while (i + 1 < data.Length && !(data[i] == 0xFF && data[i + 1] != 0x00 && (data[i + 1] < 0xD0 || data[i + 1] > 0xD7)))
                    {
                        i++;
                    }
                }
            }
            return data.Length;
        }

        private static void ReadJpegSize(byte[] jpeg, MotionJpegVideo video)
        {
            int i = 2;
            // Reading stops at the first byte that is not a marker, and the size is then left at
            // 0.
            while (i + 8 < jpeg.Length && jpeg[i] == 0xFF)
            {
                byte marker = jpeg[i + 1];
                // This matches the frame-header markers in the C0 to CF range, leaving out C4, C8
                // and CC. Height sits 5 bytes in and width 7 bytes in.
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    video.height = (jpeg[i + 5] << 8) | jpeg[i + 6];
                    video.width = (jpeg[i + 7] << 8) | jpeg[i + 8];
                    return;
                }
                i += 2 + ((jpeg[i + 2] << 8) | jpeg[i + 3]);
            }
        }

        private static string FourCC(byte[] data, int position) => Encoding.ASCII.GetString(data, position, 4);

        private static uint UInt32(byte[] data, int position) =>
            (uint)(data[position] | (data[position + 1] << 8) | (data[position + 2] << 16) | (data[position + 3] << 24));

        private static byte[] Slice(byte[] data, int start, int end)
        {
            var result = new byte[end - start];
            Array.Copy(data, start, result, 0, result.Length);
            return result;
        }
    }
}
