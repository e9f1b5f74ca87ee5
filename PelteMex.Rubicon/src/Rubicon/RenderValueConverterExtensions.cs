namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// Extension methods for IRendererValueConverter.
    /// </summary>
    public static class RenderValueConverterExtensions
    {
        /// <summary>
        /// Convenience extension method that allows for generic type inference.
        /// </summary>
        /// <typeparam name="T">The <see cref="System.Type"/> to convert to.</typeparam>
        /// <param name="conveter">This <see cref="IRendererValueConverter"/> instance.</param>
        /// <param name="value">The value to convert.</param>
        /// <returns>Cast returned converted value</returns>
        public static T ConvertTo<T>(this IRendererValueConverter conveter, object value) => (T)conveter.ConvertTo(value, typeof(T));
    }
}
