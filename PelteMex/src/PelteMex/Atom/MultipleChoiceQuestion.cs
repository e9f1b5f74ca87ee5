namespace PelteMex.Atom
{
	/// <summary>
	/// A question whose answers are its MultipleChoiceAnswer children. Choosing an answer makes it
	/// the selected one and runs the question's Selected script.
	/// </summary>
	public class MultipleChoiceQuestion : AtomOpen
	{
		private readonly MultipleChoiceAnswerCollection _answers;

		public MultipleChoiceQuestion(MainWindow mainWindow)
			: base(mainWindow)
		{
			_answers = new MultipleChoiceAnswerCollection(this);
		}

		public override string FriendlyObjectName
		{
			get { return "Multiple Choice Question"; }
		}

		public override ScriptEventType SupportedEventTypes
		{
			get { return base.SupportedEventTypes | ScriptEventType.Selected; }
		}

		public MultipleChoiceAnswerCollection Answers
		{
			get { return _answers; }
		}

		/// <summary>
		/// The answer chosen last; null until one is.
		/// </summary>
		public MultipleChoiceAnswer SelectedAnswer { get; set; }

		protected override void OnAddChild(Atom newChild)
		{
			MultipleChoiceAnswer answer = newChild as MultipleChoiceAnswer;
			if (answer != null)
			{
				_answers.Add(answer);
			}
		}

		protected override bool OnBeforeRemoveChild(Atom childToRemove)
		{
			MultipleChoiceAnswer answer = childToRemove as MultipleChoiceAnswer;
			if (answer != null)
			{
				_answers.Remove(answer);
				if (SelectedAnswer == answer)
				{
					SelectedAnswer = null;
				}
			}
			return true;
		}
	}
}
