/*
 * Settings a client pipe is built from; the factory reads only the name, direction and options.
 */
using System.IO.Pipes;

namespace Briredex.NodeIpcSharp
{
	public class NamedPipeClientStreamConfig
	{
		public string PipeName = string.Empty;
		public PipeDirection PipeDirection = PipeDirection.InOut;
		public PipeTransmissionMode PipeTransmissionMode;
		public PipeOptions PipeOptions;
	}
}
