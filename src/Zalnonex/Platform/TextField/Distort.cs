/*
 * Bends the glyph quads of a TextMesh Pro text so the text follows a quadrilateral taken from a
 * ControlFillQuadrilateralDistort. Setting controlFillQuadrilateralDistortComponent supplies the
 * corner anchors and an optional alpha. Redraw then copies eight world-space anchors, rebuilds the
 * undistorted mesh with ForceMeshUpdate, and adds to each vertex a displacement worked out from
 * how far each distorted corner sits from its undistorted corner. Enabling the component redraws
 * it and disabling it regenerates the plain mesh, so the distortion is only present while the
 * component is enabled.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Controls;
using System;
using UnityEngine;
using TMPro;

namespace Zalnonex.Platform.TextField
{
  /// <summary>
  /// Distorts rectangular text into a quadrilateral shape.
  /// This component adjusts individual text element mesh vertices and may negatively
  /// impact performance with excessive text. This component is used to fill a
  /// <see cref="ControlFillQuadrilateralDistort"/>.
  /// </summary>
  [RequireComponent(typeof(TMP_Text))]
  [DisallowMultipleComponent]
  public class Distort : MonoBehaviour
  {
    // Private Variables ==========================
    private Vector2 _bottomLeftAnchor = new Vector2(0f, 0f);
    /// <summary>
    /// Undistorted corners in world space, copied from the fill component by SetAnchors; the
    /// bottom-left and top-right pair also define the rect passed to Project for every vertex.
    /// </summary>
    private Vector2 _topLeftAnchor = new Vector2(0f, 0f);
    private Vector2 _topRightAnchor = new Vector2(0f, 0f);
    private Vector2 _bottomRightAnchor = new Vector2(0f, 0f);
    /// <summary>
    /// World-space corners of the target quadrilateral, each paired with the same corner of the
    /// undistorted set above.
    /// </summary>
    private Vector2 _bottomLeftDistortedAnchor = new Vector2(0f, 0f);
    private Vector2 _topLeftDistortedAnchor = new Vector2(0f, 0f);
    private Vector2 _topRightDistortedAnchor = new Vector2(0f, 0f);
    private Vector2 _bottomRightDistortedAnchor = new Vector2(0f, 0f);
    /// <summary>
    /// Local-space corner displacements (distorted minus undistorted), recomputed by ComputeOffsets
    /// on every UpdateVerts pass and handed to Project for each vertex.
    /// </summary>
    private Vector2 _bottomLeftOffset = new Vector2(0f, 0f);
    private Vector2 _topLeftOffset = new Vector2(0f, 0f);
    private Vector2 _topRightOffset = new Vector2(0f, 0f);
    private Vector2 _bottomRightOffset = new Vector2(0f, 0f);
    
    private TMP_Text _textComponent = null;
    private ControlFillQuadrilateralDistort _controlFillQuadrilateralDistortComponent = null;
    
    /// <summary>
    /// Alpha forced onto the text on each Redraw, in the range 0 to 1; -1 means the text's own
    /// alpha is left untouched.
    /// </summary>
    private float _updateAlphaValue = -1f;

    /// <summary>
    /// Sets the component that was used to fill this text.
    /// </summary>
    public ControlFillQuadrilateralDistort controlFillQuadrilateralDistortComponent {
      set {
        _controlFillQuadrilateralDistortComponent = value;
        if (_controlFillQuadrilateralDistortComponent != null) {
          if (_controlFillQuadrilateralDistortComponent.xml.NodeHasValue("@alpha")) {
            // The @alpha attribute is read as a percentage: 75 gives 0.75, while 150 clamps to 1
            // and -20 clamps to 0.
            _updateAlphaValue = Mathf.Clamp01(_controlFillQuadrilateralDistortComponent.xml.GetInt("@alpha") / 100f);
          } else {
            _updateAlphaValue = -1f;
          }
        } else {
          _updateAlphaValue = -1f;
        }
      }
    }
    
    /// <summary>
    /// Assigns value to the anchor through the reference; when the two are already equal the field
    /// is left as is.
    /// </summary>
    internal static void ChangeAnchor(ref Vector2 anchor, Vector2 value) {
      if (anchor != value) {
        anchor = value;
      }
    }
    
    // Events ==========================
    private void Awake() {
      // Cached once; RequireComponent keeps a TMP_Text on this object, and Redraw and the vertex
      // methods use this reference without a null check.
      _textComponent = gameObject.GetComponent<TMP_Text>();
    }
    
    private void OnEnable() {
      Redraw();
    }
    
    private void OnDisable() {
      // Rebuilding the mesh discards the vertex offsets, so a disabled component leaves the text
      // undistorted.
      ResetVertexPositions();
    }
    
    // Public Methods ==========================
    /// <summary>
    /// Redraws graphic.
    /// </summary>
    public void Redraw() {
      if (enabled) {
        // -1 is the value set when there is no fill component or it has no @alpha attribute.
        if (_updateAlphaValue != -1f) {
          _textComponent.alpha = _updateAlphaValue;
        }
        SetAnchors();
        // The mesh must be regenerated before UpdateVerts, because UpdateVerts adds offsets to the
        // current vertices; without this reset each Redraw would stack another displacement on top
        // of the previous one.
        ResetVertexPositions();
        UpdateVerts();
      }
    }
    
    // Private Methods ==========================
    private void UpdateVerts() {
      // Adjusts individual text element mesh vertices to distort into a quadrilateral.
      TMP_TextInfo textInfo = _textComponent.textInfo;
      // Empty text skips the whole pass, including ComputeOffsets and UpdateVertexData.
      int count = textInfo.characterCount;
      if (count > 0){
        ComputeOffsets();
        Vector2 bottomLeftAnchor = gameObject.transform.InverseTransformPoint(_bottomLeftAnchor);
        Vector2 topRightAnchor = gameObject.transform.InverseTransformPoint(_topRightAnchor);
        // The rect spans the undistorted quad in local space from its bottom-left to its top-right
        // corner; e.g. local corners (-50,-10) and (50,10) give a rect at (-50,-10) with width 100
        // and height 20.
        Rect rect = new Rect(bottomLeftAnchor.x, bottomLeftAnchor.y,
            topRightAnchor.x - bottomLeftAnchor.x, topRightAnchor.y - bottomLeftAnchor.y);
        for (int i = 0; i < count; ++i) {
          // Characters with isVisible false, such as spaces, have no quad to move.
          if (textInfo.characterInfo[i].isVisible) {
            // Each visible character owns four consecutive vertices starting at vertexIndex,
            // inside the mesh of the material it is drawn with.
            int index = textInfo.characterInfo[i].vertexIndex;
            int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
            Vector3[] vertices = textInfo.meshInfo[materialIndex].vertices;
            // Project's result is added to the vertex rather than replacing it, so it acts as a
            // displacement computed from the vertex's place in rect and the four corner offsets.
            Vector3 newVertex1 = ((Vector2)vertices[index + 0]).Project(rect, _bottomLeftOffset, _bottomRightOffset, _topLeftOffset, _topRightOffset);
            Vector3 newVertex2 = ((Vector2)vertices[index + 1]).Project(rect, _bottomLeftOffset, _bottomRightOffset, _topLeftOffset, _topRightOffset);
            Vector3 newVertex3 = ((Vector2)vertices[index + 2]).Project(rect, _bottomLeftOffset, _bottomRightOffset, _topLeftOffset, _topRightOffset);
            Vector3 newVertex4 = ((Vector2)vertices[index + 3]).Project(rect, _bottomLeftOffset, _bottomRightOffset, _topLeftOffset, _topRightOffset);
            vertices[index] = vertices[index] + newVertex1;
            vertices[index + 1] = vertices[index + 1] + newVertex2;
            vertices[index + 2] = vertices[index + 2] + newVertex3;
            vertices[index + 3] = vertices[index + 3] + newVertex4;
          }
        }
        // Pushes the edited vertex arrays to the rendered meshes; without this call the changes
        // stay in textInfo only.
        _textComponent.UpdateVertexData();
      }
    }
    
    private void ResetVertexPositions() {
      // Regenerates the mesh and textInfo from the text, discarding any earlier distortion.
      _textComponent.ForceMeshUpdate();
    }
    
    private void SetAnchors() {
      // With no fill component the previous anchors are kept.
      if (_controlFillQuadrilateralDistortComponent != null) {
        ChangeAnchor(ref _topLeftAnchor, _controlFillQuadrilateralDistortComponent.GetTopLeftAnchor());
        ChangeAnchor(ref _topRightAnchor, _controlFillQuadrilateralDistortComponent.GetTopRightAnchor());
        ChangeAnchor(ref _bottomLeftAnchor, _controlFillQuadrilateralDistortComponent.GetBottomLeftAnchor());
        ChangeAnchor(ref _bottomRightAnchor, _controlFillQuadrilateralDistortComponent.GetBottomRightAnchor());
        ChangeAnchor(ref _topLeftDistortedAnchor,
            _controlFillQuadrilateralDistortComponent.GetTopLeftDistortedAnchor(true));
        ChangeAnchor(ref _topRightDistortedAnchor,
            _controlFillQuadrilateralDistortComponent.GetTopRightDistortedAnchor(true));
        ChangeAnchor(ref _bottomLeftDistortedAnchor,
            _controlFillQuadrilateralDistortComponent.GetBottomLeftDistortedAnchor(true));
        ChangeAnchor(ref _bottomRightDistortedAnchor,
            _controlFillQuadrilateralDistortComponent.GetBottomRightDistortedAnchor(true));
      }
    }
    
    /// <summary>
    /// Both anchor sets go through InverseTransformPoint, so the offsets are in this object's local
    /// space like the mesh vertices; e.g. a bottom-left anchor at local (0,0) whose distorted
    /// anchor is at local (5,-3) gives a _bottomLeftOffset of (5,-3).
    /// </summary>
    private void ComputeOffsets() {
      // Convert to this game object space coordinates.
      Vector2 bottomLeftAnchor = gameObject.transform.InverseTransformPoint(_bottomLeftAnchor);
      Vector2 topLeftAnchor = gameObject.transform.InverseTransformPoint(_topLeftAnchor);
      Vector2 topRightAnchor = gameObject.transform.InverseTransformPoint(_topRightAnchor);
      Vector2 bottomRightAnchor = gameObject.transform.InverseTransformPoint(_bottomRightAnchor);
      Vector2 bottomLeftDistortedAnchor = gameObject.transform.InverseTransformPoint(_bottomLeftDistortedAnchor);
      Vector2 topLeftDistortedAnchor = gameObject.transform.InverseTransformPoint(_topLeftDistortedAnchor);
      Vector2 topRightDistortedAnchor = gameObject.transform.InverseTransformPoint(_topRightDistortedAnchor);
      Vector2 bottomRightDistortedAnchor = gameObject.transform.InverseTransformPoint(_bottomRightDistortedAnchor);

      // Compute distortion offsets in this game object space.
      _bottomLeftOffset = bottomLeftDistortedAnchor - bottomLeftAnchor;
      _topLeftOffset = topLeftDistortedAnchor - topLeftAnchor;
      _topRightOffset = topRightDistortedAnchor - topRightAnchor;
      _bottomRightOffset = bottomRightDistortedAnchor - bottomRightAnchor;
    }
  }
}
