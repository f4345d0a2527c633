/*
 * Singleton that loads one glossary XML per theme, indexes its entries by word count, and rewrites
 * text so that glossary terms become styled links. Initialize stores the theme nodes and link
 * styling and starts an asynchronous XmlFile load. When the load finishes,
 * OnGlossaryXmlLoadComplete builds the per-word-count dictionaries, prunes definitions by
 * category, merges everything into a sorted dictionary, sets _isLoaded and raises
 * OnGlossaryLoadComplete. Until then, most public methods do nothing or return a default. The
 * shared _usedTerms list makes each term link only once until ClearUsedTerms or Reset rebuilds it
 * from the disabled-term lists. Link clicks open or retarget the static main and popup windows.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UnityCallbackDispatchers;
using Zalnonex.Platform.UserInterface.Windows;
using UnityEngine;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.Utilities
{
    public class Glossary
	{
		/// <summary>
		/// Passed only to XmlFile when the glossary XML is loaded.
		/// </summary>
		private MonoBehaviour _coroutineTarget;
		private XmlNode _fullThemeXml;
		private XmlNode _localThemeXml;
		
		private static Glossary		_instance;
		private bool				_isInitialized;
		/// <summary>
		/// Filled from the comma list given to Initialize. Definitions whose classid is absent here
		/// are pruned at load time.
		/// </summary>
		private List<string> 		_enabledCategories;
		private string 				_xmlsPath;
		private string 				_graphicsPath;
		private XmlNode 			_xml;
		private	bool 				_isLoaded = false;
		/// <summary>
		/// Bucket i maps term text to entry for terms of i space-separated words. Bucket 0 is never
		/// filled and serves as the miss result for out-of-range word counts.
		/// </summary>
		private Dictionary<string, XmlNode>[]	_glossaryDictionaries;
		/// <summary>
		/// Union of all buckets after pruning. It is used to build the main window's term list.
		/// </summary>
		private SortedDictionary<string, XmlNode>	_glossaryDictionary;
		
		/// <summary>
		/// Static, so at most one popup and one main window are tracked; opening another dismisses
		/// the one already open.
		/// </summary>
		private static GlossaryPopupDefinitionWindow	_glossaryPopupDefinitionWindowComponent;
		private static GlossaryMainWindow				_glossaryMainWindowComponent;
		
		/// <summary>
		/// Terms already linked or disabled. IsATermToHighlight refuses any term that TermsMatch
		/// pairs with an entry here.
		/// </summary>
		private List<string>	_usedTerms = new List<string>();
		
		/// <summary>
		/// Defaults only; Initialize replaces both with the theme's hot_text styling.
		/// </summary>
		private string	linkFormatBegin = "<color=#0000FF>";
		private string	linkFormatEnd = "</color>";

		/// <summary>
		/// Comma-joined lists that accumulate across calls and are re-added to _usedTerms by every
		/// ClearUsedTerms and Reset.
		/// </summary>
		private string _unitDisabledTerms = "";
		private string _lapDisabledTerms = "";
		
		/// Prevents a default instance of the <see cref="Glossary"/> class from being created.
		private Glossary () { }

		/// Gets the singleton instance.
		public static Glossary Instance
		{
			// Created on first access.
			get { return _instance ?? (_instance = new Glossary()); }
		}
		
		private event Action<Glossary> _onGlossaryLoadComplete;
		
		public event Action<Glossary> OnGlossaryLoadComplete
		{
			add	{ _onGlossaryLoadComplete += value; }				
			remove { _onGlossaryLoadComplete -= value; }
		}

		public void Initialize(MonoBehaviour coroutineTarget, XmlNode fullThemeXml, XmlNode localThemeXml, string xmlsPath, string graphicsPath, string enabledCategories )
		{
			// Since the MTC can send multiple topics with glossary PDFs, 
			// we need it to reload with the new PDF if this function is called more than once.
			if (_isLoaded) {
				// Clearing the flag makes every load-gated method a no-op until the newly
				// requested XML finishes loading.
				_isLoaded = false;
			}
			// Make sure we are not already initialized.
            if (_isInitialized) {
                throw new InvalidOperationException("Singleton " + GetType().Name +
                    " component is already initialized");
            }
            
            // In case we are on a new topic now, reset windows and definitions so everything is up to date.
            GlossaryPopupDefinitionWindow.ClearHistory();

			_coroutineTarget   = coroutineTarget;
			_fullThemeXml = fullThemeXml;
			_localThemeXml = localThemeXml;
			
			//Parsing the enabled categories to a list
			_enabledCategories = new List<string>();
			foreach (string category in enabledCategories.SplitCommaDelimitedList()) {
				_enabledCategories.AddUnique(category);
			}
			
			_xmlsPath = xmlsPath;
			_graphicsPath = graphicsPath;
			
			XmlFile xmlFile = new XmlFile ( _coroutineTarget );
			
			xmlFile.OnComplete += OnGlossaryXmlLoadComplete;
			// The path is plain concatenation, so xmlsPath must already end with any separator the
			// file name needs. Loading completes later, in OnGlossaryXmlLoadComplete.
			xmlFile.LoadPath( _xmlsPath + localThemeXml.GetString( "file" ) );

			//LineWorker formatting call
			string hyperlinkTextColor = localThemeXml.GetString( "hot_text/color" );
			// For example, "0x3366CC" becomes "#3366CC".
			hyperlinkTextColor = "#" + hyperlinkTextColor.Replace("0x", "");
			
			string style = localThemeXml.GetString( "hot_text/style" ).ToLower();
			string link_close = "";
			string link_open = "";
			// Opening tags are appended and closing tags prepended, so they nest correctly: "bold
			// underline" gives "<b><u>" and "</u></b>".
			if (style.Contains("bold")) {
				link_open += "<b>";
				link_close = "</b>" + link_close;
			}
			if (style.Contains("italic")) {
				link_open += "<i>";
				link_close = "</i>" + link_close;
			}
			if (style.Contains("underline")) {
				link_open += "<u>";
				link_close = "</u>" + link_close;
			}
			
			// The color tag is innermost, inside any b, i or u tags.
			linkFormatBegin = link_open + "<color=" + hyperlinkTextColor + ">";
			linkFormatEnd = "</color>" + link_close;
		}

		/// <summary>
		/// The order matters. Buckets must exist before pruning, because pruning deletes keys from
		/// them. Merging happens after pruning, so removed entries never reach the sorted
		/// dictionary.
		/// </summary>
		private void OnGlossaryXmlLoadComplete( XmlFile target )
		{
			_xml = target.xml;

			PopulateGlossaryXmls();
			RemoveUnneededDefinitions();
			
			_glossaryDictionary = new SortedDictionary<string, XmlNode>();
			
			for (int i = 0; i < _glossaryDictionaries.Length; ++i)
			    _glossaryDictionary.Merge(_glossaryDictionaries[i]);

			// The flag is set before dispatch so that handlers can call load-gated methods such as
			// Reset or HighlightGlossaryTerms.
			_isLoaded = true;

			DispatchCompleteEvent();
		}

		private void DispatchCompleteEvent()
		{
			if (_onGlossaryLoadComplete != null)
			{
				_onGlossaryLoadComplete( this );
			}
		}

		/// <summary>
		/// Appends to the accumulated list, so "a,b" followed by "c" gives "a,b,c". With
		/// clearExistingList, the list and _usedTerms are reset first, and ClearUsedTerms re-adds
		/// the lap list. The whole accumulated list is then added to _usedTerms, not just the new
		/// part.
		/// </summary>
		public void AddUnitDisabledTerms(string commaSeparatedList, bool clearExistingList = false)
		{
			if (!_isLoaded) {
				return;
			}
			if (clearExistingList) {
				_unitDisabledTerms = "";
				ClearUsedTerms();
			}
			if (_unitDisabledTerms != "") {
				_unitDisabledTerms += ",";
			}
			_unitDisabledTerms += commaSeparatedList;
			this.AddDisabledTermsListToUsedTermsArray(_unitDisabledTerms);
		}
		
		/// <summary>
		/// Same as AddUnitDisabledTerms, but for the lap list.
		/// </summary>
		public void AddLapDisabledTerms(string commaSeparatedList, bool clearExistingList = false)
		{
			if (!_isLoaded) {
				return;
			}
			if (clearExistingList) {
				_lapDisabledTerms = "";
				ClearUsedTerms();
			}
			if (_lapDisabledTerms != "") {
				_lapDisabledTerms += ",";
			}
			_lapDisabledTerms += commaSeparatedList;
			this.AddDisabledTermsListToUsedTermsArray(_lapDisabledTerms);
		}

		/// <summary>
		/// Sizes the bucket array from the entry with the most words: a longest term "a b c d"
		/// gives 4 words and five buckets, 0 to 4. Redirect entries are marked and receive copies
		/// of their target's definitions. Each entry with a term and a first definition text then
		/// goes into the bucket for its word count.
		/// </summary>
		private void PopulateGlossaryXmls()
		{
			//determine the maximum number of terms in one entry in case we have legacy entries
			//that use more than 3
			XmlNodeList terms = _xml.SelectNodes("entry");
			int numberOfWordsInTheLongestTerm = 0;
			
			foreach( XmlNode term in terms ) 
			{
				numberOfWordsInTheLongestTerm = Mathf.Max( numberOfWordsInTheLongestTerm, term.GetString( "term" ).Split( ' ' ).Length );
			}
			
			//we are searching for matches starting with the largest number
			//of words and values in the dictionaries
			_glossaryDictionaries = new Dictionary<string, XmlNode>[numberOfWordsInTheLongestTerm + 1];
			for(int i = 0; i < numberOfWordsInTheLongestTerm + 1; ++i)
			{
				_glossaryDictionaries[i] = new Dictionary<string, XmlNode>();
			}

			foreach( XmlNode entry in _xml.SelectNodes("entry") ) 
			{
				if (entry.GetString( "redirect" ).Length > 0)
				{
					// The isRedirect marker is read later by
					// GetGlossaryDictionaryWithoutRedirectedTerms to keep redirects out of the
					// main window list.
					entry.AppendChild( "<isRedirect>true</isRedirect>" );
					AddDefinitionsToEntry( entry, GetDefinitions(entry) );
				}
				// A redirect entry that received definitions above now passes this check, so it is
				// indexed under its own term.
				if (entry.GetString( "term" ) != "" && entry.GetString( "definition/text" ) != "")
				{
					int numberOfWords = entry.GetString( "term" ).Split( ' ' ).Length;
					
					if(numberOfWords > 0 && numberOfWords < numberOfWordsInTheLongestTerm + 1)
					{
						AddEntry( ref _glossaryDictionaries[numberOfWords], entry );
					}
				}
			}
		}
		
		/// <summary>
		/// Drops definitions whose classid is not enabled. While ALWAYS_INCLUDE_GENERAL_DEFINITIONS
		/// is true, GEN definitions are skipped before the removal test. If the definition is its
		/// entry's only one, the whole entry is removed from the XML and from its bucket.
		/// </summary>
		private void RemoveUnneededDefinitions()
		{
			// Remove definitions not to be seen in this doc
			XmlNodeList definitions = _xml.SelectNodes("entry/definition");
			
			for (int i = definitions.Count - 1; i >= 0; --i) {
				XmlNode definition = definitions[i];
				
				string classId = definition.GetString("classid");
				
				if (ALWAYS_INCLUDE_GENERAL_DEFINITIONS && classId == "GEN") {
					continue;
				}
				
				if (classId == "GEN" || !_enabledCategories.Contains(classId)) {
					if (definition.ParentNode.SelectNodes("definition").Count == 1) {
						// Remove the entry
						string term = definition.ParentNode.GetString("term");
						
						Dictionary<string, XmlNode> termDictionary = _glossaryDictionaries[term.Split(' ').Length];
						// The bucket entry is removed only when it maps to this exact node. A
						// later duplicate entry was folded into the first one and never became the
						// key.
						if (termDictionary.ContainsKey(term) && termDictionary[term] == definition.ParentNode) {
							termDictionary.Remove(term);
						}
						
						definition.ParentNode.ParentNode.RemoveChild(definition.ParentNode);
					} else {
						// Remove the definition
						definition.ParentNode.RemoveChild(definition);
					}
				}
			}
		}

		/// <summary>
		/// The first entry seen for a term stays as the key. Later entries with the same term only
		/// add their definitions to it, through any redirect.
		/// </summary>
		private void AddEntry( ref Dictionary<string, XmlNode> dictionary, XmlNode entry )
		{
			string term = entry.GetString( "term" );
			
			if( dictionary.ContainsKey( term ) )
			{
				AddDefinitionsToEntry( dictionary[term], GetDefinitions( entry ) );
			}
			else
			{
				dictionary.Add(term, entry);
			}
		}

		/// <summary>
		/// A definition is added only if no existing definition has the same text, compared
		/// exactly. The added nodes come from a clone made in FollowRedirect, so the source entry
		/// keeps its own definitions.
		/// </summary>
		private void AddDefinitionsToEntry( XmlNode entry, XmlNodeList definitions )
		{
			foreach( XmlNode toBeAdded in definitions )
			{
				bool add = true;
				XmlNodeList classes = entry.SelectNodes("definition");
				foreach( XmlNode existing in classes )
				{
					if(toBeAdded.GetString( "text" ) == existing.GetString( "text" ))
					{
						add = false;
						break;
					}
				}

				if( add == true )
				{
					entry.AppendChild(toBeAdded);
				}
			}
		}

		private XmlNodeList GetDefinitions( XmlNode entry )
		{
			return FollowRedirect(entry).SelectNodes("definition");
		}
		
		// Follows any redirects and returns entry containing actual definitions.
		private XmlNode FollowRedirect(XmlNode entryToFollow) {
			string myKeyTerm = entryToFollow.GetString("term").ToLower();
			string newKeyTerm = entryToFollow.GetString("redirect").ToLower();
			bool needToLoop = false;
			List<string> visitedTerms = new List<string>();
			
			if (newKeyTerm == "") {
				return entryToFollow.Clone();
			}
			
			do {
				needToLoop = false;
				
				foreach(XmlNode child in _xml.SelectNodes("entry") ) {
					if (child.GetString("term").ToLower() == newKeyTerm) {
						if (child.GetString("definition/text") != "") {
							return child.Clone();
						} else if (child.GetString("redirect").ToLower() != myKeyTerm && 
								   child.GetString("redirect").ToLower() != child.GetString("term").ToLower() &&
								   !visitedTerms.Contains(child.GetString("redirect").ToLower())) {
							needToLoop = true;
							visitedTerms.Add(newKeyTerm);
							newKeyTerm = child.GetString("redirect").ToLower();
							break;
						}
					}
				}
			} while (needToLoop);
			
			// Used when the chain ends without text: a placeholder entry with one empty GEN
			// definition, created in the glossary's own document.
			return ("<entry><term>" + entryToFollow.GetString("term") + "</term><definition><classid>GEN</classid><text></text></definition></entry>").Create(_xml.OwnerDocument);
		}

		/// <summary>
		/// Splits on single spaces and, at each word, tries windows of 6 words down to 1, longest
		/// first. Leading and trailing punctuation is stripped before lookup. On a match, the text
		/// becomes a link and i skips the matched words. When nothing matches, the last window (j
		/// equal to 1) leaves the single word and its punctuation to be written back unchanged.
		/// Example: in "the (Heart Rate) rose", at i equal to 1 the two-word window yields "(",
		/// "Heart Rate" and ")".
		/// </summary>
		public string HighlightGlossaryTerms(string tBoxStr, string ignoreTxt = "", string disableTermAttribute = "", bool addToUsedTerms = true, List<string> termsFoundInThisString = null)
		{
			if (!_isLoaded) {
				return tBoxStr;
			}
			if (_localThemeXml.GetBool("disable_popup_term_linking", false)) {
				return tBoxStr;
			}

			List<string> oldUsedTerms = null;
			
			// Snapshot that is restored at the end, so neither ignoreTxt nor the terms linked in
			// this call affect later calls.
			if (!addToUsedTerms) {
				oldUsedTerms = new List<string>();
				oldUsedTerms.AddRange(_usedTerms);
			}

			string retVal = "";
			
			// Remove double spaces
			tBoxStr = tBoxStr.ReplaceRegex("/  /", " ");
			
			//While my regex solution to find substring search is slow.
			//splitting a string can speed this up if the glossary xml is large
			string[] parts = tBoxStr.Split(' ');
			string openingMarks = "";
			string closingMarks = "";
			string subStringToSearch = "";
			
			// ignoreTxt goes into _usedTerms and so outlasts this call when addToUsedTerms is
			// true. disableTermAttribute only blocks terms inside this call, through exitFlag.
			AddDisabledTermsListToUsedTermsArray(ignoreTxt);
			string[] disabledTerms = disableTermAttribute.SplitCommaDelimitedList();
			
			// Find sub-strings
			for ( int i = 0; i < parts.Length; ++i )
			{
				for(int j = 6; j > 0; --j)
				{
					// A window is skipped when it would run past the last word.
					if(i + j <= parts.Length)
					{
						openingMarks = "";
						closingMarks = "";
						subStringToSearch = "";
						
						//I tack the next parts.length number of strings to search
						for (int k = 0; k < j; ++k)
						{
							subStringToSearch += parts[i + k] + " ";
						}
						
						//remove any possible trailing white space
						subStringToSearch = subStringToSearch.Trim();
						
						//find the number of opening punctuations marks preceding the string
						openingMarks = "";
						// \p{P} is the Unicode punctuation category, so quotes, brackets, commas
						// and periods are all peeled off.
						while (subStringToSearch.IsMatchRegex("^\\p{P}")) {
							openingMarks += subStringToSearch.CharAt(0);
							subStringToSearch = subStringToSearch.Substring(1);
						}
						
						//find the number of closing punctuations marks after the string
						closingMarks = "";
						while (subStringToSearch.IsMatchRegex("\\p{P}$")) {
							closingMarks = subStringToSearch.CharAt(subStringToSearch.Length - 1) + closingMarks;
							subStringToSearch = subStringToSearch.Substring(0, subStringToSearch.Length - 1);
						}
						
						bool exitFlag = false;
						// Exit if the string should not be linked (it is in our bailout string)
						for (int h = 0; h < disabledTerms.Length; ++h)
						{
							if (TermsMatch(disabledTerms[h], subStringToSearch))
							{
								exitFlag = true;
								break;
							}
						}

						// Check if we are a glossary term.
						// See if our string is in the linked dictionary
						if (!exitFlag && IsATermToHighlight(subStringToSearch) )
						{
							i += j - 1; //account for the i++ at the end of the loop
							
							if (termsFoundInThisString != null) {
								termsFoundInThisString.AddUnique(subStringToSearch);
							}
							
							subStringToSearch = MakeStyledGlossaryHyperLink(subStringToSearch);
							break;
						}
					}
				}
				
				// Words are rejoined with single spaces, and there is no space before the first
				// word.
				if (retVal != "")
				{
					retVal += " ";
				}
				retVal = retVal + openingMarks + subStringToSearch + closingMarks;
			}
			
			if (!addToUsedTerms) {
				_usedTerms.Clear();
				_usedTerms.AddRange(oldUsedTerms);
			}

			return retVal;
		}
		
		/// <summary>
		/// The theme styling wraps the markup produced by MakeLink, and the link text doubles as
		/// the link id.
		/// </summary>
		private string MakeStyledGlossaryHyperLink(string linkText) {
			return linkFormatBegin + MakePlainGlossaryHyperLink(linkText) + linkFormatEnd;
		}
		
		private string MakePlainGlossaryHyperLink(string linkText) {
			return linkText.MakeLink(linkText);
		}

		
		//NOT CASE SENSITIVE - THE DEFINITION CONTAINS THE CORRECT CAPITALIZATION
		private bool IsATermToHighlight(string term) {
			term = UnspecializeCharacters(term);
			int numberOfTerms = term.Split(' ').Length;
			Dictionary<string, XmlNode> dictionary = GetDictionaryFromNumberOfTerms(numberOfTerms);
			
			if (!dictionary.ContainsKey(term)) {
				term = term.ToLower();
			}
			
			if( dictionary.ContainsKey(term) )
			{
				XmlNode foundEntry = dictionary[term]; //has the matching string with the correct case	
				if (TermsMatch(foundEntry.GetString("term"), term) || TermsMatch(foundEntry.GetString("redirect"), term)) {
					foreach (string usedTerm in _usedTerms) {
						if (TermsMatch(usedTerm, term) || TermsMatch(usedTerm, foundEntry.GetString("redirect"))) {
							AddEntryToUsedTermsArray(foundEntry);
							return false;
						}
					}
					AddEntryToUsedTermsArray(foundEntry);
					return true;
				}
				return false;
			}
			
			return false; 
		}
		
		private void AddEntryToUsedTermsArray( XmlNode newEntry )
		{
			AddStringToUsedTermsArray(newEntry.GetString("redirect"));
			AddStringToUsedTermsArray(newEntry.GetString("term"));
		}
		
		private void AddDisabledTermsListToUsedTermsArray(string s) {
			if (s.Length > 0) {
				string[] disabledTerms = s.SplitCommaDelimitedList();
				for (int i = 0; i < disabledTerms.Length; ++i) {
					AddStringToUsedTermsArray(disabledTerms[i]);
				}
			}
		}
		
		/// <summary>
		/// Blank and whitespace-only strings are never recorded.
		/// </summary>
		private void AddStringToUsedTermsArray(string s) {
			s = s.Trim();
			if (s != "") {
				_usedTerms.Add(s);
			}
		}
		
		public void Reset(XmlNode page)
		{
			if (!_isLoaded) {
				return;
			}
			ClearUsedTerms();
			AddDisabledTermsListToUsedTermsArray(_fullThemeXml.GetString("template_component/glossary/disableTerm"));
			AddDisabledTermsListToUsedTermsArray(_unitDisabledTerms);
			AddDisabledTermsListToUsedTermsArray(_lapDisabledTerms);
			if (page != null) {
				AddDisabledTermsListToUsedTermsArray(page.GetString("@disableTerm").CleanUp());
			}
			while (page != null) {
				if ( page.IsDocumentTypeSoa() ) {
					AddDisabledTermsListToUsedTermsArray(page.GetString("@disableTerm").CleanUp());
					break;
				}
				page = page.ParentNode;
			}
		}
		
		public void ClearUsedTerms()
		{
			if (!_isLoaded) {
				return;
			}
			// Replaced with a new list, then reseeded from the local theme's disableTerm list and
			// the unit and lap lists.
			_usedTerms = new List<string>();
			AddDisabledTermsListToUsedTermsArray(_localThemeXml.GetString("disableTerm"));
			AddDisabledTermsListToUsedTermsArray(_unitDisabledTerms);
			AddDisabledTermsListToUsedTermsArray(_lapDisabledTerms);
		}

		//this function is NOT case sensitive
		private bool TermsMatch(string glossaryTerm, string textTerm) {
			glossaryTerm = UnspecializeCharacters(glossaryTerm);
			textTerm = UnspecializeCharacters(textTerm);
			// If they are identical return true
			if (glossaryTerm == textTerm) { return true; }
			
			// Acronyms should not be case insensitive
			if (IsAcronym(glossaryTerm)) { return false; }
			
			if (glossaryTerm.ToLower() == textTerm.ToLower()) {
				for (int i = 0; i < glossaryTerm.Length; ++i) {
					// if glossaryTerm character is uppercase
					if (IsUpperCase(glossaryTerm.CharAt(i))) {
						// return false if textTerm character is not uppercase (because we are not irdentical)
						if (!IsUpperCase(textTerm.CharAt(i))) {
							return false;
						}
					}
				}
				return true;
			}
			
			return false;
		}
		
		private bool IsAcronym(string s) {
			return s.IsMatchRegex("[A-Z][A-Z]");
		}
		
		/// <summary>
		/// Only letters can pass, because for "1" the upper and lower forms are equal.
		/// </summary>
		private bool IsUpperCase(string s) {
			return s.ToUpper() == s && s.ToUpper() != s.ToLower();
		}

        /// <summary>
        /// While this is true, GEN definitions are never pruned by category.
        /// </summary>
        public static readonly bool ALWAYS_INCLUDE_GENERAL_DEFINITIONS = true;

        /// <summary>
        /// Maps the non-breaking and soft hyphen characters to "-" so that text containing them
        /// matches plain-hyphen keys.
        /// </summary>
        private string UnspecializeCharacters(string term) {
            term = term.Replace(Character.NON_BREAKING_HYPHEN, "-");
            term = term.Replace(Character.SOFT_HYPHEN, "-");
            return term;
        }

		/// <summary>
		/// Finds the child of categories whose element name equals the class id, with null or empty
		/// treated as GEN. If there is none, the GEN element is used; if that is missing too,
		/// "General" is returned.
		/// </summary>
		public string GetClassDescription( string classID )
        {
            if (!_isLoaded) {
                return "General";
            }
            if (classID == null || classID == "") {
                classID = "GEN";
            }
            
            foreach (XmlNode child in _localThemeXml.SelectNodes("categories/*")) {
                if (child.LocalName == classID) {
                    return child.GetString("display_text");
                }
            }
            
            foreach (XmlNode child in _localThemeXml.SelectNodes("categories/*")) {
                if (child.LocalName == "GEN") {
                    return child.GetString("display_text");
                }
            }
            
            return "General";
        }

		/// <summary>
		/// Returns the stored capitalization of the term, or "" when no entry matches.
		/// </summary>
		public string GetTerm(string term)
		{
            if (!_isLoaded) {
                return "";
            }
			return GetEntryXmlFromTerm(term).GetString("term");
		}

		public XmlNodeList GetDefinitionsList(string term)
		{
            if (!_isLoaded) {
                return null;
            }
			return GetEntryXmlFromTerm(term).SelectNodes( "definition" );
		}
		
		/// <summary>
		/// GEN definitions are temporarily given a classid made of a long run of 'z' characters so
		/// that they sort after the other ids under ordinary string order, and are renamed
		/// afterwards. This edits the stored entry's nodes in place while the method runs.
		/// </summary>
		public XmlNodeList GetDefinitionsListSortedOnClassId(string linkText)
		{
            if (!_isLoaded) {
                return null;
            }
			XmlNodeList definitions = GetDefinitionsList(linkText);

			// Get rid of the GEN category and set it aside to be added last.
			foreach (XmlNode definition in definitions) {
				if (definition.GetString("classid") == "GEN") {
					definition.SetInnerText("classid", "zzzzzzzzzzzzzzzzzzzzzzz");					
				}
			}
			definitions = definitions.Sort("classid");
			// Put the GEN category back.
			foreach (XmlNode definition in definitions) {
				if (definition.GetString("classid") == "zzzzzzzzzzzzzzzzzzzzzzz") {
					definition.SetInnerText("classid", "GEN");					
				}
			}
			
			return definitions;
		}
		
		/// <summary>
		/// Tries the exact text, then lowercase. On a miss it returns a new empty entry rather than
		/// null, so callers get "" or an empty node list.
		/// </summary>
		private XmlNode GetEntryXmlFromTerm(string term)
		{
			term = UnspecializeCharacters(term);
			int numberOfTerms = term.Split(' ').Length;
			Dictionary<string, XmlNode> dictionary = GetDictionaryFromNumberOfTerms(numberOfTerms);
			if( dictionary.ContainsKey(term) )
			{
				return dictionary[term];
			}

			term = term.ToLower();

			if( dictionary.ContainsKey(term) )
			{
				return dictionary[term];
			}
			else
			{
				return "<entry></entry>".Create();
			}
		}
		
		/// <summary>
		/// Out-of-range counts return bucket 0, which is never filled, so the lookup simply misses.
		/// </summary>
		private Dictionary<string, XmlNode> GetDictionaryFromNumberOfTerms(int numberOfTerms) {
			if (numberOfTerms <= 0 || numberOfTerms >= _glossaryDictionaries.Length) {
				return _glossaryDictionaries[0];
			}
			return _glossaryDictionaries[numberOfTerms];
		}

		/// <summary>
		/// A click inside the popup retargets the popup, and a click inside the main window
		/// retargets the main window. Any other click opens a new popup and attaches an
		/// OnDestroyDispatcher to the clicked text's GameObject, so the windows close when that
		/// text is destroyed.
		/// </summary>
		public void OnGlossaryLinkClick( TextFieldBase target, string linkId, string linkText )
		{
            if (!_isLoaded) {
                return;
            }
		    // Glossary gets kicked up, we set the term to lookup as the emphasized string.
            if (_glossaryPopupDefinitionWindowComponent != null && target.gameObject.GetComponentInParent<GlossaryPopupDefinitionWindow>() != null)
            {
                _glossaryPopupDefinitionWindowComponent.SetTerm(linkId);
            }
            else if (_glossaryMainWindowComponent != null && target.gameObject.GetComponentInParent<GlossaryMainWindow>() != null)
            {
                _glossaryMainWindowComponent.SetTerm(linkId);
            }
            else
            {
                OpenPopupWindow(linkId);
                target.gameObject.AddComponent<OnDestroyDispatcher>().OnDestroyInvoked += OnDestroyInvoked;
            }
		}

		/// <summary>
		/// Dismisses both windows and clears the static references so they can be reopened.
		/// </summary>
		private void OnDestroyInvoked(OnDestroyDispatcher dispatcher)
		{
            if (_glossaryMainWindowComponent != null)
            {
                _glossaryMainWindowComponent.Dismiss();
                _glossaryMainWindowComponent = null;
            }
            if (_glossaryPopupDefinitionWindowComponent != null)
            {
                _glossaryPopupDefinitionWindowComponent.Dismiss();
                _glossaryPopupDefinitionWindowComponent = null;
            }
		}

        public void ToggleMainWindow()
        {
            if (!_isLoaded) {
                return;
            }
            if (_glossaryMainWindowComponent != null)
            {
                _glossaryMainWindowComponent.Dismiss();
                _glossaryMainWindowComponent = null;
            }
            else
            {
                OpenMainWindow();
            }
        }
        
        /// <summary>
        /// Replaces any open main window. The fields are set after AddComponent returns, so the
        /// window's Awake runs before they are assigned.
        /// </summary>
        public void OpenMainWindow (string linkId = "") {
            if (!_isLoaded) {
                return;
            }
            if (_glossaryMainWindowComponent != null)
            {
                _glossaryMainWindowComponent.Dismiss();
                _glossaryMainWindowComponent = null;
            }
            
			GameObject glossaryComponent = new GameObject();
			glossaryComponent.transform.SetParent(Main.Instance.gameObject.transform, false );
			
            _glossaryMainWindowComponent = glossaryComponent.AddComponent<GlossaryMainWindow>();
			_glossaryMainWindowComponent.fullThemeXml = _fullThemeXml;
			_glossaryMainWindowComponent.localThemeXml  = _localThemeXml.SelectSingleNode( "main_window" );
			// Redirect entries are left out of the main window's term list.
			_glossaryMainWindowComponent.dictionary   = GetGlossaryDictionaryWithoutRedirectedTerms();
			_glossaryMainWindowComponent.linkText     = linkId;
			_glossaryMainWindowComponent.graphicsPath = _graphicsPath;
			_glossaryMainWindowComponent.xmlsPath     = _xmlsPath;
        }
        
        private SortedDictionary<string, XmlNode> GetGlossaryDictionaryWithoutRedirectedTerms()
        {
            SortedDictionary<string, XmlNode> dictionary = new SortedDictionary<string, XmlNode>();
            foreach (KeyValuePair<string, XmlNode> pair in _glossaryDictionary)
            {
                if (!pair.Value.GetBool("isRedirect", false))
                {
                    dictionary.Add(pair.Key, pair.Value);
                }
            }
            return dictionary;
        }
        
        /// <summary>
        /// Same construction as OpenMainWindow, but for the popup. It receives no dictionary, only
        /// the term to show.
        /// </summary>
        private void OpenPopupWindow(string linkId = "") {
            if (_glossaryPopupDefinitionWindowComponent != null)
            {
                _glossaryPopupDefinitionWindowComponent.Dismiss();
                _glossaryPopupDefinitionWindowComponent = null;
            }
            GameObject glossaryComponent = new GameObject();
			glossaryComponent.transform.SetParent(Main.Instance.gameObject.transform, false );
            
            _glossaryPopupDefinitionWindowComponent = glossaryComponent.AddComponent<GlossaryPopupDefinitionWindow>();
			_glossaryPopupDefinitionWindowComponent.fullThemeXml = _fullThemeXml;
			_glossaryPopupDefinitionWindowComponent.localThemeXml  = _localThemeXml.SelectSingleNode( "popup_definition_window" );
			_glossaryPopupDefinitionWindowComponent.linkText     = linkId;
			_glossaryPopupDefinitionWindowComponent.graphicsPath = _graphicsPath;
			_glossaryPopupDefinitionWindowComponent.xmlsPath     = _xmlsPath;
        }
	}
}
