/*
 * Collects service registrations for an Autofac container and then builds the container. Some
 * services are created from parameter dictionaries supplied by the host. The host constructs it
 * with process and product details and two callbacks. It then calls RegisterSingletons to hand
 * over the JsValueConverter and ObjectProxyServices, calls Register once per named service, and
 * calls Complete once. Register creates each service and registers it on the shared
 * ContainerBuilder, sometimes also storing it on the builder or a static registry. Complete adds
 * fixed registrations, runs the caller's build callback, builds the container and publishes some
 * instances to static factories.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Autofac;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AtlasCore.NetStandard.Platform;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Prediction;
using PelteMex.Rubicon.Drawing.RenderData;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Electron.ObjectProxies;
using PelteMex.Rubicon.Electron.Platform;
using PelteMex.Rubicon.Electron.Services.EyeTracking.Briteza;
using PelteMex.Rubicon.Electron.Services.Images;
using PelteMex.Rubicon.Images;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Infrastructure.IoC;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Interface.Javascript;
using PelteMex.Rubicon.Media;
using PelteMex.Rubicon.Printing;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Settings;
using PelteMex.Rubicon.TTS;
using PelteMex.TitanConverter;
using ZalreRia.HttpApiClient;

namespace PelteMex.Rubicon.Electron.Services
{
	[RubiconObjectProxyable]
	public class RegistrationBuilder
	{
		/// <summary>
		/// The build callback runs inside Complete before the container is built; onComplete
		/// receives the built container and the splash-message action.
		/// </summary>
		public RegistrationBuilder(ElectronProcessType processType, ProductType productType, bool isInDevDirectory, bool isTestBuild, Action<ContainerBuilder> build, Action<IContainer, Action<string>> onComplete)
		{
			_processType = processType;
			_productType = productType;
			_isInDevDirectory = isInDevDirectory;
			_isTestBuild = isTestBuild;
			_build = build;
			_onComplete = onComplete;
		}

		/// <summary>
		/// Must run before Register for any service that takes the converter or proxy services,
		/// because Register passes these fields as they are at that moment.
		/// </summary>
		public void RegisterSingletons(JsValueConverter jsValueConverter, ObjectProxyServices objectProxyServices)
		{
			_jsValueConverter = jsValueConverter;
			_objectProxyServices = objectProxyServices;
		}

		/// <summary>
		/// The type string picks which service to create, and the parameters dictionary goes to its
		/// constructor. An unrecognised type matches no case and is ignored. Some cases read values
		/// left by earlier cases, so call order matters.
		/// </summary>
		public void Register(string type, IDictionary<string, object> parameters)
		{
			switch (type)
			{
				case "MessageBoxService":
					var messageBoxService = new MessageBoxService( parameters );
					_builder.RegisterInstance( messageBoxService )
					        .As<IMessageBoxService>();
					// Besides the container registration, the same instance becomes the static
					// message box shower for code that doesn't resolve from the container.
					global::AtlasCore.Refactor.RubiconRefactorInterfaces.MessageBox.SetShower( messageBoxService );
					break;
				case "TextMeasurementService":
					_textMeasurementService = new TextMeasurementService( parameters, _jsValueConverter );
					// Also handed to the static TextRendering registry, so text layout outside the
					// container uses this same instance.
					PelteMex.Rubicon.Drawing.Text.TextRendering.Register( _textMeasurementService );
					_builder.RegisterInstance( _textMeasurementService )
					        .As<ITextMeasurementService>()
					        .SingleInstance();
					break;
				case "TranslationService":
					var translationService = new TranslationService( parameters );
					_builder.RegisterInstance( translationService ).As<ITranslationService>().SingleInstance();
					AtlasCore.NetStandard.RubiconRefactorInterfaces.TranslationService.SetInstance( translationService );
					break;
				case "PopupMenuService":
					var popupMenuService = new PopupMenuService( parameters, _jsValueConverter );
					_builder.RegisterInstance( popupMenuService ).As<IPopupMenuService>().SingleInstance();
					break;
				case "HttpService":
					var httpService = new HttpService( parameters, _jsValueConverter );
					_builder.RegisterInstance( httpService ).As<IHttpService>().SingleInstance();
					break;
				case "FilePathService":
					var filePathService = new FilePathService( parameters );
					// Stored on the builder so the PredictionService case can read it back with
					// GetFilePathService.
					_builder.SetFilePathService( filePathService );
					_builder.RegisterInstance( filePathService ).As<IFilePathService>().SingleInstance();
					
					DotnetFileRedirectLogger.SetConsoleLog(filePathService);
					break;
				case "ThumbnailGeneratorService":
					var thumbnailGeneratorService = new ThumbnailGeneratorService( parameters );
					_builder.RegisterInstance( thumbnailGeneratorService )
					        .As<IThumbnailGeneratorService>();

					// Uses the field set by the TextMeasurementService case; if that case hasn't
					// run yet, the field is still null here.
					var renderDataGenerator = new RenderDataGenerator( _textMeasurementService );
					var thumbnailGenerator = new ThumbnailGenerator( thumbnailGeneratorService, renderDataGenerator );
					// The thumbnail generator is published through the static factory rather than
					// the container.
					ThumbnailGeneratorFactory.Register( thumbnailGenerator );
					break;
				case "PdfGeneratorService":
					var pdfGeneratorService = new PdfGeneratorService( parameters );
					_builder.RegisterInstance( pdfGeneratorService )
					        .As<IPdfGeneratorService>()
					        .SingleInstance();
					break;
				case "AudioPlaybackService":
					var audioPlaybackService = new AudioPlaybackService( parameters, _jsValueConverter );
					// Stored on the builder so Complete can read the playback, recording and
					// speech services back when it builds the MediaServiceManager.
					_builder.SetAudioPlaybackService( audioPlaybackService );
					_builder.RegisterInstance( audioPlaybackService )
					        .As<IAudioPlaybackService>()
					        .SingleInstance();
					break;
				case "TextToSpeechService":
					var textToSpeechService = new TextToSpeechService( parameters, _jsValueConverter );
					_builder.SetTextToSpeechService( textToSpeechService );
					_builder.RegisterInstance( textToSpeechService )
					        .As<PelteMex.Rubicon.TTS.ITextToSpeechService>()
					        .SingleInstance();
					break;
				case "AudioRecordingService":
					var audioRecordingService = new AudioRecordingService( parameters, _jsValueConverter );
					_builder.SetAudioRecordingService( audioRecordingService );
					_builder.RegisterInstance( audioRecordingService )
					        .As<IAudioRecordingService>()
					        .SingleInstance();
					break;
				case "SettingsService":
					var settingsService = new SettingsService( parameters, _jsValueConverter );
					// Settings are exposed twice: as the raw ISettingsService and through a
					// UserSettingsProvider that wraps that same instance.
					var userSettingsProvider = new UserSettingsProvider( settingsService );
					_builder.SetUserSettingsProvider( userSettingsProvider );
					_builder.RegisterInstance( userSettingsProvider )
					        .As<IUserSettingsProvider>()
					        .SingleInstance();
					_builder.RegisterInstance( settingsService ).As<ISettingsService>().SingleInstance();
					break;
				case "PerfEventService":
					var perfEventService = new PerfEventService(parameters, _jsValueConverter);
					_builder.SetPerfEventService(perfEventService);
					_builder.RegisterInstance(perfEventService).As<global::PelteMex.AppManager.IPerfEventHandler>().SingleInstance();
					break;
				case "QuerySymbolService":
					var querySymbolService = new QuerySymbolService(parameters, _jsValueConverter);
					_builder.SetQuerySymbolService(querySymbolService);
					_builder.RegisterInstance(querySymbolService).As<IQuerySymbolService>().SingleInstance();
					break;
				case "QueryFileService":
					var queryFileService = new QueryFileService(parameters);
					_builder.SetQueryFileService(queryFileService);
					_builder.RegisterInstance(queryFileService).As<IQueryFileService>().SingleInstance();
					break;
				case "AtomPrintService":
					var atomPrintService = new AtomPrintService(parameters, _objectProxyServices);
					_builder.RegisterInstance(atomPrintService).As<IAtomPrintService>().SingleInstance();
					break;
				case "PredictionService":
					// Depends on the file path service stored by the FilePathService case, so that
					// case must run first.
					_predictionService = new TextPredictionService(_builder.GetFilePathService());
					_builder.SetPredictionService(_predictionService);
					_builder.RegisterInstance( _predictionService ).As<IPredictionService>().SingleInstance();
					break;
			}
		}

		public void Complete(Func<object, Task<object>> reportProgress)
		{
			// Adapts the task-returning progress callback to an Action; the returned task is
			// discarded, so callers of this action don't wait for the message to be shown.
			Action<string> updateSplashScreenMessage = s => reportProgress(s);
			InterfaceSetup.Initialize(_processType == ElectronProcessType.Renderer, updateSplashScreenMessage);

			_builder.SetProgressReporter(updateSplashScreenMessage);
			// UI services are requested only for the renderer process; the same test is passed to
			// InterfaceSetup above.
			_builder.SetRegisterUiServices( _processType == ElectronProcessType.Renderer );
			_builder.SetIsInDevDirectory(_isInDevDirectory);
			_builder.SetIsInTestBuild(_isTestBuild);
			_builder.SetProductType(_productType);

			reportProgress("Registering services...");

			// One instance is registered under both its own type and HttpApiClientSettings, so
			// resolving either returns the same object.
			_builder.RegisterInstance(new RubiconNetworkSettingsStore()).As<RubiconNetworkSettingsStore>().As<HttpApiClientSettings>().SingleInstance();
			_builder.RegisterInstance(new RubiconHttpApiHeaderBuilder()).As<IHttpApiHeaderBuilder>();
			_builder.RegisterType<BritezaHttpApiClient>().As<BritezaHttpApiClient>().SingleInstance();
			
			_builder.RegisterType<RubiconCallbackFactory>().As<IRubiconCallbackFactory>();
			_builder.RegisterType<JsValueConverter>().As<IRendererValueConverter>();
			_builder.RegisterType<OnScreenKeyboardController>().As<IOnScreenKeyboardController>().SingleInstance();

			_builder.RegisterType<AtlasPort>().As<IAtlasPort>();
			_builder.RegisterType<ElectronLauncherService>().As<ILauncherService>().SingleInstance();

			// The same platform integration object is also passed to
			// BRITEZAPlatformIntegration.Register after the build.
			_builder.RegisterInstance(_platformIntegrationService).As<ITDXPlatformIntegrationService>()
			        .SingleInstance();

			// Reads back the services stored by the AudioPlaybackService, AudioRecordingService
			// and TextToSpeechService cases, so those must have been registered before Complete.
			var mediaServiceManager = new MediaServiceManager( _builder.GetAudioPlaybackService(), _builder.GetAudioRecordingService(), _builder.GetTextToSpeechService() );
			_builder.SetMediaServiceManager( mediaServiceManager );
			_builder.RegisterInstance( mediaServiceManager ).As<IMediaServiceManager>().SingleInstance();
			mediaServiceManager.Initialize();

			// The caller's registrations are added after the built-in ones; in Autofac the latest
			// registration for a service is the default, so the callback can replace those above.
			_build(_builder);
			_builder.RegisterAssemblyModules( typeof( InterfaceSetup ).GetTypeInfo().Assembly );
			// Autofac allows Build only once per ContainerBuilder, so Complete can run only once
			// on an instance.
			var container = _builder.Build();

			BRITEZAPlatformIntegration.Register( _platformIntegrationService );
			if( RuntimeInformation.IsOSPlatform( OSPlatform.Windows ) )
			{
				GazeInteractionHelperFactory.RegisterHelper( new GazeInteractionHelper() );
			}

			ImageFactory.Register<ImageSharpAtomImage>();
			// Atoms show and hide the on-screen keyboard through the factory, not the container.
			OnScreenKeyboardFactory.Instance = container.Resolve<IOnScreenKeyboardController>();

			// onComplete is optional; when it is null it is skipped and only the property clear
			// below runs.
			_onComplete?.Invoke(container, updateSplashScreenMessage);

			// Empties the builder's Properties dictionary once the container has been built and
			// handed on.
			_builder.Properties.Clear();
		}

		private readonly ContainerBuilder _builder = new ContainerBuilder();
		private readonly ElectronProcessType _processType;
		private readonly ProductType _productType;
		private readonly bool _isInDevDirectory;
		private readonly bool _isTestBuild;
		private readonly Action<ContainerBuilder> _build;
		private readonly Action<IContainer, Action<string>> _onComplete;
		private ITDXPlatformIntegrationService _platformIntegrationService = new BRITEZAPlatformIntegrationService();

		/// <summary>
		/// Set only by the TextMeasurementService case and read by the ThumbnailGeneratorService
		/// case.
		/// </summary>
		private ITextMeasurementService _textMeasurementService;
		private IPredictionService _predictionService;
		/// <summary>
		/// Both set by RegisterSingletons and passed to service constructors inside Register; null
		/// until then.
		/// </summary>
		private JsValueConverter _jsValueConverter;
		private ObjectProxyServices _objectProxyServices;
	}
}
