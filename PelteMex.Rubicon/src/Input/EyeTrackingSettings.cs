/*
 * Holds the eye-gaze input settings as one shared instance, caching each value in a field that is
 * loaded from a user settings store at construction. Getters read only the cached fields. Setters
 * update the field, write the value back to the store and, for most settings, raise
 * SettingsChanged so listeners can re-read through the getters. GetFeedbackStyle combines the
 * feedback type and the dot size into the drawing style used for pending-selection feedback.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Rubicon;
using System.Text;

namespace PelteMex.Rubicon.Input
{
	[RubiconObjectProxyable]
	public class EyeTrackingSettings 
	{
		/// <summary>
		/// Returns the one shared instance, creating it under the lock on the first call. The
		/// settings argument is used only on that first call; later calls get the existing instance
		/// whatever they pass.
		/// </summary>
		public static EyeTrackingSettings Factory(PelteMex.LWData.UserSettings settings)
		{
			lock ( _InstanceLock )
			{
				if ( _Instance == null )
				{
					_Instance = new EyeTrackingSettings( settings );
				}
				
				return _Instance;
			}
		}

		private PelteMex.LWData.UserSettings _settings;

        /// <summary>
        /// Each setting has a store key, a default used when loading, and a cached field that
        /// starts at that default until the constructor overwrites it.
        /// </summary>
        const string SETTING_ACTIVATIONMETHOD = "EyeGazeActivationMethod";
        const EyeTrackingActivationMethod DEFAULT_ACTIVATIONMETHOD = EyeTrackingActivationMethod.Dwell;
		EyeTrackingActivationMethod _local_ActivationMethod = DEFAULT_ACTIVATIONMETHOD;

        const string SETTING_DWELLTIME = "EyeGazeDwellTime";
        const int DEFAULT_DWELLTIME = 1000;
		int _local_DwellTime = DEFAULT_DWELLTIME;

        const string SETTING_SWITCHWAITTIME = "EyeGazeSwitchWaitTime";
        const int DEFAULT_SWITCHWAITTIME = 100;
		int _local_SwitchTime = DEFAULT_SWITCHWAITTIME;
		
		const string SETTING_FEEDBACKTYPE = "EyeGazeFeedbackType";
        const EyeTrackingFeedbackType DEFAULT_FEEDBACKTYPE = EyeTrackingFeedbackType.Clock;
		EyeTrackingFeedbackType _local_FeedbackType;

		const string SETTING_FEEDBACKDOTSIZE = "EyeGazeFeedbackDotSize";
		const EyeTrackingFeedbackDotSize DEFAULT_FEEDBACKDOTSIZE = EyeTrackingFeedbackDotSize.Medium;
		EyeTrackingFeedbackDotSize _local_Dotsize = DEFAULT_FEEDBACKDOTSIZE;

		const string SETTING_FEEDBACKCOLOR = "EyeGazeFeedbackColor";
		const string DEFAULT_FEEDBACKCOLOR = "#FF0000";
		string _local_FeedbackColor = DEFAULT_FEEDBACKCOLOR;

		const string SETTING_SWITCHKEY = "EyeGazeSwitch1Key";
		const string DEFAULT_SWITCHKEY = "37";	// 37 = Left Arrow
		string _local_SwitchKey = DEFAULT_SWITCHKEY;

		/// <summary>
		/// A null store falls back to the application-wide LWDataManager.Settings. Each cached
		/// value is then read from the store with its constant passed as the fallback.
		/// </summary>
		private EyeTrackingSettings( PelteMex.LWData.UserSettings settings )
		{
			if ( settings != null )
			{
				_settings = settings;
			}
			else
			{
				_settings = PelteMex.LWData.LWDataManager.Settings;
			}
			
			_local_ActivationMethod = _settings.GetEnum<EyeTrackingActivationMethod>( SETTING_ACTIVATIONMETHOD, DEFAULT_ACTIVATIONMETHOD );
			_local_Dotsize = _settings.GetEnum<EyeTrackingFeedbackDotSize>( SETTING_FEEDBACKDOTSIZE, DEFAULT_FEEDBACKDOTSIZE );
			_local_DwellTime = _settings.GetInteger( SETTING_DWELLTIME, DEFAULT_DWELLTIME );
			_local_FeedbackColor = _settings.GetString( SETTING_FEEDBACKCOLOR, DEFAULT_FEEDBACKCOLOR );
			_local_FeedbackType = _settings.GetEnum<EyeTrackingFeedbackType>( SETTING_FEEDBACKTYPE, DEFAULT_FEEDBACKTYPE );
			_local_SwitchTime = _settings.GetInteger( SETTING_SWITCHWAITTIME, DEFAULT_SWITCHWAITTIME );
            _local_SwitchKey = _settings.GetString( SETTING_SWITCHKEY, DEFAULT_SWITCHKEY );
		}
		
        private static object _InstanceLock = new object();
        private static EyeTrackingSettings _Instance = null;

		/// <summary>
		/// Flushes the backing store when the instance is finalized.
		/// </summary>
		~EyeTrackingSettings()
		{
			_settings.Flush();
		}

        public event EyeTrackingSettingsChangedHandler SettingsChanged;

		/// <summary>
		/// Notifies subscribers with this instance, and does nothing when there are none.
		/// </summary>
		public void RaiseSettingsChangeEvent()
		{
			if ( SettingsChanged != null )
			{
				SettingsChanged( this );
			}
		}

		public EyeTrackingActivationMethod GetActivationMethod()
		{
			return _local_ActivationMethod;
		}

		/// <summary>
		/// Order matters here: the cached field is set before the event is raised, so handlers that
		/// call the getter see the new value.
		/// </summary>
		public void SetActivationMethod( EyeTrackingActivationMethod method )
		{
			_local_ActivationMethod = method;

			_settings.SetEnum<EyeTrackingActivationMethod>( SETTING_ACTIVATIONMETHOD, method );
			RaiseSettingsChangeEvent();
		}

		public int GetDwellTime()
		{
			return _local_DwellTime;
		}

		public void SetDwellTime( int dwellTimeMilliseconds )
		{
			_local_DwellTime = dwellTimeMilliseconds;

			_settings.SetInteger( SETTING_DWELLTIME, dwellTimeMilliseconds );
			RaiseSettingsChangeEvent();
		}
		
		public int GetSwitchWaitTime()
		{
			return _local_SwitchTime;
		}

		public void SetSwitchWaitTime( int waitTimeMilliseconds )
		{
			_local_SwitchTime = waitTimeMilliseconds;

			_settings.SetInteger( SETTING_SWITCHWAITTIME, waitTimeMilliseconds );
			RaiseSettingsChangeEvent();
		}
		
		public string GetSwitchKey()
		{
			return _local_SwitchKey;
		}

		/// <summary>
		/// Updates and persists the switch key string; this setter does not raise SettingsChanged.
		/// </summary>
		public void SetSwitchKey( string key )
		{
			_local_SwitchKey = key;

			_settings.SetString( SETTING_SWITCHKEY, key );
		}

		public EyeTrackingFeedbackType GetFeedbackType()
		{
			return _local_FeedbackType;
		}

		public void SetFeedbackType( EyeTrackingFeedbackType feedbackType )
		{
			_local_FeedbackType = feedbackType;

			_settings.SetEnum<EyeTrackingFeedbackType>( SETTING_FEEDBACKTYPE, feedbackType );
			RaiseSettingsChangeEvent();
		}

		/// <summary>
		/// Maps the feedback type, and for ShrinkingDot the dot size as well, to a drawing style.
		/// Unknown types fall back to Clock and unknown sizes to MediumDot. Example: ShrinkingDot
		/// with Large gives LargeDot, while Invisible gives Invisible whatever the dot size.
		/// </summary>
		public PendingSelectionStyle GetFeedbackStyle()
		{
			switch ( GetFeedbackType() )
			{
				case EyeTrackingFeedbackType.Invisible:
					return PendingSelectionStyle.Invisible;

				case EyeTrackingFeedbackType.ShrinkingDot:
					switch ( GetFeedbackDotSize() )
					{
						case EyeTrackingFeedbackDotSize.Small:
							return PendingSelectionStyle.SmallDot;

						default:
						case EyeTrackingFeedbackDotSize.Medium:
							return PendingSelectionStyle.MediumDot;

						case EyeTrackingFeedbackDotSize.Large:
							return PendingSelectionStyle.LargeDot;
					}

				default:
				case EyeTrackingFeedbackType.Clock:
					return PendingSelectionStyle.Clock;
			}
		}

		public EyeTrackingFeedbackDotSize GetFeedbackDotSize()
		{
			return _local_Dotsize;
		}

		public void SetFeedbackDotSize(  EyeTrackingFeedbackDotSize dotSize )
		{
			_local_Dotsize = dotSize;

			_settings.SetEnum<EyeTrackingFeedbackDotSize>( SETTING_FEEDBACKDOTSIZE, dotSize );
			RaiseSettingsChangeEvent();
		}

		public string GetFeedbackColor()
		{
			return _local_FeedbackColor;
		}

		/// <summary>
		/// The color is kept as the given string, such as the default hex form, and is passed on
		/// unparsed.
		/// </summary>
		public void SetFeedbackColor( string color )
		{
			_local_FeedbackColor = color;

			_settings.SetString( SETTING_FEEDBACKCOLOR, color );
			RaiseSettingsChangeEvent();
		}
	}
}
