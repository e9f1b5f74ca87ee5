/*
 * Settings a server pipe is built from; AllowMultipleUsers makes the factory widen socket file
 * permissions on Unix or add an authenticated-users access rule on Windows.
 */
using System.IO.Pipes;

namespace Briredex.NodeIpcSharp
{
	public class NamedPipeServerStreamConfig
	{
		public string PipeName = string.Empty;
		public PipeDirection PipeDirection = PipeDirection.InOut;
		public int NumberOfServerInstances = 1;
		public PipeTransmissionMode PipeTransmissionMode;
		public PipeOptions PipeOptions;
		public int InBufferSize;
		public int OutBufferSize;
		public bool AllowMultipleUsers = true;
	}
}
