/*
 * Builds a UI mesh with two parts: a slanted vertical band through the middle of the rect, and two
 * small triangles that point left and right away from the band at a height set by arrowPivotY.
 * Each setter stores its value and calls SetVerticesDirty so OnPopulateMesh rebuilds the mesh. The
 * rect property repeats the same tilt and pivot arithmetic in world space, so the focus rect
 * follows the drawn arrows.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using UnityEngine;

namespace UnityEngine.UI {
    // RawImageBaseを継承することで、
    // 画像を切り取ったカスタムメッシュの生成と
    // アンチエイリアシングを両方持つUI要素を作ることができる
    public class RawImageForRevealDivider : RawImageBase, IFocusRectProvider {
        protected RawImageForRevealDivider() { }

        [SerializeField]
        private float _angle = 8;

        /// <summary>
        /// Slant of the band in degrees. 0 keeps it upright, and positive values lean its top to
        /// the right (see the tilt trace in OnPopulateMesh).
        /// </summary>
        public float angle {
            get {
                return _angle;
            }
            set {
                _angle = value;
                SetVerticesDirty();
            }
        }
        

        
        [SerializeField]
        private float _lineThickness = 12;

        public float lineThickness {
            get {
                return _lineThickness;
            }
            set {
                _lineThickness = value;
                SetVerticesDirty();
            }
        }
        
        
        
        [SerializeField]
        private float _arrowPivotY = 0.5f;

        /// <summary>
        /// Where along the band the arrows sit: 0 at the bottom edge, 1 at the top. Mathf.Lerp
        /// clamps values outside 0..1 to those ends.
        /// </summary>
        public float arrowPivotY {
            get {
                return _arrowPivotY;
            }
            set {
                _arrowPivotY = value;
                SetVerticesDirty();
            }
        }



        /// <summary>
        /// Arrow size and gap in local units: each arrow is 20 by 20 with its base 14 from the
        /// band's centre line, so the pair spans 68 by 20.
        /// </summary>
        private const float ARROW_WIDTH = 20;
        private const float ARROW_HEIGHT = 20;
        private const float ARROW_DISTANCE_X = 14;
        
        
        protected override void OnPopulateMesh(VertexHelper vh) {
            // テクスチャを指定されていない場合は中止
            var texture = mainTexture;
            vh.Clear();
            if (texture != null) {
                //src:https://github.com/Unity-Technologies/uGUI/blob/f9d9b46c97208789bc30a27cd9ecdc03d21547d8/UnityEngineUI/UI/Core/Image.cs#L1063-L1068
                var r = GetPixelAdjustedRect();
                if (r.width == 0f || r.height == 0f) {
                    return;
                }

                var regionAABB = new Vector4(r.x + r.width * 0.5f - lineThickness * 0.5f,
                                                r.y,
                                                r.x + r.width * 0.5f + lineThickness * 0.5f,
                                                r.y + r.height);

                // Applied with opposite signs at bottom and top. For height 100 and angle 8,
                // tan(98°) ≈ -7.12, so tilt ≈ -7.03: the bottom shifts 7 left and the top 7 right.
                // At angle 0 the tangent is huge and tilt is near zero.
                var tilt = r.height / Mathf.Tan((angle + 90) * Mathf.Deg2Rad) * 0.5f;
                AddVertex(vh,new Vector3(regionAABB.x+tilt, regionAABB.y), color, r);
                AddVertex(vh,new Vector3(regionAABB.x-tilt, regionAABB.w), color, r);
                AddVertex(vh,new Vector3(regionAABB.z-tilt, regionAABB.w), color, r);
                AddVertex(vh,new Vector3(regionAABB.z+tilt, regionAABB.y), color, r);
                vh.AddTriangle(0, 1, 2);
                vh.AddTriangle(2, 3, 0);
                
                // Lerps between the band's centre at the bottom (center.x + tilt) and at the top
                // (center.x - tilt), so the pivot stays on the slanted centre line at any height.
                var arrowPivot = new Vector2(Mathf.Lerp(r.center.x + tilt, r.center.x - tilt, arrowPivotY),
                    Mathf.Lerp(r.yMin, r.yMax, arrowPivotY));
                AddVertex(vh,new Vector3(arrowPivot.x-ARROW_DISTANCE_X-ARROW_WIDTH, arrowPivot.y), color, r);
                AddVertex(vh,new Vector3(arrowPivot.x-ARROW_DISTANCE_X, arrowPivot.y+ARROW_HEIGHT*0.5f), color, r);
                AddVertex(vh,new Vector3(arrowPivot.x-ARROW_DISTANCE_X, arrowPivot.y-ARROW_HEIGHT*0.5f), color, r);
                vh.AddTriangle(4, 5, 6);
                AddVertex(vh,new Vector3(arrowPivot.x+ARROW_DISTANCE_X+ARROW_WIDTH, arrowPivot.y), color, r);
                AddVertex(vh,new Vector3(arrowPivot.x+ARROW_DISTANCE_X, arrowPivot.y-ARROW_HEIGHT*0.5f), color, r);
                AddVertex(vh,new Vector3(arrowPivot.x+ARROW_DISTANCE_X, arrowPivot.y+ARROW_HEIGHT*0.5f), color, r);
                vh.AddTriangle(7, 8, 9);
            }
        }

        /// <summary>
        /// World-space rect around both arrows, centred on the arrow pivot. Its offsets are taken
        /// from the transform's local origin using half the world height, so it matches the mesh
        /// when that origin is the rect's centre.
        /// </summary>
        public Rect rect {
            get {
                var origin = new Vector2();

                var thisRect = rectTransform.GetWorldRect();
                var tilt = thisRect.height / Mathf.Tan((angle + 90) * Mathf.Deg2Rad) * 0.5f;
                
                origin.x = 0;
                origin.y = 0;
                origin = rectTransform.TransformPoint(origin);
                origin.x += Mathf.Lerp(tilt, -tilt, arrowPivotY);
                origin.y += Mathf.Lerp(-thisRect.height * 0.5f, thisRect.height * 0.5f, arrowPivotY);
                
                // TransformVector applies the transform's rotation and scale to the 68 by 20 span;
                // a uniform scale of 2 gives 136 by 40, then centred on origin.
                var size = (Vector2)gameObject.transform.TransformVector(new Vector2(ARROW_DISTANCE_X * 2 + ARROW_WIDTH * 2, ARROW_HEIGHT));
                var rect = new Rect(origin - size * 0.5f, size);
                return rect;
            }
        }

    }
}
