/*
 * Loads an SVG file named by the page XML through LineWorks, moves the canvas it creates into this
 * driver's container, and sets its rendering options. Start then signals readiness and releases
 * the trap. Any exception during loading is caught and shown as an error texture sized from the
 * XML width and height, with defaults of 400 by 300.
 */
using Zalnonex.Platform.Extensions;
using LineWorks;
using System;
using System.IO;
using UnityEngine;

namespace Zalnonex.Platform.PageContentObjects
{
    public class LoadedMediaDriverSvg : LoadedMediaDriver
    {
        /////////////////////////
        // Unity Editor Events //
        /////////////////////////

        protected override void Start()
        {
            base.Start();

            LoadSvg();

            // LoadSvg catches its own exceptions, so both signals fire even when loading failed.
            DispatchReadyToDisplay();
            DispatchTrapReleased();
        }

        /////////////////////
        // Private Methods //
        /////////////////////

        private void LoadSvg()
        {
            try
            {
                string svgFullPath = graphicsPath + xml.GetString("file");
                // Snapshot of the canvases that exist before the import, so the newly created
                // canvas can be told apart from older ones with the same name.
                LW_Canvas[] existingCanvases = UnityEngine.Object.FindObjectsByType<LW_Canvas>(FindObjectsSortMode.None);
                LW_SVGParser.ImportSVGFromPath(svgFullPath); // creates and renders to an in-scene LW_Canvas
                string svgName = Path.GetFileNameWithoutExtension(svgFullPath);
                GameObject svgGameObject = null;
                foreach (LW_Canvas candidate in UnityEngine.Object.FindObjectsByType<LW_Canvas>(FindObjectsSortMode.None))
                {
                    // The match uses the file name without its extension, so ".../logo.svg"
                    // matches "logo", and the canvas must not be in the snapshot.
                    if (candidate.gameObject.name == svgName && Array.IndexOf(existingCanvases, candidate) < 0)
                    {
                        svgGameObject = candidate.gameObject;
                        break;
                    }
                }
                // If no new canvas matched, svgGameObject is still null here and this throws, and
                // the catch shows an error texture instead.
                svgGameObject.transform.SetParent(container.transform, false); // move object into container
                svgGameObject.AddComponent<CanvasRenderer>(); // enable compositing support

                // configure LineWorks
                LW_Canvas lwc = svgGameObject.GetComponent<LW_Canvas>();
                lwc.antiAliasingMode = AntiAliasingMode._4x;
                lwc.featureMode = FeatureMode.Auto;
                lwc.SetRectSizeToViewBox();
                lwc.scaleMode = LineWorks.ScaleMode.ScaleToFit;

                // The size comes from the canvas's preferred size truncated to int, so 120.7
                // becomes 120.
                Texture2D texture2d = new Texture2D((int)lwc.preferredWidth, (int)lwc.preferredHeight);
                texture2d.MakeSolid(new Color(1, 1, 1));
                texture = texture2d;
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Fills the area with the provided message.
        /// </summary>
        private void ShowError(string message)
        {
            // create a texture to display
            Texture2D texture2d = new Texture2D(xml.GetInt("@width", 400), xml.GetInt("@height", 300));
            texture2d.MakeError(message);
            texture = texture2d;
        }
    }
}
