/*
 * Chooses which word predictor to hand out for a language and reports engine metadata.
 * CreateWordPredictor falls back to a shared stub when no SDK was given or the language is not
 * supported. When the language is mapped to a special-case type, it builds that type through
 * reflection; otherwise it builds the generic predictor. HasLanguage checks the same language
 * mapping and also that the language's zip archive is present on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Briteza.Prediction.SwiftKey.Interop;

namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// SwiftKeyPredictionEngine for interfacing with the BritezaPrediction factory.  Controls the signleton for the SwiftKey Sdk.
    /// </summary>
    public class SwiftKeyPredictionEngine : IPredictionEngine
    {
        /// <summary>
        /// Keys are qualified codes as returned by SwiftKeyResourceMap.GetSupportedLanguage. Each
        /// type needs a public constructor taking sdk, path provider, logger, zip service, license
        /// and language in that order, since Activator passes them positionally.
        /// </summary>
        private static readonly Dictionary<string, Type> _swiftKeyTypeMap = new Dictionary<string, Type>()
        {
            // Add new custom SwiftKeyWordPredictors here
            { "zh_CN" , typeof(ChineseSwiftKeySwiftKeyWordPredictor) },
        };

        #region Fields

        /// <summary>
        /// One stub instance is shared across all engines and all fallback cases.
        /// </summary>
        private static readonly ISwiftKeyWordPredictor StubSwiftKeyWordPredictor = new StubSwiftKeyWordPredictor();

        /// <summary>
        /// Static, so each constructed engine replaces the SDK seen by every other engine instance.
        /// </summary>
        private static ISwiftKeySdk _swiftKeySdk = null;

        private string _licenseKey = string.Empty;

        private IBritezaPredictionLogger _logger;
        private IBritezaPredictionZipFileService _zipFileService;
        
        /// <summary>
        /// Path to where models should reside on disk to be pulled into memory for Predcition and dynamically updated after use.
        /// </summary>
        public IBritezaSwiftkeyPathProvider _pathProvider;

        /// <summary> Unique UID of SwiftKeyPredictionEngine </summary>
        public const string Uid = "5e817670-6447-434b-8a69-947b86594875";
        #endregion Fields

        public SwiftKeyPredictionEngine(ISwiftKeySdk sdk, IBritezaSwiftkeyPathProvider pathProvider, IBritezaPredictionLogger logger, IBritezaPredictionZipFileService zipFileService, string licenseKey)
        {
            _swiftKeySdk = sdk;
            _licenseKey = licenseKey;
            _logger = logger;
            _zipFileService = zipFileService;
            _pathProvider = pathProvider;
        }
        #region Methods

        public ISwiftKeyWordPredictor CreateWordPredictor(string language)
        {
            // With no SDK, every request gets the stub without the language being checked.
            if (_swiftKeySdk == null)
            {
                return StubSwiftKeyWordPredictor;
            }

            var qualifiedLanguageCode = SwiftKeyResourceMap.GetSupportedLanguage(language);
            if (qualifiedLanguageCode == null)
            {
                _logger?.LogAndTrackError("Language Not Supported, invalid or unsupported language code: " + language);
                return StubSwiftKeyWordPredictor;
            }

            if (_swiftKeyTypeMap.TryGetValue(qualifiedLanguageCode, out Type predictionType))
            {
                // Passes the caller's original language code, not the qualified one, and the
                // predictor's constructor qualifies it again. For a qualified code of "zh_CN" this
                // creates a ChineseSwiftKeySwiftKeyWordPredictor.
                return Activator.CreateInstance(predictionType, _swiftKeySdk, _pathProvider, _logger, _zipFileService, _licenseKey, language) as ISwiftKeyWordPredictor;
            }
            else
            {
                // Default Product
                return new GenericSwiftKeySwiftKeyWordPredictor(_swiftKeySdk,_pathProvider, _logger, _zipFileService, _licenseKey, language);
            }
        }

        #endregion Methods

        /// <inheritdoc/>
        public PredictionEngineInfo Info
        {
            get
            {
                // A new info object is built on every read.
                return new PredictionEngineInfo()
                {
                    Manufacturer = "SwiftKey",
                    Version = "1.6.8",
                    Uid = Uid,
                    SupportsDynamicModels = true
                };
            }
        }

        public bool HasLanguage(string languageCode)
        {
            var m_qualifiedLanguageCode = SwiftKeyResourceMap.GetSupportedLanguage(languageCode);
            // Treats an empty qualified code the same as null.
            if (string.IsNullOrEmpty(m_qualifiedLanguageCode))
            {
                return false;
            }
            if (!Directory.Exists(_pathProvider.SwiftKeyModelArchivePath))
            {
                _logger?.LogAndTrackError("Model Archive Path Not Found" + _pathProvider.SwiftKeyModelArchivePath);
                return false;
            }
            // For a qualified code of "zh_CN" this looks for zh_CN.zip directly inside the archive
            // folder. It does not check whether the model has already been extracted to the
            // working folder.
            string archivePath = Path.Combine(_pathProvider.SwiftKeyModelArchivePath, m_qualifiedLanguageCode + ".zip");
            if (!File.Exists(archivePath))
            {
                _logger?.LogAndTrackError("Model Archive Path Not Found" + archivePath);
                return false;
            }
            return true;
        }

        /// <inheritdoc/>
        public IWordPredictor FactoryWordPredictor(string languageCode)
        {
            // Exposes CreateWordPredictor through the IPredictionEngine factory method, so the
            // stub fallbacks apply here too.
            return CreateWordPredictor(languageCode);
        }
    }
}
