// Stand-in for the LineWorks vector library (not its code): LW_Graphic, the base of shapes and groups (kept
// as data: styles and a 2D transform of position, z rotation in degrees and scale), and LW_Group, a graphic
// holding others. A group's styles paint those of its children that have no styles of their own, all
// together as one compound shape (so a fill rule can cut holes), and are inherited by its subgroups.
using System.Collections.Generic;
using UnityEngine;

namespace LineWorks
{
	public abstract class LW_Graphic : ScriptableObject
	{
		public List<LW_Style> styles { get; set; } = new List<LW_Style>();
		public Vector3 position { get; set; }
		public Vector3 eulerRotation { get; set; }
		public Vector3 scale { get; set; } = Vector3.one;

		// This graphic's transform applied to a point in its own space.
		internal Vector2 Apply(Vector2 p)
		{
			p = new Vector2(p.x * scale.x, p.y * scale.y);
			float a = eulerRotation.z * Mathf.Deg2Rad, c = Mathf.Cos(a), s = Mathf.Sin(a);
			return new Vector2(p.x * c - p.y * s + position.x, p.x * s + p.y * c + position.y);
		}
	}

	public class LW_Group : LW_Graphic
	{
		internal readonly List<LW_Graphic> children = new List<LW_Graphic>();

		public void Add(LW_Graphic graphic) => children.Add(graphic);
		public void Clear() => children.Clear();
	}
}
