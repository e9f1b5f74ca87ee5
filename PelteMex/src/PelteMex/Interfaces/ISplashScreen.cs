namespace PelteMex.Interfaces;

/// <summary>
/// Startup splash; Dispose frees it after Close.
/// </summary>
public interface ISplashScreen
{
    string Version { get; set; }
    string Copyright { get; set; }

    void UpdateStatus(string status);

    void Show();

    void Close();
    
    void Dispose();
}
