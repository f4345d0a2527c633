/*
 * Builds a button whose four visual states come from image files named in the button's XML, each
 * name prefixed with the folder held in _graphicsPath. Start adds the root components and begins
 * four image loads, one per state. Each completion handler detaches itself, turns the loaded
 * texture into a state object through MakeState, and decrements _filesToLoad. The initialized
 * event fires only from the handler that brings the counter to zero. MakeState also places the
 * optional caption beside or over the image, and it grows the root RectTransform so it fits every
 * state built so far.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Helpers;
using Zalnonex.Platform.Events;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Layout;

using System.Xml.XPath;
using Zalnonex.Platform.FileLoaders;
using Zalnonex.Platform.FileLoaders.Data;
using Zalnonex.Platform.Initializers;

namespace Zalnonex.Platform.UserInterface.Buttons
{
	public class GraphicalButton : ButtonBase
	{
		#region Fields

		/// <summary>
		/// Folder prefix joined to each state's file name by plain string concatenation.
		/// VerifyDependencies requires it to be non-null and either empty or ending in '/' or '\',
		/// so the joined path keeps a separator.
		/// </summary>
		private string _graphicsPath;
		/// <summary>
		/// Number of state images still loading. It is set to 4 before any loader starts, so a load
		/// that completes during its own Load call counts down from the full total.
		/// </summary>
		private int _filesToLoad;
		
		#endregion
		
		#region Properties
		
		/// <summary>
		/// Write-only; it must be assigned before VerifyDependencies runs, because a null value
		/// fails the contract check.
		/// </summary>
		public string graphicsPath
		{
			set
			{
				_graphicsPath = value;
			}
		}
		
		#endregion
		
		#region Hooks
		
		protected override void VerifyDependencies()
		{
			base.VerifyDependencies();
			Contract.Requires(_graphicsPath != null, "_graphicsPath is not null");
			// The empty-string test comes first and short-circuits, so Substring(Length - 1, 1)
			// never runs on a zero-length string. For example, "gfx/" and "" pass, while "gfx"
			// fails.
			Contract.Requires(_graphicsPath == "" || _graphicsPath.Substring(_graphicsPath.Length - 1, 1) == "/" || _graphicsPath.Substring(_graphicsPath.Length - 1, 1) == "\\", "_graphicsPath is empty string or terminated by a slash");
		}
		
		protected override void Start()
		{
			base.Start();
			
			// Add components.
			this.gameObject.AddComponent<RectTransform>(xml.SelectSingleNode("rect_transform"));
			this.gameObject.AddComponent<RawImage>().color = new Color(1, 1, 1, 0); // Null state, will be completely transparent
			this.gameObject.AddComponent<NullLayoutGroup>();
			
			// Load all the graphics.
			var defaultStateImagePath = this._graphicsPath + this.xml.GetString("states/default");
			// The second argument reuses the default state's file name, so a state without its own
			// node shows the default image. For example, with folder "ui/" and only states/default
			// = "a.png", the hovered path becomes "ui/a.png".
			var hoveredStateImagePath = this._graphicsPath + this.xml.GetString("states/hovered", this.xml.GetString("states/default"));
			var pressedStateImagePath = this._graphicsPath + this.xml.GetString("states/pressed", this.xml.GetString("states/default"));
			var disabledStateImagePath = this._graphicsPath + this.xml.GetString("states/disabled", this.xml.GetString("states/default"));
			
			// The count of 4 matches the four loaders below; adding or removing a state means
			// changing this number too.
			_filesToLoad = 4;
			var loader1 = new ImageFileLoader(this, true);
			loader1.OnFileLoadComplete += OnFileLoadCompleteDefault;
			loader1.Load(defaultStateImagePath);
			
			var loader2 = new ImageFileLoader(this, true);
			loader2.OnFileLoadComplete += OnFileLoadCompleteHovered;
			loader2.Load(hoveredStateImagePath);
			
			var loader3 = new ImageFileLoader(this, true);
			loader3.OnFileLoadComplete += OnFileLoadCompletePressed;
			loader3.Load(pressedStateImagePath);

			var loader4 = new ImageFileLoader(this, true);
			loader4.OnFileLoadComplete += OnFileLoadCompleteDisabled;
			loader4.Load(disabledStateImagePath);
			
			// Tooltip
			this.tooltipText = this.xml.GetString("tooltip_text").CleanUp();
			
			// Accessibility.
			this.gameObject.AddAccessible(IAccessible.ObjectType.ButtonGraphical, xml, this.xml.GetString("caption/display_text", null), null, tooltipText != "" ? tooltipText : null);
		}
		
		private void OnFileLoadCompleteDefault(ImageFileLoader target)
		{
			// Detaches the handler so any further event from this loader no longer reaches the
			// button. The same pattern repeats in the other three handlers.
			target.OnFileLoadComplete -= OnFileLoadCompleteDefault;
			this.defaultState = MakeState(target.content);
			_filesToLoad--;
			DispatchInitializedEventWhenDone();
		}
		
		private void OnFileLoadCompleteHovered(ImageFileLoader target)
		{
			target.OnFileLoadComplete -= OnFileLoadCompleteHovered;
			this.hoveredState = MakeState(target.content);
			_filesToLoad--;
			DispatchInitializedEventWhenDone();
		}
		
		private void OnFileLoadCompletePressed(ImageFileLoader target)
		{
			target.OnFileLoadComplete -= OnFileLoadCompletePressed;
			this.pressedState = MakeState(target.content);
			_filesToLoad--;
			DispatchInitializedEventWhenDone();
		}
		
		private void OnFileLoadCompleteDisabled(ImageFileLoader target)
		{
			target.OnFileLoadComplete -= OnFileLoadCompleteDisabled;
			this.disabledState = MakeState(target.content);
			_filesToLoad--;
			DispatchInitializedEventWhenDone();
		}
		
		/// <summary>
		/// Wraps the texture in a sprite with pivot (0,0), 100 pixels per unit and clamped
		/// wrapping, shown in a child "Graphic" Image at native size. The parent gets a horizontal
		/// layout and a preferred-size fitter so it hugs its children. It is called once per state,
		/// and each call can enlarge the root's sizeDelta.
		/// </summary>
		private GameObject MakeState(Texture2D texture)
		{
			var stateParentGameObject = new GameObject();
			stateParentGameObject.AddComponent<RectTransform>();
			texture.wrapMode = TextureWrapMode.Clamp;
			Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100, 0, SpriteMeshType.Tight);
			var graphicGameObject = new GameObject("Graphic");
			graphicGameObject.transform.SetParent(stateParentGameObject.transform, false);
			var image = graphicGameObject.AddComponent<Image>();
			image.sprite = sprite;
			image.SetNativeSize();
			var stateParentHLG = stateParentGameObject.AddComponent<HorizontalLayoutGroup>();
			stateParentHLG.childForceExpandWidth = false;
			stateParentHLG.childForceExpandHeight = false;
			stateParentHLG.spacing = 0;
			var stateParentCSF = stateParentGameObject.AddComponent<ContentSizeFitter>();
			stateParentCSF.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			stateParentCSF.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			
			// The caption is read again on every state, so all four states carry the same text.
			if(this.xml.GetString("caption/display_text").CleanUp() != "")
			{
				GameObject textGameObject = new GameObject();
				var text = textGameObject.AddComponent<TextFieldBase>();
				text.text = this.xml.GetString("caption/display_text").CleanUp();
				textGameObject.transform.SetParent(stateParentGameObject.transform, false);
				// "left" makes the text the first sibling and the graphic the last, right-aligned
				// with 10 units of spacing. The preferred width sums both widths plus the spacing,
				// and the height is the larger of the two. For example, a 64×32 image and text 80
				// wide and 20 high give 154×32.
				if(this.xml.GetString("caption/position") == "left")
				{
					text.align = TextFieldAlign.Right;
					text.halign = TextFieldHorizontalAlign.Right;
					stateParentHLG.childAlignment = TextAnchor.MiddleRight;
					graphicGameObject.transform.SetAsLastSibling();
					textGameObject.transform.SetAsFirstSibling();
					// Rebuilding immediately updates text.preferredWidth and preferredHeight
					// before they feed the size calculation below.
					LayoutRebuilder.ForceRebuildLayoutImmediate(text.rectTransform);
					stateParentHLG.spacing = 10;
					SetPreferredSize(texture.width + text.preferredWidth + stateParentHLG.spacing, Mathf.Max(texture.height, text.preferredHeight));
				}
				else if(this.xml.GetString("caption/position") == "right")
				{
					text.align = TextFieldAlign.Left;
					text.halign = TextFieldHorizontalAlign.Left;
					stateParentHLG.childAlignment = TextAnchor.MiddleLeft;
					graphicGameObject.transform.SetAsFirstSibling();
					textGameObject.transform.SetAsLastSibling();
					LayoutRebuilder.ForceRebuildLayoutImmediate(text.rectTransform);
					stateParentHLG.spacing = 10;
					SetPreferredSize(texture.width + text.preferredWidth + stateParentHLG.spacing, Mathf.Max(texture.height, text.preferredHeight));
				}
				else
				{
					// Any other position, including none, centres the text over the image. It
					// swaps the horizontal group for an OverlapLayoutGroup, and each preferred
					// dimension becomes the larger of image and text.
					text.align = TextFieldAlign.Center;
					text.halign = TextFieldHorizontalAlign.Center;
					LayoutRebuilder.ForceRebuildLayoutImmediate(text.rectTransform);
					GameObject.DestroyImmediate(stateParentHLG);
					var overlayLayout = stateParentGameObject.AddComponent<OverlapLayoutGroup>();
					overlayLayout.childAlignment = TextAnchor.MiddleCenter;
					overlayLayout.childControlWidth = true;
					overlayLayout.childControlHeight = true;
					overlayLayout.childForceExpandWidth = false;
					overlayLayout.childForceExpandHeight = false;
					SetPreferredSize(Mathf.Max(texture.width, text.preferredWidth), Mathf.Max(texture.height, text.preferredHeight));
				}
				text.interactable = false;
			}
			else
			{
				SetPreferredSize(texture.width, texture.height);
			}
			
			// Each size component only grows, so after all four states load the root is at least
			// as large as the biggest preferred size reported by any state.
			Vector2 sizeDelta = this.gameObject.GetComponent<RectTransform>().sizeDelta;
			sizeDelta.x = Mathf.Max(sizeDelta.x, this.preferredWidth);
			sizeDelta.y = Mathf.Max(sizeDelta.y, this.preferredHeight);
			this.gameObject.GetComponent<RectTransform>().sizeDelta = sizeDelta;
			
			return stateParentGameObject;
		}
		
		/// <summary>
		/// All four load handlers call this; only the call that sees the counter at zero dispatches
		/// the event.
		/// </summary>
		private void DispatchInitializedEventWhenDone()
		{
			if(_filesToLoad == 0)
			{
				DispatchInitializedEvent();
			}
		}
		
		#endregion
	}
}
