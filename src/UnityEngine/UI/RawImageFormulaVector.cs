/*
 * Draws a horizontal shaft near the top of the rect with an arrowhead at its right end. It is
 * built from three quads: the shaft and two short strokes that meet the shaft's right end.
 */
using UnityEngine;

namespace UnityEngine.UI {
    // RawImageBaseを継承することで、
    // 画像を切り取ったカスタムメッシュの生成と
    // アンチエイリアシングを両方持つUI要素を作ることができる
    public class RawImageFormulaVector : RawImageBase {
        protected RawImageFormulaVector() {}
        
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
        
                // All offsets hang from yMax. With yMax = 10 the shaft spans y 5.5 to 7.5, and
                // both head strokes start 10 left of xMax: the upper at y 8 to 10, the lower at y
                // 3 to 5.
                float barHeight = 5;
                float barWidth = 10;
                float space = 2;
                
                // Shaft, vertices 0 to 3: space (2) thick and the full width of the rect.
                AddVertex(vh,new Vector3(r.xMin, r.yMax-barHeight*0.5f-space), color, r);
                AddVertex(vh,new Vector3(r.xMax, r.yMax-barHeight*0.5f-space), color, r);
                AddVertex(vh,new Vector3(r.xMax, r.yMax-barHeight*0.5f), color, r);
                AddVertex(vh,new Vector3(r.xMin, r.yMax-barHeight*0.5f), color, r);
                vh.AddTriangle(0, 1, 2);
                vh.AddTriangle(2, 3, 0);
                
                // Upper stroke, vertices 4 to 7: it slants down from above the shaft to the
                // shaft's right end.
                AddVertex(vh,new Vector3(r.xMax-barWidth, r.yMax-space), color, r);
                AddVertex(vh,new Vector3(r.xMax-barWidth, r.yMax), color, r);
                AddVertex(vh,new Vector3(r.xMax, r.yMax-barHeight*0.5f), color, r);
                AddVertex(vh,new Vector3(r.xMax, r.yMax-barHeight*0.5f-space), color, r);
                vh.AddTriangle(4, 5, 6);
                vh.AddTriangle(6, 7, 4);

                AddVertex(vh,new Vector3(r.xMax-barWidth, r.yMax-barHeight-space), color, r);
                AddVertex(vh,new Vector3(r.xMax-barWidth, r.yMax-barHeight), color, r);
                AddVertex(vh,new Vector3(r.xMax, r.yMax-barHeight*0.5f-space), color, r);
                AddVertex(vh,new Vector3(r.xMax, r.yMax-barHeight*0.5f), color, r);
                // Vertices 8 to 11 were added as left bottom, left top, right bottom, right top.
                // Walking them 8, 9, 11, 10 goes round the outline instead of crossing it.
                vh.AddTriangle(8, 9, 11);
                vh.AddTriangle(11, 10, 8);
                
            }
        }
    }
}
