/*
 * Seven value kinds: string, boolean and number literals, variables, atoms, expressions and
 * functions.
 */
namespace PelteMex.Rubicon.AtomScripts
{
    public enum RubiconValueType
    {
        String,
        Boolean,
        Number,
        Variable,
        Atom,
        Expression,
        Function,
    }
}
