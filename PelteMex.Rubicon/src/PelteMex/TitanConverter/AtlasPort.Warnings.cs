using System.Collections.Generic;
using System.Linq;

namespace PelteMex.TitanConverter
{
	public partial class AtlasPort
	{
		public void AddWarning(WarningTypeEnum warningType, TitanBoard titanBoard)
		{
			AddWarning(warningType, titanBoard != null ? titanBoard.Path : CurrentBoardPath);
		}

		/// <summary>Counts one more of this kind of warning for the board; the first adds it to WarningList.</summary>
		public void AddWarning(WarningTypeEnum warningType, string boardPath)
		{
			AtlasWarning warning = WarningList.FirstOrDefault(w => w.WarningType == warningType && w.BoardPath == boardPath);
			if (warning == null)
				WarningList.Add(warning = new AtlasWarning { WarningType = warningType, BoardPath = boardPath });
			warning.Count++;
		}

		/// <summary>The message keys of the warnings gathered so far, each kind once, in the order they first came up.</summary>
		public List<string> GetWarningKeys()
		{
			return WarningList.Select(w => w.Key).Distinct().ToList();
		}
	}
}
