namespace PelteMex.AppManager
{
	/// <summary>
	/// How the app shows itself when it runs an activity.
	/// </summary>
	public enum AppUIMode
	{
		RunWindowed,
	}
}
