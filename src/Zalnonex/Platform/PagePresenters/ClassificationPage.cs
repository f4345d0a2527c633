/*
 * Abstract base for drag-and-drop sorting pages. Each "branch" node becomes a bin inside a media
 * container, and each "content" node under it becomes a draggable answer in a separate item
 * container. Subclasses arrange the answers and decide what happens when a drag ends. The base
 * closes bins when a drag starts, highlights the closest overlapping bin while dragging, and
 * reports completion once the answer list is empty.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Zalnonex.MessageHandling;
using Zalnonex.Platform.Decorators.Office;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Resizing;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.UserInterface.EventMessageProcessors;

namespace Zalnonex.Platform.PagePresenters {
	public abstract class ClassificationPage : PagePresenterBase {
		#region Variables
		private GridLayoutGroup _layoutGroupForAnswers;
		private GridLayoutGroup _layoutGroupForBins;
		/// <summary>
		/// Answers still waiting in the pool; CheckAllDone treats an empty list as completion.
		/// </summary>
		private List<GameObject> _answers;
		private List<GameObject> _bins;
		private ClassificationBinContainer _classificationBinContainerComponent;
		#endregion

		#region MonoBehavior API
		protected override void Start() {
			base.Start();

			this.ProcessXml(this.xml, true);
		}
		#endregion

		#region Answer Arrangement
		/// <summary>
		/// Called once every unique answer has been placed in the item container.
		/// </summary>
		protected abstract void ArrangeItems(GameObject answersContainer);
		#endregion

		#region Xml Processing
		protected override bool PreProcessRootNode(XmlNode node) {
			// add media
			GameObject mediaContainer = new GameObject();
			// The bin container holds every bin and is added as the page's media. It carries the
			// interaction instructions and a complete flag that CheckAllDone keeps in step.
			this._classificationBinContainerComponent = mediaContainer.AddComponent<ClassificationBinContainer>();
			this._classificationBinContainerComponent.fullThemeXml = fullThemeXml;
			this._classificationBinContainerComponent.localThemeXml = localThemeXml.SelectSingleNode("interaction_instructions/instructions");
			this._classificationBinContainerComponent.interactionInstructions = xml.GetString("@interaction_instructions").CleanUp(false);
			this._classificationBinContainerComponent.complete = false;

			this.AddMedia(mediaContainer);

			// now create the classification container
			GameObject containerObject = new GameObject();
			containerObject.AddComponent<ClassificationItemContainer>();
			containerObject.transform.SetParent(this.gameObject.transform, false);
			containerObject.transform.SetAsFirstSibling();

			// add the bins and answers
			this._answers = new List<GameObject>();
			this._bins = new List<GameObject>();
			// Records answer keys already used. An answer whose key was already seen is destroyed
			// instead of added, so the same answer listed under several branches appears only once
			// in the pool.
			Dictionary<string, string> itemKeyDictionary = new Dictionary<string, string>();
			GameObject itemObject;
			foreach (XmlNode branchNode in xml.SelectNodes("branch")) {
				itemObject = new GameObject();
				ClassificationBin classificationBinComponent = itemObject.AddComponent<ClassificationBin>();
				classificationBinComponent.fullThemeXml = fullThemeXml;
				classificationBinComponent.localThemeXml = localThemeXml.SelectSingleNode("classification_page/classification_bin");
				classificationBinComponent.xml = branchNode;
				classificationBinComponent.startVisible = true;
				classificationBinComponent.useTransition = false;
				_bins.Add(itemObject);
				itemObject.transform.SetParent(mediaContainer.transform, false);

				foreach (XmlNode contentNode in branchNode.SelectNodes("content")) {
					itemObject = new GameObject();
					ClassificationItem classificationItemComponent = itemObject.AddComponent<ClassificationItem>();
					classificationItemComponent.fullThemeXml = fullThemeXml;
					classificationItemComponent.localThemeXml = localThemeXml.SelectSingleNode("classification_page/answer");
					classificationItemComponent.xml = contentNode;
					classificationItemComponent.draggingSize = new Vector2(200, 200);
					classificationItemComponent.startVisible = true;
					classificationItemComponent.useTransition = false;
					itemObject.AddComponent<FingerCursor>();
					Draggable draggabbleComponent = itemObject.AddComponent<Draggable>();
					draggabbleComponent.OnDraggableBeginDrag += this.OnBeginDragAnswer;
					draggabbleComponent.OnDraggableEndDrag += this.OnEndDragAnswer;
					draggabbleComponent.OnDraggableDrag += this.OnDraggingAnswer;

					string contentKey = classificationItemComponent.key;
					if (!itemKeyDictionary.ContainsKey(contentKey)) {
						itemKeyDictionary.Add(contentKey, "");
						this._answers.Add(itemObject);
						itemObject.transform.SetParent(containerObject.transform, false);
					} else {
						GameObject.Destroy(itemObject);
					}
				}
			}

			this.ArrangeItems(containerObject);

			// With no content nodes there are no answers, so the interaction completes
			// immediately.
			this.CheckAllDone();

			return false;
		}

		protected override bool PreProcessNode(XmlNode child) {
			return !child.NodeIsTextTypeContent();
		}
		#endregion

		#region Drag Evaluation
		protected abstract void OnEndDragAnswer(Draggable target);

		private void OnBeginDragAnswer(Draggable target) {
			// Every bin is closed as soon as any drag starts.
			for (int j = 0; j < _bins.Count; j++) {
				_bins[j].GetComponent<ClassificationBin>().CloseBin();
			}
						
			// remember the size of the draggable being held
			RectTransform rectTransformDraggable = target.gameObject.GetComponent<RectTransform>();
			// The size is saved because removing the item from the pool and rebuilding the
			// parent's layout can resize it. It is restored afterwards, and the item is snapped
			// under the pointer.
			Vector2 size = rectTransformDraggable.sizeDelta;

			// be sure to remove the answer item from the answer pool
			ClassificationItem classificationItemComponent = target.gameObject.GetComponent<ClassificationItem>();
			classificationItemComponent.RemoveFromAnswerPool();

			LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransformDraggable.parent.gameObject.GetComponent<RectTransform>());

			// reset the size 
			rectTransformDraggable.sizeDelta = size;

			// Force the position into place
			target.gameObject.GetComponent<RectTransform>().position = target.eventData.position;
		}

		// derived classes can override this method to perform additional actions while dragging a draggable object with respect to answer bins
		protected virtual void OnDraggingAnswer(Draggable target) {
			// turn off all the hovered highlights first
			foreach (GameObject binObject in _bins) {
				binObject.GetComponent<ClassificationBin>().showHoveredHighlight = false;
			}

			// now for the one intersection, turn the hovered highlight back on
			ClassificationBin firstIntersection = GetClosestIntersection(target);
			if (firstIntersection != null) {
				firstIntersection.showHoveredHighlight = true;
			}
		}
		#endregion

		#region Collection Properties
		protected List<GameObject> answers {
			get {
				return this._answers;
			}
			set {
				this._answers = value;
			}
		}

		protected List<GameObject> bins {
			get {
				return this._bins;
			}
			set {
				this._bins = value;
			}
		}
		#endregion

		#region Intersection Detection
		protected ClassificationBin GetClosestIntersection(Draggable target) {
			ClassificationBin theTarget = null;
			float theSmallestDistance = float.MaxValue;
			RectTransform targetRectTransform = target.gameObject.GetComponent<RectTransform>();

			for (int i = 0; i < _bins.Count; i++) {
				// Among bins whose rect overlaps the dragged item, the nearest center wins. For
				// example, overlapping bins at 40 and 25 units give the 25-unit bin; the result is
				// null when nothing overlaps.
				float theDistance = Vector3.Distance(targetRectTransform.position, _bins[i].GetComponent<RectTransform>().position);
				if (targetRectTransform.Intersects(_bins[i].GetComponent<RectTransform>()) && theDistance < theSmallestDistance) {
					theSmallestDistance = theDistance;
					theTarget = _bins[i].GetComponent<ClassificationBin>();
				}
			}

			return theTarget;
		}
		#endregion

		#region Interaction 
		protected void CheckAllDone() {
			// Sets the bin container's complete flag to match, and dispatches completion on each
			// call that finds the list empty.
			if (_answers.Count == 0) {
				this._classificationBinContainerComponent.complete = true;
				DispatchInteractionComplete();
			} else {
				this._classificationBinContainerComponent.complete = false;
			}
		}
		#endregion

		#region Properties
		public override bool requiresInteractionIcon {
			get {
				return true;
			}
		}
		#endregion

		#region Interaction Instructions
		public override List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText) {
			List<InteractionInstruction> result = new List<InteractionInstruction>();
			result.AddRange(base.GetInteractionInstructions(mainInstructionText));

			// Default instructions are used only when the base returns none.
			if (result.Count == 0) {
				result.AddRange(this.GetDefaultInstructions(mainInstructionText));
			}

			return result;
		}
		#endregion
	}
}
