/*
 * Holds the content model and CSS-class rules for turning InDesign HTML exports into page XML. SOA
 * accumulates XML text for one container. It opens a tab-indented page element on the first
 * content or on each BeginPage, and closes the previous page before opening another. Its content
 * getter patches the ending on read: it closes an open page, cuts a trailing empty begin tag, and
 * strips page tags entirely for self-review containers. Skill and activity containers ignore all
 * writes. Css maps a paragraph class name to a role by case-insensitive exact or prefix matching
 * against fixed lists.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Xsl;

namespace Zalnonex.Platform.Devplat.Utilities.ModuleCreation
{
  public static class InDesign
  {
    // class SOA should embody one SOA/container element.
    private class SOA
    {
      /// <summary>
      /// Both tags include the leading tab and the trailing newline, so the EndsWith checks only
      /// match text written through these constants.
      /// </summary>
      const string BEGIN_PAGE_XML = "\t<page>\n";
      const string END_PAGE_XML   = "\t</page>\n";

      /// <summary>
      /// Raw accumulated XML; read it through content, which closes or trims the last page.
      /// </summary>
      private string _content = "";
      public string content
      {
        get
        {
          // Self-review containers have every page tag removed, leaving only titles and added
          // text; ToLower makes the type check case-insensitive.
          if (type.ToLower() == "self-review") {
            return _content.Replace(BEGIN_PAGE_XML,"").Replace(END_PAGE_XML,"");
          }
          // Already closed, so it is returned unchanged.
          if (_content.EndsWith(END_PAGE_XML)) {
            return _content;
          }
          // A page was opened with nothing after it: the begin tag and the one character before it
          // are cut off. For example, "\t</page>\n\t<page>\n" (17 characters) becomes its first 8,
          // "\t</page>".
          if (_content.EndsWith(BEGIN_PAGE_XML)) {
            return _content.Substring(0, _content.Length - 1 - BEGIN_PAGE_XML.Length);
          }
          // An open page with content is closed only in the returned string; _content is
          // unchanged, so later writes still see the page open.
          if (_content.Contains(BEGIN_PAGE_XML)) {
            return _content + END_PAGE_XML;
          }
          // Reached only for empty content, since both writers put a begin tag before anything
          // else.
          return _content;
        }
      }
      /// <summary>
      /// "skill" and "activity" in any case make the object ignore input; "self-review" strips page
      /// tags on read.
      /// </summary>
      public string type = "";
      public string title = "";
      public string segmentTitle = "";
      public string outputFileName = "";

      /// <summary>
      /// Starts a page, optionally with a title element. If the content already ends with an empty
      /// begin tag, the title goes into that page instead of opening another, so repeated calls
      /// make no empty pages.
      /// </summary>
      public void BeginPage(string title = null)
      {
        if (!isSkillOrActivity)
        {
          if (_content.EndsWith(BEGIN_PAGE_XML))
          {
            // Null or empty titles write nothing.
            if (title != null && title != "")
            {
              _content = _content + "\t\t<title>" + title + "</title>\n";
            }
          }
          else
          {
            // Empty content needs no closing tag, and content ending in an end tag is already
            // closed.
            if (!_content.EndsWith(END_PAGE_XML) && _content != "") {
              _content += END_PAGE_XML;
            }
            _content += BEGIN_PAGE_XML;
            if (title != null && title != "")
            {
              _content = _content + "\t\t<title>" + title + "</title>\n";
            }
          }
        }
      }

      /// <summary>
      /// Appends raw text to the current page, opening the first page if nothing has been written
      /// yet. Null or empty values are ignored, so they never open a page on their own.
      /// </summary>
      public void AddContent(string value)
      {
        if (!isSkillOrActivity)
        {
          if (value != null && value != "")
          {
            if (_content == "")
            {
              _content += BEGIN_PAGE_XML;
            }
            _content += value;
          }
        }
      }


      private bool isSkillOrActivity
      {
        // Case-insensitive; every other type, including empty, accepts content.
        get { return type.ToLower() == "skill" || type.ToLower() == "activity"; }
      }
    }



    /// <summary>
    /// Integer status codes: 0 for success and 1 to 5 for the failure kinds named.
    /// </summary>
    private enum ReturnCode : int
    {
      Success = 0,
      BadSourceFileName = 1,
      MalformedHtml = 2,
      CopyError = 3,
      ReadError = 4,
      WriteError = 5
    }


    
    // These "Css" classes are here as a sort of documentation of the InDesign css conventions
    // That platform uses to figure out how things should be grouped, etc.  Inside the convert method,
    // They're addressed through convenient my-friendly method names.  But public interface is open
    // if anyone else wants to use it.
    private static class Css
    {
      /// <summary>
      /// Each role has an exact-name list and a prefix list. An empty list matches nothing, so most
      /// roles rely on only one kind.
      /// </summary>
      private static readonly List<string> UNIT_TITLE_EQUALS_CLASS =          new List<string>(new string[] { "COVER_TITLE_UNIT", "TITLE_UNIT" });
      private static readonly List<string> UNIT_TITLE_STARTS_WITH_CLASS =     new List<string>(new string[] { });
      private static readonly List<string> LAP_TITLE_EQUALS_CLASS =           new List<string>(new string[] { "COVER_TITLE_LAP_TITLE", "TITLE_LAP_TITLE" });
      private static readonly List<string> LAP_TITLE_STARTS_WITH_CLASS =      new List<string>(new string[] { });
      private static readonly List<string> SEGMENT_TITLE_EQUALS_CLASS =       new List<string>(new string[] { "SEGMENT_TITLE", "HEADERS_SEGMENT_TITLE" });
      private static readonly List<string> SEGMENT_TITLE_STARTS_WITH_CLASS =  new List<string>(new string[] { });
      private static readonly List<string> OBJECTIVE_TYPE_EQUALS_CLASS =      new List<string>(new string[] { "OBJ_BOX", "HEADERS_OBJ_BOX" });
      private static readonly List<string> OBJECTIVE_TYPE_STARTS_WITH_CLASS = new List<string>(new string[] { });
      private static readonly List<string> SOA_TITLE_EQUALS_CLASS =           new List<string>(new string[] { "HEAD_LEVEL_1", "HEAD_LEVEL-1_2", "HEAD_LEVEL_1-2", "HEAD_LEVEL_3", "HEADERS_HEAD_LEVEL_1", "HEADERS_HEAD_LEVEL-1_2", "HEADERS_HEAD_LEVEL_1-2", "HEADERS_HEAD_LEVEL_3" });
      private static readonly List<string> SOA_TITLE_STARTS_WITH_CLASS =      new List<string>(new string[] { });
      private static readonly List<string> ACTIVITY_OR_BRANCH_EQUALS_CLASS =  new List<string>(new string[] { });
      /// <summary>
      /// Prefix match: any class beginning with head_level_2 in any case counts as an activity or
      /// branch.
      /// </summary>
      private static readonly List<string> ACTIVITY_OR_BRANCH_STARTS_WITH_CLASS = new List<string>(new string[] { "HEAD_LEVEL_2", "HEADERS_HEAD_LEVEL_2" });
      private static readonly List<string> SELF_REVIEW_TITLE_EQUALS_CLASS =   new List<string>(new string[] { "HL1_SELF_REVIEW", "HEADERS_HL1_SELF_REVIEW" });
      private static readonly List<string> SELF_REVIEW_TITLE_STARTS_WITH_CLASS = new List<string>(new string[] { });
      private static readonly List<string> SELF_REVIEW_QUESTION_EQUALS_CLASS = new List<string>(new string[] { "NUM_SELF_REVIEW", "BODY_NUM_SELF_REVIEW" });
      private static readonly List<string> SELF_REVIEW_QUESTION_STARTS_WITH_CLASS = new List<string>(new string[] { });
      private static readonly List<string> TB_EQUALS_CLASS =                  new List<string>(new string[] { });
      private static readonly List<string> TB_STARTS_WITH_CLASS =             new List<string>(new string[] { "Body_Text", "BODY_Body_Text", "Body_List_Ind" });
      private static readonly List<string> SKILL_OR_ACTIVITY_STEP_EQUALS_CLASS = new List<string>(new string[] { "NUM_ONE", "NUM-PARA-FST" });
      private static readonly List<string> SKILL_OR_ACTIVITY_STEP_STARTS_WITH_CLASS = new List<string>(new string[] { "NUM_TWO", "NUM_ONE_LINE", "NUM_TWO_LINE" });
      private static readonly List<string> NOTE_CAUTION_WARNING_HEADER_EQUALS_CLASS = new List<string>(new string[] { "CAUTION_HEAD", "BODY_CAUTION_HEAD" });
      private static readonly List<string> NOTE_CAUTION_WARNING_HEADER_STARTS_WITH_CLASS = new List<string>(new string[] { });
      private static readonly List<string> NOTE_CAUTION_WARNING_BOTTOM_BAR_AND_PROCEDURE_OVERVIEW_EQUALS_CLASS = new List<string>(new string[] { "CAUTION_BOTTOM_BAR", "BODY_CAUTION_BOTTOM_BAR" });
      private static readonly List<string> NOTE_CAUTION_WARNING_BOTTOM_BAR_AND_PROCEDURE_OVERVIEW_STARTS_WITH_CLASS = new List<string>(new string[] { });
      private static readonly List<string> IMAGE_EQUALS_CLASS =               new List<string>(new string[] { "CAPTIONS_CUTLINE_6-5_WIDE", "CUTLINE_CUTLINE_5_inch" });
      /// <summary>
      /// Comparisons lowercase both sides, so the casing of the entries in these lists does not
      /// matter.
      /// </summary>
      private static readonly List<string> IMAGE_STARTS_WITH_CLASS =          new List<string>(new string[] { "cutline" });

      public static bool IsUnitTitleClass(string className) { return Check(className, UNIT_TITLE_EQUALS_CLASS, UNIT_TITLE_STARTS_WITH_CLASS); }
      public static bool IsLapTitleClass(string className) { return Check(className, LAP_TITLE_EQUALS_CLASS, LAP_TITLE_STARTS_WITH_CLASS); }
      public static bool IsSegmentTitleClass(string className) { return Check(className, SEGMENT_TITLE_EQUALS_CLASS, SEGMENT_TITLE_STARTS_WITH_CLASS); }
      public static bool IsObjectiveTypeClass(string className) { return Check(className, OBJECTIVE_TYPE_EQUALS_CLASS, OBJECTIVE_TYPE_STARTS_WITH_CLASS); }
      public static bool IsSoaTitleClass(string className) { return Check(className, SOA_TITLE_EQUALS_CLASS, SOA_TITLE_STARTS_WITH_CLASS); }
      public static bool IsActivityOrBranchClass(string className) { return Check(className, ACTIVITY_OR_BRANCH_EQUALS_CLASS, ACTIVITY_OR_BRANCH_STARTS_WITH_CLASS); }
      public static bool IsSelfReviewTitleClass(string className) { return Check(className, SELF_REVIEW_TITLE_EQUALS_CLASS, SELF_REVIEW_TITLE_STARTS_WITH_CLASS); }
      public static bool IsSelfReviewQuestionClass(string className) { return Check(className, SELF_REVIEW_QUESTION_EQUALS_CLASS, SELF_REVIEW_QUESTION_STARTS_WITH_CLASS); }
      public static bool IsTbClass(string className) { return Check(className, TB_EQUALS_CLASS, TB_STARTS_WITH_CLASS); }
      public static bool IsSkillOrActivityStepClass(string className) { return Check(className, SKILL_OR_ACTIVITY_STEP_EQUALS_CLASS, SKILL_OR_ACTIVITY_STEP_STARTS_WITH_CLASS); }
      public static bool IsNoteCautionWarningHeaderClass(string className) { return Check(className, NOTE_CAUTION_WARNING_HEADER_EQUALS_CLASS, NOTE_CAUTION_WARNING_HEADER_STARTS_WITH_CLASS); }
      public static bool IsNoteCautionWarningBottomBarAndProcedureOverviewClass(string className) { return Check(className, NOTE_CAUTION_WARNING_BOTTOM_BAR_AND_PROCEDURE_OVERVIEW_EQUALS_CLASS, NOTE_CAUTION_WARNING_BOTTOM_BAR_AND_PROCEDURE_OVERVIEW_STARTS_WITH_CLASS); }
      public static bool IsImageClass(string className) { return Check(className, IMAGE_EQUALS_CLASS, IMAGE_STARTS_WITH_CLASS); }

      /// <summary>
      /// Returns true if the name equals any exact entry or starts with any prefix entry. className
      /// must not be null, because it is lowercased.
      /// </summary>
      private static bool Check(string className, List<string> equalsClassChoices, List<string> startsWithClassChoices)
      {
        if (EqualsAny(className, equalsClassChoices)) { return true; }
        if (StartsWithAny(className, startsWithClassChoices)) { return true; }
        return false;
      }

      private static bool StartsWithAny(string className, List<string> choices)
      {
        // Both sides are lowercased, so "BODY_TEXT_2" starts with "Body_Text".
        var choice = className.ToLower();
        foreach (string cls in choices) {
          if (choice.StartsWith(cls.ToLower())) { return true; }  
        }
        return false;
      }

      private static bool EqualsAny(string className, List<string> choices)
      {
        // Case-insensitive equality, so "obj_box" matches "OBJ_BOX".
        var choice = className.ToLower();
        foreach (string cls in choices) {
          if (choice == cls.ToLower()) { return true; }  
        }
        return false;
      }
    }
  }
}
