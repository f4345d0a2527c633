/*
 * Draws a placeholder picture: a 400x300 texture with a horizontal gradient between two fixed
 * colours, overlaid by a text field whose label comes from the xml. Because nothing has to load,
 * it reports itself ready and releases the trap straight away at the end of Start.
 */
using System.Xml;
using UnityEngine;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.PageContentObjects
{
    public class LoadedMediaDriverPlaceholder : LoadedMediaDriver
    {
        /// <summary>
        /// A file value equal to this takes its label from the xml labels nodes.
        /// </summary>
        public const string PLACEHOLDER_FILE_NAME = "placeholder.swf";

        /// <summary>
        /// A file value starting with this carries the label text after it.
        /// </summary>
        public const string PLACEHOLDER_PREFIX = "#PLACEHOLDER#";

        protected override void Start()
        {
            base.Start();

            // create a gradient:
            Texture2D texture2D = new Texture2D(400, 300);
            texture2D.MakeHorizontalGradient("0x6699CC".ToColor(), "0x999999".ToColor());

            // add text, if any:
            string @string = this.xml.GetString("file");
            string text;
            // For this file name the label is the cleaned value of the first labels node whose
            // variable is placeholder; if none matches it stays empty.
            if (@string == LoadedMediaDriverPlaceholder.PLACEHOLDER_FILE_NAME)
            {
                text = "";
                foreach (object obj in xml.SelectNodes("labels"))
                {
                    var xmlNode = (XmlNode)obj;
                    string string2 = xmlNode.GetString("variable");
                    if (string2 == "placeholder")
                    {
                        text = xmlNode.GetString("value").CleanUp(false);
                        break;
                    }
                }
            }
            else if (@string.StartsWith(LoadedMediaDriverPlaceholder.PLACEHOLDER_PREFIX))
            {
                // Replace removes every occurrence of the prefix, e.g. #PLACEHOLDER#Map gives Map.
                text = @string.Replace(LoadedMediaDriverPlaceholder.PLACEHOLDER_PREFIX, "");
            }
            else
            {
                text = "";
            }

            // create node for text object
            GameObject gameObject = new GameObject();
            gameObject.transform.SetParent(container.transform, false);

            // create a text field
            TextFieldBase textFieldBase = gameObject.AddComponent<TextFieldBase>();
            // The font starts at 18 with autosize on, and the anchors and offsets below stretch
            // the field over the container with a 20-unit margin on each side.
            textFieldBase.fontSize = 18f;
            textFieldBase.fontAutosize = true;
            textFieldBase.multiline = true;
            textFieldBase.text = text;
            textFieldBase.rectTransform.anchorMin = new Vector2(0f, 0f);
            textFieldBase.rectTransform.anchorMax = new Vector2(1f, 1f);
            textFieldBase.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            textFieldBase.rectTransform.offsetMin = new Vector2(20f, 20f);
            textFieldBase.rectTransform.offsetMax = new Vector2(-20f, -20f);
            texture = texture2D;
            this.DispatchReadyToDisplay();
            DispatchTrapReleased();
        }
    }
}
