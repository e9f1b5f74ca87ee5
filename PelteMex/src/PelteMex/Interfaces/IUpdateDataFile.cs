/*
 * Saves and loads a data file.
 */
namespace PelteMex.Interfaces;

public interface IUpdateDataFile
{
	void SaveDataFile();
	void LoadDataFile();
}
