/*
 * Builds the link list and the menu buttons of a window that jumps to an SOA or one of its pages.
 * The caller fills the write-only properties first, because VerifyDependencies, CreateList and
 * CreateButtons read them. CreateList walks the SOAs and calls MakePageLinks, and both go through
 * MakeLink, which gives each link the id "soa,page" and counts links so that the current one can
 * be coloured and recorded as highlightedItemIndex. A click is split in OnLinkClick into
 * selectedSoaNumber and selectedPageNumber for the caller to read.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.UserInterface.Windows {
	public class JumperWindowSoa : JumperWindowBase {

		/// <summary>
		/// CreateList and CreateButtons branch on this; only Menu lists page links under every SOA
		/// and adds the side buttons.
		/// </summary>
		public enum JumperType {
			Menu,	// every SOA with its pages, and the buttons (table of contents, glossary, sound, magnifier, exit)
			Page,	// the pages of the current SOA
			SOA		// the SOAs
		}

		private XmlNode _tocXml = null;
		public XmlNode tocXml {
			set {
				_tocXml = value;
			}
		}

		private List<XmlFile> _soaFiles = null;
		public List<XmlFile> soaFiles {
			set {
				_soaFiles = value;
			}
		}

		private XmlNode _currentSoaXml = null;
		public XmlNode currentSoaXml {
			set {
				_currentSoaXml = value;
			}
		}

		/// <summary>
		/// Both current numbers are 1-based, and page 1 is the title page; they choose which link
		/// is highlighted and feed forceReload.
		/// </summary>
		private Int32 _currentSoaNumber = 0;
		public Int32 currentSoaNumber {
			set {
				_currentSoaNumber = value;
			}
		}

		private Int32 _currentPageNumber = 0;
		public Int32 currentPageNumber {
			set {
				_currentPageNumber = value;
			}
		}

		private JumperType _type = JumperType.Menu;
		public JumperType type {
			set {
				_type = value;
			}
		}

		/// <summary>
		/// When false, the title-page link is left out and the shown page numbers drop by one, so
		/// the first content page is shown as page 1.
		/// </summary>
		private bool _showTitlePage = true;
		public bool showTitlePage {
			set {
				_showTitlePage = value;
			}
		}

		/// <summary>
		/// When true, shown page numbers run on from SOA to SOA, using GetFirstPageOffset.
		/// </summary>
		private bool _mergePageCount = false;
		public bool mergePageCount {
			set {
				_mergePageCount = value;
			}
		}

		private bool _soundOn = true;
		public bool soundOn {
			set {
				_soundOn = value;
			}
		}

		/// <summary>
		/// Private backing delegates let this class raise the events and let OnDestroy clear them.
		/// </summary>
		private event Action<JumperWindowSoa> _onToc;
		private event Action<JumperWindowSoa> _onGlossary;
		private event Action<JumperWindowSoa> _onSoundOff;
		private event Action<JumperWindowSoa> _onSoundOn;
		private event Action<JumperWindowSoa> _onMagnifier;
		private event Action<JumperWindowSoa> _onExitCourse;

		public event Action<JumperWindowSoa> OnToc { add { _onToc += value; } remove { _onToc -= value; } }
		public event Action<JumperWindowSoa> OnGlossary { add { _onGlossary += value; } remove { _onGlossary -= value; } }
		public event Action<JumperWindowSoa> OnSoundOff { add { _onSoundOff += value; } remove { _onSoundOff -= value; } }
		public event Action<JumperWindowSoa> OnSoundOn { add { _onSoundOn += value; } remove { _onSoundOn -= value; } }
		public event Action<JumperWindowSoa> OnMagnifier { add { _onMagnifier += value; } remove { _onMagnifier -= value; } }
		public event Action<JumperWindowSoa> OnExitCourse { add { _onExitCourse += value; } remove { _onExitCourse -= value; } }

		protected override void VerifyDependencies()
		{
			base.VerifyDependencies();
			Contract.Requires(_tocXml != null, "_tocXml is not null");
			Contract.Requires(_soaFiles != null, "_soaFiles is not null");
			// Only Page mode needs the current SOA's XML, since the other modes take each SOA's
			// XML from _soaFiles.
			Contract.Requires(_type != JumperType.Page || _currentSoaXml != null, "_currentSoaXml is not null");
		}

		protected override void OnDestroy()
		{
			// Dropping the handlers releases the subscribers' delegates once the window is gone.
			_onToc = null;
			_onGlossary = null;
			_onSoundOff = null;
			_onSoundOn = null;
			_onMagnifier = null;
			_onExitCourse = null;
			base.OnDestroy();
		}

		private string _selectedColor;
		private Int32 _numberOfLinks;

		protected override void CreateList()
		{
			// A theme value such as "0x336699" becomes the opening tag "<color=#336699>", which
			// MakeLink wraps around the current link.
			_selectedColor = "<color=#" + localThemeXml.GetString("message/colors/selected").Replace("0x", "") + ">";
			// The count restarts on each build, because MakeLink uses it as the index of the next
			// link.
			_numberOfLinks = 0;
			string linksString = "";

			if (_type == JumperType.Page)
			{
				_title = _currentSoaXml.GetString("header/title").CleanUp();
				linksString = MakePageLinks(_currentSoaNumber, _currentSoaXml, GetFirstPageOffset(_currentSoaNumber));
			}
			else
			{
				_title = _tocXml.GetString("lap_title").CleanUp();
				for (Int32 soaNumber = 1; soaNumber <= _soaFiles.Count; ++soaNumber)
				{
					XmlNode soaXml = _soaFiles[soaNumber - 1].xml;
					// The XPath index is 1-based, matching soaNumber; an empty description leaves
					// the label as the plain title.
					string description = TableOfContents.GetSoaDescriptionAndCounter(_soaFiles, _tocXml.GetString("(lap_content/segment/soa_source)[" + soaNumber + "]"));
					string label = (description != "" ? description + ": " : "") + soaXml.GetString("header/title").CleanUp();
					// The heading always links to page 1; it is highlighted only in SOA mode,
					// since in Menu mode the current page link takes the highlight.
					linksString += MakeLink("<b>" + label + "</b>", soaNumber, 1, soaNumber == _currentSoaNumber && _type == JumperType.SOA);
					if (_type == JumperType.Menu)
					{
						// For the current SOA the supplied XML, when set, is used in place of the
						// one in its file.
						linksString += MakePageLinks(soaNumber, soaNumber == _currentSoaNumber && _currentSoaXml != null ? _currentSoaXml : soaXml, GetFirstPageOffset(soaNumber));
					}
				}
			}

			_message = linksString;
		}

		// The pages of an SOA as links ("Page n: title"); page 1 is the title page (the whole self-review).
		private string MakePageLinks(Int32 soaNumber, XmlNode soaXml, Int32 firstPageOffset)
		{
			string links = "";
			// The indent sets page links under their SOA heading in the Menu list only.
			string indent = _type == JumperType.Menu ? "    " : "";
			string pageWord = localThemeXml.GetString("strings/page_word/display_text");
			// A self-review gets a single link to page 1.
			if (soaXml.IsDocumentTypeSelfReview())
			{
				return indent + MakeLink(pageWord + " " + (firstPageOffset + 1) + ": " + soaXml.GetString("header/title").CleanUp(), soaNumber, 1, soaNumber == _currentSoaNumber);
			}
			XmlNodeList pages = soaXml.SelectNodes("page");
			// Link page 1 is the title, and pages 2 to Count+1 map to page nodes 0 to Count-1. For
			// 3 nodes with the title shown, the links are shown as 1 to 4; without it, links 2 to
			// 4 are shown as 1 to 3, each plus the offset.
			for (Int32 pageNumber = _showTitlePage ? 1 : 2; pageNumber <= pages.Count + 1; ++pageNumber)
			{
				string title = pageNumber == 1 ? soaXml.GetString("header/title") : pages[pageNumber - 2].GetString("title");
				Int32 shownNumber = firstPageOffset + (_showTitlePage ? pageNumber : pageNumber - 1);
				links += indent + MakeLink(pageWord + " " + shownNumber + ": " + title.CleanUp(), soaNumber, pageNumber, soaNumber == _currentSoaNumber && pageNumber == _currentPageNumber);
			}
			return links;
		}

		private string MakeLink(string label, Int32 soaNumber, Int32 pageNumber, bool current)
		{
			if (current)
			{
				// The index is taken before the increment, so it is the zero-based position of
				// this link; if several links match, the last one wins.
				highlightedItemIndex = _numberOfLinks;
				label = _selectedColor + label + "</color>";
			}
			++_numberOfLinks;
			// The id "soa,page" is what OnLinkClick splits again.
			return label.MakeLink(soaNumber + "," + pageNumber) + "\n";
		}

		// The number of pages before the SOA's first page when the page count runs on across the SOAs.
		private Int32 GetFirstPageOffset(Int32 soaNumber)
		{
			Int32 offset = 0;
			// Without merging the loop does not run and the offset is 0. Each earlier SOA adds one
			// for its title (always for a self-review) plus its page nodes; with titles shown and
			// 3 pages in SOA 1, SOA 2 starts at offset 4.
			for (Int32 i = 0; _mergePageCount && i < soaNumber - 1 && i < _soaFiles.Count; ++i)
			{
				XmlNode soaXml = _soaFiles[i].xml;
				offset += soaXml.IsDocumentTypeSelfReview() || _showTitlePage ? 1 : 0;
				offset += soaXml.SelectNodes("page").Count;
			}
			return offset;
		}

		protected override void CreateButtons()
		{
			if (_type != JumperType.Menu)
			{
				return;
			}
			AddButton("buttons/table_of_contents", _onToc);
			AddButton("buttons/glossary", _onGlossary);
			// The button shows the current state, and clicking it raises the opposite event: while
			// sound is on it raises OnSoundOff.
			AddButton(_soundOn ? "buttons/sound_on" : "buttons/sound_off", _soundOn ? _onSoundOff : _onSoundOn);
			AddButton("buttons/magnifier", _onMagnifier);
			AddButton("buttons/exit_course", _onExitCourse);

			void AddButton(string xPath, Action<JumperWindowSoa> onClick)
			{
				// Each button calls its handler, if any is subscribed, and then dismisses the
				// window.
				_windowComponent.AddToLeftButtonArea(MakeButton(localThemeXml.SelectSingleNode(xPath), (ButtonBase target) =>
				{
					onClick?.Invoke(this);
					_windowComponent.Dismiss();
				}));
			}
		}

		private Int32 _selectedSoaNumber;
		public Int32 selectedSoaNumber
		{
			get { return _selectedSoaNumber; }
		}

		private Int32 _selectedPageNumber;
		public Int32 selectedPageNumber
		{
			get { return _selectedPageNumber; }
		}

		/// <summary>
		/// The page chosen is the one shown: it is loaded again.
		/// </summary>
		public bool forceReload
		{
			get { return _selectedSoaNumber == _currentSoaNumber && _selectedPageNumber == _currentPageNumber; }
		}

		protected override void OnLinkClick(TextFieldBase target, string linkId, string linkText)
		{
			// The selection is stored before the base handling runs, so anything it triggers sees
			// the new numbers.
			string[] parts = linkId.Split(',');  // "soa,page"
			_selectedSoaNumber = parts[0].ToInt();
			_selectedPageNumber = parts[1].ToInt();

			base.OnLinkClick(target, linkId, linkText);
		}
	}
}
