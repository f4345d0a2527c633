/*
 * Shows a blank texture at twice the XML width and height (400×300 by default, so 800×600), then
 * signals ready and releases the trap at once.
 */
using UnityEngine;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;

namespace Zalnonex.Platform.PageContentObjects {
    public class LoadedMediaDriverBlank : LoadedMediaDriver {
        protected override void Start() {
            base.Start();
            var texture =
                new Texture2D((int) (xml.GetInt("@width", 400) * 2f),
                    (int) (xml.GetInt("@height", 300) * 2f));
            // A non-empty @color gives opaque white; anything else gives transparent.
            if (xml.GetString("@color") != "") {
                texture.MakeSolid(Color.white);
            }
            else {
                texture.MakeSolid(Color.clear);
            }
            this.texture = texture;
            DispatchReadyToDisplay();
            DispatchTrapReleased();
        }
    }
}
