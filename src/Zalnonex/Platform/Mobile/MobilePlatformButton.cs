/*
 * Builds a selectable list button that shows an optional content-type icon, an optional warning
 * icon and a title, and marks the selected button with a left stroke. VerifyDependencies requires
 * iconType, title, listTitle and highlighted to be set, while addWarningIcon starts as false.
 * Start builds four visual states from XML colors through MakeState, and each state's rounded
 * background is recorded so SetHighlights can restyle it later. Clicking a button clears the
 * highlight on every MobilePlatformButton under its parent and then highlights the clicked one.
 */
using System.Collections.Generic;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.Mobile
{
  public class MobilePlatformButton : ButtonBase
  {
    public enum Icon
    {
      None,
      Ebook,
      ZalnonexWithHardware,
      ZalnonexWithoutHardware,
      O2Ed,
      ExternalScormPackage,
      CourseWithHardwareSkills,
      CourseWithoutHardwareSkills
    };

    /// <summary>
    /// Write-only. The value is stored as a nullable so VerifyDependencies can tell when it was
    /// never assigned.
    /// </summary>
    public Icon iconType
    {
      set => _iconType = value;
    }

    public string title
    {
      get => _title;
      set => _title = value;
    }

    public string listTitle
    {
      get => _listTitle;
      set => _listTitle = value;
    }

    /// <summary>
    /// Setting this restyles every background built so far. Before Start that list is empty, so
    /// only the stored value changes. Reading it while unset throws, because it reads
    /// Nullable.Value.
    /// </summary>
    public bool highlighted
    {
      private get => _highlighted.Value;
      set
      {
        _highlighted = value;
        SetHighlights();
      }
    }

    public bool addWarningIcon
    {
      get => _addWarningIcon.Value;
      set => _addWarningIcon = value;
    }

    private Icon? _iconType             = null;
    private string _title;
    private string _listTitle;
    private bool? _highlighted;
    /// <summary>
    /// Starts as false, so the dependency check passes even if callers never set it.
    /// </summary>
    private bool? _addWarningIcon       = false;

    /// <summary>
    /// Holds one entry per state built by MakeState; SetHighlights walks all of them.
    /// </summary>
    private List<RawImageRounded> _roundImageRoundedComponents = new List<RawImageRounded>();
    private List<GameObject> _flags      = new List<GameObject>();

    protected override void VerifyDependencies()
    {
      base.VerifyDependencies();
      Contract.Requires(_iconType.HasValue, "_iconType is not null");
      Contract.Requires(_title != null, "_title is not null");
      Contract.Requires(_listTitle != null, "_listTitle is not null");
      Contract.Requires(_highlighted.HasValue, "_highlighted is not null");
      Contract.Requires(_addWarningIcon.HasValue, "_addWarningIcon is not null");
    }

    protected override void Start()
    {
      base.Start();
      gameObject.AddComponent<RectTransform>();
      gameObject.AddComponent<Canvas>().vertexColorAlwaysGammaSpace = true;
      gameObject.AddComponent<GraphicRaycaster>();
      gameObject.AddComponent<NullLayoutGroup>();

      // Each state is a full copy of the content (background, icons and title) and differs only in
      // background color. MakeState runs four times, so the tooltip is assigned four times with
      // the same result.
      defaultState  = MakeState(xml.GetColor("states/default"));
      hoveredState  = MakeState(xml.GetColor("states/hovered"));
      pressedState  = MakeState(xml.GetColor("states/pressed"));
      disabledState = MakeState(xml.GetColor("states/disabled"));

      (transform as RectTransform).CountedUpdate(this, 3, OnCountedUpdateComplete);
      OnClick += OnClickSetHighlights;
      // Uses the tooltip chosen in MakeState. An empty tooltip, as with Icon.None and no warning,
      // is passed as null.
      gameObject.AddAccessible(IAccessible.ObjectType.Button, xml, null, _title, (tooltipText == "" ? null : tooltipText));
    }

    private void OnCountedUpdateComplete()
    {
      DispatchInitializedEvent();
    }

    private GameObject MakeState(Color color)
    {
      GameObject state = new GameObject();

      state.AddComponent<RectTransform>(xml.SelectSingleNode("rect_transform"));
      var rawImageRounded = state.AddComponent<RawImageRounded>(xml.SelectSingleNode("raw_image_rounded"));
      rawImageRounded.color = color;
      _roundImageRoundedComponents.Add(rawImageRounded);
      // Applies the current highlight style to the new background right away, which reads
      // highlighted, so it must be set before Start.
      SetHighlights();

      var horizontalLayoutGroup = state.AddComponent<HorizontalLayoutGroup>(xml.SelectSingleNode("horizontal_layout_group"));
      horizontalLayoutGroup.childForceExpandWidth  = false;
      horizontalLayoutGroup.childForceExpandHeight = false;
      horizontalLayoutGroup.childAlignment         = TextAnchor.MiddleLeft;

      // A null icon type matches no case and adds no icon; VerifyDependencies requires a value
      // before this point.
      switch (_iconType)
      {
        case Icon.None:
          tooltipText = "";
          break;
        case Icon.ZalnonexWithHardware:
          MakeIcon("Mobile/Textures/content_icon_zalnonex", ref state);
          tooltipText = fullThemeXml.GetString("mobile/buttons/content_type_tooltips/zalnonex_with_hardware");
          break;
        case Icon.ZalnonexWithoutHardware:
          MakeIcon("Mobile/Textures/content_icon_zalnonex2", ref state);
          tooltipText = fullThemeXml.GetString("mobile/buttons/content_type_tooltips/zalnonex_without_hardware");
          break;
        case Icon.Ebook:
          MakeIcon("Mobile/Textures/content_icon_ebook", ref state);
          tooltipText = fullThemeXml.GetString("mobile/buttons/content_type_tooltips/ebook");
          break;
        case Icon.O2Ed:
          MakeIcon("Mobile/Textures/content_icon_o2ed", ref state);
          tooltipText = fullThemeXml.GetString("mobile/buttons/content_type_tooltips/o2ed");
          break;
        case Icon.ExternalScormPackage:
          MakeIcon("Mobile/Textures/content_icon_external_scorm", ref state);
          tooltipText = fullThemeXml.GetString("mobile/buttons/content_type_tooltips/external_scorm_package");
          break;
        case Icon.CourseWithHardwareSkills:
          MakeIcon("Mobile/Textures/icon_hardware_skills", ref state);
          tooltipText = fullThemeXml.GetString("mobile/buttons/content_type_tooltips/course_with_hardware_skills");
          break;
        case Icon.CourseWithoutHardwareSkills:
          MakeIcon("Mobile/Textures/icon_no_hardware_skills", ref state);
          tooltipText = fullThemeXml.GetString("mobile/buttons/content_type_tooltips/course_without_hardware_skills");
          break;
      }

      // Added after the content icon, so in the MiddleLeft horizontal layout it sits to that
      // icon's right. Its tooltip replaces the content-type tooltip.
      if (addWarningIcon)
      {
        MakeIcon("Mobile/Textures/warning-yellow", ref state);
        tooltipText = fullThemeXml.GetString("mobile/buttons/content_type_tooltips/will_not_be_updated");
      }

      // The title object is created last, so it follows any icons in the row.
      GameObject path = new GameObject();
      path.transform.SetParent(state.transform, false);

      var text = path.AddComponent<TextFieldBase>(xml.SelectSingleNode("title/text_field_base"));
      text.interactable = false;
      text.text         = _title;

      var layoutElement = path.AddComponent<LayoutElement>();
      // Priority 2 lets this element's sizes win over lower-priority layout sources on the same
      // object.
      layoutElement.layoutPriority = 2;

      return state;
    }

    /// <summary>
    /// Icon size comes from the XML icon width and height. Min and preferred sizes are set equal,
    /// and the layout group does not force-expand children, so the icon keeps that fixed size.
    /// </summary>
    private void MakeIcon(string resourcePath, ref GameObject state)
    {
      var icon = new GameObject("Icon");
      icon.transform.SetParent(state.transform, false);

      var rectTransform = icon.AddComponent<RectTransform>();
      rectTransform.sizeDelta = new Vector2(xml.GetFloat("icon/width"), xml.GetFloat("icon/height"));

      var layoutElement = icon.AddComponent<LayoutElement>();
      layoutElement.minWidth = rectTransform.sizeDelta.x;
      layoutElement.preferredWidth = rectTransform.sizeDelta.x;
      layoutElement.minHeight = rectTransform.sizeDelta.y;
      layoutElement.preferredHeight = rectTransform.sizeDelta.y;

      var rawImage = icon.AddComponent<RawImage>();
      rawImage.texture = Resources.Load<Texture2D>(resourcePath);
      // If no texture exists at resourcePath, Resources.Load returns null and this line throws.
      rawImage.texture.name = "LOADED_TEXTURE2D_RESOURCE";
      // Keeps the icon from taking pointer hits.
      rawImage.raycastTarget = false;
    }

    private void OnClickSetHighlights(ButtonBase target)
    {
      // GetComponentsInChildren also returns this button and any nested buttons, and the button
      // needs a parent. Example: with three sibling buttons, all three are set to false, then this
      // one is set to true, and each assignment restyles that button.
      foreach (var button in gameObject.transform.parent.GetComponentsInChildren<MobilePlatformButton>())
      {
        button.highlighted = false;
      }

      highlighted = true;
    }

    private void SetHighlights()
    {
      foreach (var roundedImage in _roundImageRoundedComponents)
      {
        // Both branches set the same two stroke fields and differ only in which XML color and
        // weight paths they read.
        if (highlighted)
        {
          Color color       = xml.GetColor("raw_image_rounded/highlighted_stroke/color");
          float leftStroke  = xml.GetFloat("raw_image_rounded/highlighted_stroke/weights/left");

          roundedImage.leftStrokeColor = color;
          roundedImage.leftStrokeWeight = leftStroke;
        }
        else
        {
          Color color       = xml.GetColor("raw_image_rounded/stroke/color");
          float leftStroke  = xml.GetFloat("raw_image_rounded/stroke/weights/left");

          roundedImage.leftStrokeColor = color;
          roundedImage.leftStrokeWeight = leftStroke;
        }
      }
    }
  }
}
