/*
 * Talks to the setup server in three steps that must run in order. Start posts the machine name to
 * the server's "start" endpoint and keeps it as the serial. ReadManifest fetches the manifest from
 * the mirrors that reply names. Download fetches the package from the reply's URLs, checks its
 * SHA-256 against the manifest and saves it in the temp folder. Failures are raised as
 * SetupException with a kind of Server, Network or Download.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;

namespace Ixdavo.Setup
{
    public sealed class SetupEngine
    {
        private readonly string server;

        public SetupEngine(string serverUrl) => server = serverUrl;

        public static string BuiltInServerUrl() => "https://setup.ixdavo.com/";

        public static bool IsAllowedServer(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https");

        public static IList<string> Mirrors(params string[] urls) => urls.Where(u => !string.IsNullOrWhiteSpace(u)).ToList();

        public StartResponse Start()
        {
            var serial = Environment.MachineName;
            try
            {
                var reply = Read<StartResponse>(new WebClient().UploadValues(new Uri(new Uri(server), "start"), new NameValueCollection { { "serial", serial } }));
                // The serial is attached only after the server's own error is checked.
                if (reply.Error != null) throw new SetupException(reply.Error, SetupErrorKind.Server);
                reply.Serial = serial;
                return reply;
            }
            catch (WebException e)
            {
                // Only WebException is mapped here; a failed JSON read passes through unchanged.
                throw new SetupException(Unreachable, SetupErrorKind.Network, e.Message);
            }
        }

        public Manifest ReadManifest(StartResponse reply) =>
            FirstThatPasses(Mirrors(reply.Manifest, reply.Manifest2), (data, url) => Read<Manifest>(data), Unreachable, SetupErrorKind.Network);

        public string Download(StartResponse reply, Manifest manifest) =>
            FirstThatPasses(reply.DownloadUrls(), (data, url) =>
            {
                // BitConverter gives uppercase hex with dashes, so the manifest hash is
                // upper-cased to compare, and a null hash never matches.
                if (BitConverter.ToString(SHA256.Create().ComputeHash(data)).Replace("-", "") != manifest.Sha256?.ToUpperInvariant())
                    throw new InvalidDataException("SHA-256 mismatch");
                // The file is named after the URL's last path segment, and a file already there is
                // overwritten.
                var path = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath));
                File.WriteAllBytes(path, data);
                return path;
            }, Lang.T("بسته نصب دریافت نشد.", "The setup package could not be downloaded."), SetupErrorKind.Download);

        /// <summary>
        /// Tries each URL in order and returns the first result that pass produces without
        /// throwing, so a bad hash moves on to the next mirror. An empty list, or all failures,
        /// throws with the last failure's detail, which is null if nothing was tried.
        /// </summary>
        private static T FirstThatPasses<T>(IList<string> urls, Func<byte[], string, T> pass, string message, SetupErrorKind kind)
        {
            string last = null;
            foreach (var url in urls)
            {
                try
                {
                    return pass(new WebClient().DownloadData(url), url);
                }
                catch (Exception e)
                {
                    last = url + ": " + e.Message;
                }
            }
            throw new SetupException(message, kind, last);
        }

        private static string Unreachable => Lang.T("به سرور نصب دسترسی نیست.", "Cannot reach the setup server.");

        private static T Read<T>(byte[] json) => (T)new DataContractJsonSerializer(typeof(T)).ReadObject(new MemoryStream(json));
    }
}
