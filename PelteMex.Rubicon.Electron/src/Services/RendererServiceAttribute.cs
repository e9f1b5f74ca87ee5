using System;

namespace PelteMex.Rubicon.Electron.Services
{
    /// <summary>
    /// Names the front end's configuration object that a renderer service is built from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RendererServiceAttribute : Attribute
    {
        public RendererServiceAttribute(string configName)
        {
            ConfigName = configName;
        }

        public string ConfigName { get; }
    }
}
