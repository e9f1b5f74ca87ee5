/*
 * Settings for a file dialog request: a title, a starting path, a dialog type and filters. Each
 * filter pairs a display name with a list of extensions.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public class QueryFileServiceOptions
    {
        public string Title { get; set; }
        public string DefaultPath { get; set; }
        public QueryFileServiceFilter[] Filters { get; set; }

        public QueryFileServiceType DialogType { get; set; }
    }

    public class QueryFileServiceFilter
    {
        public string Name { get; set; }
        public string[] Extensions { get; set; }
    }
}
