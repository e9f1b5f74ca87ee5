/*
 * Checks that a pipe server and client on one path exchange messages both ways. The server opens
 * and starts waiting for a connection before the client opens, so the client's connect finds a
 * listener, and the path then exists as a file. Messages sent back to back must come out as
 * separate messages, in order. An oversized message is rejected on send with
 * ArgumentOutOfRangeException.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Briredex.NodeIpcSharp;
using Xunit;

namespace Embedded.Tests.NodeIpcSharp
{
	public class NodeIpcPipeTests
	{
		private static NodeIpcMessage Message(string id, string text) =>
			new NodeIpcMessage { type = "message", data = new NodeIpcMessageData { id = id, message = text } };

		[Fact]
		public async Task ServerAndClientExchangeMessagesOverTheSocketAtThePipePath()
		{
			// A fresh GUID-named path under the temp folder keeps parallel runs from sharing one
			// socket.
			var pipePath = Path.Combine(Path.GetTempPath(), "nodeipc-" + Guid.NewGuid().ToString("N"));
			using var server = new NodeIpcPipeServerStream(pipePath);
			Assert.True(server.Open());
			var connected = server.WaitForConnectionAsync();

			using var client = new NodeIpcPipeClientStream(pipePath);
			Assert.True(client.Open());
			await connected;
			Assert.True(File.Exists(pipePath));

			// two messages written back to back are read as two messages
			await client.SendMessageAsync(Message("1", "first"));
			await client.SendMessageAsync(Message("2", "second"));
			var first = await server.ReadMessageAsync();
			var second = await server.ReadMessageAsync();
			Assert.Equal(("1", "first"), (first.data.id, first.data.message));
			Assert.Equal(("2", "second"), (second.data.id, second.data.message));

			await server.SendMessageAsync(Message("3", "reply"));
			var reply = await client.ReadMessageAsync();
			Assert.Equal("message", reply.type);
			Assert.Equal("reply", reply.data.message);

			// A 70000-character message exceeds what SendMessageAsync accepts, so the send must
			// throw instead of writing.
			await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => client.SendMessageAsync(Message("4", new string('x', 70000))));
		}
	}
}
