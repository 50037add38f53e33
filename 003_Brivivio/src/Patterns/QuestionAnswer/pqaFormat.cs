/*
 * Holds one question-and-answer form. Questions are added from data rows and can be shuffled;
 * answers are then given by index, and each one updates running point totals, a percentage score,
 * a pass flag and, for option questions, error counts per area. pqaFormat owns the list of
 * pqaQuestion objects, and each question keeps a reference back to it. Timing is recorded by
 * calling SetBeginTime before SetEndTime.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using Brivivio.Foundation;

namespace Brivivio.Patterns.QuestionAnswer
{
	public sealed class pqaFormat
	{
		// o---------o---------o---------o---------o---------o---------o---------o

		// fields

		// general 
		public string Name;
		public TxpPatternQuestionAnswer Pattern;
		public ArrayList Questions;
		/// <summary>
		/// Last question added by AddQuestion; shuffling and answering do not change it.
		/// </summary>
		public pqaQuestion Question;
		public double ObtainedPoints;
		public double TotalOfPoints;
		public double Score;
		/// <summary>
		/// Not set by the constructor, so it stays 0 until assigned and any non-negative score
		/// passes.
		/// </summary>
		public double MinimumScoreToPass;
		public bool Approved;
		public bool HasOpenQuestions;
		public bool HasExercises;
		public DateTime StartTime;
		public DateTime EndTime;
		public TimeSpan Lapse;

		// options
		public StringCollection AreasWithErrors;
		/// <summary>
		/// Keyed by area of knowledge; each value counts the wrongly answered option questions in
		/// that area.
		/// </summary>
		public Hashtable AreasNumOfErrors;

		public pqaFormat(TxpPatternQuestionAnswer aPattern)
		{
			Pattern = aPattern;
			Questions = new ArrayList();
			ObtainedPoints = 0;
			TotalOfPoints = 0;
			HasOpenQuestions = false;
			Approved = false;
			AreasWithErrors = new StringCollection();
			AreasNumOfErrors = new Hashtable();
		}

		public void AddQuestion(DataRow aRow)
		{
			Question = new pqaQuestion(this, aRow);
			Questions.Add(Question);
			if (Question.ToQ == TypeOfQuestion.Open) HasOpenQuestions = true;
			if (Question.ToQ == TypeOfQuestion.Exercise) HasExercises = true;
		}

		public void RandomQuestions()
		{
			RandomizeArrayList(Questions, new Random(DateTime.Now.Millisecond));
		}

		/// <summary>
		/// Ordena el arreglo al azar.
		/// </summary>
		public static void RandomizeArrayList(ArrayList arrayList, Random random)
		{
			if (arrayList == null) return;
			// count is fixed before the loop. After RemoveAt the list holds count-1 items, so when
			// Next(count) returns count-1, Insert appends the item at the end.
			for (int count = arrayList.Count, i = 0; i < count; i++)
			{
				// Remove the item at the current position
				Object item = arrayList[i];
				arrayList.RemoveAt(i);
				// Insert it back at a random position
				arrayList.Insert(random.Next(count), item);
			}
		}

		public void SetAnswerToQuestion(int aIdxQ, string aAnswer)
		{
			pqaQuestion vQuestion = Questions[aIdxQ] as pqaQuestion;
			// The "answer_" prefix is stripped before grading. Totals grow on every call, not once
			// per question.
			vQuestion.SetAnswer(aAnswer.Replace("answer_", ""));
			TotalOfPoints += vQuestion.Value;
			if (vQuestion.Correct)
			{
				ObtainedPoints += vQuestion.Value;
			}
			else if (vQuestion.ToQ == TypeOfQuestion.CheckMany || vQuestion.ToQ == TypeOfQuestion.MultipleOption)
			{
				// Only wrong option questions record an area error; a wrong open or exercise
				// answer only raises the total.
				if (this.AreasWithErrors.IndexOf(vQuestion.AreaOfKnowledge) == -1) AreasWithErrors.Add(vQuestion.AreaOfKnowledge);
				int vNumOfErrors = Convert.ToInt32(xpString.ToString(AreasNumOfErrors[vQuestion.AreaOfKnowledge], "0")) + 1;
				AreasNumOfErrors[vQuestion.AreaOfKnowledge] = vNumOfErrors;
			}
			// Example: questions worth 2 and 3 points with only the second right give 3/5*100 =
			// 60, which is approved when MinimumScoreToPass is 60 or less.
			Score = (ObtainedPoints / TotalOfPoints) * 100;
			Approved = Score >= MinimumScoreToPass;
		}

		public void SetBeginTime()
		{
			StartTime = DateTime.Now;
		}

		public void SetEndTime()
		{
			EndTime = DateTime.Now;
			// If SetBeginTime was not called first, StartTime still holds DateTime's default
			// value.
			Lapse = EndTime.Subtract(StartTime);
		}

		public string GetAreaWithErrorText(int aIdx)
		{
			// Produces text like "Algebra (<label>: 2)": the label comes from the user's resource
			// string gcErrors and the count from AreasNumOfErrors.
			return string.Format("{0} ({1}: {2})", this.AreasWithErrors[aIdx], Pattern.TheUser.GetResString("gcErrors"), AreasNumOfErrors[this.AreasWithErrors[aIdx]]);
		}

	} // class pqaFormat
} // namespace Brivivio.Patterns.QuestionAnswer
