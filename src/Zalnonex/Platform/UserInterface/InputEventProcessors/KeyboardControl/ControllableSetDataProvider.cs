/*
 * Collects the keyboard-navigable items under a UI root, or under the focused window when there is
 * one, into a tab-ordered list that has a parallel accessibility tree. It also lists the
 * GlobalClickable, LoadedMedia and InteractionIcon components found under the root. UpdateData
 * must run before the lookups. It walks the hierarchy through ProcessItem, which turns each
 * qualifying GameObject into a Controllable (or one per link in a text field) if it lies inside
 * the bounding rect, and collects them into ControllableHierarchy groups. The groups are then
 * flattened row by row, tab indices are assigned, and the accessibility nodes are reordered to
 * match. FindMatch and GetControllableFromCurrentlySelectedGameObject search the last built list
 * by reference.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Accessibility;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
	public class ControllableSetDataProvider
	{
		/// <summary>
		/// Reassigned on every update to what ControllableHierarchy.ToRowSortedList returns, so
		/// read the controllables property again after UpdateData rather than keeping a list taken
		/// earlier.
		/// </summary>
		private List<IControllable> _controllables;
		private List<RectTransform> _rectTransforms;
		private List<GlobalClickable> _globalClickableComponents;
		private List<LoadedMedia> _loadedMediaComponents;
		private List<InteractionIcon> _interactionIcons;
		private AccessibilityHierarchy _accessibilityHierarchy;
		private GameObject _topLevelGameObject;
		private Window _focusedWindow;

		public ControllableSetDataProvider()
		{
			_controllables = new List<IControllable>(100);
			_rectTransforms = new List<RectTransform>(100);
			_globalClickableComponents = new List<GlobalClickable>(10);
			_loadedMediaComponents = new List<LoadedMedia>(10);
			_interactionIcons = new List<InteractionIcon>(2);
			_accessibilityHierarchy = new AccessibilityHierarchy();
		}

		public List<IControllable> controllables { get { return _controllables; } }

		public AccessibilityHierarchy accessibilityHierarchy { get { return _accessibilityHierarchy; } }

		public List<GlobalClickable> globalClickableComponents { get { return _globalClickableComponents; } }

		public List<LoadedMedia> loadedMediaComponents { get { return _loadedMediaComponents; } }

		public List<InteractionIcon> interactionIcons { get { return _interactionIcons; } }

		/// <summary>
		/// The controllable scan is limited to focusedWindow when it is non-null, but the three
		/// component lists are always gathered from the whole topLevelGameObject.
		/// </summary>
		public void UpdateData(GameObject topLevelGameObject, Window focusedWindow)
		{
			_topLevelGameObject = topLevelGameObject;
			_focusedWindow = focusedWindow;
			GetControllableItemsToHandle(topLevelGameObject, focusedWindow, ref _controllables, ref _accessibilityHierarchy);
			UpdateObjectLists();
		}

		/// <summary>
		/// Linear search by reference on gameObject, returning the first hit in tab order; for a
		/// text field with several links this is the link with the lowest tab index. Returns null
		/// when nothing matches.
		/// </summary>
		public IControllable FindMatch(GameObject item)
		{
			foreach (IControllable controllable in controllables)
			{
				if (ReferenceEquals(controllable.gameObject, item))
					return controllable;
			}

			return null;
		}

		/// <summary>
		/// GetObjectsToHandle returns the _accessibilityHierarchy field itself, so the ref
		/// assignment leaves the field pointing at the same object.
		/// </summary>
		private void GetControllableItemsToHandle(GameObject topLevelGameObject, Window focusedWindow, ref List<IControllable> objectsToHandle, ref AccessibilityHierarchy accessibilityHierarchy)
		{
			accessibilityHierarchy = GetObjectsToHandle(focusedWindow, topLevelGameObject, ref objectsToHandle);
		}

		private AccessibilityHierarchy GetObjectsToHandle(Window focusedWindow, GameObject topLevelGameObject, ref List<IControllable> objectsToHandleIn)
		{
			objectsToHandleIn.Clear();
			var objectsToHandle = objectsToHandleIn;

			GameObject gameObject;
			Rect boundingRect;
			// The root used for the scan must carry a RectTransform; its world rect becomes the
			// bound, and items outside it are dropped in ProcessGameObject.
			if (focusedWindow != null)
			{
				gameObject = focusedWindow.gameObject;
				boundingRect = (focusedWindow.gameObject.transform as RectTransform).GetWorldRect();
			}
			else
			{
				gameObject = topLevelGameObject;
				boundingRect = (topLevelGameObject.transform as RectTransform).GetWorldRect();
			}

			// Nodes are added during ProcessItem, so the tree has to be emptied first or nodes
			// from the last update would remain.
			_accessibilityHierarchy.Clear();
			var controllableHierarchy = new ControllableHierarchy();

			// Starts with no accessibility parent and no group; a controllable met outside any
			// IControllableGroup then gets a fresh top-level group of its own.
			ProcessItem(gameObject, null, null, ref objectsToHandle, ref controllableHierarchy, ref boundingRect);

			// Tab index equals the position in the row-sorted list, e.g. three items become 0, 1
			// and 2.
			objectsToHandle = controllableHierarchy.ToRowSortedList();
			for (int i = 0; i < objectsToHandle.Count; i++)
			{
				objectsToHandle[i].tabIndex = i;

				// An expanded ComboBox is flagged selected, which FocusIndicators draws with the
				// Selected style.
				var comboBox = objectsToHandle[i].gameObject.GetComponent<ComboBox>();
				if (comboBox != null && comboBox.isExpanded)
				{
					objectsToHandle[i].selected = true;
				}
			}

			objectsToHandleIn = objectsToHandle;

			// Moving each node to index 0 of its parent, last item first, leaves siblings in list
			// order: for A, B, C under one parent, C moves first, then B, then A, giving A, B, C.
			for (int i = (objectsToHandle.Count - 1); i >= 0; i--)
			{
				var item = objectsToHandle[i];
				_accessibilityHierarchy.MoveNode(item.accessibilityNode, item.accessibilityNode.parent, 0);
			}

			return _accessibilityHierarchy;
		}

		private void UpdateObjectLists()
		{
			// Each list is cleared and refilled from the top-level root on every UpdateData.
			GetGlobalClickableComponents(_topLevelGameObject, ref _globalClickableComponents);
			GetLoadedMediaComponents(_topLevelGameObject, ref _loadedMediaComponents);
			GetInteractionIconComponents(_topLevelGameObject, ref _interactionIcons);
		}

		private void GetGlobalClickableComponents(GameObject root, ref List<GlobalClickable> components)
		{
			components.Clear();
			root.GetComponentsInChildren(components);
		}

		private void GetLoadedMediaComponents(GameObject root, ref List<LoadedMedia> components)
		{
			components.Clear();
			root.GetComponentsInChildren(components);
		}

		private void GetInteractionIconComponents(GameObject root, ref List<InteractionIcon> components)
		{
			components.Clear();
			root.GetComponentsInChildren(components);
		}

		/// <summary>
		/// Returns the item whose gameObject is the EventSystem's current selection. It returns
		/// null when there is no EventSystem or selection, no item matches, or a focused window
		/// exists that does not contain the item.
		/// </summary>
		public IControllable GetControllableFromCurrentlySelectedGameObject()
		{
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
			{
				foreach (var controllable in controllables)
				{
					if (ReferenceEquals(controllable.gameObject, EventSystem.current.currentSelectedGameObject))
					{
						var focusedWindow = Window.GetFocusedWindow();
						if (focusedWindow != null && !focusedWindow.Contains(controllable.gameObject))
						{
							return null;
						}
						return controllable;
					}
				}
			}
			return null;
		}

		#region ProcessItem

		/// <summary>
		/// Walks the hierarchy depth-first. An IControllableGroup opens a nested group, and an
		/// IGameObjectProvider replaces the root's own children with the objects it supplies.
		/// Otherwise the children are always visited, and the two branches below differ only in
		/// whether the root itself becomes a controllable.
		/// </summary>
		private void ProcessItem(
			GameObject root,
			AccessibilityNode parent,
			ControllableHierarchy.Node controllableHierarchyParent,
			ref List<IControllable> objectsToHandle,
			ref ControllableHierarchy controllableHierarchy,
			ref Rect boundingRect)
		{
			if (root.TryGetComponent(out IControllableGroup controllableGroup))
			{
				controllableHierarchyParent = controllableHierarchy.Add(controllableHierarchyParent);
			}

			// The early return means the provider's own GameObject is never tested and its
			// transform children are not walked.
			if (root.TryGetComponent(out IGameObjectProvider provider))
			{
				foreach (var gameObject in provider.gameObjects)
				{
					ProcessItem(gameObject, parent, controllableHierarchyParent, ref objectsToHandle, ref controllableHierarchy, ref boundingRect);
				}
				return;
			}

			if (ShouldProcessTransform(root.transform))
			{
				// ProcessGameObject changes to its group argument are local to it, so the children
				// below still use this call's group and parent.
				ProcessGameObject(root, ref objectsToHandle, controllableHierarchyParent, ref parent, ref controllableHierarchy, ref boundingRect);

				foreach (Transform childTransform in root.transform)
				{
					ProcessItem(childTransform.gameObject, parent, controllableHierarchyParent, ref objectsToHandle, ref controllableHierarchy, ref boundingRect);
				}
				return;
			}

			foreach (Transform childTransform in root.transform)
			{
				ProcessItem(childTransform.gameObject, parent, controllableHierarchyParent, ref objectsToHandle, ref controllableHierarchy, ref boundingRect);
			}
		}

		/// <summary>
		/// An item needs to be active both itself and in its hierarchy, carry no ignorer, pass
		/// ShouldProcessTransformUsingTransform and be interactable.
		/// </summary>
		internal static bool ShouldProcessTransform(Transform item)
		{
			if (item == null || item.gameObject == null || !item.gameObject.activeSelf || !item.gameObject.activeInHierarchy)
				return false;

			if (ShouldIgnoreUsingTransform(item))
				return false;

			if (ShouldProcessTransformUsingTransform(item) && Controllable.IsInteractable(item.gameObject))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// One static IKeyboardNavigationIgnorer is enough to exclude an item; dynamic ignorers
		/// exclude it only while one of them reports true.
		/// </summary>
		internal static bool ShouldIgnoreUsingTransform(Component item)
		{
			if (item.gameObject.TryGetComponent(out IKeyboardNavigationIgnorer ignorer))
				return true;

			foreach (var dynamicIgnorer in item.gameObject.GetComponents<IKeyboardNavigationDynamicIgnorer>())
			{
				if (dynamicIgnorer.ignoreKeyboardNavigation)
					return true;
			}

			return false;
		}

		/// <summary>
		/// The checks run in order and the first decisive one wins. With the screen reader on, an
		/// IInteractableStatusIgnorer accepts before the interactable test. With it off, an
		/// IScreenReaderOnlyFocusable rejects. A non-interactable item is rejected next. After
		/// that, an IAccessible (screen reader on only), a static or currently accepting dynamic
		/// accepter, or a Scrollbar each accept; anything else is rejected.
		/// </summary>
		internal static bool ShouldProcessTransformUsingTransform(Component item)
		{
			if (ScreenReader.Instance != null && ScreenReader.Instance.enabled)
			{
				if (item.gameObject.TryGetComponent(out IInteractableStatusIgnorer interactableStatusIgnorer))
				{
					return true;
				}
			}
			else if (item.gameObject.TryGetComponent(out IScreenReaderOnlyFocusable screenReaderOnlyFocusable))
			{
				return false;
			}

			if (!Controllable.IsInteractable(item.gameObject))
				return false;

			if (ScreenReader.Instance != null && ScreenReader.Instance.enabled && item.gameObject.TryGetComponent(out IAccessible accessible))
			{
				return true;
			}

			if (item.gameObject.TryGetComponent(out IKeyboardNavigationAccepter accepter))
			{
				return true;
			}

			foreach (var dynamicAccepter in item.gameObject.GetComponents<IKeyboardNavigationDynamicAccepter>())
			{
				if (dynamicAccepter.acceptKeyboardNavigation)
					return true;
			}

			if (item.gameObject.TryGetComponent(out Scrollbar scrollbar))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// A TextFieldBase with links yields one controllable per link that is in bounds and not
		/// masked. All of these go into a single group nested under the current one, created on the
		/// first visible link, so a field whose links are all hidden adds no group. Any other
		/// object yields one controllable. Each accepted item gets an accessibility node under
		/// accessibilityNode.
		/// </summary>
		private void ProcessGameObject(
			GameObject gameObject,
			ref List<IControllable> objectsToHandle,
			ControllableHierarchy.Node controllableHierarchyParent,
			ref AccessibilityNode accessibilityNode,
			ref ControllableHierarchy controllableHierarchy,
			ref Rect boundingRect)
		{
			TextFieldBase textFieldBase = gameObject.GetComponent<TextFieldBase>();
			if (textFieldBase != null && textFieldBase.linkCount > 0)
			{
				int linkCount = textFieldBase.linkCount;
				bool groupCreated = false;
				for (int i = 0; i < linkCount; i++)
				{
					// The third argument is the link index within the text field.
					IControllable controllable = new Controllable(gameObject, IControllable.Type.Link, i);
					if (!controllable.IsOutOfBounds(boundingRect) && !controllable.IsHiddenByMask())
					{
						controllable.accessibilityNode = accessibilityHierarchy.AddNode(null, accessibilityNode);
						objectsToHandle.Add(controllable);

						if (!groupCreated)
						{
							groupCreated = true;
							controllableHierarchyParent = controllableHierarchy.Add(controllableHierarchyParent);
						}

						controllableHierarchyParent.controllables.Add(controllable);
					}
				}
			}
			else
			{
				IControllable controllable = new Controllable(gameObject);
				if (!controllable.IsOutOfBounds(boundingRect) && !controllable.IsHiddenByMask())
				{
					controllable.accessibilityNode = accessibilityHierarchy.AddNode(null, accessibilityNode);
					objectsToHandle.Add(controllable);

					// No enclosing group exists, so this single item gets its own top-level group.
					if (controllableHierarchyParent == null)
					{
						controllableHierarchyParent = controllableHierarchy.Add();
					}

					controllableHierarchyParent.controllables.Add(controllable);
				}
			}
		}

		#endregion ProcessItem
	}
}
