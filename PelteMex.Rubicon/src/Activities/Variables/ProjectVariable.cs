namespace PelteMex.Rubicon.Activities.Variables
{
    /// <summary>
    /// A project variable as the front end sees it: plain values (a list becomes an array) in
    /// place of the engine's variable objects.
    /// </summary>
    public class ProjectVariable
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public object InitialValue { get; set; }
        public object Value { get; set; }
        public bool SaveToUser { get; set; }
        public Constraint Constraint { get; set; }
    }
}
