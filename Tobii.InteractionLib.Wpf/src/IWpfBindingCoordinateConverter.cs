namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// Converter the binding may be given for its coordinates; the binding calls no member of it.
    /// </summary>
    public interface IWpfBindingCoordinateConverter
    {
    }
}
