/*
 * Builds client and server named pipe streams from the config objects, picking a Unix or Windows
 * path from the running OS. On macOS and Linux the server is created directly, and when multiple
 * users are allowed its socket file is opened to read and write for user, group and other. On
 * Windows the name is flattened to have no slashes, and the server is created through
 * NamedPipeServerStreamAcl with an optional access rule. Any other OS gets
 * PlatformNotSupportedException.
 */
using Mono.Unix;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Briredex.NodeIpcSharp
{
	internal static class NamedPipeStreamFactory
	{
		public static NamedPipeServerStream FactoryNamedPipeServerStream(NamedPipeServerStreamConfig namedPipeStreamConfig)
		{
			// macOS and Linux are tested before Windows, and each branch only unpacks the config
			// into the platform method.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				return FactoryNamedPipeServerStreamMac(
					namedPipeStreamConfig.PipeName, 
					namedPipeStreamConfig.PipeDirection,
					namedPipeStreamConfig.NumberOfServerInstances,
					namedPipeStreamConfig.PipeTransmissionMode,
					namedPipeStreamConfig.PipeOptions,
					namedPipeStreamConfig.InBufferSize,
					namedPipeStreamConfig.OutBufferSize,
					namedPipeStreamConfig.AllowMultipleUsers
				);
			}

			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				return FactoryNamedPipeServerStreamWindows(
					namedPipeStreamConfig.PipeName,
					namedPipeStreamConfig.PipeDirection,
					namedPipeStreamConfig.NumberOfServerInstances,
					namedPipeStreamConfig.PipeTransmissionMode,
					namedPipeStreamConfig.PipeOptions,
					namedPipeStreamConfig.InBufferSize,
					namedPipeStreamConfig.OutBufferSize,
					namedPipeStreamConfig.AllowMultipleUsers
				);
			}

			throw new System.PlatformNotSupportedException();
		}

		private static NamedPipeServerStream FactoryNamedPipeServerStreamMac(
			string pipeName,
			PipeDirection pipeDirection,
			int numberOfServerInstances,
			PipeTransmissionMode pipeTransmissionMode,
			PipeOptions pipeOptions,
			int inBufferSize,
			int outBufferSize,
			bool bAllowMultipleUsers)
		{
			// The pipe must exist before its permissions can be changed, so it is constructed
			// first. The permission change then targets the file named by pipeName as a path and
			// gives it mode 0666.
			var namedPipeServerStream = new NamedPipeServerStream(
				pipeName,
				pipeDirection,
				numberOfServerInstances,
				pipeTransmissionMode,
				pipeOptions,
				inBufferSize,
				outBufferSize
			);

			// Modify Socket Permissions
			if (bAllowMultipleUsers)
				new UnixFileInfo(pipeName).FileAccessPermissions =
					FileAccessPermissions.UserRead | FileAccessPermissions.UserWrite |
					FileAccessPermissions.GroupRead | FileAccessPermissions.GroupWrite |
					FileAccessPermissions.OtherRead | FileAccessPermissions.OtherWrite;

			return namedPipeServerStream;
		}

		private static NamedPipeServerStream FactoryNamedPipeServerStreamWindows(
			string pipeName,
			PipeDirection pipeDirection,
			int numberOfServerInstances,
			PipeTransmissionMode pipeTransmissionMode,
			PipeOptions pipeOptions,
			int inBufferSize,
			int outBufferSize,
			bool bAllowMultipleUsers)
		{
			// A null security object leaves the pipe with its default access; a PipeSecurity is
			// built only when other users must be let in.
			PipeSecurity pipeSecurity = null;

			if (bAllowMultipleUsers)
			{
				pipeSecurity = new PipeSecurity();
				// Allow Authenticated Users to read/write and create new instances
				var everyone = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
				// SetAccessRule replaces any existing rule for the same identity rather than
				// adding a second one.
				pipeSecurity.SetAccessRule(new PipeAccessRule(everyone, PipeAccessRights.ReadWrite | PipeAccessRights.CreateNewInstance, System.Security.AccessControl.AccessControlType.Allow));
			}

			// Pipe Names On Windows Do NOT Support Path Separators i.e. /tmp/CoreFxPipe_TestPipeName => tmp-CoreFxPipe_TestPipeName
			pipeName = NormalizeWindowsPipeName(pipeName);

			// .Net Full Framework Doesn't Support Many of the Constructors, Use NamedPipeServerStreamAcl
			return NamedPipeServerStreamAcl.Create(
				pipeName,
				pipeDirection,
				numberOfServerInstances,
				pipeTransmissionMode,
				pipeOptions,
				inBufferSize,
				outBufferSize,
				pipeSecurity,
				System.IO.HandleInheritability.None,
				default(PipeAccessRights)
			);
		}

		/// <summary>
		/// Chooses the client builder the same way as the server path. The config's transmission
		/// mode is not passed on, so client pipes keep the constructor default.
		/// </summary>
		public static NamedPipeClientStream FactoryNamedPipeClientStream(NamedPipeClientStreamConfig namedPipeStreamConfig)
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				return FactoryNamedPipeClientStreamMac(
					namedPipeStreamConfig.PipeName,
					namedPipeStreamConfig.PipeDirection,
					namedPipeStreamConfig.PipeOptions
				);
			}

			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				return FactoryNamedPipeClientStreamWindows(
					namedPipeStreamConfig.PipeName,
					namedPipeStreamConfig.PipeDirection,
					namedPipeStreamConfig.PipeOptions
				);
			}

			throw new System.PlatformNotSupportedException();
		}

		private static NamedPipeClientStream FactoryNamedPipeClientStreamWindows(
			string pipeName,
			PipeDirection pipeDirection,
			PipeOptions pipeOptions)
		{
			// The client must normalize names exactly as the server does, or a name like /tmp/app
			// would not match the pipe tmp-app that the server created.
			pipeName = NormalizeWindowsPipeName(pipeName);

			// "." selects the local machine as the pipe server.
			return new NamedPipeClientStream(
				".",
				pipeName,
				pipeDirection,
				pipeOptions
			);
		}

		private static NamedPipeClientStream FactoryNamedPipeClientStreamMac(
			string pipeName,
			PipeDirection pipeDirection,
			PipeOptions pipeOptions)
		{
			// On Unix the name is passed unchanged, which matches the server, since it also keeps
			// the name as given.
			return new NamedPipeClientStream(
				".",
				pipeName,
				pipeDirection,
				pipeOptions
			);
		}

		/// <summary>
		/// Strips one leading slash and turns every remaining slash into a hyphen. For example,
		/// "/tmp/app/pipe" becomes "tmp/app/pipe" and then "tmp-app-pipe", while "//a" becomes
		/// "-a".
		/// </summary>
		private static string NormalizeWindowsPipeName(string pipeName)
		{
			if (pipeName.StartsWith("/"))
				pipeName = pipeName.Remove(0, 1);

			pipeName = pipeName.Replace('/', '-');

			return pipeName;
		}

	}/* End Class */
}
