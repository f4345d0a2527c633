// Stand-in for Unity: UnityEngine.Accessibility's hierarchy of nodes, kept as plain data (there is no screen
// reader of the operating system to hand it to). AddNode appends a node under a parent (or as a root),
// MoveNode moves a node with its subtree to a new parent (or to the roots) at an index, Clear empties it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Accessibility
{
	public enum AccessibilityRole { None, Button, Image, StaticText, Slider }

	public enum AccessibilityState { None, Selected }

	public class AccessibilityNode
	{
		internal readonly List<AccessibilityNode> _children = new List<AccessibilityNode>();

		internal AccessibilityNode() { }

		public AccessibilityNode parent { get; internal set; }
		public IReadOnlyList<AccessibilityNode> children => _children;
		public string label { get; set; }
		public string value { get; set; }
		public string hint { get; set; }
		public AccessibilityRole role { get; set; }
		public AccessibilityState state { get; set; }
		public bool isActive { get; set; } = true;
		public bool allowsDirectInteraction { get; set; }
		public Func<Rect> frameGetter { get; set; }
		public Rect frame { get; set; }
	}

	public class AccessibilityHierarchy
	{
		readonly List<AccessibilityNode> _roots = new List<AccessibilityNode>();

		public IReadOnlyList<AccessibilityNode> rootNodes => _roots;

		public AccessibilityNode AddNode(string label = null, AccessibilityNode parent = null)
		{
			var node = new AccessibilityNode { label = label, parent = parent };
			(parent?._children ?? _roots).Add(node);
			return node;
		}

		public bool MoveNode(AccessibilityNode node, AccessibilityNode newParent, int newChildIndex = -1)
		{
			(node.parent?._children ?? _roots).Remove(node);
			List<AccessibilityNode> siblings = newParent?._children ?? _roots;
			siblings.Insert(newChildIndex < 0 || newChildIndex > siblings.Count ? siblings.Count : newChildIndex, node);
			node.parent = newParent;
			// Always true in this stub, whatever the node and new parent; Unity's MoveNode returns
			// whether the node was moved.
			return true;
		}

		public void Clear() => _roots.Clear();
	}
}
