/*
 * Loads a named theme's XML through an XmlFile on the coroutine target and exposes it together
 * with paths to the theme's graphics and embedded font. Until a load succeeds, and after one
 * fails, xml returns a built-in theme parsed once from Resources. Initialize builds themes/<name>/
 * under Location.path, loads <name>.xml from there and reports through OnThemeLoadComplete or
 * OnThemeLoadError. fontsPath is only set once the XML has loaded.
 */
using Zalnonex.Platform.Extensions;
using System;
using System.IO;
using System.Xml;
using UnityEngine;

namespace Zalnonex.Platform.Theming
{
  /// <summary>
  /// Supplies themes to applications.
  /// Theme artifacts will be loaded via coroutines.
  /// </summary>
  public sealed class Theme
  {
    // Private Variables ==========================
    private MonoBehaviour _coroutineTarget = null;
    private string _themeName = null;
    private static Theme _instance = null;
    private XmlFile _xmlFile = null;
    /// <summary>
    /// Set by a failed load; Initialize does not clear it.
    /// </summary>
    private bool _loadError = false;
    private string _path;
    private string _fontsPath;
    private string _graphicsPath;
    private XmlNode _xml;
    private static XmlNode _fallbackXml = null;
    
    static Theme() {
      // Runs once before Theme is first used; the built-in theme is the modern_v2 TextAsset under
      // Resources.
      _fallbackXml = Resources.Load<TextAsset>("modern_v2").text.Create(false);
    }
    
    private Theme() {
      // Fallback to in-memory XML if loading fails.
      _xml = fallbackXml;
    }
    
    // Public Variables ==========================
    public static readonly string DEFAULT_NAME = "modern_v2";
    public static readonly string[] NAMES = {
      "amazon_v2",
      "cat_theme_v2",
      "aimm_v2",
      "cpg_v2",
      "prirodex_v2",
      "hcg_v2",
      "hire_v2",
      "hvacex_v2",
      "ignite_v2",
      "leviathan_v2",
      "modern_v2",
      "modern_v2_es",
      "modern_v2_fr",
      "modern_v2_ptb",
      "modern_v2_ru",
      "zaldano_v2",
      "mpro_v2",
      "mssc_v2",
      "mssc_v2_es",
      "msscgreen_v2",
      "nims_v2",
      "tec_v2",
      "nornera_v2"
    };
    
    // Events ==========================
    private event Action<Theme> _onThemeLoadComplete = null;
    private event Action<Theme> _onThemeLoadError = null;
    
    public event Action<Theme> OnThemeLoadComplete {
      add {
        _onThemeLoadComplete += value;
      }
      remove {
        _onThemeLoadComplete -= value;
      }
    }
    
    public event Action<Theme> OnThemeLoadError {
      add {
        _onThemeLoadError += value;
      }
      remove {
        _onThemeLoadError -= value;
      }
    }
    
    // Singleton ==========================
    public static Theme Instance {
      get {
        return(_instance ?? (_instance = new Theme()));
      }
    }
    
    // Public Methods ==========================
    public void Initialize(MonoBehaviour coroutineTarget, string themeName) {
      ResetLoader();
      _coroutineTarget = coroutineTarget;
      _themeName = themeName;
      
      // Only the empty string falls back to DEFAULT_NAME.
      if (themeName == "") {
        themeName = DEFAULT_NAME;
        _themeName = themeName;
      }
      
      // E.g. the name modern_v2 gives <Location.path>themes/modern_v2/, graphics in its graphics/
      // folder and the XML file themes/modern_v2/modern_v2.xml.
      _path = Location.path + "themes/" + themeName + "/";
      _graphicsPath = _path + "graphics/";
      _xmlFile = new XmlFile(_coroutineTarget);
      _xmlFile.OnComplete += OnThemeXmlLoadComplete;
      _xmlFile.OnError += OnThemeXmlLoadError;
      _xmlFile.LoadPath(_path + themeName + ".xml");
    }
    
    public void CancelInitialization() {
      ResetLoader();
      _coroutineTarget = null;
      _themeName = null;
    }
    
    // Private Methods ==========================
    private void OnThemeXmlLoadComplete(XmlFile target) {
      // Handle platform specific theme settings.
      void AppendMobileThemeToMainThemeXml(XmlNode xml) { }

      _xml = target.xml;
      // The font file name comes from the theme's font_embedding_file value and is placed under
      // fonts/win inside the theme folder.
      _fontsPath = Path.Combine(_path, "fonts", "win", _xml.GetString("font_embedding_file"));
      
      AppendMobileThemeToMainThemeXml(_xml);

      ResetLoader();
      DispatchCompleteEvent();
    }
    
    private void OnThemeXmlLoadError(XmlFile target) {
      // _xml keeps its previous value, either the fallback or an earlier loaded theme.
      _loadError = true;
      ResetLoader();
      DispatchErrorEvent();
    }
    
    private void DispatchCompleteEvent() {
      if (_onThemeLoadComplete != null) {
        _onThemeLoadComplete(this);
      }
    }
    
    private void DispatchErrorEvent() {
      if (_onThemeLoadError != null) {
        _onThemeLoadError(this);
      }
    }
    
    /// <summary>
    /// Detaches both handlers so a superseded or cancelled load can no longer update this instance.
    /// </summary>
    private void ResetLoader() {
      if (_xmlFile != null) {
        _xmlFile.OnComplete -= OnThemeXmlLoadComplete;
        _xmlFile.OnError -= OnThemeXmlLoadError;
        _xmlFile = null;
      }
    }
    
    // Getters ==========================
    public string themeName {
      get {
        return(_themeName);
      }
    }
    
    public bool loadError {
      get {
        return(_loadError);
      }
    }
    
    public string fontsPath {
      get {
        return(_fontsPath);
      }
    }
    
    public string graphicsPath {
      get {
        return(_graphicsPath);
      }
    }
    
    public XmlNode xml {
      get {
        return(_xml);
      }
    }

    private static XmlNode fallbackXml {
      get {
        return(_fallbackXml);
      }
    }
  }
}
