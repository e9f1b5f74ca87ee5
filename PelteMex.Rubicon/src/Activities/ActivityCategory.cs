namespace PelteMex.Rubicon.Activities
{
    /// <summary>
    /// One entry of the activity's category list: "Category\SubCategory".
    /// </summary>
    public class ActivityCategory
    {
        public string Category { get; set; }
        public string SubCategory { get; set; }
    }
}
