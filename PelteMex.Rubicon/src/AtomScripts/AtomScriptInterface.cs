using System.Collections.Generic;
using Autofac.Features.Indexed;
using PelteMex.AseCore.Ast;
using PelteMex.Atom;
using PelteMex.Rubicon.AtomScripts.Converters;
using PelteMex.Rubicon.Atoms;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

namespace PelteMex.Rubicon.AtomScripts
{
    /// <summary>
    /// An atom's event scripts for the front end's script editor: as text, and as the script
    /// blocks the converters make of each statement.
    /// </summary>
    [RubiconObjectProxyable]
    public class AtomScriptInterface
    {
        private readonly IAtomLookup _atomLookup;
        private readonly MpsContext _projectContext;
        private readonly IIndex<AstType, IScriptConverter> _converters;

        public AtomScriptInterface(IAtomLookup atomLookup, MpsContext projectContext, IIndex<AstType, IScriptConverter> converters)
        {
            _atomLookup = atomLookup;
            _projectContext = projectContext;
            _converters = converters;
        }

        /// <summary>
        /// Null for an unknown atom.
        /// </summary>
        public string GetScript(string atomId, ScriptEventType eventType)
        {
            return _atomLookup.FindAtomById(atomId)?.Events[eventType];
        }

        public bool SetScript(string atomId, ScriptEventType eventType, string script)
        {
            var atom = _atomLookup.FindAtomById(atomId);
            if (atom == null)
            {
                return false;
            }
            atom.Events[eventType] = script;
            return true;
        }

        /// <summary>
        /// One block a statement; a statement no converter takes is left out.
        /// </summary>
        public ScriptBlock[] GetScriptBlocks(string atomId, ScriptEventType eventType)
        {
            var blocks = new List<ScriptBlock>();
            var script = GetScript(atomId, eventType);
            var root = string.IsNullOrEmpty(script) ? null : _projectContext.CompileScript(script);
            if (root == null)
            {
                return blocks.ToArray();
            }
            var statements = root.IsExecutableBlock ? (IEnumerable<AstNode>)root.Children : new[] { root };
            foreach (var node in statements)
            {
                if (_converters.TryGetValue(node.Type, out var converter) && converter.IsNodeSupported(node))
                {
                    blocks.Add(converter.ToScriptBlock(node));
                }
            }
            return blocks.ToArray();
        }
    }
}
