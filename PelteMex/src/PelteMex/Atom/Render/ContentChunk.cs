using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom.Render;
using PelteMex.Core;

namespace PelteMex.Atom.Render
{
	public interface IContentChunkRenderer<in TChunk> : IContentChunkRenderer where TChunk : ContentChunk
	{
		RenderPal CalculateSelfClippingArea(TChunk chunk, RenderPal pal);
		void CalculateContentBounds(TChunk chunk, ref RenderPal desiredArea, RenderPal containerPal, bool fromMeasure);
		MinMaxRect CalculateSelfOutput(TChunk chunk, RenderPal contentPal);
		MinMaxRect RectForSelf(TChunk chunk, RenderPal containerPal);

		/// <summary>
		/// This is the rectangle that the content draws
		/// into. It may be full or partial, so we assume that
		/// the result of this is always clipped to the coordinate space
		/// </summary>
		Rectangle ContentDrawRectangle(TChunk chunk, Rectangle drawArea);

		/// <summary>
		/// The UI element rectangle for shadow rendering purpose. Since shadow is rendered after
		/// xaml visual tree is built and its bounds are not included in layout calculation,
		/// it has to be provided by content renderer.
		/// </summary>
		Rectangle ContentDrawUiElementRectangle(TChunk chunk);
	}

	public static class ContentChunkRendererFactory
	{
		/// <summary>
		/// Keys are exact chunk runtime types. A subclass does not match its base type's
		/// registration.
		/// </summary>
		private static readonly Dictionary<Type, Type> Drawers = new Dictionary<Type, Type>();

		public static void Register<TChunk, TChunkRenderer>() where TChunk : ContentChunk where TChunkRenderer : IContentChunkRenderer<TChunk>
		{
			// Registering the same chunk type twice throws ArgumentException from Dictionary.Add.
			Drawers.Add((typeof (TChunk)), typeof (TChunkRenderer));
		}

        public static void Register(Type chunkType, Type chunkRenderType)
        {
            Drawers.Add(chunkType, chunkRenderType);
        }

		public static IContentChunkRenderer Create(ContentChunk chunk)
		{
			// The renderer type needs a public constructor taking the chunk. An unregistered chunk
			// type throws KeyNotFoundException.
			return (IContentChunkRenderer)Activator.CreateInstance(Drawers[chunk.GetType()], chunk);
		}
	}
}
