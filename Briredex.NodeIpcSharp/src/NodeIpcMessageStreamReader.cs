/*
 * Splits a byte stream into form-feed-terminated JSON messages and deserializes each one into a
 * NodeIpcMessage. Bytes are read in fixed-size chunks into a buffer kept between calls, so data
 * after one delimiter stays for the next ReadMessageAsync. A read of zero bytes raises IOException
 * instead of returning, and the pipe classes treat that as the peer hanging up.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Briredex.NodeIpcSharp
{
	internal class NodeIpcMessageStreamReader
	{
		private ILogger _logger;

		private Stream _ioStream;
		private int _bufferLength = 1024;
		private Encoding _streamEncoding;
		private byte _delimiter;
		/// <summary>
		/// The delimiter counts toward this limit, so the largest body that passes is 65534 bytes
		/// plus the delimiter, matching the send limit.
		/// </summary>
		private const int MaxMessageLength = 65535;

		/// <summary>
		/// _bytePos is the next unread byte and _byteCount the number of bytes filled by the last
		/// read; both survive between messages.
		/// </summary>
		byte[] _buffer;
		int _byteCount;
		int _bytePos;

		public NodeIpcMessageStreamReader(
			Stream ioStream,
			int bufferLength = 1024,
			Encoding streamEncoding = null,
			string delimiter = "\f", // Form Feed, see https://github.com/nodejs/node/blob/67ea62bd253cdc33463691d9fc69f2e8045770c5/lib/internal/child_process/serialization.js#L151
			ILogger logger = null
		)
		{
			if (ioStream == null)
				throw new ArgumentNullException("ioStream cannot be null");

			if (bufferLength < 1)
				throw new ArgumentOutOfRangeException("buffer length cannot be less than 1");

			if (string.IsNullOrEmpty(delimiter) || delimiter.Length > 1)
				throw new ArgumentException("delimiter must be a single character string");

			_ioStream = ioStream;
			_bufferLength = bufferLength;

			_streamEncoding = (streamEncoding != null) ? streamEncoding : new UTF8Encoding();
			// The delimiter is compared as a single byte: the first one the encoding yields for
			// it.
			_delimiter = _streamEncoding.GetBytes(delimiter)[0];

			_buffer = new byte[_bufferLength];

			_logger = logger;
		}

		public async Task<NodeIpcMessage> ReadMessageAsync(CancellationToken cancellationToken = default)
		{
			var message = await ReadToDelimiterAsync(cancellationToken);
			return ParseMessage(message);
		}

		/// <summary>
		/// Malformed JSON is logged and yields null rather than an exception.
		/// </summary>
		private NodeIpcMessage ParseMessage(string message)
		{
			try
			{
				return JsonConvert.DeserializeObject<NodeIpcMessage>(message);
			}
			catch (Exception x)
			{
				_logger?.LogError($"NodeIPCSharp: Error parsing JSON Message\r\n\r\n{message}\r\n\r\n{x}");
			}

			return default;
		}

		/// <summary>
		/// Copies bytes one at a time until the delimiter, refilling the buffer whenever it runs
		/// out. The returned string excludes the delimiter.
		/// </summary>
		private async Task<string> ReadToDelimiterAsync(CancellationToken cancellationToken)
		{
			if (_bytePos == _byteCount)
			{
				if (await ReadBufferAsync(cancellationToken) == 0)
				{
					return null;
				}
			}

			List<byte> bytes = new List<byte>();
			while (true)
			{
				var currentByte = _buffer[_bytePos];
				bytes.Add(currentByte);
				_bytePos++;

				if (bytes.Count > MaxMessageLength)
				{
					throw new InvalidDataException("Message Too Large!");
				}

				if (currentByte == _delimiter)
				{
					// Delete Delimiter From Last Position
					return _streamEncoding.GetString(bytes.ToArray(), 0, bytes.Count - 1);
				}

				if (_bytePos >= _byteCount)
				{
					if (await ReadBufferAsync(cancellationToken) <= 0)
					{
						// EOF Reached
						break;
					}
				}
			}/* while (true) */

			return _streamEncoding.GetString(bytes.ToArray());
		}

		private async Task<int> ReadBufferAsync(CancellationToken cancellationToken)
		{
			// The position resets to zero on every refill, so a refill must happen only after all
			// buffered bytes are consumed.
			_byteCount = await _ioStream.ReadAsync(_buffer, 0, _bufferLength, cancellationToken);
			_bytePos = 0;
			if (_byteCount == 0)
			{
				throw new IOException("Read should block, client has disconencted.");
			}
			return _byteCount;
		}
	}
}
