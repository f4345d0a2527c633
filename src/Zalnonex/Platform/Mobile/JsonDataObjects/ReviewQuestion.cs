/*
 * A reviewed question with its number, text, note, the user's answer as an int and a list of
 * ReviewAnswer entries. That list has no initializer, so it stays null until assigned.
 */
using System;
using System.Collections.Generic;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.JsonDataObjects
{
    [Serializable]
    public class ReviewAnswer : BaseJsonDataObject
    {
        public string answer_text;
        public string answer_correct;
    }

    [Serializable]
    public class ReviewQuestion : BaseJsonDataObject
    {
        public int question_number;
        public string question_text;
        public int user_answer;
        public List<ReviewAnswer> answers;
        public string question_note;
    }
}
