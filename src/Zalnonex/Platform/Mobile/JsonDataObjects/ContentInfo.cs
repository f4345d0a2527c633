/*
 * Describes one content item's state for the current user, together with a list wrapper for such
 * items. Ids, grades, availability markers and the start date are all held as strings. The
 * prequiz, launch and quiz buttons each get text plus disabled and hidden flags, and the prequiz
 * and quiz buttons also carry a grade string and a has-grade flag.
 */
using System;
using System.Collections.Generic;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.JsonDataObjects
{
    [Serializable]
    public class ContentInfo : BaseJsonDataObject
    {
        public string content_id;
        public string content_quiz_available;
        public string content_name;
        public string content_title;
        public string content_type;
        public string content_platform;
        public string content_skill_pdf_available;
        public string quiz_grade;
        public string prequiz_grade;
        public string skill_tracking_grade;
        public string user_skill_grade_id;
        public string user_content_date_started;
        public string quiz_id;
        public string prequiz_id;
        public string eassessment_grade;
        public string eassessment_id;
        public bool prequiz_button_has_grade;
        public bool quiz_button_has_grade;
        public string prequiz_button_grade;
        public string quiz_button_grade;
        public string prequiz_button_text;
        public string launch_button_text;
        public string quiz_button_text;
        public bool prequiz_disabled;
        public bool launch_disabled;
        public bool quiz_disabled;
        public bool prequiz_hidden;
        public bool launch_hidden;
        public bool quiz_hidden;
    }

    [Serializable]
    public class ContentInfoList : IJsonDataObjectList
    {
        public List<ContentInfo> contentInfo = new List<ContentInfo>();

        public void Unescape()
        {
            // The loop variable has the same name as the field, so the field is reached through
            // this.contentInfo. Each element is cast to IJsonDataObject and unescaped in list
            // order.
            foreach (ContentInfo contentInfo in this.contentInfo)
            {
                ((IJsonDataObject)contentInfo).Unescape();
            }
        }
    }
}
