/*
 * Holds one answer choice of an assessment question: its id and its text.
 */
using System;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.JsonDataObjects
{
    [Serializable]
    public class AssessmentAnswer : BaseJsonDataObject
    {
        public string answer_id;
        public string answer_text;
    }
}
