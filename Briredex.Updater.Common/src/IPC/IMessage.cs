using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Briredex.NodeIpcSharp;

namespace Briredex.Updater.Common.IPC
{
    // Internal IPC Message Interface, To be used for all 'Internal' IPC Specific
    // JSON Message Definitions to be serialised to IPCMessages. Other than ClientId
    // and UserIdentifier properties, derived types should also not expose methods
    // or non-primitive fields:
    
    //     public class MyType : IMessage 
    //     {
    //          // Safe
    //          public string MyProperty {get;set;} 
    //
    //          // Safe
    //          // Methods will not have affect
    //          public string MyMethod()  
    //          {
    //              return this.MyProperty;
    //          } 
    //     }
    //

    public class IMessage
    {
        /// <summary>
        /// Kept out of the JSON body; it travels as data.id, and ClientResponseFactory copies it
        /// back.
        /// </summary>
        [JsonIgnore]
        public string ClientId { get; set; }            // Defined Client Id for Client
        public string UserIdentifier { get; set; } // Defines User Identifier for Client

        // IPC Message Factory
        [JsonIgnore]
        public NodeIpcMessage IPCMessage
        {
            get
            {
                // type is the runtime class name, so a derived message is labelled with its own
                // class name.
                return new NodeIpcMessage()
                {
                    type = this.GetType().Name,
                    data = FactoryData()
                };
            }
        }

        /// <summary>
        /// Same camel-case settings as ClientResponseFactory, so both ends use the same property
        /// names.
        /// </summary>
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

        private NodeIpcMessageData FactoryData()
        {
            return new NodeIpcMessageData()
            {
                id = this.ClientId,
                message = JsonConvert.SerializeObject(this, GetSerializerSettings())
            };
        }
    }
}
