using System.Text;
using QRCoder;
using UnityEngine;
using Zalnonex.Platform.Utilities.QRCodes.Data;

namespace Zalnonex.Platform.Utilities.QRCodes
{
    /// <summary>
    /// Encodes text as a QR code image. The module matrix comes from the QRCoder package.
    /// </summary>
    public class QRCodeEncoder
    {
        public enum ERROR_CORRECTION
        {
            M
        }

        public enum ENCODE_MODE
        {
            BYTE
        }

        private const int QUIET_ZONE_MODULES = 4;   // QRCoder's matrix always holds this margin

        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; } = ERROR_CORRECTION.M;

        public ENCODE_MODE QRCodeEncodeMode { get; set; } = ENCODE_MODE.BYTE;

        // 0 picks the smallest version the text fits in.
        public int QRCodeVersion { get; set; }

        // Pixels per module.
        public int QRCodeScale { get; set; } = 4;

        public Color32 QRCodeBackgroundColor { get; set; } = new Color32(255, 255, 255, 255);

        public Color32 QRCodeForegroundColor { get; set; } = new Color32(0, 0, 0, 255);

        public bool useQuietZone { get; set; } = true;

        // A one pixel frame in the foreground colour around the image.
        public bool showBorder { get; set; }

        public QRCodeImage Encode(string content, Encoding encoding)
        {
            bool utf8 = encoding.CodePage == Encoding.UTF8.CodePage;
            QRCodeData data;
            using (var generator = new QRCodeGenerator())
            {
                data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.M, utf8, false,
                    QRCodeGenerator.EciMode.Default, QRCodeVersion > 0 ? QRCodeVersion : -1);
            }

            int margin = useQuietZone ? 0 : QUIET_ZONE_MODULES;
            int modules = data.ModuleMatrix.Count - margin * 2;
            int scale = Mathf.Max(1, QRCodeScale);
            int size = modules * scale;
            var pixels = new Color32[size * size];
            for (int y = 0; y < size; y++)
            {
                // Unity's row 0 is the bottom row; the matrix's row 0 is the top one.
                var row = data.ModuleMatrix[margin + (size - 1 - y) / scale];
                for (int x = 0; x < size; x++)
                {
                    bool border = showBorder && (x == 0 || y == 0 || x == size - 1 || y == size - 1);
                    pixels[y * size + x] = border || row[margin + x / scale] ? QRCodeForegroundColor : QRCodeBackgroundColor;
                }
            }
            data.Dispose();
            return new QRCodeImage(size, size, pixels);
        }
    }
}
