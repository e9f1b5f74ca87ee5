/*
 * Plain holder for three integer settings: a warning threshold and two fidelity levels.
 */
namespace PelteMex.Rubicon.Rubicon
{
	public class AtlasPortSettings
	{
        public int WarningThreshold { get; set; }
        public int FidelityLevel { get; set; }
        public int SymbolateFidelityLevel { get; set; }
    }
}
