/*
 * Base for components that swap the system pointer for a theme-supplied cursor image while the
 * pointer is over them. Initialize stores the theme xml and graphics path statically, and it must
 * be called before a cursor's Awake, which is the only place loading starts. Textures and hotspots
 * are cached in static dictionaries keyed by each subclass's xpath, so every instance of one
 * cursor kind shares a single image. Pointer enter shows the cursor, and exit, disable and destroy
 * reset to the system default.
 */
using System.Collections.Generic;
using System.Xml;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.FileLoaders;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors
{
  [DisallowMultipleComponent]
  public abstract class CursorBase : BaseInputEventProcessor, IPointerEnterHandler, IPointerExitHandler
  {
    /// <summary>
    /// The setters only add missing keys, so the first value stored for an xpath is kept for good.
    /// </summary>
    private static Dictionary<string, Texture2D> _cursorTextures = new Dictionary<string, Texture2D>();
    private static Dictionary<string, Vector2> _hotspots = new Dictionary<string, Vector2>();

    private static XmlNode _fullThemeXml;
    private static string _themeGraphicsPath;

    private static CursorMode _cursorMode;

    protected abstract string localXmlXpath { get; }

    /// <summary>
    /// Instances that wake before this call find null fields in LoadCursor and never load their
    /// image.
    /// </summary>
    public static void Initialize(XmlNode fullThemeXml, string themeGraphicsPath)
    {
      _fullThemeXml = fullThemeXml;
      _themeGraphicsPath = themeGraphicsPath;
    }

    void Awake()
    {
      _cursorMode = CursorMode.Auto;
      LoadCursor();
    }

    void OnDestroy()
    {
      Hide();
    }

    void OnDisable()
    {
      Hide();
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
      if (interactivityEnabled && enabled)
        Show();
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
      Hide();
    }

    private void LoadCursor()
    {
      // An empty xpath skips loading entirely. A load still pending leaves the texture null, so
      // another instance's Awake starts its own load.
      if (cursorTexture == null && _fullThemeXml != null && _themeGraphicsPath != null && localXmlXpath != "")
      {
        XmlNode node = _fullThemeXml.SelectSingleNode(localXmlXpath);

        if (node != null)
        {
          // The path is joined by plain concatenation, so the graphics path must end with its own
          // separator.
          string relativeFilePath = _themeGraphicsPath + node.GetString("file");

          ImageFileLoader imageFileLoader = new ImageFileLoader(this, true);
          imageFileLoader.OnFileLoadComplete += OnFileLoadComplete;
          imageFileLoader.Load(relativeFilePath);

          // The hotspot is cached right away, possibly before the texture arrives.
          hotspot = node.GetVector2("hotspot");
        }
      }

      void OnFileLoadComplete(ImageFileLoader target)
      {
        // The handler is removed before the texture is used, so each loader delivers at most once.
        target.OnFileLoadComplete -= OnFileLoadComplete;

        cursorTexture = target.content.MakeCursor();
      }
    }

    protected Texture2D cursorTexture
    {
      get
      {
        if (_cursorTextures.ContainsKey(localXmlXpath) == true)
          return _cursorTextures[localXmlXpath];

        return null;
      }

      private set
      {
        if (_cursorTextures.ContainsKey(localXmlXpath) == false)
          _cursorTextures.Add(localXmlXpath, value);
      }
    }

    protected Vector2 hotspot
    {
      get
      {
        if (_hotspots.ContainsKey(localXmlXpath) == true)
          return _hotspots[localXmlXpath];

        return Vector2.zero;
      }

      private set
      {
        if (_hotspots.ContainsKey(localXmlXpath) == false)
          _hotspots.Add(localXmlXpath, value);
      }
    }
    protected virtual void Show()
    {
      // Until the image has loaded, entering changes nothing.
      if (cursorTexture != null)
        Cursor.SetCursor(cursorTexture, hotspot, _cursorMode);
    }

    protected virtual void Hide()
    {
      // This always restores the default system cursor, even if another component set the current
      // one.
      Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
  }
}
