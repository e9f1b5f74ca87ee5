using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using Embedded.Tests.PelteMexRubiconAppManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.AppManager;
using PelteMex.Interfaces;
using PelteMex.Rubicon.AppManager;
using ProjectSys;
using PelteMex.LWData;
using PelteMex.Rubicon.Atoms;
using PelteMex.Rubicon.Drawing.Text;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Infrastructure.IoC;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.RichText;
using PelteMex.Rubicon.Settings;
using PelteMex.Rubicon.Rubicon;
using Xunit;
using Translations = PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces.TranslationService;

namespace Embedded.Tests.PelteMexRubiconRichText
{
	[Collection(nameof(EngineStatics))]
	public class RichTextEditorTests
	{
		// The editor as an open activity's scope gives it to the front end, over a container built the
		// way the front-end bridge completes its registrations: the host's services, then the modules.
		[Fact]
		public void TypedTextIsMadeBoldWhereSelectedAndComesBackWithItsProperties()
		{
			var root = Path.Combine(Path.GetTempPath(), "richtext-" + Guid.NewGuid().ToString("N"));
			// the front end's event factory and translations, set as the bridge sets them at its start
			// where no other test has (they stay: a test running beside this one may be using them)
			if (RubiconEventBuilder.Instance == null)
				RubiconEventBuilder.SetInstance(new global::PelteMex.Rubicon.Electron.Services.RubiconEventFactory(new global::PelteMex.Rubicon.Electron.JsConversion.JsValueConverter(null)));
			var builder = new ContainerBuilder();
			builder.SetProgressReporter(_ => { });
			builder.SetRegisterUiServices(true);
			builder.SetIsInTestBuild(true);
			builder.SetProductType(ProductType.RubiconSW);
			builder.SetFilePathService(new AppManagerTests.Folders(root));
			builder.SetUserSettingsProvider(new UserSettingsProvider(new AppManagerTests.MemorySettingsService()));
			builder.SetMediaServiceManager(new AppManagerTests.Media());
			var text = new Embedded.Tests.PelteMexText.FixedAdvanceMeasurement();
			// the host's measurement, which other tests register the same way and leave in place
			if (TextRendering.Service == null)
				TextRendering.Register(text);
			builder.RegisterInstance<ITextMeasurementService>(text);
			var translations = new global::PelteMex.Rubicon.Electron.Services.TranslationService(new Dictionary<string, object>
			{
				["Translate"] = (Func<object, Task<object>>)(key => Task.FromResult<object>(null)),
				["GetCultureName"] = (Func<object, Task<object>>)(_ => Task.FromResult<object>("en-US")),
			});
			builder.RegisterInstance<ITranslationService>(translations);
			if (Translations.Instance == null)
				Translations.SetInstance(translations);
			builder.RegisterAssemblyModules(typeof(InterfaceSetup).Assembly);
			MpsManager project = null;
			try
			{
				using var container = builder.Build();
				// the open activity's scope, as the activity manager makes it
				var app = container.Resolve<AppMngr>();
				project = MpsManager.CreateProjecManager(new NewProjectData { DestFilename = Path.Combine(root, "a.mpa"), Type = ProjectFileType.Activity });
				var host = new MainWindowHost(project, app, app.DesignManager, new OpenPageManager(project), translations, null);
				using var activity = container.BeginLifetimeScope(b =>
				{
					foreach (var kvp in host.AppModeHandlers)
						b.RegisterInstance(kvp.Value).AsSelf().SingleInstance();
					b.RegisterInstance(host).AsSelf().As<IMainWindowHost>().As<MainWindowHostBase>().As<IAtomLookup>().SingleInstance();
				});
				var editor = activity.Resolve<RichTextEditorInterface>();
				TextProps changed = null;
				editor.TextPropsChanged += props => changed = props;

				editor.LoadEditor("", null);
				var input = editor.GetInputInterface();
				foreach (var c in "hello world")
					input.KeyDown(new KeyboardEvent { Key = c.ToString() });
				for (int i = 0; i < 5; i++)
					input.KeyDown(new KeyboardEvent { Key = "ArrowLeft", Code = "ArrowLeft", ShiftKey = true });
				editor.ToggleBold();

				Assert.Equal("hello world", editor.GetContentText());
				Assert.EndsWith("{:b=0}{:i=0}{:u=0}{:s=0}{:color=#000000FF}{:bkgcolor=#FFFFFF00}hello {:b=1}world", editor.GetMarkedUpText());
				Assert.True(editor.GetTextProps().Bold);
				Assert.True(changed.Bold);
				editor.Dispose();
			}
			finally
			{
				project?.Close();
				Directory.Delete(root, true);
			}
		}
	}
}
