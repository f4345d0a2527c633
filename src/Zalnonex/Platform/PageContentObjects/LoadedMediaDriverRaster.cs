/*
 * Loads a raster image file found under graphicsPath and, once the loader finishes, uses it as the
 * texture, reports ready and releases the trap.
 */
using System.IO;
using Zalnonex.Platform.FileLoaders;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.PageContentObjects
{
    public class LoadedMediaDriverRaster : LoadedMediaDriver
    {
        protected override void Start()
        {
            base.Start();

            // load media:
            ImageFileLoader imageFileLoader = new ImageFileLoader(this, false);
            imageFileLoader.OnFileLoadComplete += this.OnImageFileLoadComplete;
            // Path.Combine returns the file value alone when it is an absolute path.
            imageFileLoader.Load(Path.Combine(this.graphicsPath, this.xml.GetString("file")));
        }

        private void OnImageFileLoadComplete(ImageFileLoader target)
        {
            // Unsubscribes so the handler runs only once for this loader.
            target.OnFileLoadComplete -= this.OnImageFileLoadComplete;
            this.texture = target.content;
            this.DispatchReadyToDisplay();
            DispatchTrapReleased();
        }
    }
}
