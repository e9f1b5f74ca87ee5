// Stand-in for the maker's update web API and package downloads: an HTTP server on 127.0.0.1 answering from a folder of
// zip packages laid out as <folder>/<channel>/*.zip, each holding the app's files and a manifest.json that names the
// product (Application_Id), version (Application_Version) and platform (Platform).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Briredex.Updater.Common.ChecksumVerifier;
using Newtonsoft.Json;

namespace UpdateServer
{
	public sealed class PackageServer : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();
		private readonly string _folder;

		public string BaseUrl { get; }

		public PackageServer(string folder, int port)
		{
			_folder = Path.GetFullPath(folder);
			BaseUrl = $"http://127.0.0.1:{port}/";
			_listener.Prefixes.Add(BaseUrl);
			_listener.Start();
			_ = Task.Run(ServeAsync);
		}

		private async Task ServeAsync()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await _listener.GetContextAsync(); }
				catch { return; }
				try { Answer(context); }
				catch (Exception error) { Console.Error.WriteLine(error); context.Response.StatusCode = 500; }
				finally { context.Response.Close(); }
			}
		}

		private record Package(string File, string Channel, AppManifestDetails Manifest);

		private Package[] Packages() => Directory.GetFiles(_folder, "*.zip", SearchOption.AllDirectories).Select(file =>
		{
			using var zip = ZipFile.OpenRead(file);
			using var reader = new StreamReader(zip.GetEntry("manifest.json").Open());
			return new Package(file, Path.GetFileName(Path.GetDirectoryName(file)), JsonConvert.DeserializeObject<AppManifestDetails>(reader.ReadToEnd()));
		}).ToArray();

		private static Version ParseVersion(string version) => Version.TryParse(version, out var parsed) ? parsed : new Version(0, 0);

		private void Answer(HttpListenerContext context)
		{
			var request = context.Request;
			var response = context.Response;
			var path = request.Url.AbsolutePath.Trim('/').Split('/');
			Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery}");

			// api/{productId}/update/latest?platform=&channel=&currentversion=  and  api/{productId}/update/single?platform=&channel=&version=
			if (path.Length == 4 && path[0] == "api" && path[2] == "update")
			{
				var query = request.QueryString;
				var candidates = Packages().Where(p => p.Manifest.Application_Id == path[1]
					&& p.Manifest.Platform == query["platform"] && p.Channel == query["channel"]);
				var package = path[3] == "single"
					? candidates.FirstOrDefault(p => p.Manifest.Application_Version == query["version"])
					: candidates.OrderByDescending(p => ParseVersion(p.Manifest.Application_Version))
						.FirstOrDefault(p => ParseVersion(p.Manifest.Application_Version) > ParseVersion(query["currentversion"]));
				if (package == null)
				{
					response.StatusCode = path[3] == "single" ? 404 : 204;
					return;
				}
				var notesFile = Path.ChangeExtension(package.File, ".txt");
				var answer = new
				{
					url = $"http://{request.Url.Authority}/packages/{Uri.EscapeDataString(package.Channel)}/{Uri.EscapeDataString(Path.GetFileName(package.File))}",
					version = package.Manifest.Application_Version,
					md5Hash = Convert.ToBase64String(MD5.HashData(File.ReadAllBytes(package.File))),
					id = Path.GetFileNameWithoutExtension(package.File),
					timestamp = File.GetLastWriteTimeUtc(package.File).Ticks.ToString(),
					releaseNotes = File.Exists(notesFile) ? File.ReadAllLines(notesFile) : new string[0],
				};
				Write(response, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer)), true);
				return;
			}

			if (path.Length == 1 && path[0] == "")
			{
				Write(response, "text/plain", Encoding.UTF8.GetBytes("update server"), request.HttpMethod != "HEAD");
				return;
			}

			// packages/{channel}/{file}.zip, GET or HEAD
			if (path.Length == 3 && path[0] == "packages")
			{
				var file = Path.Combine(_folder, Uri.UnescapeDataString(path[1]), Uri.UnescapeDataString(path[2]));
				if (Path.GetFullPath(file).StartsWith(_folder) && File.Exists(file))
				{
					Write(response, "application/zip", File.ReadAllBytes(file), request.HttpMethod != "HEAD");
					return;
				}
			}
			response.StatusCode = 404;
		}

		private static void Write(HttpListenerResponse response, string contentType, byte[] body, bool withBody)
		{
			response.ContentType = contentType;
			response.ContentLength64 = body.Length;
			if (withBody)
				response.OutputStream.Write(body, 0, body.Length);
		}

		/// <summary>
		/// Makes a package: the app folder's files with a manifest.json listing each file's size and MD5.
		/// </summary>
		public static void Pack(string appFolder, string productId, string version, string platform, string zipPath)
		{
			var staging = Directory.CreateTempSubdirectory("package-").FullName;
			try
			{
				foreach (var file in Directory.GetFiles(appFolder, "*", SearchOption.AllDirectories))
				{
					var target = Path.Combine(staging, Path.GetRelativePath(appFolder, file));
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					if (Path.GetFileName(file) != "manifest.json" || Path.GetDirectoryName(file) != appFolder.TrimEnd('/'))
						File.Copy(file, target);
				}
				if (!new AppManifestHelper().CreateManifestFile(staging, productId, version, platform))
					throw new IOException("cannot write the manifest of " + appFolder);
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(zipPath)));
				File.Delete(zipPath);
				ZipFile.CreateFromDirectory(staging, zipPath);
			}
			finally
			{
				Directory.Delete(staging, true);
			}
		}

		public void Dispose() => _listener.Close();
	}
}
