using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;

namespace Zalnonex.Platform.PageContentObjects
{
	/// <summary>
	/// A step of a step sequence page (a branch: its title is the step's text, its voice is played back). The learner drags it up or
	/// down its StepSequenceItemContainer to put it in place among the other steps (OnMoved). sequenceOrder is its place in the
	/// correct sequence; steps with the same text may swap places. A check or an x mark shows in the container's margin on its left.
	/// Local theme (step_sequence_page/item): raw_image_rounded, text_field_base, padding, correct/color, incorrect/color.
	/// </summary>
	public class StepSequenceItem : PageContentObject
	{
		public const int MARK_SIZE = 40;

		private int _sequenceOrder;
		private LayoutElement _layoutElementComponent;
		private TextFieldBase _textFieldBaseComponent;
		private GameObject _checkMark;
		private GameObject _xMark;
		private Action<StepSequenceItem> _onPlayComplete;

		private event Action<StepSequenceItem> _onMoved;

		public event Action<StepSequenceItem> OnMoved
		{
			add { _onMoved += value; }
			remove { _onMoved -= value; }
		}

		//-------------------------
		public int sequenceOrder
		{
			get { return _sequenceOrder; }
			set { _sequenceOrder = value; }
		}

		public float alpha
		{
			get { return canvasGroupComponent.alpha; }
			set { canvasGroupComponent.alpha = value; }
		}

		public string text
		{
			get { return xml.GetString("title").CleanUp(); }
		}

		/// <summary>
		/// Whether the step (or one with the same text) belongs where it is.
		/// </summary>
		public bool isInCorrectPlace
		{
			get
			{
				List<StepSequenceItem> items = GetItems();
				int place = items.IndexOf(this);
				return GetIdenticalItems(this, items).Exists(item => item.sequenceOrder == place);
			}
		}

		//-------------------------
		protected override void Awake()
		{
			base.Awake();

			_layoutElementComponent = gameObject.AddComponent<LayoutElement>();

			gameObject.AddComponent<FingerCursor>();
			Draggable draggable = gameObject.AddComponent<Draggable>();
			draggable.lockX = true;
			draggable.OnDraggableBeginDrag += OnDraggableBeginDrag;
			draggable.OnDraggableDrag += OnDraggableDrag;
			draggable.OnDraggableEndDrag += OnDraggableEndDrag;
		}

		protected override void Start()
		{
			base.Start();

			gameObject.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("raw_image_rounded"));
			int padding = localThemeXml.GetInt("padding", 10);
			gameObject.AddComponent<OverlapLayoutGroup>().padding = new RectOffset(padding, padding, padding, padding);

			GameObject textField = new GameObject("Text");
			textField.transform.SetParent(transform, false);
			_textFieldBaseComponent = textField.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("text_field_base"));
			_textFieldBaseComponent.text = text;

			_checkMark = AddMark<RawImageCheckmark>("Check Mark", localThemeXml.GetColor("correct/color", new Color(0f, 0.6f, 0f)));
			_xMark = AddMark<RawImageXmark>("X Mark", localThemeXml.GetColor("incorrect/color", new Color(0.8f, 0f, 0f)));

			gameObject.AddAccessible(IAccessible.ObjectType.StepSequenceItem, xml, null, text);

			DispatchReadyToDisplay();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			_onMoved = null;
			_onPlayComplete = null;
		}

		// A mark in the margin left of the step, hidden until the step is marked.
		private GameObject AddMark<T>(string name, Color color) where T : RawImage
		{
			GameObject mark = new GameObject(name);
			mark.transform.SetParent(transform, false);
			mark.AddComponent<LayoutElement>().ignoreLayout = true;
			RectTransform markRectTransform = mark.GetComponent<RectTransform>();
			markRectTransform.anchorMin = new Vector2(0f, 0.5f);
			markRectTransform.anchorMax = new Vector2(0f, 0.5f);
			markRectTransform.pivot = new Vector2(1f, 0.5f);
			markRectTransform.sizeDelta = new Vector2(MARK_SIZE * 0.6f, MARK_SIZE * 0.6f);
			markRectTransform.anchoredPosition = new Vector2(-MARK_SIZE * 0.2f, 0f);
			T image = mark.AddComponent<T>();
			image.color = color;
			image.raycastTarget = false;
			mark.SetActive(false);
			return mark;
		}

		//-------------------------
		#region Marks
		public void Mark()
		{
			_checkMark.SetActive(isInCorrectPlace);
			_xMark.SetActive(!isInCorrectPlace);
		}

		public void ClearMark()
		{
			_checkMark.SetActive(false);
			_xMark.SetActive(false);
		}
		#endregion

		//-------------------------
		#region Order
		// The steps of the container, in their order.
		private List<StepSequenceItem> GetItems()
		{
			List<StepSequenceItem> items = new List<StepSequenceItem>();
			foreach (Transform sibling in transform.parent)
			{
				StepSequenceItem item = sibling.GetComponent<StepSequenceItem>();
				if (item != null)
				{
					items.Add(item);
				}
			}
			return items;
		}

		public static List<StepSequenceItem> GetIdenticalItems(StepSequenceItem item, List<StepSequenceItem> items)
		{
			return items.FindAll(other => other.text == item.text);
		}

		public StepSequenceItem GetItemBeforeThis()
		{
			List<StepSequenceItem> items = GetItems();
			int place = items.IndexOf(this);
			return place > 0 ? items[place - 1] : null;
		}

		public StepSequenceItem GetItemAfterThis()
		{
			List<StepSequenceItem> items = GetItems();
			int place = items.IndexOf(this);
			return place < items.Count - 1 ? items[place + 1] : null;
		}

		/// <summary>
		/// Moves the step to the place in the sequence (0 is the first).
		/// </summary>
		public void MoveTo(int place)
		{
			transform.SetSiblingIndex(place);
			LayoutRebuilder.MarkLayoutForRebuild((RectTransform)transform.parent);
		}
		#endregion

		//-------------------------
		#region Dragging
		private void OnDraggableBeginDrag(Draggable target)
		{
			_layoutElementComponent.ignoreLayout = true;
			transform.SetAsLastSibling();
		}

		private void OnDraggableDrag(Draggable target)
		{
			rectTransformComponent.position = (Vector3)target.eventData.position + target.dragOffset;
		}

		// The step goes below the steps whose centres are above its own.
		private void OnDraggableEndDrag(Draggable target)
		{
			int place = 0;
			foreach (StepSequenceItem item in GetItems())
			{
				if (item != this && item.transform.position.y > transform.position.y)
				{
					place++;
				}
			}
			_layoutElementComponent.ignoreLayout = false;
			MoveTo(place);

			if (_onMoved != null)
			{
				_onMoved(this);
			}
		}
		#endregion

		//-------------------------
		#region Playback
		/// <summary>
		/// Plays the step's voice; onComplete runs after it (at once when it has none).
		/// </summary>
		public void Play(Action<StepSequenceItem> onComplete)
		{
			_onPlayComplete = onComplete;
			PlayVoice(xml, true);
		}

		protected override void SoundPlaybackComplete()
		{
			Action<StepSequenceItem> onPlayComplete = _onPlayComplete;
			_onPlayComplete = null;
			if (onPlayComplete != null)
			{
				onPlayComplete(this);
			}
		}
		#endregion
	}
}
