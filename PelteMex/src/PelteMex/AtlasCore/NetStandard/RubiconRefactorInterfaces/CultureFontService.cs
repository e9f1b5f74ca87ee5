/*
 * Holds one shared ICultureFontService; Instance is null until SetInstance is called, and each
 * call replaces it.
 */
namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
	public static class CultureFontService
	{
		public static ICultureFontService Instance { get; private set; }

		public static void SetInstance(ICultureFontService cultureFontService)
		{
			Instance = cultureFontService;
		}
	}
}
