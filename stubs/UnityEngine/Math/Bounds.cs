// Stand-in for Unity: Bounds, a mutable axis-aligned box (center and extents). Written from the program's calls.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Unity's Bounds also has Contains, Encapsulate, Expand, Intersects, SetMinMax and setters for
	/// min and max; none of these exist in this stub.
	/// </summary>
	public struct Bounds : IEquatable<Bounds>
	{
		Vector3 _center, _extents;

		public Bounds(Vector3 center, Vector3 size) { _center = center; _extents = size * 0.5f; }

		public Vector3 center { get => _center; set => _center = value; }
		public Vector3 extents { get => _extents; set => _extents = value; }
		public Vector3 size { get => _extents * 2f; set => _extents = value * 0.5f; }
		public Vector3 min => _center - _extents;
		public Vector3 max => _center + _extents;

		public bool Equals(Bounds other) => _center.Equals(other._center) && _extents.Equals(other._extents);
		public override bool Equals(object other) => other is Bounds b && Equals(b);
		public override int GetHashCode() => _center.GetHashCode() ^ (_extents.GetHashCode() << 2);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", _center, _extents);
	}
}
