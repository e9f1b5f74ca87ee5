/*
 * Stores one font calculator type and creates a new instance of it on each Create call; a later
 * Register replaces the type stored earlier.
 */
using System;
using Common.NetStandard.RubiconInterface;

namespace PelteMex.Atom.Render
{
    public static class FontCalculatorFactory
    {
        private static Type _fontCalculatorType;

        public static void Register<T>() where T : IFontCalculator
        {
            _fontCalculatorType = typeof(T);
        }

        public static IFontCalculator Create()
        {
            return (IFontCalculator)Activator.CreateInstance(_fontCalculatorType);
        }
    }
}
