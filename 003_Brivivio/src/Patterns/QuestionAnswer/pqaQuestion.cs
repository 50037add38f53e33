/*
 * Represents one question loaded from a data row, together with its answer options. A question can
 * be serialized into a delimited string for client-side script and graded from the submitted
 * answer ids. pqaFormat creates each question, calls SetAnswer, then reads Correct, Value and
 * AreaOfKnowledge to update its totals.
 */
using System;
using System.Text;
using System.Data;
using System.Collections;
using Brivivio.Foundation;

namespace Brivivio.Patterns.QuestionAnswer
{
	public sealed class pqaQuestion
	{
		public pqaFormat Format;
		public ArrayList Answers;
		/// <summary>
		/// Maps IdAnswer to pqaAnswer for lookup in SetAnswer; a repeated id replaces the earlier
		/// entry here, while Answers keeps both.
		/// </summary>
		public Hashtable AnswersById;
		public string IdQuestion;
		public string Question;
		public double Value;
		public bool Correct;
		public TypeOfQuestion ToQ;

		// answers
		public string UserOptionAnswerId;
		public string UserOpenAnswerText;
		public ArrayList UserAnswers;
		public string AreaOfKnowledge;

		public pqaQuestion(pqaFormat aFormat, DataRow aRow)
		{
			Format = aFormat;
			Answers = new ArrayList();
			AnswersById = new Hashtable();
			IdQuestion = aRow["IdQuestion"].ToString();
			Question = aRow["Question"].ToString();
			Value = Convert.ToDouble(aRow["Value"]);
			// The integer column is cast straight to the enum, so numbers outside its members are
			// kept as they are.
			ToQ = (TypeOfQuestion)Convert.ToInt32(aRow["TypeOfQuestion"]);
			AreaOfKnowledge = xpString.ToString(aRow["AreaOfKnowledge"]);
			UserOpenAnswerText = string.Empty;
			UserAnswers = new ArrayList();
		}

		public bool IsOpenAnswer
		{
			get
			{
				return false;
			}
		}

		public void AddAnswer(DataRow aRow)
		{
			pqaAnswer vAnswer = new pqaAnswer(this, aRow);
			Answers.Add(vAnswer);
			AnswersById[vAnswer.IdAnswer] = vAnswer;
		}

		/**
		 * Formato de la cadena:
		 * IdPregunta~NumeroPregunta~TotalPreguntasFormato~TextoPregunta~TipoPregunta~Respuesta/^/Respuesta/^/...
		 * */
		public string GetQuestionFormattedForJavaScript(string aIdxQuestion)
		{
			System.Text.StringBuilder vSB = new System.Text.StringBuilder();
			// Example: IdQuestion 7 passed aIdxQuestion "3" in a 10-question form, with text
			// "2+2?", type 1 and answers A and B, gives "7~3~10~2+2?~1~A/^/B", where A and B stand
			// for each answer's own formatted output.
			vSB.Append(string.Format("{0}~{1}~{2}~{3}~{4}~",
				IdQuestion,
				aIdxQuestion,
				Format.Questions.Count,
				Question,
				Convert.ToInt32(ToQ)));
			pqaAnswer vAnswer;
			for (int i = 0; i < Answers.Count; i++)
			{
				vAnswer = Answers[i] as pqaAnswer;
				vSB.Append(vAnswer.GetAnswerFormattedForJavaScript());
				// The separator goes only between answers, so there is no trailing /^/; with no
				// answers the string ends at the last ~.
				if (i < Answers.Count - 1) vSB.Append("/^/");
			}
			return vSB.ToString();
		}

		public void SetAnswer(string aAnswer)
		{
			// Earlier selections and correctness are reset, so answering again replaces the
			// previous result.
			UserAnswers.Clear();
			Correct = false;
			switch(ToQ)
			{
				// Open answers only store the text and Correct stays false; Exercise and other
				// types store nothing.
				case TypeOfQuestion.Open:
					UserOpenAnswerText = aAnswer;
					break;
				case TypeOfQuestion.MultipleOption:
				case TypeOfQuestion.CheckMany:
					UserOptionAnswerId = aAnswer;
					// Several selected ids arrive joined by ~.
					string[] vAnswerIds = aAnswer.Split('~');
					bool vAtLeastOneAnswerFound = false;
					Correct = true;
					for(int j = 0; j < vAnswerIds.Length; j++)
					{
						pqaAnswer vAnswer = AnswersById[vAnswerIds[j]] as pqaAnswer;
						if (vAnswer != null)
						{
							vAtLeastOneAnswerFound = true;
							UserAnswers.Add(vAnswer);
							Correct = Correct && vAnswer.Correct;
						}
					}
					// Correct only when at least one id matched and every matched answer is
					// correct; unknown ids are skipped. For "3~9" with answer 3 correct and 9
					// unknown the result is true; ids that all fail to match give false.
					Correct = Correct && vAtLeastOneAnswerFound;
					break;
			}
		}

	} // class pqaQuestion
} // namespace Brivivio.Patterns.QuestionAnswer
