/*
 * Base for handlers that take event XML: HandleEvent does nothing until overridden, and subclasses
 * clean up by overriding Dispose(bool).
 */
using System;
using System.Security.Cryptography;
using PelteMex.Core;
using PelteMex.LWData;

namespace PelteMex.AppManager
{
	public class IPerfEventHandler:IDisposable
	{
		virtual public void HandleEvent(String eventXml) {}

		~IPerfEventHandler()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
