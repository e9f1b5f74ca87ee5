namespace PelteMex.Core
{
    /// <summary>
    /// Marks drawing that goes through the host's hardware renderer.
    /// </summary>
    public static class Direct2D
    {
    }
}
