/*
 * Converts variables between the stored MpsVariable form and the plain ProjectVariable form, and
 * maps single values between AseVariable wrappers and plain objects, each within a given
 * MpsContext.
 */
using DataManager;
using PelteMex.AseCore;
using PelteMex.AseCore.Ast;
using ProjectSys;

// ReSharper disable once CheckNamespace
namespace PelteMex.Rubicon.Activities.Variables
{
    /// <summary>
    /// Used to access
    /// </summary>
    public interface IVariableAccessor
    {
        ProjectVariable ToProjectVariable(MpsVariable var, MpsContext projectContext);
        MpsVariable ToMpsVariable(ProjectVariable projectVariable, MpsContext projectContext);
        object ToProjectVariableValue(AseVariable var, Constraint constraint, MpsContext projectContext);
        AseVariable ToAseVariable(object var, MpsContext projectContext);
    }
}
