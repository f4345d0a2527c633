/*
 * Groups AccordionPanel instances into one vertical stack and gives them accordion behaviour.
 * AddAccordionPanel reparents each panel and subscribes to its events; title clicks reach
 * OnPanelTitleClicked, which toggles that panel and, when collapseUnfocusedPanels is set,
 * collapses the others. State changes are forwarded at once through
 * OnAccordionPanelSetStateChanged. Height changes, which arrive on every tween step, only set a
 * flag that Update turns into one OnAccordionPanelSetHeightChanged per frame. Both flags must be
 * assigned before Start, which checks them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;

namespace Zalnonex.Platform.UserInterface
{
	public class AccordionPanelSet : MonoBehaviour, IControllableGroup
	{
		#region Private member variables
		/// <summary>
		/// Nullable so VerifyDependencies can detect unset flags; the private getters cast them, so
		/// they must be assigned before use.
		/// </summary>
		private bool?							_allowExpandCollapseAll 						= null;
		private bool?							_collapseUnfocusedPanels						= null;

		private List<AccordionPanel>			_panels;
		/// <summary>
		/// The panel most recently expanded by a title click or ExpandPanel; collapsing clicks,
		/// ExpandAll and CollapseAll clear it.
		/// </summary>
		private AccordionPanel					_focusedPanel;

		private PanelSetAction					_lastActionPerformed;
		/// <summary>
		/// Set on each panel tween step and cleared in Update, so ten panel steps in one frame
		/// produce a single set event.
		/// </summary>
		private bool							_panelHeightChanged								= false;
		#endregion


		#region Events
		private event Action<AccordionPanelSet>				_onAccordionPanelSetHeightChanged;
		private event Action<AccordionPanelSet>				_onAccordionPanelSetStateChanged;

		public event Action<AccordionPanelSet> OnAccordionPanelSetHeightChanged
		{
			add
			{
				_onAccordionPanelSetHeightChanged += value;
			}
			remove
			{
				_onAccordionPanelSetHeightChanged -= value;
			}
		}

		public event Action<AccordionPanelSet>				OnAccordionPanelSetStateChanged
		{
			add
			{
				_onAccordionPanelSetStateChanged += value;
			}
			remove
			{
				_onAccordionPanelSetStateChanged -= value;
			}
		}
		#endregion
		

		#region Public member variables
		public bool allowExpandCollapseAll
		{
			private get
			{
				return (bool) _allowExpandCollapseAll;
			}

			set
			{
				_allowExpandCollapseAll = value;
			}
		}

		public bool collapseUnfocusedPanels
		{
			private get
			{
				return (bool) _collapseUnfocusedPanels;
			}

			set
			{
				_collapseUnfocusedPanels = value;
			}
		}
		#endregion


		#region Unity MonoBehaviour
		void VerifyDependencies ()
		{
			Contract.Requires(_allowExpandCollapseAll						!= null, "_allowExpandCollapseAll is not null");
			Contract.Requires(_collapseUnfocusedPanels						!= null, "_collapseUnfocusedPanels is not null");
		}

		void Awake()
		{
			//Create the necessary member variables.
			_panels = new List<AccordionPanel>();

			//Create the root object and add the necessary components.
			RectTransform rectTransform = gameObject.AddComponent<RectTransform>();
			rectTransform.anchorMin = new Vector2 (0, 0);
			rectTransform.anchorMax = new Vector2 (1, 1);
			rectTransform.pivot		= new Vector2 (0.5f, 0.5f);
			rectTransform.sizeDelta	= new Vector2 (0.0f, 0.0f);

		   	gameObject.AddComponent<VerticalLayoutGroup>();
		}


		void Start()
		{
			VerifyDependencies ();
		}


		void Update()
		{
			if (_panelHeightChanged)
			{
				_panelHeightChanged = false;

				if (_onAccordionPanelSetHeightChanged != null)
				{
					_onAccordionPanelSetHeightChanged(this);
				}
			}
		}
		#endregion


		#region AccordionSet Interface
		public void AddAccordionPanel(AccordionPanel accordionPanel)
		{
			accordionPanel.transform.SetParent(gameObject.transform, false);
			_panels.Add(accordionPanel);

			accordionPanel.OnPanelHeightChanged 	+= OnPanelHeightChanged;
			accordionPanel.OnPanelStateChange 		+= OnPanelStateChange;
			accordionPanel.OnPanelTitleClicked 		+= OnPanelTitleClicked;

			// Passing null tells set listeners that the set changed even though no panel's state
			// did.
			OnPanelStateChange(null);
		}


		/// <summary>
		/// Destroy in Unity is deferred to the end of the frame, so panel objects still exist until
		/// then while the list is already empty.
		/// </summary>
		public void RemoveAccordionPanels()
		{
			foreach (AccordionPanel accordionPanel in _panels)
			{
				Destroy(accordionPanel.gameObject);
			}

			_panels.Clear();
		}


		public int count
		{
			get
			{
				return _panels.Count;
			}
		}


		public AccordionPanel focusedPanel
		{
			get
			{
				return _focusedPanel;
			}
		}


		public PanelSetAction lastActionPerformed
		{
			get
			{
				return _lastActionPerformed;
			}
		}


		public void ExpandAll()
		{
			if (allowExpandCollapseAll)
			{
				_focusedPanel 			= null;
				_lastActionPerformed	= PanelSetAction.ExpandAccordionPanel;

				for (int i = 0; i < _panels.Count; i++)
				{
					_panels[i].expanded = true;
				}

				DispatchCompleteEvent();
			}
		}


		/// <summary>
		/// Does nothing unless allowExpandCollapseAll is set; non-collapsible panels ignore a false
		/// assignment, so they stay open.
		/// </summary>
		public void CollapseAll()
		{
			if (allowExpandCollapseAll)
			{
				_focusedPanel			= null;
				_lastActionPerformed	= PanelSetAction.CollapseAccordionPanel;

				for (int i = 0; i < _panels.Count; i++)
				{
					_panels[i].expanded = false;
				}
			}
		}


		/// <summary>
		/// Walks every panel: the one at panelIndex becomes focused and expanded, and the others
		/// are collapsed only if collapseUnfocusedPanels is set. An index outside 0..Count-1
		/// focuses nothing but, with that flag set, still collapses every panel.
		/// </summary>
		public void ExpandPanel(int panelIndex)
		{
			for (int i = 0; i < _panels.Count; i++)
			{
				if (i == panelIndex)
				{
					_focusedPanel 			= _panels[i];
					_lastActionPerformed	= PanelSetAction.ExpandAccordionPanel;
					_panels[i].expanded 	= true;
					DispatchCompleteEvent(_panels[i]);
					continue;
				}

				if (collapseUnfocusedPanels)
				{
					_panels[i].expanded = false;
				}
			}
		}


		public bool isFullyCollapsed
		{
			get
			{
				for (int i = 0; i < _panels.Count; i++)
				{
					// Non-collapsible panels are skipped because they stay expanded; an empty set,
					// or one with only non-collapsible panels, reports true here and in
					// isFullyExpanded.
					if ((_panels[i].allowCollapse) && (_panels[i].expanded))
					{
						return false;
					}
				}

				return true;
			}
		}


		public bool isFullyExpanded
		{
			get
			{
				for (int i = 0; i < _panels.Count; i++)
				{
					if ((_panels[i].allowCollapse) && (!_panels[i].expanded))
					{
						return false;
					}
				}

				return true;
			}
		}
		#endregion


		#region Event handlers
		void OnPanelHeightChanged(AccordionPanel target)
		{
			_panelHeightChanged = true;
		}


		void OnPanelStateChange(AccordionPanel target)
		{
			if (_onAccordionPanelSetStateChanged != null )
			{
				_onAccordionPanelSetStateChanged(this);
			}
		}

		void OnPanelTitleClicked(AccordionPanel target)
		{
			// Toggles the clicked panel. Expanding it with collapseUnfocusedPanels set collapses
			// all the others: clicking panel 2 of panels 0..3 closes 0, 1 and 3.
			if (target.expanded)
			{
				_focusedPanel			= null;
				_lastActionPerformed	= PanelSetAction.CollapseAccordionPanel;
				target.expanded			= false;
			}
			else
			{
				_focusedPanel			= target;
				_lastActionPerformed	= PanelSetAction.ExpandAccordionPanel;
				target.expanded			= true;

				if (collapseUnfocusedPanels)
				{
					for (int j = 0; j < _panels.Count; j++)
					{
						if (_panels[j] == target)
						{
							continue;
						}

						_panels[j].expanded = false;
					}
				}
			}

			DispatchCompleteEvent(target);
		}
		#endregion


		#region Event dispatchers
		private void DispatchCompleteEvent(AccordionPanel accordionPanelBeingExpanded = null)
		{
		}
		#endregion



		#region Enums
		public enum PanelSetAction
		{
			None,
			ExpandAccordionPanel,
			CollapseAccordionPanel
		}
		#endregion
	}
}
