/*
 * Describes one e-assessment item by its content and course ids, names and titles. EAssessmentList
 * starts with an empty list, and its Unescape casts each entry to IJsonDataObject and calls
 * Unescape on it.
 */
using System;
using System.Collections.Generic;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.JsonDataObjects
{
    [Serializable]
    public class EAssessment : BaseJsonDataObject
    {
        public string content_name;
        public string content_title;
        public string course_id;
        public string content_id;
        public string course_title;
    }

    [Serializable]
    public class EAssessmentList : IJsonDataObjectList
    {
        public List<EAssessment> eAssessments = new List<EAssessment>();

        public void Unescape()
        {
            foreach (var eAssessment in eAssessments)
            {
                ((IJsonDataObject)eAssessment).Unescape();
            }
        }
    }
}
