using System.Xml;
using UnityEngine;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.PageContentObjects
{
    /// <summary>
    /// A cell of a table (a th or td of its XML, or a slot covered by a neighbour's colspan or rowspan). It holds either a
    /// text or a media; GridLayoutGroupForTable sizes it from these.
    /// </summary>
    public class LoadedMediaDriverTableCell : MonoBehaviour
    {
        public XmlNode xml { get; set; }

        public int colspan { get; set; } = 1;

        public int rowspan { get; set; } = 1;

        // A slot of the grid taken by a spanning cell: it takes no room itself.
        public bool isSpanPlaceholder { get; set; }

        public TextFieldBase textFieldBase { get; set; }

        public LoadedMedia loadedMedia { get; set; }

        // Room around the content, left and right together (x) and top and bottom together (y).
        public Vector2 cellPadding { get; set; }
    }
}
