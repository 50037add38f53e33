using System;
using Brivivio.Foundation;

namespace Brivivio.Patterns.QuestionAnswer
{
	/// <summary>
	/// The question/answer pattern (exam, survey, test) run for one user; its formats read the
	/// user's resource strings through it.
	/// </summary>
	public class TxpPatternQuestionAnswer
	{
		public TxpUser TheUser;

		public TxpPatternQuestionAnswer(TxpUser aUser)
		{
			TheUser = aUser;
		}

	} // class TxpPatternQuestionAnswer
} // namespace Brivivio.Patterns.QuestionAnswer
