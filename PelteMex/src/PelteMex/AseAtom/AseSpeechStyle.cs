using PelteMex.AseCore.Engine;
using PelteMex.Atom;

namespace PelteMex.AseAtom
{
	/// <summary>
	/// A speech style as a script value ("SpeechStyle"), the way AseFont carries a font.
	/// </summary>
	public class AseSpeechStyle : AseType
	{
		private readonly SpeechStyle _style;

		public SpeechStyle Style { get { return _style; } }

		public AseSpeechStyle(SpeechStyle style)
		{
			_style = style;
		}

		public override string ToString()
		{
			return (_style != null) ? _style.ToString() : "";
		}

		public override AseType Clone()
		{
			return new AseSpeechStyle(_style);
		}
	}
}
