using PelteMex.AseActionCommon;

namespace PelteMex.Rubicon.AtomScripts
{
    /// <summary>
    /// One argument of an action block: the declared parameter and the block given for it.
    /// </summary>
    public class ActionBlockParam
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public ActionParamType Type { get; set; }

        public ScriptBlock Value { get; set; }

        /// <summary>
        /// The choices of an enum parameter; empty for any other type.
        /// </summary>
        public string[] EnumOptions { get; set; }
    }
}
