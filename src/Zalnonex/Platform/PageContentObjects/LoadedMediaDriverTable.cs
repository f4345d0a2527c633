/*
 * Builds a table as a grid of cell objects. LoadMedia places each th or td on the first free slot
 * of its row, fills the slots that spans cover with placeholder cells, and works out column widths
 * at twice the XML units. Cells that hold a media add to a ready counter. When the counter reaches
 * zero, OnCellMediaReady lays the grid out to find the natural height, and Complete creates a
 * clear texture of half the natural size. LateUpdate scales the table every frame so its natural
 * size fits the container without distortion.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Accessibility;

namespace Zalnonex.Platform.PageContentObjects
{
    /// <summary>
    /// A table read from the XML file of the media: table/col/@width (XML units) and table/tr rows of th and td cells
    /// (@colspan, @rowspan, @class, @align, @valign) that hold a text or a media. Laid out by GridLayoutGroupForTable at its
    /// natural size and scaled to fit the media.
    /// </summary>
    public class LoadedMediaDriverTable : LoadedMediaDriverMultiImage
    {
        private const float DEFAULT_WIDTH = 400f;

        private GridLayoutGroupForTable _gridLayoutGroupForTableComponent;
        private Vector2 _naturalSize;
        private int _mediaToLoad;

        protected override void Start()
        {
            imagesContainer = new GameObject("Table");
            imagesContainer.transform.SetParent(container.transform, false);
            imagesContainer.AddComponent<RectTransform>();
            RawImageGridLayoutGroupGridlines gridlines = imagesContainer.AddComponent<RawImageGridLayoutGroupGridlines>();
            // Gridline colours and the outer weight come from the local theme, with grey, black
            // and 2 as the defaults.
            gridlines.tableColor = localThemeXml.GetColor("gridlines/inner_color", new Color(0.5f, 0.5f, 0.5f));
            gridlines.outerStrokeColor = localThemeXml.GetColor("gridlines/outer_color", Color.black);
            gridlines.outerStrokeWeight = localThemeXml.GetFloat("gridlines/outer_weight", 2f);

            base.Start();
        }

        // Scales the table to fit the media.
        private void LateUpdate()
        {
            Rect containerRect = ((RectTransform)container.transform).rect;
            // Scaling is skipped until both sizes are known, because the height stays 0 until the
            // layout pass in OnCellMediaReady.
            if (_naturalSize.x > 0f && _naturalSize.y > 0f)
            {
                // A uniform scale by the tighter axis. For example, a 400×300 container and an
                // 800×400 table give min(0.5, 0.75) = 0.5.
                float scale = Mathf.Min(containerRect.width / _naturalSize.x, containerRect.height / _naturalSize.y);
                imagesContainer.transform.localScale = new Vector3(scale, scale, 1f);
            }
        }

        protected override void ProcessLoadedXml()
        {
            LoadMedia(loadedXml);
        }

        protected override void LoadMedia(XmlNode loadedXml)
        {
            // Place the cells on the grid: each takes the next free slot of its row and the slots its spans cover.
            var cells = new Dictionary<(int, int), XmlNode>();
            var covered = new HashSet<(int, int)>();
            XmlNodeList rows = loadedXml.SelectNodes("tr");
            int columnCount = 0;
            int rowCount = rows.Count;
            for (int row = 0; row < rows.Count; row++)
            {
                int column = 0;
                foreach (XmlNode cell in rows[row].SelectNodes("th|td"))
                {
                    // Example: row 1 holds A with rowspan 2, then B, so A takes (0,0) and B takes
                    // (1,0). The first cell of row 2 skips the covered (0,1) and lands at (1,1).
                    while (covered.Contains((column, row)))
                    {
                        column++;
                    }
                    cells[(column, row)] = cell;
                    int colspan = Mathf.Max(1, cell.GetInt("@colspan", 1));
                    int rowspan = Mathf.Max(1, cell.GetInt("@rowspan", 1));
                    for (int y = row; y < row + rowspan; y++)
                    {
                        for (int x = column; x < column + colspan; x++)
                        {
                            covered.Add((x, y));
                        }
                    }
                    // A rowspan reaching past the last tr adds rows, which are then filled with
                    // placeholders.
                    rowCount = Mathf.Max(rowCount, row + rowspan);
                    column += colspan;
                    columnCount = Mathf.Max(columnCount, column);
                }
            }

            XmlNodeList columns = loadedXml.SelectNodes("col");
            // The default width splits the media's own @width, read from xml rather than the table
            // node, evenly. For example, no @width and 4 columns give 100 each.
            float defaultColumnWidth = xml.GetFloat("@width", DEFAULT_WIDTH) / Mathf.Max(1, columnCount);
            var columnWidths = new float[columnCount];
            for (int i = 0; i < columnCount; i++)
            {
                // Widths are doubled, so four default columns of 200 make the table 800 wide.
                // Complete halves the natural size back to XML units.
                columnWidths[i] = (i < columns.Count ? columns[i].GetFloat("@width", defaultColumnWidth) : defaultColumnWidth) * 2f;
                _naturalSize.x += columnWidths[i];
            }

            // The count starts at 1, not 0. The extra count is spent by the OnCellMediaReady(null)
            // call at the end, so layout waits until the grid component exists, even when no cell
            // holds a media.
            _mediaToLoad = 1;
            for (int row = 0; row < rowCount; row++)
            {
                for (int column = 0; column < columnCount; column++)
                {
                    // Slots covered by a span but not starting a cell have no entry, so cell is
                    // null and MakeCell makes a placeholder. Every slot gets an object, in
                    // row-major order.
                    cells.TryGetValue((column, row), out XmlNode cell);
                    MakeCell(cell, column, row);
                }
            }

            float innerWeight = localThemeXml.GetFloat("gridlines/inner_weight", 1f);
            // The outer weight is truncated to whole units for RectOffset, so 2.5 becomes 2.
            int outerWeight = (int)localThemeXml.GetFloat("gridlines/outer_weight", 2f);
            _gridLayoutGroupForTableComponent = imagesContainer.AddComponent<GridLayoutGroupForTable>();
            // At least one column, so a table with no cells still gets a grid with one column.
            _gridLayoutGroupForTableComponent.columnCount = Mathf.Max(1, columnCount);
            _gridLayoutGroupForTableComponent.spacing = new Vector2(innerWeight, innerWeight);
            _gridLayoutGroupForTableComponent.padding = new RectOffset(outerWeight, outerWeight, outerWeight, outerWeight);
            _gridLayoutGroupForTableComponent.childAlignment = TextAnchor.UpperLeft;
            _gridLayoutGroupForTableComponent.specifiedColumnWidths = columnWidths;

            OnCellMediaReady(null);
        }

        private void MakeCell(XmlNode cellXml, int column, int row)
        {
            GameObject cellGameObject = new GameObject("Cell " + (column + 1) + "," + (row + 1));
            cellGameObject.transform.SetParent(imagesContainer.transform, false);
            cellGameObject.AddComponent<RectTransform>();
            LoadedMediaDriverTableCell cell = cellGameObject.AddComponent<LoadedMediaDriverTableCell>();
            cell.xml = cellXml;
            // Placeholders carry only this flag; spans, fill and content are set for real cells
            // only.
            cell.isSpanPlaceholder = cellXml == null;
            if (cellXml == null)
            {
                return;
            }
            cell.colspan = Mathf.Max(1, cellXml.GetInt("@colspan", 1));
            cell.rowspan = Mathf.Max(1, cellXml.GetInt("@rowspan", 1));
            cell.cellPadding = new Vector2(localThemeXml.GetFloat("cell_padding/x", 16f), localThemeXml.GetFloat("cell_padding/y", 16f));

            XmlNode cellThemeXml = localThemeXml.SelectSingleNode(cellXml.LocalName);
            XmlNode classThemeXml = cellXml.GetString("@class") != "" ? localThemeXml.SelectSingleNode(cellXml.GetString("@class")) : null;
            // The fill colour is the th or td theme entry's fill_color, overridden by that of the
            // entry named by @class. White is the fallback.
            Color fillColor = cellThemeXml != null ? cellThemeXml.GetColor("fill_color", Color.white) : Color.white;
            cellGameObject.AddComponent<RawImage>().color = classThemeXml != null ? classThemeXml.GetColor("fill_color", fillColor) : fillColor;

            GameObject content = new GameObject();
            content.transform.SetParent(cellGameObject.transform, false);
            XmlNode mediaXml = cellXml.SelectSingleNode("media");
            if (mediaXml != null)
            {
                // Each media cell adds one to the count, and its ready event later removes it.
                _mediaToLoad++;
                content.name = "Media";
                LoadedMedia loadedMedia = content.AddComponent<LoadedMedia>();
                loadedMedia.fullThemeXml = fullThemeXml;
                loadedMedia.localThemeXml = graphicsLocalThemeXml;
                loadedMedia.xml = mediaXml;
                loadedMedia.graphicsPath = graphicsPath;
                loadedMedia.xmlsPath = xmlsPath;
                loadedMedia.startVisible = true;
                loadedMedia.useTransition = false;
                loadedMedia.OnReadyToDisplay += OnCellMediaReady;
                AddSubMediaControlBranchListeners(loadedMedia);
                cell.loadedMedia = loadedMedia;
                return;
            }

            content.name = "Text";
            RectTransform contentRectTransform = content.AddComponent<RectTransform>();
            contentRectTransform.anchorMin = new Vector2(0f, 0f);
            contentRectTransform.anchorMax = new Vector2(1f, 1f);
            // Half the padding goes on each side, so a padding of 16 insets the text by 8 at every
            // edge.
            contentRectTransform.offsetMin = cell.cellPadding * 0.5f;
            contentRectTransform.offsetMax = -cell.cellPadding * 0.5f;
            // The text style is the class's text_field_base when it has one, otherwise the th or
            // td entry's, otherwise null.
            XmlNode textThemeXml = classThemeXml != null && classThemeXml.SelectSingleNode("text_field_base") != null ? classThemeXml : cellThemeXml;
            TextFieldBase textFieldBase = content.AddComponent<TextFieldBase>(textThemeXml != null ? textThemeXml.SelectSingleNode("text_field_base") : null);
            textFieldBase.multiline = true;
            textFieldBase.text = cellXml.GetString("text").CleanUp();
            // An unmatched or missing @align or @valign leaves the field's own alignment.
            switch (cellXml.GetString("@align"))
            {
                case TableAlignValue.LEFT: textFieldBase.align = TextFieldAlign.Left; break;
                case TableAlignValue.CENTER: textFieldBase.align = TextFieldAlign.Center; break;
                case TableAlignValue.RIGHT: textFieldBase.align = TextFieldAlign.Right; break;
            }
            switch (cellXml.GetString("@valign"))
            {
                case TableValignValue.TOP: textFieldBase.valign = TextFieldVerticalAlign.Top; break;
                case TableValignValue.MIDDLE: textFieldBase.valign = TextFieldVerticalAlign.Middle; break;
                case TableValignValue.BOTTOM: textFieldBase.valign = TextFieldVerticalAlign.Bottom; break;
            }
            cell.textFieldBase = textFieldBase;
            cellGameObject.AddAccessible(IAccessible.ObjectType.TableCell, text: textFieldBase.text);
        }

        // Once every media of the cells is ready, the table is laid out at its natural size.
        private void OnCellMediaReady(PageContentObject target)
        {
            if (target != null)
            {
                target.OnReadyToDisplay -= OnCellMediaReady;
                target.Display();
            }
            if (--_mediaToLoad > 0)
            {
                return;
            }
            // The layout runs in two passes. The first fixes the width and rebuilds so the grid
            // can compute its height. The second applies the full natural size and rebuilds again.
            RectTransform tableRectTransform = (RectTransform)imagesContainer.transform;
            tableRectTransform.sizeDelta = new Vector2(_naturalSize.x, 0f);
            LayoutRebuilder.ForceRebuildLayoutImmediate(tableRectTransform);
            _naturalSize.y = _gridLayoutGroupForTableComponent.totalActualHeight;
            tableRectTransform.sizeDelta = _naturalSize;
            LayoutRebuilder.ForceRebuildLayoutImmediate(tableRectTransform);
            // Halved so that the texture is in XML units again.
            Complete(_naturalSize * 0.5f);
        }

        protected override void Complete(Vector2 defaultTextureSize)
        {
            texture = CreateTextureFromXml(defaultTextureSize.x, defaultTextureSize.y).MakeSolid(Color.clear);
            // Called directly so the scale is set before listeners hear that the table is ready.
            LateUpdate();
            DispatchReadyToDisplay();
            DispatchTrapReleased();
        }
    }
}
