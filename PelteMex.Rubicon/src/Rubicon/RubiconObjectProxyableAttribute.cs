/*
 * A marker attribute with no members that can be applied to classes and interfaces.
 */
using System;

namespace PelteMex.Rubicon.Rubicon
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class RubiconObjectProxyableAttribute : Attribute
    {
    }
}
