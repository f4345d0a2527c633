// Replacement LMS server for tests and the host (not the real Zalnonex LMS).
// This file: take_assessment.php (the session's quiz, starting and resetting an attempt) and
// take_assessment_app.php (questions 1..N of that quiz, stored answers, grading, review), from
// data/quizzes.json. Attempts are kept per user and quiz; the graded one stays until a retake resets it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;

namespace Zalnonex.Lms
{
	public sealed partial class LmsServer
	{
		private Reply TakeAssessment(Dictionary<string, string> form, Session session)
		{
			string func = Field(form, "func");
			if (func != "setSessionContentQuizData" && func != "setSessionCourseQuizData") return UnknownFunction(form, "func");
			string quizType = Field(form, "quizType");
			LmsQuiz quiz = _data.FindQuiz(Field(form, "courseId"), Field(form, "contentId"), quizType);
			QuizRecord record = quiz != null ? RecordOf(StateOf(session.user), quiz) : null;

			if (Field(form, "setSessionQuizData") == "1")
			{
				if (quiz == null) return Reply.Error("Quiz", "No " + quizType + " is available here.");
				session.quiz = quiz;
				string verb = record.current != null && record.current.answers.Count > 0 ? "Resume" : record.graded != null ? "Retake" : "Begin";
				return new Reply().Add("verb", verb).Add("startMsg", quiz.StartMsg).Add("totalQuestions", quiz.Questions.Count);
			}
			if (Field(form, "startAssessment") == "1")
			{
				if (quiz == null) return new Reply().Add("resp", "FALSE");
				session.quiz = quiz;
				if (Field(form, "resetGrade") == "1")
				{
					record.graded = null;
					record.current = null;
				}
				if (record.current == null) record.current = new Attempt { id = _nextAttemptId++, started = DateTime.Now };
				return new Reply().Add("resp", "TRUE").Add("user_quiz_id", record.current.id);
			}
			return Reply.Error("Request", "Neither setSessionQuizData nor startAssessment was given.");
		}

		private Reply TakeAssessmentApp(Dictionary<string, string> form, Session session)
		{
			string func = Field(form, "func");
			if (func == "reviewAssessment") return Review(form, session);

			LmsQuiz quiz = session.quiz;
			Attempt attempt = quiz != null ? RecordOf(StateOf(session.user), quiz).current : null;
			if (attempt == null) return Reply.Error("Quiz", "No quiz has been started.");
			if (func == "submitAnswers")
			{
				QuizRecord record = RecordOf(StateOf(session.user), quiz);
				attempt.submitted = DateTime.Now;
				attempt.correct = quiz.Questions.Where((q, i) => attempt.answers.TryGetValue(i + 1, out int a) && a == q.Correct).Count();
				attempt.grade = quiz.Questions.Count == 0 ? 0 : (int)Math.Round(100.0 * attempt.correct / quiz.Questions.Count, MidpointRounding.AwayFromZero);
				record.graded = attempt;
				record.current = null;
				return new Reply().Add("success", "1");
			}

			if (!int.TryParse(Field(form, "questionId"), NumberStyles.None, CultureInfo.InvariantCulture, out int number)
				|| number < 1 || number > quiz.Questions.Count)
			{
				return Reply.Error("Quiz", "Question " + Field(form, "questionId") + " is not in this quiz.");
			}
			LmsQuestion question = quiz.Questions[number - 1];
			switch (func)
			{
				case "getQuestionDetails":
					return new Reply()
						.Add("questionText", SecurityElement.Escape(question.Text))
						.Json("answers", question.Answers.Select((a, i) => new { answer_id = i.ToString(CultureInfo.InvariantCulture), answer_text = SecurityElement.Escape(a) }))
						.Add("image", question.Image)
						.Add("answerSelected", attempt.answers.TryGetValue(number, out int selected) ? selected : -1)
						.Add("timesSubmitted", attempt.timesSubmitted.TryGetValue(number, out int times) ? times : 0)
						.Add("assessmentType", quiz.QuizType)
						.Add("user_quiz_id", attempt.id);
				case "storeQuizAnswers":
				{
					if (!int.TryParse(Field(form, "answerId"), NumberStyles.None, CultureInfo.InvariantCulture, out int answer) || answer >= question.Answers.Count)
						return new Reply().Add("answerSaved", "0");
					attempt.answers[number] = answer;
					int.TryParse(Field(form, "timesSubmitted"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int submitted);
					attempt.timesSubmitted[number] = submitted;
					return new Reply().Add("answerSaved", "1");
				}
				case "resetQuestion":
					attempt.answers.Remove(number);
					attempt.timesSubmitted[number] = (attempt.timesSubmitted.TryGetValue(number, out int count) ? count : 0) + 1;
					return new Reply().Add("answerSaved", "1");
				default:
					return UnknownFunction(form, "func");
			}
		}

		private Reply Review(Dictionary<string, string> form, Session session)
		{
			string quizType = Field(form, "quizType");
			LmsQuiz quiz = _data.FindQuiz(Field(form, "courseId"), Field(form, "contentId"), quizType);
			if (quiz == null) return Reply.Error("Quiz", "No " + quizType + " is available here.");
			Attempt graded = RecordOf(StateOf(session.user), quiz).graded;
			var reply = new Reply()
				.Add("num_questions", quiz.Questions.Count)
				.Add("correct_responses", graded?.correct ?? 0)
				.Add("incorrect_responses", graded != null ? quiz.Questions.Count - graded.correct : 0)
				.Add("status", graded?.grade ?? -1)
				.Add("date_taken", graded != null ? graded.submitted.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) : "")
				.Add("time_to_complete", graded != null ? Duration(graded.submitted - graded.started) : "")
				.Add("question_inactive_msg", "0")
				.Add("show_correct_answers", quiz.ShowCorrectAnswers ? "1" : "0")
				.Add("show_retake_quiz_button", quiz.AllowRetake ? "1" : "0");
			if (graded == null) return reply.Json("reviewQuestions", new object[0]).Add("review_objectives", "");
			var questions = quiz.Questions.Select((q, i) => new
			{
				question_number = i + 1,
				question_text = q.Text.Replace("[br/]", " "),
				user_answer = graded.answers.TryGetValue(i + 1, out int a) ? a : -1,
				answers = q.Answers.Select((text, j) => new { answer_text = text, answer_correct = j == q.Correct ? "Yes" : "No" }),
				question_note = q.Note
			}).ToList();
			string objectives = string.Join("<br><br>", quiz.Questions
				.Where((q, i) => q.Objective != "" && questions[i].user_answer != q.Correct).Select(q => q.Objective).Distinct());
			return reply.Json("reviewQuestions", questions).Add("review_objectives", objectives);
		}

		private static string Duration(TimeSpan span)
		{
			return (int)span.TotalMinutes + " min " + span.Seconds + " sec";
		}

		private static QuizRecord RecordOf(UserState state, LmsQuiz quiz)
		{
			if (!state.quizzes.TryGetValue(quiz.Id, out QuizRecord record))
			{
				record = new QuizRecord();
				state.quizzes[quiz.Id] = record;
			}
			return record;
		}

		private static Attempt GradedAttempt(UserState state, LmsQuiz quiz)
		{
			return quiz != null && state.quizzes.TryGetValue(quiz.Id, out QuizRecord record) ? record.graded : null;
		}
	}
}
