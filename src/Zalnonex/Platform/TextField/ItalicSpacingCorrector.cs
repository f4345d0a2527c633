/*
 * Moves the characters after an italic run to the left, so the gap left by the slanted last italic
 * glyph closes. Start looks for a TextMeshProUGUI among the children. Only if it finds one does it
 * listen to TextMesh Pro's global text-changed event. OnTextChanged ignores events from other text
 * objects and calls FixItalicSpacing, which edits the generated mesh vertices in place and then
 * pushes them back with UpdateVertexData.
 */
using TMPro;
using UnityEngine;

namespace Zalnonex.Platform.TextField {
    public class ItalicSpacingCorrector : MonoBehaviour {
        private TextMeshProUGUI _textMeshProUGuiComponent;

        private void Start() {
            _textMeshProUGuiComponent = gameObject.GetComponentInChildren<TextMeshProUGUI>();
            if (_textMeshProUGuiComponent != null) {
                TMPro_EventManager.TEXT_CHANGED_EVENT.Add(OnTextChanged);
            }
        }

        private void OnDestroy() {
            // Removal runs even when Start never subscribed because no text component was found.
            TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(OnTextChanged);
        }

        private void OnTextChanged(Object obj) {
            if (obj == _textMeshProUGuiComponent) {
                FixItalicSpacing();
            }
        }

        private void FixItalicSpacing() {
            var textInfo = _textMeshProUGuiComponent.textInfo;
            var characterCount = textInfo.characterCount;
            if (characterCount > 0) {
                var characterXOffset = new Vector3(0, 0, 0);

                // Stops one short of the end because each step also reads character i + 1.
                for (var i = 0; i < characterCount - 1; i++) {
                    // Acts only at an italic-to-upright boundary inside one line, so a boundary
                    // that falls across a line break gets no shift.
                    if (textInfo.characterInfo[i].isVisible && textInfo.characterInfo[i].style.HasFlag(FontStyles.Italic) && !textInfo.characterInfo[i + 1].style.HasFlag(FontStyles.Italic) && textInfo.characterInfo[i].lineNumber == textInfo.characterInfo[i + 1].lineNumber) {
                        int j, lineNumber;
                        var vertexIndexBottomLeft = textInfo.characterInfo[i].vertexIndex;
                        var materialReferenceIndex = textInfo.characterInfo[i].materialReferenceIndex;
                        var vertices = textInfo.meshInfo[materialReferenceIndex].vertices;

                        // Horizontal distance between the first two vertices of the glyph's quad;
                        // the shift is a quarter of it, so a width of 8 gives spaceWidth 4 and an
                        // offset of -2.
                        var width = vertices[vertexIndexBottomLeft + 1].x - vertices[vertexIndexBottomLeft].x;
                        var spaceWidth = width / 2;
                        characterXOffset.x = -spaceWidth / 2;

                        // Moves every visible character after the boundary up to the end of the
                        // line; a later boundary on the same line adds its own shift on top of
                        // this one.
                        for (j = i + 1, lineNumber = textInfo.characterInfo[i].lineNumber; j < characterCount && textInfo.characterInfo[j].lineNumber == lineNumber; j++) {
                            if (textInfo.characterInfo[j].isVisible) {
                                var vertexIndex = textInfo.characterInfo[j].vertexIndex;
                                int index = textInfo.characterInfo[j].materialReferenceIndex;
                                var vertices2 = textInfo.meshInfo[index].vertices;
                                vertices2[vertexIndex] += characterXOffset;
                                vertices2[vertexIndex + 1] += characterXOffset;
                                vertices2[vertexIndex + 2] += characterXOffset;
                                vertices2[vertexIndex + 3] += characterXOffset;
                            }
                        }
                    }
                }

                _textMeshProUGuiComponent.UpdateVertexData(TMP_VertexDataUpdateFlags.Vertices);
            }
        }
    }
}
