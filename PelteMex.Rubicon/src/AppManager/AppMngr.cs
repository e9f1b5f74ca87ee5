/*
 * Builds and holds the application's shared services. The constructor works in a fixed order: it
 * opens the data manager, then creates the settings cache, templates, script engine, performance
 * event manager, predictor and the built-in themes. It then starts the media service, creates the
 * design manager and the settings tracker, and finally registers itself with InputManager. If the
 * data manager fails to open, the constructor throws and nothing after it is created. Themes are
 * keyed by UniqueID, and GetTheme falls back to the first one registered. Hot keys live in
 * HotKeyList, where each key and modifier pair holds at most one binding.
 */
using System;
using System.Collections.Generic;

using ATOM = PelteMex.Atom;

using PelteMex.AppManager;
using PelteMex.AseCore.Engine;
using PelteMex.AseAtom;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard;
using PelteMex.AtlasCore.NetStandard.LWData;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AtlasCore.NetStandard.Platform;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Input;
using PelteMex.Themes;


namespace PelteMex.Rubicon.AppManager {
  public class AppMngr : IAppMngr {
    private readonly IFilePathService _filePathService;

    private readonly Settings.SettingsChangeTracker _settingsChangeTracker;

    public Dictionary<Guid, ITheme> Themes { get; } = new Dictionary<Guid, ITheme>();

    IAppManagerUI IAppMngr.AppUI
    {
      get { return AppUI; }
    }

    public AppManagerUI AppUI { get; }
    public IMediaServiceManager MediaServiceManager { get; }
    public ISoundManager SoundManager
    {
      // Returns null whenever MediaServiceManager is null, including during construction before it
      // is assigned.
      get { return MediaServiceManager?.SoundManager; }
    }
    public Atom.Predictor Predictor { get; }
    public AseAtomEngine ScriptEngine { get; private set; }
    public ISettingsCache SettingsCache { get; }
    public ITheme DefaultTheme { get; private set; }
    /// <summary>
    /// Always RubiconSW, whatever productType was passed to the constructor and stored in Product.
    /// </summary>
    public ProductType HostProduct { get { return ProductType.RubiconSW; } }
    public IPerfEventMngr PerfEventMngr { get; private set; }
    public ProductType Product { get; }
    // briteza platform service is static
    public ITDXPlatformIntegrationService BRITEZAPlatformIntegrationService { get { return BRITEZAPlatformIntegration.Service; } }
    public DesignManager DesignManager { get; private set; }
    public TemplateCache TemplateCache { get; set; }
    public bool IsDebuggerAttached { get; }
    public string BasePath { get { return _filePathService.ApplicationPath; } }

    public AppMngr(AppManagerUI appManagerUi, IFilePathService filePathService,
                   IUserSettingsProvider userSettingsProvider, Action<string> reportProgress,
                   IMediaServiceManager mediaServiceManager, PelteMex.Prediction.IPredictionService predictionService,
                   ProductType productType, IPerfEventHandler[] perfEventHandlers,
                   bool isDebuggerAttached,bool isTestBuild) {
      _filePathService = filePathService;
      IsDebuggerAttached = isDebuggerAttached;

      AppUI = appManagerUi;

      Product = productType;

      PredictionEngine = predictionService;

      // Forwards each progress message to the caller's callback and the console; the id argument
      // is ignored.
      LWDataManager.ProgressEventHandler localEventHandler = (message, id) => {
        reportProgress?.Invoke(message);
        Console.WriteLine("LWData Manager Progress " + message);
      };

      // reportProgress must be non-null, because it is invoked directly here and again for every
      // later stage.
      reportProgress.Invoke("Initializing data engine...");
      Console.WriteLine("Initializing data engine...");
      // ProgressHandler is reached through the type, so this handler stays attached only while
      // Open runs.
      LWDataManager.ProgressHandler += localEventHandler;
      try {
        string errStr;
        // A false result aborts construction and discards errStr, so callers see only the generic
        // message.
        if (!LWDataManager.Open(this, filePathService, userSettingsProvider, out errStr, null, isTestBuild)) {
          throw new System.Exception("Could not initialize the data manager");
        }
      }
      finally {
        // Runs even when Open throws, so the static event keeps no reference to this constructor's
        // callback.
        LWDataManager.ProgressHandler -= localEventHandler;
      }

      SettingsCache = new PelteMex.AppManager.SettingsCache(this);

      // skip for design manager
      if (productType != ProductType.DesigningRWA){ 
        reportProgress.Invoke("Initializing Templates...");
        Console.WriteLine("Initializing Templates...");
        TemplateCache = new TemplateCache(new[] {AppUI.AppStrings[20], AppUI.AppStrings[16]}, true, true);
       }

      reportProgress.Invoke("Initializing actions...");
      Console.WriteLine("Initializing data actions, create script engine");
      CreateScriptingEngine();

      Console.WriteLine("Initializing data actions, create Performance Event Handlers");
      CreatePerfEventMngr(perfEventHandlers);

      reportProgress.Invoke("Initializing prediction...");
      Console.WriteLine("Initializing Prediction");
      Predictor = new Atom.Predictor();

      reportProgress.Invoke("Initializing Themes...");

      Console.WriteLine("Initializing Themes Default");
      // The first theme is the default that GetTheme returns for any unknown id.
      ITheme theme = new RubiconThemes.BmsDfltTheme(null);
      // Dictionary.Add throws if two themes share a UniqueID.
      Themes.Add(theme.UniqueID, theme);
      DefaultTheme = theme;

      Console.WriteLine("Initializing Themes Primary");
      theme = new RubiconThemes.BmsPrimaryTheme(null);
      Themes.Add(theme.UniqueID, theme);

      Console.WriteLine("Initializing Themes B&W");
      theme = new RubiconThemes.BmsBlackAndWhiteTheme(null);
      Themes.Add(theme.UniqueID, theme);


      Console.WriteLine("Initializing Themes Vivid");
      theme = new RubiconThemes.VividTheme(null);
      Themes.Add(theme.UniqueID, theme);


      Console.WriteLine("Initializing Themes System Page Theme");
      theme = new RubiconThemes.SystemPagesTheme(null);
      Themes.Add(theme.UniqueID, theme);


      Console.WriteLine("Initializing Themes Compass");
      theme = new RubiconThemes.CompassTheme(null);
      Themes.Add(theme.UniqueID, theme);

      Console.WriteLine("Initializing Themes Flat");
      theme = new RubiconThemes.FlatTheme(null);
      Themes.Add(theme.UniqueID, theme);

      reportProgress.Invoke("Initializing Media Engine...");

      Console.WriteLine("Initializing Media Engine...");
      MediaServiceManager = mediaServiceManager;
      // The passed service is started here; a null mediaServiceManager throws at this point.
      MediaServiceManager.StartService();

      DesignManager = new PelteMex.AppManager.DesignManager(this);

      // The tracker needs the DesignManager, so that manager must be created first.
      _settingsChangeTracker = new Settings.SettingsChangeTracker(this, DesignManager);
      _settingsChangeTracker.TrackSettingsChanges(userSettingsProvider);

      InputManager.AppMngr = this;     // this had to be done because we have circular reference
    }

    public ITheme GetTheme(Guid themeID) {
      ITheme theme;
      // For example, a Guid that was never registered returns the default theme and not null.
      return Themes.TryGetValue(themeID, out theme) ? theme : DefaultTheme;
    }

    public bool SetHotKey(AtlasCore.Base.RubiconRefactorInterfaces.Keys keyCode, AtlasCore.Base.RubiconRefactorInterfaces.Keys modifiers, SysButton sysBtn, bool overwrite, out HotKey hotKey) {
      // For example, if Ctrl+S is already bound and overwrite is false, hotKey comes back as the
      // existing binding and the method returns false. With overwrite true, the old binding is
      // removed and the new one is added.
      hotKey = new HotKey(keyCode, modifiers, sysBtn);
      if (HotKeyList.Find(keyCode, modifiers) != null) {
        if (overwrite) {
          HotKeyList.Remove(HotKeyList.Find(keyCode, modifiers));
        }
        else {
          hotKey = HotKeyList.Find(keyCode, modifiers);
          return false;
        }
      }
      HotKeyList.Add(hotKey);
      return true;
    }

    public bool RemoveHotKey(HotKey hotKey) {
      return HotKeyList.Remove(hotKey);
    }

    public T GetSystemDialog<T>(MainWindow mainWindow) where T : IAtomSystemDialog {
      return AppUI.GetSystemDialog<T>(mainWindow);
    }

    public float DPI { get; }


    public HotKey FindHotKey(SysButton btn) 
    {
      return HotKeyList.Find(btn);
    }

    public string CorrelationId { get; set; }
    public string ProjectDisplayName { get; set; }

    public HotKeyList HotKeyList { get; } = new HotKeyList();
    public PelteMex.Prediction.IPredictionService PredictionEngine { get; internal set; }
    /// <summary>
    /// The debugger is attached before the engine is published, so ScriptEngine is never seen
    /// without one.
    /// </summary>
    private void CreateScriptingEngine() {
      AseAtomEngine engine = new AseAtomEngine(null);
      engine.SetDebugger(new PelteMex.Rubicon.AtomScripts.ScriptOutputDebugger());
      ScriptEngine = engine;
    }

    /// <summary>
    /// The handlers array must be non-null; handlers are registered in array order.
    /// </summary>
    private void CreatePerfEventMngr(PelteMex.AppManager.IPerfEventHandler[] handlers) {
      PerfEventMngr = new PerfEventMngr();
      foreach (var handler in handlers) {
        PerfEventMngr.AddHandler(handler);
      }
    }
  }
}
