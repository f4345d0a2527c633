using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.Extensions {
	/// <summary>
	/// GameObject helpers: component look-ups, child handling, made graphics, themed components and windows.
	/// </summary>
	public static partial class GameObjectExtensions {
		#region Components

		/// <summary>
		/// Returns the existing T when there is one, so repeated calls never add a second
		/// component.
		/// </summary>
		public static T AddOrGetComponent<T>(this GameObject instance) where T : Component {
			T component = instance.GetComponent<T>();
			// Uses Unity's != null, so a destroyed component counts as missing and a new one is
			// added.
			return component != null ? component : instance.AddComponent<T>();
		}

		public static void SetName(this GameObject instance, string name){
			instance.name = name;
		}

		public static bool TryGetComponentInParent<T>(this GameObject instance, out T component){
			// Searches the object itself first, then its parents.
			component = instance.GetComponentInParent<T>();
			return component != null;
		}

		/// <summary>
		/// Destroys the textures shown by the RawImages of the GameObject and its children (each owns its texture).
		/// </summary>
		public static void DestroyTextures(this GameObject instance){
			// true includes inactive children, so hidden images lose their textures too.
			foreach(RawImage rawImage in instance.GetComponentsInChildren<RawImage>(true)){
				if(rawImage.texture != null){
					UnityEngine.Object.Destroy(rawImage.texture);
					// Cleared so the RawImage no longer points at the destroyed texture and a
					// second call skips it.
					rawImage.texture = null;
				}
			}
		}

		/// <summary>
		/// Sets the colour of every graphic of the GameObject and its children.
		/// </summary>
		public static void SetColor(this GameObject instance, Color color){
			foreach(Graphic graphic in instance.GetComponentsInChildren<Graphic>(true)){
				graphic.color = color;
			}
		}

		#endregion

		#region Children

		/// <summary>
		/// Destroys every child of the GameObject.
		/// </summary>
		public static void RemoveChildren(this GameObject instance){
			// Destroy takes effect at the end of the frame. The children stay in the transform
			// while it is walked, and childCount is unchanged until then.
			foreach(Transform child in instance.transform){
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}

		/// <summary>
		/// Puts the children in the order of the comparison (stable).
		/// </summary>
		public static void SortChildOrder(this GameObject instance, Comparison<GameObject> comparison){
			// Collected first, because moving siblings while walking the transform would change
			// the order being walked.
			List<GameObject> children = new List<GameObject>();
			foreach(Transform child in instance.transform){
				children.Add(child.gameObject);
			}
			children.InsertionSort(comparison);
			for(int i = 0; i < children.Count; i++){
				// Setting indices 0, 1, 2 in turn puts each child after those already placed,
				// which leaves the sorted order.
				children[i].transform.SetSiblingIndex(i);
			}
		}

		/// <summary>
		/// Orders the children by how many children each has.
		/// </summary>
		public static void SortByChildCount(this GameObject instance, bool ascending){
			// Descending swaps the operands rather than negating the result.
			instance.SortChildOrder((a, b) => ascending
				? a.transform.childCount.CompareTo(b.transform.childCount)
				: b.transform.childCount.CompareTo(a.transform.childCount));
		}

		public static void RandomizeChildOrder(this GameObject instance){
			List<Transform> children = new List<Transform>();
			foreach(Transform child in instance.transform){
				children.Add(child);
			}
			children.Shuffle();
			for(int i = 0; i < children.Count; i++){
				children[i].SetSiblingIndex(i);
			}
		}

		#endregion

		#region Making

		/// <summary>
		/// Shows the texture on the GameObject as an Image; the node (an image node) gives color and rect_transform.
		/// </summary>
		public static Image MakeImage(this GameObject instance, XmlNode xml, Texture2D texture){
			Image image = instance.AddOrGetComponent<Image>();
			// The sprite spans the whole texture, with its pivot in the centre.
			image.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			image.raycastTarget = false; // art (frames) drawn over the content it surrounds must not catch the content's clicks
			// Without a node, colour and RectTransform are left as they are.
			if(xml != null){
				image.color = xml.GetColor("color", image.color);
				if(xml.SelectSingleNode("rect_transform") != null){
					ApplyRectTransform(instance.AddOrGetComponent<RectTransform>(), xml.SelectSingleNode("rect_transform"));
				}
			}
			return image;
		}

		#endregion

		#region Theme

		/// <summary>
		/// Order matters. Anchors and pivot come first because SetSizeWithCurrentAnchors sizes
		/// against the current anchors. offset_min and offset_max come last, so they override the
		/// size and position set before them. A value missing from the node keeps the current one.
		/// </summary>
		private static void ApplyRectTransform(RectTransform rectTransform, XmlNode xml){
			rectTransform.anchorMin = xml.GetVector2("anchor_min", rectTransform.anchorMin);
			rectTransform.anchorMax = xml.GetVector2("anchor_max", rectTransform.anchorMax);
			rectTransform.pivot = xml.GetVector2("pivot", rectTransform.pivot);
			rectTransform.sizeDelta = xml.GetVector2("size_delta", rectTransform.sizeDelta);
			if(xml.NodeHasValue("width")){
				rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, xml.GetFloat("width"));
			}
			if(xml.NodeHasValue("height")){
				rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, xml.GetFloat("height"));
			}
			rectTransform.anchoredPosition = xml.GetVector2("anchored_position", rectTransform.anchoredPosition);
			if(xml.NodeExists("offset_min")){
				rectTransform.offsetMin = xml.GetVector2("offset_min", rectTransform.offsetMin);
			}
			if(xml.NodeExists("offset_max")){
				rectTransform.offsetMax = xml.GetVector2("offset_max", rectTransform.offsetMax);
			}
		}

		#endregion
	}
}
