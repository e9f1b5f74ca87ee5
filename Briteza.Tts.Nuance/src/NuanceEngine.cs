/*
 * Voices are found by starting a temporary native engine over the known data paths, walking
 * languages, then voices, then speech databases, and shutting the engine down again. A voice is
 * installed by extracting an archive into the install path and comparing the voice list before and
 * after. A voice is uninstalled by deleting the files recorded in its Tag and pruning the
 * directories left empty. Install and uninstall wait on one single-slot semaphore, so they run one
 * at a time. The split of provider paths into read-only paths and one install path is kept in
 * private fields that NuanceVoice also reads when it opens a voice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Tts.Nuance.Interop;
using static Briteza.Tts.Nuance.Interop.NUAN_ERROR;

namespace Briteza.Tts.Nuance
{
  public abstract partial class NuanceEngine : INuanceEngine, ITtsEngine
  {
    private static readonly NUAN_ERROR NUAN_OK = NUAN_ERROR.NUAN_OK;
    
    /// <summary>
    /// Stamped as EngineUid on every voice this engine returns; NuanceVoice.Factory compares
    /// against it with an ordinal match and returns null for voices from any other engine.
    /// </summary>
    public static string NuanceUid = "C4BB4E8D-2065-4AA5-9D6C-0215F186663E";
    
    private readonly ITtsLogger _logger;
    private readonly ITtsAudioOutputDeviceCollection _audioDeviceCollection;
    private readonly ITtsAudioStreamerFactory _audioStreamerFactory;
    private readonly ITtsThreadFactory _threadFactory;
    
    private readonly INativeMethods _nativeMethods;
    /// <summary>
    /// Both Root and ReadOnly entries count here, in provider order; CanUninstallVoice refuses any
    /// voice whose files lie under one of these paths.
    /// </summary>
    private readonly string[] _readonlyDataPaths;
    /// <summary>
    /// First InstallLocation entry, or null when there is none; archives are extracted here,
    /// directory pruning stops here, and installing returns null when it is empty.
    /// </summary>
    private readonly string _installDataPath;
    
    /// <summary>
    /// One slot, so install and uninstall operations queue behind each other rather than overlap.
    /// </summary>
    private readonly SemaphoreSlim _asyncLock;
    /// <summary>
    /// Created lazily by UninstallVoiceAsync and cancelled in Dispose; installs use the caller's
    /// token instead.
    /// </summary>
    private CancellationTokenSource _asyncLockCts;
    
    public TtsEngineInfo Info { get; }
    
    protected NuanceEngine(
      ITtsLogger logger,
      ITtsVoicePathProvider voicePathProvider,
      ITtsAudioOutputDeviceCollection audioDeviceCollection,
      ITtsAudioStreamerFactory audioStreamerFactory,
      ITtsThreadFactory threadFactory,
      INativeMethods nativeMethods)
    {
      // May be null; NuanceVoice.Log calls it only when present.
      _logger = logger;
      
      if (voicePathProvider == null)
      {
        throw new ArgumentNullException(nameof(voicePathProvider));
      }

      _audioDeviceCollection = audioDeviceCollection ?? throw new ArgumentNullException(nameof(audioDeviceCollection));
      _audioStreamerFactory = audioStreamerFactory ?? throw new ArgumentNullException(nameof(audioStreamerFactory));
      _threadFactory = threadFactory ?? throw new ArgumentNullException(nameof(threadFactory));
      _nativeMethods = nativeMethods ?? throw new ArgumentNullException(nameof(nativeMethods));
      
      _asyncLock = new SemaphoreSlim(1, 1);

      // Queried once and used only for Info.Version; for example major 3, minor 3, maint 1 gives
      // "3.3.1".
      VE_PRODUCT_VERSION version = default(VE_PRODUCT_VERSION);
      _nativeMethods.GetProductVersion(ref version);
      
      var voicePaths = voicePathProvider.GetVoicePaths().ToList();
      _readonlyDataPaths = voicePaths.Where(vp => vp.Type == VoicePathType.Root || vp.Type == VoicePathType.ReadOnly)?.Select(vp => vp.Path)?.ToArray();
      // If the provider lists several install locations, only the first is used.
      _installDataPath = voicePaths.FirstOrDefault(vp => vp.Type == VoicePathType.InstallLocation)?.Path;
      
      Info = new TtsEngineInfo
      {
        DisplayName = "Nuance",
        Manufacturer = "Vocalizer",
        Name = "Nuance TTS",
        Version = $"{version.major}.{version.minor}.{version.maint}",
        Uid = NuanceUid
      };
    }
    
    ~NuanceEngine()
    {
      Dispose(false);
    }
    
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    
    /// <summary>
    /// Runs synchronously and returns a completed task; the token is not checked. Each call starts
    /// its own native instance, which is uninitialized at the end when initialization succeeded.
    /// </summary>
    public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
    {
      var voices = new List<TtsVoiceInfo>();
      
      // Read-only paths come first and the install path last; nulls and duplicates are removed
      // before the array reaches Initialize.
      IEnumerable<string> DataPaths()
      {
        foreach (var readonlyDataPath in _readonlyDataPaths)
        {
          yield return readonlyDataPath;
        }
        
        yield return _installDataPath;
      }
      
      var status = NUAN_OK;
      var dataPaths = DataPaths().Where(p => p != null).Distinct().ToArray();
      var impl = _nativeMethods.Initialize(dataPaths, dataPaths.Length, null, ref status);
      // A failed initialization yields an empty list rather than an exception.
      if (status != NUAN_OK)
      {
        return Task.FromResult((IReadOnlyList<TtsVoiceInfo>) voices);
      }
      
      if (status == NUAN_OK)
      {
        ushort numLanguages = 0;
        VE_LANGUAGE[] languages = null;
        
        // Two-call pattern: the first call with a null buffer only returns the count, and the
        // second fills a buffer sized count times the struct size.
        status = _nativeMethods.GetLanguageList(impl, IntPtr.Zero, ref numLanguages);
        if (status == NUAN_OK && numLanguages > 0)
        {
          var pLanguages = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(VE_LANGUAGE)) * numLanguages);
          status = _nativeMethods.GetLanguageList(impl, pLanguages, ref numLanguages);
          languages = MarshalHelper.PtrToStructures<VE_LANGUAGE>(pLanguages, numLanguages);
          // The structs are copied into a managed array first, so the unmanaged buffer can be
          // freed at once.
          Marshal.FreeHGlobal(pLanguages);
        }
        
        // Gated on the second call's status; if filling the list fails, no voices are produced at
        // all.
        if (status == NUAN_OK && languages != null && languages.Length > 0)
        {
          foreach (var language in languages)
          {
            ushort numVoices = 0;
            VE_VOICEINFO[] voiceinfos = null;
            
            // Status is reset for each language, so a failing language skips only its own voices.
            status = _nativeMethods.GetVoiceList(impl, language.szLanguage, IntPtr.Zero, ref numVoices);
            if (status == NUAN_OK && numVoices > 0)
            {
              var pVoiceinfos = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(VE_VOICEINFO)) * numVoices);
              status = _nativeMethods.GetVoiceList(impl, language.szLanguage, pVoiceinfos, ref numVoices);
              voiceinfos = MarshalHelper.PtrToStructures<VE_VOICEINFO>(pVoiceinfos, numVoices);
              Marshal.FreeHGlobal(pVoiceinfos);
            }
            
            if (status == NUAN_OK && voiceinfos != null && voiceinfos.Length > 0)
            {
              foreach (var voiceinfo in voiceinfos)
              {
                ushort numDatabases = 0;
                VE_SPEECHDBINFO[] databases = null;
                
                status = _nativeMethods.GetSpeechDBList(impl, language.szLanguage, voiceinfo.szVoiceName, IntPtr.Zero, ref numDatabases);
                if (status == NUAN_OK && numDatabases > 0)
                {
                  var pDatabases = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(VE_SPEECHDBINFO)) * numDatabases);
                  status = _nativeMethods.GetSpeechDBList(impl, language.szLanguage, voiceinfo.szVoiceName, pDatabases, ref numDatabases);
                  databases = MarshalHelper.PtrToStructures<VE_SPEECHDBINFO>(pDatabases, numDatabases);
                  Marshal.FreeHGlobal(pDatabases);
                }
                
                if (status == NUAN_OK && databases != null && databases.Length > 0)
                {
                  // Sorting puts high before pro before other operating points, so databases[0] is
                  // the best one and supplies the operating point, version and frequency used
                  // below.
                  if (databases.Length > 1)
                  {
                    databases = databases.OrderBy(db => db, new VoiceOperatingPointComparer()).ToArray();
                  }
                  
                  var voiceTLW = language.szLanguageTLW.ToLower();
                  var voiceName = voiceinfo.szVoiceName.ToLower();
                  var voiceOperatingPoint = databases[0].szVoiceOperatingPoint.ToLower();
                  
                  // Example: version "2.0.1" becomes "2-0-1".
                  var version = databases[0].szVersion.Replace(".", "-");
                  var samplingRate = $"{databases[0].u16Freq}";
                  
                  // Example: language "abc", voice "v", operating point "high", version "2-0-1"
                  // and frequency 22050 give "abc/v/high/2-0-1" here and
                  // "ve/pipeline/abc/v/22050/high/2-0-1" for the header id.
                  var pathToDatFile = GetDataPath($"{voiceTLW}/{voiceName}/{voiceOperatingPoint}/{version}");
                  var pathToHdrFile = GetDataPath($"ve/pipeline/{voiceTLW}/{voiceName}/{samplingRate}/{voiceOperatingPoint}/{version}");
                  
                  // Only ids that resolved to a non-empty path are yielded. The result becomes
                  // Tag, which CanUninstallVoice, UninstallVoiceAsyncLocked and the NuanceVoice
                  // constructor read.
                  IEnumerable<string> Paths()
                  {
                    if (!string.IsNullOrEmpty(pathToDatFile))
                    {
                      yield return pathToDatFile;
                    }
                    
                    if (!string.IsNullOrEmpty(pathToHdrFile))
                    {
                      yield return pathToHdrFile;
                    }
                  }

                  // Asks for the required size first, then fills a StringBuilder of that capacity;
                  // null when the size query fails. The second call's status is not checked.
                  string GetDataPath(string id)
                  {
                    int pathSize = 0;
                    if (_nativeMethods.GetDataLocation(impl, id, null, ref pathSize) == NUAN_OK)
                    {
                      var sb = new StringBuilder(pathSize);
                      _nativeMethods.GetDataLocation(impl, id, sb, ref pathSize);
                      return sb.ToString();
                    }
                    
                    return null;
                  }

                  voices.Add(
                    new TtsVoiceInfo
                    {
                      EngineUid = NuanceUid,
                      DisplayName = voiceinfo.szVoiceName,
                      Language = ToNetLanguage(language.szLanguageTLW),
                      Age = ToVoiceAge(voiceinfo.szVoiceAge),
                      Gender = ToVoiceGender(voiceinfo.szVoiceType),
                      Quality = ToVoiceQuality(databases[0].szVoiceOperatingPoint),
                      Version = voiceinfo.szVersion,
                      Tag = Paths().ToArray()
                    });
                }
              }
            }
          }
        }
        
        _nativeMethods.Uninitialize(impl);
      }
      
      return Task.FromResult((IReadOnlyList<TtsVoiceInfo>) voices);
    }
    
    public ITtsVoice FactoryVoice(TtsVoiceInfo info)
    {
      return NuanceVoice.Factory(this, info, _audioDeviceCollection, _audioStreamerFactory, _threadFactory);
    }
    
    public Task<TtsVoiceInfo> InstallVoiceAsync(string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken)
    {
      // The caller's token also covers the wait for the semaphore.
      return _asyncLock.DoLockedOperation(ct => InstallVoiceAsyncLocked(voiceDataLocation, zipFileService, progressCallback, ct), cancellationToken);
    }
    
    public bool CanUninstallVoice(TtsVoiceInfo voiceInfo)
    {
      // A Tag that is not a non-empty string array makes the voice not removable.
      var paths = voiceInfo.Tag as string[];
      if (paths == null || paths.Length == 0)
      {
        return false;
      }
      
      foreach (var path in paths)
      {
        foreach (var readonlyPath in _readonlyDataPaths)
        {
          // Plain substring match: "/ro/x.dat" contains "/ro", so any file under a read-only path
          // blocks removal.
          if (path.Contains(readonlyPath))
          {
            return false;
          }
        }
      }
      
      return true;
    }
    
    public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
    {
      if (_asyncLockCts == null)
      {
        _asyncLockCts = new CancellationTokenSource();
      }
      
      // Uses the engine-owned token so that Dispose cancels uninstalls still waiting for the
      // semaphore.
      return _asyncLock.DoLockedOperation(ct => UninstallVoiceAsyncLocked(voiceInfo, ct), _asyncLockCts.Token);
    }
    
    public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo)
    {
      return null;
    }
    
    /// <summary>
    /// The disposing flag is not consulted; the finalizer and Dispose both just cancel and release
    /// the uninstall token source.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (_asyncLockCts != null)
      {
        _asyncLockCts.Cancel();
        _asyncLockCts.Dispose();
        _asyncLockCts = null;
      }
    }
    
    private async Task<TtsVoiceInfo> InstallVoiceAsyncLocked(string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken)
    {
      // Without an install location nothing is extracted and null is returned.
      if (string.IsNullOrEmpty(_installDataPath))
      {
        return null;
      }
      
      try
      {
        // Snapshot of the voices present before extraction, used for the comparison at the end.
        var voices = await GetVoicesAsync(cancellationToken);
        cancellationToken.ThrowIfCancellationRequested();

        ITtsOperationProgressCallback callbackWrapper = null;
        if (progressCallback != null)
        {
          // Adapts the typed callback; completion reports a true result only when the operation
          // was neither cancelled nor failed.
          callbackWrapper = new TtsConcreteProgressOperationCallback(
            progressCallback.ProgressFrequencyRatio,
            (received, total) => progressCallback.OnProgressChanged(received, total),
            (bool cancelled, Exception error) => progressCallback.OnOperationCompleted(cancelled, error, !cancelled && error == null));
        }

        // Extraction runs on a pool thread and gets the same token.
        await Task.Run(() => zipFileService.ExtractZipFile(voiceDataLocation, _installDataPath, cancellationToken, callbackWrapper));
        cancellationToken.ThrowIfCancellationRequested();

        var updatedVoices = await GetVoicesAsync(cancellationToken);
        cancellationToken.ThrowIfCancellationRequested();
        
        // An unchanged count, as when reinstalling a voice already present, yields null. Otherwise
        // the first updated voice that Except, using TtsVoiceInfo equality, does not find in the
        // snapshot is returned.
        return voices.Count == updatedVoices.Count
          ? null
          : updatedVoices.Except(voices).FirstOrDefault();
      }
      catch (TaskCanceledException)
      {
        return null;
      }
    }
    
    private Task<bool> UninstallVoiceAsyncLocked(TtsVoiceInfo voiceInfo, CancellationToken cancellationToken)
    {
      if (!CanUninstallVoice(voiceInfo))
      {
        return Task.FromResult(false); // all paths must contain an end-user-writable path
      }
      
      var paths = voiceInfo.Tag as string[];
      // Stops at the first failed delete and returns false; files already deleted stay deleted.
      foreach (var path in paths)
      {
        if (!_nativeMethods.DeleteFile(path))
        {
          return Task.FromResult(false);
        }
      }
      
      // Each distinct parent directory is pruned upward, bounded by the install path, so a shared
      // directory is handled once.
      var directories = paths.Select(p => Path.GetDirectoryName(p)).Distinct();
      foreach (var directory in directories)
      {
        _nativeMethods.DeleteEmptyDirectoryTree(directory, _installDataPath);
      }
      
      return Task.FromResult(true);
    }
    
    private static string ToNetLanguage(string nuanceLanguage)
    {
      return VE_VOICE_LANGUAGE.Instance.ToNetLanguage(nuanceLanguage);
    }
    
    /// <summary>
    /// Case-insensitive match against the adult and child constants; null, empty or other text
    /// gives Unknown.
    /// </summary>
    private static VoiceAge ToVoiceAge(string nuanceAge)
    {
      if (!string.IsNullOrEmpty(nuanceAge))
      {
        if (nuanceAge.Equals(VE_VOICE_AGE.VE_VOICE_AGE_ADULT, StringComparison.OrdinalIgnoreCase))
        {
          return VoiceAge.Adult;
        }
        
        if (nuanceAge.Equals(VE_VOICE_AGE.VE_VOICE_AGE_CHILD, StringComparison.OrdinalIgnoreCase))
        {
          return VoiceAge.Child;
        }
      }
      
      return VoiceAge.Unknown;
    }
    
    /// <summary>
    /// Case-insensitive match against the female and male constants; anything else gives Unknown.
    /// </summary>
    private static VoiceGender ToVoiceGender(string nuanceGender)
    {
      if (!string.IsNullOrEmpty(nuanceGender))
      {
        if (nuanceGender.Equals(VE_VOICE_GENDER.VE_VOICE_GENDER_FEMALE, StringComparison.OrdinalIgnoreCase))
        {
          return VoiceGender.Female;
        }
        
        if (nuanceGender.Equals(VE_VOICE_GENDER.VE_VOICE_GENDER_MALE, StringComparison.OrdinalIgnoreCase))
        {
          return VoiceGender.Male;
        }
      }
      
      return VoiceGender.Unknown;
    }
    
    /// <summary>
    /// Case-insensitive mapping: high to High, pro to Standard, compact to Basic, and anything else
    /// or null to Unknown.
    /// </summary>
    private static VoiceQuality ToVoiceQuality(string nuanceOperatingPoint)
    {
      if (!string.IsNullOrEmpty(nuanceOperatingPoint))
      {
        if (nuanceOperatingPoint.Equals(VE_VOICE_OPERATING_POINT.VE_VOICE_OPERATING_POINT_HIGH, StringComparison.OrdinalIgnoreCase))
        {
          return VoiceQuality.High;
        }
        
        if (nuanceOperatingPoint.Equals(VE_VOICE_OPERATING_POINT.VE_VOICE_OPERATING_POINT_PRO, StringComparison.OrdinalIgnoreCase))
        {
          return VoiceQuality.Standard;
        }
        
        if (nuanceOperatingPoint.Equals(VE_VOICE_OPERATING_POINT.VE_VOICE_OPERATING_POINT_COMPACT, StringComparison.OrdinalIgnoreCase))
        {
          return VoiceQuality.Basic;
        }
      }
      
      return VoiceQuality.Unknown;
    }
    
    /// <summary>
    /// Orders high first, then pro, then the rest. For example, compact against pro returns 1, so
    /// pro sorts first; high against anything else returns -1.
    /// </summary>
    private class VoiceOperatingPointComparer : IComparer<VE_SPEECHDBINFO>
    {
      private readonly string OperatingPointHigh = VE_VOICE_OPERATING_POINT.VE_VOICE_OPERATING_POINT_HIGH;
      private readonly string OperatingPointPro = VE_VOICE_OPERATING_POINT.VE_VOICE_OPERATING_POINT_PRO;
      private readonly string OperatingPointCompact = VE_VOICE_OPERATING_POINT.VE_VOICE_OPERATING_POINT_COMPACT;
      
      public int Compare(VE_SPEECHDBINFO x, VE_SPEECHDBINFO y)
      {
        string lx = x.szVoiceOperatingPoint;
        string ly = y.szVoiceOperatingPoint;
        
        if (lx.Equals(ly, StringComparison.OrdinalIgnoreCase))
        {
          return 0;
        }
        
        if (lx.Equals(OperatingPointHigh, StringComparison.OrdinalIgnoreCase))
        {
          return -1;
        }
        
        if (lx.Equals(OperatingPointPro, StringComparison.OrdinalIgnoreCase))
        {
          if (ly.Equals(OperatingPointHigh, StringComparison.OrdinalIgnoreCase))
          {
            return 1;
          }

          return -1;
        }
        
        return 1;
      }
    }
  }
}
