namespace PelteMex.TitanConverter
{
	/// <summary>
	/// One kind of thing a board held that the activity can't do exactly, and how often it came up.
	/// </summary>
	public class AtlasWarning
	{
		public WarningTypeEnum WarningType { get; set; }
		public string BoardPath { get; set; }
		public int Count { get; set; }

		/// <summary>The message key the front end shows for this kind of warning.</summary>
		public string Key
		{
			get { return "converterWarning" + WarningType; }
		}
	}
}
