/*
 * Mirrors a fixed set of application settings onto public members of this object and writes them
 * back. The constructor records the owner, fills the descriptor list and loads once; each
 * descriptor names a store key, a member, a default value and which store to use. Loading and
 * saving find the member by reflection and pick the read or write call from the member's type and
 * the default's runtime type: int, bool and string use typed calls, and any other type travels as
 * text through TextConverter. GetSetting and SetSetting read and write the same stores by key
 * without using the descriptors or the members.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using PelteMex.LWData;
using PelteMex.Atom;
using PelteMex.Core;

namespace PelteMex.AppManager
{
	/// <summary>
	/// Describes one setting: the store key, the public member it loads into, the default whose
	/// runtime type picks the conversion, and whether it lives in the design settings store.
	/// </summary>
	class CachedSetting
	{
		/// <summary>
		/// Short form: the member has the same name as the key, and the user settings store is
		/// used.
		/// </summary>
		public CachedSetting(string settingName, object defaultValue)
			: this(settingName, null, defaultValue, false)
		{
		}

		//---------------------------------------------------------------
		public CachedSetting(string settingName, string memberName, object defaultValue, bool designSetting)
		{
			SettingName = settingName;
			// A null member name falls back to the key, so the entry ShowRulers loads into the
			// ShowRulers property.
			MemberName = (memberName != null) ? memberName : settingName;
			DefaultValue = defaultValue;
			DesignSetting = designSetting;
		}

		public string SettingName;
		public string MemberName;
		public object DefaultValue;
		public bool DesignSetting;
	}

	public class SettingsCache : ISettingsCache
	{
		#region Construction
		//-----------------------------------------------------------
		private SettingsCache()
		{
		}

		//-----------------------------------------------------------
		public SettingsCache(IAppMngr owner)
		{
			// The owner must be set before AddSettings and LoadSettings, because loading runs the
			// setters of UnitType, ShowPageTabControl and ShowRulers, which call the owner's
			// AppUI.
			_owner = owner;
			// GetType gives the runtime type, so the member lookups would also find public members
			// of a derived class.
			_thisType = GetType();
			AddSettings();
			LoadSettings();
		}
		#endregion

		#region Public Methods

		//-----------------------------------------------------------
		public void LoadSettings()
		{
			// Runs once per instance: later calls return at once, and nothing here clears the
			// flag, so values changed in the store afterwards are not picked up.
			if (_loaded)
				return;

			_loaded = true;

			// Each descriptor is handled inside its own try, so a failure on one entry is logged
			// and the rest still load.
			foreach (CachedSetting cSetting in _cachedSettings)
			{
				try
				{
					// Only the UnitTypeEnum entry uses the design store; every other entry uses
					// the user store.
					UserSettings settings = (cSetting.DesignSetting) ? LWDataManager.DesignSettings : LWDataManager.Settings;
					Type valueType = (cSetting.DefaultValue != null) ? cSetting.DefaultValue.GetType() : null;

					// Looks for a public instance field or property with the member name; if there
					// is none, reading the first element throws and the catch below logs it.
					System.Reflection.MemberInfo[] mbrInfo = _thisType.GetMember(cSetting.MemberName, System.Reflection.MemberTypes.Field | System.Reflection.MemberTypes.Property, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
					if (mbrInfo != null)
					{
						// Only the first matching member is used.
						System.Reflection.MemberTypes memType = mbrInfo[0].MemberType;
						switch (memType)
						{
							case System.Reflection.MemberTypes.Field:
								System.Reflection.FieldInfo fieldInfo = mbrInfo[0] as System.Reflection.FieldInfo;
								if (fieldInfo != null)
								{
									// Typed calls are used only when the field type and the
									// default's type agree; anything else is read as text.
									if (fieldInfo.FieldType == typeof(int) && valueType == typeof(int))
										fieldInfo.SetValue(this, settings.GetInteger(cSetting.SettingName, (int)(cSetting.DefaultValue)));
									else if (fieldInfo.FieldType == typeof(bool) && valueType == typeof(bool))
										fieldInfo.SetValue(this, settings.GetBoolean(cSetting.SettingName, (bool)(cSetting.DefaultValue)));
									else if (fieldInfo.FieldType == typeof(string) && valueType == typeof(string))
										fieldInfo.SetValue(this, settings.GetString(cSetting.SettingName, (string)(cSetting.DefaultValue)));
									else
									{
										string strValue = settings.GetString(cSetting.SettingName, string.Empty);
										try
										{
											// Stored text that reads back empty is passed to Parse
											// as null, together with the target type and the
											// default.
											fieldInfo.SetValue(this, TextConverter.Parse((strValue != string.Empty) ? strValue : null, valueType, cSetting.DefaultValue));
										}
										catch
										{
											// If conversion throws, the field takes the
											// descriptor's default.
											fieldInfo.SetValue(this, cSetting.DefaultValue);
										}
									}
								}
								break;
							// Setting through PropertyInfo runs the property setter, so during
							// load UnitType, ShowPageTabControl and ShowRulers also update the
							// owner's AppUI.
							case System.Reflection.MemberTypes.Property:
								System.Reflection.PropertyInfo propInfo = mbrInfo[0] as System.Reflection.PropertyInfo;
								if (propInfo != null)
								{
									// Example: FreeformDropGridSize is an int property with
									// default 100, so it is read with GetInteger and 100 as
									// fallback; TextHighlightColor1 has a Color default and goes
									// to the text branch.
									if (propInfo.PropertyType == typeof(int) && valueType == typeof(int))
										propInfo.SetValue(this, settings.GetInteger(cSetting.SettingName, (int)(cSetting.DefaultValue)), null);
									else if (propInfo.PropertyType == typeof(bool) && valueType == typeof(bool))
										propInfo.SetValue(this, settings.GetBoolean(cSetting.SettingName, (bool)(cSetting.DefaultValue)), null);
									else if (propInfo.PropertyType == typeof(string) && valueType == typeof(string))
										propInfo.SetValue(this, settings.GetString(cSetting.SettingName, (string)(cSetting.DefaultValue)), null);
									else
									{
										string strValue = settings.GetString(cSetting.SettingName, string.Empty);
										// As in the field branch, an empty string becomes null so
										// Parse falls back to the default; any parse failure also
										// yields the default.
										try
										{
											propInfo.SetValue(this, TextConverter.Parse((strValue != string.Empty) ? strValue : null, valueType, cSetting.DefaultValue), null);
										}
										catch
										{
											propInfo.SetValue(this, cSetting.DefaultValue, null);
										}
									}
								}
								break;
						}
					}
				}
				catch (Exception exc)
				{
					// Errors are only written to the console and do not reach the caller.
					Console.WriteLine("Error Loading Settings..." + exc);
				}
			}
		}

		//-----------------------------------------------------------
		public void SaveSettings()
		{
			// Walks the same descriptors with the same type rules as LoadSettings, reading each
			// member and writing it to its store. There is no try here, so an exception on one
			// entry ends the save and reaches the caller, with the earlier entries already
			// written.
			foreach (CachedSetting cSetting in _cachedSettings)
			{
				UserSettings settings = (cSetting.DesignSetting) ? LWDataManager.DesignSettings : LWDataManager.Settings;
				Type valueType = (cSetting.DefaultValue != null) ? cSetting.DefaultValue.GetType() : null;

				System.Reflection.MemberInfo[] mbrInfo = _thisType.GetMember(cSetting.MemberName, System.Reflection.MemberTypes.Field | System.Reflection.MemberTypes.Property, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
				if (mbrInfo != null)
				{
					System.Reflection.MemberTypes memType = mbrInfo[0].MemberType;
					switch (memType)
					{
						case System.Reflection.MemberTypes.Field:
							System.Reflection.FieldInfo fieldInfo = mbrInfo[0] as System.Reflection.FieldInfo;
							if (fieldInfo != null)
							{
								if (fieldInfo.FieldType == typeof(int) && valueType == typeof(int))
									settings.SetInteger(cSetting.SettingName, (int)(fieldInfo.GetValue(this)));
								else if (fieldInfo.FieldType == typeof(bool) && valueType == typeof(bool))
									settings.SetBoolean(cSetting.SettingName, (bool)(fieldInfo.GetValue(this)));
								else if (fieldInfo.FieldType == typeof(string) && valueType == typeof(string))
									settings.SetString(cSetting.SettingName, (string)(fieldInfo.GetValue(this)));
								else
								{
									object settingValue = fieldInfo.GetValue(this);
									// Values of other types are stored as text from
									// TextConverter.ToString, keyed by the default's type, for
									// example the Color of TextHighlightColor1.
									settings.SetString(cSetting.SettingName, TextConverter.ToString(settingValue, valueType));
								}
							}
							break;
						case System.Reflection.MemberTypes.Property:
							System.Reflection.PropertyInfo propInfo = mbrInfo[0] as System.Reflection.PropertyInfo;
							if (propInfo != null)
							{
								if (propInfo.PropertyType == typeof(int) && valueType == typeof(int))
									settings.SetInteger(cSetting.SettingName, (int)propInfo.GetValue(this, null));
								else if (propInfo.PropertyType == typeof(bool) && valueType == typeof(bool))
									settings.SetBoolean(cSetting.SettingName, (bool)propInfo.GetValue(this, null));
								else if (propInfo.PropertyType == typeof(string) && valueType == typeof(string))
									settings.SetString(cSetting.SettingName, (string)propInfo.GetValue(this, null));
								else
								{
									object settingValue = propInfo.GetValue(this, null);
									settings.SetString(cSetting.SettingName, TextConverter.ToString(settingValue, valueType));
								}
							}
							break;
					}
				}
			}
		}

		//-----------------------------------------------------------
		public object GetSetting(string settingName, object defaultValue)
		{
			return GetSetting(settingName, defaultValue, false);
		}

		//-----------------------------------------------------------
		public object GetSetting(string settingName, object defaultValue, bool designSetting)
		{
			// Reads the store by key directly, apart from the descriptors, and the runtime type of
			// defaultValue picks the call: GetSetting("FreeformDropGridSize", 100) reads an int,
			// while a Color default reads text and parses it.
			UserSettings settings = (designSetting) ? LWDataManager.DesignSettings : LWDataManager.Settings;
			object retValue = (object)defaultValue;
			Type valueType = (defaultValue != null) ? defaultValue.GetType() : null;
			if (valueType == typeof(int))
				retValue = settings.GetInteger(settingName, (int)defaultValue);
			else if (valueType == typeof(bool))
				retValue = settings.GetBoolean(settingName, (bool)defaultValue);
			else if (valueType == typeof(string))
				retValue = settings.GetString(settingName, (string)defaultValue);
			else
			{
				string strValue = settings.GetString(settingName, "");
				// Unlike LoadSettings, Parse is not wrapped in a try here, so anything it throws
				// reaches the caller.
				retValue = TextConverter.Parse((strValue != string.Empty) ? strValue : null, valueType, defaultValue);
			}
			return retValue;
		}

		//-----------------------------------------------------------
		public void SetSetting(string settingName, object value)
		{
			SetSetting(settingName, value, false);
		}

		//-----------------------------------------------------------
		public void SetSetting(string settingName, object value, bool designSetting)
		{
			// A null value writes nothing and leaves the stored value as it was.
			if (value == null)
				return;
			Type valueType = (value != null) ? value.GetType() : null;
			UserSettings settings = (designSetting) ? LWDataManager.DesignSettings : LWDataManager.Settings;
			// Writes go straight to the store; the matching cached member is not updated, and
			// since LoadSettings runs only once per instance it will not pick up this write.
			if (valueType == typeof(int))
				settings.SetInteger(settingName, (int)value);
			else if (valueType == typeof(bool))
				settings.SetBoolean(settingName, (bool)value);
			else if (valueType == typeof(string))
				settings.SetString(settingName, (string)value);
			else
				settings.SetString(settingName, TextConverter.ToString(value, valueType));
		}
		#endregion

		#region Private Methods
		//-----------------------------------------------------------
		private void AddSettings()
		{
			// Each entry is key, member, default and design flag; the two-argument form uses the
			// key as the member name and the user store. Entries load and save in this order, so
			// UnitType and its AppUI notification come first. A new entry needs a public instance
			// field or property named as its member.
			_cachedSettings = new List<CachedSetting>();
			_cachedSettings.Add(new CachedSetting("UnitTypeEnum", "UnitType", UnitType.Pixels, true));
			_cachedSettings.Add(new CachedSetting("ScalePagesToFit", true));
			_cachedSettings.Add(new CachedSetting("FullScreenRunMode", true));
			_cachedSettings.Add(new CachedSetting("ShowHoverState", true));
			_cachedSettings.Add(new CachedSetting("ShowPageTabControl", true));
			_cachedSettings.Add(new CachedSetting("InputMethod", "InputMethodType", InputMethodType.Null, false));
			_cachedSettings.Add(new CachedSetting("TextHighlightType", TTSHighlightType.Text));
			_cachedSettings.Add(new CachedSetting("TextHighlightStyle1", TTSRangeHighlightType.Foreground));
			_cachedSettings.Add(new CachedSetting("TextHighlightStyle2", TTSRangeHighlightType.None));
			_cachedSettings.Add(new CachedSetting("TextHighlightColor1", Color.FromArgb(229, 0, 0)));
			_cachedSettings.Add(new CachedSetting("TextHighlightColor2", Color.Black));
			// Key and member differ here: DisplayUsage in the store loads into DisplayButtonUsage.
			_cachedSettings.Add(new CachedSetting("DisplayUsage", "DisplayButtonUsage", false, false));
			_cachedSettings.Add(new CachedSetting("RecordUsage", "RecordButtonUsage", false, false));
			_cachedSettings.Add(new CachedSetting("DoAnimation", "DoSymbolAnimation", false, false));
			_cachedSettings.Add(new CachedSetting("ShowRulers", true));
			_cachedSettings.Add(new CachedSetting("DefaultRunMode", AppUIMode.RunWindowed));
			_cachedSettings.Add(new CachedSetting("SpeakAudioCue", false));
			_cachedSettings.Add(new CachedSetting("MsgWndThickCursor", false));
			_cachedSettings.Add(new CachedSetting("FreeformDropGridSize", 100));
			// A string default, so this entry is read and written with the typed string calls.
			_cachedSettings.Add(new CachedSetting("PageOrientationDefault", "Landscape"));
			_cachedSettings.Add(new CachedSetting("StripSpeechStyles", false));
			_cachedSettings.Add(new CachedSetting("MsgWndUseSymbols", false));
			_cachedSettings.Add(new CachedSetting("MsgWndAutocapitalize", true));
			_cachedSettings.Add(new CachedSetting("MsgWndAutospace", true));
			_cachedSettings.Add(new CachedSetting("MsgWndClearAfterSpeech", false));
			_cachedSettings.Add(new CachedSetting("MsgWndSpeakOnEntry", true));
		}
		#endregion

		#region Public Properties
		//-----------------------------------------------------------
		public UnitType UnitType
		{
			get
			{
				return _unitType;
			}
			set
			{
				// The setter notifies the owner's AppUI on every assignment, including the one
				// made while loading.
				_unitType = value;
				_owner.AppUI.OnUnitTypeChanged(value);
			}
		}
		//-----------------------------------------------------------
		public bool ShowPageTabControl
		{
			get
			{
				return _showTabPages;
			}
			set
			{
				// Same pattern: store the value, then pass it to AppUI.ShowPageTabs.
				_showTabPages = value;
				_owner.AppUI.ShowPageTabs(value);
			}
		}
		//-----------------------------------------------------------
		public bool ShowRulers
		{
			get
			{
				return _showRulers;
			}
			set
			{
				_showRulers = value;
				_owner.AppUI.ShowRulers(value);
			}
		}
		//-----------------------------------------------------------
		public string PageOrientationDefault
		{
			get
			{
				return _pageOrientationDefault;
			}
			set
			{
				_pageOrientationDefault = value;
			}
		}
		//-----------------------------------------------------------
		public bool FullScreenRunMode
		{
			// The remaining auto-properties only hold values; LoadSettings fills them, and setting
			// them raises no notification.
			get;
			set;
		}
		//-----------------------------------------------------------
		public bool ShowHoverState
		{
			get;
			set;
		}
		//-----------------------------------------------------------
		public bool ScalePagesToFit
		{
			get;
			set;
		}
		//-----------------------------------------------------------
		public InputMethodType InputMethodType
		{
			get;
			set;
		}
		//-----------------------------------------------------------
		public TTSHighlightType TextHighlightType
		{
			get;
			set;
		}
		//-----------------------------------------------------------
		public TTSRangeHighlightType TextHighlightStyle1
		{
			get;
			set;
		}
		//-----------------------------------------------------------
		public TTSRangeHighlightType TextHighlightStyle2
		{
			get;
			set;
		}
		//-----------------------------------------------------------
		public Color TextHighlightColor1
		{
			get;
			set;
		}
		//-----------------------------------------------------------
		public Color TextHighlightColor2
		{
			get;
			set;
		}
		//-----------------------------------------------------------
		public bool SpeakAudioCue
		{
			get;
			set;
		}
		//-----------------------------------------------------------
		public bool DisplayButtonUsage
		{
			get;
			set;
		}
		//-----------------------------------------------------------
		public bool RecordButtonUsage
		{
			get;
			set;
		}
		//-----------------------------------------------------------
		public bool DoSymbolAnimation
		{
			get;
			set;
		}
		//-----------------------------------------------------------
		public bool MsgWndThickCursor
		{
			get;
			set;
		}
		//---------------------------------------------------------------
		public AppUIMode DefaultRunMode
		{
			get;
			set;
		}
		//-----------------------------------------------------------
		public int FreeformDropGridSize
		{
			get;
			set;
		}
		//---------------------------------------------------------------
		public bool StripSpeechStyles
		{
			get;
			set;
		}
		//---------------------------------------------------------------
		public bool MsgWndUseSymbols
		{
			get;
			set;
		}
		//---------------------------------------------------------------
		public bool MsgWndAutocapitalize
		{
			get;
			set;
		}
		//---------------------------------------------------------------
		public bool MsgWndAutospace
		{
			get;
			set;
		}
		//---------------------------------------------------------------
		public bool MsgWndClearAfterSpeech
		{
			get;
			set;
		}
		//---------------------------------------------------------------
		public bool MsgWndSpeakOnEntry
		{
			get;
			set;
		}
		#endregion

		//-----------------------------------------------------------
		//--------------------Member Variables-----------------------
		//-----------------------------------------------------------
		#region Memeber Variables
		private IAppMngr _owner = null;
		private Type _thisType;
		/// <summary>
		/// Guards LoadSettings so it runs only once.
		/// </summary>
		private bool _loaded = false;
		/// <summary>
		/// Descriptor list built by AddSettings and walked by both LoadSettings and SaveSettings.
		/// </summary>
		private List<CachedSetting> _cachedSettings;
		private UnitType _unitType;
		/// <summary>
		/// The false initializer is replaced during construction, when LoadSettings assigns the
		/// stored value or the default true through the property.
		/// </summary>
		private bool _showTabPages = false;
		private bool _showRulers = false;
		private string _pageOrientationDefault;
		#endregion
	}
}
