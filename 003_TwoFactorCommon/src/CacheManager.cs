/*
 * Caches license-validity flags for one hour in a versioned JSON file. Current loads one instance
 * per process the first time it is read and then keeps it, so later changes to the file don't
 * reach that instance. Load takes a named mutex shared with other processes and reads the file.
 * When the data is missing, of another version or expired, Load refreshes the license, stores
 * fresh flags with an expiry one hour ahead and writes them back. The getters read only the
 * in-memory dictionary.
 */
using log4net;
using Newtonsoft.Json;
using OneLicense;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace TwoFactor.Common
{
	internal class CacheManager
	{
		private const int Version = 2;

		private static readonly ILog log = LogManager.GetLogger("CacheManager");

		private Dictionary<string, object> data = new Dictionary<string, object>();

		private static readonly string filePath = Path.Combine(Product.TwoFactorSettingsPath, "cache.db");

		private static readonly TimeSpan period = TimeSpan.FromHours(1.0);

		private static CacheManager _current = null;

		private const string MutexName = "RDP Cache Controller";

		public static CacheManager Current
		{
			get
			{
				if (_current == null)
				{
					_current = Load();
				}
				return _current;
			}
		}

		private CacheManager()
		{
		}

		internal DateTime GetDateTimeValue(string key)
		{
			if (data == null || !data.ContainsKey(key))
			{
				return DateTime.MinValue;
			}
			return Convert.ToDateTime(data[key]);
		}

		/// <summary>
		/// A missing key gives false, so an empty or unreadable cache reads as an invalid license.
		/// </summary>
		internal bool GetBooleanValue(string key)
		{
			if (data == null || !data.ContainsKey(key))
			{
				return false;
			}
			return Convert.ToBoolean(data[key]);
		}

		/// <summary>
		/// Compares against local time, to match the DateTime.Now-based expiry that Load stores. A
		/// dictionary without the key, as after a failed or version-mismatched read, counts as
		/// expired.
		/// </summary>
		private bool HasExpired()
		{
			if (data == null || !data.ContainsKey(CachedDataKey.ExpirationDate))
			{
				log.Debug((object)"Failed to validate cache integrity: cached data is null or missing");
				return true;
			}
			DateTime dateTime = Convert.ToDateTime(data[CachedDataKey.ExpirationDate]);
			log.Debug((object)("Checking expiration date: " + dateTime.ToString("o")));
			if (dateTime < DateTime.Now)
			{
				log.Debug((object)"Failed to validate cache integrity: data has reached expiration date");
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes cache.db under the web root's cgi-bin folder and swallows any exception.
		/// </summary>
		internal static void Delete()
		{
			log.Debug((object)"Deleting cache...");
			try
			{
				File.Delete(Path.Combine(Product.WebRootPath, "cgi-bin\\cache.db"));
			}
			catch
			{
			}
		}

		private static CacheManager Load()
		{
			log.Debug((object)"Loading cache...");
			CacheManager cacheManager = new CacheManager();
			using (Mutex mutex = new Mutex(initiallyOwned: false, "RDP Cache Controller"))
			{
				// Waits up to 30 seconds. On a timeout, data stays the empty dictionary, so the
				// getters return false and DateTime.MinValue. On an exception, data keeps whatever
				// had been set.
				if (mutex.WaitOne(TimeSpan.FromSeconds(30.0), exitContext: false))
				{
					try
					{
						cacheManager.data = Read();
						if (cacheManager.HasExpired())
						{
							log.Debug((object)"Resetting cached data...");
							UnifiedLicense.Refresh("TwoFA", refreshAllProducts: false);
							// Keys read from an expired file stay in the dictionary and are
							// overwritten here. IsRemoteWorkLicenseValid is replaced only when
							// Product.IsRemoteWork() is true, and otherwise any earlier value is
							// kept.
							cacheManager.data[CachedDataKey.IsLicenseValid] = UnifiedLicense.Current.GetLicenseIsCurrentlyValid();
							// For example, a refresh at 09:15 local time stores 10:15, and
							// HasExpired reports expiry once local time passes 10:15.
							cacheManager.data[CachedDataKey.ExpirationDate] = DateTime.Now.Add(period);
							if (Product.IsRemoteWork())
							{
								cacheManager.data[CachedDataKey.IsRemoteWorkLicenseValid] = UnifiedLicense.Current.GetLicenseIsCurrentlyValid("RWork");
							}
							Write(cacheManager.data);
						}
					}
					catch (Exception ex)
					{
						log.Error((object)"An error occurred while retrieving cached data", ex);
					}
					finally
					{
						mutex.ReleaseMutex();
					}
				}
				else
				{
					log.Error((object)"Failed to acquire exclusive access to the cached data");
				}
			}
			log.Debug((object)("Cached value ExpirationDate: " + cacheManager.GetDateTimeValue(CachedDataKey.ExpirationDate).ToString("o")));
			log.Debug((object)("Cached value IsLicenseValid: " + cacheManager.GetBooleanValue(CachedDataKey.IsLicenseValid).ToString()));
			log.Debug((object)("Cached value IsRemoteWorkLicenseValid: " + cacheManager.GetBooleanValue(CachedDataKey.IsRemoteWorkLicenseValid).ToString()));
			return cacheManager;
		}

		/// <summary>
		/// The first line holds the format version "2", which Read must match, and the JSON fills
		/// the rest of the file.
		/// </summary>
		private static void Write(Dictionary<string, object> data)
		{
			try
			{
				using (StreamWriter writer = new StreamWriter(new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None), Encoding.UTF8))
				{
					writer.WriteLine(2);
					writer.Write(JsonConvert.SerializeObject(data));
				}
			}
			catch (Exception ex)
			{
				log.Error((object)"An error occured while serializing cached data", ex);
			}
		}

		private static Dictionary<string, object> Read()
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			try
			{
				if (File.Exists(filePath))
				{
					using (StreamReader reader = new StreamReader(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None), Encoding.UTF8))
					{
						// A file whose first line differs is ignored, and the empty result makes
						// Load treat the cache as expired.
						if (reader.ReadLine() == "2")
						{
							result = JsonConvert.DeserializeObject<Dictionary<string, object>>(reader.ReadToEnd()) ?? new Dictionary<string, object>();
						}
					}
				}
			}
			catch (Exception ex)
			{
				log.Error((object)"An error occured while deserializing cached data", ex);
			}
			return result;
		}
	}
}
