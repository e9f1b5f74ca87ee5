using PelteMex.AseCore.Ast;

namespace PelteMex.Rubicon.Activities.Variables
{
    /// <summary>
    /// The range or enumeration a variable's value is kept to.
    /// </summary>
    public class Constraint
    {
        public AseVarConstraintType Type { get; set; }
        public string EnumName { get; set; }
        public int MinValue { get; set; } = AseVarConstraint.DFLT_MIN_VALUE;
        public int MaxValue { get; set; } = AseVarConstraint.DFLT_MAX_VALUE;
    }
}
