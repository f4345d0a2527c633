/*
 * Keeps a pool of FocusIndicator children under one container. In single mode it draws one
 * indicator for each rect of one controllable; in show-all mode it draws them for every focusable
 * item in a list. SetControllables picks the mode, disables the whole pool and redraws, and
 * DrawControllables hands out pool slots in order through baseIndex, growing the pool as needed.
 * Update redraws the current items every frame with the styles already assigned, so the indicators
 * follow items that move. The visible, showNumbers and sortingOrder setters pass their values on
 * to enabled indicators.
 */
using System.Collections.Generic;

using UnityEngine;

using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
	public class FocusIndicators : MonoBehaviour
	{
		GameObject _focusIndicatorContainer;
		List<FocusIndicator> _focusIndicatorComponents;

		IControllable _controllable;
		List<IControllable> _controllables;

		int _sortingOrder;
		bool _showNumbers;
		bool _visible = true;

		private void Awake()
		{
			_focusIndicatorContainer = new GameObject("FocusIndicator Container");
			_focusIndicatorContainer.transform.SetParent(this.gameObject.transform, false);
			_focusIndicatorComponents = new List<FocusIndicator>();
		}

		/// <summary>
		/// Single mode is taken while _controllable is valid and slot 0 is enabled. Otherwise the
		/// list is walked, consuming slots only for items that pass the same focusable test
		/// SetControllables used, so each item keeps the slot and style it was first given.
		/// </summary>
		private void Update()
		{
			if (_visible)
			{
				if (_controllable.IsValidItem() && _focusIndicatorComponents.Count > 0 && _focusIndicatorComponents[0].enabled)
				{
					int baseIndex = 0;
					var component = _focusIndicatorComponents[0];
					if (component.enabled)
					{
						DrawControllables(_controllable, component.style, ref baseIndex);
					}
				}
				else if (_controllables != null)
				{
					int baseIndex = 0;
					foreach (var controllable in _controllables)
					{
						if (baseIndex >= 0 && baseIndex <= _focusIndicatorComponents.Count - 1 && controllable.gameObject.IsAccessibleFocusble() && controllable.IsValidItem())
						{
							var component = _focusIndicatorComponents[baseIndex];
							if (component.enabled)
							{
								DrawControllables(controllable, component.style, ref baseIndex);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Single mode: Selected style if the item is selected, else Focused; the sorting order is
		/// copied from the item because _controllables is null.
		/// </summary>
		public void SetControllables(IControllable controllable)
		{
			Clear();

			int baseIndex = 0;

			_controllable = controllable;
			_controllables = null;
			DrawControllables(controllable, controllable.selected ? FocusIndicator.Style.Selected : FocusIndicator.Style.Focused, ref baseIndex);
		}

		/// <summary>
		/// Show-all mode: only the current item gets ShowAllFocused, and for links only the entry
		/// with the same tabIndex and itemIndex. Sorting goes one above the highest order found
		/// among every item in the list, including those not drawn, e.g. a maximum of 10 gives 11.
		/// </summary>
		public void SetControllables(IControllable controllable, List<IControllable> controllables)
		{
			Clear();

			int maxSortingOrder = int.MinValue;
			int baseIndex = 0;

			_controllable = null;
			_controllables = controllables;

			foreach (var controllable2 in controllables)
			{
				if (controllable2.gameObject.IsAccessibleFocusble())
				{
					if (controllable == null || controllable.gameObject == null)
					{
						DrawControllables(controllable2, FocusIndicator.Style.ShowAllOther, ref baseIndex);
					}
					else if (ReferenceEquals(controllable.gameObject, controllable2.gameObject))
					{
						if (controllable2.type == IControllable.Type.Link)
						{
							if (controllable.tabIndex == controllable2.tabIndex && controllable.itemIndex == controllable2.itemIndex)
							{
								DrawControllables(controllable2, FocusIndicator.Style.ShowAllFocused, ref baseIndex);
							}
							else
							{
								DrawControllables(controllable2, FocusIndicator.Style.ShowAllOther, ref baseIndex);
							}
						}
						else
						{
							DrawControllables(controllable2, FocusIndicator.Style.ShowAllFocused, ref baseIndex);
						}
					}
					else
					{
						DrawControllables(controllable2, FocusIndicator.Style.ShowAllOther, ref baseIndex);
					}
				}

				if (controllable2 != null && controllable2.gameObject != null)
				{
					maxSortingOrder = Mathf.Max(maxSortingOrder, controllable2.gameObject.transform.GetMaxSortingOrder());
				}
			}

			this.sortingOrder = maxSortingOrder + 1;
		}

		/// <summary>
		/// Each rect takes its own slot, and only the first carries the tab index while the rest
		/// get -1. For example, two rects starting at baseIndex 3 fill slots 3 and 4 and leave
		/// baseIndex at 5.
		/// </summary>
		private void DrawControllables(IControllable controllable, FocusIndicator.Style style, ref int baseIndex)
		{
			void DrawFocusIndicator(Rect rect, int poolIndex, FocusIndicator.Style c, int tabIndex)
			{
				// Grows the pool until poolIndex exists; slots are only disabled later, never
				// destroyed.
				while (poolIndex > _focusIndicatorComponents.Count - 1)
				{
					var gameObject = new GameObject();
					gameObject.transform.SetParent(_focusIndicatorContainer.transform, false);

					_focusIndicatorComponents.Add(gameObject.AddComponent<FocusIndicator>());
				}

				var component = _focusIndicatorComponents[poolIndex];
				component.enabled = true;
				component.number = tabIndex;
				component.rect = rect;
				component.style = c;
				component.showNumber = _showNumbers;
				component.sortingOrder = _sortingOrder;
				component.visible = _visible;
			}

			var rects = controllable.rects;
			for (int i = 0; i < rects.Count; ++i)
			{
				DrawFocusIndicator(rects[i], baseIndex, style, i == 0 ? controllable.tabIndex : -1);
				++baseIndex;
			}

			// Only in single mode does the item's own sorting order drive the indicators.
			if (_controllables == null)
			{
				this.sortingOrder = controllable.sortingOrder;
			}
		}

		private void Clear()
		{
			foreach (var component in _focusIndicatorComponents)
			{
				component.enabled = false;
			}
		}

		/// <summary>
		/// Only enabled indicators are updated here; a disabled one receives the current values
		/// when DrawFocusIndicator next reuses it.
		/// </summary>
		private int sortingOrder
		{
			set
			{
				_sortingOrder = value;

				foreach (var component in _focusIndicatorComponents)
				{
					if (component.enabled)
					{
						component.sortingOrder = _sortingOrder;
					}
				}
			}
		}

		public bool visible
		{
			get { return _visible; }
			set
			{
				_visible = value;

				foreach (var component in _focusIndicatorComponents)
				{
					if (component.enabled)
					{
						component.visible = _visible;
					}
				}
			}
		}

		public bool showNumbers
		{
			set
			{
				_showNumbers = value;

				foreach (var component in _focusIndicatorComponents)
				{
					if (component.enabled)
					{
						component.showNumber = _showNumbers;
					}
				}
			}
		}
	}
}
