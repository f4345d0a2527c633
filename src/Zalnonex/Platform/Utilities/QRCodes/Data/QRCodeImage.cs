using UnityEngine;

namespace Zalnonex.Platform.Utilities.QRCodes.Data
{
    /// <summary>
    /// The pixels of an encoded QR code, row 0 at the bottom as Unity's textures have it.
    /// </summary>
    public class QRCodeImage
    {
        public QRCodeImage(int width, int height, Color32[] imageData)
        {
            this.width = width;
            this.height = height;
            this.imageData = imageData;
        }

        public int width { get; }

        public int height { get; }

        public Color32[] imageData { get; }
    }
}
