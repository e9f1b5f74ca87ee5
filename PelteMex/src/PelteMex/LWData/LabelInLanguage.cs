/*
 * Pairs a language identifier with a label string, both set by the constructor and changeable
 * afterwards through their properties.
 */
using Brevity;

namespace PelteMex.LWData
{
	public class LabelInLanguage
	{
		private Brevity.LanguageID languageId;
		private string label;

		public LabelInLanguage(Brevity.LanguageID langId, string lbl)
		{
			languageId = langId;
			label = lbl;
		}

		public Brevity.LanguageID LangId
		{
			set
			{
				languageId = value;
			}
			get
			{
				return languageId;
			}
		}

		public string Label
		{
			set
			{
				label = value;
			}
			get
			{
				return label;
			}
		}
		
	}
}
