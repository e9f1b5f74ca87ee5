using System;

namespace PelteMex.Atom.Render
{
	public static class TextContentRendererFactory
	{
		private static Type _rendererType;

		/// <summary>
		/// Registers a platform specific ITextContentRenderer derived type.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		public static void Register<T>() where T : ITextContentRenderer
		{
			_rendererType = typeof(T);
		}
		
		/// <summary>
		/// The registered type needs a public constructor that accepts the TextContent. Calling
		/// this before Register leaves no type to create.
		/// </summary>
		public static ITextContentRenderer Create(TextContent content)
		{
			return (ITextContentRenderer)Activator.CreateInstance(_rendererType, content);
		}
	}
}
