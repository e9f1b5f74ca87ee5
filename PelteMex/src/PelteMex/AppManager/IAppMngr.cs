using System;
using System.Collections.Generic;
using PelteMex.AseAtom;
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.LWData;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Interfaces;
using PelteMex.Prediction;
using PelteMex.Themes;

namespace PelteMex.AppManager
{
	/// <summary>
	/// The app's services as the engine sees them: settings, themes, sound and media, the script
	/// engine, prediction, performance events and the user interface. The host creates it.
	/// </summary>
	public interface IAppMngr
	{
		IAppManagerUI AppUI { get; }
		ISettingsCache SettingsCache { get; }
		ISoundManager SoundManager { get; }
		IMediaServiceManager MediaServiceManager { get; }
		AseAtomEngine ScriptEngine { get; }
		Predictor Predictor { get; }
		IPredictionService PredictionEngine { get; }
		IPerfEventMngr PerfEventMngr { get; }
		TemplateCache TemplateCache { get; }
		ProductType HostProduct { get; }
		ProductType Product { get; }
		Dictionary<Guid, ITheme> Themes { get; }
		ITheme DefaultTheme { get; }
		ITheme GetTheme(Guid themeID);
		T GetSystemDialog<T>(MainWindow mainWindow) where T : IAtomSystemDialog;
	}
}
