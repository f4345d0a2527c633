/*
 * Runs the whole course player from one Unity component. Awake installs a log handler and starts a
 * chain of numbered startup stages. Each stage does its work and then calls InitializeNextStage,
 * either directly or from the completion callback of an asynchronous load, so stages run strictly
 * in order and a failed stage stops the chain by throwing. The stages build the cameras and UI
 * canvas, resolve the launch location, load the theme, fonts, unit, module and glossary XML, and
 * create the splash screen, page, chrome frame and table of contents. After startup, every
 * navigation request goes through Load, which keeps the current SOA and page numbers, decides
 * whether to fetch a new SOA XML file or only swap the page, and wraps across SOA boundaries or
 * back to the table of contents. The same numbers drive the page counter, bookmarks and keyboard
 * navigation, and exiting reloads the scene with a relaunch bookmark.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Licensing;
using Zalnonex.Platform.Logging;
using Zalnonex.Platform.Mobile;
using Zalnonex.Platform.Mobile.Lms;
using Zalnonex.Platform.Presentation;
using Zalnonex.Platform.SplashScreens;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using Zalnonex.Platform.UserInterface.Renderers;
using Zalnonex.Platform.UserInterface.Windows;
using Zalnonex.Platform.Utilities;
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Scripting;

//-------------------------
//-------------------------
//-------------------------
namespace Zalnonex.Platform
{
    /// <summary>
    /// The component sits on the root canvas object, and every startup-created screen object is
    /// parented under it. The interface members near the end mostly forward to the frame, the table
    /// of contents or Location.
    /// </summary>
    public class Main : MonoBehaviour, InteractionTrapping.IInstructable, UserInterface.InputEventProcessors.KeyboardControl.IGameObjectProvider, UserInterface.InputEventProcessors.KeyboardControl.IControllableGroup
    {
        /// <summary>
        /// When true, InitializeLocation shows the start screen even if Location was already
        /// initialized from launch parameters.
        /// </summary>
        private readonly bool FORCE_DEVELOPER_START_SCREEN = false;

        private readonly bool JUMP_TO_TEST_PAGE = false;
        /// <summary>
        /// Static handle to the running instance, assigned in the first startup stage. After the
        /// scene reloads on exit, the new instance overwrites it.
        /// </summary>
        public static Main Instance;
        /// <summary>
        /// Number of the startup stage now running. InitializeNextStage increments it before
        /// dispatching, so stages count from 1 and 0 means none has started.
        /// </summary>
        private int _stageBeingInitialized = 0;
        /// <summary>
        /// Created in stage 12. From then on InitializeNextStage reports startup progress to it.
        /// </summary>
        private SplashScreenStart _splashScreenStartComponent;
        /// <summary>
        /// Chrome frame holding the navigation buttons, page counter and titles, created in stage
        /// 14.
        /// </summary>
        private FrameMain _frameMainComponent;
        /// <summary>
        /// Created in stage 8. Load clears and refills this one component for every page and SOA.
        /// </summary>
        private Page _pageComponent;
        public const int SCRATCHPAD_SOA_NUMBER = -2;
        /// <summary>
        /// Special SOA number outside the 1-based range of real SOAs. It makes Load open the
        /// tutorial file named in the theme, and page wraps past either end of the tutorial return
        /// to the table of contents instead of moving to a neighboring SOA.
        /// </summary>
        public const int TUTORIAL_SOA_NUMBER = -1;
        /// <summary>
        /// Page number meaning "last page of the SOA". Page selection replaces it with the page
        /// count plus one once the SOA XML is loaded, for example 7 for an SOA with 6 page
        /// elements.
        /// </summary>
        private const int GO_TO_LAST_PAGE_FLAG = 0;
        /// <summary>
        /// Current position. SOA numbers are 1-based, with 0 after a reset and the negative special
        /// values above. Page 1 is the cover built from the SOA header, and page n from 2 upward is
        /// the (n-1)th page element.
        /// </summary>
        private int _currentSoaNumber = 0;
        private int _currentPageNumber = 0;
        /// <summary>
        /// These three are filled only from the mobile start screen. They feed the LMS calls and
        /// the relaunch bookmark, and they stay null on a parameter launch.
        /// </summary>
        private string _userName = null;
        private string _courseId = null;
        private string _contentId = null;
        /// <summary>
        /// Rebuilt each time the table of contents is shown. When an SOA opens, only its interface
        /// is destroyed, so this component and its loadedSoaFiles remain available to the page
        /// counting and jumper code.
        /// </summary>
        private TableOfContents _tableOfContentsComponent;
        private Theme _theme;
        /// <summary>
        /// Unit XML is loaded in stage 10 and module (TOC) XML in stage 11. The module XML supplies
        /// SOA file names, the SOA count and the module title.
        /// </summary>
        private ContentUnit _contentUnit;
        private ContentModule _contentModule;
        /// <summary>
        /// XML of the SOA now shown, after AdjustContent has been applied, and null until the first
        /// SOA loads. Page bounds in Load and the page totals read it.
        /// </summary>
        private XmlNode _soaXml;
        /// <summary>
        /// Static, so it is shared across instances. It holds the SOA file last requested, which
        /// keys the narrator, SOA title and PDF folder lookups in the table of contents.
        /// </summary>
        private static string _currentSoaFileName = null;
        /// <summary>
        /// The single magnifier toggled from the jumper window, or null when none is shown.
        /// </summary>
        private GameObject _magnifyingGlass = null;
        /// <summary>
        /// Control key state taken in OnGUI from the last non-layout event. It changes what the
        /// back, forward and reload buttons do.
        /// </summary>
        private bool _controlKeyPressed = false;
        /// <summary>
        /// Set by pressing Insert and never cleared here. While set, the handler added in stage 1
        /// echoes every log message with its type and stack trace.
        /// </summary>
        private bool _enableExtendedErrorLogging = false;

        /// <summary>
        /// Matches the name of the InteractionButton method below, which is reached by SendMessage.
        /// </summary>
        public static readonly string MESSAGE_TARGET_INTERACTION_BUTTON = "InteractionButton";

        //-------------------------
        private void CheckForDirtyXmlBeforeNavigation(Action onOk, Action onCancel = null)
        {
            // Calls the OK action at once, on the same call stack, so every navigation routed
            // through here proceeds immediately.
            onOk();
        }

        private void Awake()
        {
            // Installed before anything else logs, so startup messages, including the build line
            // below, pass through the platform handler. OnDestroy detaches it.
            Debug.unityLogger.logHandler = new PlatformLogHandler();

            Debug.Log("BUILD: " + Application.unityVersion + ", VERSION: " + Application.version);

            // Starts the staged startup chain. Most of the chain finishes later, inside
            // asynchronous load callbacks.
            Initialize();
        }

        private void OnDestroy()
        {
            Debug.unityLogger.logHandler = null;
        }

        private void OnGUI()
        {
            // Layout, repaint and ignore events are skipped. Every other IMGUI event, such as a
            // key or mouse event, refreshes the modifier state.
            switch (Event.current.type)
            {
                case EventType.Layout:
                case EventType.Repaint:
                case EventType.Ignore:
                    break;
                default:
                    _controlKeyPressed = Event.current.control;
                    // While a screen reader is active, Insert does not switch on extended logging.
                    if (!(Platform.UserInterface.Accessibility.ScreenReader.Instance && Platform.UserInterface.Accessibility.ScreenReader.Instance.enabled))
                    {
                        // Keyboard shortcut is Insert
                        if (!_enableExtendedErrorLogging && Event.current.keyCode == KeyCode.Insert)
                        {
                            _enableExtendedErrorLogging = true;
                        }
                    }
                    if (Location.isRunningInHouse)
                    {
                        // In-house runs only: holding Control turns knowledge-check debug mode on,
                        // and releasing it turns the mode off again, updated on each qualifying
                        // event.
                        PlatformSettings.forceKnowledgeCheckDebugMode = _controlKeyPressed;
                    }
                    break;
            }
        }

        //-------------------------
        private void Initialize()
        {
            // Resetting to 0 makes the first InitializeNextStage call dispatch stage 1.
            _stageBeingInitialized = 0;
            InitializeShutdownDetector();
            InitializeNextStage();
        }
        //-------------------------
        private void InitializeShutdownDetector()
        {
        }
        //-------------------------
        private void InitializeNextStage()
        {
            // Stages advance only through this increment. Each stage must therefore call
            // InitializeNextStage exactly once on success: a second call skips a stage, and no
            // call leaves startup stalled at that stage.
            _stageBeingInitialized++;

            if (_splashScreenStartComponent != null)
            {
                // Progress appears only after the start splash exists, so from stage 13 on. At
                // stage 13, for example, percentComplete is 13 / 17, about 0.76.
                _splashScreenStartComponent.percentComplete = (float)_stageBeingInitialized / 17;
            }

            // Stage order matters. Location comes before the theme, because the theme name comes
            // from Location. The theme comes before anything that reads _theme.xml. The page
            // object comes before the frame and table of contents that toggle its visibility. Unit
            // XML comes before the TOC XML, whose file name it supplies, and both come before the
            // splash and glossary, which read their titles and categories.
            switch (_stageBeingInitialized)
            {
                case 1:
                    InitializeMainSettings();
                    break;
                case 2:
                    InitializeMainComponentsAndObjects();
                    break;
                case 3:
                    InitializeLocation();
                    break;
                case 4:
                    InitializeTheme();
                    break;
                case 5:
                    AddLoadingSpinner();
                    break;
                case 6:
                    LoadFontAssetBundle();
                    break;
                case 7:
                    InitializeStaticObjects();
                    break;
                case 8:
                    CreatePageObject();
                    break;
                case 9:
                    CheckLicenseCode();
                    break;
                case 10:
                    LoadUnitXmlFile();
                    break;
                case 11:
                    LoadTocXmlFile();
                    break;
                case 12:
                    LoadSplashScreenStart();
                    break;
                case 13:
                    InitializeGlossary();
                    break;
                case 14:
                    LoadMainChrome();
                    break;
                case 15:
                    LoadTableOfContents();
                    break;
                case 16:
                    CheckForScreenshotModuleMode();
                    break;
                case 17:
                    CheckForEarlyAccessContent();
                    break;
                case 18:
                    InitializeAccessibility();
                    break;
                case 19:
                    GoToJumpLocation();
                    // Periodic module-time logging starts as soon as GoToJumpLocation returns,
                    // which can be before the continue prompt is answered. It passes the
                    // start-screen user name and an interval argument of 30.
                    Mobile.Lms.Logging.BeginPeriodicModuleTime(zalnonexLms, this, _userName, Location.moduleName, 30f);
                    break;
                // Stage 20 is reached when there is no jump location or the user declines it.
                // Nothing more runs, and the table of contents loaded in stage 15 stays on screen.
                default:
                    break;
            }
        }
        //-------------------------
        private void ShowStageMessage(string message)
        {
            Debug.Log("LOADING STAGE " + _stageBeingInitialized + ": " + message);
        }
        //-------------------------
        private void InitializeMainSettings()
        {
            ShowStageMessage("Initializing main settings.");
            // Set first, so other components can reach this instance during the later stages.
            Instance = this;

            // Extended error logging handler
            Application.logMessageReceived += (string condition, string stackTrace, LogType type) =>
            {
                if (_enableExtendedErrorLogging)
                {
                    Debug.Log($"LogMessageReceivedHandler type: {type}\n\n{condition}\n\n{stackTrace}");
                }

                // Only exceptions reach the user, and only those whose text carries the XML error
                // header or mentions XmlException. They get an error window without a throw, so
                // the app keeps running.
                if (type == LogType.Exception)
                {
                    if (condition.Contains(XmlFile.XML_ERROR_MESSAGE_HEADER))
                    {
                        ReportError("Error", condition);
                    }
                    else if (condition.Contains("XmlException"))
                    {
                        ReportError("Error", condition);
                    }
                }
            };

            // Keeps the player updating when the window loses focus, so asynchronous loads and LMS
            // callbacks continue in the background.
            Application.runInBackground = true;

            // Set the frame rate to the highest value the computer will allow.
            Application.targetFrameRate = -1;

            InitializeNextStage();
        }
        //-------------------------
        private void InitializeMainComponentsAndObjects()
        {
            ShowStageMessage("Initializing main components and objects.");

            // Add a component that will resize the course if the window is resized.
            gameObject.AddComponent<ScreenResizeDetector>().OnResize += () =>
            {
                // Set up the main camera's orthographic view to be defined by the full extents of the game objects.
                Camera.main.orthographicSize = Screen.height / 2f;

                // Position the camera so that the bottom left corner is at the screen origin.
                Camera.main.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, -1);

                if (_pageComponent != null)
                {
                    _pageComponent.ResetLayout();
                }
            };

            // Set up two cameras to handle color fills that don't have to be correctly positioned.
            {
                // Set up a camera to completely fill the screen with an opaque black background.
                Camera backgroundFillCameraFullBlack = new GameObject("Full Background Fill Camera").AddComponent<Camera>();
                // The fill cameras render no layers (culling mask 0) and only clear. Depth order
                // is the black full fill (0), then the white safe-area fill (1), then the main
                // camera (3), which clears only depth and so draws over both fills.
                backgroundFillCameraFullBlack.clearFlags = CameraClearFlags.SolidColor;
                backgroundFillCameraFullBlack.backgroundColor = new Color(0, 0, 0, 1);
                backgroundFillCameraFullBlack.cullingMask = 0;
                backgroundFillCameraFullBlack.allowHDR = false;
                backgroundFillCameraFullBlack.allowMSAA = false;
                backgroundFillCameraFullBlack.depth = 0;

                // Set up a second camera to fill the main camera's safe area with the background color but ignore the safe area margins
                // for cameras that have them.
                Camera backgroundFillCameraEarlyAccess = new GameObject("Safe Background Fill Camera").AddComponent<Camera>();
                backgroundFillCameraEarlyAccess.clearFlags = CameraClearFlags.SolidColor;
                backgroundFillCameraEarlyAccess.backgroundColor = new Color(1, 1, 1, 1);
                backgroundFillCameraEarlyAccess.cullingMask = 0;
                backgroundFillCameraEarlyAccess.allowHDR = false;
                backgroundFillCameraEarlyAccess.allowMSAA = false;
                backgroundFillCameraEarlyAccess.depth = 1;
                // Viewport rects are normalized, so each pixel value of the safe area is divided
                // by the screen size. For example, a safe area starting 44 pixels in on a screen
                // 2436 pixels wide gives x = 44 / 2436, about 0.018.
                backgroundFillCameraEarlyAccess.rect = new Rect(Screen.safeArea.xMin / Screen.width, Screen.safeArea.yMin / Screen.height, Screen.safeArea.width / Screen.width, Screen.safeArea.height / Screen.height);
            }

            // Set up a 2D camera for an orthographic view.

            GameObject mainCameraGameObject = new GameObject("Main Camera");
            Camera mainCamera = mainCameraGameObject.AddComponent<Camera>();

            mainCamera.tag = "MainCamera";
            // This position is overwritten below once the orthographic size is known.
            mainCamera.transform.position = new Vector3(0, 0, -10);
            mainCamera.clearFlags = CameraClearFlags.Depth;
            mainCamera.backgroundColor = new Color(1, 1, 1, 1);
            mainCamera.cullingMask = 1023;
            mainCamera.fieldOfView = 60;

            // Near clipping plane
            mainCamera.nearClipPlane = 0.3f;

            // Far clipping plane
            mainCamera.farClipPlane = 1000f;
            mainCamera.depth = 3;
            mainCamera.renderingPath = RenderingPath.UsePlayerSettings;
            mainCamera.useOcclusionCulling = true;
            mainCamera.allowHDR = false;
            mainCamera.allowMSAA = true;
            mainCamera.rect = new Rect(Screen.safeArea.xMin / Screen.width, Screen.safeArea.yMin / Screen.height, Screen.safeArea.width / Screen.width, Screen.safeArea.height / Screen.height);
            mainCamera.orthographic = true;

            // Set up the main camera's orthographic view to be defined by the full extents of the game objects.
            mainCamera.orthographicSize = Screen.height / 2f;

            // Position the camera so that the bottom left corner is at the screen origin.
            mainCamera.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, -100);

            mainCameraGameObject.AddComponent<AudioListener>();

            // The event system delivers pointer input to the canvas raycaster added below. Its
            // built-in navigation events are switched off, leaving arrow and submit handling to
            // the KeyboardNavigation component added in stage 18.
            GameObject eventSystemGameObject = new GameObject("Event System");
            eventSystemGameObject.AddComponent<UnityEngine.EventSystems.EventSystem>();
            eventSystemGameObject.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();

            // Disable default navigation events.
            eventSystemGameObject.GetComponent<UnityEngine.EventSystems.EventSystem>().sendNavigationEvents = false;

            // Components for the main game object.
            gameObject.AddComponent<RectTransform>();

            Canvas canvas = gameObject.AddComponent<Canvas>();
            canvas.pixelPerfect = false;
            canvas.planeDistance = 100;
            canvas.sortingOrder = 0;
            // In Screen Space - Camera mode the canvas is bound to the main camera and placed
            // planeDistance in front of it, so it inherits that camera's safe-area viewport.
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = mainCamera;
            canvas.vertexColorAlwaysGammaSpace = true;

            // Each line ORs one more flag into the existing set, adding normals, tangents and the
            // second UV channel to the vertex data the canvas passes to UI shaders.
            canvas.additionalShaderChannels = canvas.additionalShaderChannels | AdditionalCanvasShaderChannels.Normal;
            canvas.additionalShaderChannels = canvas.additionalShaderChannels | AdditionalCanvasShaderChannels.Tangent;
            canvas.additionalShaderChannels = canvas.additionalShaderChannels | AdditionalCanvasShaderChannels.TexCoord1;

            UnityEngine.UI.CanvasScaler canvasScaler = gameObject.AddComponent<UnityEngine.UI.CanvasScaler>();
            canvasScaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvasScaler.referenceResolution = new Vector2(1600, 1200);
            canvasScaler.matchWidthOrHeight = 0.5f;
            canvasScaler.referencePixelsPerUnit = 100;
            // Expand keeps at least the 1600x1200 reference area visible. On a 1920x1080 screen
            // the scale is min(1920/1600, 1080/1200) = 0.9, which gives a canvas about 2133 by
            // 1200 units.
            canvasScaler.screenMatchMode = UnityEngine.UI.CanvasScaler.ScreenMatchMode.Expand;
            gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();

            InitializeNextStage();
        }
        //-------------------------
        private void InitializeLocation()
        {
            ShowStageMessage("Initializing location.");
            // Location may fill itself from launch parameters. The window title is set now, and
            // set again after the start screen supplies a location.
            Location.Initialize();
            SetWindowTitle();

            // If the location initialized itself from parameters, then we can just go on to the next thing to initialize.
            if (Location.initializedFromParameters && !FORCE_DEVELOPER_START_SCREEN)
            {
                InitializeNextStage();
            }
            else
            {
                CheckForUpdate(delegate
                {
                    if (!ShowStartScreen())
                    {
                        ReportFatalError("Launch Error", "Launch parameters not correctly initialized.");
                    }
                });
            }
        }
        //-------------------------
        public void SetWindowTitle()
        {
            // Screenshot mode leaves the window title untouched.
            if (!PlatformSettings.screenshotMode)
            {
                // Add a component to set the title of the standalone application window.
                WindowModifier windowModifier = gameObject.GetComponent<WindowModifier>();
                if (windowModifier == null)
                {
                    windowModifier = gameObject.AddComponent<WindowModifier>();
                }

                string appName = this.appName;
                string extraTitle = this.extraTitle;

                // The main title is the product name. The additional text comes from extraTitle,
                // for example " - AB12" for module name "ab12".
                windowModifier.windowTitle = appName;
                windowModifier.windowTitleAdditional = extraTitle;
            }
        }
        //-------------------------
        private string appName
        {
            get
            {
                return Application.productName;
            }
        }
        //-------------------------
        private void CheckForUpdate(Action onComplete)
        {
            ShowStageMessage("Checking for updates.");
            // Every outcome except accepting the update runs onComplete. Having no update,
            // declining the prompt, and a failed version check all let startup continue.
            zalnonexLms.CheckPlatformVersionForUpdate(Application.version, (updateAvailable, url) =>
            {
                if (updateAvailable)
                {
                    string title = "Update Available";
                    string message = "An update is available. Click OK to download the latest version.";
                    gameObject.ShowUnthemedOkCancelWindow(title, message, (OkCancelWindow target) =>
                    {
                        // Accepting opens the download address and quits. onComplete is not
                        // called, so startup ends here.
                        ExternalWindowUtilities.Show(url);
                        Application.Quit();
                    }, (OkCancelWindow target) =>
                    {
                        onComplete?.Invoke();
                    });
                }
                else
                {
                    onComplete?.Invoke();
                }
            }, (ZalnonexLmsError error) =>
            {
                onComplete?.Invoke();
            });
        }
        //-------------------------
        private void OnStartScreenLapSelected(ILocationProvider target)
        {
            // Reads the course, content and user identifiers through a cast to
            // MobilePlatformStartScreen. They are kept for LMS calls and the relaunch bookmark,
            // and Location is then rebuilt from the same provider.
            _courseId = (target as MobilePlatformStartScreen).courseId;
            _contentId = (target as MobilePlatformStartScreen).contentId;
            _userName = (target as MobilePlatformStartScreen).userName;
            Location.Initialize(target);
            SetWindowTitle();
            Destroy(target.gameObject);
            // Resumes startup at stage 4, since stage 3 paused while the start screen was open.
            InitializeNextStage();
        }
        private bool ShowStartScreen()
        {
            ShowStageMessage("Showing Mobile Platform Login Screen.");
            GameObject gameObject = new GameObject();
            gameObject.transform.SetParent(this.gameObject.transform, false);
            // No stage advances until the start screen raises OnLapSelected.
            MobilePlatformStartScreen script = gameObject.AddComponent<MobilePlatformStartScreen>();
            script.OnLapSelected += OnStartScreenLapSelected;
            return true;
        }
        //-------------------------
        private void InitializeTheme()
        {
            ShowStageMessage("Initializing theme.");
            string themeName = Location.themeName;
            // Theme is a shared singleton. The local handlers below remove both subscriptions
            // whichever event fires, so a later load of that singleton does not re-enter this
            // stage.
            _theme = Theme.Instance;

            void OnThemeLoadComplete(Theme target)
            {
                target.OnThemeLoadComplete -= OnThemeLoadComplete;
                target.OnThemeLoadError -= OnThemeLoadError;
                InitializeNextStage();
            }
            void OnThemeLoadError(Theme target)
            {
                target.OnThemeLoadComplete -= OnThemeLoadComplete;
                target.OnThemeLoadError -= OnThemeLoadError;
                // themeName is captured by the local function, so the error names the theme that
                // was requested from Location.
                ReportFatalError("Theme Error", $"Theme \"{themeName}\" failed to load");
            }

            _theme.OnThemeLoadComplete += OnThemeLoadComplete;
            _theme.OnThemeLoadError += OnThemeLoadError;
            _theme.Initialize(this, themeName);
        }
        //-------------------------
        private void AddLoadingSpinner()
        {
            ShowStageMessage("Adding loading spinner.");
            if (!PlatformSettings.screenshotMode)
            {
                // The spinner is styled from the theme XML, and GoToJumpLocation hides it once
                // startup reaches its last stage.
                gameObject.ShowLoadingSpinner(_theme.xml);
            }
            InitializeNextStage();
        }
        //-------------------------
        private void LoadFontAssetBundle()
        {
            ShowStageMessage("Loading font asset.");
            FontAssets fontAssets = FontAssets.Instance;
            // Only the completion event is subscribed, so startup continues only when it fires.
            fontAssets.OnFontAssetsLoadComplete += OnFontAssetsLoadComplete;
            fontAssets.Initialize(this, _theme.fontsPath);
        }
        //-------------------------
        private void OnFontAssetsLoadComplete(FontAssets target)
        {
            target.OnFontAssetsLoadComplete -= OnFontAssetsLoadComplete;
            // A missing font asset is logged, not treated as fatal, and startup still continues.
            if (target.fontAsset != null)
            {
                FontAssets.AssignToTypeStaticFontAssetProperties(target.fontAsset);
            }
            else
            {
                Debug.LogError("Font asset null.");
            }
            InitializeNextStage();
        }
        //-------------------------
        private void InitializeStaticObjects()
        {
            ShowStageMessage("Initializing static objects.");
            // Both read the theme XML, and the cursor is also given the theme's graphics path.
            ClickableSound.Initialize(_theme.xml);
            CursorBase.Initialize(_theme.xml, _theme.graphicsPath);
            InitializeNextStage();
        }
        //-------------------------
        private void CreatePageObject()
        {
            ShowStageMessage("Creating main Page object.");
            GameObject gameObject = new GameObject();
            gameObject.transform.SetParent(this.gameObject.transform, false);
            _pageComponent = gameObject.AddComponent<Page>();
            _pageComponent.fullThemeXml = _theme.xml;
            // The page gets both the full theme and its content section, the same full/local split
            // given to the other themed components.
            _pageComponent.localThemeXml = _theme.xml.SelectSingleNode("template_component/content");
            _pageComponent.showMediaPanelBackground = false;
            // Navigation requested by the page stays within the current SOA. It goes through Load,
            // so bounds checks, wrapping and bookmarks apply.
            _pageComponent.OnNavigate += (NavigationTarget target) =>
            {
                Load(_currentSoaNumber, target.pageNumber);
            };
            _pageComponent.OnReadyToDisplay += (Page target) =>
            {
                // Uses the frame created in stage 14, which exists before Load loads any page.
                _frameMainComponent.currentPageTitle = target.title;
                target.BeginDisplay();
            };
            void OnDisplayComplete(Page target)
            {
            }
            _pageComponent.OnDisplayComplete += OnDisplayComplete;
            InitializeNextStage();
        }
        //-------------------------
        private void CheckLicenseCode()
        {
            ShowStageMessage("Checking license code.");
            // The check uses the current UTC time together with the application path, unit name
            // and passcode from Location.
            LicenseReturnCode returnCode = License.CheckCode(DateTime.UtcNow, Location.applicationPath, Location.unitName, Location.passcode);
            if (returnCode == LicenseReturnCode.VALID)
            {
                InitializeNextStage();
            }
            else
            {
                // The numeric return code is used as a 1-based XPath index to pick the security
                // message from the theme. If that entry is absent, the fallback is the
                // unknown-error text followed by the code's name.
                ReportFatalError(_theme.xml.GetString("errors/security/title/display_text"), _theme.xml.GetString($"errors/security/error_msg[{((int)returnCode)}]/display_text", _theme.xml.GetString("security/unknown_error_msg/display_text") + " " + returnCode.ToString()));
            }
        }
        //-------------------------
        private void LoadUnitXmlFile()
        {
            ShowStageMessage("Loading unit XML file.");
            // Completion and error both return through OnComplete and OnError. Each handler
            // removes both subscriptions first, so a second event from this loader does nothing
            // here.
            _contentUnit = new ContentUnit(this);
            _contentUnit.OnComplete += OnComplete;
            _contentUnit.OnError += OnError;
            // The file name is the unit name plus ".xml", so unit "u1" loads "u1.xml".
            _contentUnit.Load(Location.unitName + ".xml");
        }
        //-------------------------
        void OnComplete(Content target)
        {
            target.OnComplete -= OnComplete;
            target.OnError -= OnError;

            bool versionExists = false;
            bool editionExists = false;
            bool xTypeExists = false;
            bool lapNumberExists = false;

            // SetVersion reports separately whether the letter version, the edition and the type
            // exist. The lap number is tried only when the version could be set, so a bad version
            // also reports the lap as missing.
            bool versionIsSet = _contentUnit.SetVersion(Location.letterVersion, Location.editionNumber, Location.xType, out versionExists, out editionExists, out xTypeExists);
            string errorMessage = "";
            if (versionIsSet && _contentUnit.SetLapNumber(Location.lapNumber))
            {
                lapNumberExists = true;
            }

            // Each missing part adds one indented line naming the requested value, so several
            // problems are reported together. A wrong edition and a wrong lap, for example, give
            // two lines under the general message.
            if (!versionExists)
            {
                errorMessage += "  " + _theme.xml.GetString("errors/table_of_contents/missing_letter_version/display_text") + " \"" + Location.letterVersion + "\"\n";
            }
            if (!editionExists)
            {
                errorMessage += "  " + _theme.xml.GetString("errors/table_of_contents/missing_edition/display_text") + " \"" + Location.editionNumber + "\"\n";
            }
            if (!xTypeExists)
            {
                errorMessage += "  " + _theme.xml.GetString("errors/table_of_contents/missing_xtype/display_text") + " \"" + Location.xType + "\"\n";
            }
            if (!lapNumberExists)
            {
                errorMessage += "  " + _theme.xml.GetString("errors/table_of_contents/missing_lap_number/display_text") + " \"" + Location.lapNumber + "\"\n";
            }

            // Any accumulated line is fatal and stops startup. An empty message lets stage 11 run.
            if (errorMessage != "")
            {
                ReportFatalError(_theme.xml.GetString("errors/table_of_contents/title/display_text"), _theme.xml.GetString("errors/table_of_contents/general/display_text") + "\n" + errorMessage);
            }
            else
            {
                InitializeNextStage();
            }
        }
        //-------------------------
        void OnError(Content target)
        {
            target.OnComplete -= OnComplete;
            target.OnError -= OnError;
            // A loader failure is fatal and shows the loader's own message.
            ReportFatalError("Error Loading XML", target.errorMessage);
        }
        //-------------------------
        private void LoadTocXmlFile()
        {
            ShowStageMessage("Loading TOC XML file.");
            _contentModule = new ContentModule(this);
            _contentModule.OnComplete += OnComplete2;
            _contentModule.OnError += OnError2;
            // The module (TOC) file name comes from the unit XML for the selected lap, which is
            // why this stage must follow stage 10.
            _contentModule.Load(_contentUnit.lapTocXmlFileName);
        }
        //-------------------------
        void OnComplete2(Content target)
        {
            _contentModule.OnComplete -= OnComplete2;
            _contentModule.OnError -= OnError2;
            InitializeNextStage();
        }
        //-------------------------
        void OnError2(Content target)
        {
            _contentModule.OnComplete -= OnComplete2;
            _contentModule.OnError -= OnError2;
            ReportFatalError("Error Loading XML", target.errorMessage);
        }
        //-------------------------
        private void LoadSplashScreenStart()
        {
            ShowStageMessage("Loading splash screen start.");
            GameObject gameObject = new GameObject();
            // The splash object gets all its fields before it is parented under this object at the
            // end of the method.
            _splashScreenStartComponent = gameObject.AddComponent<SplashScreenStart>();

            _splashScreenStartComponent.fullThemeXml = _theme.xml;
            _splashScreenStartComponent.localThemeXml = _theme.xml.SelectSingleNode("template_component/splash_screen_start");
            _splashScreenStartComponent.themeGraphicsPath = Location.themeGraphicsPath;
            _splashScreenStartComponent.categoryCode = _contentUnit.GetSrgCategoryId();
            _splashScreenStartComponent.unitTitle = _contentUnit.GetUnitTitle();
            _splashScreenStartComponent.unitSubtitle = _contentUnit.GetVersionSubtitle();
            _splashScreenStartComponent.lapTitle = _contentModule.GetModuleTitle();
            _splashScreenStartComponent.multimediaPartNumber = Location.moduleName;
            _splashScreenStartComponent.copyright = _contentUnit.GetVersionCopyrightDate();
            _splashScreenStartComponent.graphicsPath = Location.graphicsPath;

            // The optional custom image and text background settings come from the module's
            // splash_screen element. GetBool and GetInt read its attributes.
            _splashScreenStartComponent.customSplashImage = _contentModule.xml.SelectSingleNode("splash_screen/media");
            _splashScreenStartComponent.showTextBackground = _contentModule.xml.GetBool("splash_screen/@show_text_background");
            _splashScreenStartComponent.textBackgroundAlpha = _contentModule.xml.GetInt("splash_screen/@text_background_alpha");

            // This stage does not call InitializeNextStage itself. Startup advances only when the
            // splash reports completion.
            _splashScreenStartComponent.OnComplete += OnSplashScreenStartComplete;
            _splashScreenStartComponent.OnSplashScreenRemoved += OnSplashScreenStartRemoved;
            gameObject.transform.SetParent(this.gameObject.transform, false);
        }
        //-------------------------
        void OnSplashScreenStartComplete(SplashScreen target)
        {
            target.OnComplete -= OnSplashScreenStartComplete;
            InitializeNextStage();
        }
        //-------------------------
        void OnSplashScreenStartRemoved(SplashScreen target)
        {
            target.OnComplete -= OnSplashScreenStartRemoved;
        }
        //-------------------------
        private void InitializeGlossary()
        {
            ShowStageMessage("Initializing glossary.");
            Utilities.Glossary glossary = Utilities.Glossary.Instance;
            glossary.OnGlossaryLoadComplete += OnGlossaryLoadComplete;
            // Enabled categories are the unit's list and the module's list joined by a comma.
            // "a,b" and "c" give "a,b,c", and two empty attributes give ",".
            glossary.Initialize(this, _theme.xml, _theme.xml.SelectSingleNode("template_component/glossary"), Location.xmlsPath, Location.graphicsPath, _contentUnit.xml.GetString("@enabled_glossary_categories") + "," + _contentModule.xml.GetString("@enabled_glossary_categories"));
        }
        //-------------------------
        void OnGlossaryLoadComplete(Utilities.Glossary target)
        {
            target.OnGlossaryLoadComplete -= OnGlossaryLoadComplete;
            // Disabled terms are added only after the glossary has finished loading.
            AddRetainedDisabledTerms();
            InitializeNextStage();
        }
        //-------------------------
        void AddRetainedDisabledTerms()
        {
            // Unit-level disabled terms come from the unit root and the selected version.
            // Lap-level terms come from each soa_source under the version's lap elements and from
            // the module root. Each value is passed through CleanUp first.
            Utilities.Glossary.Instance.AddUnitDisabledTerms(_contentUnit.xml.GetString("@disableTerm").CleanUp(false), false);
            Utilities.Glossary.Instance.AddUnitDisabledTerms(_contentUnit.version.GetString("@disableTerm").CleanUp(false), false);
            foreach (XmlNode n in _contentUnit.version.SelectNodes("lap/soa_source"))
            {
                Utilities.Glossary.Instance.AddLapDisabledTerms(n.GetString("@disableTerm").CleanUp(false), false);
            }
            Utilities.Glossary.Instance.AddLapDisabledTerms(_contentModule.xml.GetString("@disableTerm").CleanUp(false), false);
        }
        //-------------------------
        private void LoadMainChrome()
        {
            ShowStageMessage("Loading main chrome.");
            GameObject gameObject = new GameObject();
            gameObject.transform.SetParent(this.gameObject.transform, false);
            // The frame starts hidden, and startup continues only from onFrameMainInitialized.
            _frameMainComponent = gameObject.AddComponent<FrameMain>();
            _frameMainComponent.OnComplete += onFrameMainInitialized;
            // Each chrome button routes to an OnPlatformButton handler, which turns it into a Load
            // call, a jumper window or a sound change.
            _frameMainComponent.OnBack += OnPlatformButtonClickBack;
            _frameMainComponent.OnForward += OnPlatformButtonClickForward;
            _frameMainComponent.OnMenu += OnPlatformButtonClickMenu;
            _frameMainComponent.OnPageCounter += OnPlatformButonClickPageCounter;
            _frameMainComponent.OnReload += OnPlatformButtonClickReload;
            _frameMainComponent.OnSoaJumper += OnPlatformButtonClickSoaJumper;
            _frameMainComponent.OnSoundOff += OnPlatformButtonClickSoundOff;
            _frameMainComponent.OnSoundOn += OnPlatformButtonClickSoundOn;
            _frameMainComponent.OnInstructionsRequested += OnFrameMainInstructionsRequested;
            _frameMainComponent.fullThemeXml = _theme.xml;
            _frameMainComponent.localThemeXml = _theme.xml.SelectSingleNode("template_component/main_chrome");
            _frameMainComponent.themeGraphicsPath = Location.themeGraphicsPath;
            _frameMainComponent.visible = false;
        }
        //-------------------------
        void onFrameMainInitialized(FrameMain target)
        {
            target.OnComplete -= onFrameMainInitialized;
            // Frame and page stay hidden because the table of contents is shown next.
            // DestroyTableOfContents makes them visible when an SOA opens.
            _frameMainComponent.visible = false;
            _pageComponent.visible = false;
            _frameMainComponent.moduleTitle = moduleDisplayTitle;
            // Applies the saved sound setting to the sound system, the settings and the frame. The
            // table of contents does not exist yet.
            soundOn = PlatformSettings.soundOn;
            InitializeNextStage();
        }
        //-------------------------
        private void LoadTableOfContents()
        {
            ShowStageMessage("Loading table of contents.");
            // Startup highlights SOA number -1, the same value as TUTORIAL_SOA_NUMBER.
            LoadTableOfContents(OnTableOfContentsInitialized, -1);
        }
        private void LoadTableOfContents(Action<TableOfContents> onTableOfContentsInitialized, int soaNumberToHighlight = -1)
        {
            // Only one table of contents exists at a time: the previous one is destroyed, and the
            // frame and page are hidden while the new one shows.
            _frameMainComponent.visible = false;
            _pageComponent.visible = false;
            if (_tableOfContentsComponent != null)
            {
                Destroy(_tableOfContentsComponent.gameObject);
            }
            GameObject gameObject = new GameObject();
            gameObject.transform.SetParent(this.gameObject.transform, false);
            _tableOfContentsComponent = gameObject.AddComponent<TableOfContents>();
            _tableOfContentsComponent.OnComplete += onTableOfContentsInitialized;
            _tableOfContentsComponent.OnSoaJumper += OnPlatformButtonClickSoaJumper;
            // Choosing an SOA always opens its page 1, and the tutorial entry opens the tutorial
            // at page 1. Both go through Load, which sees a different SOA number and takes the
            // Navigate path.
            _tableOfContentsComponent.OnSoaSelected += (TableOfContents target) =>
            {
                Load(target.selectedSoaNumber, 1);
            };
            _tableOfContentsComponent.OnTutorialSelected += (TableOfContents target) =>
            {
                Load(TUTORIAL_SOA_NUMBER, 1);
            };
            _tableOfContentsComponent.OnExit += (TableOfContents target) =>
            {
                ConfirmExit();
            };
            _tableOfContentsComponent.OnSoundOff += OnPlatformButtonClickSoundOff;
            _tableOfContentsComponent.OnSoundOn += OnPlatformButtonClickSoundOn;
            _tableOfContentsComponent.fullThemeXml = _theme.xml;
            _tableOfContentsComponent.localThemeXml = _theme.xml.SelectSingleNode("template_component/table_of_contents");
            _tableOfContentsComponent.themeGraphicsPath = Location.themeGraphicsPath;
            _tableOfContentsComponent.tocXml = _contentModule.xml;
            _tableOfContentsComponent.moduleTitle = moduleDisplayTitle;
            _tableOfContentsComponent.soaNumberToHighlight = soaNumberToHighlight;
        }
        //-------------------------
        private void DestroyTableOfContents(TableOfContents tableOfContents)
        {
            // Undoes the hiding done by LoadTableOfContents. Only the interface is torn down; the
            // component stays, and the keyboard handlers check its interfaceDestroyed flag.
            _frameMainComponent.visible = true;
            _pageComponent.visible = true;
            if (tableOfContents != null)
            {
                tableOfContents.DestroyInterface();
            }
        }
        //-------------------------
        void OnTableOfContentsInitialized(TableOfContents target)
        {
            target.OnComplete -= OnTableOfContentsInitialized;
            soundOn = PlatformSettings.soundOn;
            Utilities.Glossary.Instance.AddUnitDisabledTerms("", false);
            Utilities.Glossary.Instance.AddLapDisabledTerms("", false);
            InitializeNextStage();
        }
        //-------------------------
        private void CheckForScreenshotModuleMode()
        {
            ShowStageMessage("Checking for screenshot module mode.");
            InitializeNextStage();
        }
        //-------------------------
        private void CheckForEarlyAccessContent()
        {
            ShowStageMessage("Checking for early-access content.");
            // The frame is flagged when the module is early access or the app runs from the
            // early-access site. The notice window appears only in the module case.
            _frameMainComponent.isEarlyAccessContent = _tableOfContentsComponent.isEarlyAccessContent || Location.isRunningFromEarlyAccessSite;

            if (_tableOfContentsComponent.isEarlyAccessContent)
            {
                // Startup waits until the early-access window is dismissed.
                gameObject.ShowEarlyAccessWindow(_theme.xml, target =>
                {
                    InitializeNextStage();
                });
            }
            else
            {
                InitializeNextStage();
            }
        }
        //-------------------------
        private void InitializeAccessibility()
        {
            ShowStageMessage("Initializing accessibility.");
            AddKeyboardNavigation();
            InitializeNextStage();

            void AddKeyboardNavigation()
            {
                // Maps the forward and back keys onto whatever is in front: a focused window
                // first, then splash screens, then an open table of contents, and finally the page
                // and the chrome buttons.
                KeyboardNavigation keyboardNavigation = gameObject.AddComponent<KeyboardNavigation>();

                keyboardNavigation.OnNavigateForward += (KeyboardNavigation target) => 
                {
                    // Forward, in order: a trap window continues, and an OK/Cancel or unthemed
                    // OK/Cancel window confirms. Any other focused window that has no page branch
                    // popup takes the key and nothing happens.
                    if (Window.GetFocusedWindow() != null && Window.GetFocusedWindow().gameObject.GetComponentInChildren<TrapWindow>() != null)
                    {
                        Window.GetFocusedWindow().gameObject.GetComponentInChildren<TrapWindow>().DoSimulatedOnContinue();
                    }
                    else if (Window.GetFocusedWindow() != null && Window.GetFocusedWindow().gameObject.GetComponentInChildren<OkCancelWindow>() != null)
                    {
                        Window.GetFocusedWindow().gameObject.GetComponentInChildren<OkCancelWindow>().DoSimulatedOnOk();
                    }
                    else if (Window.GetFocusedWindow() != null && Window.GetFocusedWindow().gameObject.GetComponentInChildren<UnthemedOkCancelWindow>() != null)
                    {
                        Window.GetFocusedWindow().gameObject.GetComponentInChildren<OkCancelWindow>().DoSimulatedOnOk();
                    }
                    else if (Window.GetFocusedWindow() != null && Window.GetFocusedWindow().gameObject.GetComponentInChildren<PageBranchPopup>() == null)
                    {

                    }
                    else if (_pageComponent != null && gameObject.GetComponentInChildren<StartScreen>() == null)
                    {
                        if (gameObject.GetComponentInChildren<SplashScreenStart>() != null)
                        {
                            gameObject.GetComponentInChildren<SplashScreenStart>().DoSimulatedOnGlobalClickableClick();
                        }
                        else if (gameObject.GetComponentInChildren<SplashScreenEnd>() != null)
                        {
                            gameObject.GetComponentInChildren<SplashScreenEnd>().DoSimulatedOnGlobalClickableClick();
                        }
                        else if (gameObject.GetComponentInChildren<SplashScreenSelfReview>() != null)
                        {
                            gameObject.GetComponentInChildren<SplashScreenSelfReview>().DoSimulatedOnGlobalClickableClick();
                        }
                        else if (_tableOfContentsComponent != null && !_tableOfContentsComponent.interfaceDestroyed)
                        {
                            Load(1, 1);
                        }
                        else if (!_pageComponent.NavigateForward())
                        {
                            OnPlatformButtonClickForward();
                        }
                    }
                    return; 
                };

                keyboardNavigation.OnNavigateBack += (KeyboardNavigation target) => 
                {
                     // Back mirrors forward but cancels OK/Cancel windows and returns from trap
                     // windows. Back is ignored on the start and end splashes and while the table
                     // of contents is open. Otherwise the page may step back internally before the
                     // chrome's back action runs.
                     if (Window.GetFocusedWindow() != null && Window.GetFocusedWindow().gameObject.GetComponentInChildren<TrapWindow>() != null)
                    {
                        Window.GetFocusedWindow().gameObject.GetComponentInChildren<TrapWindow>().DoSimulatedOnReturn();
                    }
                    else if (Window.GetFocusedWindow() != null && Window.GetFocusedWindow().gameObject.GetComponentInChildren<OkCancelWindow>() != null)
                    {
                        Window.GetFocusedWindow().gameObject.GetComponentInChildren<OkCancelWindow>().DoSimulatedOnCancel();
                    }
                    else if (Window.GetFocusedWindow() != null && Window.GetFocusedWindow().gameObject.GetComponentInChildren<UnthemedOkCancelWindow>() != null)
                    {
                        Window.GetFocusedWindow().gameObject.GetComponentInChildren<UnthemedOkCancelWindow>().DoSimulatedOnCancel();
                    }
                    else if (Window.GetFocusedWindow() != null && Window.GetFocusedWindow().gameObject.GetComponentInChildren<PageBranchPopup>() == null)
                    {

                    }
                    else if (_pageComponent != null && gameObject.GetComponentInChildren<StartScreen>() == null && gameObject.GetComponentInChildren<SplashScreenStart>() == null && gameObject.GetComponentInChildren<SplashScreenEnd>() == null)
                    {                        
                        if (_tableOfContentsComponent != null && !_tableOfContentsComponent.interfaceDestroyed)
                        {

                        }
                        else if (!_pageComponent.NavigateBack())
                        {
                            OnPlatformButtonClickBack();
                        }
                    }
                    return; 
                };
            }
        }
        //-------------------------
        private void GoToJumpLocation()
        {
            // Startup ends with this stage, so the loading spinner added in stage 5 is removed
            // here.
            gameObject.HideLoadingSpinner();

            ShowStageMessage("Going to jump location.");

            SetTestingJumpLocation();

            // In-house runs jump straight to a saved location, while other runs ask first. Having
            // no jump location, or declining, advances to stage 20 and leaves the table of
            // contents displayed.
            if (Location.isRunningInHouse)
            {
                if (Location.hasJumpLocation)
                {
                    Load(Location.jumpLocationSoaNumber, Location.jumpLocationPageNumber);
                }
                else
                {
                    InitializeNextStage();
                }
            }
            else
            {
                // Outside the in-house setting, the student is prompted to continue where they left off.

                if (Location.hasJumpLocation)
                {
                    BookmarkUtilities.ShowContinueConfirmationWindow(this.gameObject, _theme.xml, target =>
                    {
                        Load(Location.jumpLocationSoaNumber, Location.jumpLocationPageNumber);
                    }, target =>
                    {
                        InitializeNextStage();
                    });
                }
                else
                {
                    InitializeNextStage();
                }
            }

            void SetTestingJumpLocation()
            {
            }
        }
        //---------------------------------
        private void OnPlatformButtonClickBack()
        {
            // Control+Back asks Load to return to the table of contents with the current SOA
            // highlighted. Plain Back moves one page back, and Load wraps into the previous SOA
            // when needed.
            if (_controlKeyPressed)
            {
                Load(_currentSoaNumber, GO_TO_LAST_PAGE_FLAG, false, false, true);
            }
            else
            {
                Load(_currentSoaNumber, _currentPageNumber - 1);
            }
        }
        //---------------------------------
        private void OnPlatformButtonClickForward()
        {
            // Forward first dismisses a visible self-review splash without changing pages.
            if (_pageComponent.selfReviewSplashScreenVisible)
            {
                _pageComponent.RemoveSelfReviewSplashScreen();
            }
            else
            {
                // Moving on needs the page's interaction trap to be released, unless Control is
                // held or traps are disabled in the settings. Otherwise the trap window is shown.
                if (_controlKeyPressed || _pageComponent.trapReleased || PlatformSettings.disableInteractionTraps)
                {
                    Load(_currentSoaNumber, _currentPageNumber + 1);
                }
                else
                {
                    ShowTrapWindow();
                }
            }

            void ShowTrapWindow()
            {
                // The page is paused while the trap window is open. Continue resumes the page and
                // advances anyway. The other path resumes the page if it is still paused; if the
                // page was already unpaused and its display is complete, it shows the interaction
                // instructions.
                _pageComponent.paused = true;
                gameObject.ShowInteractionTrapWindow(_theme.xml, delegate
                {
                    _pageComponent.paused = false;
                    Load(_currentSoaNumber, _currentPageNumber + 1);
                }, delegate
                {
                    if (_pageComponent.paused)
                    {
                        _pageComponent.paused = false;
                    }
                    else
                    {
                        if (_pageComponent.displayComplete)
                        {
                            _pageComponent.ShowInteractionInstructions();
                        }
                    }
                });
            }
        }
        //-------------------------
        private void OnPlatformButtonClickMenu()
        {
            ShowJumper(JumperWindowSoa.JumperType.Menu);
        }
        //-------------------------
        private void OnPlatformButonClickPageCounter()
        {
            ShowJumper(JumperWindowSoa.JumperType.Page);
        }
        //-------------------------
        private void OnPlatformButtonClickReload()
        {
            // Control+Reload makes Navigate fetch the SOA XML again. Plain Reload keeps the XML
            // and only rebuilds the current page.
            if (_controlKeyPressed)
            {
                Load(_currentSoaNumber, _currentPageNumber, true, false, false);
            }
            else
            {
                Load(_currentSoaNumber, _currentPageNumber, false, true, false);
            }
        }
        //-------------------------
        private void OnPlatformButtonClickSoaJumper()
        {
            ShowJumper(JumperWindowSoa.JumperType.SOA);
        }
        //-------------------------
        private void OnPlatformButtonClickSoundOff()
        {
            soundOn = false;
        }
        //-------------------------
        private void OnPlatformButtonClickSoundOn()
        {
            soundOn = true;
        }
        //-------------------------
        private bool soundOn
        {
            set
            {
                // Write-only. Each set is passed to the sound system, the saved settings, and
                // whichever of the table of contents and frame exist at the time.
                Sound.soundOn = value;
                PlatformSettings.soundOn = value;

                if (_tableOfContentsComponent != null)
                {
                    _tableOfContentsComponent.soundOn = value;
                }
                if (_frameMainComponent != null)
                {
                    _frameMainComponent.soundOn = value;
                }
            }
        }

        void OnFrameMainInstructionsRequested(List<InteractionInstruction> interactionInstructions)
        {
            // The frame's request for instructions is passed on to the current page.
            _pageComponent.AddInstructions(interactionInstructions);
        }

        //-------------------------
        private void ShowJumper(JumperWindowSoa.JumperType type)
        {
            // Each call creates a new jumper window under this object. It is seeded with the
            // current SOA XML, position and presentation flags, so it numbers SOAs and pages the
            // same way the frame does.
            GameObject gameObject = new GameObject();
            gameObject.transform.SetParent(this.gameObject.transform, false);
            JumperWindowSoa jw = gameObject.AddComponent<JumperWindowSoa>();
            jw.fullThemeXml = _theme.xml;
            jw.localThemeXml = _theme.xml.SelectSingleNode("template_component/content/jumper");
            jw.tocXml = _contentModule.xml;
            jw.soaFiles = _tableOfContentsComponent.loadedSoaFiles;
            jw.currentSoaXml = _soaXml;
            jw.currentSoaNumber = _currentSoaNumber;
            jw.currentPageNumber = _currentPageNumber;
            jw.type = type;
            jw.showTitlePage = showTitlePage;
            jw.mergePageCount = mergePageCount;
            jw.soundOn = _frameMainComponent.soundOn;
            jw.OnOk += (JumperWindowBase target) =>
            {
                // Every jump except the page jumper turns the scratchpad off first.
                if (type != JumperWindowSoa.JumperType.Page)
                {
                    PlatformSettings.showScratchpad = false;
                }
                if (target is JumperWindowSoa)
                {
                    JumperWindowSoa jumperWindowSoam = (JumperWindowSoa)target;
                    // A forced reload rebuilds the current page instead of jumping. Otherwise the
                    // selected SOA and page go through Load, which decides whether a new SOA file
                    // is needed.
                    if (jumperWindowSoam.forceReload)
                    {
                        Load(_currentSoaNumber, _currentPageNumber, false, true);
                    }
                    else
                    {
                        Load(jumperWindowSoam.selectedSoaNumber, jumperWindowSoam.selectedPageNumber);
                    }
                }
            };
            jw.OnToc += (JumperWindowSoa target) =>
            {
                // The TOC button reuses the forced-return path in Load, so the current SOA is
                // highlighted.
                Load(_currentSoaNumber, _currentPageNumber, false, false, true);
            };
            jw.OnGlossary += OnTocJumperButtonClickGlossary;

            void OnTocJumperButtonClickGlossary(JumperWindowSoa target)
            {
                Utilities.Glossary.Instance.ToggleMainWindow();
            }

            jw.OnSoundOff += (JumperWindowSoa target) =>
            {
                OnPlatformButtonClickSoundOff();
            };
            jw.OnSoundOn += (JumperWindowSoa target) =>
            {
                OnPlatformButtonClickSoundOn();
            };
            jw.OnMagnifier += (JumperWindowSoa target) =>
            {
                // Toggles a single magnifier: an existing one is destroyed and the field cleared,
                // otherwise a new one is created under this object.
                if (_magnifyingGlass != null)
                {
                    Destroy(_magnifyingGlass);
                    _magnifyingGlass = null;
                }
                else
                {
                    _magnifyingGlass = new GameObject();
                    _magnifyingGlass.transform.SetParent(this.gameObject.transform, false);
                    _magnifyingGlass.AddComponent<MagnifyingGlass>();
                }
            };
            jw.OnExitCourse += (JumperWindowSoa target) =>
            {
                ConfirmExit();
            };
        }
        //---------------------------------
        private void ConfirmExit(bool skipConfirmationDialog = false, bool exitToQuiz = false)
        {
            // Skipping the dialog is for callers that already have the user's decision, namely the
            // quiz prompt and the site-changed notice.
            if (skipConfirmationDialog)
            {
                DoExit();
            }
            else
            {
                // With a usable theme, the user is asked to exit the module, and OK restarts the
                // scene. Otherwise the unthemed prompt is used, and its OK quits the application
                // instead.
                if (_theme != null && _theme.xml != null && !_theme.loadError)
                {
                    gameObject.ShowOkCancelWindow(_theme.xml, _theme.xml.GetString("mobile/dialog_boxes/exit_module_ok_cancel/title/display_text"), _theme.xml.GetString("mobile/dialog_boxes/exit_module_ok_cancel/message/display_text"), (target) =>
                    {
                        DoExit();
                    }, OnCancel);
                }
                else
                {
                    gameObject.ShowUnthemedOkCancelWindow(Theme.Instance.xml.GetString("mobile/dialog_boxes/exit_app_ok_cancel/title/display_text"), Theme.Instance.xml.GetString("mobile/dialog_boxes/exit_app_ok_cancel/message/display_text"), OnOkQuit, OnCancel);
                }
            }

            void DoExit()
            {
                // Destroy all of the children in this object.
                foreach (Transform t in this.gameObject.transform)
                {
                    Destroy(t.gameObject);
                }
                // Unload all asset bundles.
                AssetBundle.UnloadAllAssetBundles(true);

                // Reload the scene.
                MobilePlatformStartScreen.restarting = true;
                StartScreen.restarting = true;

                // Exiting to the quiz builds the relaunch bookmark without a module title. A
                // normal exit includes the current module title.
                if (exitToQuiz)
                {
                    MobilePlatformStartScreen.jumpLocation = BookmarkUtilities.MakeRelaunchBookmark(_courseId, _contentId, null);
                }
                else
                {
                    MobilePlatformStartScreen.jumpLocation = BookmarkUtilities.MakeRelaunchBookmark(_courseId, _contentId, _contentModule.GetModuleTitle());
                }

                UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            }
        }

        void OnOkQuit(OkCancelWindow target)
        {
            Sound.StopSounds();
            Application.Quit();
        }

        void OnCancel(OkCancelWindow target)
        {
            // Do nothing.
        }
        //-------------------------
        private void Load(int soaNumber, int pageNumber, bool forceXmlReload = false, bool forcePageLoad = false, bool forceReturnToTableOfContents = false)
        {
            // A different SOA, a forced XML reload or a forced return to the table of contents
            // takes the Navigate path. Otherwise only the page changes, and only when the page
            // number differs or forcePageLoad is set, so asking again for the current page does
            // nothing.
            if (soaNumber != _currentSoaNumber || forceXmlReload || forceReturnToTableOfContents)
            {
                CheckForDirtyXmlBeforeNavigation(Navigate);
            }
            else
            {
                if (pageNumber != _currentPageNumber || forcePageLoad)
                {
                    // Without a title page, the cover slot is skipped. Stepping back onto page 1
                    // becomes 0, which leaves the SOA, and stepping forward onto page 2 becomes 3.
                    if (pageNumber < _currentPageNumber)
                    {
                        if (!showTitlePage && pageNumber == 1)
                        {
                            pageNumber = 0;
                        }
                    }
                    else if (pageNumber > _currentPageNumber)
                    {
                        if (!showTitlePage && pageNumber == 2)
                        {
                            pageNumber = 3;
                        }
                    }
                    // Out-of-range pages wrap across SOAs. Valid numbers run from 1 to the page
                    // count plus 1. For an SOA with 4 page elements, 0 opens the previous SOA at
                    // its last page and 6 opens the next SOA at page 1. In the tutorial, both ends
                    // return to the table of contents.
                    if (pageNumber < 1)
                    {
                        if (_currentSoaNumber == TUTORIAL_SOA_NUMBER)
                        {
                            ReturnToTopOfTableOfContents(TUTORIAL_SOA_NUMBER);
                        }
                        else
                        {
                            Load(_currentSoaNumber - 1, GO_TO_LAST_PAGE_FLAG);
                        }
                    }
                    else if (pageNumber > _soaXml.SelectNodes("page").Count + 1)
                    {
                        if (_currentSoaNumber == TUTORIAL_SOA_NUMBER)
                        {
                            ReturnToTopOfTableOfContents(TUTORIAL_SOA_NUMBER);
                        }
                        else
                        {
                            Load(_currentSoaNumber + 1, 1);
                        }
                    }
                    else
                    {
                        // In range, the SOA stays the same, so only the page number moves, and the
                        // page is rebuilt from the SOA XML already loaded.
                        _currentSoaNumber = soaNumber;
                        _currentPageNumber = pageNumber;
                        LoadCurrentPageFromCurrentSoaNumberAndPageNumber();
                    }
                }
            }

            void Navigate()
            {
                // The position is stored before any branching, so the table-of-contents and
                // end-splash paths see the requested numbers.
                _currentSoaNumber = soaNumber;
                _currentPageNumber = pageNumber;

                if (forceReturnToTableOfContents)
                {
                    ReturnToTopOfTableOfContents(_currentSoaNumber);
                    return;
                }

                if (_currentSoaNumber == TUTORIAL_SOA_NUMBER)
                {
                    DestroyTableOfContents(_tableOfContentsComponent);
                    LoadSoaFromCurrentSoaNumberAndPageNumber();
                }
                else
                {
                    // Real SOAs run from 1 to totalNumberOfSOAs. A number below 1, such as the 0
                    // reached by stepping back from the first SOA, reopens the table of contents
                    // with the tutorial highlighted. A number above the count resets the position
                    // and shows the end splash.
                    if (_currentSoaNumber < 1)
                    {
                        ReturnToTopOfTableOfContents(TUTORIAL_SOA_NUMBER);
                    }
                    else if (_currentSoaNumber > totalNumberOfSOAs)
                    {
                        ResetAndClearPage();
                        ExitToFinalSplash();
                    }
                    else
                    {
                        DestroyTableOfContents(_tableOfContentsComponent);
                        LoadSoaFromCurrentSoaNumberAndPageNumber();
                    }
                }
            }

            void LoadSoaFromCurrentSoaNumberAndPageNumber()
            {
                // The page is cleared before the asynchronous XML load starts, so nothing from the
                // old SOA stays on screen while it runs.
                ClearPage();
                DoLoad();

                void DoLoad()
                {
                    if (_currentSoaNumber == TUTORIAL_SOA_NUMBER)
                    {
                        string soaFileName = _theme.xml.GetString("template_component/tutorial/file");
                        _currentSoaFileName = soaFileName;
                        LoadSoaXml(soaFileName);
                    }
                    else
                    {
                        // The table of contents maps a global SOA number to a segment and an index
                        // within that segment, and the module uses the pair to find the file name.
                        int segmentNumber = _tableOfContentsComponent.GetSegmentNumberFromSoaNumber(_currentSoaNumber);
                        int soaNumberWithinSegment = _tableOfContentsComponent.GetSoaNumberWithinSegment(_currentSoaNumber);
                        string soaFileName = _contentModule.GetSoaFileName(segmentNumber, soaNumberWithinSegment);
                        _currentSoaFileName = soaFileName;
                        LoadSoaXml(soaFileName);
                    }
                }

                void LoadSoaXml(string soaFileName)
                {
                    XmlFile soaFile = new XmlFile(this);
                    soaFile.OnComplete += OnSoaXmlLoaded;
                    soaFile.Load(soaFileName);
                }

                void OnSoaXmlLoaded(XmlFile target)
                {
                    _soaXml = target.xml;
                    // AdjustContent is applied with Location's showArSkills flag before anything
                    // reads the SOA XML.
                    _soaXml = _soaXml.AdjustContent(Location.showArSkills);
                    // SOA title in the frame: the tutorial uses its header title. A self-review
                    // uses the theme's segment label, the segment number and the title. Any other
                    // SOA uses the table of contents' description and counter for the file, then
                    // the title.
                    if (_currentSoaNumber == TUTORIAL_SOA_NUMBER)
                    {
                        _frameMainComponent.soaTitle = _soaXml.GetString("header/title").CleanUp(false);
                    }
                    else if (_soaXml.IsDocumentTypeSelfReview())
                    {
                        _frameMainComponent.soaTitle = _theme.xml.GetString("template_component/table_of_contents/segment/header/text_field_base/text") + " " + _tableOfContentsComponent.GetSegmentNumberFromSoaNumber(_currentSoaNumber) + ": " + _soaXml.GetString("header/title").CleanUp(false);
                    }
                    else
                    {
                        _frameMainComponent.soaTitle = TableOfContents.GetSoaDescriptionAndCounter(_tableOfContentsComponent.loadedSoaFiles, _currentSoaFileName) + ": " + _soaXml.GetString("header/title").CleanUp(false);
                    }
                    LoadCurrentPageFromCurrentSoaNumberAndPageNumber();
                }
            }

            void LoadCurrentPageFromCurrentSoaNumberAndPageNumber()
            {
                // Each page load saves the position locally and to the LMS, then starts login and
                // site-status checks before the page is rebuilt.
                StoreBookmark();
                SaveBookmarkToLms();
                SendPoison();

                // Requests a one-time compaction of the large object heap at the next full
                // blocking collection, and asks Unity to unload assets nothing references any
                // more, so memory held by the previous page can be reclaimed.
                System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
                UnityEngine.Resources.UnloadUnusedAssets();

                ClearPage();
                XmlNode pageXml;
                // Page XML selection. A self-review SOA is shown as one page built from the whole
                // document. GO_TO_LAST_PAGE_FLAG becomes the page count plus 1 and selects the
                // last page element. Page 1 is the header, unless the title page is hidden, in
                // which case it moves on to page 2. Any other page n selects page[n-1], since
                // XPath is 1-based, so page 3 reads the second page element.
                if (_soaXml.IsDocumentTypeSelfReview())
                {
                    _currentPageNumber = 1;
                    pageXml = _soaXml;
                }
                else if (_currentPageNumber == GO_TO_LAST_PAGE_FLAG)
                {
                    _currentPageNumber = _soaXml.SelectNodes("page").Count + 1;
                    pageXml = _soaXml.SelectSingleNode("page[" + (_currentPageNumber - 1) + "]");
                }
                else if (_currentPageNumber == 1) // cover page
                {
                    if (showTitlePage)
                    {
                        pageXml = _soaXml.SelectSingleNode("header[1]");
                    }
                    else
                    {
                        _currentPageNumber += 1;
                        pageXml = _soaXml.SelectSingleNode("page[" + (_currentPageNumber - 1) + "]");
                    }
                }
                else
                {
                    pageXml = _soaXml.SelectSingleNode("page[" + (_currentPageNumber - 1) + "]");
                }
                // The frame's counters come from the display-number properties, which account for
                // a hidden title page and for merged counting.
                _frameMainComponent.currentPageNumber = currentPageNumber;
                _frameMainComponent.totalNumberOfPages = totalNumberOfPages;
                _pageComponent.firstPageOffset = firstPageOffset;
                _pageComponent.Load(pageXml, false, true);
            }

            void ClearPage()
            {
                _pageComponent.Clear();
                _frameMainComponent.currentPageTitle = "";
            }

            void StoreBookmark()
            {
                // Screenshot mode saves no bookmark, neither locally nor to the LMS.
                if (!PlatformSettings.screenshotMode)
                {
                    BookmarkUtilities.Bookmark b = MakeBookmark();
                    BookmarkUtilities.SaveBookmark(b);
                }
            }

            void SaveBookmarkToLms()
            {
                if (!PlatformSettings.screenshotMode)
                {
                    BookmarkUtilities.Bookmark b = MakeBookmark();
                    if (Location.isRunningInHouse)
                    {
                        BookmarkUtilities.SaveBookmark(zalnonexLms, b);
                    }
                    else
                    {
                        BookmarkUtilities.SaveBookmark(zalnonexLms, b);
                    }
                }
            }

            void SendPoison()
            {
                // Unless Location is exempt, a logged-out session, a failed login check or a
                // failed maintenance check each show the site-changed message. A successful
                // maintenance check does nothing.
                if (!Location.isExemptFromPoisonPill)
                {
                    zalnonexLms.GetLoginStatus((bool loggedIn) => { if (!loggedIn) ShowSiteChangedMessage(); }, (ZalnonexLmsError error) => { ShowSiteChangedMessage(); });
                    zalnonexLms.CheckSiteMaintenanceStatus(() => { }, (error) => { ShowSiteChangedMessage(); });
                }

                void ShowSiteChangedMessage()
                {
                    string message = "";
                    // Builds the message from the children of the theme's missing_content_message.
                    // Each display_text becomes one line, and each bulletedlist adds one line per
                    // item prefixed by the list's bullet_char. Lines are joined with newlines.
                    foreach (XmlNode node in _theme.xml.SelectSingleNode("errors/security/missing_content_message").ChildNodes)
                    {
                        if (node.LocalName == "display_text")
                        {
                            if (message != "")
                            {
                                message += "\n";
                            }
                            message += node.InnerText;
                        }
                        else if (node.LocalName == "bulletedlist")
                        {
                            if (message != "")
                            {
                                message += "\n";
                            }
                            foreach (XmlNode n in node.SelectNodes("display_text"))
                            {
                                if (message != "")
                                {
                                    message += "\n";
                                }
                                message += node.GetString("bullet_char") + " " + n.InnerText;
                            }
                        }
                    }
                    // Falls back to a fixed sentence when the theme supplies no text.
                    if (message == "")
                    {
                        message = "You can no longer access the content.";
                    }
                    // All children are removed before the window is shown. OK clears the saved
                    // login and exits without a second confirmation.
                    gameObject.RemoveChildren();
                    gameObject.ShowOkCancelWindow(_theme.xml, "", message, (target) => { Platform.Mobile.MobilePlatformLoginScreen.ClearSavedLogin(); ConfirmExit(true); }, null);
                }
            }

            void ExitToFinalSplash()
            {
                // Shown once the position moves past the last SOA. The end splash is parented
                // under this object only after its fields are set.
                SplashScreenEnd splashScreenEndComponent = new GameObject().AddComponent<SplashScreenEnd>();
                splashScreenEndComponent.fullThemeXml = _theme.xml;
                splashScreenEndComponent.localThemeXml = _theme.xml.SelectSingleNode("template_component/splash_screen_end");
                splashScreenEndComponent.themeGraphicsPath = Location.themeGraphicsPath;
                splashScreenEndComponent.categoryCode = _contentUnit.xml.GetString("srg/category_id");
                splashScreenEndComponent.unitTitle = _contentUnit.GetUnitTitle();
                splashScreenEndComponent.unitSubtitle = _contentUnit.GetVersionSubtitle();
                splashScreenEndComponent.lapTitle = _contentModule.GetModuleTitle();
                splashScreenEndComponent.multimediaPartNumber = Location.moduleName;
                splashScreenEndComponent.copyright = _contentUnit.GetVersionCopyrightDate();
                splashScreenEndComponent.OnSplashScreenRemoved += (SplashScreen target) =>
                {
                    splashScreenEndComponent.OnComplete -= (SplashScreen s) => { };
                    // After the end splash is removed, the LMS is asked about a quiz. An untaken
                    // quiz offers to exit straight to it. A taken or absent quiz, declining the
                    // offer, or an LMS error all return to the table of contents.
                    zalnonexLms.CheckForQuiz(_courseId, _contentId, (hasQuiz, alreadyTaken)=> 
                    {
                        if (hasQuiz && !alreadyTaken)
                        {
                            gameObject.ShowOkCancelWindow(
                                _theme.xml, 
                                _theme.xml.GetString("mobile/dialog_boxes/go_to_quiz_ok_cancel/title/display_text"), 
                                _theme.xml.GetString("mobile/dialog_boxes/go_to_quiz_ok_cancel/message/display_text"),
                                (OkCancelWindow target)=>
                                {
                                    ConfirmExit(true, true);
                                },
                                (OkCancelWindow target)=>
                                {
                                    ReturnToTopOfTableOfContents();
                                }
                            );
                        }
                        else
                        {
                            ReturnToTopOfTableOfContents();
                        }
                    }, (ZalnonexLmsError error) => 
                    { 
                        ReturnToTopOfTableOfContents();
                    });   
                };
                splashScreenEndComponent.transform.SetParent(this.gameObject.transform, false);
            }

            void ReturnToTopOfTableOfContents(int soaNumberToHighlight = -1)
            {
                // Reopens the table of contents. Once it is ready, OnTableOfContentsReloaded
                // reapplies the sound setting and resets the position to 0/0.
                LoadTableOfContents(OnTableOfContentsReloaded, soaNumberToHighlight);
            }

            void OnTableOfContentsReloaded(TableOfContents target)
            {
                target.OnComplete -= OnTableOfContentsReloaded;
                soundOn = PlatformSettings.soundOn;
                ResetAndClearPage();
            }
        }
        //---------------------------------
        private BookmarkUtilities.Bookmark MakeBookmark()
        {
            // Branch numbers are fixed at "-1", the URL and passcode are empty, and the module
            // title is null. SOA and page are the current position as strings, for example "3" and
            // "5".
            return new BookmarkUtilities.Bookmark
            {
                selectedUnitName = Location.unitName,
                selectedLetterVersion = Location.letterVersion,
                selectedEditionNumber = Location.editionNumber,
                selectedXtype = Location.xType,
                selectedLapNumber = Location.lapNumber,
                selectedThemeName = Location.themeName,
                jumpSoaNumber = _currentSoaNumber.ToString(),
                jumpPageNumber = _currentPageNumber.ToString(),
                jumpBranchNumber = "-1",
                jumpBranchPartNumber = "-1",
                contentUrl = "",
                passcode = "",
                courseId = _courseId,
                contentId = _contentId,
                moduleTitle = null,
            };
        }
        //---------------------------------
        private void ResetAndClearPage()
        {
            // Zeroing the position makes any later Load of a real SOA differ from the current one,
            // so it takes the Navigate path and fetches the SOA XML. The offset becomes 0 because
            // no SOAs come before number 0.
            _currentSoaNumber = 0;
            _currentPageNumber = 0;
            _pageComponent.firstPageOffset = firstPageOffset;
            _pageComponent.Clear();
        }

        public ZalnonexLms zalnonexLms
        {
            // Each access looks the component up on this object and adds it if absent, so every
            // caller gets the same instance.
            get
            {
                ZalnonexLms script = gameObject.GetComponent<ZalnonexLms>();
                if (script == null)
                {
                    script = gameObject.AddComponent<ZalnonexLms>();
                }
                return script;
            }
        }

        private void ReportFatalError(string title, string message)
        {
            // Shows the error, then throws, so the current startup stage never calls
            // InitializeNextStage. The exception also propagates out of whatever callback raised
            // it.
            ReportError(title, message);
            throw new System.ApplicationException(message);
        }

        private void ReportError(string title, string message)
        {
            Debug.LogError(message);
            // A themed window is used only when the theme loaded without error. Before stage 4, or
            // after a theme error, the unthemed window is used. Neither window gets callbacks.
            if (_theme != null && _theme.xml != null && !_theme.loadError)
            {
                gameObject.ShowOkCancelWindow(_theme.xml, title, message, null, null);
            }
            else
            {
                gameObject.ShowUnthemedOkCancelWindow(title, message, null, null);
            }
        }

        // Called by name through SendMessage.
        [Preserve]
        void InteractionButton(InteractionButtonMessage message)
        {
            // Passes interaction button messages on to the chrome frame.
            _frameMainComponent.HandleInteractionButtonMessage(message);
        }

        public string currentNarrator
        {
            get
            {
                // The narrator is looked up in the table of contents by the current SOA file name.
                return _tableOfContentsComponent.GetCurrentNarrator(_currentSoaFileName);
            }
        }

        private string moduleDisplayTitle
        {
            get
            {
                // Empty when the module is not loaded or has no title. Otherwise, for example,
                // title "Pumps" with module name "ab12" gives "Pumps - AB12".
                if (_contentModule != null && _contentModule.GetModuleTitle() != "")
                {
                    return _contentModule.GetModuleTitle() + extraTitle;
                }
                else
                {
                    return "";
                }
            }
        }

        private string extraTitle
        {
            get
            {
                // The module name in upper case with a " - " prefix, or empty when there is no
                // module name.
                string result = Location.moduleName.ToUpper();
                if (result != "")
                {
                    result = " - " + result;
                }
                return result;
            }
        }

        public string CreateCombinedProceduresPdfFileName(XmlNode procedures)
        {
            return Location.MakeCombinedPdfFileName(procedures, -1);
        }

        public string CreateProceduresPdfFileName(XmlNode branch)
        {
            // The PDF folder is the current SOA's type and counter, as reported by the table of
            // contents for the current file.
            string folder = TableOfContents.GetSoaTypeAndCounter(_tableOfContentsComponent.loadedSoaFiles, _currentSoaFileName);
            return Location.MakePdfFileName(branch, folder, -1);
        }
        //---------------------------------
        public string CreateProceduresPdfFileNameForVirtualTrainer(XmlNode interaction)
        {
            // Expects the interaction to sit two levels below a branch element, and that branch
            // names the PDF. Any other shape, including null, gives "_".
            if (interaction != null && interaction.ParentNode != null && interaction.ParentNode.ParentNode != null && interaction.ParentNode.ParentNode.LocalName == "branch")
            {
                return CreateProceduresPdfFileName(interaction.ParentNode.ParentNode);
            }

            // Something has gone wrong and the code cannot find the branch, so return something...
            return "_";
        }

        private bool showTitlePage
        {
            get
            {
                // Title (cover) pages are shown unless the theme turns them off.
                return _theme.xml.GetBool("template_component/content/presentation/show_title_page", true);
            }
        }

        private bool mergePageCount
        {
            get
            {
                // Page counts are kept per SOA unless the theme enables merging them across SOAs.
                return _theme.xml.GetBool("template_component/content/presentation/merge_page_count", false);
            }
        }

        private int currentPageNumber
        {
            get
            {
                // Converts the internal page number into the number shown in the frame. Merged
                // counting adds the pages of all earlier SOAs, and a hidden title page subtracts
                // one from pages 2 and up. Example: title hidden, not merged, internal page 2 (the
                // first page element) shows as 1.
                if (mergePageCount)
                {
                    if (showTitlePage)
                    {
                        return firstPageOffset + _currentPageNumber;
                    }
                    else
                    {
                        if (_currentPageNumber == 1)
                        {
                            return firstPageOffset + _currentPageNumber;
                        }
                        else
                        {
                            return firstPageOffset + _currentPageNumber - 1;
                        }
                    }
                }
                else
                {
                    if (showTitlePage)
                    {
                        return _currentPageNumber;
                    }
                    else
                    {
                        if (_currentPageNumber == 1)
                        {
                            return _currentPageNumber;
                        }
                        else
                        {
                            return _currentPageNumber - 1;
                        }
                    }
                }
            }
        }

        private int firstPageOffset
        {
            get
            {
                if (mergePageCount)
                {
                    int pageOffset = 0;

                    // Sums every SOA before the current one, taking SOA n to be at index n-1 of
                    // loadedSoaFiles. Each adds one for a self-review or, with title pages shown,
                    // for its cover, plus its page elements. With title pages on, SOAs 1 and 2
                    // with 4 and 6 pages give (1+4)+(1+6) = 12 before SOA 3. For SOA 0 or the
                    // tutorial, the loop does not run.
                    for (int i = 0; i < _currentSoaNumber - 1; i++)
                    {
                        XmlFile soa = _tableOfContentsComponent.loadedSoaFiles[i];

                        if (soa.xml.IsDocumentTypeSelfReview())
                        {
                            pageOffset += 1;
                        }
                        else if (showTitlePage)
                        {
                            pageOffset += 1;
                        }

                        if (_soaXml != null && i == _currentSoaNumber - 1)
                        {
                            pageOffset += _soaXml.SelectNodes("page").Count;
                        }
                        else
                        {
                            pageOffset += soa.xml.SelectNodes("page").Count;
                        }
                    }

                    return pageOffset;
                }

                return 0;
            }
        }

        private int totalNumberOfPages
        {
            get
            {
                // Tutorial total: its page elements, plus one when title pages are shown, or 0
                // before its XML loads.
                if (_currentSoaNumber == TUTORIAL_SOA_NUMBER)
                {
                    if (_soaXml != null)
                    {
                        if (showTitlePage)
                        {
                            return _soaXml.SelectNodes("page").Count + 1;
                        }
                        return _soaXml.SelectNodes("page").Count;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    // Merged counting sums all loaded SOAs the same way firstPageOffset does.
                    // Otherwise the total is per SOA: a self-review counts 1, and any other SOA
                    // counts its page elements plus one when the title page is shown. Before any
                    // SOA loads, the total is 1 with title pages and 0 without.
                    if (mergePageCount)
                    {
                        int pageCount = 0;

                        for (int i = 0; i < _tableOfContentsComponent.loadedSoaFiles.Count; i++)
                        {
                            XmlFile soa = _tableOfContentsComponent.loadedSoaFiles[i];

                            if (soa.xml.IsDocumentTypeSelfReview())
                            {
                                pageCount += 1;
                            }
                            else if (showTitlePage)
                            {
                                pageCount += 1;
                            }

                            if (_soaXml != null && i == _currentSoaNumber - 1)
                            {
                                pageCount += _soaXml.SelectNodes("page").Count;
                            }
                            else
                            {
                                pageCount += soa.xml.SelectNodes("page").Count;
                            }
                        }

                        return pageCount;
                    }
                    else if (showTitlePage)
                    {
                        if (_soaXml != null)
                        {
                            if (_soaXml.IsDocumentTypeSelfReview())
                            {
                                return 1;
                            }

                            return _soaXml.SelectNodes("page").Count + 1;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        if (_soaXml != null)
                        {
                            if (_soaXml.IsDocumentTypeSelfReview())
                            {
                                return 1;
                            }

                            return _soaXml.SelectNodes("page").Count;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                }
            }
        }

        private int totalNumberOfSOAs
        {
            get
            {
                if (_contentModule != null)
                {
                    // SOA count from the module XML, or 0 before the module loads.
                    return _contentModule.GetSoaCount();
                }
                else
                {
                    return 0;
                }
            }
        }

        public bool requiresInteractionIcon
        {
            get
            {
                // Answered by the chrome frame, as is GetInteractionInstructions below.
                return _frameMainComponent.requiresInteractionIcon;
            }
        }

        //--------------------------------------
        public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
            return _frameMainComponent.GetInteractionInstructions(mainInstructionText);
        }

        public List<GameObject> gameObjects
        {
            get
            {
                // Lists the top-level objects for keyboard control: the start splash alone while
                // it exists, else the end splash alone, else the table of contents, the frame and
                // the page together.
                List<GameObject> list = new List<GameObject>();
        
                if (gameObject.GetComponentInChildren<SplashScreenStart>() != null)
                {
                    list.Add(gameObject.GetComponentInChildren<SplashScreenStart>().gameObject);
                }
                else if (gameObject.GetComponentInChildren<SplashScreenEnd>() != null)
                {
                    list.Add(gameObject.GetComponentInChildren<SplashScreenEnd>().gameObject);
                }
                else
                {
                    list.Add(_tableOfContentsComponent.gameObject);
                    list.Add(_frameMainComponent.gameObject);
                    list.Add(_pageComponent.gameObject);
                }
            
                return list;
            }
        }
    }
}
