using System;
using System.Data;
using Brivivio.Foundation;

namespace Brivivio.Patterns.QuestionAnswer
{
	/// <summary>
	/// One answer option of a question, read from its row (IdAnswer, Answer, Correct).
	/// </summary>
	public sealed class pqaAnswer
	{
		public pqaQuestion Question;
		public string IdAnswer;
		public string Answer;
		public bool Correct;

		public pqaAnswer(pqaQuestion aQuestion, DataRow aRow)
		{
			Question = aQuestion;
			IdAnswer = aRow["IdAnswer"].ToString();
			Answer = aRow["Answer"].ToString();
			Correct = Convert.ToBoolean(aRow["Correct"]);
		}

		/**
		 * Formato de la cadena (una opcion dentro de la lista /^/ de la pregunta):
		 * IdRespuesta|TextoRespuesta
		 * */
		public string GetAnswerFormattedForJavaScript()
		{
			return string.Format("{0}|{1}", IdAnswer, Answer);
		}

	} // class pqaAnswer
} // namespace Brivivio.Patterns.QuestionAnswer
