/*
 * Converts project variables to and from ProjectVariable objects, mapping their values between
 * AseVariable wrappers and plain objects or arrays.
 */
using System;
using System.Collections;
using System.Linq;
using PelteMex.AseCore;
using PelteMex.AseCore.Ast;
using ProjectSys;

namespace PelteMex.Rubicon.Activities.Variables
{
    public class VariableAccessor : IVariableAccessor
    {
        public ProjectVariable ToProjectVariable(MpsVariable var, MpsContext projectContext)
        {
            // No constraint is passed here, so enum-constrained values come back in their raw form
            // rather than as text.
            return new ProjectVariable
            {
                Name = var.Name,
                Type = var.Type.ToString(),
                InitialValue = ToProjectVariableValue(var.InitialValue, null, projectContext),
                Value = ToProjectVariableValue(var.CurrentValue, null, projectContext),
                SaveToUser = var.HasFlag(MpsVarFlags.SaveToUser),
            };
        }

        public MpsVariable ToMpsVariable(ProjectVariable projectVariable, MpsContext projectContext)
        {
            var flags = projectVariable.SaveToUser ? MpsVarFlags.SaveToUser : 0;
            // Type is parsed ignoring case and defaults to Text when null; a name that matches no
            // AseValueType makes Enum.Parse throw.
            var var = new MpsVariable(projectVariable.Name, ToAseVariable(projectVariable.InitialValue, projectContext), flags)
            {
                Type = (AseValueType)Enum.Parse(typeof(AseValueType), projectVariable.Type ?? nameof(AseValueType.Text), true),
            };
            // The current value is set after construction, apart from the initial value, so the
            // two can differ.
            var.CurrentValue = ToAseVariable(projectVariable.Value, projectContext);
            return var;
        }

        /// <summary>
        /// A list's items come back one by one; an enumerated value keeps its text.
        /// </summary>
        public object ToProjectVariableValue(AseVariable var, Constraint constraint, MpsContext projectContext)
        {
            if (var is AseListVar list)
            {
                // A list's value becomes an object array, or null if the list holds no value.
                return ((IEnumerable)list.Value)?.Cast<object>().ToArray();
            }
            if (constraint?.Type == AseVarConstraintType.Enum)
            {
                return var?.Value?.ToString();
            }
            return var?.Value;
        }

        public AseVariable ToAseVariable(object var, MpsContext projectContext)
        {
            // Strings are IEnumerable too, so they are excluded and stay single values. Any other
            // sequence, such as an int array, becomes a list, and null becomes a single value
            // holding null.
            if (var is IEnumerable items && !(var is string))
            {
                return new AseListVar(items);
            }
            return new AseSingleVar(var);
        }
    }
}
