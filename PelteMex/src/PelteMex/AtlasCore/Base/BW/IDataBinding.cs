namespace PelteMex.AtlasCore.Base.BW
{
	/// <summary>
	/// Marks an object that binds an atom to data.
	/// </summary>
	public interface IDataBinding
	{
	}
}
