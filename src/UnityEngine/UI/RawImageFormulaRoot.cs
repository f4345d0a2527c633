/*
 * Draws a four-segment polyline with AddLine. It starts with a short thin tick rising from the
 * left, drops to the bottom, climbs to the top, then runs along the top edge to the right.
 */
using UnityEngine;

namespace UnityEngine.UI {
    // RawImageBaseを継承することで、
    // 画像を切り取ったカスタムメッシュの生成と
    // アンチエイリアシングを両方持つUI要素を作ることができる
    public class RawImageFormulaRoot : RawImageBase {
        protected RawImageFormulaRoot() {}
        
        protected override void OnPopulateMesh(VertexHelper vh) {
            // テクスチャを指定されていない場合は中止
            var texture = mainTexture;
            vh.Clear();
            
            // Vertical offset of the tick's two ends from the rect's middle height.
            var space = 4;
            if (texture != null) {
                //src:https://github.com/Unity-Technologies/uGUI/blob/f9d9b46c97208789bc30a27cd9ecdc03d21547d8/UnityEngineUI/UI/Core/Image.cs#L1063-L1068
                var r = GetPixelAdjustedRect();
                if (r.width == 0f || r.height == 0f) {
                    return;
                }

                // Points sit at fixed offsets from the left edge. With xMin 0 the tick goes from
                // (0, centre-4) to (8, centre+4), the drop ends at x 16 and the climb at x 24. The
                // first segment is 2 thick, the rest 4.
                var v0 = new Vector2(r.min.x, r.center.y - space);
                var v1 = new Vector2(r.min.x + 8, r.center.y + space);
                var v2 = new Vector2(r.min.x + 16, r.min.y);
                var v3 = new Vector2(r.min.x + 24, r.max.y);
                var v4 = new Vector2(r.max.x, r.max.y);
                
                // 線を描く
                AddLine(vh, v0, v1, 2, color, r);
                AddLine(vh, v1, v2, 4, color, r);
                AddLine(vh, v2, v3, 4, color, r);
                AddLine(vh, v3, v4, 4, color, r);
            }
        }
    }
}
