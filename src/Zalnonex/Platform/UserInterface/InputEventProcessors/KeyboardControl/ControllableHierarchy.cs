/*
 * Builds a tree of nodes holding controllables and flattens it into one ordered list. Add()
 * creates a root, and Add(root) creates a child, or a root when given null. ToRowSortedList walks
 * depth-first, row-sorting each node's own items before its children, then applies
 * InteractionInstructionSort across the whole result.
 */
using System.Collections.Generic;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
	public class ControllableHierarchy
	{
		public class Node
		{
			public List<IControllable> controllables = new List<IControllable>();
			public List<Node> children = new List<Node>();
		}
		
		List<Node> _rootNodes;

		public ControllableHierarchy()
		{
			_rootNodes = new List<Node>();
		}

		public Node Add()
		{
			Node node = new Node();
			_rootNodes.Add(node);
			return node;
		}

		public Node Add(Node root)
		{
			Node node = new Node();
			if (root != null)
			{
				root.children.Add(node);
			}
			else
			{
				_rootNodes.Add(node);
			}
			return node;
		}
		
		public List<Node> rootNodes => _rootNodes;

		public List<IControllable> ToRowSortedList()
		{
			List<IControllable> rowSortedList = new List<IControllable>();
			
			void Recurse(Node root)
			{
				if (root != null)
				{
					// Sorting a copy leaves the node's own list in its original order.
					List<IControllable> list = new List<IControllable>(root.controllables);
					list.RowSort();
					
					rowSortedList.AddRange(list);

					foreach(Node child in root.children)
					{
						Recurse(child);
					}
				}
			}

			foreach (Node node in _rootNodes)
			{
				Recurse(node);
			}
			
			// Runs once over the combined list, after the per-node row sorts.
			rowSortedList.InteractionInstructionSort();
			
			return rowSortedList;
		}
	}
}
