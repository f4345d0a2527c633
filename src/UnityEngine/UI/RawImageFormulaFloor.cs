/*
 * Draws two L-shaped strokes in the rect's bottom corners. On each side, a 2-wide bar runs the
 * full height and joins an 8-long foot along the bottom that points inward. The four quads are
 * added in sequence, so each pair of triangles uses the next four vertex indices.
 */
using UnityEngine;

namespace UnityEngine.UI {
    // RawImageBaseを継承することで、
    // 画像を切り取ったカスタムメッシュの生成と
    // アンチエイリアシングを両方持つUI要素を作ることができる
    public class RawImageFormulaFloor : RawImageBase {
        protected RawImageFormulaFloor() {}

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
        
                // barWidth is the stroke thickness and barHeight the length of the foot, both in
                // local units.
                float barWidth = 2;
                float barHeight = 8;
                
                AddVertex(vh,new Vector3(r.xMin, r.yMin), color, r);
                AddVertex(vh,new Vector3(r.xMin, r.yMax), color, r);
                AddVertex(vh,new Vector3(r.xMin+barWidth, r.yMax), color, r);
                AddVertex(vh,new Vector3(r.xMin+barWidth, r.yMin), color, r);
                vh.AddTriangle(0, 1, 2);
                vh.AddTriangle(2, 3, 0);
                
                // The foot overlaps the vertical bar in the 2 by 2 corner square. With xMin = 0 it
                // spans x 0 to 8 and the bottom 2 units of the rect.
                AddVertex(vh,new Vector3(r.xMin, r.yMin), color, r);
                AddVertex(vh,new Vector3(r.xMin, r.yMin+barWidth), color, r);
                AddVertex(vh,new Vector3(r.xMin+barHeight, r.yMin+barWidth), color, r);
                AddVertex(vh,new Vector3(r.xMin+barHeight, r.yMin), color, r);
                vh.AddTriangle(4, 5, 6);
                vh.AddTriangle(6, 7, 4);
        
                // The right-hand L has its own constants, holding the same values as the left, so
                // the two sides match.
                float barWidth2 = 2;
                float barHeight2 = 8;
                
                AddVertex(vh,new Vector3(r.xMax-barWidth2, r.yMin), color, r);
                AddVertex(vh,new Vector3(r.xMax-barWidth2, r.yMax), color, r);
                AddVertex(vh,new Vector3(r.xMax, r.yMax), color, r);
                AddVertex(vh,new Vector3(r.xMax, r.yMin), color, r);
                vh.AddTriangle(8, 9, 10);
                vh.AddTriangle(10, 11, 8);
                
                // The right foot runs from xMax - 8 to xMax, pointing inward, and uses vertices 12
                // to 15.
                AddVertex(vh,new Vector3(r.xMax-barHeight2, r.yMin), color, r);
                AddVertex(vh,new Vector3(r.xMax-barHeight2, r.yMin+barWidth2), color, r);
                AddVertex(vh,new Vector3(r.xMax, r.yMin+barWidth2), color, r);
                AddVertex(vh,new Vector3(r.xMax, r.yMin), color, r);
                vh.AddTriangle(12, 13, 14);
                vh.AddTriangle(14, 15, 12);
            }
        }
    }
}
