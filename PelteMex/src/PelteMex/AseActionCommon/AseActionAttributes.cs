/*
 * Declares the attributes that mark classes, methods and parameters as actions, along with the
 * helpers that read their metadata through reflection. ActionAttr carries a tag, a name override,
 * a description resource key and category flags. Its Override method fills any unset values from a
 * second attribute. ActionParam describes a parameter's kind, or the range and labels of a numeric
 * slider. Category enum fields carry resource keys through CategoryAttr and CategoryGroupAttr,
 * which CategoryConverter turns into localized names, and ActionValueEnum lists enum members
 * except those whose EnumValueFlagAttr has the Hidden bit.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.Reflection;

namespace PelteMex.AseActionCommon
{
    /// <summary>
    /// Only one ActionAttr is allowed per target. A tag left at boxed int 0 counts as "no tag" in
    /// both Override and Flags.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class |
                           System.AttributeTargets.Property |
                           System.AttributeTargets.Method |
                           System.AttributeTargets.Struct,
                           AllowMultiple = false)]
    public sealed class ActionAttr : System.Attribute
    {
        public ActionAttr() { }
        public ActionAttr(bool ignore)
        {
            _ignore = ignore;
        }
        /// <summary>
        /// A string argument binds to the string constructor instead, because string is more
        /// specific than object, so a string can only become the tag through the longer overloads.
        /// </summary>
        public ActionAttr(object tag) { this._tag = tag; }

        public ActionAttr(string descriptionKey)
        {
            this._descriptionKey = descriptionKey;
        }

        /// <summary>
        /// Passing an ActionFlags value here puts it in the tag, which is how Flags later reads it
        /// back, for example ActionAttr(ActionFlags.PowerUser, "key").
        /// </summary>
        public ActionAttr(object tag, string descriptionKey)
        {
            this._tag = tag;
            this._descriptionKey = descriptionKey;
        }

        public ActionAttr(object tag, string descriptionKey, ActionCategory categories)
        {
            this._tag = tag;
            this._descriptionKey = descriptionKey;
            this._categories = categories;
        }

        public ActionAttr(ActionCategory categories)
        {
            this._categories = categories;
        }

        /// <summary>
        /// A call such as ActionAttr(null, "key") binds here rather than to (object, string),
        /// because string is more specific; the name override stays null and the tag stays boxed
        /// int 0.
        /// </summary>
        public ActionAttr(string nameOverride, string descriptionKey)
        {
            this._nameOverride = nameOverride;
            this._descriptionKey = descriptionKey;
        }

        public ActionAttr(string nameOverride, string descriptionKey, ActionCategory categories)
        {
            this._nameOverride = nameOverride;
            this._descriptionKey = descriptionKey;
            this._categories = categories;
        }

        public ActionAttr(object tag, string nameOverride, string descriptionKey, ActionCategory categoryFlags)
        {
            this._tag = tag;
            this._nameOverride = nameOverride;
            this._descriptionKey = descriptionKey;
            this._categories = categoryFlags;
        }

        public bool Ignore { get { return _ignore; } }
        public object Tag { get { return _tag; } }

        public string NameOverride { get { return _nameOverride; } }

        /// <summary>
        /// Unlike the other values, the description key and Category can be reassigned after
        /// construction.
        /// </summary>
        public string DescriptionKey { get { return _descriptionKey; } set { _descriptionKey = value; } }

        public ActionCategory Categories { get { return _categories; } }

        /// <summary>
        /// Reads and writes the same field as Categories.
        /// </summary>
        public ActionCategory Category { get { return _categories; } set { _categories = value; } }

        /// <summary>
        /// The flags travel in the tag, as a constructor's first argument puts them there.
        /// </summary>
        public ActionFlags Flags { get { return _tag is ActionFlags ? (ActionFlags)_tag : (ActionFlags)0; } set { _tag = value; } }

        /// <summary>
        /// Neither the constructors nor Override set this value.
        /// </summary>
        public bool SkipDeclaration { get; set; }

        /// <summary>
        /// Fills in the values this attribute lacks from another attribute
        /// </summary>
        public void Override(ActionAttr other)
        {
            // Values already set on this attribute always win; other only fills gaps, so calling
            // it twice with different sources keeps the first source's values.
            if (other == null)
                return;
            // Category bits are not merged: if this already has any bit set, other's categories
            // are ignored.
            if (other._categories != 0 && this._categories == 0)
                this._categories = other._categories;
            // Ignore can only be switched on: a true from either side gives true.
            if (other._ignore && !this._ignore)
                this._ignore = other._ignore;
            // object.Equals compares the boxed values by type and value, so only an int 0 counts
            // as unset. A boxed ActionFlags zero or a null tag is not equal to it, so such a tag
            // is kept and never replaced.
            object noTag = (int)0;
            if (!object.Equals(noTag, other._tag))
                if (object.Equals(noTag, _tag))
                    this._tag = other._tag;
            // A null or empty string counts as unset for both the name override and the
            // description key.
            if (other._nameOverride != null && other._nameOverride.Length > 0)
                if (this._nameOverride == null || this._nameOverride.Length == 0)
                    this._nameOverride = other._nameOverride;
            if (other._descriptionKey != null && other._descriptionKey.Length > 0)
                if (this._descriptionKey == null || this._descriptionKey.Length == 0)
                    this._descriptionKey = other._descriptionKey;
        }

        private bool _ignore = false;
        private string _nameOverride = null;
        private string _descriptionKey = null;
        private ActionCategory _categories = 0;
        /// <summary>
        /// The boxed int 0 is the "no tag" value that Override compares against; Flags returns 0
        /// for it because it is not an ActionFlags.
        /// </summary>
        private object _tag = (int)0;
    }

    /// <summary>
    /// Can be placed on a parameter, a return value or a method, once per target.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Parameter |
                           System.AttributeTargets.ReturnValue |
                           System.AttributeTargets.Method,
                           AllowMultiple = false)]
    public sealed class ActionParam : System.Attribute
    {
        public ActionParam(ActionParamType paramType)
        {
            this._paramType = paramType;
        }
        /// <summary>
        /// The parameter type keeps its default, the enum's zero value, here and in the (string,
        /// string) constructor.
        /// </summary>
        public ActionParam(string descriptionKey)
        {
            this._descriptionKey = descriptionKey;
        }
        /// <summary>
        /// Always marks the parameter as a numeric slider. The range, increment and labels are
        /// stored as given.
        /// </summary>
        public ActionParam(string descriptionKey, int lowRange, int hiRange, int inc, string title, string lowLabel, string hiLabel, ActionNumberSliderType sliderType)
        {
            this._paramType = ActionParamType.NumSlider;
            this._descriptionKey = descriptionKey;
            this._numLowRange = lowRange;
            this._numHiRange = hiRange;
            this._numIncrement = inc;
            this._numTitle = title;
            this._numLowLabel = lowLabel;
            this._numHiLabel = hiLabel;
            this._numSliderType = sliderType;
        }
        public ActionParam(ActionParamType paramType, string descriptionKey)
        {
            this._paramType = paramType;
            _descriptionKey = descriptionKey;
        }

        public ActionParam(string nameOverride, string descriptionKey)
        {
            this._nameOverride = nameOverride;
            _descriptionKey = descriptionKey;
        }
        public ActionParam(ActionParamType paramType, string nameOverride, string descriptionKey)
        {
            this._paramType = paramType;
            this._nameOverride = nameOverride;
            _descriptionKey = descriptionKey;
        }

        public string NameOverride { get { return _nameOverride; } }

        public string DescriptionKey { get { return _descriptionKey; } }

        public ActionParamType ParamType { get { return _paramType; } }

        public int NumLowRange { get { return this._numLowRange; } }
        public int NumHiRange { get { return this._numHiRange; } }
        public int NumIncrement { get { return this._numIncrement; } }
        public string NumTitle { get { return this._numTitle; } }
        public string NumLowLabel { get { return this._numLowLabel; } }
        public string NumHiLabel { get { return this._numHiLabel; } }
        public ActionNumberSliderType NumSliderType { get { return this._numSliderType; } }


        /// <summary>
        /// Left at the enum's zero value by every constructor that takes no ActionParamType.
        /// </summary>
        private ActionParamType _paramType;
        private string _nameOverride = null;
        private string _descriptionKey = null;
        private int _numLowRange = 0;
        private int _numHiRange = 0;
        private int _numIncrement = 0;
        private string _numTitle = null;
        private string _numLowLabel = null;
        private string _numHiLabel = null;
        private ActionNumberSliderType _numSliderType;
    }

    /// <summary>
    /// Placed on ActionCategory fields to give each category a resource key for its name and the
    /// key of its group.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field,
                           AllowMultiple = false)]
    public sealed class CategoryAttr : System.Attribute
    {
        private CategoryAttr() { }

        /// <summary>
        /// Finds the CategoryGroup field named after group and copies the NameKey of the first
        /// CategoryGroupAttr on it. Because attribute constructors run when the attribute is read
        /// through reflection, this lookup happens each time a CategoryAttr is retrieved.
        /// </summary>
        public CategoryAttr(string nameKey, CategoryGroup group)
        {
            this._nameKey = nameKey;
            FieldInfo fi = typeof(CategoryGroup).GetField(System.Enum.GetName(typeof(CategoryGroup), group));
            if (fi != null)
            {
                CategoryGroupAttr[] attrCategories = (CategoryGroupAttr[])fi.GetCustomAttributes(typeof(CategoryGroupAttr), false);
                if (attrCategories != null)
                {
                    this._groupKey = attrCategories[0].NameKey;
                }
            }
        }

        public string NameKey { get { return this._nameKey; } }
        public string GroupKey { get { return this._groupKey; } }

        private string _nameKey = null;
        private string _groupKey = null;
    }

    /// <summary>
    /// Placed on CategoryGroup fields; CategoryAttr reads its key to fill GroupKey.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field,
                         AllowMultiple = false)]
    public sealed class CategoryGroupAttr : System.Attribute
    {
        private CategoryGroupAttr() { }

        public CategoryGroupAttr(string nameKey)
        {
            this._nameKey = nameKey;
        }

        public string NameKey { get { return this._nameKey; } }

        private string _nameKey = null;
    }

    /// <summary>
    /// Some convenience methods for converting the object enum form to a string array of localized descriptions
    /// </summary>
    public static class CategoryConverter
    {
        /// <summary>
        /// The return is a list of categories their localized description names
        /// </summary>
        /// <param name="flags">the flags, as an enum</param>
        /// <returns>the localized description names</returns>
        public static string[] ToStringArray(ActionCategory flags)
        {
            // Every ActionCategory value that shares at least one bit with flags contributes the
            // localized name from its CategoryAttr, in the order Enum.GetValues returns them. For
            // example, flags A|B yields the names of A and B, plus any composite member containing
            // A or B. A zero-valued member never matches.
            List<string> retVal = new List<string>();

            Type fieldType = typeof(ActionCategory);
            foreach (ActionCategory c in Enum.GetValues(fieldType))
            {
                if ((flags & c) != 0)
                {
                    FieldInfo fi = fieldType.GetField(System.Enum.GetName(typeof(ActionCategory), c));
                    if (fi != null)
                    {
                        CategoryAttr[] attrCategories = (CategoryAttr[])fi.GetCustomAttributes(typeof(CategoryAttr), false);
                        if (attrCategories != null && attrCategories.Length > 0)
                        {
                            // With a null default, a key that has no resource string adds a null
                            // entry to the result.
                            string name = GetResourceString(attrCategories[0].NameKey, null);
                            retVal.Add(name);
                        }
                    }
                }
            }
            // Returns null rather than an empty array when nothing matched, including when flags
            // is 0.
            if (retVal.Count == 0)
                return null;
            string[] retValArray = new string[retVal.Count];
            retVal.CopyTo(retValArray);
            return retValArray;
        }

        /// <summary>
        /// Returns defVal when keyVal is null, when the lookup throws, or when the key has no
        /// string.
        /// </summary>
        public static string GetResourceString(string keyVal, string defVal)
        {
            if (_resourceManager == null)
                _resourceManager = new System.Resources.ResourceManager(typeof(CategoryAttr));
            string retVal = null;
            if (_resourceManager != null && keyVal != null)
            {
                try
                {
                    retVal = _resourceManager.GetString(keyVal);
                }
                catch { }
            }
            if (retVal == null)
                return defVal;
            return retVal;
        }

        private static System.Resources.ResourceManager _resourceManager = null;
    }

    /// <summary>
    /// Enumeration helpers for actions
    /// 
    /// This class enumerates enum types and filters them based on EnumValueFlags.
    /// </summary>
    public class ActionValueEnum
    {
        /// <summary>
        /// Retrieve the action enum names (no resource translation)
        /// </summary>
        public static string[] ToNameArray(Type actionValueEnum)
        {
            // A null or non-enum type gives an empty array, not null.
            List<string> retVal = new List<string>();
            if (actionValueEnum != null && actionValueEnum.IsEnum == true)
            {
                string[] names = System.Enum.GetNames(actionValueEnum);
                if (names != null)
                {
                    foreach (string s in names)
                    {
                        EnumValueFlagAttr[] attrs = (EnumValueFlagAttr[])actionValueEnum.GetField(s).GetCustomAttributes(typeof(EnumValueFlagAttr), false);
                        // Only the first EnumValueFlagAttr is read; a member is dropped when that
                        // attribute has the Hidden bit.
                        if (attrs == null || attrs.Length == 0 || ((attrs[0].EnumValueFlags & EnumValueFlags.Hidden) == 0))
                            retVal.Add(s);
                    }
                }
            }
            return retVal.ToArray();
        }
        /// <summary>
        /// Uses the same filter and name order as ToNameArray, so index i in both arrays refers to
        /// the same member. The elements are boxed values of the enum type inside an object array.
        /// </summary>
        public static System.Array ToValueArray(Type actionValueEnum)
        {
            List<object> retVal = new List<object>();
            if (actionValueEnum != null && actionValueEnum.IsEnum == true)
            {
                string[] names = System.Enum.GetNames(actionValueEnum);
                if (names != null)
                {
                    foreach (string s in names)
                    {
                        EnumValueFlagAttr[] attrs = (EnumValueFlagAttr[])actionValueEnum.GetField(s).GetCustomAttributes(typeof(EnumValueFlagAttr), false);
                        if (attrs == null || attrs.Length == 0 || ((attrs[0].EnumValueFlags & EnumValueFlags.Hidden) == 0))
                            retVal.Add(Enum.Parse(actionValueEnum, s));
                    }
                }
            }
            return retVal.ToArray();
        }
    }
    /// <summary>
    /// Describes an ActionValueEnum variable
    /// </summary>
    public sealed class EnumValueFlagAttr : Attribute
    {
        /// <summary>
        /// With no AttributeUsage declared, the attribute uses the defaults: any target, at most
        /// one per target.
        /// </summary>
        public EnumValueFlags EnumValueFlags { get; private set; }

        public EnumValueFlagAttr(EnumValueFlags flags)
        {
            this.EnumValueFlags = flags;
        }
    }
}
