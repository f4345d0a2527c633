/*
 * A Unity UI panel that stacks text items and branch links vertically inside a scrollable
 * container, optionally behind a rounded, translucent background. Start builds a child container
 * with a VerticalLayoutGroup, a LayoutElement sized from the theme's desired text width and a
 * RawImageRounded background, then wraps it in a ScrollPanel. AddItem groups consecutive branch
 * links into a shared sub-container and places other items directly in the container; each add or
 * removal reapplies background visibility, padding and alpha. As an ILayoutElement it reports the
 * desired width, plus padding when the background shows, and also tracks a wider width that keeps
 * bullet lists and branch links on one line. Both theme XML nodes must be assigned before Start
 * runs, and one static paragraph spacing setting applies to all panels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Theming;

namespace Zalnonex.Platform
{
  public class LayoutPanelText : LayoutPanelBase, IBranchingHighlight, ILayoutElement, IThemed
  {
    /// <summary>
    /// The height values stay at -1 because CalculateLayoutInputVertical sets nothing, which the
    /// Unity layout system treats as unset.
    /// </summary>
    private float _minHeight = -1;
    private float _minWidth = -1;
    private float _preferredHeight = -1;
    private float _preferredWidth = -1;
    private float _flexibleHeight = -1;
    private float _flexibleWidth = -1;
    private int _layoutPriority = 1;
    /// <summary>
    /// Default used until Start reads desired_text_width from the local theme.
    /// </summary>
    private float _desiredWidth = 550;
    /// <summary>
    /// Widest of the desired width, every bullet list's one-line width and every branch link's
    /// one-line width, plus background padding; -1 until the first horizontal layout pass.
    /// </summary>
    private float _preferredWidthWithBranchLinksAndBulletLists = -1;
    /// <summary>
    /// Padding on each side of the content while the background is shown.
    /// </summary>
    private const int TEXT_BACKGROUND_PADDING = 20;
    /// <summary>
    /// Percentage from 0 to 100, divided by 100 to get the background colour's alpha.
    /// </summary>
    private int _backgroundAlpha = 100;

    private XmlNode _fullThemeXml;
    private XmlNode _localThemeXml;
    private List<BranchLink> _branchLinkComponents = new List<BranchLink>();

    private VerticalLayoutGroup _layoutGroupComponent;
    private RectTransform _containerRectTransformComponent;
    private LayoutElement _containerLayoutElementComponent;
    private RawImageRounded _containerRawImageRoundedComponent;
    private ScrollPanel _scrollPanelComponent;

    private bool _showBackground;
    private ScrollPanelVerticalAlign _scrollPanelVerticalAlign;
    /// <summary>
    /// Sub-container for the current run of branch links; null means the next branch link starts a
    /// new one.
    /// </summary>
    private GameObject _branchLinkContainer;

    #region Theming

    public XmlNode fullThemeXml
    {
      set
      {
        this._fullThemeXml = value;
      }
    }

    public XmlNode localThemeXml
    {
      set
      {
        this._localThemeXml = value;
      }
    }

    /// <summary>
    /// Called from Start, so both theme setters must be used before Start runs.
    /// </summary>
    private void VerifyDependencies()
    {
      Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
      Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
    }

    #endregion

    #region ILayoutElement

    public void CalculateLayoutInputHorizontal()
    {
      this._minWidth = this._desiredWidth;
      this._preferredWidth = this._desiredWidth;
      this._flexibleWidth = -1;

      this._preferredWidthWithBranchLinksAndBulletLists = this._preferredWidth;

      // Bulleted lists must be on one line.  Find the widest one.
      foreach (Transform child in container.transform)
      {
        BulletedTextBox bulletedTextBox = child.gameObject.GetComponent<BulletedTextBox>();
        if (bulletedTextBox != null)
        {
          this._preferredWidthWithBranchLinksAndBulletLists = Mathf.Max(this._preferredWidthWithBranchLinksAndBulletLists, bulletedTextBox.widthOnOneLine);
        }
      }

      // Branch links must be on one line.  Find the widest one.
      foreach (BranchLink branchLink in this._branchLinkComponents)
      {
        this._preferredWidthWithBranchLinksAndBulletLists = Mathf.Max(this._preferredWidthWithBranchLinksAndBulletLists, branchLink.widthOnOneLine);
      }

      // Uses the same condition as SetShowBackgroundFromField. Example: desired width 550, a
      // bullet list 600 wide on one line and a visible background give preferredWidth 590 and the
      // wider width 640.
      if ((this._showBackground == true) && (this.container != null) && (this.container.transform.childCount > 0))
      {
        this._preferredWidth += (TEXT_BACKGROUND_PADDING * 2);
        this._preferredWidthWithBranchLinksAndBulletLists += (TEXT_BACKGROUND_PADDING * 2);
      }
    }

    /// <summary>
    /// Left empty, so height is decided by the container's layout group and the ScrollPanel rather
    /// than by this element.
    /// </summary>
    public void CalculateLayoutInputVertical()
    {
    }

    public float flexibleHeight => this._flexibleHeight;

    public float flexibleWidth => this._flexibleWidth;

    public float minHeight => this._minHeight;

    public float minWidth => this._minWidth;

    public float preferredHeight => this._preferredHeight;

    public float preferredWidth => this._preferredWidth;

    public int layoutPriority
    {
      get
      {
        return this._layoutPriority;
      }
      set
      {
        this._layoutPriority = value;
      }
    }

    #endregion

    [SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "Ignore unknown errors in file (this is a Unity MonoBehavior, and Unity calls private Awake method)")]
    protected override void Awake()
    {
      base.Awake();
    }

    [SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "Ignore unknown errors in file (this is a Unity MonoBehavior, and Unity calls private Awake method)")]
    protected override void Start()
    {
      base.Start();

      VerifyDependencies();

      this._desiredWidth = _localThemeXml.GetFloat("desired_text_width", 550);

      // The container stretches to fill the panel through full anchors and zero offsets.
      this.container = new GameObject("Layout Panel Text Container");
      this.container.transform.SetParent(this.transform, false);
      this._containerRectTransformComponent = this.container.AddComponent<RectTransform>();
      this._containerRectTransformComponent.anchorMin = new Vector2(0, 0);
      this._containerRectTransformComponent.anchorMax = new Vector2(1, 1);
      this._containerRectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
      this._containerRectTransformComponent.offsetMin = new Vector2(0, 0);
      this._containerRectTransformComponent.offsetMax = new Vector2(0, 0);
      this._containerLayoutElementComponent = this.container.AddComponent<LayoutElement>();
      // With the default 550 the minimum width is 55.
      this._containerLayoutElementComponent.minWidth = this._desiredWidth * 0.1f;
      this._containerLayoutElementComponent.preferredWidth = this._desiredWidth;
      this._containerLayoutElementComponent.layoutPriority = 1;

      this._containerRawImageRoundedComponent = this.container.AddComponent<RawImageRounded>(_localThemeXml.SelectSingleNode("text_background/raw_image_rounded"));

      this._layoutGroupComponent = this.container.AddComponent<VerticalLayoutGroup>();
      // Takes the current static spacing; later changes come through paragraphSpacingSetting.
      this._layoutGroupComponent.spacing = _paragraphSpacing;
      this._layoutGroupComponent.childAlignment = TextAnchor.MiddleLeft;
      // Children fill the width but keep their own preferred height, so paragraphs are not
      // stretched vertically.
      this._layoutGroupComponent.childControlWidth = true;
      this._layoutGroupComponent.childControlHeight = true;
      this._layoutGroupComponent.childForceExpandWidth = true;
      this._layoutGroupComponent.childForceExpandHeight = false;

      // The ScrollPanel sits on the panel's own GameObject and scrolls the container as its
      // content.
      this._scrollPanelComponent = this.gameObject.AddComponent<ScrollPanel>().Initialize(this.container);
      this._scrollPanelComponent.valign = ScrollPanelVerticalAlign.auto;

      // Setters used before Start only stored their values because the components did not exist
      // yet; these calls apply them now.
      this.SetShowBackgroundFromField();
      this.SetBackgroundAlphaFromField();
      this.SetScrollPanelVerticalAlignFromField();
    }

    /// <summary>
    /// Indexed by paragraphSpacingSetting, so valid settings run from 0 to 4.
    /// </summary>
    private static readonly float[] _paragraphSpacings = new float[] { 20.0f, 25.0f, 30.0f, 35.0f, 40.0f };

    private static int _paragraphSpacingSetting = 0;

    public static int paragraphSpacingSetting
    {
      get
      {
        return _paragraphSpacingSetting;
      }
      set
      {
        _paragraphSpacingSetting = value;
        // The stored setting is used as an array index, so only values from 0 to
        // maximumParagraphSpacingSettingValue have a spacing.
        _paragraphSpacing = _paragraphSpacings[_paragraphSpacingSetting];

        // Updates every existing panel, inactive ones included. Panels not yet started have no
        // layout group and pick the value up in Start.
        foreach (LayoutPanelText layoutPanelText in UnityEngine.Object.FindObjectsByType<LayoutPanelText>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
          if (layoutPanelText.layoutGroupComponent != null)
          {
            layoutPanelText.layoutGroupComponent.spacing = _paragraphSpacing;
          }
        }
      }
    }

    /// <summary>
    /// Declared after both fields it reads, so static initialization order gives 20 for setting 0.
    /// </summary>
    private static float _paragraphSpacing = _paragraphSpacings[_paragraphSpacingSetting];

    private VerticalLayoutGroup layoutGroupComponent => this._layoutGroupComponent;

    /// <summary>
    /// Highest valid setting index: 4 for the five spacings.
    /// </summary>
    public static int maximumParagraphSpacingSettingValue => _paragraphSpacings.Length - 1;

    public override void RemoveItems()
    {
      // Forgetting the branch link sub-container means the next branch link creates a new one.
      base.RemoveItems();

      this._branchLinkContainer = null;
      if (this._branchLinkComponents != null)
      {
        this._branchLinkComponents.Clear();
      }

      // The child count may now be zero, which hides the background and removes padding.
      this.SetShowBackgroundFromField();
      this.SetBackgroundAlphaFromField();

      if (this._scrollPanelComponent != null)
      {
        this._scrollPanelComponent.ScrollToTop();
      }
    }

    public override void AddItem(GameObject item)
    {
      base.AddItem(item);

      BranchLink branchLink = item.GetComponent<BranchLink>();
      if (branchLink != null)
      {
        // The first branch link in a run creates the sub-container; later consecutive links join
        // it.
        if (this._branchLinkContainer == null)
        {
          this._branchLinkContainer = new GameObject("Branch Link Container");
          this._branchLinkContainer.transform.SetParent(this.container.transform, false);

          RectTransform rectTransform = this._branchLinkContainer.AddComponent<RectTransform>();
          rectTransform.anchorMin = new Vector2(0f, 0f);
          rectTransform.anchorMax = new Vector2(1f, 1f);
          rectTransform.pivot = new Vector2(0.5f, 0.5f);
          rectTransform.sizeDelta = new Vector2(0f, 0f);

          this._branchLinkContainer.AddComponent<VerticalLayoutGroup>();

          InstructableContainerForBranchLinks instructableContainer = this._branchLinkContainer.AddComponent<InstructableContainerForBranchLinks>();
          instructableContainer.fullThemeXml = this._fullThemeXml;
          // The instructions theme is taken from a fixed path in the full theme, not from this
          // panel's local theme.
          instructableContainer.localThemeXml = this._fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");
        }

        item.transform.SetParent(this._branchLinkContainer.transform, false);
        // Registered links feed the width calculation and the highlight and visited calls.
        this._branchLinkComponents.Add(item.GetComponent<BranchLink>());
      }
      else
      {
        // A non-branch item ends the current run, so a later branch link gets a new sub-container
        // below this item.
        if (this._branchLinkContainer != null)
        {
          this._branchLinkContainer = null;
        }

        item.transform.SetParent(this.container.transform, false);
      }

      // The child count may have gone from zero to one, which turns the background and padding on.
      this.SetShowBackgroundFromField();
      this.SetBackgroundAlphaFromField();
    }

    public override Vector2 contentSize
    {
      get
      { 
        Vector2 contentSize = base.contentSize;
        if (this._scrollPanelComponent != null)
        {
          // Width comes from the base class and height from the scrolled content.
          contentSize.y = _scrollPanelComponent.contentHeight;
        }
        return contentSize;
      }
    }

    #region IBranchingHighlight implementation

    /// <summary>
    /// Several links may share a branch number; each matching one is highlighted.
    /// </summary>
    public void HighlightBranch(int branchNumber, bool respondingToControl)
    {
      foreach (BranchLink branchLink in this._branchLinkComponents)
      {
        if (branchLink.branchNumber == branchNumber)
        {
          branchLink.HighlightBranch(branchNumber, respondingToControl);
        }
      }
    }

    public void UnhighlightAllBranches()
    {
      foreach (BranchLink branchLink in this._branchLinkComponents)
      {
        branchLink.UnhighlightAllBranches();
      }
    }

    public void MarkBranchAsVisited(int branchNumber)
    {
      foreach (BranchLink branchLink in this._branchLinkComponents)
      {
        if (branchLink.branchNumber == branchNumber)
        {
          branchLink.MarkAsVisited();
        }
      }
    }

    #endregion

    public bool showBackground
    {
      get
      {
        return this._showBackground;
      }
      set
      {
        // Applied at once if Start has already run; otherwise Start applies the stored value.
        this._showBackground = value;
        this.SetShowBackgroundFromField();
      }
    }

    private void SetShowBackgroundFromField()
    {
      if ((this._containerRawImageRoundedComponent != null) && (this.container != null) && (_layoutGroupComponent != null))
      {
        // The background needs both the flag and at least one child; padding of 20 on all four
        // sides goes with it.
        this._containerRawImageRoundedComponent.enabled = this._showBackground && (this.container.transform.childCount > 0);
        if ((this._showBackground == true) && (this.container.transform.childCount > 0))
        {
          _layoutGroupComponent.padding = new RectOffset(TEXT_BACKGROUND_PADDING, TEXT_BACKGROUND_PADDING, TEXT_BACKGROUND_PADDING, TEXT_BACKGROUND_PADDING);
        }
        else
        {
          _layoutGroupComponent.padding = new RectOffset(0, 0, 0, 0);
        }
      }
    }

    public int backgroundAlpha
    {
      set
      {
        this._backgroundAlpha = value;
        this.SetBackgroundAlphaFromField();
      }
    }

    private void SetBackgroundAlphaFromField()
    {
      if (this._containerRawImageRoundedComponent != null)
      {
        // White tint with a scaled alpha: 100 gives 1.0 and 50 gives 0.5.
        this._containerRawImageRoundedComponent.color = new Color(1, 1, 1, this._backgroundAlpha / 100.0f);
      }
    }

    public ScrollPanelVerticalAlign valign
    {
      set
      {
        // Start sets auto first and then applies this field, so a panel that never had valign set
        // gets the enum's default value.
        this._scrollPanelVerticalAlign = value;
        this.SetScrollPanelVerticalAlignFromField();
      }
    }

    public bool enableVerticalScrollbar
    {
      set
      {
        // Not stored, so a value set before Start is dropped.
        if (this._scrollPanelComponent != null)
        {
          this._scrollPanelComponent.enableVerticalScrollbar = value;
        }
      }
    }

    private void SetScrollPanelVerticalAlignFromField()
    {
      if (this._scrollPanelComponent != null)
      {
        this._scrollPanelComponent.valign  = this._scrollPanelVerticalAlign;
      }
    }

    /// <summary>
    /// Holds the result of the last CalculateLayoutInputHorizontal call.
    /// </summary>
    public float preferredWidthWithBranchLinksAndBulletLists => this._preferredWidthWithBranchLinksAndBulletLists;
  }
}
