/*
 * Rebuilds a typed IMessage from a received NodeIpcMessage. The JSON payload is deserialised with
 * camel-case property names into the requested type, or a default instance is created when there
 * is no payload. The sender's id is then copied onto ClientId.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Briredex.NodeIpcSharp;

namespace Briredex.Updater.Common.IPC
{
    public static class ClientResponseFactory
    {
        private static JsonSerializerSettings _settings;

        private static JsonSerializerSettings GetSerializerSettings()
        {
            if (_settings == null)
            {
                _settings = new JsonSerializerSettings();
                _settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            }
            return _settings;
        }

        public static IMessage FactoryClientResponse(Type messageType, NodeIpcMessage ipcMessage)
        {
            try
            {
                var ret = ipcMessage.data.message!=null ?
                    JsonConvert.DeserializeObject(ipcMessage.data.message, messageType, GetSerializerSettings()) as IMessage
                    : Activator.CreateInstance(messageType) as IMessage;

                ret.ClientId = ipcMessage.data.id;
                return ret;
            }
            catch (Exception)
            {
                // Any failure returns null rather than throwing, including a type that is not an
                // IMessage (the cast gives null and setting ClientId throws), so callers must
                // check for null.
                return null;
            }
        }
    }
}
