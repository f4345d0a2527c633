/*
 * Builds one quad with a vertical left edge and a right edge slanted by angle, using the same tilt
 * formula as the divider band. The setter marks vertices dirty so the mesh is rebuilt.
 */
using UnityEngine;

namespace UnityEngine.UI {
    // RawImageBaseを継承することで、
    // 画像を切り取ったカスタムメッシュの生成と
    // アンチエイリアシングを両方持つUI要素を作ることができる
    public class RawImageForRevealMasker : RawImageBase {
        protected RawImageForRevealMasker() {}

        [SerializeField]
        private float _angle = 8;

        public float angle {
            get {
                return _angle;
            }
            set {
                _angle = value;
                SetVerticesDirty();
            }
        }
        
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

                // The quad spans one rect width centred on r.x, the rect's left edge. For r.x =
                // -50 and width 100 it runs from x = -100 to x = 0.
                var regionAABB = new Vector4(r.x - r.width * 0.5f,
                    r.y,
                    r.x + r.width - r.width*0.5f,
                    r.y + r.height);

                var tilt = r.height / Mathf.Tan((angle + 90) * Mathf.Deg2Rad) * 0.5f;
                AddVertex(vh,new Vector3(regionAABB.x, regionAABB.y), color, r);
                AddVertex(vh,new Vector3(regionAABB.x, regionAABB.w), color, r);
                // Only the right corners take the tilt (bottom +tilt, top -tilt), so with a
                // positive angle the right edge leans right toward the top.
                AddVertex(vh,new Vector3(regionAABB.z-tilt, regionAABB.w), color, r);
                AddVertex(vh,new Vector3(regionAABB.z+tilt, regionAABB.y), color, r);
                vh.AddTriangle(0, 1, 2);
                vh.AddTriangle(2, 3, 0);
            }
        }
    }
}
