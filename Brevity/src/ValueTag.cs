/*
 * A tag of the Value flavor that holds a string alongside its TagCore. Its name renders as
 * core=value.
 */
using System;


namespace Brevity
{
    /// <summary>
    /// Tag that carries a keyed string value, such as a date or a sense label.
    /// </summary>
    public class ValueTag : Tag
    {
        protected string _value;

        public override string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public override TagFlavorEnum TagFlavor
        {
            get { return TagFlavorEnum.Value; }
        }

        public ValueTag(TagCore tagCore, string value)
        {
            this.TagCore = tagCore;
            Value = value;
        }

        public override string GetExtendedName(TagCore limitTagCore, TagNameTypeEnum nameType)
        {
            string tokenName = this.TagCore.GetCompositeName(limitTagCore, nameType);
            // When the core's composite name is empty for this limit and name type, only the value
            // is returned. For example, value "x" gives "x", not "=x".
            if (tokenName.Length == 0)
                return Value;
            return String.Format("{0}={1}", tokenName, Value);
        }

        public override Tag CreateReferenceCopy()
        {
            // The copy shares the same TagCore object and value string; only the tag object is
            // new.
            return new ValueTag(this.TagCore, Value);
        }

        public override string ToString()
        {
            return GetExtendedName();
        }
    }
}
