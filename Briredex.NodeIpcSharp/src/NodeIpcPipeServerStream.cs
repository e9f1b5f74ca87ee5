/*
 * Hosts a named pipe that a peer connects to, then exchanges form-feed-delimited JSON messages
 * with it. Calls go in order: Open creates the pipe through the factory, with multiple users
 * allowed by default; WaitForConnectionAsync waits for the peer; then reads and sends follow. Read
 * errors and cancellations close the pipe and yield null. Close drops the stream, so Open must
 * build a new pipe instance.
 */
using Microsoft.Extensions.Logging;
using Mono.Unix;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Briredex.NodeIpcSharp
{
	public class NodeIpcPipeServerStream : IDisposable
	{
		private NamedPipeServerStreamConfig _namedPipeStreamConfig;
		private NamedPipeServerStream _namedPipeServerStream;
        private NodeIpcMessageStreamReader _messageStreamReader;

        private ILogger _logger;
		public bool IsOpen { get; private set; }

		private Encoding _streamEncoding = new UTF8Encoding();
		private string _delimiter = "\f"; // Form Feed, see https://github.com/nodejs/node/blob/67ea62bd253cdc33463691d9fc69f2e8045770c5/lib/internal/child_process/serialization.js#L151
		private int _bufferLength = 1024;

		public NodeIpcPipeServerStream(string pipeName, int numberOfServerInstances = 1, ILogger logger = null)
		{
			if (string.IsNullOrEmpty(pipeName))
				throw new ArgumentNullException();

			// Through the config, direction defaults to InOut, AllowMultipleUsers to true, and
			// buffer sizes stay 0.
			_namedPipeStreamConfig = new NamedPipeServerStreamConfig()
			{
				PipeName = pipeName,
				NumberOfServerInstances = numberOfServerInstances,
				PipeOptions = PipeOptions.Asynchronous,
			};

			_logger = logger;
		}


		/// <summary>
		/// Needs Open first: with no stream the call fails, Close does nothing and the exception is
		/// rethrown. An already connected pipe returns at once.
		/// </summary>
		public async Task WaitForConnectionAsync(CancellationToken cancellationToken = default)
		{
			try
			{
				if (_namedPipeServerStream?.IsConnected != true)
				{
					_logger?.LogInformation("NodeIPCSharp: Waiting For Client Connection");
					await _namedPipeServerStream.WaitForConnectionAsync(cancellationToken);
					_logger?.LogInformation("NodeIPCSharp: Client Connected");
				}
			}
			catch (TaskCanceledException)
			{
				// Cancellation closes the pipe and returns without an exception, so the caller
				// must check IsOpen before reading.
				Close();
			}
			catch (Exception x)
			{
				_logger?.LogInformation($"NodeIPCSharp: Unable to Wait For A Connection\r\n\r\n{x}");
				Close();
				throw;
			}
		}

		public async Task<NodeIpcMessage> ReadMessageAsync(CancellationToken cancellationToken = default)
		{
			try
			{
				// If Open has not run, this exception lands in the general catch below and the
				// method returns null.
				if (_namedPipeServerStream?.CanRead != true)
				{
					throw new NotSupportedException("Operation not supported by the base stream");
				}

                var message = await _messageStreamReader.ReadMessageAsync(cancellationToken);
                _logger?.LogInformation($"NodeIPCSharp: Received Message:\r\n\t${message}");
                return message;
			}
			catch (TaskCanceledException)
			{
				Close();
			}
			catch (IOException)
			{
				// The reader reports a zero-byte read as IOException, which is how a peer
				// disconnect arrives here.
				_logger?.LogInformation("NodeIPCSharp: Stream Closed, remove client closed the connection:");
				Close();
			}
			catch (Exception x)
			{
				_logger?.LogError($"NodeIPCSharp: Stream Closed due to exception, did the remote client hang up?\r\n\r\n{x}");
				Close();
			}

			return default;
		}

		public async Task SendMessageAsync(NodeIpcMessage message, CancellationToken cancellationToken = default)
		{
			try
			{
				if (_namedPipeServerStream?.CanWrite != true)
				{
					throw new NotSupportedException("Operation not supported by the base stream.");
				}

				if (_namedPipeServerStream?.IsConnected != true)
				{
					throw new IOException("Client Not Connected.");
				}

				// Stringify Message and Append Delimiter
				var messageString = JsonConvert.SerializeObject(message) + _delimiter;
				_logger?.LogInformation("NodeIPCSharp: Sending Message:\r\n\t$" + messageString);

				// The limit is on encoded bytes including the delimiter, which keeps each message
				// within what the reader accepts.
				byte[] buffer = _streamEncoding.GetBytes(messageString);
				if (buffer.Length > 65535)
				{
					// Due to where I imagine all adult pipes the collapse, I'm imposing a limit
					// As much as I hate doing so, as the user should know what they're getting into...
					throw new ArgumentOutOfRangeException("Message Too Large!");
				}

				await _namedPipeServerStream.WriteAsync(buffer, 0, buffer.Length, cancellationToken);
			}
			catch (TaskCanceledException)
			{
				Close();
			}
			catch (Exception x)
			{
				// Failures other than cancellation keep the pipe open and are rethrown to the
				// caller.
				_logger?.LogInformation($"NodeIPCSharp: Stream Closed due to exception, did the remote client hang up?\r\n\r\n{x}");
				throw;
			}
		}

		public bool Open()
		{
			if (IsOpen)
			{
				return true;
			}

			try
			{
				// Creating the pipe does not wait for a client; WaitForConnectionAsync does that.
				_namedPipeServerStream = NamedPipeStreamFactory.FactoryNamedPipeServerStream(_namedPipeStreamConfig);
				    // The reader wraps this pipe instance and keeps its buffer for the pipe's
				    // lifetime.
				    _messageStreamReader = new NodeIpcMessageStreamReader(
					    _namedPipeServerStream,
					    _bufferLength,
					    _streamEncoding,
					    _delimiter,
					    _logger);
				IsOpen = true;
				_logger?.LogInformation("NodeIPCSharp: Stream Opened");
				return true;
			}
			catch (Exception x)
			{
				_logger?.LogError($"NodeIPCSharp: Unable To Open Stream:\r\n\r\n{x}");
				throw;
			}
		}

		public void Close()
		{
			try
			{
				if (_namedPipeServerStream != null)
				{
					IsOpen = false;
					// After Close a new Open is needed, since both the pipe and its reader are
					// discarded.
					_namedPipeServerStream.Close();
					_namedPipeServerStream = null;
                    _messageStreamReader = null;
					_logger?.LogInformation("NodeIPCSharp: Stream Closed");
				}
			}
			catch (Exception x)
			{
				_logger?.LogError($"NodeIPCSharp: Unable To Close Stream:\r\n\r\n{x}");
				throw;
			}
		}

		public void Dispose()
		{
			Close();
		}

	}/* End Class */
}
