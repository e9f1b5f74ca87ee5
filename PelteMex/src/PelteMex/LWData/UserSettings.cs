using PelteMex.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PelteMex.LWData
{
  /// <summary>
  /// Typed reads and writes over a provider that stores every setting as a string.
  /// </summary>
  public class UserSettings
  {
    public UserSettings(IUserSettingsProvider provider)
    {
      _provider = provider;
    }

    /// <summary>
    /// Subscribers are held weakly by the source, so the caller must keep its handler alive to keep
    /// receiving notices.
    /// </summary>
    public void AddSettingsChangeTracker(
      IWeakMessageHandler<UserSettingsChangedMessage> handler)
    {
      _provider.SettingChanged.Subscribe(handler);
    }

    public void RemoveSettingsChangeTracker(
      IWeakMessageHandler<UserSettingsChangedMessage> handler)
    {
      _provider.SettingChanged.Unsubscribe(handler);
    }
        
    /// <summary>
    /// True for a stored setting even when its value is null.
    /// </summary>
    public bool HasSetting(string settingName)
    {
      string dummy;
      return _provider.TryGetSetting(settingName, out dummy);
    }
            
    /// <summary>
    /// A missing or unparsable integer reads as -1.
    /// </summary>
    public int GetInteger(string setting)
    {
      return GetInteger(setting, -1);
    }

    /// <summary>
    /// A missing, null or unparsable value gives defaultValue; for example "12x" gives
    /// defaultValue, not 12.
    /// </summary>
    public int GetInteger(string setting, int defaultValue)
    {
      string result;
      int i;
      if (_provider.TryGetSetting(setting, out result) && result != null &&
        int.TryParse(result, out i))
      {
        return i;
      }
      return defaultValue;
    }

    public string GetString(string setting)
    {
      return GetString(setting, null);
    }

    /// <summary>
    /// A stored null is returned as null; defaultValue applies only when the setting is absent.
    /// </summary>
    public string GetString(string setting, string defaultValue)
    {
      string result;
      if (_provider.TryGetSetting(setting, out result))
        return result;

      return defaultValue;
    }

    public bool GetBoolean(string setting)
    {
      return GetBoolean(setting, false);
    }

    /// <summary>
    /// bool.TryParse ignores case, so "True" and "true" both read as true.
    /// </summary>
    public bool GetBoolean(string setting, bool defaultValue)
    {
      string result;
      bool b;
      if (_provider.TryGetSetting(setting, out result) && result != null &&
        bool.TryParse(result, out b))
      {
        return b;
      }
      return defaultValue;
    }

    /// <summary>
    /// A missing setting reads as the empty string, which the Enum conversion turns into
    /// defaultValue.
    /// </summary>
    public TEnum GetEnum<TEnum>(string setting, TEnum defaultValue)
      where TEnum : struct, Enum
    {
      string s = GetString(setting, "");
      return s.Enum(defaultValue);
    }

    /// <summary>
    /// Stored by name, so renaming an enum member breaks reading values saved before.
    /// </summary>
    public void SetEnum<TEnum>(string setting, TEnum value)
      where TEnum : struct, Enum
    {
      _provider.SetSetting(setting, value.ToString());
    }

    /// <summary>
    /// A missing setting reads as the empty string, left to the Rectangle conversion and its
    /// default.
    /// </summary>
    public Rectangle GetRectangle(string setting, Rectangle defaultValue)
    {
      string s = GetString(setting, "");
      return s.Rectangle(defaultValue);
    }

    /// <summary>
    /// Sets the specified integer setting for the current user.
    /// </summary>
    /// <param name="setting">The setting.</param>
    /// <param name="val">The integer value to set.</param>
    public void SetInteger(string setting, int val)
    {
      _provider.SetSetting(setting, val.ToString());
    }

    public void SetString(string setting, string val)
    {
      _provider.SetSetting(setting, val);
    }

    public void SetBoolean(string setting, bool val)
    {
      // Written in lowercase to match what GetBoolean and BooleanSetting expect.
      _provider.SetSetting(setting, val ? "true" : "false");
    }

    public void SetRectangle(string setting, Rectangle val)
    {
      SetString(setting, TextConverter.ToString(val));
    }

    /// <summary>
    /// Does nothing here; saving is left to the provider.
    /// </summary>
    public void Flush()
    {
    }

    private readonly IUserSettingsProvider _provider;
  }

  /// <summary>
  /// Carries the settings that changed in one notice, keyed by name.
  /// </summary>
  public class UserSettingsChangedMessage
  {
    public ChangedUserSettings Changes { get; private set; }

    public UserSettingsChangedMessage(IDictionary<string, string> changes)
    {
      Changes = new ChangedUserSettings(changes);
    }
  }
    
  public class ChangedUserSettings
  {
    /// <param name="changes">Setting name to new value.</param>
    public ChangedUserSettings(IDictionary<string, string> changes)
    {
      // Keeps the caller's dictionary rather than a copy, so later changes to it show here.
      _changes = changes;
    }
        
    /// <summary>
    /// An empty keys list gives false.
    /// </summary>
    public bool ContainsAnyKey(params string[] keys)
    {
      return keys.Any(_changes.ContainsKey);
    }
        
    public bool ContainsKey(string key)
    {
      return _changes.ContainsKey(key);
    }
        
    /// <param name="defaultValue">
    /// The value stored in <paramref name="result"/> if the setting value 
    /// cannnot be converted to a boolean.</param>
    /// <param name="result">
    /// Will contain the converted setting value or if the value does not exist or is
    /// null the specified <paramref name="defaultValue"/>.</param>
    /// <returns>True if the key was found; otherwise false.</returns>
    public bool TryGetBoolean(string setting, bool defaultValue, out bool result)
    {
      // A key that is present returns true even when its value fails to convert and the default is
      // used.
      string value;
      if (_changes.TryGetValue(setting, out value))
      {
        result = value.Bool(defaultValue);
        return true;
      }
      result = defaultValue;
      return false;
    }

    /// <param name="defaultValue">
    /// The value stored in <paramref name="result"/> if the setting does not exist.
    /// </param>
    /// <param name="result">
    /// Will contain the setting value or the specified <paramref name="defaultValue"/> 
    /// if the value is null.</param>
    /// <returns>True if the key was found; otherwise false.</returns>
    public bool TryGetString(string setting, string defaultValue, out string result)
    {
      string value;
      if (_changes.TryGetValue(setting, out value))
      {
        result = value ?? defaultValue;
        return true;
      }
      result = defaultValue;
      return false;
    }
        
    /// <param name="defaultValue">
    /// The value stored in <paramref name="result"/> if the setting value 
    /// cannnot be converted to an integer.</param>
    /// <param name="result">
    /// Will contain the converted setting value or if the value does not exist or is
    /// null the specified <paramref name="defaultValue"/>.</param>
    /// <returns>True if the key was found; otherwise false.</returns>
    public bool TryGetInteger(string setting, int defaultValue, out int result)
    {
      string value;
      if (_changes.TryGetValue(setting, out value))
      {
        result = value.Int(defaultValue);
        return true;
      }
      result = defaultValue;
      return false;
    }

    /// <param name="defaultValue">
    /// The value stored in <paramref name="result"/> if the setting value 
    /// cannnot be converted to <typeparamref name="T"/>.</param>
    /// <param name="result">
    /// Will contain the converted setting value or if the value does not exist or is
    /// null the specified <paramref name="defaultValue"/>.</param>
    /// <returns>True if the key was found; otherwise false.</returns>
    public bool TryGetEnum<T>(string setting, T defaultValue, out T result) where T : struct, Enum
    {
      string value;
      if (_changes.TryGetValue(setting, out value))
      {
        result = value.Enum(defaultValue);
        return true;
      }
      result = defaultValue;
      return false;
    }
    
    private readonly IDictionary<string, string> _changes;
  }
}
