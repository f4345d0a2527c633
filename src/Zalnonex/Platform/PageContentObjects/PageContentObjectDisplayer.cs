/*
 * Readiness can only be signalled after FinishedAdding, and display runs from BeginDisplay. Clear
 * resets everything so the instance can take a new set of items. Readiness is tracked by which
 * items are in _readyItems, and display progress by _displayIndex into _items. Both chains run
 * through item event handlers that unsubscribe themselves when they fire.
 */
using System;
using System.Collections.Generic;

namespace Zalnonex.Platform.PageContentObjects
{
	/// <summary>
	/// Waits until every added item is ready to display (OnAllItemsReadyToDisplay, once FinishedAdding was called),
	/// then, on BeginDisplay, displays the items one after another in the order they were added (OnAllItemsDisplayed).
	/// Items destroyed on the way are skipped.
	/// </summary>
	public class PageContentObjectDisplayer
	{
		private List<PageContentObject> _items = new List<PageContentObject>();
		private List<PageContentObject> _readyItems = new List<PageContentObject>();
		private bool _finishedAdding;
		/// <summary>
		/// Limits OnAllItemsReadyToDisplay to one dispatch per set of items, until Clear.
		/// </summary>
		private bool _allItemsReadyDispatched;
		private int _displayIndex;

		private event Action<PageContentObjectDisplayer> _onAllItemsReadyToDisplay;
		private event Action<PageContentObjectDisplayer> _onAllItemsDisplayed;

		public event Action<PageContentObjectDisplayer> OnAllItemsReadyToDisplay
		{
			add
			{
				_onAllItemsReadyToDisplay += value;
			}
			remove
			{
				_onAllItemsReadyToDisplay -= value;
			}
		}

		public event Action<PageContentObjectDisplayer> OnAllItemsDisplayed
		{
			add
			{
				_onAllItemsDisplayed += value;
			}
			remove
			{
				_onAllItemsDisplayed -= value;
			}
		}

		public void Add(PageContentObject item)
		{
			_items.Add(item);
			item.OnReadyToDisplay += OnItemReadyToDisplay;
		}

		public void FinishedAdding()
		{
			_finishedAdding = true;
			// The check runs here too because every item may have dispatched ready before this
			// call. With no items added, the event fires right here.
			CheckAllItemsReady();
		}

		public void BeginDisplay()
		{
			_displayIndex = 0;
			DisplayNext();
		}

		public void Clear()
		{
			foreach (PageContentObject item in _items)
			{
				if (item != null)
				{
					item.OnReadyToDisplay -= OnItemReadyToDisplay;
					// Drops the handler of an item still being displayed, so its later completion
					// does not advance a cleared displayer.
					item.OnDisplayComplete -= OnItemDisplayComplete;
				}
			}
			_items.Clear();
			_readyItems.Clear();
			_finishedAdding = false;
			_allItemsReadyDispatched = false;
			_displayIndex = 0;
		}

		private void OnItemReadyToDisplay(PageContentObject item)
		{
			// Unsubscribing keeps each item in _readyItems at most once, even if it dispatches
			// ready again.
			item.OnReadyToDisplay -= OnItemReadyToDisplay;
			_readyItems.Add(item);
			CheckAllItemsReady();
		}

		private void CheckAllItemsReady()
		{
			if (!_finishedAdding || _allItemsReadyDispatched)
			{
				return;
			}

			foreach (PageContentObject item in _items)
			{
				// A destroyed item compares equal to null under Unity's object equality and counts
				// as ready, so it cannot block the set.
				if (item != null && !_readyItems.Contains(item))
				{
					return;
				}
			}

			_allItemsReadyDispatched = true;
			if (_onAllItemsReadyToDisplay != null)
			{
				_onAllItemsReadyToDisplay(this);
			}
		}

		private void DisplayNext()
		{
			while (_displayIndex < _items.Count && _items[_displayIndex] == null)
			{
				_displayIndex++;
			}

			if (_displayIndex < _items.Count)
			{
				PageContentObject item = _items[_displayIndex];
				// The index moves on before Display because an item can complete inside Display
				// (when startVisible, or with no transition). That re-enters DisplayNext through
				// OnItemDisplayComplete, so the chain then runs as nested calls.
				_displayIndex++;
				// The handler is subscribed before Display for the same reason, since a completion
				// during Display would otherwise be missed and the sequence would stall.
				item.OnDisplayComplete += OnItemDisplayComplete;
				item.Display();
			}
			else if (_onAllItemsDisplayed != null)
			{
				// BeginDisplay reaches this at once when no items were added or every item was
				// destroyed.
				_onAllItemsDisplayed(this);
			}
		}

		private void OnItemDisplayComplete(PageContentObject item)
		{
			item.OnDisplayComplete -= OnItemDisplayComplete;
			DisplayNext();
		}
	}
}
