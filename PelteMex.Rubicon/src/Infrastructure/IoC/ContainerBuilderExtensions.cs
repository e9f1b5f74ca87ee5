/*
 * Every public pair below is a typed setter and getter over one string key in the builder's
 * Properties dictionary, so the pair agrees only because both sides spell the same key. The
 * setters overwrite and the getters never throw. Values are not copied or checked. They stay in
 * the builder's dictionary for as long as that builder lives, and any module given the same
 * builder can read them back.
 */
using System;
using Autofac;
using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Prediction;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.TTS;

namespace PelteMex.Rubicon.Infrastructure.IoC
{
    /// <summary>
    /// Values the host hands the modules while the container is being put together, kept in the
    /// builder's properties under the setting's name. A value never set reads as its type's
    /// default (false, null).
    /// </summary>
    public static class ContainerBuilderExtensions
    {
        /// <summary>
        /// The indexer assignment replaces any value already stored under the name. Setting a
        /// setting a second time therefore overwrites it instead of failing on a duplicate key, and
        /// the last value set is what every later getter sees.
        /// </summary>
        private static void Set<T>(ContainerBuilder builder, string name, T value) => builder.Properties[name] = value;

        /// <summary>
        /// A missing key and a value of some other type both give default, because the pattern test
        /// fails in either case. For example, if "RegisterUiServices" held the string "true",
        /// GetRegisterUiServices would return false. A stored null also fails the test and reads as
        /// null.
        /// </summary>
        private static T Get<T>(ContainerBuilder builder, string name) =>
            builder.Properties.TryGetValue(name, out object value) && value is T t ? t : default;

        /// <summary>
        /// The key string is the only link between a setter and its getter. Changing the spelling
        /// on one side alone makes the getter quietly return its default instead of failing.
        /// </summary>
        public static void SetProgressReporter(this ContainerBuilder b, Action<string> v) => Set(b, "ProgressReporter", v);
        public static Action<string> GetProgressReporter(this ContainerBuilder b) => Get<Action<string>>(b, "ProgressReporter");
        /// <summary>
        /// A builder that never had this set reads as false.
        /// </summary>
        public static void SetRegisterUiServices(this ContainerBuilder b, bool v) => Set(b, "RegisterUiServices", v);
        public static bool GetRegisterUiServices(this ContainerBuilder b) => Get<bool>(b, "RegisterUiServices");
        public static void SetIsInDevDirectory(this ContainerBuilder b, bool v) => Set(b, "IsInDevDirectory", v);
        public static bool GetIsInDevDirectory(this ContainerBuilder b) => Get<bool>(b, "IsInDevDirectory");
        public static void SetIsInTestBuild(this ContainerBuilder b, bool v) => Set(b, "IsInTestBuild", v);
        public static bool GetIsInTestBuild(this ContainerBuilder b) => Get<bool>(b, "IsInTestBuild");
        /// <summary>
        /// An unset product type reads as the enum's zero value, whether or not that value is a
        /// named member.
        /// </summary>
        public static void SetProductType(this ContainerBuilder b, ProductType v) => Set(b, "ProductType", v);
        public static ProductType GetProductType(this ContainerBuilder b) => Get<ProductType>(b, "ProductType");
        /// <summary>
        /// Unset service settings from here down read as null, so a module using them has to allow
        /// for a missing service.
        /// </summary>
        public static void SetFilePathService(this ContainerBuilder b, IFilePathService v) => Set(b, "FilePathService", v);
        public static IFilePathService GetFilePathService(this ContainerBuilder b) => Get<IFilePathService>(b, "FilePathService");
        public static void SetUserSettingsProvider(this ContainerBuilder b, IUserSettingsProvider v) => Set(b, "UserSettingsProvider", v);
        public static IUserSettingsProvider GetUserSettingsProvider(this ContainerBuilder b) => Get<IUserSettingsProvider>(b, "UserSettingsProvider");
        public static void SetMediaServiceManager(this ContainerBuilder b, IMediaServiceManager v) => Set(b, "MediaServiceManager", v);
        public static IMediaServiceManager GetMediaServiceManager(this ContainerBuilder b) => Get<IMediaServiceManager>(b, "MediaServiceManager");
        public static void SetPerfEventService(this ContainerBuilder b, IPerfEventHandler v) => Set(b, "PerfEventService", v);
        public static IPerfEventHandler GetPerfEventService(this ContainerBuilder b) => Get<IPerfEventHandler>(b, "PerfEventService");
        public static void SetQuerySymbolService(this ContainerBuilder b, IQuerySymbolService v) => Set(b, "QuerySymbolService", v);
        public static IQuerySymbolService GetQuerySymbolService(this ContainerBuilder b) => Get<IQuerySymbolService>(b, "QuerySymbolService");
        public static void SetQueryFileService(this ContainerBuilder b, IQueryFileService v) => Set(b, "QueryFileService", v);
        public static IQueryFileService GetQueryFileService(this ContainerBuilder b) => Get<IQueryFileService>(b, "QueryFileService");
        public static void SetPredictionService(this ContainerBuilder b, IPredictionService v) => Set(b, "PredictionService", v);
        public static IPredictionService GetPredictionService(this ContainerBuilder b) => Get<IPredictionService>(b, "PredictionService");
        public static void SetAudioPlaybackService(this ContainerBuilder b, IAudioPlaybackService v) => Set(b, "AudioPlaybackService", v);
        public static IAudioPlaybackService GetAudioPlaybackService(this ContainerBuilder b) => Get<IAudioPlaybackService>(b, "AudioPlaybackService");
        public static void SetAudioRecordingService(this ContainerBuilder b, IAudioRecordingService v) => Set(b, "AudioRecordingService", v);
        public static IAudioRecordingService GetAudioRecordingService(this ContainerBuilder b) => Get<IAudioRecordingService>(b, "AudioRecordingService");
        public static void SetTextToSpeechService(this ContainerBuilder b, ITextToSpeechService v) => Set(b, "TextToSpeechService", v);
        public static ITextToSpeechService GetTextToSpeechService(this ContainerBuilder b) => Get<ITextToSpeechService>(b, "TextToSpeechService");
    }
}
