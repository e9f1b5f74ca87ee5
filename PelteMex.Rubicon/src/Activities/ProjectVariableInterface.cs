using System.Collections.Generic;
using System.Linq;
using PelteMex.Rubicon.Activities.Variables;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

namespace PelteMex.Rubicon.Activities
{
    /// <summary>
    /// The loaded activity's project variables, read and written by the front end.
    /// </summary>
    [RubiconObjectProxyable]
    public class ProjectVariableInterface
    {
        private readonly MpsContext _projectContext;
        private readonly IVariableAccessor _variableAccessor;

        public ProjectVariableInterface(MpsContext projectContext, IVariableAccessor variableAccessor)
        {
            _projectContext = projectContext;
            _variableAccessor = variableAccessor;
        }

        private MpsVariableStore Store => _projectContext.RootProject.VariableStore;

        public List<ProjectVariable> GetVariables()
        {
            return Store.Select(v => _variableAccessor.ToProjectVariable(v, _projectContext)).ToList();
        }

        /// <summary>
        /// Null for a name the project does not hold.
        /// </summary>
        public ProjectVariable GetVariable(string name)
        {
            var var = Store[name];
            return var == null ? null : _variableAccessor.ToProjectVariable(var, _projectContext);
        }

        /// <summary>
        /// Changes the current value of a variable the project holds; an unknown name gives false.
        /// </summary>
        public bool SetVariable(string name, object value)
        {
            if (!Store.HasVariable(name))
            {
                return false;
            }
            Store.SetVariable(name, _variableAccessor.ToAseVariable(value, _projectContext));
            return true;
        }
    }
}
