/*
 * Holds the application's editor and display preferences as static fields behind static
 * properties, so every caller reads and writes one shared, process-wide copy. The static
 * constructor assigns a first set of defaults, then calls Initialize, which assigns nearly every
 * field again and so sets the real starting values, and only then calls LoadSettingsFromFile. Most
 * setters store the new value first and then call SaveSettingsToFile, so that call always runs
 * with the field already updated. Many getters do not simply return their field: screenshotMode,
 * and after it mimicReleasePlatform, force a fixed answer, so a stored preference only shows
 * through when neither applies.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.Accessibility;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace Zalnonex.Platform
{
    /// <summary>
    /// Every member is static, so there is no instance state; the static constructor runs once,
    /// before the first access to any member, so no caller can observe the fields before the
    /// defaults are in place.
    /// </summary>
    public class PlatformSettings
	{
        // LIFE MANAGEMENT
        //-------------------------------------------------------------------------------
        static PlatformSettings()
        {
            // Each field assigned in this block is assigned again by Initialize, which runs right
            // after, so Initialize's value is the one that remains; for example _showHolidayImages
            // is set true here but ends up false, and _showMostRecentlyUsed likewise ends up
            // false.
            _showObjectEditingControlsForNonEditables = false;
            _darkenedScreenMode = false;
            _showHolidayImages = true;
            _showUniplat = true;
            _toolsVisible = false;
            _showMostRecentlyUsed = true;
            _showReferenceMediaIndicator = true;
            _crossReferenceDialogShowOrphans = true;
            _crossReferenceDialogShowLinks = false;
            _crossReferenceDialogShowFileNames = true;
            _crossReferenceDialogShowTitles = false;
            _useCartTestServer = false;
            _logCartRequests = false;

            _showScratchpad = false;
            _scratchpadPageNumber = 1;

            _forceKnowledgeCheckDebugMode = false;

            // Initialize has to come before LoadSettingsFromFile: Initialize assigns almost every
            // field unconditionally, so running it second would replace whatever the load had just
            // restored.
            Initialize();
            LoadSettingsFromFile();
        }

        /// <summary>
        /// Resets the preference fields to their defaults and creates fresh collections and
        /// shortcut nodes, replacing any existing references rather than clearing them.
        /// _commandLineMode and _screenshotMode are not assigned here, so they keep the C# default
        /// of false unless a setter has changed them.
        /// </summary>
        static void Initialize()
        {
            // initialize variables
            _showGrid = false;
            _snapToGrid = false;
            _toStage = false;
            _useGlobalStage = false;
            _showContentRectangle = false;
            _autoSaveWhenLeavingSoa = false;
            _autoSaveAfterEveryChange = false;
            _disableTransitions = false;
            _soundOn = true;
            _showWordCount = false;
            _showTextSafeArea = false;
            // A new empty list, so recentlyUsed is non-null from the start and callers can add
            // entries without a null check.
            _recentlyUsed = new List<StartScreenMruEntry>();
            _xmlTagCompleteWhenOpenTagFinished = false;
            _xmlTagCompleteWhenCloseTagStarted = false;
            _alwaysAllowRandomStepsNavigation = false;
            _disableInteractionTraps = false;
            _showMediaControllers = false;
            _showObjectEditingControls = false;
            _showVoicePlaybackControls = false;
            _xmlAutoComplete = false;
            _renderAllBranchesAsTextOnly = false;
            _disableVoiceFileLoadingErrors = false;
            _saveWindowSizeAndPosition = false;
            // The window geometry starts at the origin with an 800 by 600 size and is not
            // maximized; these fields have no public property in this class.
            _windowX = 0;
            _windowY = 0;
            _windowWidth = 800;
            _windowHeight = 600;
            _windowMaximized = false;
            _knowledgeCheckDebugMode = false;
            _trapUnhandledSwfErrors = true; // start enabled
            _showMediaBoundaries = false;
            // Both shortcut-key nodes start as an empty shortcutKeys element built by the Create
            // extension, the same fallback the setters use when given null, so the getters do not
            // return null unless a later assignment makes them.
            _mainMenuCustomShortcutKeys = "<shortcutKeys></shortcutKeys>".Create(false);
            _graphicsMenuCustomShortcutKeys = "<shortcutKeys></shortcutKeys>".Create(false);
            _disableLabelsScripts = false;
            _showFrameNumber = false;
            _checkSpelling = false;
            _lastTipOfTheDayIdDisplayed = 0;
            _highestTipOfTheDayIdDisplayed = 0;
            _showObjectEditingControlsForNonEditables = false;
            _showDevnotes = true;
            _autoHideMenu = false;
            // This default is true, so until mimicReleasePlatform is set to false every getter
            // that checks it returns its fixed answer, and the stored values of options such as
            // showGrid, showWordCount or checkSpelling have no effect.
            _mimicReleasePlatform = true;
            _allowObjectEditing = false;
            // Both find-dialog terms start as empty strings rather than null.
            _findDialogSearchTerm = "";
            _findDialogReplaceTerm = "";
            _findDialogMatchCase = false;
            _findDialogIgnoreComments = false;
            _findDialogOnlyShowFirstResultForEachFile = false;
            _findDialogStopAfterFirstResult = false;
            _darkenedScreenMode = false;
            _showHolidayImages = false;
            _showUniplat = false;
            _toolsVisible = false;
            _showMostRecentlyUsed = false;
            _showReferenceMediaIndicator = false;
            _crossReferenceDialogShowOrphans = true;
            _crossReferenceDialogShowLinks = false;
            _crossReferenceDialogShowFileNames = true;
            _crossReferenceDialogShowTitles = false;
            _useCartTestServer = false;
            _logCartRequests = false;
            
            _showScratchpad = false;
            _scratchpadPageNumber = 1;
            // Created here only, not in the static constructor's own block, so it exists once
            // Initialize has run.
            _recentlyUsedColors = new List<string>();

            _forceKnowledgeCheckDebugMode = false;
        }

        static void SaveSettingsToFile() { }

        static void LoadSettingsFromFile() { }

        static void ClearSettingsFile() { }

        // global platform settings
        static bool _commandLineMode;
        /// <summary>
        /// No code in this class assigns _commandLineMode, so it reads false until a caller sets
        /// it.
        /// </summary>
        public static bool commandLineMode
        {
            get { return _commandLineMode; }
            set
            {
                _commandLineMode = value;
                SaveSettingsToFile();
            }
        }

        static bool _screenshotMode;
        /// <summary>
        /// When true, this flag overrides many getters below, taking priority over
        /// mimicReleasePlatform in each one: display aids report false, while disableTransitions,
        /// disableInteractionTraps, disableVoiceFileLoadingErrors and showDevnotes report true.
        /// </summary>
        public static bool screenshotMode
        {
            get { return _screenshotMode; }
            set
            {
                _screenshotMode = value;
                SaveSettingsToFile();
            }
        }

        static bool _showGrid;
        public static bool showGrid
        {
            // The checks are ordered by priority. For example, with _showGrid true and
            // _mimicReleasePlatform true the getter returns false, and only with both mode flags
            // false does it return the stored true. The setter always stores the raw value, so it
            // takes effect again once the modes are turned off.
            get
            {
                if (_screenshotMode) return false;
                if (_mimicReleasePlatform) return false;
                return _showGrid;
            }
            set
            {
                _showGrid = value;
                SaveSettingsToFile();
            }
        }

        static bool _snapToGrid;
        public static bool snapToGrid
        {
            get { return _snapToGrid; }
            set
            {
                _snapToGrid = value;
                SaveSettingsToFile();
            }
        }

        static bool _toStage;
        public static bool toStage
        {
            get { return _toStage; }
            set
            {
                _toStage = value;
                SaveSettingsToFile();
            }
        }

        static bool _useGlobalStage;
        public static bool useGlobalStage
        {
            get { return _useGlobalStage; }
            set
            {
                _useGlobalStage = value;
                SaveSettingsToFile();
            }
        }

        static bool _showContentRectangle;
        public static bool showContentRectangle
        {
            get
            {
                if (_screenshotMode) return false;
                if (_mimicReleasePlatform) return false;
                return _showContentRectangle;
            }
            set
            {
                _showContentRectangle = value;
                SaveSettingsToFile();
            }
        }

        static bool _autoSaveWhenLeavingSoa;
        public static bool autoSaveWhenLeavingSoa
        {
            get { return _autoSaveWhenLeavingSoa; }
            set
            {
                _autoSaveWhenLeavingSoa = value;
                SaveSettingsToFile();
            }
        }

        static bool _autoSaveAfterEveryChange;
        public static bool autoSaveAfterEveryChange
        {
            get { return _autoSaveAfterEveryChange; }
            set
            {
                _autoSaveAfterEveryChange = value;
                SaveSettingsToFile();
            }
        }

        static bool _disableTransitions;
        public static bool disableTransitions
        {
            get
            {
                // An active screen reader forces transitions off before any other check, so even
                // with mimicReleasePlatform true, which would otherwise force false, the result is
                // true. The null test avoids dereferencing Instance when no ScreenReader exists.
                if (ScreenReader.Instance != null && ScreenReader.Instance.enabled) return true;
                if (_screenshotMode) return true;
                if (_mimicReleasePlatform) return false;
                return _disableTransitions;
            }
            set
            {
                _disableTransitions = value;
                SaveSettingsToFile();
            }
        }

        static bool _soundOn;
        public static bool soundOn
        {
            get
            {
                // Only screenshot mode overrides sound; unlike most display options,
                // mimicReleasePlatform does not, so the stored value applies in that mode.
                if (_screenshotMode) return false;
                return _soundOn;
            }
            set
            {
                _soundOn = value;
                SaveSettingsToFile();
            }
        }

        static bool _showWordCount;
        public static bool showWordCount
        {
            get
            {
                if (_screenshotMode) return false;
                if (_mimicReleasePlatform) return false;
                return _showWordCount;
            }
            set
            {
                _showWordCount = value;
                SaveSettingsToFile();
            }
        }

        static bool _showMediaControllers;
        public static bool showMediaControllers
        {
            get
            {
                if (_screenshotMode) return false;
                if (_mimicReleasePlatform) return false;
                return _showMediaControllers;
            }
            set
            {
                _showMediaControllers = value;
                SaveSettingsToFile();
            }
        }

        static bool _showTextSafeArea;
        public static bool showTextSafeArea
        {
            get
            {
                if (_screenshotMode) return false;
                if (_mimicReleasePlatform) return false;
                return _showTextSafeArea;
            }
            set
            {
                _showTextSafeArea = value;
                SaveSettingsToFile();
            }
        }

        static List<StartScreenMruEntry> _recentlyUsed;
        /// <summary>
        /// The getter returns the stored list itself, so entries added through it change the shared
        /// list without calling SaveSettingsToFile; only assigning a new list through the setter
        /// triggers that call.
        /// </summary>
        public static List<StartScreenMruEntry> recentlyUsed
        {
            get { return _recentlyUsed; }
            set
            {
                _recentlyUsed = value;
                SaveSettingsToFile();
            }
        }

        static bool _xmlTagCompleteWhenOpenTagFinished;
        public static bool xmlTagCompleteWhenOpenTagFinished
        {
            get { return _xmlTagCompleteWhenOpenTagFinished; }
            set
            {
                _xmlTagCompleteWhenOpenTagFinished = value;
                SaveSettingsToFile();
            }
        }

        static bool _xmlTagCompleteWhenCloseTagStarted;
        public static bool xmlTagCompleteWhenCloseTagStarted
        {
            get { return _xmlTagCompleteWhenCloseTagStarted; }
            set
            {
                _xmlTagCompleteWhenCloseTagStarted = value;
                SaveSettingsToFile();
            }
        }

        static bool _alwaysAllowRandomStepsNavigation;
        public static bool alwaysAllowRandomStepsNavigation
        {
            get
            {
                // Only mimicReleasePlatform overrides this option; screenshot mode leaves the
                // stored value in effect.
                if (_mimicReleasePlatform) return false;
                return _alwaysAllowRandomStepsNavigation;
            }
            set
            {
                _alwaysAllowRandomStepsNavigation = value;
                SaveSettingsToFile();
            }
        }

        static bool _disableInteractionTraps;
        public static bool disableInteractionTraps
        {
            get
            {
                // Screenshot mode forces true here, where most getters force false, because this
                // flag disables a feature; mimicReleasePlatform instead forces false, which keeps
                // the traps active.
                if (_screenshotMode) return true;
                if (_mimicReleasePlatform) return false;
                return _disableInteractionTraps;
            }
            set
            {
                _disableInteractionTraps = value;
                SaveSettingsToFile();
            }
        }

        static bool _showObjectEditingControls;
        public static bool showObjectEditingControls
        {
            get
            {
                if (_screenshotMode) return false;
                if (_mimicReleasePlatform) return false;
                return _showObjectEditingControls;
            }
            set
            {
                _showObjectEditingControls = value;
                SaveSettingsToFile();
            }
        }

        static bool _showVoicePlaybackControls;
        public static bool showVoicePlaybackControls
        {
            get
            {
                if (_screenshotMode) return false;
                if (_mimicReleasePlatform) return false;
                return _showVoicePlaybackControls;
            }
            set
            {
                _showVoicePlaybackControls = value;
                SaveSettingsToFile();
            }
        }

        static bool _xmlAutoComplete;
        public static bool xmlAutoComplete
        {
            get { return _xmlAutoComplete; }
            set
            {
                _xmlAutoComplete = value;
                SaveSettingsToFile();
            }
        }

        static bool _renderAllBranchesAsTextOnly;
        public static bool renderAllBranchesAsTextOnly
        {
            get
            {
                if (_screenshotMode) return false;
                if (_mimicReleasePlatform) return false;
                return _renderAllBranchesAsTextOnly;
            }
            set
            {
                _renderAllBranchesAsTextOnly = value;
                SaveSettingsToFile();
            }
        }

        static bool _disableVoiceFileLoadingErrors;
        public static bool disableVoiceFileLoadingErrors
        {
            get
            {
                // As with disableInteractionTraps, screenshot mode turns the suppression on, and
                // mimicReleasePlatform turns it off.
                if (_screenshotMode) return true;
                if (_mimicReleasePlatform) return false;
                return _disableVoiceFileLoadingErrors;
            }
            set
            {
                _disableVoiceFileLoadingErrors = value;
                SaveSettingsToFile();
            }
        }

        static bool _saveWindowSizeAndPosition;
        public static bool saveWindowSizeAndPosition
        {
            get { return _saveWindowSizeAndPosition; }
            set
            {
                _saveWindowSizeAndPosition = value;
                SaveSettingsToFile();
            }
        }

        static float _windowX;
        static float _windowY;
        static int _windowWidth;
        static int _windowHeight;
        static bool _windowMaximized;

        static bool _knowledgeCheckDebugMode;
        public static bool knowledgeCheckDebugMode
        {
            // Screenshot mode wins over the force flag, and the force flag wins over
            // mimicReleasePlatform. For example, with screenshot mode off,
            // _forceKnowledgeCheckDebugMode true and _mimicReleasePlatform true, the result is
            // true even if _knowledgeCheckDebugMode is false.
            get
            {
                if (_screenshotMode) return false;
                if (_forceKnowledgeCheckDebugMode) return true;
                if (_mimicReleasePlatform) return false;
                return _knowledgeCheckDebugMode;
            }
            set
            {
                _knowledgeCheckDebugMode = value;
                SaveSettingsToFile();
            }
        }

        /// <summary>
        /// An override that makes knowledgeCheckDebugMode read true outside screenshot mode,
        /// independent of the stored preference.
        /// </summary>
        static bool _forceKnowledgeCheckDebugMode;
        public static bool forceKnowledgeCheckDebugMode
        {
            get { return _forceKnowledgeCheckDebugMode; }
            // Unlike most setters, this one does not call SaveSettingsToFile.
            set { _forceKnowledgeCheckDebugMode = value; }
        }

        static bool _trapUnhandledSwfErrors;
        public static bool trapUnhandledSwfErrors
        {
            get { return _trapUnhandledSwfErrors; }
            set
            {
                _trapUnhandledSwfErrors = value;
                SaveSettingsToFile();
            }
        }

        static bool _showMediaBoundaries;
        public static bool showMediaBoundaries
        {
            get
            {
                if (_screenshotMode) return false;
                if (_mimicReleasePlatform) return false;
                return _showMediaBoundaries;
            }
            set
            {
                _showMediaBoundaries = value;
                SaveSettingsToFile();
            }
        }

        /// <summary>
        /// Holds custom main-menu shortcut definitions as an XML subtree.
        /// </summary>
        static XmlNode _mainMenuCustomShortcutKeys;
        public static XmlNode mainMenuCustomShortcutKeys
        {
            // Returns the stored node itself, not a copy, so editing it in place changes the
            // setting without calling SaveSettingsToFile.
            get { return _mainMenuCustomShortcutKeys; }
            set
            {
                // A null assignment is replaced by a fresh empty shortcutKeys element, so the
                // field never becomes null through this setter.
                if (value == null)
                    value = "<shortcutKeys></shortcutKeys>".Create(false);
                // XmlNode.Clone produces a full copy, so later edits to the caller's node do not
                // reach the stored setting.
                _mainMenuCustomShortcutKeys = value.Clone();
                SaveSettingsToFile();
            }
        }

        static XmlNode _graphicsMenuCustomShortcutKeys;
        public static XmlNode graphicsMenuCustomShortcutKeys
        {
            // Same in-place editing rule as the main-menu node: the returned node is the stored
            // one.
            get { return _graphicsMenuCustomShortcutKeys; }
            set
            {
                // Null is replaced by an empty shortcutKeys element, as in the main-menu setter,
                // and the stored value is a clone of the assignment.
                if (value == null)
                    value = "<shortcutKeys></shortcutKeys>".Create(false);
                _graphicsMenuCustomShortcutKeys = value.Clone();
                SaveSettingsToFile();
            }
        }

        static bool _disableLabelsScripts;
        public static bool disableLabelsScripts
        {
            get
            {
                if (_screenshotMode) return false;
                if (_mimicReleasePlatform) return false;
                return _disableLabelsScripts;
            }
            set
            {
                _disableLabelsScripts = value;
                SaveSettingsToFile();
            }
        }

        static bool _showFrameNumber;
        public static bool showFrameNumber
        {
            get
            {
                if (_screenshotMode) return false;
                if (_mimicReleasePlatform) return false;
                return _showFrameNumber;
            }
            set
            {
                _showFrameNumber = value;
                SaveSettingsToFile();
            }
        }

        static bool _checkSpelling;
        public static bool checkSpelling
        {
            get
            {
                if (_screenshotMode) return false;
                if (_mimicReleasePlatform) return false;
                return _checkSpelling;
            }
            set
            {
                _checkSpelling = value;
                SaveSettingsToFile();
            }
        }

        /// <summary>
        /// Both tip-of-the-day counters start at zero, and their setters store any int without
        /// calling SaveSettingsToFile.
        /// </summary>
        static int _lastTipOfTheDayIdDisplayed;
        public static int lastTipOfTheDayDisplayed
        {
            get { return _lastTipOfTheDayIdDisplayed; }
            set
            {
                _lastTipOfTheDayIdDisplayed = value;
            }
        }

        static int _highestTipOfTheDayIdDisplayed;
        /// <summary>
        /// The setter accepts any value, including one lower than the current value; nothing here
        /// keeps this count at or above lastTipOfTheDayDisplayed.
        /// </summary>
        public static int highestTipOfTheDayIdDisplayed
        {
            get { return _highestTipOfTheDayIdDisplayed; }
            set
            {
                _highestTipOfTheDayIdDisplayed = value;
            }
        }

        static bool _showObjectEditingControlsForNonEditables;
        public static bool showObjectEditingControlsForNonEditables
        {
            get
            {
                if (_screenshotMode) return false;
                if (_mimicReleasePlatform) return false;
                return _showObjectEditingControlsForNonEditables;
            }
            set { }
        }

        static bool _showDevnotes;
        public static bool showDevnotes
        {
            get
            {
                // Both modes force true, the reverse of most display options, so the stored
                // preference only matters when neither mode is on.
                if (_screenshotMode) return true;
                if (_mimicReleasePlatform) return true;
                return _showDevnotes;
            }
            set
            {
                _showDevnotes = value;
                SaveSettingsToFile();
            }
        }

        static bool _autoHideMenu;
        public static bool autoHideMenu
        {
            get { return _autoHideMenu; }
            set
            {
                _autoHideMenu = value;
                SaveSettingsToFile();
            }
        }

        static bool _mimicReleasePlatform;
        /// <summary>
        /// Initialize sets this to true. Changing it alters the results of many getters without
        /// touching their stored fields, so turning it off brings back every stored preference it
        /// was masking.
        /// </summary>
        public static bool mimicReleasePlatform
        {
            get { return _mimicReleasePlatform; }
            set
            {
                _mimicReleasePlatform = value;
                SaveSettingsToFile();
            }
        }

        static bool _allowObjectEditing;
        public static bool allowObjectEditing
        {
            // Returned as stored; no mode flag is consulted for this one.
            get { return _allowObjectEditing; }
            set
            {
                _allowObjectEditing = value;
                SaveSettingsToFile();
            }
        }

        static string _findDialogSearchTerm;
        /// <summary>
        /// Setting null is not blocked, so a reader that needs a non-null term must handle null
        /// itself even though the default is an empty string.
        /// </summary>
        public static string findDialogSearchTerm
        {
            get { return _findDialogSearchTerm; }
            set
            {
                _findDialogSearchTerm = value;
                SaveSettingsToFile();
            }
        }

        static string _findDialogReplaceTerm;
        /// <summary>
        /// Same as the search term: default is empty string, and any value including null is stored
        /// as given.
        /// </summary>
        public static string findDialogReplaceTerm
        {
            get { return _findDialogReplaceTerm; }
            set
            {
                _findDialogReplaceTerm = value;
                SaveSettingsToFile();
            }
        }

        static bool _findDialogMatchCase;
        public static bool findDialogMatchCase
        {
            get { return _findDialogMatchCase; }
            set
            {
                _findDialogMatchCase = value;
                SaveSettingsToFile();
            }
        }

        static bool _findDialogIgnoreComments;
        public static bool findDialogIgnoreComments
        {
            get { return _findDialogIgnoreComments; }
            set
            {
                _findDialogIgnoreComments = value;
                SaveSettingsToFile();
            }
        }

        static bool _findDialogOnlyShowFirstResultForEachFile;
        public static bool findDialogOnlyShowFirstResultForEachFile
        {
            get { return _findDialogOnlyShowFirstResultForEachFile; }
            set
            {
                _findDialogOnlyShowFirstResultForEachFile = value;
                SaveSettingsToFile();
            }
        }

        static bool _findDialogStopAfterFirstResult;
        public static bool findDialogStopAfterFirstResult
        {
            get { return _findDialogStopAfterFirstResult; }
            set
            {
                _findDialogStopAfterFirstResult = value;
                SaveSettingsToFile();
            }
        }

        static bool _darkenedScreenMode;
        public static bool darkenedScreenMode
        {
            // Dark mode is shown only when both screenshot mode and mimicReleasePlatform are off.
            get
            {
                if (_screenshotMode) return false;
                if (_mimicReleasePlatform) return false;
                return _darkenedScreenMode;
            }
            set
            {
                _darkenedScreenMode = value;
                SaveSettingsToFile();
            }
        }

        static bool _showHolidayImages;
        public static bool showHolidayImages
        {
            get { return false; }
            set
            {
                _showHolidayImages = value;
                SaveSettingsToFile();
            }
        }

        static bool _showUniplat;
        /// <summary>
        /// Read directly; the static constructor's true default is replaced by false in Initialize,
        /// so this starts false.
        /// </summary>
        public static bool showUniplat
        {
            get { return _showUniplat; }
            set
            {
                _showUniplat = value;
                SaveSettingsToFile();
            }
        }

        static bool _toolsVisible;
        public static bool toolsVisible
        {
            get { return _toolsVisible; }
            set
            {
                _toolsVisible = value;
                SaveSettingsToFile();
            }
        }

        static bool _showMostRecentlyUsed;
        /// <summary>
        /// Starts false for the same reason: Initialize runs after the static constructor's
        /// assignment of true.
        /// </summary>
        public static bool showMostRecentlyUsed
        {
            get { return _showMostRecentlyUsed; }
            set
            {
                _showMostRecentlyUsed = value;
                SaveSettingsToFile();
            }
        }

        static bool _showReferenceMediaIndicator;
        public static bool showReferenceMediaIndicator
        {
            // Although the static constructor assigns true, Initialize sets it to false, and both
            // mode flags force false here as well.
            get
            {
                if (_screenshotMode) return false;
                if (_mimicReleasePlatform) return false;
                return _showReferenceMediaIndicator;
            }
            set
            {
                _showReferenceMediaIndicator = value;
                SaveSettingsToFile();
            }
        }

        static bool _crossReferenceDialogShowOrphans;
        /// <summary>
        /// Initialize keeps the same cross-reference defaults as the static constructor: orphans
        /// and file names on, links and titles off.
        /// </summary>
        public static bool crossReferenceDialogShowOrphans
        {
            get { return _crossReferenceDialogShowOrphans; }
            set
            {
                _crossReferenceDialogShowOrphans = value;
                SaveSettingsToFile();
            }
        }

        static bool _crossReferenceDialogShowLinks;
        public static bool crossReferenceDialogShowLinks
        {
            get { return _crossReferenceDialogShowLinks; }
            set
            {
                _crossReferenceDialogShowLinks = value;
                SaveSettingsToFile();
            }
        }

        static bool _crossReferenceDialogShowFileNames;
        public static bool crossReferenceDialogShowFileNames
        {
            get { return _crossReferenceDialogShowFileNames; }
            set
            {
                _crossReferenceDialogShowFileNames = value;
                SaveSettingsToFile();
            }
        }

        static bool _crossReferenceDialogShowTitles;
        public static bool crossReferenceDialogShowTitles
        {
            get { return _crossReferenceDialogShowTitles; }
            set
            {
                _crossReferenceDialogShowTitles = value;
                SaveSettingsToFile();
            }
        }

        static bool _useCartTestServer;
        /// <summary>
        /// Read directly, with no mode override; the default is false.
        /// </summary>
        public static bool useCartTestServer
        {
            get { return _useCartTestServer; }
            set
            {
                _useCartTestServer = value;
                SaveSettingsToFile();
            }
        }

        static bool _logCartRequests;
        public static bool logCartRequests
        {
            get { return _logCartRequests; }
            set
            {
                _logCartRequests = value;
                SaveSettingsToFile();
            }
        }

        static bool _showScratchpad;
        public static bool showScratchpad
        {
            get { return _showScratchpad; }
            set
            {
                _showScratchpad = value;
                SaveSettingsToFile();
            }
        }

        static int _scratchpadPageNumber;
        /// <summary>
        /// Starts at 1; the setter stores any int, including zero or negative values, without a
        /// range check.
        /// </summary>
        public static int scratchpadPageNumber
        {
            get { return _scratchpadPageNumber; }
            set
            {
                _scratchpadPageNumber = value;
                SaveSettingsToFile();
            }
        }

        static List<string> _recentlyUsedColors;
        /// <summary>
        /// As with recentlyUsed, the getter exposes the shared list itself, so adding colors
        /// through it does not call SaveSettingsToFile; only assigning a new list does.
        /// </summary>
        public static List<string> recentlyUsedColors
        {
            get { return _recentlyUsedColors; }
            set
            {
                _recentlyUsedColors = value;
                SaveSettingsToFile();
            }
        }
    }
}
