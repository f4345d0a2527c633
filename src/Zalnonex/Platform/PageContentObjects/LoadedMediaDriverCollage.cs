/*
 * Builds one collage texture from several child media. Either every tab of a tabs document or
 * every step of a formula document becomes a hidden LoadedMedia, and each one is driven through
 * ready-to-display and display-complete events while a shared countdown runs to zero. LayoutMedia
 * then wraps each media in a Cell (an outlined box with an optional caption) and arranges the
 * cells into column or row layout groups under the framed imagesContainer. It may repack them
 * greedily, measures the arrangement and renders the texture at that size. Formula steps are
 * measured one after another because each prepared step replays state-changing commands collected
 * from earlier steps.
 */
using System.Collections.Generic;
using System.Xml;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PagePresenters;
using Zalnonex.Platform.Theming;
using UnityEngine;
using UnityEngine.UI;
#nullable enable

namespace Zalnonex.Platform.PageContentObjects {
    /// <summary>
    /// Collage driver built on the multi-image base: it swaps in an outlined frame as the image
    /// container and completes only after all of its child media have displayed.
    /// </summary>
    public class LoadedMediaDriverCollage : LoadedMediaDriverMultiImage {
        protected override void Start() {
            // The frame is a child of container that stretches over the whole parent (anchors 0 to
            // 1, zero sizeDelta), so its stroke follows the container's edge.
            GameObject framedContainer = new GameObject("Framed Container");
            framedContainer.transform.SetParent(container.transform, false);
            RectTransform rectTransform = framedContainer.AddComponent<RectTransform>();
            rectTransform.anchorMin = new Vector2(0, 0);
            rectTransform.anchorMax = new Vector2(1, 1);
            rectTransform.sizeDelta = new Vector2(0, 0);
            RawImageRounded rawImageRounded = framedContainer.AddComponent<RawImageRounded>();
            rawImageRounded.strokeColor = Cell.STROKE_COLOR;
            // The frame uses Cell's colour and the weight constant 2, while each cell's own
            // outline in Cell.Awake uses weight 1.
            rawImageRounded.strokeWeight = Cell.STROKE_WEIGHT;
            rawImageRounded.strokeType = RawImageRounded.StrokeType.Inner;
            // imagesContainer is pointed at the frame before base.Start() runs, so the layout
            // group added in ProcessLoadedXml and every row or column created later land inside
            // the frame.
            imagesContainer = framedContainer;

            base.Start();
        }

        /// <summary>
        /// Chooses the loading path by document type. Any other type renders an error texture and
        /// completes at once with that texture's size, so no child media or cells are created.
        /// </summary>
        protected override void LoadMedia(XmlNode loadedXml) {
            if (loadedXml.IsDocumentTypeTabs()) {
                LoadMediaTabs(loadedXml);
            }
            else if (loadedXml.IsDocumentTypeFormula()) {
                LoadMediaFormula(loadedXml);
            }
            else {
                texture = MakeError("Unsupported type: " + loadedXml.LocalName);
                Complete(new Vector2(texture.width, texture.height));
            }
        }

        /// <summary>
        /// Creates one hidden LoadedMedia per tabs/tab, giving it the tab's media node plus this
        /// driver's theme and paths. Each tab counts down when it finishes displaying, and
        /// LayoutMedia runs when the last one does.
        /// </summary>
        private void LoadMediaTabs(XmlNode loadedXml) {
            var loadedMedias = new List<LoadedMedia>();
            // counter starts at the tab count and is shared by the local handlers below. The order
            // of completion doesn't matter, only that each tab decrements it once; with 3 tabs,
            // layout happens on the third OnDisplayComplete.
            int counter = loadedXml.SelectNodes("tabs/tab").Count;
            // Each handler unsubscribes itself before acting, so a repeated event from the same
            // media can't call Display twice or decrement counter twice.
            void OnReadyToDisplay(PageContentObject target) {
                target.OnReadyToDisplay -= OnReadyToDisplay;
                target.OnDisplayComplete += OnDisplayComplete;
                target.Display();
            }
            void OnDisplayComplete(PageContentObject target) {
                target.OnDisplayComplete -= OnDisplayComplete;
                if (--counter == 0) {
                    LayoutMedia(loadedMedias);
                }
            }
            // When isScreenShotMaker is set, deletes the listed srg_ attributes from the node it
            // is given and returns that same node.
            XmlNode PrepareXmlForScreenshot(XmlNode mediaTag) {
                if (isScreenShotMaker) {
                    mediaTag.DeleteNodes("@srg_crop_left", false);
                    mediaTag.DeleteNodes("@srg_crop_right", false);
                    mediaTag.DeleteNodes("@srg_crop_top", false);
                    mediaTag.DeleteNodes("@srg_crop_bottom", false);
                    mediaTag.DeleteNodes("@srg_gamma", false);
                    mediaTag.DeleteNodes("@srg_brightness", false);
                    mediaTag.DeleteNodes("@srg_contrast", false);
                    mediaTag.DeleteNodes("@srg_red_channel", false);
                    mediaTag.DeleteNodes("@srg_green_channel", false);
                    mediaTag.DeleteNodes("@srg_blue_channel", false);
                    mediaTag.DeleteNodes("@srg_rotation", false);
                }
                return mediaTag;
            }
            foreach(XmlNode tab in loadedXml.SelectNodes("tabs/tab")) {
                var mediaTag = tab.SelectSingleNode("media");
                // Each media lives on its own new GameObject; CreateCells later reparents it into
                // a cell.
                var loadedMedia = new GameObject().AddComponent<LoadedMedia>();
                loadedMedia.fullThemeXml = fullThemeXml;
                loadedMedia.localThemeXml = graphicsLocalThemeXml;
                loadedMedia.xml = mediaTag;
                loadedMedia.graphicsPath = graphicsPath;
                loadedMedia.xmlsPath = xmlsPath;
                // Media start hidden and without transition; they are shown only through the
                // Display call in OnReadyToDisplay.
                loadedMedia.startVisible = false;
                loadedMedia.useTransition = false;
                // The cleaned tab title becomes the media id, which CreateCells shows as the cell
                // caption; an empty title gives a cell without caption.
                loadedMedia.id = tab.GetString("title").CleanUp(false);
                loadedMedias.Add(loadedMedia);
                // Subscribing here starts the chain for this media; nothing in this method calls
                // Display directly.
                loadedMedia.OnReadyToDisplay += OnReadyToDisplay;
            }
            // Applied to this driver's own xml after every tab has been set up; with
            // isScreenShotMaker false it changes nothing.
            PrepareXmlForScreenshot(xml);
        }

        /// <summary>
        /// Turns each steps/step into its own formula media showing the formula after that step.
        /// Three phases are chained by callbacks: sizes are measured step by step, then the media
        /// are created, then each media's formula is set. Layout runs when counter reaches zero.
        /// </summary>
        private void LoadMediaFormula(XmlNode loadedXml) {
            // Width used to measure every step; 400 when the driver xml has no @width attribute.
            float width = xml.GetFloat("@width", 400f);
            int numberOfImages = loadedXml.SelectNodes("steps/step").Count;
            int counter = numberOfImages;
            var actualSizes = new List<Vector2>();
            var loadedMedias = new List<LoadedMedia>();
            // Commands carried forward from step to step. PrepareFormula both reads and extends
            // this list, so it must see the steps in document order.
            var stateChangingCommands = new List<XmlNode>();

            // Step passes the next prepared step to ComputeActualSize with AddSize as the
            // callback. AddSize then either requests the following step or, once actualSizes holds
            // numberOfImages entries, moves on to CreateLoadedMedia. With 3 steps the calls go
            // Step, AddSize, Step, AddSize, Step, AddSize, then CreateLoadedMedia.
            void ComputeAllActualSizes() {
                int idx = 0;
                void Step() {
                    var step = loadedXml.SelectNodes("steps/step")[idx];
                    // idx is advanced before measuring, so the next Step call picks the following
                    // step no matter when AddSize fires.
                    idx++;
                    LoadedMediaDriverFormula.ComputeActualSize(PrepareFormula(step), width, AddSize);
                }
                void AddSize(Vector2 size) {
                    actualSizes.Add(size);
                    if (actualSizes.Count == numberOfImages) {
                        CreateLoadedMedia();
                    }
                    else {
                        Step();
                    }
                }
                Step();
            };

            // Runs PrepareFormula over all steps again, starting from the first one. Because the
            // first step clears stateChangingCommands, the carried commands are rebuilt exactly as
            // during measurement.
            void CreateLoadedMedia() {
                int idx = 0;
                foreach (XmlNode step in loadedXml.SelectNodes("steps/step")) {
                    XmlNode preparedFormula = PrepareFormula(step);
                    XmlNode theme = Theme.Instance.xml;
                    // The media tag gets half of the measured size; a measured (800, 300) becomes
                    // width 400 and height 150.
                    float width = actualSizes[idx].x / 2;
                    float height = actualSizes[idx].y / 2;
                    idx++;
                    // The generated media node is flagged for screenshots, typed formula, names
                    // the dummy formula file, and then receives a copy of the prepared formula as
                    // a child.
                    XmlNode mediaXml = XmlNodeExtensions.Create($"<media {LoadedMedia.IS_FOR_SCREENSHOT_ATTRIBUTE_NAME}=\"true\" type=\"formula\" width=\"{width}\" height=\"{height}\"><file>{CalculationPage.DUMMY_FORMULA_FILE_NAME}</file></media>", false);
                    mediaXml.AppendChild(XmlNodeExtensions.Create(preparedFormula.OuterXml, false));
                    var loadedMedia = new GameObject().AddComponent<LoadedMedia>();
                    // Formula media use the global Theme xml and its
                    // template_component/content/graphic node, not the theme values this driver
                    // was given.
                    loadedMedia.fullThemeXml = theme;
                    loadedMedia.localThemeXml = theme.SelectSingleNode("template_component/content/graphic");
                    loadedMedia.xml = mediaXml;
                    loadedMedia.graphicsPath = graphicsPath;
                    loadedMedia.xmlsPath = xmlsPath;
                    // Alt text, print and zoom are turned off for each step image.
                    loadedMedia.allowShowAltText = false;
                    loadedMedia.allowPrint = false;
                    loadedMedia.allowZoom = false;
                    loadedMedia.startVisible = false;
                    loadedMedia.useTransition = false;
                    // idx has already been incremented, so the first step (idx 1) gets an empty id
                    // and no caption. Later steps get MakeTitle with a zero-based step number and
                    // numberOfImages - 1; with 4 steps, the second step gets (1, 3) and the fourth
                    // gets (3, 3).
                    loadedMedia.id = idx > 1 ? LoadedMediaDriverFormula.MakeTitle(step, idx - 1, numberOfImages - 1) : "";
                    loadedMedias.Add(loadedMedia);
                    loadedMedia.OnReadyToDisplay += OnReadyToDisplay;
                }
            }

            void OnReadyToDisplay(PageContentObject target) {
                target.OnReadyToDisplay -= OnReadyToDisplay;
                target.OnDisplayComplete += OnDisplayComplete;
                target.Display();
            };

            // After a media finishes displaying, its formula component receives the formulaDisplay
            // node of its own xml. The countdown happens in OnFormulaReadyToDisplay, not here.
            void OnDisplayComplete(PageContentObject target) {
                target.OnDisplayComplete -= OnDisplayComplete;
                // Expects the media's GameObject to carry a LoadedMediaDriverFormula; GetComponent
                // returns null otherwise.
                LoadedMediaDriverFormula loadedMediaDriverFormulaComponent = target.gameObject.GetComponent<LoadedMediaDriverFormula>();
                loadedMediaDriverFormulaComponent.OnReadyToDisplay += OnFormulaReadyToDisplay;
                loadedMediaDriverFormulaComponent.SetFormula(loadedMediaDriverFormulaComponent.xml.SelectSingleNode("formulaDisplay"));
            };

            void OnFormulaReadyToDisplay(LoadedMediaDriver target) {
                target.OnReadyToDisplay -= OnFormulaReadyToDisplay;
                // counter started at numberOfImages, so layout waits for every step's formula
                // component.
                if (--counter == 0) {
                    LayoutMedia(loadedMedias);
                }
            }

            // Builds a copy of the whole formula document whose steps element holds a single step:
            // the commands carried from earlier steps, followed by every child of the given step.
            // Afterwards, the given step's matching commands are added to the carried list so the
            // next call replays them. If step 1 holds a setDecimalPlaces command, the prepared
            // step 2 starts with a copy of it and then has step 2's own nodes.
            XmlNode PrepareFormula(XmlNode step) {
                // Matching uses IndexOf, so a listed name anywhere in the command text counts, and
                // a command containing two names is added once per match.
                var DO_NOT_COPY_COMMANDS = new List<string>() { "disableTrailingZeros", "disableVerticalScrollBar", "enableTrailingZeros", "enableVerticalScrollBar", "setDecimalPlaces", "useDegrees", "useRadians" };
                // The whole document is cloned so everything outside steps is kept, and then the
                // steps are emptied.
                XmlNode preparedFormula = loadedXml.Clone();
                preparedFormula.SelectSingleNode("steps").RemoveChildren();
                // Initialize prepared formula.
                // Note: even though the first step will contain only formula commands, (1) we need to call commands from the first step so that state changing commands will be maintained and (2) we cannot combine every step into one, since the step pointer needs to be updated to reflect the last step.
                if (step == loadedXml.SelectSingleNode("steps/step[1]")) {
                    stateChangingCommands.Clear();
                }
                preparedFormula.SelectSingleNode("steps").AppendChild(XmlNodeExtensions.Create("<step></step>", preparedFormula.OwnerDocument)); // Add initialization using a first step.
                // Clones are appended so the carried list keeps its own nodes for later steps.
                foreach (XmlNode stateChangingCommand in stateChangingCommands) {
                    preparedFormula.SelectSingleNode("steps/step[1]").AppendChild(stateChangingCommand.Clone());
                }
                // Apply last step's nodes.
                foreach (XmlNode childNode in step.ChildNodes) {
                    preparedFormula.SelectSingleNode("steps/step[1]").AppendChild(childNode.Clone());
                }
                foreach (XmlNode command in step.SelectNodes("command")) {
                    foreach (string commandPrefix in DO_NOT_COPY_COMMANDS) {
                        if (command.InnerText.IndexOf(commandPrefix) != -1) {
                            stateChangingCommands.Push(command.Clone());
                        }
                    }
                }
                // The node returned by RemoveInteractivity replaces preparedFormula, so callers
                // get that result rather than the clone.
                preparedFormula = preparedFormula.RemoveInteractivity(true);
                return preparedFormula;
            }

            // Starts the chain; all other work in this method runs from callbacks.
            ComputeAllActualSizes();
        }

        /// <summary>
        /// Final stage for both document types: the measured size of the arranged cells becomes
        /// both the texture size and the size passed to Complete.
        /// </summary>
        private void LayoutMedia(List<LoadedMedia> loadedMedias) {
            var cells = CreateCells(loadedMedias);
            var maxSize = LayoutCells(cells);
            texture = CreateTextureFromXml(maxSize.x, maxSize.y, true);
            Complete(maxSize);
        }

        private List<Cell> CreateCells(List<LoadedMedia> loadedMedias) {
            var cells = new List<Cell>();
            // The smallest width and the smallest height are found separately; textures 300×200
            // and 150×400 give every media a preferred size of 150×200.
            Vector2 minRawImageSize = new Vector2(float.MaxValue, float.MaxValue);
            foreach (LoadedMedia loadedMedia in loadedMedias) {
                minRawImageSize.x = Mathf.Min(minRawImageSize.x, loadedMedia.textureSize.x);
                minRawImageSize.y = Mathf.Min(minRawImageSize.y, loadedMedia.textureSize.y);
            }
            Vector2 rawImageSize = minRawImageSize;
            foreach (LoadedMedia loadedMedia in loadedMedias) {
                float FONT_SIZE_SCALE = 0.5f;
                // Captions use half of the theme's caption font size.
                float titleFontSize = localThemeXml.GetFloat("caption/text_field_base/font_size") * FONT_SIZE_SCALE;
                GameObject rawImageParentContainer = new GameObject("Title and Image Container");
                // Cells start under container; PlaceIntoLayoutGroups later moves them into rows or
                // columns inside imagesContainer.
                rawImageParentContainer.transform.SetParent(container.transform, false);
                Cell cell = rawImageParentContainer.AddComponent<Cell>();
                LayoutElement layoutElement = loadedMedia.gameObject.AddComponent<LayoutElement>();
                layoutElement.preferredWidth = rawImageSize.x;
                layoutElement.preferredHeight = rawImageSize.y;
                // A caption is made only for a non-null, non-empty id. It is parented before the
                // image, so the cell's vertical group puts it above the image.
                if (loadedMedia.id != null && loadedMedia.id != "") {
                    GameObject titleText = new GameObject();
                    titleText.transform.SetParent(rawImageParentContainer.transform, false);
                    var textField = titleText.AddComponent<Zalnonex.Platform.TextField.TextFieldBase>(localThemeXml.SelectSingleNode("caption/text_field_base"));
                    textField.fontSize = titleFontSize;
                    textField.text = loadedMedia.id;
                    cell.caption = textField;
                }
                loadedMedia.transform.SetParent(rawImageParentContainer.transform, false);
                cell.image = loadedMedia;
                cells.Add(cell);
            }
            return cells;
        }

        /// <summary>
        /// Places cells into layout groups, optionally repacks them, then measures. The best-fit
        /// sorts empty the cells list, so after Sort only the hierarchy under imagesContainer
        /// reflects the cells.
        /// </summary>
        private Vector2 LayoutCells(List<Cell> cells) {
            // Row layouts add widths within a row, take the row's tallest cell as its height, and
            // stack the rows; column layouts do the same with the axes swapped. Columns holding
            // cells (100, 50), (120, 60) and (80, 200) measure 120×110 and 80×200, giving 200×200.
            Vector2 ComputeMaxSize() {
                Vector2 size;
                if (layout == "sequential_rows" || layout == "best_rows") {
                    float height = 0;
                    float width = 0;
                    foreach (Transform row in imagesContainer.transform) {
                        float rowWidth = 0;
                        float rowHeight = 0;
                        foreach (var cell in row.gameObject.GetComponentsInChildren<Cell>()) {
                            rowHeight = Mathf.Max(rowHeight, cell.height);
                            rowWidth += cell.width;
                        }
                        height += rowHeight;
                        width = Mathf.Max(width, rowWidth);
                    }
                    size.x = width;
                    size.y = height;
                }
                else {
                    float width = 0;
                    float height = 0;
                    foreach (Transform column in imagesContainer.transform) {
                        float columnWidth = 0;
                        float columnHeight = 0;
                        foreach (var cell in column.gameObject.GetComponentsInChildren<Cell>()) {
                            columnWidth = Mathf.Max(columnWidth, cell.width);
                            columnHeight += cell.height;
                        }
                        width += columnWidth;
                        height = Mathf.Max(height, columnHeight);
                    }
                    size.x = width;
                    size.y = height;
                }
                return size;
            }
            // Removes and returns the cell with the greatest height from cells. Among equal
            // heights the earliest one wins, since only a strictly taller cell replaces it; the
            // result is null for an empty list.
            GameObject RemoveTallest() {
                Cell tallest = null;
                foreach (Cell child in cells) {
                    if (tallest == null || child.height > tallest.height) {
                        tallest = child;
                    }
                }
                if (tallest != null) {
                    cells.Remove(tallest);
                    return tallest.gameObject;
                }
                else {
                    return null;
                }
            }
            // Adds up the Cell heights under each child of imagesContainer and returns the
            // smallest child; ties go to the earliest, and an empty column counts as 0. Every
            // child needs a VerticalLayoutGroup, and there must be at least one child.
            GameObject GetShortestColumn() {
                VerticalLayoutGroup? shortestColumn = null;
                float shortestHeight = float.MaxValue;
                foreach (Transform column in imagesContainer.transform) {
                    VerticalLayoutGroup layoutGroup = column.gameObject.GetComponent<VerticalLayoutGroup>();
                    float height = 0;
                    foreach (var cell in layoutGroup.gameObject.GetComponentsInChildren<Cell>()) {
                        height += cell.height;
                    }
                    if (height < shortestHeight) {
                        shortestHeight = height;
                        shortestColumn = layoutGroup;
                    }
                }
                return shortestColumn!.gameObject;
            }
            // Comparers for SortChildOrder that order cells by height, smallest first or largest
            // first.
            int ChildHeightIncreasingComparer(GameObject a, GameObject b) {
                float aHeight = a.GetComponent<Cell>().height;
                float bHeight = b.GetComponent<Cell>().height;
                if (aHeight > bHeight) {
                    return 1;
                }
                else if (aHeight < bHeight) {
                    return -1;
                }
                else {
                    return 0;
                }
            }
            int ChildHeightDecreasingComparer(GameObject a, GameObject b) {
                float aHeight = a.GetComponent<Cell>().height;
                float bHeight = b.GetComponent<Cell>().height;
                if (aHeight > bHeight) {
                    return -1;
                }
                else if (aHeight < bHeight) {
                    return 1;
                }
                else {
                    return 0;
                }
            }
            // True when every child's height equals the first child's height, and also true for a
            // transform with no children, since the loop body never runs.
            bool AllCellsHaveSameHeight(Transform transform) {
                foreach (Transform child in transform) {
                    if (child.gameObject.GetComponent<Cell>().height != transform.GetChild(0).gameObject.GetComponent<Cell>().height) {
                        return false;
                    }
                }
                return true;
            }
            // Width counterpart of RemoveTallest, used when packing rows.
            GameObject RemoveWidest() {
                Cell widest = null;
                foreach (Cell child in cells) {
                    if (widest == null || child.width > widest.width) {
                        widest = child;
                    }
                }
                if (widest != null) {
                    cells.Remove(widest);
                    return widest.gameObject;
                }
                else {
                    return null;
                }
            }
            // Width counterpart of GetShortestColumn; every child of imagesContainer needs a
            // HorizontalLayoutGroup.
            GameObject GetNarrowestRow() {
                HorizontalLayoutGroup? narrowestRow = null;
                float narrowestWidth = float.MaxValue;
                foreach (Transform row in imagesContainer.transform) {
                    HorizontalLayoutGroup layoutGroup = row.gameObject.GetComponent<HorizontalLayoutGroup>();
                    float width = 0;
                    foreach (var cell in layoutGroup.gameObject.GetComponentsInChildren<Cell>()) {
                        width += cell.width;
                    }
                    if (width < narrowestWidth) {
                        narrowestWidth = width;
                        narrowestRow = layoutGroup;
                    }
                }
                return narrowestRow!.gameObject;
            }
            int ChildWidthIncreasingComparer(GameObject a, GameObject b) {
                float aWidth = a.GetComponent<Cell>().width;
                float bWidth = b.GetComponent<Cell>().width;
                if (aWidth > bWidth) {
                    return 1;
                }
                else if (aWidth < bWidth) {
                    return -1;
                }
                else {
                    return 0;
                }
            }
            int ChildWidthDecreasingComparer(GameObject a, GameObject b) {
                float aWidth = a.GetComponent<Cell>().width;
                float bWidth = b.GetComponent<Cell>().width;
                if (aWidth > bWidth) {
                    return -1;
                }
                else if (aWidth < bWidth) {
                    return 1;
                }
                else {
                    return 0;
                }
            }
            bool AllCellsHaveSameWidth(Transform transform) {
                foreach (Transform child in transform) {
                    if (child.gameObject.GetComponent<Cell>().width != transform.GetChild(0).gameObject.GetComponent<Cell>().width) {
                        return false;
                    }
                }
                return true;
            }
            void PlaceIntoLayoutGroups() {
                int numberOfColumns = cells.Count;
                // numberOfRows is floor(sqrt(count)), or @srg_tabs_columns when isScreenShotMaker,
                // capped at the cell count. numberOfCellsInRow is floor(count / numberOfRows), so
                // 5 cells give 2 and 2.
                int numberOfRows = Mathf.Min(numberOfColumns, isScreenShotMaker ? xml.GetInt("@srg_tabs_columns", (int)Mathf.Sqrt(numberOfColumns)) : (int)Mathf.Sqrt(numberOfColumns));
                int numberOfCellsInRow = Mathf.FloorToInt(numberOfColumns / (float)numberOfRows);
                // The row branch mirrors the column branch below, with numberOfRows and
                // numberOfCellsInRow swapping roles.
                if (layout == "sequential_rows" || layout == "best_rows") {
                    int columnIndex = 0;
                    int rowIndex = -1;
                    GameObject? currentRow = null;
                    foreach (Cell cell in cells) {
                        if (rowIndex == -1 || columnIndex == numberOfRows - 1) {
                            if (rowIndex < numberOfCellsInRow - 1) {
                                columnIndex = 0;
                                rowIndex++;
                                currentRow = new GameObject("Row " + (rowIndex + 1));
                                currentRow.transform.SetParent(imagesContainer.transform, false);
                                var layoutGroup = currentRow.AddComponent<HorizontalLayoutGroup>();
                                layoutGroup.childAlignment = TextAnchor.MiddleCenter;
                                layoutGroup.childControlHeight = true;
                                layoutGroup.childControlWidth = true;
                                layoutGroup.childForceExpandHeight = true;
                                layoutGroup.childForceExpandWidth = true;
                            }
                        }
                        else {
                            columnIndex++;
                        }
                        cell.gameObject.transform.SetParent(currentRow!.transform, false);
                    }
                }
                else {
                    int rowIndex = -1;
                    int columnIndex = 0;
                    GameObject? currentColumn = null;
                    foreach (Cell cell in cells) {
                        // A new column starts with the first cell, or when columnIndex reaches
                        // numberOfCellsInRow - 1, but only while fewer than numberOfRows columns
                        // exist; after that, any extra cells go into the last column. For 5 cells
                        // (2, 2), cells 0 and 1 go to Column 1 and cells 2 to 4 go to Column 2.
                        if (rowIndex == -1 || columnIndex == numberOfCellsInRow - 1) {
                            if (rowIndex < numberOfRows - 1) {
                                rowIndex++;
                                columnIndex = 0;
                                currentColumn = new GameObject("Column " + (rowIndex + 1));
                                currentColumn.transform.SetParent(imagesContainer.transform, false);
                                var layoutGroup = currentColumn.AddComponent<VerticalLayoutGroup>();
                                layoutGroup.childAlignment = TextAnchor.MiddleCenter;
                                layoutGroup.childControlHeight = true;
                                layoutGroup.childControlWidth = true;
                                layoutGroup.childForceExpandHeight = true;
                                layoutGroup.childForceExpandWidth = true;
                            }
                        }
                        else {
                            columnIndex++;
                        }
                        cell.gameObject.transform.SetParent(currentColumn!.transform, false);
                    }
                }
            }
            void Sort() {
                // An empty layout uses best fit only for documents that aren't formulas, so
                // formula steps keep the order PlaceIntoLayoutGroups gave them.
                if (layout == "best" || (layout == "" && !loadedXml.IsDocumentTypeFormula())) {
                    SortBestFit();
                }
                else if (layout == "best_rows") {
                    SortBestFitRows();
                }
            }
            void SortBestFit() {
                foreach (Cell cell in cells) {
                    // Detaching every cell leaves the groups from PlaceIntoLayoutGroups empty but
                    // in place; they act as the bins for the greedy pass.
                    cell.gameObject.transform.SetParent(null, false);
                }
                // Greedy packing puts the tallest remaining cell into the currently shortest
                // column until cells is empty. Heights 300, 200, 150 and 100 in two columns give
                // 300 and 100 in one column, and 200 and 150 in the other.
                while (cells.Count > 0) {
                    RemoveTallest().transform.SetParent(GetShortestColumn().transform, false);
                }
                var columnsInOrder = new List<Transform>();
                // Sort into: shortest - tallest - medium - medium - tallest - shortest, with the tallest column in the center.
                imagesContainer.SortByChildCount(false);
                // Takes ceil(n/2) columns from the SortByChildCount(false) order and floor(n/2)
                // from the SortByChildCount(true) order; with 5 columns that is 3 plus 2.
                for (int i = 0; i < Mathf.CeilToInt(imagesContainer.transform.childCount / 2f); i++) {
                    columnsInOrder.Add(imagesContainer.transform.GetChild(i));
                }
                imagesContainer.SortByChildCount(true);
                for (int i = 0; i < Mathf.FloorToInt(imagesContainer.transform.childCount / 2f); i++) { //otherwise we would duplicate the center column
                    columnsInOrder.Add(imagesContainer.transform.GetChild(i));
                }
                // Sibling indices are assigned from the back, so the first collected column gets
                // the last index.
                for (int i = 0; i < columnsInOrder.Count; i++) {
                    columnsInOrder[i].SetSiblingIndex(columnsInOrder.Count - i - 1);
                }
                // Columns alternate between increasing and decreasing height order, and the
                // direction flips for the next column only after a column whose cells all share
                // one height.
                bool order = true;
                foreach (Transform columnTransform in imagesContainer.transform) {
                    if (order) {
                        columnTransform.gameObject.SortChildOrder(ChildHeightIncreasingComparer);
                    }
                    else {
                        columnTransform.gameObject.SortChildOrder(ChildHeightDecreasingComparer);
                    }
                    if (AllCellsHaveSameHeight(columnTransform)) {
                        order = !order;
                    }
                }
            }
            // Row counterpart of SortBestFit: the widest cell goes into the narrowest row, and
            // cells are ordered by width within each row.
            void SortBestFitRows() {
                foreach (Cell cell in cells) {
                    cell.gameObject.transform.SetParent(null, false);
                }
                while (cells.Count > 0) {
                    RemoveWidest().transform.SetParent(GetNarrowestRow().transform, false);
                }
                var rowsInOrder = new List<Transform>();
                // Sort into: shortest - tallest - medium - medium - tallest - shortest, with the tallest column in the center.
                imagesContainer.SortByChildCount(false);
                for (int i = 0; i < Mathf.CeilToInt(imagesContainer.transform.childCount / 2f); i++) {
                    rowsInOrder.Add(imagesContainer.transform.GetChild(i));
                }
                imagesContainer.SortByChildCount(true);
                for (int i = 0; i < Mathf.FloorToInt(imagesContainer.transform.childCount / 2f); i++) { //otherwise we would duplicate the center column
                    rowsInOrder.Add(imagesContainer.transform.GetChild(i));
                }
                for (int i = 0; i < rowsInOrder.Count; i++) {
                    rowsInOrder[i].SetSiblingIndex(rowsInOrder.Count - i - 1);
                }
                bool order = true;
                foreach (Transform rowTransform in imagesContainer.transform) {
                    if (order) {
                        rowTransform.gameObject.SortChildOrder(ChildWidthIncreasingComparer);
                    }
                    else {
                        rowTransform.gameObject.SortChildOrder(ChildWidthDecreasingComparer);
                    }
                    if (AllCellsHaveSameWidth(rowTransform)) {
                        order = !order;
                    }
                }
            }
            PlaceIntoLayoutGroups();
            Sort();
            return ComputeMaxSize();
        }

        /// <summary>
        /// Wraps one media and its optional caption in a padded, outlined vertical group, and
        /// reports the size that group needs. image must be set before width or height is read.
        /// </summary>
        private class Cell : MonoBehaviour {
            public const int STROKE_WEIGHT = 2;
            const int SPACING_VALUE = 20;
            const int PADDING_VALUE = 22;
            public static readonly Color STROKE_COLOR = Color.black;
            Vector2 SPACING;
            RectOffset PADDING;
            Zalnonex.Platform.TextField.TextFieldBase? _caption;
            LoadedMedia? _image;
            VerticalLayoutGroup? _verticalLayoutGroupComponent;

            void Awake() { // Since AddComponent ensures that Awake is called, we can put our logic here so that it will be in the right order whether or not the component is added dynamically.
                // Padding of 22 on every side and spacing of 20 between caption and image feed
                // directly into width and height below.
                SPACING = new Vector2(SPACING_VALUE, SPACING_VALUE);
                PADDING = new RectOffset(PADDING_VALUE, PADDING_VALUE, PADDING_VALUE, PADDING_VALUE);
                // The RectTransform gives the layout group and outline a rect to work on.
                gameObject.AddComponent<RectTransform>();
                _verticalLayoutGroupComponent = gameObject.AddComponent<VerticalLayoutGroup>();
                _verticalLayoutGroupComponent.childAlignment = TextAnchor.MiddleCenter;
                _verticalLayoutGroupComponent.childControlHeight = true;
                _verticalLayoutGroupComponent.childControlWidth = true;
                // Children keep their preferred heights instead of being stretched to fill the
                // cell vertically.
                _verticalLayoutGroupComponent.childForceExpandHeight = false;
                _verticalLayoutGroupComponent.childForceExpandWidth = true;
                _verticalLayoutGroupComponent.padding = PADDING;
                _verticalLayoutGroupComponent.spacing = SPACING.x;
                // Add an outline around the cell.
                var strokeHighlight = gameObject.AddComponent<RawImageRounded>();
                // A transparent fill with a constant-weight inner stroke of 1 gives the cell an
                // outline only.
                strokeHighlight.color = Color.clear;
                strokeHighlight.strokeColor = STROKE_COLOR;
                strokeHighlight.strokeWeight = 1;
                strokeHighlight.strokeType = RawImageRounded.StrokeType.Inner;
                strokeHighlight.constantStrokeWeight = true;
            }

            public Zalnonex.Platform.TextField.TextFieldBase caption {
                set => _caption = value;
            }

            public LoadedMedia image {
                set => _image = value;
            }

            /// <summary>
            /// Texture width plus horizontal padding; a 300-wide texture gives 344.
            /// </summary>
            public float width => _image!.textureSize.x + _verticalLayoutGroupComponent!.padding.horizontal;

            /// <summary>
            /// With a caption, the height adds the caption's text height and the spacing; a
            /// 200-high texture with a 30-high caption gives 200 + 30 + 20 + 44 = 294, and 244
            /// without the caption.
            /// </summary>
            public float height => (_caption != null) ? _image!.textureSize.y + _caption.textHeight + _verticalLayoutGroupComponent!.spacing + _verticalLayoutGroupComponent.padding.vertical : _image!.textureSize.y + _verticalLayoutGroupComponent!.padding.vertical;
        }

        /// <summary>
        /// Constant false, so the srg_ attribute handling and the layout options read from xml stay
        /// inactive.
        /// </summary>
        bool isScreenShotMaker => false;

        /// <summary>
        /// Evaluates to an empty string while isScreenShotMaker is false, which selects the column
        /// branches throughout.
        /// </summary>
        string layout => isScreenShotMaker ? xml.GetString("@srg_tabs_layout") : "";

        /// <summary>
        /// Rows are stacked with a vertical group and columns are placed side by side with a
        /// horizontal group. imagesContainer must already be set by Start, because the access is
        /// null-forgiving.
        /// </summary>
        protected override void ProcessLoadedXml() {
            if (layout == "sequential_rows" || layout == "best_rows") {
                VerticalLayoutGroup layoutGroup = imagesContainer!.AddComponent<VerticalLayoutGroup>();
                layoutGroup.childAlignment = TextAnchor.MiddleCenter;
            }
            else {
                HorizontalLayoutGroup layoutGroup = imagesContainer!.AddComponent<HorizontalLayoutGroup>();
                layoutGroup.childAlignment = TextAnchor.MiddleCenter;
            }
            LoadMedia(loadedXml);
        }

        /// <summary>
        /// Stops every IPlayable found on the direct children of imagesContainer, waits one frame,
        /// then plays those marked autoStart. defaultTextureSize isn't used here.
        /// </summary>
        protected override void Complete(Vector2 defaultTextureSize) {
            System.Collections.IEnumerator ProcessSequence() {
                foreach (Transform child in imagesContainer!.transform) {
                    if (child.GetComponent<IPlayable>() != null) {
                        child.GetComponent<IPlayable>().Stop();
                    }
                }
                yield return null;
                foreach (Transform child in imagesContainer.transform) {
                    if (child.GetComponent<IPlayable>() != null && child.GetComponent<IPlayable>().autoStart) {
                        child.GetComponent<IPlayable>().Play();
                    }
                }
            }
            StartCoroutine(ProcessSequence());
            // Ready-to-display is dispatched right away, without waiting for the coroutine's
            // second frame.
            DispatchReadyToDisplay();
        }

        /// <summary>
        /// Reports true, matching the autoStart handling done in Complete's coroutine.
        /// </summary>
        public override bool willHandleAutoStart => true;
    }
}
