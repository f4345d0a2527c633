/*
 * Builds the table-of-contents screen from the LAP table of contents in several steps. Start
 * checks that the theme and table of contents were set, then loads one XmlFile per soa_source.
 * Each completed load counts down, and when the count reaches zero the background, title, segment
 * accordion and six buttons are built. SOA numbers run from 1 across all segments in document
 * order, and loadedSoaFiles follows the same order, so SOA n uses file n-1. Button theme loads are
 * counted down the same way, and OnComplete fires when the last one is ready. Clicks are reported
 * through the events, and the static helpers number SOAs by type using the file names kept in the
 * weak table.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;

namespace Zalnonex.Platform.UserInterface
{
	/// <summary>
	/// The module's landing screen. It loads the file of every SOA of the LAP table of contents (kept in
	/// loadedSoaFiles for the rest of the module) and lists the SOAs by segment; a click on one selects it. Its
	/// buttons start the highlighted SOA, start the tutorial, turn the sound on or off, open the SOA jumper and exit.
	/// </summary>
	public class TableOfContents : MonoBehaviour, IThemed
	{
		/// <summary>
		/// Paths read under the local theme node, except SEGMENTS_XPATH, which is read from the
		/// table of contents, and SOA_SOURCES_XPATH, which is read relative to a segment (or
		/// appended to SEGMENTS_XPATH).
		/// </summary>
		private const string RECT_TRANSFORM_XPATH = "rect_transform";
		private const string RAW_IMAGE_XPATH = "raw_image";
		private const string TITLE_RECT_TRANSFORM_XPATH = "title/rect_transform";
		private const string TITLE_TEXT_FIELD_BASE_XPATH = "title/text_field_base";
		private const string LIST_RECT_TRANSFORM_XPATH = "list/rect_transform";
		private const string LIST_VERTICAL_LAYOUT_GROUP_XPATH = "list/vertical_layout_group";
		private const string SEGMENT_HEADER_TEXT_FIELD_BASE_XPATH = "segment/header/text_field_base";
		private const string SEGMENT_HEADER_WORD_XPATH = "segment/header/text_field_base/text";
		private const string SOA_TEXT_FIELD_BASE_XPATH = "soa/text_field_base";
		private const string SOA_HIGHLIGHT_COLOR_XPATH = "soa/highlight/color";
		private const string SELECT_BUTTON_XPATH = "buttons/select";
		private const string TUTORIAL_BUTTON_XPATH = "buttons/tutorial";
		private const string SOUND_OFF_BUTTON_XPATH = "buttons/sound_off";
		private const string SOUND_ON_BUTTON_XPATH = "buttons/sound_on";
		private const string SOA_JUMPER_BUTTON_XPATH = "buttons/soa_jumper";
		private const string EXIT_BUTTON_XPATH = "buttons/exit";
		private const string SEGMENTS_XPATH = "lap_content/segment";
		private const string SOA_SOURCES_XPATH = "soa_source";

		// The file name each loaded SOA file was loaded from (GetSoaDescriptionAndCounter and GetSoaTypeAndCounter look them up).
		private static readonly ConditionalWeakTable<XmlFile, string> _soaFileNames = new ConditionalWeakTable<XmlFile, string>();

		private XmlNode _fullThemeXml;
		private XmlNode _localThemeXml;
		private string _themeGraphicsPath;
		private XmlNode _tocXml;
		private string _moduleTitle = "";
		/// <summary>
		/// -1 means no entry is coloured, and the select button then falls back to SOA 1.
		/// </summary>
		private int _soaNumberToHighlight = -1;
		/// <summary>
		/// Written by SelectSoa just before OnSoaSelected is raised, so handlers read the SOA that
		/// was clicked.
		/// </summary>
		private int _selectedSoaNumber = 0;
		private bool _soundOn = true;
		private bool _interfaceDestroyed = false;
		private List<XmlFile> _loadedSoaFiles = new List<XmlFile>();
		/// <summary>
		/// Counts down as files report completion, and MakeInterface runs when it reaches zero.
		/// </summary>
		private int _numberOfFilesToLoad;
		/// <summary>
		/// Set to the number of CreateButton calls, then counts down in onLoadCallback, and
		/// OnComplete fires at zero.
		/// </summary>
		private int _numberOfButtonsToLoad;
		private GameObject _interface;
		private GameObject _buttonSoundOff;
		private GameObject _buttonSoundOn;

		/// <summary>
		/// Private backing events behind the public accessors, so OnDestroy can drop every
		/// subscriber at once.
		/// </summary>
		private event Action<TableOfContents> _onComplete;
		private event Action<TableOfContents> _onSoaSelected;
		private event Action<TableOfContents> _onTutorialSelected;
		private event Action<TableOfContents> _onExit;
		private event Action _onSoaJumper;
		private event Action _onSoundOff;
		private event Action _onSoundOn;

		public event Action<TableOfContents> OnComplete
		{
			add { _onComplete += value; }
			remove { _onComplete -= value; }
		}
		public event Action<TableOfContents> OnSoaSelected
		{
			add { _onSoaSelected += value; }
			remove { _onSoaSelected -= value; }
		}
		public event Action<TableOfContents> OnTutorialSelected
		{
			add { _onTutorialSelected += value; }
			remove { _onTutorialSelected -= value; }
		}
		public event Action<TableOfContents> OnExit
		{
			add { _onExit += value; }
			remove { _onExit -= value; }
		}
		public event Action OnSoaJumper
		{
			add { _onSoaJumper += value; }
			remove { _onSoaJumper -= value; }
		}
		public event Action OnSoundOff
		{
			add { _onSoundOff += value; }
			remove { _onSoundOff -= value; }
		}
		public event Action OnSoundOn
		{
			add { _onSoundOn += value; }
			remove { _onSoundOn -= value; }
		}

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

		public string themeGraphicsPath
		{
			set { _themeGraphicsPath = value; }
		}

		/// <summary>
		/// The LAP table of contents (root lap_toc).
		/// </summary>
		public XmlNode tocXml
		{
			set { _tocXml = value; }
		}

		public string moduleTitle
		{
			// Null becomes "", so MakeTitle can call CleanUp on it without a null check.
			set { _moduleTitle = value ?? ""; }
		}

		/// <summary>
		/// The SOA shown highlighted, which the select button starts (-1: none; the select button starts the first).
		/// </summary>
		public int soaNumberToHighlight
		{
			set { _soaNumberToHighlight = value; }
		}

		public int selectedSoaNumber
		{
			get { return _selectedSoaNumber; }
		}

		public List<XmlFile> loadedSoaFiles
		{
			get { return _loadedSoaFiles; }
		}

		public bool isEarlyAccessContent
		{
			// With no table of contents set the answer is false rather than a failed lookup.
			get { return _tocXml != null && _tocXml.GetBool("@early_access"); }
		}

		public bool interfaceDestroyed
		{
			get { return _interfaceDestroyed; }
		}

		public bool soundOn
		{
			set
			{
				_soundOn = value;
				// Before MakeButtons has run, both fields are null and only _soundOn is stored;
				// onLoadCallback reapplies it later.
				if (_buttonSoundOff != null && _buttonSoundOn != null)
				{
					// Exactly one button is visible: the sound-off button while sound is off, the
					// sound-on button while it is on.
					_buttonSoundOff.SetActive(!_soundOn);
					_buttonSoundOn.SetActive(_soundOn);
				}
			}
		}

		/// <summary>
		/// fullThemeXml, localThemeXml, themeGraphicsPath and tocXml must all be set before Start
		/// runs.
		/// </summary>
		private void VerifyDependencies()
		{
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
			Contract.Requires(_themeGraphicsPath != null, "_themeGraphicsPath is not null");
			Contract.Requires(_tocXml != null, "_tocXml is not null");
		}

		//-------------------------
		private void Start()
		{
			// Checked first because the next line already reads localThemeXml.
			VerifyDependencies();
			gameObject.AddComponent<RectTransform>(localThemeXml.SelectSingleNode(RECT_TRANSFORM_XPATH));
			// Comes last because the interface is built only after every SOA file has reported
			// completion.
			LoadSoaFiles();
		}

		private void OnDestroy()
		{
			// Drops every subscriber and stops any coroutine still running on this component.
			_onComplete = null;
			_onSoaSelected = null;
			_onTutorialSelected = null;
			_onExit = null;
			_onSoaJumper = null;
			_onSoundOff = null;
			_onSoundOn = null;
			StopAllCoroutines();
		}

		//-------------------------
		private void LoadSoaFiles()
		{
			// Every soa_source of every segment in document order, which is the order MakeList
			// numbers them in.
			XmlNodeList soaSources = _tocXml.SelectNodes(SEGMENTS_XPATH + "/" + SOA_SOURCES_XPATH);
			_numberOfFilesToLoad = soaSources.Count;
			// With no sources, no completion callback would ever arrive, so the interface is built
			// at once.
			if (_numberOfFilesToLoad == 0)
			{
				MakeInterface();
				return;
			}
			foreach (XmlNode soaSource in soaSources)
			{
				XmlFile soaFile = new XmlFile(this);
				// The name is recorded before Load, so lookups by name work however the load ends.
				_soaFileNames.AddOrUpdate(soaFile, soaSource.GetString("."));
				// Files are added in source order, not completion order, so the index matches the
				// SOA number minus 1.
				_loadedSoaFiles.Add(soaFile);
				// Subscribed before Load so that a completion raised during Load itself is not
				// missed.
				soaFile.OnComplete += OnSoaFileLoaded;
				// GetString(".") reads the soa_source node's own text as the file name.
				soaFile.Load(soaSource.GetString("."));
			}
		}

		private void OnSoaFileLoaded(XmlFile target)
		{
			target.OnComplete -= OnSoaFileLoaded;
			// Only the count matters, not which file finished: with 3 sources the count goes 3, 2,
			// 1, 0 and the interface is built on the third completion.
			if (--_numberOfFilesToLoad == 0)
			{
				MakeInterface();
			}
		}

		//-------------------------
		private void MakeInterface()
		{
			_interface = new GameObject("Table of Contents");
			_interface.transform.SetParent(gameObject.transform, false);
			RectTransform rectTransform = _interface.AddComponent<RectTransform>();
			rectTransform.anchorMin = new Vector2(0, 0);
			rectTransform.anchorMax = new Vector2(1, 1);
			// Anchors at the corners with a zero size delta, so the screen fills its parent.
			rectTransform.sizeDelta = new Vector2(0, 0);
			_interface.AddComponent<RawImage>(localThemeXml.SelectSingleNode(RAW_IMAGE_XPATH));

			MakeTitle();
			MakeList();
			MakeButtons();
		}

		private void MakeTitle()
		{
			GameObject titleArea = new GameObject("Title Area");
			titleArea.transform.SetParent(_interface.transform, false);
			titleArea.AddComponent<RectTransform>(localThemeXml.SelectSingleNode(TITLE_RECT_TRANSFORM_XPATH));
			GameObject title = new GameObject("Title");
			title.transform.SetParent(titleArea.transform, false);
			TextFieldBase textFieldBase = title.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode(TITLE_TEXT_FIELD_BASE_XPATH));
			textFieldBase.text = _moduleTitle.CleanUp();
			title.AddAccessible(IAccessible.ObjectType.StaticText, localThemeXml.SelectSingleNode("title"), value: textFieldBase.text);
		}

		private void MakeList()
		{
			GameObject listArea = new GameObject("Segments Area");
			listArea.transform.SetParent(_interface.transform, false);
			listArea.AddComponent<RectTransform>(localThemeXml.SelectSingleNode(LIST_RECT_TRANSFORM_XPATH));
			GameObject list = new GameObject("Segments");
			list.transform.SetParent(listArea.transform, false);
			Accordion accordion = list.AddComponent<Accordion>();
			accordion.fullThemeXml = fullThemeXml;
			// The accordion's theme comes from the full theme's template, not from this screen's
			// local theme.
			accordion.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/accordion");
			accordion.showExpandCollapseButton = false;
			accordion.collapseUnfocusedPanels = false;
			accordion.verticalAlignType = Accordion.VerticalAlign.top;

			// soaNumber is not reset per segment: with segments of 2 and 3 sources the entries are
			// SOA 1, 2, then 3, 4, 5.
			int soaNumber = 0;
			int segmentNumber = 0;
			foreach (XmlNode segment in _tocXml.SelectNodes(SEGMENTS_XPATH))
			{
				++segmentNumber;
				GameObject header = new GameObject("Segment " + segmentNumber);
				TextFieldBase headerTextFieldBase = header.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode(SEGMENT_HEADER_TEXT_FIELD_BASE_XPATH));
				// The theme's header word, cleaned up, followed by a space and the segment number.
				headerTextFieldBase.text = localThemeXml.GetString(SEGMENT_HEADER_WORD_XPATH).CleanUp() + " " + segmentNumber;
				header.AddAccessible(IAccessible.ObjectType.TocSegment, localThemeXml.SelectSingleNode("segment/header"), value: headerTextFieldBase.text);

				GameObject content = new GameObject("Segment " + segmentNumber + " SOAs");
				content.AddComponent<RectTransform>();
				VerticalLayoutGroup verticalLayoutGroup = content.AddComponent<VerticalLayoutGroup>(localThemeXml.SelectSingleNode(LIST_VERTICAL_LAYOUT_GROUP_XPATH));
				verticalLayoutGroup.childForceExpandWidth = true;
				verticalLayoutGroup.childForceExpandHeight = false;
				foreach (XmlNode soaSource in segment.SelectNodes(SOA_SOURCES_XPATH))
				{
					// Only the count and the order of the sources are used here; the file comes
					// from loadedSoaFiles by number.
					MakeSoaEntry(content, ++soaNumber);
				}
				// Each segment becomes one accordion panel, with the header as its title and the
				// SOA entries as its content.
				accordion.AddAccordionPanel(header, content, false);
			}
		}

		private void MakeSoaEntry(GameObject parent, int soaNumber)
		{
			// Relies on loadedSoaFiles being in the same order as this numbering.
			XmlFile soaFile = _loadedSoaFiles[soaNumber - 1];
			GameObject entry = new GameObject("SOA " + soaNumber);
			entry.transform.SetParent(parent.transform, false);
			TextFieldBase textFieldBase = entry.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode(SOA_TEXT_FIELD_BASE_XPATH));
			// A file with no recorded name is looked up as "", which gives no type prefix.
			string description = GetSoaDescriptionAndCounter(_loadedSoaFiles, _soaFileNames.TryGetValue(soaFile, out string fileName) ? fileName : "");
			string title = soaFile.xml.GetString("header/title").CleanUp(false);
			// For example "Objective 2: " followed by the title, or the title alone when the SOA
			// has no type.
			textFieldBase.text = description != "" ? description + ": " + title : title;
			if (soaNumber == _soaNumberToHighlight)
			{
				textFieldBase.color = localThemeXml.GetColor(SOA_HIGHLIGHT_COLOR_XPATH);
			}
			entry.AddComponent<FingerCursor>();
			// soaNumber is a parameter captured by this lambda, so each entry selects its own
			// number.
			entry.AddComponent<Clickable>().OnLeftClick += (Clickable target) =>
			{
				// Stops the click from propagating further before the selection is reported.
				target.StopPropagation();
				SelectSoa(soaNumber);
			};
			entry.AddComponent<ClickableSound>();
			entry.AddAccessible(IAccessible.ObjectType.TocContent, localThemeXml.SelectSingleNode("soa"), value: textFieldBase.text);
		}

		private void MakeButtons()
		{
			GameObject buttonsContainer = new GameObject("Buttons Container");
			buttonsContainer.transform.SetParent(_interface.transform, false);
			RectTransform rectTransform = buttonsContainer.AddComponent<RectTransform>();
			rectTransform.anchorMin = new Vector2(0, 0);
			rectTransform.anchorMax = new Vector2(1, 1);
			rectTransform.sizeDelta = new Vector2(0, 0);

			// Must equal the number of CreateButton calls below; otherwise OnComplete would fire
			// too early or never.
			_numberOfButtonsToLoad = 6;
			// Values out of range fall back to SOA 1: with 5 files, a highlight of -1, 0 or 7
			// selects 1, while 3 selects 3.
			CreateButton(SELECT_BUTTON_XPATH, target => SelectSoa(_soaNumberToHighlight >= 1 && _soaNumberToHighlight <= _loadedSoaFiles.Count ? _soaNumberToHighlight : 1));
			CreateButton(TUTORIAL_BUTTON_XPATH, target => _onTutorialSelected?.Invoke(this));
			// The sound-off button is shown while sound is off, so clicking it turns sound on; the
			// sound-on button does the reverse.
			_buttonSoundOff = CreateButton(SOUND_OFF_BUTTON_XPATH, target =>
			{
				soundOn = true;
				_onSoundOn?.Invoke();
			});
			_buttonSoundOn = CreateButton(SOUND_ON_BUTTON_XPATH, target =>
			{
				soundOn = false;
				_onSoundOff?.Invoke();
			});
			CreateButton(SOA_JUMPER_BUTTON_XPATH, target => _onSoaJumper?.Invoke());
			CreateButton(EXIT_BUTTON_XPATH, target => _onExit?.Invoke(this));

			GameObject CreateButton(string xPath, Action<ButtonBase> onClickCallback)
			{
				GameObject button = new GameObject();
				button.transform.SetParent(buttonsContainer.transform, false);
				// onLoadCallback is passed to MakeButton for every button and counts each load
				// once.
				button.MakeButton(localThemeXml.SelectSingleNode(xPath), onLoadCallback).OnClick += onClickCallback;
				return button;
			}

			void onLoadCallback(ButtonBase target)
			{
				if (--_numberOfButtonsToLoad == 0)
				{
					// Both sound buttons exist now, so setting the stored state again shows the
					// right one.
					soundOn = _soundOn;
					_onComplete?.Invoke(this);
				}
			}
		}

		private void SelectSoa(int soaNumber)
		{
			_selectedSoaNumber = soaNumber;
			_onSoaSelected?.Invoke(this);
		}

		//-------------------------
		/// <summary>
		/// Removes the screen; the loaded SOA files and the table of contents stay for the module.
		/// </summary>
		public void DestroyInterface()
		{
			// The flag is set even if the interface was never built.
			_interfaceDestroyed = true;
			if (_interface != null)
			{
				Destroy(_interface);
			}
		}

		/// <summary>
		/// The number (from 1) of the segment that holds the SOA of that number (from 1, across the segments); 0 if none does.
		/// </summary>
		public int GetSegmentNumberFromSoaNumber(int soaNumber)
		{
			// Subtracts each segment's count until the number fits. With segments of 2 and 3 SOAs,
			// SOA 4 becomes 2 after the first segment and fits in the second, so the result is 2;
			// numbers below 1 give 0.
			int segmentNumber = 0;
			foreach (XmlNode segment in _tocXml.SelectNodes(SEGMENTS_XPATH))
			{
				++segmentNumber;
				int count = segment.SelectNodes(SOA_SOURCES_XPATH).Count;
				if (soaNumber >= 1 && soaNumber <= count)
				{
					return segmentNumber;
				}
				soaNumber -= count;
			}
			return 0;
		}

		/// <summary>
		/// The position (from 1) of the SOA of that number within its segment; 0 if no segment holds it.
		/// </summary>
		public int GetSoaNumberWithinSegment(int soaNumber)
		{
			// Same walk as above, but returns the remaining number: with segments of 2 and 3 SOAs,
			// SOA 4 gives 2.
			foreach (XmlNode segment in _tocXml.SelectNodes(SEGMENTS_XPATH))
			{
				int count = segment.SelectNodes(SOA_SOURCES_XPATH).Count;
				if (soaNumber >= 1 && soaNumber <= count)
				{
					return soaNumber;
				}
				soaNumber -= count;
			}
			return 0;
		}

		/// <summary>
		/// The narrator of the SOA file: its soa_source's narrator, else the table of contents' ("" for the theme's default).
		/// </summary>
		public string GetCurrentNarrator(string soaFileName)
		{
			foreach (XmlNode soaSource in _tocXml.SelectNodes(SEGMENTS_XPATH + "/" + SOA_SOURCES_XPATH))
			{
				// The name must match the source text exactly, and the first matching source with
				// a non-empty narrator wins.
				if (soaSource.GetString(".") == soaFileName && soaSource.GetString("@narrator") != "")
				{
					return soaSource.GetString("@narrator");
				}
			}
			return _tocXml.GetString("@narrator");
		}

		//-------------------------
		/// <summary>
		/// The SOA's type as shown, with its number among the SOAs of that type (e.g. "Objective 2"); "" if it is not listed
		/// or has no type.
		/// </summary>
		public static string GetSoaDescriptionAndCounter(List<XmlFile> soaFiles, string soaFileName)
		{
			string type = GetSoaType(soaFiles, soaFileName, out int counter);
			// The type is already lower-case, so only its first letter is raised: "objective" with
			// counter 2 gives "Objective 2".
			return type == "" ? "" : type.Substring(0, 1).ToUpper() + type.Substring(1) + " " + counter;
		}

		/// <summary>
		/// The SOA's type with its number among the SOAs of that type (e.g. "objective2"; PDF names are made from it).
		/// </summary>
		public static string GetSoaTypeAndCounter(List<XmlFile> soaFiles, string soaFileName)
		{
			string type = GetSoaType(soaFiles, soaFileName, out int counter);
			// No space and no capital: "objective" with counter 2 gives "objective2".
			return type == "" ? "" : type + counter;
		}

		private static string GetSoaType(List<XmlFile> soaFiles, string soaFileName, out int counter)
		{
			counter = 0;
			// Finds the first file whose recorded name equals soaFileName; files not loaded by
			// this class have no recorded name and never match.
			int index = soaFiles.FindIndex(soaFile => _soaFileNames.TryGetValue(soaFile, out string name) && name == soaFileName);
			// A file with no xml counts as having no type, so the result is "".
			if (index < 0 || soaFiles[index].xml == null)
			{
				return "";
			}
			// Lower-cased, so types that differ only in case count as the same type.
			string type = soaFiles[index].xml.GetString("header/type").CleanUp(false).ToLower();
			// Counts the files up to and including this one that share its type, so a typed SOA
			// gets at least 1. With types [objective, review, objective], index 2 gives 2. An
			// empty type skips the loop and leaves the counter at 0.
			for (int i = 0; i <= index && type != ""; i++)
			{
				if (soaFiles[i].xml != null && soaFiles[i].xml.GetString("header/type").CleanUp(false).ToLower() == type)
				{
					++counter;
				}
			}
			return type;
		}
	}
}
