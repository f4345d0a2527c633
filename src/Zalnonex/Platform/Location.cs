/*
 * Holds static state naming the course content the app runs and where its files live, and derives
 * paths, module names and file names from it. Each public Initialize overload fills the
 * identifying fields (theme, unit, version, edition, lap, passcode, xtype) from one source: the
 * URL query, the command line, the prelaunch URL, explicit values or a provider. It then runs
 * FixPath, InitializeSubDirectories and InitializeLanguageCode in that order, because each step
 * reads what the one before it produced. It also tracks an optional jump location and a list of
 * completed XML nodes, and both are reset by the Initialize overloads that clear state.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Mobile.Lms;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.Utilities;
using UnityEngine;
using Path = System.IO.Path;

namespace Zalnonex.Platform
{
    public static class Location
    {
        /// <summary>
        /// Set to true only when a source supplied every identifying field.
        /// InitializeFromUrlQueryString and InitializeFromNamedParameters require theme, unit,
        /// version, edition and lap all non-empty. InitializeFromPositionalArguments requires
        /// reaching args[11] without an exception.
        /// </summary>
        private static bool _initializedFromParameters;
        private static string _themeName;
        private static string _unitName;
        private static string _letterVersion;
        private static string _editionNumber;
        private static string _lapNumber;
        private static string _passcode;
        private static string _xType;
        private static string _contentUrl; // allows a URL address to be passed in as a parameter.

        /// <summary>
        /// Jump location defaults are soa 1 and page 1. For branch, branch part and self-review
        /// index, -1 means no value. ClearJumpLocation and every initializer restore these values
        /// together.
        /// </summary>
        private static bool _hasJumpLocation = false;
        private static int _jumpLocationSoaNumber = 1;
        private static int _jumpLocationPageNumber = 1;
        private static int _jumpLocationBranchNumber = -1;
        private static int _jumpLocationBranchPartNumber = -1;
        private static int _selfReviewQuestionNodeIndex = -1;

        /// <summary>
        /// _applicationPath is where the application runs from and is used for the exemption and
        /// site checks. _path is the content root that every sub-directory path below is built
        /// from.
        /// </summary>
        private static string _applicationPath;
        private static string _path;
        private static string _graphicsPath;
        private static string _graphics3dPath;
        private static string _graphicsAlternatePath;
        private static string _graphicsReferencePath;
        private static string _sbsPath;
        private static string _soundsPath;
        private static string _xmlsPath;
        private static string _docsPath;
        private static string _intPath;
        private static string _themePath;
        private static string _themeGraphicsPath;
        private static string _themeSoundsPath;

        private static string _languageCode;

        /// <summary>
        /// Keys come from GetLocationCode. The Initialize overloads and ClearCompletedLocations
        /// empty the list.
        /// </summary>
        private static List<string> _completedLocations;
        /// <summary>
        /// Set only by InitializeBuildAndRunUsingLiveContent. Nothing here clears it, so once set
        /// it lasts for the rest of the process.
        /// </summary>
        private static bool _forceExemptFromPoisonPill = false;
        /// <summary>
        /// Defaults to true. InitializeDefault does not touch it, so only a showArSkills argument
        /// changes it.
        /// </summary>
        private static bool _showArSkills = true;

        #region Class Members
        /// <summary>
        /// Runs before any member is used, so every path and property has a usable value even if
        /// Initialize is never called. The order matters: FixPath needs the "./" path from
        /// InitializeDefault, sub-directories need the fixed path, and the language code needs the
        /// theme. The list is created last, but nothing earlier uses it.
        /// </summary>
        static Location()
        {
            InitializeDefault();
            FixPath();
            InitializeSubDirectories();
            InitializeLanguageCode();
            _completedLocations = new List<string>();
        }

        /// <summary>
        /// Clears completed locations first. It then chooses the configuration source from the
        /// running platform.
        /// </summary>
        public static void Initialize()
        {
            _completedLocations.Clear();
            Initialize(Application.platform);
        }

        /// <summary>
        /// Dispatches on the platform. A null or unlisted platform falls through to the defaults.
        /// The flag is cleared first, so only a branch that validates its parameters can set it
        /// back to true. The Windows player path ends in InitializeForMobileApp, which leaves the
        /// default theme, the prelaunch URL as path and the flag false after the command-line
        /// values are read. The three finishing steps then rebuild all derived paths from whatever
        /// _path and _themeName the branch left.
        /// </summary>
        private static void Initialize(RuntimePlatform? platform = null)
        {
            _initializedFromParameters = false;

            if (platform == RuntimePlatform.WebGLPlayer)
            {
                InitializeFromUrlQueryString();
            }
            else if (platform == RuntimePlatform.WindowsEditor)
            {
                InitializeDefault();
                _themeName = Theme.DEFAULT_NAME;
                _path = ZalnonexLms.prelaunchUrl;
            }
            else if (platform == RuntimePlatform.WindowsPlayer)
            {
                InitializeFromCommandLineParameters();
            }
            else if (platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer)
            {
                InitializeForMobileApp();
            }
            else
            {
                InitializeDefault();
            }

            FixPath();
            InitializeSubDirectories();
            InitializeLanguageCode();

            ShowProperties(verbose: false);
        }

        /// <summary>
        /// The string overload resets the jump fields, so the jump location must be applied after
        /// it. SetJumpLocation runs only when all four provider jump values are non-null; if any
        /// one is null, the jump location stays cleared.
        /// </summary>
        public static void Initialize(ILocationProvider locationProvider)
        {
            Initialize(locationProvider.selectedThemeName,
                locationProvider.selectedUnitName, locationProvider.selectedLetterVersion,
                locationProvider.selectedEditionNumber, locationProvider.selectedLapNumber,
                locationProvider.passcode, locationProvider.selectedXtype, locationProvider.contentUrl);

            if (locationProvider.jumpSoaNumber != null)
                if (locationProvider.jumpPageNumber != null)
                    if (locationProvider.jumpBranchNumber != null)
                        if (locationProvider.jumpBranchPartNumber != null)
                            SetJumpLocation(
                                locationProvider.jumpSoaNumber.ToInt(),
                                locationProvider.jumpPageNumber.ToInt(),
                                locationProvider.jumpBranchNumber.ToInt(),
                                locationProvider.jumpBranchPartNumber.ToInt()
                            );
        }

        /// <summary>
        /// A null or empty theme falls back to the default theme. The other identifiers must not be
        /// null, because ToLower is called on them. The passcode keeps its case, and a null
        /// contentUrl becomes "". When contentUrl is empty, _path keeps its previous value, so the
        /// content root carries over from the last initialization.
        /// </summary>
        public static void Initialize(string themeName, string unitName, string letterVersion, string editionNumber,
            string lapNumber, string passcode, string xType, string contentUrl = "")
        {
            _completedLocations.Clear();
            _initializedFromParameters = false;

            _themeName = (themeName != null && themeName != "") ? themeName.ToLower() : Theme.DEFAULT_NAME;
            _unitName = unitName.ToLower();
            _letterVersion = letterVersion.ToLower();
            _editionNumber = editionNumber.ToLower();
            _lapNumber = lapNumber.ToLower();
            _passcode = passcode;
            _xType = xType.ToLower();
            _contentUrl = contentUrl == null ? "" : contentUrl;

            _hasJumpLocation = false;
            _jumpLocationSoaNumber = 1;
            _jumpLocationPageNumber = 1;
            _jumpLocationBranchNumber = -1;
            _jumpLocationBranchPartNumber = -1;
            _selfReviewQuestionNodeIndex = -1;

            // Gives the root a trailing separator, so "content/unit1" becomes "content/unit1/" and
            // sub-directory names can be appended directly.
            if (_contentUrl != "")
            {
                _path = _contentUrl;
                if (_path.Substring(_path.Length - 1, 1) != "/" && _path.Substring(_path.Length - 1, 1) != "\\")
                {
                    _path = _path + "/";
                }
            }

            FixPath();
            InitializeSubDirectories();
            InitializeLanguageCode();

            ShowProperties(verbose: false);
        }

        /// <summary>
        /// Resets every identifier, the jump fields and both paths to relative "./" values. It does
        /// not reset _showArSkills, _forceExemptFromPoisonPill or the completed list.
        /// </summary>
        private static void InitializeDefault()
        {
            _themeName = Theme.DEFAULT_NAME;
            _unitName = "";
            _letterVersion = "";
            _editionNumber = "";
            _lapNumber = "";
            _passcode = "";
            _xType = "";
            _contentUrl = $"";

            _hasJumpLocation = false;
            _jumpLocationSoaNumber = 1;
            _jumpLocationPageNumber = 1;
            _jumpLocationBranchNumber = -1;
            _jumpLocationBranchPartNumber = -1;
            _selfReviewQuestionNodeIndex = -1;

            _applicationPath = "./";
            _path = "./";
        }

        /// <summary>
        /// testingMode picks one of three presets. Each preset roots _path under the working
        /// directory's Builds/_content folder and marks the result as initialized from parameters.
        /// </summary>
        private static void InitializeEditor()
        {
            int testingMode = 2; // 0 = local, 1 = master content, 2 = live content
            switch (testingMode)
            {
                case 0:
                    _themeName = Theme.DEFAULT_NAME;
                    _unitName = "testing";
                    _letterVersion = "ax";
                    _editionNumber = "1";
                    _lapNumber = "1";
                    _passcode = "";
                    _xType = "";
                    _contentUrl = $"";

                    _hasJumpLocation = false;
                    _jumpLocationSoaNumber = 1;
                    _jumpLocationPageNumber = 1;
                    _jumpLocationBranchNumber = -1;
                    _jumpLocationBranchPartNumber = -1;
                    _selfReviewQuestionNodeIndex = -1;

                    _applicationPath = BuildCleanPath(Path.GetFullPath("."));
                    _path = BuildCleanPath(Path.GetFullPath(".")) + "Builds/_content/";
                    break;

                case 1:
                    _themeName = Theme.DEFAULT_NAME;
                    _unitName = "mxht101";
                    _letterVersion = "xx";
                    _editionNumber = "1";
                    _lapNumber = "1";
                    _passcode = "";
                    _xType = "x";
                    _contentUrl = $"";

                    _hasJumpLocation = false;
                    _jumpLocationSoaNumber = 1;
                    _jumpLocationPageNumber = 1;
                    _jumpLocationBranchNumber = -1;
                    _jumpLocationBranchPartNumber = -1;
                    _selfReviewQuestionNodeIndex = -1;

                    _applicationPath = BuildCleanPath(Path.GetFullPath("."));
                    _path = BuildCleanPath(Path.GetFullPath(".")) + "Builds/_content/mxht101xxe1/lap1/";
                    break;

                case 2:
                    _themeName = Theme.DEFAULT_NAME;
                    _unitName = "testing";
                    _letterVersion = "ax";
                    _editionNumber = "1";
                    _lapNumber = "1";
                    _passcode = "";
                    _xType = "";
                    _contentUrl = $"";

                    _hasJumpLocation = false;
                    _jumpLocationSoaNumber = 1;
                    _jumpLocationPageNumber = 1;
                    _jumpLocationBranchNumber = -1;
                    _jumpLocationBranchPartNumber = -1;
                    _selfReviewQuestionNodeIndex = -1;

                    _applicationPath = BuildCleanPath(Path.GetFullPath("."));
                    _path = BuildCleanPath(Path.GetFullPath(".")) + "Builds/_content/regression/";
                    break;
            }

            _initializedFromParameters = true;
        }

        /// <summary>
        /// The public Initialize call clears state and computes paths, sub-directories and the
        /// language code from its own arguments. The lines after it overwrite the identifiers
        /// without running those steps again, so the derived paths still reflect the first call's
        /// theme and content root.
        /// </summary>
        private static void InitializeBuildAndRunUsingLiveContent()
        {
            Initialize(
                "modern_v2", "platform", // theme, unit
                "aa", "1", // version, edition
                "2", "<passcode>", "", ""
            );

            _themeName = Theme.DEFAULT_NAME;
            _unitName = "testing_regression";
            _letterVersion = "ax";
            _editionNumber = "1";
            _lapNumber = "1";
            _passcode = "";
            _xType = "";
            _contentUrl = $"";

            _hasJumpLocation = false;
            _jumpLocationSoaNumber = 1;
            _jumpLocationPageNumber = 1;
            _jumpLocationBranchNumber = -1;
            _jumpLocationBranchPartNumber = -1;
            _selfReviewQuestionNodeIndex = -1;

            _initializedFromParameters = true;
            _forceExemptFromPoisonPill = true;
        }

        /// <summary>
        /// Positional arguments are read first and named ones second. InitializeFromNamedParameters
        /// resets everything if any named parameter is present, so named parameters replace the
        /// positional set as a whole rather than field by field.
        /// </summary>
        private static void InitializeFromCommandLineParameters()
        {
            InitializeFromPositionalArguments();
            InitializeFromNamedParameters();

            _contentUrl = "";
            _applicationPath = BuildCleanPath(Path.GetFullPath("."));
            _path = BuildCleanPath(Path.GetFullPath("."));
            InitializeForMobileApp();
        }

        /// <summary>
        /// In a browser build the query string is the only source. With no contentUrl, content sits
        /// beside the build's data folder; otherwise contentUrl becomes the root with a trailing
        /// separator. TrimEnd('/') plus "/" guarantees exactly one trailing slash on the data path.
        /// </summary>
        private static void InitializeFromUrlQueryString()
        {
            InitializeFromNamedParameters();

            if (_contentUrl == "")
            {
                _applicationPath = Application.dataPath.TrimEnd('/') + "/";
                _path = Application.dataPath.TrimEnd('/') + "/";
            }
            else
            {
                _applicationPath = Application.dataPath.TrimEnd('/') + "/";
                _path = _contentUrl;
                if (_path.Substring(_path.Length - 1, 1) != "/" && _path.Substring(_path.Length - 1, 1) != "\\")
                {
                    _path = _path + "/";
                }
            }

            if (_themeName != "" && _unitName != "" && _letterVersion != "" && _editionNumber != "" && _lapNumber != "")
            {
                _initializedFromParameters = true;
            }
        }

        /// <summary>
        /// Mobile and Windows-player runs take content from the prelaunch URL with the default
        /// theme. They report that they were not initialized from parameters.
        /// </summary>
        private static void InitializeForMobileApp()
        {
            _themeName = Theme.DEFAULT_NAME;
            _path = ZalnonexLms.prelaunchUrl;
            _initializedFromParameters = false;
        }

        /// <summary>
        /// args[0] is the executable, so the fields start at index 1. A lone "_" marks an empty
        /// positional value.
        /// </summary>
        private static void InitializeFromPositionalArguments()
        {
            var args = System.Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; ++i)
                if (args[i] == "_")
                    args[i] = "";

            // A short argument list throws at the first missing index. The catch keeps the fields
            // assigned so far and leaves the flag false. With only a theme and unit given, those
            // two stay set and nothing else changes.
            try
            {
                _themeName = args[1].ToLower();
                _unitName = args[2].ToLower();
                _letterVersion = args[3].ToLower();
                _editionNumber = args[4].ToLower();
                _lapNumber = args[5].ToLower();
                _passcode = args[6];
                _xType = args[7].ToLower();

                // A soa of -1 or any positive number turns the jump on; 0 or another negative
                // number turns it off. A parse failure leaves TryParse's 0 in the field, so it is
                // put back to 1.
                if (int.TryParse(args[8], NumberStyles.Integer, CultureInfo.InvariantCulture,
                    out _jumpLocationSoaNumber))
                {
                    _hasJumpLocation = (_jumpLocationSoaNumber == -1) || (_jumpLocationSoaNumber > 0);
                }
                else
                {
                    _jumpLocationSoaNumber = 1;
                }

                // When no jump is active, the short-circuit skips parsing args[9], and the else
                // branch sets page 1. A parsed page below 1 is clamped to 1, so "0" or "-3" gives
                // page 1.
                if (_hasJumpLocation && int.TryParse(args[9], NumberStyles.Integer, CultureInfo.InvariantCulture,
                    out _jumpLocationPageNumber))
                {
                    if (_jumpLocationPageNumber < 1)
                    {
                        _jumpLocationPageNumber = 1;
                    }
                }
                else
                {
                    _jumpLocationPageNumber = 1;
                }

                // Branch and branch part fall back to -1 when the jump is off or the text is not
                // an integer.
                if (!_hasJumpLocation || !int.TryParse(args[10], NumberStyles.Integer, CultureInfo.InvariantCulture,
                    out _jumpLocationBranchNumber))
                {
                    _jumpLocationBranchNumber = -1;
                }

                if (!_hasJumpLocation || !int.TryParse(args[11], NumberStyles.Integer, CultureInfo.InvariantCulture,
                    out _jumpLocationBranchPartNumber))
                {
                    _jumpLocationBranchPartNumber = -1;
                }

                _initializedFromParameters = true;
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// The reset below runs only if at least one listed name is present. With no such name,
        /// positional values survive untouched. selfReviewQuestionNodeIndex is not in the list, so
        /// it alone does not trigger the reset.
        /// </summary>
        private static void InitializeFromNamedParameters()
        {
            var namedParameters = new[]
            {
                "theme", "unit", "version", "edition", "lap", "code", "xtype", "contentUrl", "soa", "page", "branch",
                "branchPart", "showArSkills", "showHardwareSkills", "showVirtualTrainerSkills"
            };

            foreach (var namedParameter in namedParameters)
            {
                if (HasArgument(namedParameter))
                {
                    // InitializeDefault also resets _path and _applicationPath to "./". Callers
                    // set those again after this method returns.
                    InitializeDefault();
                    break;
                }
            }

            if (HasArgument("theme"))
            {
                _themeName = GetArgument("theme").ToLower();
            }

            if (HasArgument("unit"))
            {
                _unitName = GetArgument("unit").ToLower();
            }

            if (HasArgument("version"))
            {
                _letterVersion = GetArgument("version").ToLower();
            }

            if (HasArgument("edition"))
            {
                _editionNumber = GetArgument("edition").ToLower();
            }

            if (HasArgument("lap"))
            {
                _lapNumber = GetArgument("lap").ToLower();
            }

            if (HasArgument("code"))
            {
                _passcode = GetArgument("code");
            }

            if (HasArgument("xtype"))
            {
                _xType = GetArgument("xtype").ToLower();
            }

            if (HasArgument("contentUrl"))
            {
                _contentUrl = GetArgument("contentUrl");
            }

            // Same rule as the positional soa: -1 or a positive value enables the jump, anything
            // else disables it, and unparsable text restores 1.
            if (HasArgument("soa"))
            {
                if (int.TryParse(GetArgument("soa"), NumberStyles.Integer, CultureInfo.InvariantCulture,
                    out _jumpLocationSoaNumber))
                {
                    _hasJumpLocation = (_jumpLocationSoaNumber == -1) || (_jumpLocationSoaNumber > 0);
                }
                else
                {
                    _jumpLocationSoaNumber = 1;
                }
            }

            // Page, branch, branch part and self-review index are read only when a jump is active,
            // so passing page without soa has no effect.
            if (_hasJumpLocation && HasArgument("page"))
            {
                if (int.TryParse(GetArgument("page"), NumberStyles.Integer, CultureInfo.InvariantCulture,
                    out _jumpLocationPageNumber))
                {
                    if (_jumpLocationPageNumber < 1)
                    {
                        _jumpLocationPageNumber = 1;
                    }
                }
                else
                {
                    _jumpLocationPageNumber = 1;
                }
            }

            if (_hasJumpLocation && HasArgument("branch"))
                if (!int.TryParse(GetArgument("branch"), NumberStyles.Integer, CultureInfo.InvariantCulture,
                        out _jumpLocationBranchNumber))
                    _jumpLocationBranchNumber = -1;

            if (_hasJumpLocation && HasArgument("branchPart"))
                if (!int.TryParse(GetArgument("branchPart"), NumberStyles.Integer, CultureInfo.InvariantCulture,
                        out _jumpLocationBranchPartNumber))
                    _jumpLocationBranchPartNumber = -1;
            // The self-review index is gated on the jump like the other fields. Parse failure
            // restores the -1 "none" value.
            if (_hasJumpLocation && HasArgument("selfReviewQuestionNodeIndex"))
                if (!int.TryParse(GetArgument("selfReviewQuestionNodeIndex"), NumberStyles.Integer, CultureInfo.InvariantCulture,
                    out _selfReviewQuestionNodeIndex))
                    _selfReviewQuestionNodeIndex = -1;

            if (HasArgument("showArSkills"))
            {
                // Only the text "true", in any case, enables AR skills. Any other present value,
                // such as "1" or "yes", disables them.
                _showArSkills = GetArgument("showArSkills").ToLower() == "true";
            }

            // The theme is usually non-empty after the defaults, so this test mostly depends on
            // the other four fields.
            if (_themeName != "" && _unitName != "" && _letterVersion != "" && _editionNumber != "" && _lapNumber != "")
            {
                _initializedFromParameters = true;
            }
        }

        private static string BuildCleanPath(string path)
        {
            if (path.StartsWith(@"\\"))
            {
                path = "file:///" + path;
            }

            if (path.Substring(path.Length - 1, 1) != "/" && path.Substring(path.Length - 1, 1) != "\\")
            {
                path = path + "/";
            }

            return path;
        }

        private static void FixPath()
        {
            _path = _path.Replace("file:///", "");
            _path = _path.Replace("file://", "");
            _path = _path.Replace("\\", "/");
            if (!_path.StartsWith("http://") && !_path.StartsWith("https://") && _path.StartsWith("//"))
            {
                _path = @"\\" + _path.Substring(2);
                _path = "file:///" + _path;
            }
            if (!_path.EndsWith("/"))
                _path += "/";
        }

        /// <summary>
        /// Appends fixed folder names to the content root. The theme folders also depend on
        /// _themeName, so this must run again whenever either changes. With _path "./" and theme
        /// "abc", themeGraphicsPath becomes "./themes/abc/graphics/".
        /// </summary>
        private static void InitializeSubDirectories()
        {
            _graphicsPath = _path + "graphics/";
            _graphics3dPath = _path + "graphics_3d/";
            _graphicsReferencePath = _path + "reference/";
            _graphicsAlternatePath = path + "graphics_alternate/";
            _sbsPath = _path + "sbs/";
            _soundsPath = _path + "sounds/";
            _xmlsPath = _path + "xmls/";
            _docsPath = _path + "docs/";
            _intPath = _path + "int/";
            _themePath = _path + "themes/" + _themeName + "/";
            _themeGraphicsPath = _themePath + "graphics/";
            _themeSoundsPath = _themePath + "sounds/";
        }

        /// <summary>
        /// Derived from the theme name, so it is recomputed after every theme change.
        /// </summary>
        private static void InitializeLanguageCode()
        {
            _languageCode = LocalizationUtilities.GetLanguageCodeFromThemeName(_themeName);
        }

        public static string themeName => _themeName;
        public static string unitName => _unitName;
        public static string letterVersion => _letterVersion;
        public static string editionNumber => _editionNumber;
        public static string lapNumber => _lapNumber;
        public static string passcode => _passcode;
        /// <summary>
        /// Passes if the license check accepts either the recorded application path or the current
        /// working directory together with the passcode.
        /// </summary>
        public static bool isExempt => Licensing.License.IsExempt(_applicationPath, _passcode) || Licensing.License.IsExempt(Path.GetFullPath("."), _passcode);
        /// <summary>
        /// Exempt if any one of four conditions holds: license exemption, the forced flag, or
        /// running from either recognised site.
        /// </summary>
        public static bool isExemptFromPoisonPill
        {
            get
            {
                if (isExempt) return true;
                if (_forceExemptFromPoisonPill) return true;
                if (isRunningFromDemoSite) return true;
                if (isRunningFromEarlyAccessSite) return true;
                
                return false;
            }
        }
        public static bool isRunningFromDemoSite => IsRunningFromPath(new string[]{"demo.learning.example", "demo.training.example"});
        public static bool isRunningFromEarlyAccessSite => IsRunningFromPath(new string[]{"https://test.lms.learning.example/_test/vendor/webgl/earlyaccess", "https://www.learning.example/_test/vendor/webgl/earlyaccess"});

        /// <summary>
        /// Case-insensitive substring match of each entry against both the application path and the
        /// current working directory. The first hit returns true.
        /// </summary>
        private static bool IsRunningFromPath(string[] pathsToCheck)
        {
            foreach (var pathToCheck in pathsToCheck)
            {
                if (_applicationPath.ToLower().Contains(pathToCheck.ToLower())) return true;
                if (Path.GetFullPath(".").ToLower().Contains(pathToCheck.ToLower())) return true;
            }

            return false;
        }

        /// <summary>
        /// This method was supposed to be set to true only if in-house staff are running on their own workstation.
        /// But the library has long been set up to function that way, so isRunningInHouse and isExempt always mean the same thing.
        /// That's silly so isExempt has been depricated.  Going forward, if expecting the student lockout, use .isExemptFromPoisonPill.
        /// If in-house staff are simply exempt from the lockout use .isExempt.
        /// </summary>
        public static bool isRunningInHouse => isExempt;

        public static string xType => _xType;
        public static string applicationPath => _applicationPath;
        public static string path => _path;
        public static string graphicsPath => _graphicsPath;
        public static string graphics3dPath => _graphics3dPath;
        public static string graphicsAlternatePath => _graphicsAlternatePath;
        public static string graphicsReferencePath => _graphicsReferencePath;
        public static string sbsPath => _sbsPath;
        public static string soundsPath => _soundsPath;
        public static string xmlsPath => _xmlsPath;
        public static string docsPath => _docsPath;
        public static string intPath => _intPath;
        public static string themeGraphicsPath => _themeGraphicsPath;
        public static string themeSoundsPath => _themeSoundsPath;

        public static string moduleName => MakeModuleName(unitName, letterVersion, lapNumber, editionNumber, xType);

        /// <summary>
        /// Returns "" when unit, version, lap and edition are all empty. Laps shorter than two
        /// characters are zero-padded, and the result is uppercased. Without xType, unit "abc",
        /// version "ax", edition "1" and lap "1" give "ABC-AX-E1-L01". With xType "x", leaving
        /// aside the language-code parts, the same values give "ABC-AX01X-E1". In that form the
        /// language code moves from the unit name to sit after the xType.
        /// </summary>
        public static string MakeModuleName(string unitName, string letterVersion, string lapNumber, string editionNumber, string xType)
        {
            if (unitName == "" && letterVersion == "" && lapNumber == "" && editionNumber == "") return "";

            string name;
            if (xType != "")
            {
                name = LocalizationUtilities.StripLanguageCodeFromFileName(unitName)
                    + "-" + letterVersion + (lapNumber.Length < 2 ? "0" + lapNumber : lapNumber)
                    + xType + LocalizationUtilities.GetLanguageCodeFromFileName(unitName) + "-E" + editionNumber;
            }
            else
            {
                name = unitName + "-" + letterVersion + "-E" + editionNumber
                    + "-L" + (lapNumber.Length < 2 ? "0" + lapNumber : lapNumber);
            }
            return name.ToUpper();
        }

        /// <summary>
        /// Uses the current location's fields with a different lap.
        /// </summary>
        public static string MakeModuleName(int lapNumber)
        {
            return MakeModuleName(unitName, letterVersion, lapNumber.ToString(), editionNumber, xType);
        }

        public static string MakeModuleName(ILocationProvider locationProvider)
        {
            return MakeModuleName(locationProvider.selectedUnitName, locationProvider.selectedLetterVersion,
                locationProvider.selectedLapNumber, locationProvider.selectedEditionNumber, locationProvider.selectedXtype);
        }

        /// <summary>
        /// Fixes the lap field at "00". With xType, the language code is removed only where it
        /// follows a space in the unit name. This differs from the stripping helper used in
        /// MakeModuleName. There is no all-empty shortcut, so empty input without xType gives
        /// "--E".
        /// </summary>
        public static string MakeModuleNameWithoutLapNumber(string unitName, string letterVersion, string editionNumber, string xType)
        {
            string name;
            if (xType != "")
            {
                var languageCodeFromFileName = LocalizationUtilities.GetLanguageCodeFromFileName(unitName);
                name = unitName.Replace(" " + languageCodeFromFileName, "")
                    + "-" + letterVersion + "00"
                    + xType + languageCodeFromFileName + "-E" + editionNumber;
            }
            else
            {
                name = unitName + "-" + letterVersion + "-E" + editionNumber;
            }
            return name.ToUpper();
        }

        /// <summary>
        /// Plain concatenation without changing case. "abc", "ax" and "1" give "abcaxlap1toc.xml".
        /// </summary>
        public static string MakeModuleFileName(string unitName, string letterVersion, string lapNumber)
        {
            return unitName + letterVersion + "lap" + lapNumber + "toc.xml";
        }

        /// <summary>
        /// Lowercases the whole name. "abc", "ax", lap 1, type "Skill" and soa 3 give
        /// "abcaxlap1skl3.xml".
        /// </summary>
        public static string MakeSoaFileName(string unitName, string letterVersion, int lapNumber, string type, int soaNumber)
        {
            return (unitName + letterVersion + "lap" + lapNumber + GetAbbreviatedSoaType(type) + soaNumber + ".xml").ToLower();
        }

        /// <summary>
        /// Known long forms map to short codes, and "sr2" also maps to "sr". Any other type passes
        /// through lowercased.
        /// </summary>
        public static string GetAbbreviatedSoaType(string soaType)
        {
            soaType = soaType.ToLower();

            if (soaType == "objective") soaType = "obj";
            else if (soaType == "skill") soaType = "skl";
            else if (soaType == "activity") soaType = "act";
            else if (soaType == "self-review") soaType = "sr";
            else if (soaType == "self_review") soaType = "sr";
            else if (soaType == "sr2") soaType = "sr";

            return soaType.ToLower();
        }

        public static string moduleNameWithoutLapNumber => MakeModuleNameWithoutLapNumber(unitName, letterVersion, editionNumber, xType);

        /// <summary>
        /// Lowercase, with no separators. "abc", "ax", "x" and edition "1" give "abcaxxe1".
        /// </summary>
        public static string moduleNameForMastersDirectory => (unitName + letterVersion + xType + "e" + editionNumber).ToLower();

        /// <summary>
        /// Note that this title is not quite correct.  The MX unit stays the same throughout the nX --> mX, vX --> wX progression.
        /// But... since this property was only used to change the syllabus from MX to NX within file, this still works.
        /// Because of the legacy pdf test even that no longer applies.
        /// </summary>
        public static string unitNumber => unitName
            .ReplaceRegex("^vt", "")
            .ReplaceRegex("^(mxhi|mx|m)", "")
            .ReplaceRegex("^(nx|n)", "")
            .ReplaceRegex("^p", "")
            .ReplaceRegex("^w", "")
            .ReplaceRegex("^v", "")
            .ReplaceRegex("^y", "");
            
        /// <summary>
        /// Recomputed by InitializeLanguageCode after each initialization.
        /// </summary>
        public static string languageCode => _languageCode;

        public static bool initializedFromParameters => _initializedFromParameters;

        public static void ClearCompletedLocations()
        {
            _completedLocations.Clear();
        }

        /// <summary>
        /// Duplicates are skipped, so marking the same node twice keeps one entry.
        /// </summary>
        public static void MarkAsCompleted(XmlNode xml)
        {
            var locationKey = GetLocationCode(xml);

            if (!_completedLocations.Contains(locationKey))
            {
                _completedLocations.Add(locationKey);
            }
        }

        public static bool HasBeenCompleted(XmlNode xml)
        {
            var locationKey = GetLocationCode(xml);
            return _completedLocations.Contains(locationKey);
        }

        /// <summary>
        /// The key joins the node's indexed path with a hash of its document header. The same
        /// position in two documents with different headers gives different keys. All null nodes
        /// share the single key "null".
        /// </summary>
        private static string GetLocationCode(XmlNode xml)
        {
            if (xml == null)
                return "null";

            return GetIndexedXpath(xml) + "XML_HASH(" + GetSoaRootHashCode(xml) + ")";
        }

        /// <summary>
        /// Walks from the node up through each ParentNode and prepends "name(index)/" at each step.
        /// The final string therefore reads from the top ancestor down to the node itself.
        /// </summary>
        private static string GetIndexedXpath(XmlNode instance)
        {
            string result = "";

            while (instance != null)
            {
                result = instance.LocalName + "(" + instance.NodeIndex() + ")/" + result;
                instance = instance.ParentNode;
            }

            return result;
        }

        /// <summary>
        /// Hashes the root's header type, header title and child count together. Two documents that
        /// match on all three give the same value. Returns "" when no document root is found.
        /// </summary>
        private static string GetSoaRootHashCode(XmlNode instance)
        {
            string result = "";

            if (instance != null && instance.DocumentRoot() != null)
            {
                XmlNode root = instance.DocumentRoot();

                result = root.GetString("header/type") + "_" + root.GetString("header/title") + "_" + root.ChildNodes.Count;
                result = result.GetHashCode().ToString();
            }

            return result;
        }

        /// <summary>
        /// Does not touch the self-review index; that has its own clear method.
        /// </summary>
        public static void ClearJumpLocation()
        {
            _hasJumpLocation = false;
            _jumpLocationSoaNumber = 1;
            _jumpLocationPageNumber = 1;
            _jumpLocationBranchNumber = -1;
            _jumpLocationBranchPartNumber = -1;
        }

        /// <summary>
        /// Marks the jump as present whatever values are passed, including page 0 or soa 0. Unlike
        /// the argument parsers, it applies no range checks.
        /// </summary>
        private static void SetJumpLocation(int jumpLocationSoaNumber, int jumpLocationPageNumber,
            int jumpLocationBranchNumber = -1, int jumpLocationBranchPartNumber = -1)
        {
            _hasJumpLocation = true;
            _jumpLocationSoaNumber = jumpLocationSoaNumber;
            _jumpLocationPageNumber = jumpLocationPageNumber;
            _jumpLocationBranchNumber = jumpLocationBranchNumber;
            _jumpLocationBranchPartNumber = jumpLocationBranchPartNumber;
        }

        public static bool hasJumpLocation => _hasJumpLocation;
        public static int jumpLocationSoaNumber => _jumpLocationSoaNumber;
        public static int jumpLocationPageNumber => _jumpLocationPageNumber;
        public static int jumpLocationBranchNumber => _jumpLocationBranchNumber;
        public static int jumpLocationBranchPartNumber => _jumpLocationBranchPartNumber;

        public static void ClearSelfReviewQuestionNodeIndex()
        {
            _selfReviewQuestionNodeIndex = -1;
        }

        public static void SetSelfReviewQuestionNodeIndex(int selfReviewQuestionNodeIndex)
        {
            _selfReviewQuestionNodeIndex = selfReviewQuestionNodeIndex;
        }

        /// <summary>
        /// -1 is the "not set" value, so any other number, including negative ones, counts as set.
        /// </summary>
        public static bool hasSelfReviewQuestionNodeIndex => _selfReviewQuestionNodeIndex != -1;
        public static int selfReviewQuestionNodeIndex => _selfReviewQuestionNodeIndex;
        public static bool showArSkills => _showArSkills;

        #region For locating PDF materials.
        /// <summary>
        /// A non-empty "file" child wins and is returned unchanged. Otherwise a combined name is
        /// built for the given lap, or for the current lap when lap is -1. A non-empty type
        /// attribute is then inserted before the extension. Unit "abc", version "ax", edition "1",
        /// lap 1 and type "t" give "abc_ax_e1_l01_combinedt.pdf".
        /// </summary>
        public static string MakeCombinedPdfFileName(XmlNode procedures, int lapNumber = -1)
        {
            var pdfFileName = procedures.GetString("file");
            if (pdfFileName == "")
            {
                if (lapNumber != -1)
                {
                    pdfFileName = MakeCombinedPdfFileNameInternal(lapNumber);
                }
                else
                {
                    pdfFileName = MakeCombinedPdfFileNameInternal(Location.lapNumber.ToInt());  
                }
                
                if (pdfFileName != "")
                {
                    var typeIndicator = procedures.GetString("@type");
                    if (typeIndicator != "")
                    {
                        pdfFileName =
                            Path.GetFileNameWithoutExtension(pdfFileName) +
                            typeIndicator +
                            Path.GetExtension(pdfFileName);
                    }
                }
            }

            return pdfFileName;
        }

        /// <summary>
        /// A lap of -1 means the current location's lap.
        /// </summary>
        public static string MakePdfFileName(XmlNode branch, string soaTypeAndCounter, int lapNumber = -1)
        {
            if (lapNumber != -1)
            {
                return MakePdfFileNameInternal(branch, soaTypeAndCounter, lapNumber);
            }

            return MakePdfFileNameInternal(branch, soaTypeAndCounter, lapNumber: Location.lapNumber.ToInt());  
        }

        private static string MakeCombinedPdfFileNameInternal(int lapNumber)
        {
            return MakePdfFileNameInternal(unitName, letterVersion, lapNumber.ToString(), editionNumber, xType, true, "", -1);
        }

        public static string MakeCombinedPdfFileName(string unitName, string letterVersion, string lapNumber, string editionNumber, string xType)
        {
            return MakePdfFileNameInternal(unitName, letterVersion, lapNumber, editionNumber, xType, true, "", -1);
        }

        /// <summary>
        /// Fills in unit, version, edition and xType from the current location.
        /// </summary>
        private static string MakePdfFileNameInternal(XmlNode branch, string soaTypeAndCounter, int lapNumber)
        {
            branch.ThrowIfNull();
            return MakePdfFileName(branch, unitName, letterVersion, lapNumber.ToString(), editionNumber, xType, soaTypeAndCounter);
        }

        /// <summary>
        /// A branch may carry either an sbs or an interaction, but not both. An explicit file from
        /// the matching element is used as-is only when its extension is exactly ".pdf", so ".PDF"
        /// falls through to a generated name. Generated names for interaction branches get "_vt"
        /// before the extension.
        /// </summary>
        [SuppressMessage("ReSharper", "OptionalParameterHierarchyMismatch")]
        public static string MakePdfFileName(XmlNode branch, string unitName, string letterVersion, string lapNumber, string editionNumber, string xType, string soaTypeAndCounter)
        {
            branch.ThrowIfNull();
            var isSbs = IsSbs(branch);
            var isVt = IsVt(branch);
            if (isVt && isSbs)
            {
                throw new System.InvalidOperationException(
                    "Branch tag contains both an <sbs> and <interaction>; only one should be present.");
            }

            string pdfFileName;
            var sbsFile = branch.GetString("content[1]/sbs[1]/file[1]");
            var interactionFile = branch.GetString("content[1]/interaction[1]/pdf[1]");

            if (isSbs && sbsFile != "" && Path.GetExtension(sbsFile) == ".pdf")
            {
                pdfFileName = sbsFile;
            }
            else if (isVt && interactionFile != "" && Path.GetExtension(interactionFile) == ".pdf")
            {
                pdfFileName = interactionFile;
            }
            else
            {
                pdfFileName = MakePdfFileNameInternal(unitName, letterVersion, lapNumber, editionNumber, xType, false, soaTypeAndCounter, GetPdfNumber(branch));
                if (!isSbs)
                {
                    if (isVt)
                    {
                        pdfFileName = pdfFileName.Replace(".pdf", "_vt.pdf");
                    }
                }
            } 

            return pdfFileName;
        }

        /// <summary>
        /// Starts from the lowercased module name. It drops one leading series letter (m, n, p, vt,
        /// v or w, y), prefixes "b" when there is an xType, and turns dashes into underscores. A
        /// combined name appends "_combined". Otherwise it appends the first letter of
        /// soaTypeAndCounter and that argument's digits, zero-padded only when there is exactly one
        /// digit. A pdfNumber above 1 adds a letter, where 2 is "b" and 3 is "c". So "Skill 3" with
        /// pdfNumber 2 gives "abc_ax_e1_l01_s03b.pdf".
        /// </summary>
        private static string MakePdfFileNameInternal(string unitName, string letterVersion, string lapNumber, string editionNumber, string xType, bool createCombinedPdfName, string soaTypeAndCounter, int pdfNumber)
        {
            var moduleName = MakeModuleName(unitName, letterVersion, lapNumber, editionNumber, xType).ToLower();
            moduleName = moduleName.ReplaceRegex(@"^(m|n|p|vt|v|w|y)", "");
            if (xType != "")
            {
                moduleName = "b" + moduleName;
            }
            moduleName = moduleName.ReplaceRegex("-", "_");

            var pdfFileNameInternal = moduleName + "_";
            if (createCombinedPdfName)
            {
                pdfFileNameInternal = pdfFileNameInternal + "combined";
            }
            else
            {
                string soaNumber = "";
                if (soaTypeAndCounter != "")
                {
                    pdfFileNameInternal += soaTypeAndCounter.ToLower().Substring(0, 1);
                    soaNumber = soaTypeAndCounter;
                }

                soaNumber = soaNumber.ReplaceRegex(@"[^\d]", "");
                pdfFileNameInternal += soaNumber.Length == 1 ? "0" + soaNumber : soaNumber;

                if (pdfNumber > 1)
                {
                    pdfFileNameInternal += (char) (96 + pdfNumber);
                }
            }

            pdfFileNameInternal += ".pdf";
            return pdfFileNameInternal;
        }

        /// <summary>
        /// Returns a 1-based position counting only earlier sibling "branch" nodes of the same
        /// kind. If the first earlier sibling has an sbs and the second does not, an sbs branch in
        /// third place gets 2. A branch with neither kind always gets 1.
        /// </summary>
        private static int GetPdfNumber(XmlNode branch)
        {
            branch.ThrowIfNull();
            var isSbs = IsSbs(branch);
            var isVt = IsVt(branch);
            if (isVt && isSbs)
            {
                throw new System.InvalidOperationException(
                    "Branch tag contains both an <sbs> and <interaction>; only one should be present.");
            }

            var result = 1;

            foreach (XmlNode node in branch.ParentNode.SelectNodes("branch"))
            {
                if (node == branch)
                {
                    return result;
                }

                if (isSbs && node.NodeExists("content[1]/sbs"))
                {
                    result++;
                }
                else if (isVt && node.NodeExists("content[1]/interaction"))
                {
                    result++;
                }
            }

            return result;
        }

        private static bool IsSbs(XmlNode branch)
        {
            return branch != null && branch.NodeExists("content[1]/sbs");
        }

        private static bool IsVt(XmlNode branch)
        {
            return branch != null && branch.NodeExists("content[1]/interaction");
        }
        #endregion // For locating PDF materials.

        private static void ShowProperties(bool verbose)
        {
        }

        #region Arguments
        /// <summary>
        /// A present name with an empty value still counts, because only null means absent.
        /// </summary>
        public static bool HasArgument(string name)
        {
            return GetArgument(name) != null;
        }

        /// <summary>
        /// A leading dash on the name is removed. The command line is then searched for "-name"
        /// followed by a value, and the URL query is searched next. Matching is case-sensitive, and
        /// the command line wins when both have the name. For "-unit abc" on the command line, both
        /// GetArgument("unit") and GetArgument("-unit") return "abc".
        /// </summary>
        public static string GetArgument(string name)
        {
            string GetCommandLineArg(string c)
            {
                string[] _commandLineArgs = System.Environment.GetCommandLineArgs();
                for (int i = 0; i < _commandLineArgs.Length; i++)
                {
                    // A flag given as the last argument has no value after it, so it counts as
                    // absent.
                    if (_commandLineArgs[i] == c && _commandLineArgs.Length > i + 1)
                    {
                        return _commandLineArgs[i + 1];
                    }
                }
                return null;
            }

            string GetUrlParameter(string i)
            {
                // Only the text between the first and second "?" is searched. Pairs with no "="
                // are skipped, and anything after a second "=" in a pair is lost. For
                // "?unit=abc&lap=2", asking for "lap" returns "2".
                string[] array = Application.absoluteURL.Unescape().Split('?');
                if (array.Length > 1)
                {
                    string[] array2 = array[1].Split('&');
                    foreach (string text in array2)
                    {
                        string[] array3 = text.Split('=');
                        if (array3.Length <= 1)
                        {
                            continue;
                        }
                        string text2 = array3[0].Unescape();
                        string value = array3[1].Unescape();
                        if (text2 == i)
                        {
                            return value;
                        }
                    }
                }
                return null;
            }

            string arg = null;
            name = name.ReplaceRegex(@"^\-", "");

            if ((arg = GetCommandLineArg("-" + name)) != null) return arg;
            if ((arg = GetUrlParameter(name)) != null) return arg;

            return arg;
        }
        #endregion // Arguments
        #endregion // Class Members
    }
}
