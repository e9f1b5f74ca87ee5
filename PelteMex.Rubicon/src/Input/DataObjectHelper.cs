/*
 * Keeps at most one value per type, keyed by the generic argument given to AddData, and returns it
 * through GetData. The media queries report no content, and the sound, video and text getters
 * throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using PelteMex.LWData;

namespace PelteMex.Rubicon.Input
{
	public class DataObjectHelper : IDataObjectHelper
	{
        #region Public Functions

        /// <summary>
        /// Keyed by the static type T, so AddData&lt;object&gt;(s) is found only under
        /// typeof(object), not under the runtime type of s.
        /// </summary>
        private readonly Dictionary<Type, object> _objects = new Dictionary<Type, object>();

        public void AddData<T>(T value)
        {
            // Dictionary.Add throws ArgumentException when a value for the same type was already
            // added.
            _objects.Add(typeof(T), value);
        }

        public SymbolReference ToSymbolRef(ProjectSys.MpsMediaCacheManager mngr)
        {
            return null;
        }

        public bool HasImage()
        {
            return false;
        }

        public bool HasSound()
        {
            return false;
        }

        public bool HasVideo()
        {
            return false;
        }

        public bool HasText()
        {
            return false;
        }

        public bool HasType(Type objType)
        {
            return _objects.ContainsKey(objType);
        }

        public String GetSound()
        {
            throw new NotSupportedException();
        }

        public String GetVideo()
        {
            throw new NotSupportedException();
        }

        public String GetTextContent()
        {
            throw new NotSupportedException();
        }

        public object GetData(Type objType)
        {
            // Throws KeyNotFoundException for a type that was never added; check HasType first.
            return _objects[objType];
        }

        public T GetData<T>()
        {
            return (T)GetData(typeof(T));
        }
        #endregion
    }
}
