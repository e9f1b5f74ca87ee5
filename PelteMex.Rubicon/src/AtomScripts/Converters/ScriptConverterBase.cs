/*
 * Shared helpers for the script converters. They map between RubiconValueType and AST nodes or
 * literal kinds, map .NET parameter types to value types, and take the right-hand side of an
 * assignment line. The mapping helpers throw when there is no mapping, and callers let those
 * exceptions propagate.
 */
using System;
using PelteMex.AseCore.Ast;

namespace PelteMex.Rubicon.AtomScripts.Converters
{
    public class ScriptConverterBase
    {
        protected AstNode AstNodeFactory(RubiconValueType type, string tokenValue)
        {
            switch (type)
            {
                case RubiconValueType.Variable:
                    return new AstVariable(tokenValue);
                // Atom and String both produce a string node, so an atom reference goes to script
                // as a quoted name.
                case RubiconValueType.Atom:
                case RubiconValueType.String:
                    return new AstString(tokenValue);
                case RubiconValueType.Number:
                    return new AstNumber(tokenValue);
                case RubiconValueType.Boolean:
                    // Boolean tokens go through the general AstNode factory instead of a fixed
                    // node class. Function, Expression and any other value type fall out of the
                    // switch and throw.
                    return AstNode.Factory(tokenValue);
            }

            throw new Exception("type cannot be converted to AstNode");
        }

        protected RubiconValueType GetValueTypeFromNode(AstNode node)
        {
            switch (node.Type)
            {
                case AstType.Variable:
                    return RubiconValueType.Variable;
                case AstType.Literal:
                    return GetValueTypeFromLiteral((AstLiteral)node);
                case AstType.Function:
                    return RubiconValueType.Function;
            }

            throw new Exception("node type cannot be converted to RubiconValueType");
        }


        private RubiconValueType GetValueTypeFromLiteral(AstLiteral node)
        {
            switch (node.LiteralType)
            {
                case AstLiteralType.Boolean:
                // Both boolean literal kinds map to Boolean; any other literal kind throws.
                case AstLiteralType.Bool2:
                    return RubiconValueType.Boolean;
                case AstLiteralType.Number:
                    return RubiconValueType.Number;
                case AstLiteralType.String:
                    return RubiconValueType.String;
            }
            throw new Exception("node cannot be converted to RubiconValueType");
        }


        protected string GetRhs(string line)
        {
            // Example: "x = Foo(1)" gives "Foo(1)". With no '=', IndexOf returns -1, so the whole
            // line comes back trimmed.
            int numChar = line.IndexOf('=');
            string rhs = line.Substring(numChar + 1).Trim();
            return rhs;
        }

        //////////////////////////////////////////////////////
        ////////////////// Helper Methods ////////////////////
        //////////////////////////////////////////////////////
        protected RubiconValueType ToRubiconValueType(Type type)
        {
            // object counts as Atom together with AtomRef and its subclasses, double maps to
            // Number and bool to Boolean. Any other type, such as int or an enum, falls through to
            // String.
            if (type == typeof(AseAtom.AtomRef) || type.IsSubclassOf(typeof(AseAtom.AtomRef)) || type == typeof(object))
                return RubiconValueType.Atom;

            if (type == typeof(double))
                return RubiconValueType.Number;

            if (type == typeof(bool))
                return RubiconValueType.Boolean;

            return RubiconValueType.String;
        }
    }
}
