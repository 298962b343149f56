using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Playground.App
{
	/// <summary>
	/// CMS content packages. A package is a zip archive of assets served at
	/// https://{ServerIP}:443/cms/{gameid}/{stageid}/{package}; its ETag tells whether the copy kept under
	/// {BasePath}/cms is current. Assets are read from the kept copy.
	/// </summary>
	public static class Assets
	{
		private static readonly HashSet<string> sLoaded = new HashSet<string>();

		public static bool isInited { get; private set; }

		private static string Dir { get { return Path.Combine(Manager.BasePath, "cms"); } }

		private static string PackagePath(string pack) { return Path.Combine(Dir, pack + ".zip"); }

		public static void Init(ReqDel del)
		{
			Directory.CreateDirectory(Dir);
			sLoaded.Clear();
			isInited = true;
			del(Error.NONE);
		}

		/// <summary>
		/// Brings the kept copy of the package up to date; when the server cannot be asked, a kept copy is used.
		/// </summary>
		public static void Load(string pack, ReqDel onBundleLoaded)
		{
			string host = "https://" + Manager.ServerIP;
			string uri = "/cms/" + Manager.GameID.ToLower() + "/" + Manager.StageID.ToLower() + "/" + pack;
			string path = PackagePath(pack);
			string etagPath = path + ".etag";
			Transport.Http.Info(host, 443, uri, pack, delegate(Dictionary<string, string> info, Error err) {
				if (err != Error.NONE) {
					if (File.Exists(path))
						err = Error.NONE;
					Loaded(pack, err, onBundleLoaded);
					return;
				}
				string etag = info["etag"] ?? string.Empty;
				if (File.Exists(path) && File.Exists(etagPath) && File.ReadAllText(etagPath) == etag && etag.Length > 0) {
					Loaded(pack, Error.NONE, onBundleLoaded);
					return;
				}
				Transport.Http.Download(host, 443, uri, path, delegate(Dictionary<string, string> i, Error errDownload) {
					if (errDownload == Error.NONE)
						File.WriteAllText(etagPath, etag);
					Loaded(pack, errDownload, onBundleLoaded);
				});
			});
		}

		/// <summary>
		/// Loads the package first unless it was loaded in this session.
		/// </summary>
		public static void Load(string pack, string asset, Action<Stream, Error> onAssetLoaded)
		{
			if (sLoaded.Contains(pack)) {
				Stream s = LoadStreamRaw(pack, asset);
				onAssetLoaded(s, s != null ? Error.NONE : Error.NET_FILE_INVALID);
				return;
			}
			Load(pack, delegate(Error err) {
				if (err != Error.NONE)
					onAssetLoaded(null, err);
				else
					Load(pack, asset, onAssetLoaded);
			});
		}

		/// <summary>
		/// The asset from the kept copy, or null. An asset is found by its name with or without extension.
		/// </summary>
		public static Stream LoadStreamRaw(string pack, string asset)
		{
			byte[] b = LoadBytesRaw(pack, asset, false);
			return b != null ? new MemoryStream(b) : null;
		}

		/// <summary>
		/// The asset's bytes, or null when missing; a missing required asset throws FileNotFoundException.
		/// </summary>
		public static byte[] LoadBytesRaw(string pack, string asset, bool required)
		{
			string path = PackagePath(pack);
			if (File.Exists(path)) {
				using (ZipArchive zip = ZipFile.OpenRead(path)) {
					foreach (ZipArchiveEntry e in zip.Entries) {
						if (e.FullName == asset || Path.GetFileNameWithoutExtension(e.FullName) == asset) {
							using (Stream s = e.Open()) {
								MemoryStream ms = new MemoryStream();
								s.CopyTo(ms);
								return ms.ToArray();
							}
						}
					}
				}
			}
			if (required)
				throw new FileNotFoundException(pack + "/" + asset);
			return null;
		}

		private static void Loaded(string pack, Error err, ReqDel del)
		{
			if (err == Error.NONE)
				sLoaded.Add(pack);
			del(err);
		}
	}
}
