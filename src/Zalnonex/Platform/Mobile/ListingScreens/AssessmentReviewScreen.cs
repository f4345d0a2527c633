/*
 * Fetches a quiz review from the LMS when the screen starts and renders it as one rich-text block.
 * The block holds a summary (question counts, grade or submission status, date, time taken, review
 * objectives), followed by every question with its answers colored by correctness and by the
 * user's choice. The caller must set courseId, contentId and quizType before startup:
 * VerifyDependencies requires all three, and Start passes them to ReviewAssessment. On success the
 * text goes into the scrollable container and the loading message is hidden. On failure the error
 * is shown and handled. When the response allows a retake, a button is added that raises
 * OnQuizSelected with this screen.
 */
using System;
using Zalnonex.Platform.Mobile.JsonDataObjects;
using Zalnonex.Platform.Mobile.Lms;
using Zalnonex.Platform.Responders.Factories;
using Zalnonex.Platform.UserInterface.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    /**
     * Presents a list screen containing a list of reviews (potentially more than one if quizzes
     * have already been taken.)
     */
    public class AssessmentReviewScreen : ListingScreenBase
    {
        /// <summary>
        /// Raised only by the Retake Quiz button. It passes this screen so a subscriber can read
        /// courseId and contentId to start the quiz again.
        /// </summary>
        private event Action<AssessmentReviewScreen> _onQuizSelected;
        
        private string _courseId;
        private string _contentId;
        private string _quizType;
        
        // **************************************************************************************
        //                                         ACCESSORS
        // **************************************************************************************


        public event Action<AssessmentReviewScreen> OnQuizSelected
        {
            add { _onQuizSelected += value; }
            remove { _onQuizSelected -= value; }
        }

        public string courseId
        {
            get { return _courseId; }
            set { _courseId = value; }
        }
        
        public string contentId
        {
            get { return _contentId; }
            set { _contentId = value; }
        }
        
        public string quizType
        {
            // Outside callers can set this but not read it. It is read only inside this class,
            // when the review is requested in Start.
            private get { return _quizType; }
            set { _quizType = value; }
        }

        // **************************************************************************************
        //                                  PUBLIC METHODS
        // **************************************************************************************

        protected override void VerifyDependencies()
        {
            base.VerifyDependencies();
            
            // Each identifier is forwarded unchanged to ReviewAssessment in Start, so a missing
            // value is caught by the contract here instead of by the request.
            Contract.Requires(_courseId != null, "_courseId is not null");
            Contract.Requires(_contentId != null, "_contentId is not null");
            Contract.Requires(_quizType != null, "_quizType is not null");
        }

        // **************************************************************************************
        //                                 PROTECTED METHODS
        // **************************************************************************************

        protected override void Start()
        {
            base.Start();
            // In the success path the text is built before HideMessage runs, so the loading
            // message is removed only once the review is in the container.
            zalnonexLms.ReviewAssessment(courseId, contentId, quizType, 
                delegate (ZalnonexLmsResponse response)
                {
                    ShowReview(response);
                    HideMessage();
                }, delegate (ZalnonexLmsError error)
                {
                    ShowErrorMessage(error);
                    HandleError(error);
                });
        }

        // **************************************************************************************
        //                                  PRIVATE METHODS
        // **************************************************************************************
        
        /**
         * This function formats the output of the Review Screen.
         */
        private void ShowReview(ZalnonexLmsResponse response)
        {
            /*
             * Print the Correct/Incorrect Answers
             */
            string answerAttempts = "";
			
            // A null question list leaves answerAttempts empty, so only the summary is displayed.
            if(response.reviewQuestions != null)
            {
                foreach (ReviewQuestion q in response.reviewQuestions)
                {
                    // Unescape runs on each question, and below on each answer, before their text
                    // is read, so the markup is built from the converted strings.
                    q.Unescape();
					
                    // The question number is printed as the response gives it, with no offset
                    // added here.
                    var num = q.question_number; // Starts at 1
                    answerAttempts += num + "<indent=50px><b>" + q.question_text + "</b></indent>\n\n";
					
                    if(q.answers != null)
                    {
                        // i is the zero-based position within answers and is compared with
                        // user_answer, so user_answer is treated as a zero-based index; for
                        // example, user_answer 2 marks the third answer as the user's choice.
                        int i = 0;
                        foreach (ReviewAnswer a in q.answers)
                        {
                            a.Unescape();
                            string ans = a.answer_text;
                            // Only the exact string "Yes" counts as correct. A correct answer the
                            // user chose is bold green. A correct answer not chosen is green with
                            // a "> Correct Answer" suffix. A wrong answer the user chose is bold
                            // in the second color. Any other wrong answer stays plain.
                            if (a.answer_correct == "Yes") //Correct Answer
                            {
                                if(i == q.user_answer)
                                {
                                    ans = "<color=#009900><b>" + ans + "</b></color>";
                                }
                                else
                                    ans = "<color=#009900>" + ans + " <b>> Correct Answer</b></color>";
                            }
                            else //Incorrect Answer
                            {
                                if(i == q.user_answer)
                                {
                                    ans = "<color=#600600><b>" + ans + "</b></color>";
                                }
                            }

                            answerAttempts += "\t- " + ans;
                            // A newline goes between answers but not after the last one; the blank
                            // lines added after the optional note end the question's block.
                            if (i < q.answers.Count - 1)
                                answerAttempts += "\n";
                            i++;
                        }
                    }
                    
                    // The note is added only when it is neither null nor empty.
                    if (q.question_note != null && q.question_note != "")
                        answerAttempts += "\n\n" + q.question_note;
                    answerAttempts += "\n\n";
                }
            }

            /*
             * Print the Summary of results
             */
            string resp = "";
			
            // Every summary line puts its value inside a 350px indent, so the values line up in
            // one column after the labels.
            resp += "Number of Questions:" + "<indent=350px>" + response.numQuestions + "</indent>\n\n";
			
            resp += "Correct Responses:" + "<indent=350px>" + response.correctResponses + "</indent>\n\n";
			
            resp += "Incorrect Responses:" + "<indent=350px>" + response.incorrectResponses + "</indent>\n\n";
			
            // A negative status means the attempt was not submitted. Otherwise status is shown as
            // the percentage, taken directly from the response rather than computed here:
            // correctResponses 7, numQuestions 10 and status 70 print "(7/10) = 70%".
            if (response.status >= 0)
            {
                resp += "Your Grade:" + "<indent=350px>(" + response.correctResponses + "/" + response.numQuestions +
                        ") = <b>" + response.status + "%</b></indent>\n\n";
            }
            else
            {
                resp += "Status:<indent=350px>Not Submitted</indent>\n\n";
            }
			
            resp += "Date Taken:" + "<indent=350px>" + response.dateTaken + "</indent>\n\n";
			
            if (response.timeToComplete != null && response.timeToComplete != "")
            {
                resp += "Time to Complete:" + "<indent=350px>" + response.timeToComplete + "</indent>\n\n";
            }
			
            // No blank lines follow the objectives line, unlike the other summary lines; the
            // separators below supply the spacing.
            if (response.reviewObjectives != null && response.reviewObjectives != "")
            {
				resp += "Review the Following:";
				resp += "<indent=350px>" + response.reviewObjectives + "</indent>";
            }

            // The inactive-question note needs both a question list and the response flag.
            if (response.reviewQuestions != null && response.questionInactiveMsg)
            {
                resp += "\n\n* These questions are no longer Active. This is usually because they have been replaced during a review.";
            }
			
            // The question details follow the summary, with a blank line between them whenever the
            // summary is non-empty.
            if (answerAttempts != "")
            {
                if (resp != "")
                    resp += "\n\n";
                resp += answerAttempts;
            }
			

            /*
             * Build the display
             */
            AddTextToScrollableContainer(resp);
			
            // The retake button is added after the text, so it sits below the whole review in the
            // scrollable container.
            if (response.showRetakeQuizButton)
            {
                ButtonBase retakeQuizButton = MakeButton("Retake Quiz", 300f, 
                    "", ButtonStyle.Default, delegate(ButtonBase target)
                    {
                        
                        _onQuizSelected(this);
                    }
                );
                
                AddToScrollableContainer(retakeQuizButton.gameObject);
            }
        }
    }
}
