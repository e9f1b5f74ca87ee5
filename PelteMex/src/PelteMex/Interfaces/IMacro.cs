/*
 * A macro holds a name, a read-only Guid identity, a description, a return type, script lines and
 * parameters. Each parameter has a name, type, description and array flag.
 */
namespace PelteMex.Interfaces;

using System;
using System.Collections.Generic;

public interface IMacro
{
    string Name { get; set; }
    Guid Id { get; }
    string Description { get; set; }
    string ReturnType { get; set; }
    List<string> ScriptLines { get; set; }
    List<IMacroParameter> Parameters { get; set; }
}

public interface IMacroParameter
{
    string Name { get; }
    string Type { get; }
    string Description { get; }
    bool IsArray { get; }
}
