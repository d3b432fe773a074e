// Stand-in for the launcher's cloud, which cannot be had here: the file-manager API that the
// launcher and the updater ask (api/launcher/..., api/game/...) and the Azure File service calls
// that the updater's PackManager makes (create a file, write its ranges, set its metadata).
// It serves what lies in its data folder: one sub-folder per share, each file's metadata in
// "<file>.meta.json". Bound to 127.0.0.1 only; signatures are not checked.
// Usage: CloudServer.exe <port> <data folder>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Daltarix.Core.Helpers;
using Daltarix.xrMIVIZA.Domain.Constants;
using Daltarix.xrMIVIZA.Domain.Transfer;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CloudServer
{
    public static class Program
    {
        public const string LauncherShare = "launcher";
        public const string GameShare = "game";
        public const string GameUpdatesShare = "game-updates";
        public const string FilesPrefix = "/files/";
        public const string MetadataSuffix = ".meta.json";
        private const string MetadataHeaderPrefix = "x-ms-meta-";
        private const string VersionMetaKey = "version";

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        public static void Main(string[] args)
        {
            var listener = Start(int.Parse(args[0]), args[1]);
            Console.WriteLine($"Listening on {listener.Prefixes.Single()}, serving {Path.GetFullPath(args[1])}");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port, string dataFolder)
        {
            foreach (var share in new[] { LauncherShare, GameShare, GameUpdatesShare })
            {
                Directory.CreateDirectory(Path.Combine(dataFolder, share));
            }

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Handle(listener.GetContext(), dataFolder);
                    }
                    catch (HttpListenerException)
                    {
                        // The listener was stopped.
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Handle(HttpListenerContext context, string dataFolder)
        {
            var request = context.Request;
            var response = context.Response;
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            response.StatusCode = (int)HttpStatusCode.NotFound;
            try
            {
                if (path.StartsWith(FilesPrefix))
                {
                    HandleFile(request, response, Path.Combine(dataFolder, path.Substring(FilesPrefix.Length)));
                }
                else if (path == "/api/launcher/latest")
                {
                    WriteData(response, LatestLauncher(dataFolder));
                }
                else if (path == "/api/launcher/version")
                {
                    WriteFile(response, Path.Combine(dataFolder, LauncherShare, request.QueryString["hash"] + ".zip"));
                }
                else if (path == "/api/game/get")
                {
                    WriteData(response, LatestGame(request, dataFolder, GameShare));
                }
                else if (path == "/api/game/latest-update/info")
                {
                    WriteData(response, LatestGame(request, dataFolder, GameUpdatesShare));
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                response.StatusCode = (int)HttpStatusCode.InternalServerError;
            }

            Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} -> {response.StatusCode}");
            response.Close();
        }

        /// <summary>
        /// The Azure File service calls of CloudFile.UploadFromFile and SetMetadata, and a plain GET.
        /// </summary>
        private static void HandleFile(HttpListenerRequest request, HttpListenerResponse response, string filePath)
        {
            var operation = request.HttpMethod + " " + request.QueryString["comp"];
            if (operation == "PUT " && Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                // Create File: an empty file of x-ms-content-length bytes, with the metadata sent.
                using (var stream = File.Create(filePath))
                {
                    stream.SetLength(long.Parse(request.Headers["x-ms-content-length"], CultureInfo.InvariantCulture));
                }

                WriteMetadata(request, filePath);
                WriteFileProperties(response, filePath, HttpStatusCode.Created);
            }
            else if (operation == "GET ")
            {
                // A Range or x-ms-range header is not read here: the whole file always comes back
                // with 200, whereas the Azure File service answers such a GET with just that range
                // and 206.
                WriteFile(response, filePath);
            }
            else if (!File.Exists(filePath))
            {
                return;
            }
            else if (operation == "PUT range")
            {
                // x-ms-range is "bytes=<start>-<end>"; the body holds the bytes of that range.
                var start = long.Parse(request.Headers["x-ms-range"].Split('=', '-')[1], CultureInfo.InvariantCulture);
                // The x-ms-write and Content-MD5 headers are not read. Azure zeroes the range for
                // x-ms-write: clear, and rejects a body whose Content-MD5 does not match; here a
                // clear, which sends no body, leaves the bytes as they were, and no checksum is
                // checked.
                using (var stream = File.OpenWrite(filePath))
                {
                    stream.Position = start;
                    request.InputStream.CopyTo(stream);
                }

                WriteFileProperties(response, filePath, HttpStatusCode.Created);
            }
            else if (operation == "PUT metadata")
            {
                WriteMetadata(request, filePath);
                WriteFileProperties(response, filePath, HttpStatusCode.OK);
            }
            else
            {
                response.StatusCode = (int)HttpStatusCode.BadRequest;
            }
        }

        private static object LatestLauncher(string dataFolder)
        {
            var file = Newest(Path.Combine(dataFolder, LauncherShare), "*.zip");
            if (file == null)
            {
                return null;
            }

            ReadMetadata(file).TryGetValue(VersionMetaKey, out var version);
            return new { Name = version, Hash = FileHelper.GetFileSha512Hash(file) };
        }

        private static GameUpdateInfoDto LatestGame(HttpListenerRequest request, string dataFolder, string share)
        {
            var file = Newest(Path.Combine(dataFolder, share), "*.7z");
            if (file == null)
            {
                return null;
            }

            return new GameUpdateInfoDto
            {
                CreatedAt = CreatedAt(file),
                ArchiveHash = FileHelper.GetFileSha512Hash(file),
                ArchiveDownloadUrl = request.Url.GetLeftPart(UriPartial.Authority) + FilesPrefix + share + "/" + Uri.EscapeDataString(Path.GetFileName(file))
            };
        }

        private static string Newest(string folder, string pattern)
        {
            return Directory.GetFiles(folder, pattern).OrderByDescending(CreatedAt).FirstOrDefault();
        }

        /// <summary>
        /// The upload date stored with an archive, else the time its file was last written.
        /// </summary>
        private static DateTime CreatedAt(string file)
        {
            return ReadMetadata(file).TryGetValue(GameCloudConstants.UploadDateMetaDataKey, out var uploadDate)
                ? DateTime.Parse(uploadDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal)
                : File.GetLastWriteTimeUtc(file);
        }

        private static Dictionary<string, string> ReadMetadata(string file)
        {
            var metadataFile = file + MetadataSuffix;
            return File.Exists(metadataFile)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(metadataFile))
                : new Dictionary<string, string>();
        }

        private static void WriteMetadata(HttpListenerRequest request, string file)
        {
            var metadata = request.Headers.AllKeys
                .Where(key => key.StartsWith(MetadataHeaderPrefix, StringComparison.OrdinalIgnoreCase))
                .ToDictionary(key => key.Substring(MetadataHeaderPrefix.Length), key => request.Headers[key]);
            File.WriteAllText(file + MetadataSuffix, JsonConvert.SerializeObject(metadata));
        }

        private static void WriteFileProperties(HttpListenerResponse response, string file, HttpStatusCode status)
        {
            var lastModified = File.GetLastWriteTimeUtc(file);
            response.StatusCode = (int)status;
            response.AddHeader("ETag", $"\"0x{lastModified.Ticks:X}\"");
            response.AddHeader("Last-Modified", lastModified.ToString("R", CultureInfo.InvariantCulture));
        }

        private static void WriteData(HttpListenerResponse response, object data)
        {
            if (data == null)
            {
                return;
            }

            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Data = data }, JsonSettings));
            response.StatusCode = (int)HttpStatusCode.OK;
            response.ContentType = "application/json";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        private static void WriteFile(HttpListenerResponse response, string file)
        {
            if (!File.Exists(file))
            {
                return;
            }

            response.StatusCode = (int)HttpStatusCode.OK;
            response.ContentLength64 = new FileInfo(file).Length;
            using (var stream = File.OpenRead(file))
            {
                stream.CopyTo(response.OutputStream);
            }
        }
    }
}
