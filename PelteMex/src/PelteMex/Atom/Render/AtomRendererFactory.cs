/*
 * Keeps a static table from atom types to renderer types. Create starts at the atom's runtime type
 * and walks up its base types. It builds the first registered renderer it finds, passing the atom
 * to that renderer's constructor.
 */
using System;
using System.Collections.Generic;

namespace PelteMex.Atom.Render
{
    public class AtomRendererFactory
    {
        private static readonly Dictionary<Type, Type> Renderers = new Dictionary<Type, Type>();

        public static void Register<TAtom, TRenderer>()
            where TAtom : Atom
            where TRenderer : IAtomRenderer<TAtom>
        {
            // Registering the same atom type twice throws, because Dictionary.Add rejects
            // duplicate keys.
            Renderers.Add(typeof (TAtom), typeof (TRenderer));
        }

        public static bool IsAtomTypeRegistered(Type atomType)
        {
            return Renderers.ContainsKey(atomType);
        }

        public static void Register(Type atomType, Type rendererType)
        {
            Renderers.Add(atomType, rendererType);
        }

        public static IAtomRenderer Create(Atom atom)
        {
            for (Type type = atom.GetType(); type != null; type = type.BaseType)
            {
                Type rendererType;
                if (Renderers.TryGetValue(type, out rendererType))
                    return (IAtomRenderer) Activator.CreateInstance(rendererType, atom);
            }
            // This is reached only when no type in the chain, up to object, has a renderer.
            throw new InvalidOperationException("No renderer found for atom " + atom?.GetType()?.Name);
        }
    }
}
