using System.Xml;
using UnityEngine;

using Zalnonex.Platform.Theming;

namespace Zalnonex.Platform.UserInterface.Accessibility {

  /// <summary>
  /// Track whether the screen reader is available and notify listeners of status changes.
  /// </summary>
  public class ScreenReaderStatusManager : MonoBehaviour, IThemed {

    private XmlNode _fullThemeXml;
    public XmlNode fullThemeXml {
      protected get { return _fullThemeXml; }
      set { _fullThemeXml = value; }
    }

    private XmlNode _localThemeXml;
    public XmlNode localThemeXml {
      protected get { return _localThemeXml; }
      set { _localThemeXml = value; }
    }

    private ScreenReader _screenReader;
    public ScreenReader screenReader { 
      set { _screenReader = value; } 
    }

    private event System.Action<bool> _onStatusChanged;
    public event System.Action<bool> OnStatusChanged {
      add { _onStatusChanged += value; }
      remove { _onStatusChanged -= value; }
    }

    bool _narratorEnabled;

    /// <summary>
    /// Verify the pre-requisites.
    /// </summary>
    protected virtual void VerifyDependencies() {
      // Every dependency must be assigned through its setter before Start runs, since Start checks
      // them first.
      Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
      Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
      Contract.Requires(_screenReader != null, "_screenReader is not null");
    }

    // Start is called before the first frame update
    void Start() {
      VerifyDependencies();
      // The narrator always starts out disabled, whatever the screen reader reports.
      _narratorEnabled = false;
    }

    /// <summary>
    /// Dispatch an OnStatusChanged event.
    /// </summary>
    /// <param name="enabled">Indicate whether the screen reader is enabled.</param>
    private void DispatchOnStatusChanged(bool enabled) {
      // Invoking a delegate with no subscribers throws a NullReferenceException, so dispatch only
      // when at least one listener is attached.
      if (_onStatusChanged != null) {
        _onStatusChanged(enabled);
      }
    }

  }

}
