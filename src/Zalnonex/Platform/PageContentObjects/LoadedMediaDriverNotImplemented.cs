/*
 * Stands in for a media type that has no driver. It builds a solid red texture sized from @width
 * and @height (800 by 600 when absent) and places a centred message naming the type over it. It
 * then reports ready and releases the trap at once, so it never blocks progress.
 */
using System.IO;
using UnityEngine;
using Zalnonex.Platform;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.PageContentObjects
{
	public class LoadedMediaDriverNotImplemented : LoadedMediaDriver
	{
		protected override void Start()
		{
			base.Start();

			Texture2D texture = new Texture2D(xml.GetInt("@width", 800), xml.GetInt("@height", 600));
			texture.MakeSolid(new Color(1, 0, 0));

			GameObject textObject = new GameObject();
			textObject.transform.SetParent(container.transform, false);

			TextFieldBase text = textObject.AddComponent<TextFieldBase>();
			text.fontAutosize = true;
			text.fontSize = 36;
			text.multiline = true;
			// Without @type, the extension of the file element is shown; Path.GetExtension keeps
			// the dot, so clip.xyz gives .xyz.
			text.text = "Media type \"" + xml.GetString("@type", Path.GetExtension(xml.GetString("file"))) + "\" not implemented";
			text.align = TextFieldAlign.Center;
			text.halign = TextFieldHorizontalAlign.Center;
			text.valign = TextFieldVerticalAlign.Middle;
			text.rectTransform.offsetMin = new Vector2(20, 20);
			text.rectTransform.offsetMax = new Vector2(-20, -20);

			this.texture = texture;
			DispatchReadyToDisplay();
			DispatchTrapReleased();
		}
	}
}
