using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.Accessibility;

namespace Zalnonex.Platform.PageContentObjects
{
	/// <summary>
	/// A place draggers are dropped on (xml dropTarget, matched by @id with the draggers' dropLocation/@dropTargetId). It holds up
	/// to @capacity draggers (1 by default), accepted by @hitTest (intersect, point: the dragger's centre on it, snap: in snapping
	/// distance), and lays them out at its centre, or spread by @cascade while cascading (diagonal, horizontal, vertical; shrink
	/// scales them down to fit). With @fitToDragger (uniform, nonuniform) it takes a dragged dragger's size until the drag ends.
	/// Its parts show by state: images (default, hovered, dragging: a dragger is being dragged, dropped: it holds draggers) and the
	/// zone by @zoneVisibility (always, never, active, inactive, dragging, hovered, unhovered, occupied, unoccupied, filled, unfilled).
	/// </summary>
	public class DragAndDropItemDropTarget : DragAndDropItem
	{
		private const float DIAGONAL_CASCADE_STEP = 20f;

		private List<DragAndDropItemDragger> _draggers = new List<DragAndDropItemDragger>();
		private bool _hovered;
		private bool _dragging;
		private bool _cascadeDraggers;
		private Vector2? _sizeBeforeFit;

		public int id
		{
			get { return xml.GetInt("@id"); }
		}

		public bool hovered
		{
			get { return _hovered; }
			set
			{
				if (_hovered != value)
				{
					_hovered = value;
					SetVisibility();
				}
			}
		}

		public bool dragging
		{
			set
			{
				_dragging = value;
				SetVisibility();
			}
		}

		public bool cascadeDraggers
		{
			set
			{
				_cascadeDraggers = value;
				ArrangeDraggers();
			}
		}

		public int numberOfDraggers
		{
			get { return _draggers.Count; }
		}

		private int capacity
		{
			get { return xml.GetInt("@capacity", 1); }
		}

		public bool isFullWithCorrectAnswers
		{
			get { return _draggers.FindAll(dragger => dragger.IsCorrectDropTarget(this)).Count >= capacity; }
		}

		protected override XmlNode itemThemeXml
		{
			get { return localThemeXml.SelectSingleNode("drop_target"); }
		}

		protected override void Awake()
		{
			base.Awake();

			rectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
			rectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
			rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
		}

		protected override void Start()
		{
			base.Start();

			gameObject.AddAccessible(IAccessible.ObjectType.DragAndDropDropTarget, xml, null, xml.GetString("caption/text"), null);
		}

		//-------------------------
		#region Draggers
		public bool WillAcceptDragger(DragAndDropItemDragger dragger)
		{
			if (_draggers.Contains(dragger))
			{
				return true;
			}
			if (!interactable || _draggers.Count >= capacity)
			{
				return false;
			}
			switch (xml.GetString("@hitTest"))
			{
				case DragAndDropItemHitTestValue.POINT:
					return rectTransformComponent.Contains(dragger.transform.position);
				case DragAndDropItemHitTestValue.SNAP:
					return dragger.IsInSnappingDistance(this);
				default:
					return true;
			}
		}

		/// <summary>
		/// Takes the dragger (first of its draggers when atFront) and moves it into place.
		/// </summary>
		public void AddDragger(DragAndDropItemDragger dragger, bool atFront = false)
		{
			_draggers.Remove(dragger);
			_draggers.Insert(atFront ? 0 : _draggers.Count, dragger);
			dragger.currentDropTarget = this;
			ArrangeDraggers();
			SetVisibility();
		}

		/// <summary>
		/// Lets go of the dragger (which keeps this as its drop target until it is given another one).
		/// </summary>
		public void RemoveDragger(DragAndDropItemDragger dragger)
		{
			if (_draggers.Remove(dragger))
			{
				ArrangeDraggers();
				SetVisibility();
			}
		}

		public void RemoveAllIncorrectDraggers()
		{
			foreach (DragAndDropItemDragger dragger in _draggers.ToArray())
			{
				if (!dragger.IsCorrectDropTarget(this))
				{
					dragger.ReturnToAnswerPool();
				}
			}
		}

		public void SnapIfInSnappingDistance(DragAndDropItemDragger dragger)
		{
			if (WillAcceptDragger(dragger) && dragger.IsInSnappingDistance(this))
			{
				dragger.Snap(this);
			}
		}

		// The draggers glide to the centre, or, while cascading, to their places along the @cascade line (incorrect ones on top).
		private void ArrangeDraggers()
		{
			string cascade = _cascadeDraggers ? xml.GetString("@cascade") : "";
			float draggerScale = cascade.EndsWith("shrink") && _draggers.Count > 1 ? 1f / _draggers.Count : 1f;

			for (int i = 0; i < _draggers.Count; i++)
			{
				DragAndDropItemDragger dragger = _draggers[i];
				dragger.scaleX = draggerScale;
				dragger.scaleY = draggerScale;

				Rect draggerRect = ((RectTransform)dragger.transform).GetWorldRect();
				float place = i - (_draggers.Count - 1) * 0.5f;
				Vector3 offset = Vector3.zero;
				if (cascade.StartsWith(DragAndDropItemCascadeValue.HORIZONTAL))
				{
					offset.x = place * draggerRect.width;
				}
				else if (cascade.StartsWith(DragAndDropItemCascadeValue.VERTICAL))
				{
					offset.y = -place * draggerRect.height;
				}
				else if (cascade.StartsWith(DragAndDropItemCascadeValue.DIAGONAL))
				{
					offset = new Vector3(place * DIAGONAL_CASCADE_STEP, -place * DIAGONAL_CASCADE_STEP, 0f);
				}

				Vector3 localPosition = dragger.transform.parent.InverseTransformPoint(transform.position + offset);
				dragger.x = localPosition.x;
				dragger.y = localPosition.y;
				dragger.AdjustPositionForSnapOffset(true, true);

				if (dragger.shouldBeOnTop)
				{
					dragger.transform.SetAsLastSibling();
				}
			}
		}
		#endregion

		//-------------------------
		#region Size
		public void FitToDragger(DragAndDropItemDragger dragger)
		{
			string fit = xml.GetString("@fitToDragger");
			if (fit != DragAndDropItemFitToDraggerValue.UNIFORM && fit != DragAndDropItemFitToDraggerValue.NONUNIFORM)
			{
				return;
			}
			if (!_sizeBeforeFit.HasValue)
			{
				_sizeBeforeFit = rectTransformComponent.sizeDelta;
			}

			Vector2 size = _sizeBeforeFit.Value;
			Vector2 draggerSize = ((RectTransform)dragger.transform).GetWorldRect().size / transform.lossyScale.x;
			if (fit == DragAndDropItemFitToDraggerValue.UNIFORM)
			{
				size *= Mathf.Max(draggerSize.x / size.x, draggerSize.y / size.y);
			}
			else
			{
				size = draggerSize;
			}
			rectTransformComponent.sizeDelta = size;
		}

		public void RestoreSize()
		{
			if (_sizeBeforeFit.HasValue)
			{
				rectTransformComponent.sizeDelta = _sizeBeforeFit.Value;
				_sizeBeforeFit = null;
			}
		}
		#endregion

		//-------------------------
		#region Visibility
		protected override void SetVisibility()
		{
			SetActive(imageState1, false);
			SetActive(imageState2, false);
			SetActive(imageState3, false);
			SetActive(imageState4, false);

			if (_draggers.Count > 0)
			{
				SetActive(imageState4, true);
			}
			else if (_hovered)
			{
				SetActive(imageState2, true);
			}
			else if (_dragging)
			{
				SetActive(imageState3, true);
			}
			else
			{
				SetActive(imageState1, true);
			}

			SetZoneVisibility();
			SetCaptionVisibility(true);
		}

		protected override bool GetVisibility(string visibilityAttribute)
		{
			if (visibilityAttribute.IsMatchRegex(@"\balways\b"))
			{
				return true;
			}
			if (visibilityAttribute.IsMatchRegex(@"\bnever\b"))
			{
				return false;
			}

			bool visible = false;
			visible |= visibilityAttribute.IsMatchRegex(@"\bactive\b") && interactable;
			visible |= visibilityAttribute.IsMatchRegex(@"\binactive\b") && !interactable;
			visible |= visibilityAttribute.IsMatchRegex(@"\bdragging\b") && _dragging;
			visible |= visibilityAttribute.IsMatchRegex(@"\bhovered\b") && _hovered;
			visible |= visibilityAttribute.IsMatchRegex(@"\bunhovered\b") && !_hovered;
			visible |= visibilityAttribute.IsMatchRegex(@"\boccupied\b") && _draggers.Count > 0;
			visible |= visibilityAttribute.IsMatchRegex(@"\bunoccupied\b") && _draggers.Count == 0;
			visible |= visibilityAttribute.IsMatchRegex(@"\bfilled\b") && _draggers.Count >= capacity;
			visible |= visibilityAttribute.IsMatchRegex(@"\bunfilled\b") && _draggers.Count < capacity;
			return visible;
		}
		#endregion

		public override void DisableInteractivity()
		{
			base.DisableInteractivity();
			hovered = false;
		}
	}
}
