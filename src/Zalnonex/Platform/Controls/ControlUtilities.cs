/*
 * Static helpers that build vector fill objects for controls and read settings from a control's
 * XML node. MakeFill either builds a new centred container with a LineWorks canvas and a fill
 * component, or reuses an existing container, then copies the drawing parameters onto the
 * component. The shape-specific wrappers only choose the component type. The other methods read
 * attributes of the node to choose a mask texture, a fill colour, zoom triggers, interactivity and
 * media-control status. No state is kept between calls; each method works only on its arguments.
 */
using LineWorks;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Utilities;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using LineWorks.Extensions;
using UnityEngine.Events;

namespace Zalnonex.Platform.Controls {
	public static class ControlUtilities {

		/// <summary>
		/// Each call adds a new ControlFillIcon to the context object, so calling it twice on the
		/// same object leaves two icon components.
		/// </summary>
		public static void DrawIconOnFillFromType(GameObject context, XmlNode xml, float alpha, string type) {
			ControlFillIcon icon = context.AddComponent<ControlFillIcon>();
			icon.xml = xml;
			icon.alpha = alpha;
			icon.type = type;
		}


		/// <summary>
		/// Centre anchors and pivot make sizeDelta equal the real width and height and keep the
		/// container centred on its parent. The object is returned unparented, so the caller must
		/// attach it.
		/// </summary>
		public static GameObject MakeFillContainer(float width, float height) {
			GameObject fillGameObject = new GameObject("Fill Container");
			RectTransform rectTransformComponent = fillGameObject.AddComponent<RectTransform>();
			rectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
			rectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
			rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
			rectTransformComponent.sizeDelta = new Vector2(width, height);

			return fillGameObject;
		}

		/// <summary>
		/// Ellipse and rectangle fills always pass a scale of 1f, while the polygon and distort
		/// wrappers forward the caller's scale.
		/// </summary>
		public static GameObject MakeEllipseFill(GameObject fillGameObject, float width, float height, Color color, string type, XmlNode xml, RectTransform rectTransformComponent, float highlightOutlineScale) {
			return MakeFill<ControlFillEllipse>(
				fillGameObject,
				width,
				height,
				color,
				type,
				1f,
				xml,
				rectTransformComponent,
				highlightOutlineScale
			);
		}

		public static GameObject MakeRectangleFill(GameObject fillGameObject, float width, float height, Color color, string type, XmlNode xml, RectTransform rectTransformComponent, float highlightOutlineScale) {
			return MakeFill<ControlFillRectangle>(
				fillGameObject,
				width,
				height,
				color,
				type,
				1f,
				xml,
				rectTransformComponent,
				highlightOutlineScale
			);
		}

		public static GameObject MakePolygonFill(GameObject fillGameObject, float width, float height, Color color, string type, float scale, XmlNode xml, RectTransform rectTransformComponent, float highlightOutlineScale) {
			return MakeFill<ControlFillPolygon>(
				fillGameObject,
				width,
				height,
				color,
				type,
				scale,
				xml,
				rectTransformComponent,
				highlightOutlineScale
			);
		}

		public static GameObject MakeFillQuadrilateralDistort(GameObject fillGameObject, float width, float height, Color color, string type, float scale, XmlNode xml, RectTransform rectTransformComponent, float highlightOutlineScale) {
			return MakeFill<ControlFillQuadrilateralDistort>(
				fillGameObject,
				width,
				height,
				color,
				type,
				scale,
				xml,
				rectTransformComponent,
				highlightOutlineScale
			);
		}

		/// <summary>
		/// With a null fillGameObject this builds the container and canvas, adds a fresh T and sets
		/// its fields without calling Draw here. With an existing object it expects a T already on
		/// it, re-applies every field and then calls Draw so the change shows. Either way the
		/// returned object is the one the component now points to.
		/// </summary>
		public static GameObject MakeFill<T>(GameObject fillGameObject, float width, float height, Color color, string type, float scale, XmlNode xml, RectTransform rectTransformComponent, float highlightOutlineScale) where T : ControlFill {
			T controlFillComponent;

			if (fillGameObject == null) {
				fillGameObject = MakeFillContainer(width, height);
				MakeLineWorksCanvas(fillGameObject, width, height);

				controlFillComponent = fillGameObject.AddComponent<T>();
				Setup();
			} else {
				controlFillComponent = fillGameObject.GetComponent<T>();
				Setup();
				controlFillComponent.Draw();
			}

			// This local function reads the captured variables when it runs, so on the new-object
			// path the component's fillGameObject is the container just created, not the null that
			// was passed in.
			void Setup() {
				controlFillComponent.xml = xml;
				controlFillComponent.rectTransformComponent = rectTransformComponent;
				controlFillComponent.highlightOutlineScale = highlightOutlineScale;
				controlFillComponent.fillGameObject = fillGameObject;
				controlFillComponent.width = width;
				controlFillComponent.height = height;
				controlFillComponent.color = color;
				controlFillComponent.type = type;
				controlFillComponent.scale = scale;
			}

			return fillGameObject;
		}

		/// <summary>
		/// The viewBox uses the same width and height as the container, so a 200 by 100 fill gets a
		/// viewBox of (0, 0, 200, 100).
		/// </summary>
		public static LW_Canvas MakeLineWorksCanvas(GameObject fillGameObject, float width, float height) {
			fillGameObject.AddComponent<CanvasRenderer>();

			LW_Canvas lwCanvasComponent = LW_Canvas.Create(fillGameObject, "LineWorksCanvas", true);

			lwCanvasComponent.onCullStateChanged.AddListener((bool culled) => {
				// do not re-draw when the lwCanvas was fully culled
				// do re-draw when coming out of a culled state
				if (!culled && lwCanvasComponent != null) {
					// Only the un-culled transition triggers a rebuild. The null check covers the
					// listener firing after the canvas component has been destroyed.
					lwCanvasComponent.Rebuild(CanvasUpdate.PreRender);
				}
			});

			lwCanvasComponent.antiAliasingMode = AntiAliasingMode.MEDIUM;
			lwCanvasComponent.blendMode = BlendMode.BLEND;
			lwCanvasComponent.featureMode = FeatureMode.STANDARD;
			lwCanvasComponent.joinsAndCapsMode = JoinsAndCapsMode.SOFT;
			lwCanvasComponent.segmentation = 20;
			lwCanvasComponent.strokeDrawMode = StrokeDrawMode.UNIFORM;
			lwCanvasComponent.useAccurateRaycasting = true;
			lwCanvasComponent.viewBox = new Rect(0f, 0f, width, height);

			return lwCanvasComponent;
		}

		/// <summary>
		/// The throbber flag is checked first, and on that path xml is never read. The throbber
		/// size is rounded up, so 24.3 gives a 25 by 25 ellipse mask. After that, "polygon" and
		/// "circle" shapes are handled, and any other shape value gets a rectangle mask.
		/// </summary>
		public static Texture2D GetMask(float scale, XmlNode xml, bool isZonePopThrobber, float ZONE_THROBBER_SIZE) {
			Texture2D texture2D;
			if (isZonePopThrobber) {
				texture2D = ImageUtilities.MakeEllipseMask(Mathf.CeilToInt(ZONE_THROBBER_SIZE), Mathf.CeilToInt(ZONE_THROBBER_SIZE), scale);
			} else if (xml.GetString("@shape") == "polygon") {
				// The array is sized from one SelectNodes call and filled from a second one. Both
				// calls return the same nodes on an unchanged document, so i stays in range.
				Vector2[] polygons = new Vector2[xml.SelectNodes("points/point").Count];
				int i = 0;
				foreach (XmlNode point in xml.SelectNodes("points/point")) {
					polygons[i++] = new Vector2(point.GetInt("@x"), point.GetInt("@y"));
				}

				texture2D = ImageUtilities.MakePolygonMask(polygons, scale);
			} else if (xml.GetString("@shape") == "circle") {
				texture2D = ImageUtilities.MakeEllipseMask(xml.GetInt("@width"), xml.GetInt("@height"), scale);
			} else {
				texture2D = ImageUtilities.MakeRectangleMask(xml.GetInt("@width"), xml.GetInt("@height"), scale);
			}

			return texture2D;
		}

		/// <summary>
		/// The first match wins, in this order: an explicit fill_color, then attached media, then
		/// the type chain below. The strings are 0x plus RRGGBB plus an alpha byte, so "play" gives
		/// 0x00FF00FF, which is opaque green. A type that matches nothing keeps the transparent
		/// black default.
		/// </summary>
		public static Color GetMainFillColorFromType(XmlNode xml) {
			string colorCode = "0x" + "00000000";

			if (xml.NodeHasValue("@fill_color")) {
				colorCode = xml.GetString("@fill_color");
			} else if (HasMedia(xml)) {
				colorCode = "0x" + "FFFFFF" + "00"; // note, have to keep this empty so as not to make a fill
			} else if (xml.GetString("@type") == "play") {
				colorCode = "0x" + "00FF00" + "FF";
			} else if (xml.GetString("@type") == "pause") {
				colorCode = "0x" + "FFFF00" + "FF";
			} else if (xml.GetString("@type") == "stop") {
				colorCode = "0x" + "FF0000" + "FF";
			} else if (xml.GetString("@type") == "magnifier") {
				colorCode = "0x" + "FF0000" + "FF";
			} else if (xml.GetString("@type") == "next") {
				colorCode = "0x" + "FF00FF" + "FF";
			} else if (xml.GetString("@type") == "previous") {
				colorCode = "0x" + "FF00FF" + "FF";
			} else if (xml.GetString("@type") == "jump") {
				colorCode = "0x" + "FF00FF" + "FF";
			} else if (xml.GetString("@type") == "jumpToStep" || (Control.IsTableItem(xml.GetString("@type")) && xml.NodeHasValue("@jumpTarget"))) {
				colorCode = "0x" + "FF00FF" + "FF";
			} else if (xml.GetString("@type") == "hotspot") {
				colorCode = "0x" + "FFFF00" + "FF";
			} else if (xml.GetString("@type") == "highlight") {
				colorCode = "0x" + "FFFF00" + "FF";
			} else if (xml.GetString("@type") == "find_and_fix_target") {
				colorCode = "0x" + "FFFF00" + "FF";
			} else if (xml.GetString("@type") == "zoom_target") {
				colorCode = "0x" + "FF9900" + "FF";
			} else if (xml.GetString("@type") == "zoom_safe_area") {
				colorCode = "0x" + "000000" + "FF";
			} else if (IsZonePopThrobber(xml)) {
				colorCode = "0x" + "FF9900" + "FF";
			} else if (IsOldStyleZonePopItemWithoutThrobber(xml)) {
				colorCode = "0x" + "FFFF00" + "FF";
			} else if (Control.IsTableItem(xml.GetString("@type"))) {
				colorCode = "0x" + "FFFF00" + "FF";
			} else if (xml.GetString("@type") == "focus") {
				colorCode = "0x" + "FF9900" + "FF";
			} else if (xml.GetString("@type") == "distort") {
				colorCode = "0x" + "FFFFFF" + "88";
			} else if (xml.GetString("@type") == "") {
				colorCode = "0x" + "FFFFFF" + "00";
			}

			Color fillColor = colorCode.ToColor();

			// color_transform replaces only the RGB channels. Alpha is carried over, so the zero
			// alpha of a media control stays zero.
			if (xml.NodeHasValue("@color_transform")) {
				float alpha = fillColor.a;
				fillColor = xml.GetColor("@color_transform");
				fillColor.a = alpha;
			}

			// fill_alpha is a percentage that overrides every earlier alpha: 50 gives 0.5, and 150
			// is clamped to 1.
			if (xml.NodeHasValue("@fill_alpha")) {
				fillColor.a = Mathf.Clamp01(xml.GetInt("@fill_alpha") / 100f);
			}

			return fillColor;
		}

		/// <summary>
		/// Checks the default, hovered and visited image slots in turn and returns true as soon as
		/// one holds displayable media.
		/// </summary>
		public static bool HasMedia(XmlNode xml) {
			if (xml.SelectSingleNode("defaultImage/media").IsDisplayableMedia()) return true;
			if (xml.SelectSingleNode("hoveredImage/media").IsDisplayableMedia()) return true;
			if (xml.SelectSingleNode("visitedImage/media").IsDisplayableMedia()) return true;

			return false;
		}

		public static bool IsZonePopThrobber(XmlNode xml) {
			if (xml.GetString("@type") == "zone_throbber") {
				return true;
			}

			if (IsOldStyleZonePopItemWithThrobber(xml)) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// LocalName matches the element name without any namespace prefix. The two old-style
		/// checks split zonePopItem elements on whether shape reads empty.
		/// </summary>
		public static bool IsOldStyleZonePopItemWithThrobber(XmlNode xml) {
			return xml.LocalName == "zonePopItem" && xml.GetString("@shape") == "";
		}

		public static bool IsOldStyleZonePopItemWithoutThrobber(XmlNode xml) {
			return xml.LocalName == "zonePopItem" && xml.GetString("@shape") != "";
		}

		/// <summary>
		/// The flags enable trigger groups. "hovered" belongs to both hover groups, so it passes if
		/// either flag is set. "control_hovered" needs the control flag and "link_hovered" needs
		/// the link flag. For example, with the control flag false, "control_hovered" returns
		/// false.
		/// </summary>
		public static bool HasZoomInTrigger(XmlNode xml, bool checkForClickTrigger = true, bool checkForControlHoverTrigger = true, bool checkForLinkHoverTrigger = true) {
			if (checkForClickTrigger && xml.GetString("@zoom_in_trigger") == "clicked") {
				return true;
			}

			if (checkForControlHoverTrigger) {
				if (xml.GetString("@zoom_in_trigger") == "control_hovered") {
					return true;
				}

				if (xml.GetString("@zoom_in_trigger") == "hovered") {
					return true;
				}
			}

			if (checkForLinkHoverTrigger) {
				if (xml.GetString("@zoom_in_trigger") == "hovered") {
					return true;
				}

				if (xml.GetString("@zoom_in_trigger") == "link_hovered") {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Mirrors HasZoomInTrigger, reading zoom_out_trigger and the unhovered variants.
		/// </summary>
		public static bool HasZoomOutTrigger(XmlNode xml, bool checkForClickTrigger = true, bool checkForControlHoverTrigger = true, bool checkForLinkHoverTrigger = true) {
			if (checkForClickTrigger && xml.GetString("@zoom_out_trigger") == "clicked") {
				return true;
			}

			if (checkForControlHoverTrigger) {
				if (xml.GetString("@zoom_out_trigger") == "control_unhovered") {
					return true;
				}

				if (xml.GetString("@zoom_out_trigger") == "unhovered") {
					return true;
				}
			}

			if (checkForLinkHoverTrigger) {
				if (xml.GetString("@zoom_out_trigger") == "unhovered") {
					return true;
				}

				if (xml.GetString("@zoom_out_trigger") == "link_unhovered") {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A frame trigger needs both the "frame" value and a non-empty frame attribute. "frame"
		/// alone returns false.
		/// </summary>
		public static bool HasZoomInTriggerFrame(XmlNode xml) {
			return xml.GetString("@zoom_in_trigger") == "frame" && xml.NodeHasValue("@zoom_in_trigger_frame");
		}

		public static bool HasZoomOutTriggerFrame(XmlNode xml) {
			return xml.GetString("@zoom_out_trigger") == "frame" && xml.NodeHasValue("@zoom_out_trigger_frame");
		}


		/// <summary>
		/// The rules run in sequence and later ones override earlier ones. Every type except
		/// highlight starts as interactive. A magnifier needs a zoom trigger. Hovered visibility, a
		/// branch or a jumpTarget force true, and zoom_safe_area and focus force false. An ID marks
		/// the control interactive except for those two types. An explicit interactive attribute
		/// then decides last. For example, a highlight with an ID returns true, or false if
		/// interactive="false".
		/// </summary>
		public static bool IsInteractiveType(XmlNode xml, bool isScreenShotMaker = false) {
			bool isInteractiveType = false;

			if (xml.GetString("@type") != "highlight") {
				isInteractiveType = true;
			}

			if (xml.GetString("@type") == "magnifier") {
				if (HasZoomInTrigger(xml)) {
					isInteractiveType = true;
				} else if (HasZoomOutTrigger(xml)) {
					isInteractiveType = true;
				} else {
					isInteractiveType = false;
				}
			}

			if (xml.GetString("@visibility") == "hovered") {
				isInteractiveType = true;
			}

			if (xml.NodeHasValue("@branch")) {
				isInteractiveType = true;
			}

			if (xml.NodeHasValue("@jumpTarget")) {
				isInteractiveType = true;
			}

			if (xml.GetString("@type") == "zoom_safe_area") {
				isInteractiveType = false;
			}

			if (xml.GetString("@type") == "focus") {
				isInteractiveType = false;
			}

			if (xml.NodeHasValue("@ID")) {
				// In screenshot mode, an ID on any type but distort returns true at once and skips
				// the interactive attribute. A distort with an ID falls through unchanged.
				if (isScreenShotMaker) {
					if (xml.GetString("@type") != "distort") {
						return true;
					}
				} else if (xml.GetString("@type") == "find_and_fix_target") {
					isInteractiveType = true;
				} else if (xml.GetString("@type") == "zoom_safe_area") {
					isInteractiveType = false;
				} else if (xml.GetString("@type") == "focus") {
					isInteractiveType = false;
				} else {
					isInteractiveType = true;
				}
			}

			if (xml.GetString("@interactive") == "false") {
				isInteractiveType = false;
			} else if (xml.GetString("@interactive") == "true") {
				isInteractiveType = true;
			}

			return isInteractiveType;
		}

		/// <summary>
		/// Each comparison is an exact match on the type string, so at most one can succeed. Any
		/// type outside these five returns false.
		/// </summary>
		public static bool IsMediaVideoControl(XmlNode xml) {
			bool isMediaVideoControl = false;

			if (xml.GetString("@type") == "panel") {
				isMediaVideoControl = true;
			}

			if (xml.GetString("@type") == "pause") {
				isMediaVideoControl = true;
			}

			if (xml.GetString("@type") == "play") {
				isMediaVideoControl = true;
			}

			if (xml.GetString("@type") == "play_pause_toggler") {
				isMediaVideoControl = true;
			}

			if (xml.GetString("@type") == "stop") {
				isMediaVideoControl = true;
			}

			return isMediaVideoControl;
		}

	}
}
