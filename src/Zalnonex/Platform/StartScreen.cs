/*
 * Builds a start menu in which the user picks a unit, a version, a LAP and a theme from combo
 * boxes, then raises OnLapSelected so other code can read the chosen values through the public
 * getters. Start lays out the controls, loads the default theme and its fonts, then either resumes
 * from a stored bookmark or loads _units.xml to fill the unit list. Choosing a unit loads that
 * unit's own XML file (kept in _unitToc), and the version, LAP and theme lists are filled from it
 * in a cascade, each step resetting the lists below it and updating the launch button. Typed keys
 * build a filter that narrows the unit list by exact or fuzzy match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Xml;

using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.ButtonGroups;
using Zalnonex.Platform.UserInterface.ButtonGroups.Configurations;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.UserInterface.Keyboards;
using Zalnonex.Platform.UserInterface.Sliders;
using Zalnonex.Platform.UserInterface.Windows;
using Zalnonex.Platform.UserInterface.Windows.Templates;
using Zalnonex.Platform.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Video;
using UnityEngine.UI;
using TMPro;

namespace Zalnonex.Platform
{
public class StartScreen : MonoBehaviour, ILocationProvider
{
	private const string UNIT_COMBO_BOX_PROMPT = "Type to filter";
	private const string VERSION_COMBO_BOX_PROMPT = "Select a Version";
	private const string LAP_COMBO_BOX_PROMPT = "Select a LAP";
	private const string THEME_COMBO_BOX_PROMPT = "Select a Theme";
	/// <summary>
	/// Used by MakeComboBox to turn a top-edge y into the centre y that the combo box receives.
	/// </summary>
	private const int COMBO_BOX_HEIGHT = 60;

	/// <summary>
	/// Orders unit names by the number in them first, then by the text before that number, so "c3"
	/// sorts before "ab12" because 3 &lt; 12.
	/// </summary>
	private class UnitSorter: IComparer<string>
	{
		/// <summary>
		/// Compares the first run of digits as integers, then the prefixes; the suffix step always
		/// compares two empty strings, so names equal in number and prefix compare as equal. A
		/// digit run too large for an int makes int.Parse throw.
		/// </summary>
		public int Compare(string a, string b)
		{
			string grouppingA = GetPrefix(a);
			string numberA = GetNumber(a);
			string suffixA = GetSuffix(a);

			string grouppingB = GetPrefix(b);
			string numberB = GetNumber(b);
			string suffixB = GetSuffix(b);

			int result = int.Parse(numberA, CultureInfo.InvariantCulture).CompareTo(int.Parse(numberB, CultureInfo.InvariantCulture));
			if(result == 0)
			{
				result = grouppingA.CompareTo(grouppingB);
				if(result == 0)
				{
					return suffixA.CompareTo(suffixB);
				}
				else
				{
					return result;
				}
			}
			else
			{
				return result;
			}
		}

		/// <summary>
		/// Collects every character before the first digit; a name with no digit returns the whole
		/// name, e.g. "ab12x" gives "ab".
		/// </summary>
		private string GetPrefix(string s)
		{
			string result = "";
			for(int i = 0; i < s.Length; i++)
			{
				string c = s.CharAt(i);
				if(c.IsMatchRegex("[\\d]"))
				{
					break;
				}
				else
				{
					result += c;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the first contiguous run of digits and stops at the next non-digit, e.g.
		/// "ab12x3" gives "12"; a name with no digits yields "0" so int.Parse in Compare still
		/// succeeds.
		/// </summary>
		private string GetNumber(string s)
		{
			string result = "";
			bool foundNumberPart = false;
			for(int i = 0; i < s.Length; i++)
			{
				string c = s.CharAt(i);
				if(c.IsMatchRegex("[\\d]"))
				{
					foundNumberPart = true;
					result += c;
				}
				else
				{
					if(foundNumberPart)
					{
						break;
					}
				}
			}

			if(result == "")
			{
				result = "0";
			}

			return result;
		}

		private string GetSuffix(string s)
		{
			return "";
		}
	}

	private Platform.Theming.Theme _theme;
	private ComboBox _unitComboBox;
	private ComboBox _versionComboBox;
	private ComboBox _lapComboBox;
	private ComboBox _themeComboBox;
	private ButtonBase _launchButton;
	private GameObject _srgInfoIconContainer;
	private TextFieldBase _unitTitle;
	private TextFieldBase _unitSubtitle;
	private TextFieldBase _modelNumber;

	/// <summary>
	/// Unit file names, sorted, rebuilt by PopulateUnits; the keyboard filter searches this list.
	/// </summary>
	private List<string> _units;
	private List<string> _versions;
	private List<string> _laps;
	/// <summary>
	/// Root of the loaded _units.xml, or null when it has not loaded or failed to load.
	/// </summary>
	private XmlNode _unitsList;
	/// <summary>
	/// The XML of the currently selected unit; the version, LAP, theme, SRG and title code all read
	/// from it.
	/// </summary>
	private XmlNode _unitToc;
	/// <summary>
	/// Characters typed by the user to narrow the unit list; empty means no filter.
	/// </summary>
	private string _unitListFilter = "";
	/// <summary>
	/// The _selected fields are only filled when Launch is clicked or a bookmark is resumed, and
	/// SetUnitToc clears them to empty strings.
	/// </summary>
	private string _selectedUnitName;
	private string _selectedLetterVersion;
	private string _selectedEditionNumber;
	private string _selectedXtype;
	private string _selectedLapNumber;
	private string _selectedThemeName;
	/// <summary>
	/// The jump fields and _passcode are only set from a resumed bookmark.
	/// </summary>
	private string _jumpSoaNumber;
	private string _jumpPageNumber;
	private string _jumpBranchNumber;
	private string _jumpBranchPartNumber;
	private string _contentUrl;
	private string _passcode = "";

	#region OnLapSelected
	private event Action<StartScreen> _onLapSelected;
	/// <summary>
	/// Forwards subscriptions to the private event, which DispatchLapSelected raises with this
	/// screen as the argument.
	/// </summary>
	public event Action<StartScreen> OnLapSelected
	{
		add
		{
			_onLapSelected += value;
		}
		remove
		{
			_onLapSelected -= value;
		}
	}
	#endregion

	/// <summary>
	/// Registers for key presses at normal priority so typing drives the unit filter.
	/// </summary>
	void Awake()
	{
		Keyable keyable = this.gameObject.AddComponent<Keyable>();
		keyable.priority = InputEventPriority.NORMAL;
		keyable.OnKeyDown += OnKeyableKeyDown;
	}

	/// <summary>
	/// The controls must exist before the theme finishes loading, because the bookmark and
	/// unit-list paths started from the callback fill these combo boxes.
	/// </summary>
	void Start()
	{
		MakeObjects();

		LoadThemeAndFontAsset(
			this,
			Theme.DEFAULT_NAME,
			() => { CheckForBookmark(); }
		);
	}

	/// <summary>
	/// Empties the unit list first, then loads _units.xml, whose completion handler fills it again.
	/// </summary>
	private void AddNavButtons()
	{
		PopulateUnits(null, null);

		LoadUnitsListXmlFile();
	}

	/// <summary>
	/// Runs onCompleteCallback once the named theme and its fonts are ready. A null, empty or
	/// already-loaded name calls the callback at once without loading anything.
	/// </summary>
	private void LoadThemeAndFontAsset(MonoBehaviour coroutineTarget, string themeName, System.Action onCompleteCallback)
	{
		if(themeName == null || themeName == "" || themeName == Theme.Instance.themeName)
		{
			_theme = Theme.Instance;
			if(onCompleteCallback != null)
			{
				onCompleteCallback();
			}
			return;
		}

		// Any theme or font load still in progress is cancelled before a new one starts on the
		// shared instances.
		Theme.Instance.CancelInitialization();
		FontAssets.Instance.CancelInitialization();

		_theme = Theme.Instance;
		// The local handlers below capture coroutineTarget and onCompleteCallback; each one
		// removes itself so it fires at most once.
		_theme.OnThemeLoadComplete += HandleThemeLoadComplete;
		_theme.OnThemeLoadError += HandleThemeLoadError;

		_theme.Initialize(coroutineTarget, themeName);

		// Theme loaded: the fonts are loaded next from the folder given by the theme, and only
		// their completion calls the callback.
		void HandleThemeLoadComplete(Theme target)
		{
			target.OnThemeLoadComplete -= HandleThemeLoadComplete;
			target.OnThemeLoadError -= HandleThemeLoadError;

			FontAssets fontAssets = FontAssets.Instance;
			fontAssets.OnFontAssetsLoadComplete += HandleFontAssetsLoadComplete;

			fontAssets.Initialize(coroutineTarget, target.fontsPath);
		}

		// On a theme error an error window is shown and the callback is never called, so neither
		// the bookmark check nor the unit list runs.
		void HandleThemeLoadError(Theme target)
		{
			target.OnThemeLoadComplete -= HandleThemeLoadComplete;
			target.OnThemeLoadError -= HandleThemeLoadError;

			ReportError("Theme Error", "Theme \"" + Theme.DEFAULT_NAME + "\" failed to load");
		}

		// Applies the loaded font everywhere, then sets up click sounds and cursors from the theme
		// XML before handing control back.
		void HandleFontAssetsLoadComplete(FontAssets target2)
		{
			target2.OnFontAssetsLoadComplete -= HandleFontAssetsLoadComplete;

			if(target2.fontAsset != null)
			{
				FontAssets.AssignToTypeStaticFontAssetProperties(target2.fontAsset);
				AssignFontAssetToAllTextMeshProComponents(target2.fontAsset);
			}
			else
			{
				UnityEngine.Debug.LogError("Font asset null.");
			}

			ClickableSound.Initialize(_theme.xml);
			CursorBase.Initialize(_theme.xml, _theme.graphicsPath);

			if (onCompleteCallback != null)
			{
				onCompleteCallback();
			}
		}
	}

	/// <summary>
	/// Replaces the font on every TextMeshProUGUI under the main object; this overload of
	/// GetComponentsInChildren skips inactive objects.
	/// </summary>
	internal static void AssignFontAssetToAllTextMeshProComponents(TMP_FontAsset fontAsset)
	{
		TextMeshProUGUI[] textMeshProComponents = Main.Instance.gameObject.GetComponentsInChildren<TextMeshProUGUI>();
		foreach(TextMeshProUGUI component in textMeshProComponents)
		{
			component.font = fontAsset;
		}
	}

	/// <summary>
	/// Set-only flag read once by CheckForBookmark, which resets it, so one restart skips the
	/// bookmark prompt a single time.
	/// </summary>
	private static bool _restarting = false;
	public static bool restarting
	{
		set
		{
			_restarting = value;
		}
	}

	/// <summary>
	/// Chooses how the screen starts: after a restart the normal menu is shown; otherwise a stored
	/// bookmark is offered, and declining it, an unreadable bookmark or no bookmark all fall back
	/// to the normal menu.
	/// </summary>
	private void CheckForBookmark()
	{
		if(_restarting == true)
		{
			_restarting = false;
			AddNavButtons();
		}
		else if(BookmarkUtilities.hasBookmark)
		{
			BookmarkUtilities.Bookmark bookmark = BookmarkUtilities.LoadBookmark();
			if(bookmark != null)
			{
				BookmarkUtilities.ShowContinueConfirmationWindow(
					this.gameObject,
					_theme.xml,
					bookmark,
					(OkCancelWindow targetWindow) => {
						// The bookmark is read again and cleared before use, so it is removed
						// whether or not it turns out to be usable.
						BookmarkUtilities.Bookmark b = BookmarkUtilities.LoadBookmark();
						BookmarkUtilities.ClearBookmark();

						// A valid bookmark skips the menus: its values become the selection and
						// OnLapSelected is raised straight away.
						if(b != null && b.isValidForNonMobile)
						{
							_selectedThemeName = b.selectedThemeName;
							_selectedUnitName = b.selectedUnitName;
							_selectedLetterVersion = b.selectedLetterVersion;
							_selectedEditionNumber = b.selectedEditionNumber;
							_selectedLapNumber = b.selectedLapNumber;
							_selectedXtype = b.selectedXtype;
							_passcode = b.passcode;
							_contentUrl = "";
							_jumpSoaNumber   = b.jumpSoaNumber;
							_jumpPageNumber   = b.jumpPageNumber;
							_jumpBranchNumber = b.jumpBranchNumber;
							_jumpBranchPartNumber = b.jumpBranchPartNumber;
							DispatchLapSelected();
						}
						else
						{
							AddNavButtons();
						}
					},
					(OkCancelWindow targetWindow) => {
						// Cancel shows the menu but leaves the stored bookmark in place.
						AddNavButtons();
					}
				);
			}
			else
			{
				AddNavButtons();
			}
		}
		else
		{
			AddNavButtons();
		}
	}

	/// <summary>
	/// Turns key presses into edits of _unitListFilter and refreshes the unit list. Nothing happens
	/// until MakeObjects has created the unit box.
	/// </summary>
	private void OnKeyableKeyDown(Keyable target)
	{
		if(_unitComboBox == null)
		{
			return;
		}

		UnityEngine.Event e = target.currentEvent;
		
		// Kept so a change can be detected after the branches below; e.g. filter "ab" plus
		// Backspace becomes "a".
		string oldUnitListFilter = _unitListFilter;
		bool handleEvent = true;

		if(e.keyCode == KeyCode.Backspace)
		{
			if(_unitListFilter.Length > 0)
			{
				_unitListFilter = _unitListFilter.Substring(0, _unitListFilter.Length - 1);
			}
			else
			{
				_unitListFilter = "";
			}
		}
		else if(e.keyCode == KeyCode.Delete)
		{
			_unitListFilter = "";
		}
		else if(
			e.alt
			||
			e.control
			||
			(
				(
					e.shift
				) && 
				(
					e.alt
					||
					e.control
				)
			)
		)
		{
			// Any key combined with Alt or Control is left for other handlers.
			handleEvent = false;
		}
		else if(
			(e.character >= 'a' && e.character <= 'z')
			||
			(e.character >= 'A' && e.character <= 'Z')
			||
			(e.character >= '0' && e.character <= '9')
			||
			e.character == '_'
			||
			e.character == '.'
		)
		{
			// Only letters, digits, underscore and period extend the filter; any other key is not
			// handled here.
			_unitListFilter = _unitListFilter + e.character.ToString();
		}
		else
		{
			handleEvent = false;
		}

		if(
			(oldUnitListFilter != _unitListFilter)
			||
			handleEvent
		)
		{
			// With an empty filter the prompt returns to its default text; otherwise the prompt
			// shows what has been typed.
			if(_unitListFilter == "")
			{
				PopulateUnits(_unitListFilter, null);
				_unitComboBox.prompt = UNIT_COMBO_BOX_PROMPT;
			}
			else
			{
				PopulateUnits(_unitListFilter, null);
				_unitComboBox.prompt = _unitListFilter;
			}

			// The list opens only when there is a choice to make; a single match is selected by
			// PopulateUnits instead.
			if(_unitComboBox.options.Count > 1)
			{
				_unitComboBox.Show();
			}
			else
			{
				_unitComboBox.Hide();
			}

			// Handled keys go no further, so other listeners do not also react to them.
			target.StopPropagation();
		}
	}

	/// <summary>
	/// Builds the full-screen background, the three title text fields, the four combo boxes and the
	/// launch button, all as children of this object.
	/// </summary>
	private void MakeObjects()
	{
		RectTransform rectTransform = this.gameObject.AddComponent<RectTransform>();
		rectTransform.anchorMin = new Vector2(0f, 0f);
		rectTransform.anchorMax = new Vector2(1f, 1f);
		rectTransform.pivot = new Vector2(0.5f, 0.5f);
		rectTransform.offsetMin = new Vector2(0f, 0f);
		rectTransform.offsetMax = new Vector2(0f, 0f);
		rectTransform.sizeDelta = new Vector2(0f, 0f);

		// The background colour is parsed from a hex string by the ToColor extension.
		RawImage graphic = this.gameObject.AddComponent<RawImage>();
		graphic.color = "0xCCCCCC".ToColor();

		_units = new List<string>();
		_versions = new List<string>();
		_laps = new List<string>();

		// Layout values are measured from the top-left of the layout space; MakeTextField and
		// MakeComboBox convert them to centre-anchored positions.
		float widthComboBoxUnits = 450.0f;
		float y1 = 100.0f;
		float y2 = 30.0f;
		float y3 = 130.0f + 16.0f;
		float y4 = y3 + 30.0f;
		float pad = 40.0f;

		_unitTitle = MakeTextField(pad, y3, "");
		_unitSubtitle = MakeTextField(60.0f, y4, "");
		_modelNumber = MakeTextField(480.0f, y2, "", true);

		// The boxes sit in one row with 40 gaps: unit at x 40 (width 450), version at 530 (300),
		// LAP at 870 (600).
		_unitComboBox = MakeComboBox(pad, y1, widthComboBoxUnits, UNIT_COMBO_BOX_PROMPT, OnUnitValueChanged);
		_versionComboBox = MakeComboBox(widthComboBoxUnits + pad + pad, y1, 300.0f, VERSION_COMBO_BOX_PROMPT, OnVersionValueChanged);
		_lapComboBox = MakeComboBox(widthComboBoxUnits + pad + pad + 300.0f + pad, y1, 600.0f, LAP_COMBO_BOX_PROMPT, OnLapValueChanged);
		// The theme box is placed so its right edge lines up with the LAP box: 870 + 600 - 320 =
		// 1150, and 80 lower at y 180.
		_themeComboBox = MakeComboBox(widthComboBoxUnits + pad + pad + 300.0f + pad + 600.0f - 320.0f, y1 + 60.0f + 20.0f, 320.0f, THEME_COMBO_BOX_PROMPT, OnThemeValueChanged);

		GameObject launchButtonGameObject = new GameObject();
		launchButtonGameObject.transform.SetParent(this.gameObject.transform, false);
		// The launch button is described in XML; its anchored y is 570 - 100 = 470 from the
		// centre.
		XmlNode launchButtonConfig = XmlNodeExtensions.Create(
			"<forward>" +
				"<type>arrow</type>" +
				"<direction>right</direction>" +
				"<rect_transform>" +
					"<anchor_min>" +
						"<x>0.5</x>" +
						"<y>0.5</y>" +
					"</anchor_min>" +
					"<anchor_max>" +
						"<x>0.5</x>" +
						"<y>0.5</y>" +
					"</anchor_max>" +
					"<anchored_position>" +
						"<x>740</x>" +
						"<y>" + (570.0f - y1).ToString() + "</y>" +
					"</anchored_position>" +
					"<pivot>" +
						"<x>0.5</x>" +
						"<y>0.5</y>" +
					"</pivot>" +
					"<width>40</width>" +
					"<height>40</height>" +
				"</rect_transform>" +
				"<loc_x>0</loc_x>" +
				"<loc_y>0</loc_y>" +
				"<width>40</width>" +
				"<height>40</height>" +
				"<states>" +
					"<default>0x00DD00</default>" +
					"<hovered>0x00FF00</hovered>" +
					"<pressed>0x009900</pressed>" +
					"<disabled>0xB9BBBB</disabled>" +
				"</states>" +
				"<tooltip_text>Launch</tooltip_text>" +
			"</forward>"
			, false);
		_launchButton = launchButtonGameObject.MakeButton(
			launchButtonConfig
			, OnLaunchButtonInitialized
		);
		_launchButton.OnClick += OnLaunchClick;

		// With all lists still empty this leaves the launch button disabled.
		SetButtonState();
	}

	/// <summary>
	/// Makes a text field anchored at the centre with its pivot on its left edge; alignRight
	/// changes only the text alignment, not the pivot.
	/// </summary>
	private TextFieldBase MakeTextField(float x, float y, string text, bool alignRight = false)
	{
		float height = 60.0f;

		// Converts the top-left-based point: e.g. y3 = 146 gives y = 600 - 30 - 146 = 424, and x
		// 40 gives -760.
		x = x - 800.0f;
		y = 600.0f - (height * 0.5f) - y;

		GameObject gameObject = new GameObject();
		gameObject.transform.SetParent(this.gameObject.transform, false);
		TextFieldBase textField = gameObject.AddComponent<TextFieldBase>();
		if(alignRight == true)
		{
			textField.align = TextFieldAlign.Right;
			textField.halign = TextFieldHorizontalAlign.Right;
		}
		else
		{
			textField.align = TextFieldAlign.Left;
			textField.halign = TextFieldHorizontalAlign.Left;
		}
		textField.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
		textField.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
		textField.rectTransform.pivot = new Vector2(0f, 0.5f);
		textField.rectTransform.anchoredPosition = new Vector2(x, y);
		textField.text = text;
		return textField;
	}

	private ComboBox MakeComboBox(float x, float y, float width, string prompt, System.Action<ComboBox> OnValueChangedCallback)
	{
		float height = COMBO_BOX_HEIGHT;

		// Adds half the width to x, e.g. the unit box: 40 - 800 + 225 = -535, and y = 600 - 30 -
		// 100 = 470.
		x = x - 800.0f + (width * 0.5f);
		y = 600.0f - (height * 0.5f) - y;

		GameObject gameObject = new GameObject();
		gameObject.transform.SetParent(this.gameObject.transform, false);
		ComboBox c = gameObject.AddComponent<ComboBox>();
		c.x = x;
		c.y = y;
		c.prompt = prompt;
		c.width = width;
		c.OnValueChanged += OnValueChangedCallback;
		return c;
	}

	private void OnLaunchButtonInitialized(ButtonBase target)
	{
	}

	/// <summary>
	/// The file loads asynchronously with this component hosting the work; one of the two handlers
	/// below finishes it.
	/// </summary>
	private void LoadUnitsListXmlFile()
	{
		XmlFile xmlFile = new XmlFile(this);
		xmlFile.OnComplete += OnUnitsListXmlFileLoaded;
		xmlFile.OnError += OnUnitsListXmlFileLoadError;
		xmlFile.Load("_units.xml");
	}

	/// <summary>
	/// Stores the list, reports any names listed more than once, then fills the unit box from
	/// _unitsList.
	/// </summary>
	private void OnUnitsListXmlFileLoaded(XmlFile target)
	{
		target.OnComplete -= OnUnitsListXmlFileLoaded;
		target.OnError -= OnUnitsListXmlFileLoadError;
		_unitsList = target.xml;
		if(_units != null)
		{
			// Each repeat of a name after its first occurrence is appended, so every duplicate
			// appears in one error window.
			string duplicates = "";
			_units = new List<string>();
			foreach(XmlNode unit in _unitsList.SelectNodes("unit"))
			{
				if(_units.Contains(unit.InnerText))
				{
					duplicates = duplicates.AppendToItemList(unit.InnerText, ", ");
				}
				_units.Add(unit.InnerText);
			}
			if(duplicates != "")
			{
				ReportError("Error", "Duplicate entries in _units.xml: " + duplicates);
			}
			// _units is emptied here because PopulateUnits(null) rebuilds it from _unitsList just
			// after.
			_units = new List<string>();
		}
		PopulateUnits(null, null);
	}

	/// <summary>
	/// On failure the unit list is left as it was and the error is shown.
	/// </summary>
	private void OnUnitsListXmlFileLoadError(XmlFile target)
	{
		target.OnComplete -= OnUnitsListXmlFileLoaded;
		target.OnError -= OnUnitsListXmlFileLoadError;
		_unitsList = null;
		ReportError("Error", target.errorMessage);
	}

	/// <summary>
	/// fileName is the selected unit option, which is the unit's XML file name.
	/// </summary>
	private void LoadToc(string fileName)
	{
		XmlFile xmlFile = new XmlFile(this);
		xmlFile.OnComplete += OnTocXmlFileLoaded;
		xmlFile.OnError += OnTocXmlFileLoadError;
		xmlFile.Load(fileName);
	}

	private void OnTocXmlFileLoaded(XmlFile target)
	{
		target.OnComplete -= OnTocXmlFileLoaded;
		target.OnError -= OnTocXmlFileLoadError;
		SetUnitToc(target.xml);
	}

	private void OnTocXmlFileLoadError(XmlFile target)
	{
		target.OnComplete -= OnTocXmlFileLoaded;
		target.OnError -= OnTocXmlFileLoadError;
		SetUnitToc(null);
		ReportError("Error", target.errorMessage);
	}

	/// <summary>
	/// Applies a newly loaded unit file, or null to clear everything that depends on it.
	/// </summary>
	private void SetUnitToc(XmlNode unitToc)
	{
		// Stored first because PopulateVersions reads _unitToc when it fills the LAPs.
		_unitToc = unitToc;
		PopulateVersions(unitToc, true);
		PopulateThemes(unitToc);
		AddSrgInformation(unitToc);
		SetTitles(unitToc);

		// Any earlier Launch snapshot no longer matches the new unit, so it is reset.
		ClearCurrentSelectedValues();

		SetButtonState();
	}

	/// <summary>
	/// Shows a small icon when the unit file names an SRG category; hovering enlarges it and
	/// clicking lists the SRG topics.
	/// </summary>
	private void AddSrgInformation(XmlNode unitToc)
	{
		XmlNode fullThemeXml = _theme.xml;

		// The container is created once at the top-left, at (-760, 570) from the centre, and
		// reused.
		if(_srgInfoIconContainer == null)
		{
			_srgInfoIconContainer = new GameObject("SRG Info Icon Container");
			_srgInfoIconContainer.transform.SetParent(this.gameObject.transform, false);
			RectTransform rectTransform = _srgInfoIconContainer.AddComponent<RectTransform>();
			rectTransform.pivot = new Vector2(0f, 1f);
			rectTransform.anchoredPosition = new Vector2(-760.0f, 570.0f);
		}

		// Old icons are removed on every call, so clearing the unit also removes its icon.
		_srgInfoIconContainer.RemoveChildren();

		if(unitToc != null && unitToc.GetString("srg/category_id") != "")
		{
		   	GameObject going = new GameObject();
			going.transform.SetParent(_srgInfoIconContainer.transform, false);
			SrgCategoryIcon icon = going.AddComponent<SrgCategoryIcon>();
			icon.fullThemeXml = fullThemeXml;
			icon.localThemeXml = fullThemeXml.SelectSingleNode("srg/product_categories");
			icon.categoryId = unitToc.GetString("srg/category_id");
			icon.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
			Hoverable hoverable = going.AddComponent<Hoverable>();
			hoverable.OnHoverableEnter += (Hoverable target) => {
				target.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
			};
			hoverable.OnHoverableExit += (Hoverable target) => {
				target.gameObject.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
			};
			Clickable clickable = going.AddComponent<Clickable>();
			// The click handler captures the unitToc passed in, so it lists topics for the unit
			// that was loaded when the icon was made.
			clickable.OnLeftClick += (Clickable target) => {
				string topicsText = "";
				foreach(XmlNode topic in unitToc.SelectNodes("srg/topics/topic"))
				{
					if(topicsText != "")
					{
						topicsText += "\n";
					}
					topicsText += "•" + " " + topic.InnerText;
				}
				if(topicsText == "")
				{
					topicsText = "No SRG topics were defined.";
				}
				// The header from the theme XML goes above the bullet list or the fallback text.
				topicsText = fullThemeXml.GetString("srg/keys_to_learning_header") + "\n\n" + topicsText;
				this.gameObject.ShowOkCancelWindow(fullThemeXml, "SRG Topics", topicsText, null, null);
				target.StopPropagation();
			};
		}
	}

	/// <summary>
	/// Waits one frame (yield return null) before reading the selection, so the work runs after the
	/// current change handler returns.
	/// </summary>
	private void OnUnitValueChanged(ComboBox target)
	{
		StartCoroutine(delay());
		IEnumerator delay()
		{
			yield return null;

			if(target.selectedIndex != -1)
			{
				// The selected item is the unit's file name, loaded as its XML.
				LoadToc(target.selectedItem);
			}
			else
			{
				SetUnitToc(null);
			}
		}
	}

	private void OnVersionValueChanged(ComboBox target)
	{
		StartCoroutine(delay());
		IEnumerator delay()
		{
			yield return null;

			// A new version means a new LAP list, opened if it has more than one entry.
			PopulateLaps(_unitToc, true);

			SetButtonState();
		}
	}

	private void OnLapValueChanged(ComboBox target)
	{
		StartCoroutine(delay());
		IEnumerator delay()
		{
			yield return null;

			SetButtonState();
		}
	}

	private void OnThemeValueChanged(ComboBox target)
	{
	}

	private void OnLaunchClick(ButtonBase target)
	{
		LaunchSelectedLap();
	}

	/// <summary>
	/// Copies the current choices into the public fields before raising the event, so handlers read
	/// a fixed snapshot.
	/// </summary>
	private void LaunchSelectedLap()
	{
		SetCurrentSelectedValues();
		DispatchLapSelected();
	}

	private void DispatchLapSelected()
	{
		if(_onLapSelected != null)
		{
			_onLapSelected(this);
		}
	}

	/// <summary>
	/// Fills the unit box and clears the version and LAP boxes. A null filter rebuilds the full
	/// sorted list from _unitsList; any other filter, including "", searches the current _units.
	/// </summary>
	private void PopulateUnits(string filter = null, StartScreenMruEntry mruEntry = null)
	{
		_versionComboBox.Hide();
		_versionComboBox.options = new List<string>();
		_lapComboBox.Hide();
		_lapComboBox.options = new List<string>();
		List<string> versionsNamesList;
		// Only this branch sorts; filtered results keep the order of the already sorted _units.
		if(filter == null)
		{
			versionsNamesList = new List<string>();
			_units = new List<string>();
			if(_unitsList != null)
			{
				foreach(XmlNode unit in _unitsList.SelectNodes("unit"))
				{
					_units.Add(unit.InnerText);
				}
			}
			_units.Sort(new UnitSorter());
			versionsNamesList.AddRange(_units);
		}
		else
		{
			versionsNamesList = new List<string>();

			if(versionsNamesList.Count == 0)
			{
				for(int i = 0; i < _units.Count; i++)
				{
					// An exact name match wins on its own, so typing a full name picks just that
					// unit.
					if(_units[i] == filter)
					{
						versionsNamesList.Add(_units[i]);
						break;
					}
				}
			}
			
			// Without an exact match every unit passing the fuzzy check is kept.
			if(versionsNamesList.Count == 0)
			{
				for(int i = 0; i < _units.Count; i++)
				{
					bool a1 = _units[i].IsMatchFuzzy(filter);

					if((a1))
					{
						versionsNamesList.Add(_units[i]);
					}
				}
			}
		}
		
		// The list is closed unless a filter is active and at least two units match;
		// OnKeyableKeyDown reopens it when needed.
		if(
			filter == null
			||
			filter == ""
			||
			versionsNamesList.Count < 2
		)
		{
			_unitComboBox.Hide();
		}
		_unitComboBox.options = versionsNamesList;
		_unitComboBox.interactable = (_unitComboBox.options.Count > 0);
		if(versionsNamesList.Count == 0)
		{
			// No item to select
			_unitComboBox.selectedIndex = -1;
			SetUnitToc(null);
		}
		else if(versionsNamesList.Count == 1)
		{
			// Only one item, select it
			_unitComboBox.selectedIndex = 0;
		}
		else
		{
			// Choose the item the user needs to see
			if(mruEntry != null)
			{
				// Unit options are file names, so the remembered unit name is compared with ".xml"
				// added.
				for(int i = 0; i < _unitComboBox.options.Count; i++)
				{
					if(_unitComboBox.options[i] == mruEntry.unitName + ".xml")
					{
						_unitComboBox.selectedIndex = i;
						break;
					}
				}
			}
			else
			{
				_unitComboBox.selectedIndex = -1;
				SetUnitToc(null);
			}
		}
	}

	/// <summary>
	/// Builds the version list from the unit's version nodes, selects the highest version, then
	/// fills the LAPs. expand opens the version list when it offers a choice.
	/// </summary>
	private void PopulateVersions(XmlNode unitToc, bool expand = false)
	{
		// Make a list of versions
		_versions = new List<string>();
		int selectIndex = 0;
		if(unitToc != null)
		{
			int count = 0;
			string letterVersion = "";
			string extraVersion = "";
			string editionNumberSort = "";
			// e.g. "A0-E1", "A0-E2", "B0-E1": index 0 is taken first, index 1 wins on the later
			// edition, index 2 wins because 'b' > 'a', so index 2 is selected.
			foreach(XmlNode version in unitToc.SelectNodes("version"))
			{
				string s_letterVersion = version.GetString("letter_version");
				string s_editionNumber = version.GetString("edition");
				string s_xType = version.GetString("xType");
				// Items look like "AB-E2, xType: K"; the getters below split on '-' and ',', so a
				// letter version must not hold '-' and an edition must not hold ','.
				string item = s_letterVersion + "-" + s_editionNumber + (s_xType != "" ? ", xType: " + s_xType : "");
				_versions.Add(item);

				// Determine which Letter Version is the highest number
				string s_letterVersionSortCharFirst = s_letterVersion.CharAt(0).ToLower();
				string s_letterVersionSortCharSecond = s_letterVersion.CharAt(1).ToLower();
				string s_editionNumberSort = s_editionNumber.ToLower();
				if(count == 0)
				{
					// first item, always select the first item
					selectIndex = count;

					letterVersion = s_letterVersionSortCharFirst;
					extraVersion = s_letterVersionSortCharSecond;
					editionNumberSort = s_editionNumberSort;
				}
				else if
				(
					s_letterVersionSortCharFirst == letterVersion
					&& s_letterVersionSortCharSecond == extraVersion
					&& s_editionNumberSort.CompareTo(editionNumberSort) > 0
				)
				{
					// Letter Version is the same as the last but this Edition Number sorts further down
					selectIndex = count;

					letterVersion = s_letterVersionSortCharFirst;
					extraVersion = s_letterVersionSortCharSecond;
					editionNumberSort = s_editionNumberSort;
				}
				else if
				(
					(
						s_letterVersionSortCharFirst != "x" &&
						s_letterVersionSortCharFirst.CompareTo(letterVersion) > 0
					) ||
					(
						s_letterVersionSortCharSecond != "x" &&
						s_letterVersionSortCharSecond.CompareTo(extraVersion) > 0
					)
				)
				{
					// Letter Version sorts higher than the last one
					selectIndex = count;

					// Either character can win alone, and "x" never wins this comparison.
					letterVersion = s_letterVersionSortCharFirst;
					extraVersion = s_letterVersionSortCharSecond;
					editionNumberSort = s_editionNumberSort;
				}
				count++;
			}
		}
		// With no versions selectIndex stays 0, which is not below a count of 0, so nothing is
		// selected.
		_versionComboBox.options = _versions;

		if(_versionComboBox.options.Count == 1)
		{
			_versionComboBox.SetSelectedIndex(0);
		}
		else if(selectIndex < _versionComboBox.options.Count)
		{
			_versionComboBox.SetSelectedIndex(selectIndex);
		}

		if(_versionComboBox.selectedIndex == -1)
		{
			SetDropdownStates();
		}
		else
		{
			// When this call opens the version list, the LAPs are filled without opening, so only
			// one list opens at a time.
			PopulateLaps(_unitToc, !expand || !(_versionComboBox.options.Count > 1));
		}

		_versionComboBox.interactable = (_versionComboBox.options.Count > 0);

		if(expand && _versionComboBox.options.Count > 1)
		{
			_versionComboBox.interactable = true;
			_versionComboBox.Show();
		}
	}

	/// <summary>
	/// XPath positions start at 1, so selected index 0 reads "version[1]"; with no unit or no
	/// version an empty node yields no LAPs.
	/// </summary>
	private void PopulateLaps(XmlNode unitToc, bool expand = false)
	{
		int selectedVersionIndex = _versionComboBox.selectedIndex + 1;
		XmlNode version;
		if(unitToc != null && selectedVersionIndex > 0)
		{
			version = unitToc.SelectSingleNode("version[" + selectedVersionIndex.ToString() + "]");
		}
		else
		{
			version = XmlNodeExtensions.Create("<xml></xml>", false);
		}
		PopulateLapsWithoutLoadingTocFiles(version, expand);
	}

	/// <summary>
	/// Each lap/soa_source node becomes an entry such as "LAP 3: " plus the node's text; a single
	/// entry is selected at once.
	/// </summary>
	private void PopulateLapsWithoutLoadingTocFiles(XmlNode version, bool expand)
	{
		List<string> lapsNamesList = new List<string>();
		foreach(XmlNode lap in version.SelectNodes("lap/soa_source"))
		{
			int lapNumber = lap.GetLapNumber();
			string item = "LAP " + lapNumber.ToString() + ": " + lap.InnerText;
			lapsNamesList.Add(item);
		}
		_laps = lapsNamesList;
		_lapComboBox.options = _laps;

		if(_lapComboBox.options.Count == 1)
		{
			_lapComboBox.selectedIndex = 0;
		}

		if(_lapComboBox.selectedIndex == -1)
		{
			SetDropdownStates();
		}

		_lapComboBox.interactable = (_lapComboBox.options.Count > 0);

		if(expand && _lapComboBox.options.Count > 1)
		{
			_lapComboBox.interactable = true;
			_lapComboBox.Show();
		}

		SetButtonState();
	}

	/// <summary>
	/// Fills the theme box with every known theme name and picks one for the new unit.
	/// </summary>
	private void PopulateThemes(XmlNode unitToc)
	{
		List<string> themeNamesList = new List<string>();
		themeNamesList.AddRange(Theme.NAMES);
		themeNamesList.Sort();
		// Read before the options are replaced, because the getter reads the box's current
		// selection.
		string previousThemeName = themeNameFromSelectedItem;
		_themeComboBox.options = themeNamesList;
		_themeComboBox.interactable = (_themeComboBox.options.Count > 0);

		int selectedIndex = 0;
		string selectThemeName = "";
		if(unitToc != null)
		{
			selectThemeName = unitToc.GetString("interface/theme_name");
		}
		// Without a theme named in the unit file, the previous theme is kept if its language code
		// matches the unit file's.
		if(selectThemeName == "")
		{
			string previousThemeLanguageCode = LocalizationUtilities.GetLanguageCodeFromThemeName(previousThemeName);
			string selectedUnitVersionLanguageCode = LocalizationUtilities.GetLanguageCodeFromFileName(unitFromSelectedItem);

			if(previousThemeLanguageCode == selectedUnitVersionLanguageCode)
			{
				selectThemeName = previousThemeName;
			}
			else
			{
				// Otherwise a theme with the same root name ending in the unit's language code is
				// chosen, else the previous theme.
				string previousThemeRootName = LocalizationUtilities.StripLanguageCodeFromFileName(previousThemeName);
				foreach(string s in _themeComboBox.options)
				{
					if(s.StartsWith(previousThemeRootName) && s.EndsWith(selectedUnitVersionLanguageCode))
					{
						selectThemeName = s;
						break;
					}
				}
				if(selectThemeName == "")
				{
					selectThemeName = previousThemeName;
				}
			}
		}
		if(selectThemeName == "")
		{
			selectThemeName = Theme.DEFAULT_NAME;
		}

		// Find the index
		foreach(string s in _themeComboBox.options)
		{
			// A name not in the list leaves the box's selection as it was.
			if(s == selectThemeName)
			{
				_themeComboBox.selectedIndex = selectedIndex;
				break;
			}
			selectedIndex++;
		}
	}

	private void ClearCurrentSelectedValues()
	{
		_selectedUnitName = "";
		_selectedLetterVersion = "";
		_selectedEditionNumber = "";
		_selectedXtype = "";
		_selectedLapNumber = "";
		_selectedThemeName = "";
	}

	private void SetCurrentSelectedValues()
	{
		// A trailing ".xml" is removed, e.g. "ab12.xml" gives "ab12".
		_selectedUnitName = _unitComboBox.selectedItem.ReplaceRegex("\\.xml$", "");
		_selectedLetterVersion = letterVersionFromSelectedItem;
		_selectedEditionNumber = editionNumberFromSelectedItem;
		_selectedXtype = xTypeFromSelectedItem;
		_selectedLapNumber = lapNumberFromSelectedItem;
		_selectedThemeName = themeNameFromSelectedItem;
	}

	private string unitFromSelectedItem
	{
		get
		{
			if(_unitComboBox.selectedIndex != -1)
			{
				return _unitComboBox.selectedItem;
			}
			else
			{
				return "";
			}
		}
	}

	private string letterVersionFromSelectedItem
	{
		get
		{
			return LetterVersionFromSelectedIndex(_versionComboBox.selectedIndex);
		}
	}

	/// <summary>
	/// Returns the text before the first '-', e.g. "AB-E2, xType: K" gives "AB"; an index out of
	/// range gives "".
	/// </summary>
	private string LetterVersionFromSelectedIndex(int selectedIndex)
	{
		if(selectedIndex >= 0 && selectedIndex < _versions.Count)
		{
			return _versions[selectedIndex].Split('-')[0];
		}
		else
		{
			return "";
		}
	}

	private string editionNumberFromSelectedItem
	{
		get
		{
			return EditionNumberFromSelectedIndex(_versionComboBox.selectedIndex);
		}
	}

	private string EditionNumberFromSelectedIndex(int selectedIndex)
	{
		if(selectedIndex >= 0 && selectedIndex < _versions.Count)
		{
			// e.g. "AB-E2, xType: K": after '-' is "E2, xType: K", before ',' is "E2", and
			// removing "E" gives "2".
			return _versions[selectedIndex].Split('-')[1].Split(',')[0].Replace("E", "");
		}
		else
		{
			return "";
		}
	}

	private string xTypeFromSelectedItem
	{
		get
		{
			return XTypeFromSelectedIndex(_versionComboBox.selectedIndex);
		}
	}

	private string XTypeFromSelectedIndex(int selectedIndex)
	{
		if(selectedIndex >= 0 && selectedIndex < _versions.Count)
		{
			string versionText = _versions[selectedIndex];
			if(versionText.Contains("xType"))
			{
				// e.g. "AB-E2, xType: K": the part after ',' is " xType: K", and removing " xType:
				// " leaves "K".
				versionText = versionText.Split('-')[1];
				versionText = versionText.Split(',')[1];
				versionText = versionText.Replace(" xType: ", "");
			}
			else
			{
				versionText = "";
			}
			return versionText;
		}
		else
		{
			return "";
		}
	}

	/// <summary>
	/// Finds the LAP at the LAP box's selected position among the selected version's lap/soa_source
	/// nodes and returns its number, or "0" when there is no unit file or no match.
	/// </summary>
	private string lapNumberFromSelectedItem
	{
		get
		{
			int selectedVersionIndex = _versionComboBox.selectedIndex;
			if(_unitToc != null)
			{
				XmlNode version = _unitToc.SelectSingleNode("version[" + (selectedVersionIndex + 1).ToString() + "]");
				// The counter is uint, so a selected index of -1 never matches.
				uint i = 0;
				foreach(XmlNode lap in version.SelectNodes("lap/soa_source"))
				{
					if(_lapComboBox.selectedIndex == i)
					{
						int lapNumber = lap.GetLapNumber();
						return lapNumber.ToString();
					}
					i = i + 1;
				}
			}
			return 0.ToString();
		}
	}

	/// <summary>
	/// Same walk as lapNumberFromSelectedItem but returns the soa_source text, or null when nothing
	/// matches.
	/// </summary>
	private string lapTocFileNameFromSelectedItem
	{
		get
		{
			int selectedVersionIndex = _versionComboBox.selectedIndex;
			if(_unitToc != null)
			{
				XmlNode version = _unitToc.SelectSingleNode("version[" + (selectedVersionIndex + 1).ToString() + "]");
				uint i = 0;
				foreach(XmlNode lap in version.SelectNodes("lap/soa_source"))
				{
					if(_lapComboBox.selectedIndex == i)
					{
						return lap.InnerText;
					}
					i = i + 1;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Falls back to the default theme name when no theme is selected.
	/// </summary>
	private string themeNameFromSelectedItem
	{
		get
		{
			if(_themeComboBox.selectedIndex != -1)
			{
				return _themeComboBox.selectedItem;
			}
			else
			{
				return Theme.DEFAULT_NAME;
			}
		}
	}

	/// <summary>
	/// The public getters return the values captured at launch or copied from a bookmark;
	/// contentUrl is "" after a bookmark and otherwise unset.
	/// </summary>
	public string selectedUnitName
	{
		get
		{
			return _selectedUnitName;
		}
	}

	public string selectedLetterVersion
	{
		get
		{
			return _selectedLetterVersion;
		}
	}

	public string selectedEditionNumber
	{
		get
		{
			return _selectedEditionNumber;
		}
	}

	public string selectedXtype
	{
		get
		{
			return _selectedXtype;
		}
	}

	public string selectedLapNumber
	{
		get
		{
			return _selectedLapNumber;
		}
	}

	public string selectedThemeName
	{
		get
		{
			return _selectedThemeName;
		}
	}

	public string jumpSoaNumber
	{
		get
		{
			return _jumpSoaNumber;
		}
	}

	public string jumpPageNumber
	{
		get
		{
			return _jumpPageNumber;
		}
	}

	public string jumpBranchNumber
	{
		get
		{
			return _jumpBranchNumber;
		}
	}

	public string jumpBranchPartNumber
	{
		get
		{
			return _jumpBranchPartNumber;
		}
	}

	public string contentUrl
	{
		get
		{
			return _contentUrl;
		}
	}

	public string passcode
	{
		get
		{
			return _passcode;
		}
	}

	/// <summary>
	/// e.g. "unit_v2" and "unit_v2_fr" give true; "_unit_v2", "v2" and "unit_v20" give false.
	/// </summary>
	internal static bool IsV2DirectoryName(string directoryName)
	{
		if(directoryName.StartsWith("_"))
		{
			return false;
		}
		if(directoryName.EndsWith("_v2"))
		{
			return true;
		}
		if(directoryName.IsMatchRegex("^.+_v2(_.+|)$"))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Enables each box that has options and disables and hides each empty one.
	/// </summary>
	private void SetDropdownStates()
	{
		if(_unitComboBox.options.Count > 0)
		{
			_unitComboBox.interactable = true;
		}
		else
		{
			_unitComboBox.interactable = false;
			_unitComboBox.Hide();
		}

		if(_versionComboBox.options.Count > 0)
		{
			_versionComboBox.interactable = true;
		}
		else
		{
			_versionComboBox.interactable = false;
			_versionComboBox.Hide();
		}

		if(_lapComboBox.options.Count > 0)
		{
			_lapComboBox.interactable = true;
		}
		else
		{
			_lapComboBox.interactable = false;
			_lapComboBox.Hide();
		}

		// The theme box follows the LAP box's option count, not its own.
		if(_lapComboBox.options.Count > 0)
		{
			_themeComboBox.interactable = true;
		}
		else
		{
			_themeComboBox.interactable = false;
			_themeComboBox.Hide();
		}
	}

	/// <summary>
	/// Launch is possible only when the unit, version and LAP boxes each have options and a
	/// selection; the theme is not checked.
	/// </summary>
	private void SetButtonState()
	{
		if(
			_unitComboBox.options.Count > 0 &&
			_versionComboBox.options.Count > 0 &&
			_lapComboBox.options.Count > 0 &&
			_unitComboBox.selectedIndex >= 0 &&
			_versionComboBox.selectedIndex >= 0 &&
			_lapComboBox.selectedIndex >= 0
		)
		{
			_launchButton.interactable = true;
		}
		else
		{
			_launchButton.interactable = false;
		}
	}

	private void SetTitles(XmlNode unitToc)
	{
		if(unitToc != null)
		{
			_unitTitle.text = unitToc.GetString("unit_title");
			int selectedVersionIndex = _versionComboBox.selectedIndex;
			if(0 <= selectedVersionIndex && selectedVersionIndex < unitToc.SelectNodes("version").Count)
			{
				// The subtitle comes from the selected version, using 1-based XPath positions.
				_unitSubtitle.text = unitToc.GetString("version[" + (selectedVersionIndex + 1).ToString() + "]/subtitle");
			}
			else
			{
				_unitSubtitle.text = "";
			}
			_modelNumber.text = unitToc.GetString("model_number");
		}
		else
		{
			_unitTitle.text = "";
			_unitSubtitle.text = "";
			_modelNumber.text = "";
		}
	}

	/// <summary>
	/// Logs the message and shows it in a themed window with no button callbacks.
	/// </summary>
	private void ReportError(string title, string message)
	{
		UnityEngine.Debug.LogError(message);
		this.gameObject.ShowOkCancelWindow(_theme.xml, title, message, null, null);
	}

	/// <summary>
	/// Returns this component's own GameObject for ILocationProvider.
	/// </summary>
	GameObject ILocationProvider.gameObject
	{
		get
		{
			return this.gameObject;
		}
	}
}
}
