/*
 * Generates a gear as a ring of quads between an inner hole radius and a profile that alternates
 * between a root radius and the outer radius, with an optional stick figure inside the hole. Every
 * setter clamps its value and marks vertices dirty. OnPopulateMesh clamps the serialized fields
 * again, since they can hold values that never passed through a setter. The figure's vertices are
 * appended after the ring's.
 */
using UnityEngine;

namespace UnityEngine.UI {
    // RawImageBaseを継承することで、
    // 画像を切り取ったカスタムメッシュの生成と
    // アンチエイリアシングを両方持つUI要素を作ることができる
    public class RawImageGear : RawImageBase {
        protected RawImageGear() {}

        private const int PERSON_HEAD_SEGMENT_COUNT = 16;

        /// <summary>
        /// Rotation of the tooth pattern in degrees. Positive turns counterclockwise, since it is
        /// added to the angles fed to Cos and Sin.
        /// </summary>
        [SerializeField]
        private float _rotation;

        [SerializeField]
        private bool _showAccessibilityPerson;

        [SerializeField]
        private int _toothCount = 8;

        /// <summary>
        /// Share of each tooth's angular step taken by the tooth; the rest is valley.
        /// </summary>
        [SerializeField]
        private float _toothWidthFactor = 0.5f;
        
        /// <summary>
        /// Share of the tooth's angle trimmed from each side at the tip. At 0.5 both tip corners
        /// reach the same angle, making a pointed tooth.
        /// </summary>
        [SerializeField]
        private float _toothTaperFactor = 0.25f;

        /// <summary>
        /// Root and hole radii are fractions of the outer radius, which is half the rect's shorter
        /// side.
        /// </summary>
        [SerializeField]
        private float _rootRadiusFactor = 0.78f;
        
        [SerializeField]
        private float _holeRadiusFactor = 0.34f;

        /// <summary>
        /// Figure size as a fraction of the hole radius. The stroke width below is a fraction of
        /// that size.
        /// </summary>
        [SerializeField]
        private float _personScale = 0.85f;

        [SerializeField]
        private float _personStrokeWidthFactor = 0.1f;

        public int toothCount {
            get {
                return _toothCount;
            }
            set {
                _toothCount = Mathf.Max(3, value);
                SetVerticesDirty();
            }
        }

        public float toothWidthFactor {
            get {
                return _toothWidthFactor;
            }
            set {
                _toothWidthFactor = Mathf.Clamp01(value);
                SetVerticesDirty();
            }
        }

        public float toothTaperFactor {
            get {
                return _toothTaperFactor;
            }
            set {
                _toothTaperFactor = Mathf.Clamp(value, 0, 0.5f);
                SetVerticesDirty();
            }
        }

        public float rootRadiusFactor {
            get {
                return _rootRadiusFactor;
            }
            set {
                _rootRadiusFactor = Mathf.Clamp(value, 0.01f, 1);
                // Lowering the root also pulls the hole down so it never exceeds the root. A hole
                // of 0.34 becomes 0.2 when root is set to 0.2.
                _holeRadiusFactor = Mathf.Min(_holeRadiusFactor, _rootRadiusFactor);
                SetVerticesDirty();
            }
        }

        public float holeRadiusFactor {
            get {
                return _holeRadiusFactor;
            }
            set {
                // The upper bound is the current root factor, so rootRadiusFactor must be raised
                // first to allow a larger hole.
                _holeRadiusFactor = Mathf.Clamp(value, 0, _rootRadiusFactor);
                SetVerticesDirty();
            }
        }
        
        public float rotation {
            get {
                return _rotation;
            }
            set {
                _rotation = value;
                SetVerticesDirty();
            }
        }

        public bool showAccessibilityPerson {
            get {
                return _showAccessibilityPerson;
            }
            set {
                _showAccessibilityPerson = value;
                SetVerticesDirty();
            }
        }

        public float personScale {
            get {
                return _personScale;
            }
            set {
                _personScale = Mathf.Clamp01(value);
                SetVerticesDirty();
            }
        }

        public float personStrokeWidthFactor {
            get {
                return _personStrokeWidthFactor;
            }
            set {
                _personStrokeWidthFactor = Mathf.Clamp(value, 0.01f, 0.5f);
                SetVerticesDirty();
            }
        }
        
        protected override void OnPopulateMesh(VertexHelper vh) {
            // テクスチャを指定されていない場合は中止
            var texture = mainTexture;
            vh.Clear();
            if (texture == null) {
                return;
            }

            // 矩形情報を使った処理前にエラーが出ていると頂点がないのでアサートに引っかかる問題があるため
            // ここで先に処理終了しておく
            // src:https://github.com/Unity-Technologies/uGUI/blob/f9d9b46c97208789bc30a27cd9ecdc03d21547d8/UnityEngineUI/UI/Core/Image.cs#L1063-L1068
            var r = GetPixelAdjustedRect();
            if (r.width == 0f || r.height == 0f) {
                return;
            }

            // 歯車の基本形を実装する
            int toothCount = Mathf.Max(3, _toothCount);
            // Re-applies the setters' limits to the raw fields, with the hole capped at the
            // clamped root.
            float toothWidthFactor = Mathf.Clamp01(_toothWidthFactor);
            float toothTaperFactor = Mathf.Clamp(_toothTaperFactor, 0, 0.5f);
            float rootRadiusFactor = Mathf.Clamp(_rootRadiusFactor, 0.01f, 1);
            float holeRadiusFactor = Mathf.Clamp(_holeRadiusFactor, 0, rootRadiusFactor);

            Vector2 center = new Vector2(r.x + r.width * 0.5f, r.y + r.height * 0.5f);
            // Half the shorter side keeps the gear inside the rect. A 200 by 100 rect gives outer
            // 50, root 39 and hole 17 with the defaults.
            float outerRadius = Mathf.Min(r.width, r.height) * 0.5f;
            float rootRadius = outerRadius * rootRadiusFactor;
            float holeRadius = outerRadius * holeRadiusFactor;
            // With 8 teeth and the defaults: step 45°, tooth 22.5°, valley 22.5°, taper 5.625°.
            // The code works in radians.
            float angleStep = Mathf.PI * 2f / toothCount;
            float toothAngleWidth = angleStep * toothWidthFactor;
            float valleyAngleWidth = angleStep - toothAngleWidth;
            float toothTaperAngle = toothAngleWidth * toothTaperFactor;
            float rotationRadian = _rotation * Mathf.Deg2Rad;

            // Each tooth adds six profile points. For tooth 0 with 8 teeth and no rotation these
            // are valley -22.5° and -11.25° at the root, tip -5.625° and 5.625° at the outer
            // radius, and 11.25° and 22.5° back at the root. The last point coincides with the
            // next tooth's first, so that quad has zero area.
            for (int i = 0; i < toothCount; ++i) {
                float valleyStart = rotationRadian + i * angleStep - angleStep * 0.5f;
                float valleyEnd = valleyStart + valleyAngleWidth * 0.5f;
                float toothRootEnd = valleyEnd + toothAngleWidth;
                float toothStart = valleyEnd + toothTaperAngle;
                float toothEnd = toothRootEnd - toothTaperAngle;
                float nextValleyStart = valleyStart + angleStep;

                // Each AddGearPoint call adds an inner vertex then an outer one, so profile point
                // k owns vertices 2k and 2k+1.
                AddGearPoint(vh, center, holeRadius, rootRadius, valleyStart, r);
                AddGearPoint(vh, center, holeRadius, rootRadius, valleyEnd, r);
                AddGearPoint(vh, center, holeRadius, outerRadius, toothStart, r);
                AddGearPoint(vh, center, holeRadius, outerRadius, toothEnd, r);
                AddGearPoint(vh, center, holeRadius, rootRadius, toothRootEnd, r);
                AddGearPoint(vh, center, holeRadius, rootRadius, nextValleyStart, r);
            }

            // One quad joins each profile point to the next, and the modulo wraps the last back to
            // the first to close the ring. 8 teeth give 48 points, 96 vertices and 96 triangles.
            int vertexCount = toothCount * 6;
            for (int i = 0; i < vertexCount; ++i) {
                int next = (i + 1) % vertexCount;
                int innerA = i * 2;
                int outerA = innerA + 1;
                int innerB = next * 2;
                int outerB = innerB + 1;
                vh.AddTriangle(innerA, outerA, outerB);
                vh.AddTriangle(outerB, innerB, innerA);
            }

            // Skipped when the hole radius is zero, since the figure is sized from it.
            if (_showAccessibilityPerson && holeRadius > 0) {
                AddAccessibilityPerson(vh, center, holeRadius, r);
            }
        }

        /// <summary>
        /// Places an inner and an outer vertex on the ray at angle (radians from +x), at the two
        /// given radii from center.
        /// </summary>
        private void AddGearPoint(VertexHelper vh, Vector2 center, float innerRadius, float outerRadius, float angle, Rect r) {
            Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            Vector2 inner = center + direction * innerRadius;
            Vector2 outer = center + direction * outerRadius;

            AddVertex(vh, new Vector3(inner.x, inner.y), color, r);
            AddVertex(vh, new Vector3(outer.x, outer.y), color, r);
        }

        /// <summary>
        /// All figure sizes scale from personRadius. With hole 17 and the defaults: personRadius
        /// 14.45, stroke about 1.45, head radius about 2.31.
        /// </summary>
        private void AddAccessibilityPerson(VertexHelper vh, Vector2 center, float holeRadius, Rect r) {
            float personRadius = holeRadius * Mathf.Clamp01(_personScale);
            float strokeWidth = personRadius * Mathf.Clamp(_personStrokeWidthFactor, 0.01f, 0.5f);
            float headRadius = personRadius * 0.16f;

            // Offsets from center: head near the top, arms raised out from the neck, body just
            // below centre, legs spread toward the bottom.
            Vector2 head = center + new Vector2(0, personRadius * 0.58f);
            Vector2 neck = center + new Vector2(0, personRadius * 0.27f);
            Vector2 leftArm = center + new Vector2(-personRadius * 0.68f, personRadius * 0.38f);
            Vector2 rightArm = center + new Vector2(personRadius * 0.68f, personRadius * 0.38f);
            Vector2 body = center + new Vector2(0, -personRadius * 0.08f);
            Vector2 leftLeg = center + new Vector2(-personRadius * 0.32f, -personRadius * 0.72f);
            Vector2 rightLeg = center + new Vector2(personRadius * 0.32f, -personRadius * 0.72f);

            AddCircleStroke(vh, head, headRadius, strokeWidth, PERSON_HEAD_SEGMENT_COUNT, r);
            AddLine(vh, leftArm, neck, strokeWidth, color, r);
            AddLine(vh, neck, rightArm, strokeWidth, color, r);
            AddLine(vh, neck, body, strokeWidth, color, r);
            AddLine(vh, body, leftLeg, strokeWidth, color, r);
            AddLine(vh, body, rightLeg, strokeWidth, color, r);
        }

        /// <summary>
        /// vertexOffset is read before any vertices are added, so the triangle indices point at
        /// this ring and not at vertices already in vh.
        /// </summary>
        private void AddCircleStroke(VertexHelper vh, Vector2 center, float radius, float strokeWidth, int segmentCount, Rect r) {
            // Floored at 0, so a stroke wider than the radius gives a filled disc whose inner
            // vertices all sit at the centre.
            float innerRadius = Mathf.Max(0, radius - strokeWidth);
            int vertexOffset = vh.currentVertCount;

            for (int i = 0; i < segmentCount; ++i) {
                float angle = Mathf.PI * 2f * i / segmentCount;
                Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                Vector2 inner = center + direction * innerRadius;
                Vector2 outer = center + direction * radius;
                AddVertex(vh, new Vector3(inner.x, inner.y), color, r);
                AddVertex(vh, new Vector3(outer.x, outer.y), color, r);
            }

            for (int i = 0; i < segmentCount; ++i) {
                // The modulo joins the last segment to the first, closing the ring.
                int next = (i + 1) % segmentCount;
                int innerA = vertexOffset + i * 2;
                int outerA = innerA + 1;
                int innerB = vertexOffset + next * 2;
                int outerB = innerB + 1;
                vh.AddTriangle(innerA, outerA, outerB);
                vh.AddTriangle(outerB, innerB, innerA);
            }
        }
    }
}
