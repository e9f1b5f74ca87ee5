/*
 * JSON message shape: a type plus a data object holding an id and a message. ToString on either
 * returns its Json.NET serialization.
 */
using Newtonsoft.Json;

namespace Briredex.NodeIpcSharp
{
	public class NodeIpcMessageData
	{
		public string id;
		public string message;

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}
	}

	public class NodeIpcMessage
	{
		public string type;
		public NodeIpcMessageData data;

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}
	}
}
