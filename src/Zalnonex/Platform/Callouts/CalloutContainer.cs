using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.UserInterface;

namespace Zalnonex.Platform.Callouts
{
  /// <summary>
  /// Holds the callouts for one labels node. It tracks the position and scale of _transformToMatch
  /// through a change detector added to that object.
  /// </summary>
  public class CalloutContainer : MonoBehaviour, IThemed, IXmlDriven, IBranchingHighlight, IScriptable
  {
    private XmlNode _fullThemeXml,
                    _localThemeXml,
                    _xml;
    /// <summary>
    /// Nullable so VerifyDependencies can tell an unset size apart from a zero one.
    /// </summary>
    private float? _originalWidth,
                   _originalHeight;
    private RectTransform _transformToMatch;
    private RectTransform _rectTransformComponent;
    private RectTransformChangeDetector _detector;

    //callouts created in this container (a container matches its parent image's .lap)
    private List<Callout> _callouts;
    private List<Callout> _scriptedCallouts;

    #region implementation of IThemed properties
    public XmlNode fullThemeXml
    {
      protected get { return _fullThemeXml; }
      set { _fullThemeXml = value; }
    }
    public XmlNode localThemeXml
    {
      protected get { return _localThemeXml; }
      set { _localThemeXml = value; }
    }
    public XmlNode xml
    {
      get { return _xml; }
      set { _xml = value; }
    }
    #endregion
    #region property settering
    public float originalWidth
    {
      set { this._originalWidth = value; }
    }
    public float originalHeight
    {
      set { this._originalHeight = value; }
    }
    public RectTransform transformToMatch
    {
      set { this._transformToMatch = value; }
    }
    #endregion


    #region implementation of MonoBehaviour
    private void VerifyDependencies()
    {
      Contract.Requires(this._fullThemeXml != null, "_fullThemeXml is not null");
      Contract.Requires(this._localThemeXml != null, "_localThemeXml is not null");
      Contract.Requires(this._xml != null, "_xml is not null");
      Contract.Requires(this._originalWidth != null, "_originalWidth is not null");
      Contract.Requires(this._originalHeight != null, "_originalHeight is not null");
      Contract.Requires(this._transformToMatch != null, "_transformToMatch is not null");
    }

    private void Start()
    {
      VerifyDependencies();
      _rectTransformComponent = gameObject.AddComponent<RectTransform>();
      _rectTransformComponent.anchorMin = new Vector2(0, 0);
      // Stretches over the whole parent. OnChange then positions and scales it.
      _rectTransformComponent.anchorMax = new Vector2(1, 1);
      _rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);

      _callouts = new List<Callout>();
      _scriptedCallouts = new List<Callout>();
      CreateCallouts(_xml);
    
      // Added after the callouts exist, so OnChange always has a populated list. The detector
      // lives on another object, so OnDestroy must unsubscribe and destroy it.
      _detector = _transformToMatch.gameObject.AddComponent<RectTransformChangeDetector>();
      _detector.OnChange += OnChange;
    }

    private void OnDestroy()
    {
      if (_detector != null)
      {
        _detector.OnChange -= OnChange;
        Destroy(_detector);
      }
    }
    #endregion

    private void CreateCallouts(XmlNode xml)
    {
      _xml = xml;
      _callouts.Clear();
      _scriptedCallouts.Clear();
      // The Callout components are removed at once, rather than at frame end, before
      // RemoveChildren clears the hierarchy.
      foreach (Transform childTransform in gameObject.GetComponentsInChildren<Transform>(true))
      {
        if (childTransform.gameObject.GetComponent<Callout>() != null)
        {
          DestroyImmediate(childTransform.gameObject.GetComponent<Callout>());
        }
      }
      GameObjectExtensions.RemoveChildren(gameObject);

      // Every callout gets the theme's callouts node as its local theme, not this container's own.
      XmlNode calloutsNode = _localThemeXml.SelectSingleNode("callouts");
      foreach (XmlNode labelNode in xml.SelectNodes("labels"))
      {
        if (labelNode.NodeIsPlatformLabel())
        {
          var go = new GameObject();
          go.transform.SetParent(gameObject.transform, false);
          var callout = go.AddComponent<Callout>();
          callout.fullThemeXml = this.fullThemeXml;
          callout.localThemeXml = calloutsNode;
          callout.xml = labelNode;
          callout.calloutContainer = this;

          _callouts.Add(callout);//the container's list of callouts
          // Only labels that have script commands receive SetFrame calls.
          if (labelNode.SelectNodes("script/command").Count > 0)
          {
            _scriptedCallouts.Add(callout);
          }
        }
      }
      StartCoroutine (RunFirstFrameScript());
    }

    #region bondage for callback script to call on every frame while running
    public bool hasScript
    {
      // True only when at least one label has script/command nodes.
      get { return _scriptedCallouts.Count > 0; }
    }

    public void PlaybackStarted(long frame)
    {
      
    }

    public void PlaybackStopped(long frame)
    {
      
    }

    public void SetFrame(long frame)
    {
      foreach (Callout callout in _scriptedCallouts)
      {
        callout.SetFrame(frame);
      }
    }
    #endregion

    #region public methods
    public void ModifyCallout(string labelName, string labelValue = null, string labelTextColor = null)
    {
      foreach (Callout callout in _callouts)
      {
        // Matches on GameObject name. Every callout with that name is changed, not just the first.
        if (callout.name == labelName)
        {
          callout.ModifyCallout(labelValue, labelTextColor);
        }
      }
    }
    #endregion

    private void OnChange() {
      float ow = (float)_originalWidth;
      float oh = (float)_originalHeight;
      float width = _transformToMatch.rect.width * _transformToMatch.localScale.x;
      float height = _transformToMatch.rect.height * _transformToMatch.localScale.y;

      // A zero original size is treated as 1 to avoid dividing by zero.
      if (ow == 0.0) {
        ow = 1.0f;
      }

      if (oh == 0.0) {
        oh = 1.0f;
      }

      // Maps the original size to the rendered size. For example, an original width of 400 shown
      // at 800 gives scale_x 2.
      float scale_x = width / ow;
      float scale_y = height / oh;

      // Offsets by half the size, so the point lands on the top-left corner when the matched
      // rect's pivot is centered.
      _rectTransformComponent.anchoredPosition = new Vector2(_transformToMatch.anchoredPosition.x - (width * 0.5f), _transformToMatch.anchoredPosition.y + (height * 0.5f));

      // A zero or negative rendered size keeps the previous scale and leaves the callouts
      // unmarked.
      if (scale_x > 0 && scale_y > 0) {
        _rectTransformComponent.localScale = new Vector3(scale_x, scale_y, 1);

        foreach (Callout callout in _callouts) {
          callout.SetDirty();
        }
      }
    }

    public bool visible {
      set {
        gameObject.SetActive(value);
      }
    }

    public float scale {
      get{
        // Reads x only. The y scale can differ, because OnChange scales each axis separately.
        return gameObject.transform.localScale.x;
      } 
    }

    /// <summary>
    /// Unlike _callouts, this searches the live hierarchy, inactive objects included.
    /// </summary>
    public List<Callout> GetCallouts() { 
      List<Callout> allCallouts = new List<Callout>();
      Callout[] callouts = gameObject.GetComponentsInChildren<Callout>(true);
      foreach (Callout callout in callouts) {
        allCallouts.Add(callout);
      }
      return allCallouts;
    }

    #region implementation of IBranchingHighlight
    public void HighlightBranch(int branchNumber, bool respondingToControl)
    {
        // Highlighting does nothing when label scripts are disabled or branches render as text
        // only.
        if (PlatformSettings.disableLabelsScripts || PlatformSettings.renderAllBranchesAsTextOnly) {
            return;
        }
        foreach (var callout in _callouts)
        {
            callout.HighlightBranch(branchNumber, respondingToControl);
        }
    }

    public void UnhighlightAllBranches()
    {
       if (PlatformSettings.disableLabelsScripts || PlatformSettings.renderAllBranchesAsTextOnly) {
            return;
        }
        foreach (var callout in _callouts)
        {
            callout.UnhighlightAllBranches();
        }
    }
    #endregion

    private IEnumerator RunFirstFrameScript()
    {
      // Frame 1 is applied immediately and applied again after two yielded frames.
      SetFrame(1);
      yield return null;
      yield return null;
      SetFrame(1);
    }
  }
}
