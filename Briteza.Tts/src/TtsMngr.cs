/*
 * Keeps a registry of TTS engines and sends each voice operation to the engine whose Info.Uid
 * matches the voice's EngineUid. Listing awaits each engine in turn and merges their voices.
 * Lookup first tries an exact IsEquivalent match and then, if allowed, falls back to a chain of
 * preference filters. Install and uninstall go to the owning engine, and VoiceInstalled or
 * VoiceUninstalled is raised only after that engine reports success. The engine list is a plain
 * List with no locking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts
{
    public class TtsMngr : ITtsMngr
    {
        /// <summary>
        /// Registration order decides the order of merged voices, and which engine wins when two
        /// engines share a Uid.
        /// </summary>
        private readonly List<ITtsEngine> _engines;

        public event EventHandler<TtsVoiceInfo> VoiceInstalled;
        public event EventHandler<TtsVoiceInfo> VoiceUninstalled;

        public TtsMngr ()
        {
            _engines = new List<ITtsEngine>();
        }

        /// <summary>
        /// Registering an engine that is already present, by its Equals, changes nothing. The
        /// result is true either way.
        /// </summary>
        public bool RegisterEngine( ITtsEngine engine )
        {
            if (_engines.Contains( engine ))
            {
                return true;
            }

            _engines.Add( engine );
            return true;
        }

        /// <summary>
        /// Returns false when the engine was never registered; otherwise returns the result of
        /// removing it.
        /// </summary>
        public bool UnregisterEngine( ITtsEngine engine )
        {
            if (!_engines.Contains( engine ))
            {
                return false;
            }

            return _engines.Remove( engine );
        }

        public ITtsEngine GetEngine( string engineUid )
        {
            // Comparison is ordinal and case-sensitive, and the first registered match wins.
            // Returns null when no engine matches.
            return _engines.FirstOrDefault( engine => engine.Info.Uid.Equals( engineUid, StringComparison.Ordinal ) );
        }

        public IReadOnlyList<TtsEngineInfo> GetEngines()
        {
            // Returns a new list, so callers cannot change the registry through it.
            return _engines.Select( engine => engine.Info ).ToList();
        }

        /// <summary>
        /// Engines are queried one after another, not in parallel. Between awaits, this method
        /// notices cancellation only through its own checks.
        /// </summary>
        public async Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync( CancellationToken cancellationToken )
        {
            var totalVoices = new List<TtsVoiceInfo>();
            foreach (var engine in _engines)
            {
                var currentEngineVoices = await engine.GetVoicesAsync( cancellationToken );
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                totalVoices.AddRange( currentEngineVoices );
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
            }
            // Cancellation overrides the collected voices: a cancelled token yields null rather
            // than a partial list, even when every engine finished.
            return cancellationToken.IsCancellationRequested ? null : totalVoices;
        }

        public async Task<TtsVoiceInfo> GetVoiceAsync( TtsVoiceInfo requestedInfo, bool findClosetIfNoDirectMatch, CancellationToken cancellationToken )
        {
            var voices = await GetVoicesAsync( cancellationToken );
            // The cancellation check also keeps a null voice list away from GetMatchingVoice.
            return cancellationToken.IsCancellationRequested ? null : GetMatchingVoice( requestedInfo, voices, findClosetIfNoDirectMatch );
        }

        public TtsVoiceInfo FindBestMatchingVoice( TtsVoiceInfo matchInfo, IEnumerable<TtsVoiceInfo> candidateVoices )
        {
            return GetMatchingVoice( matchInfo, candidateVoices, findClosetIfNoDirectMatch: true );
        }

        public string GetPreferredPreviewText( TtsVoiceInfo voiceInfo )
        {
            // A null voice or EngineUid looks up the empty uid. If no engine is found, or the
            // engine returns null, the result is "".
            return GetEngine( voiceInfo?.EngineUid ?? "" )?.GetPreferredPreviewText( voiceInfo ) ?? "";
        }

        public ITtsVoice FactoryVoice( TtsVoiceInfo voiceInfo )
        {
            // Returns null for a null voice, and also for a voice whose engine is not registered.
            if (voiceInfo == null)
            {
                return null;
            }
            var engine = GetEngine( voiceInfo.EngineUid );
            if (engine == null)
            {
                return null;
            }
            return engine.FactoryVoice( voiceInfo );
        }

        public bool CanUninstallVoice( TtsVoiceInfo voiceInfo )
        {
            if (voiceInfo == null)
            {
                return false;
            }
            var engine = GetEngine( voiceInfo.EngineUid );
            if (engine == null)
            {
                return false;
            }
            return engine.CanUninstallVoice( voiceInfo );
        }

        public async Task<TtsVoiceInfo> InstallVoiceAsync( string engineUid, string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken )
        {
            var engine = GetEngine( engineUid );
            if (engine == null)
            {
                return null;
            }
            var newVoice = await engine.InstallVoiceAsync( voiceDataLocation, zipFileService, progressCallback, cancellationToken );
            if (newVoice != null)
            {
                // Raised only for a non-null result, after the engine's install has completed.
                this.VoiceInstalled?.Invoke( this, newVoice );
            }
            return newVoice;
        }
        
        public async Task<bool> UninstallVoiceAsync( TtsVoiceInfo voiceInfo )
        {
            if (voiceInfo == null)
            {
                return false;
            }
            var engine = GetEngine( voiceInfo.EngineUid );
            if (engine == null)
            {
                return false;
            }
            var wasUninstalled = await engine.UninstallVoiceAsync( voiceInfo );
            if (wasUninstalled)
            {
                // Subscribers are notified only when the engine reports a removal, and they
                // receive the caller's voiceInfo object.
                this.VoiceUninstalled?.Invoke( this, voiceInfo );
            }
            return wasUninstalled;
        }

        private TtsVoiceInfo GetMatchingVoice( TtsVoiceInfo matchInfo, IEnumerable<TtsVoiceInfo> candidateVoices, bool findClosetIfNoDirectMatch )
        {
            // IsEquivalent ignores Key and Quality, so a voice that differs only in those still
            // counts as an exact match. candidateVoices is enumerated here and again by ToList.
            var matchedVoice = candidateVoices.FirstOrDefault( info => info.IsEquivalent( matchInfo ) );
            if (matchedVoice == null)
            {
                if (!findClosetIfNoDirectMatch)
                {
                    return null;
                }
                var possibleCandidateVoices = candidateVoices.ToList();
                // On the closest-match path, only an empty candidate set yields null. The filters
                // never empty a non-empty list, so First below cannot throw.
                if (possibleCandidateVoices.Count == 0)
                {
                    return null;
                }
                // Ties left after all filters are broken by DisplayName in default string order.
                var closestVoice = GetFilteredVoices( matchInfo, possibleCandidateVoices ).OrderBy( voice => voice.DisplayName ).First();
                return closestVoice;
            }
            return matchedVoice;
        }

        private List<TtsVoiceInfo> GetFilteredVoices( TtsVoiceInfo matchInfo, List<TtsVoiceInfo> voices )
        {
            // Filter order sets priority, so earlier criteria outrank later ones. Example:
            // candidates en-US female, en-GB male and fr-FR female, matched against en-US male.
            // The language filter keeps en-US and en-GB, and the culture filter keeps en-US. The
            // gender filter finds no male voice, so it keeps en-US female, and that voice is the
            // result.
            var filters = new List<VoiceFilter>
            {
                new LanguageFilter(),
                new CultureFilter(),
                new GenderFilter(),
                new AgeFilter(),
                new EngineFilter(),
                new DisplayNameFilter(),
            };

            foreach (var filter in filters)
            {
                voices = filter.GetFilteredVoices( matchInfo, voices );
            }

            return voices;
        }

        #region Private Classes

        private abstract class VoiceFilter
        {
            /// <summary>
            /// Acts as a soft preference. It returns the matching subset when there is one, and
            /// otherwise returns the input unchanged.
            /// </summary>
            public List<TtsVoiceInfo> GetFilteredVoices( TtsVoiceInfo matchInfo, List<TtsVoiceInfo> voices )
            {
                var filteredVoices = voices.Where( voice => MatchesFilter( matchInfo, voice ) ).ToList();
                return (filteredVoices.Count > 0) ? filteredVoices : voices;
            }

            protected abstract bool MatchesFilter( TtsVoiceInfo matchInfo, TtsVoiceInfo voice );
        }

        private class LanguageFilter : VoiceFilter
        {
            protected override bool MatchesFilter( TtsVoiceInfo matchInfo, TtsVoiceInfo voice )
            {
                var voiceCode = GetTwoLetterLanguageCodeOrEmpty( voice );
                var matchCode = GetTwoLetterLanguageCodeOrEmpty( matchInfo );
                // Compares only the language part, so "en-US" and "en-GB" both resolve to "en" and
                // match.
                return voiceCode.Equals( matchCode, StringComparison.Ordinal );
            }

            private static string GetTwoLetterLanguageCodeOrEmpty( TtsVoiceInfo voiceInfo )
            {
                try
                {
                    // A null Language throws ArgumentNullException, which resolves to "" below.
                    var cultureInfo = new System.Globalization.CultureInfo( voiceInfo.Language );
                    return cultureInfo.TwoLetterISOLanguageName;
                }
                catch (System.Globalization.CultureNotFoundException)
                {
                    // The culture for this device is either not yet supported or invalid.
                    const string defaultLanguageCode = "en";
                    const string defaultNorwegianCode = "nb";
                    // These two tags are the only fallbacks after a failed culture lookup. Any
                    // other unresolved tag gives "", so two voices with unresolved languages match
                    // each other.
                    if (string.Equals( voiceInfo.Language, "en-SCT", StringComparison.OrdinalIgnoreCase ))
                    {
                        return defaultLanguageCode;
                    }
                    else if (string.Equals( voiceInfo.Language, "no-NO", StringComparison.OrdinalIgnoreCase ))
                    {
                        return defaultNorwegianCode;
                    }
                }
                catch (ArgumentNullException)
                {
                    // No language set, so the language is unresolved.
                }
                return string.Empty;
            }
        }

        private class CultureFilter : VoiceFilter
        {
            protected override bool MatchesFilter( TtsVoiceInfo matchInfo, TtsVoiceInfo voice )
            {
                if (voice.Language == null)
                {
                    return (matchInfo.Language == null);
                }
                // Compares the full tag, ordinally and case-sensitively: "en-US" matches neither
                // "en-us" nor "en-GB". A null tag matches only null.
                return voice.Language.Equals( matchInfo.Language, StringComparison.Ordinal );
            }
        }

        private class GenderFilter : VoiceFilter
        {
            protected override bool MatchesFilter( TtsVoiceInfo matchInfo, TtsVoiceInfo voice )
            {
                // Plain enum equality; an inexact gender is not preferred over others.
                return voice.Gender == matchInfo.Gender;
            }
        }

        private class AgeFilter : VoiceFilter
        {
            protected override bool MatchesFilter( TtsVoiceInfo matchInfo, TtsVoiceInfo voice )
            {
                return voice.Age == matchInfo.Age;
            }
        }

        private class EngineFilter : VoiceFilter
        {
            protected override bool MatchesFilter( TtsVoiceInfo matchInfo, TtsVoiceInfo voice )
            {
                // Case-insensitive here, unlike the ordinal uid lookup in GetEngine.
                return string.Equals( matchInfo.EngineUid, voice.EngineUid, StringComparison.OrdinalIgnoreCase );
            }
        }

        private class DisplayNameFilter : VoiceFilter
        {
            protected override bool MatchesFilter( TtsVoiceInfo matchInfo, TtsVoiceInfo voice )
            {
                // Null and empty names count as the same. Other names compare case-insensitively
                // under the current culture.
                if (string.IsNullOrEmpty( voice.DisplayName ))
                {
                    return string.IsNullOrEmpty( matchInfo.DisplayName );
                }
                return voice.DisplayName.Equals( matchInfo.DisplayName, StringComparison.CurrentCultureIgnoreCase );
            }
        }

        #endregion
    }
}
