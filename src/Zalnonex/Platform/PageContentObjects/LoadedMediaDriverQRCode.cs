/*
 * Turns the element's file string into a QR code texture: the text is encoded as UTF-8 bytes with
 * medium error correction, black modules on white with a quiet zone, and the resulting pixels are
 * copied into a new texture before the driver reports ready and releases the trap.
 */
using System.Text;
using UnityEngine;
using Zalnonex.Platform.Utilities.QRCodes;
using Zalnonex.Platform.Utilities.QRCodes.Data;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.PageContentObjects
{
    public class LoadedMediaDriverQRCode : LoadedMediaDriver
    {
        protected override void Start()
        {
            base.Start();
            // The file value is the data to encode, not a path to load.
            string @string = this.xml.GetString("file");

            // encode:
            var qrCodeEncoder = new QRCodeEncoder()
            {
                QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M,
                QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE,
                QRCodeVersion = 0,
                QRCodeScale = 6,
                QRCodeBackgroundColor = (Color32)Color.white,
                QRCodeForegroundColor = (Color32)Color.black,
                useQuietZone = true,
                showBorder = true
            };
            var qrCodeImage = qrCodeEncoder.Encode(@string, Encoding.UTF8);

            // load:
            Texture2D texture2D = new Texture2D(qrCodeImage.width, qrCodeImage.height, TextureFormat.RGBA32, false);
            // Clamping and point filtering keep module edges hard when the texture is scaled.
            texture2D.wrapMode = TextureWrapMode.Clamp;
            texture2D.filterMode = FilterMode.Point;
            texture2D.SetPixels32(qrCodeImage.imageData);
            texture2D.Apply();
            texture = texture2D;

            AddMobileClickHandler();

            this.DispatchReadyToDisplay();
            DispatchTrapReleased();
        }

        private void AddMobileClickHandler()
        {
        }
    }
}
