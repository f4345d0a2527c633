/*
 * Draws two full-width horizontal bars along the top of the rect: a thin upper bar and a second
 * one just below it with a gap between.
 */
using UnityEngine;

namespace UnityEngine.UI {
    // RawImageBaseを継承することで、
    // 画像を切り取ったカスタムメッシュの生成と
    // アンチエイリアシングを両方持つUI要素を作ることができる
    public class RawImageFormulaDoubleBar : RawImageBase {
        protected RawImageFormulaDoubleBar() {}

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
        
                // Both bars are 2 tall with 4 between them. With yMax = 10 the upper bar covers y
                // 8 to 10 and the lower bar y 2 to 4.
                float barHeight = 2;
                float barSpace = 4;
                
                AddVertex(vh,new Vector3(r.xMin, r.yMax-barHeight), color, r);
                AddVertex(vh,new Vector3(r.xMax, r.yMax-barHeight), color, r);
                AddVertex(vh,new Vector3(r.xMax, r.yMax), color, r);
                AddVertex(vh,new Vector3(r.xMin, r.yMax), color, r);
                vh.AddTriangle(0, 1, 2);
                vh.AddTriangle(2, 3, 0);
                
                // The second quad's vertices are 4 to 7, so its triangle indices are offset by 4.
                // Both quads list their corners bottom-left, bottom-right, top-right, top-left.
                AddVertex(vh,new Vector3(r.xMin, r.yMax-barHeight-barSpace-barHeight), color, r);
                AddVertex(vh,new Vector3(r.xMax, r.yMax-barHeight-barSpace-barHeight), color, r);
                AddVertex(vh,new Vector3(r.xMax, r.yMax-barSpace-barHeight), color, r);
                AddVertex(vh,new Vector3(r.xMin, r.yMax-barSpace-barHeight), color, r);
                vh.AddTriangle(4, 5, 6);
                vh.AddTriangle(6, 7, 4);
            }
        }
    }
}
