/*
 * Remembers authorization codes until they expire, in a JSON file shared by every process that
 * takes the same named mutex. Add reads the file and drops entries past their UTC expiry through
 * Read and Clean. It then either rejects a code that is already present or stores the new one and
 * writes the pruned set back through Persist. A recorded code is refused unless the call sets
 * fromAPSC, which accepts it while its recorded expiry lies ahead.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace TwoFactor.Common
{
	[Serializable]
	public class AuthorizationCodeCache
	{
		[NonSerialized]
		private static readonly string filePath = Path.Combine(Product.TwoFactorSettingsPath, "cache-codes.db");

		[NonSerialized]
		private static readonly ILog log = LogManager.GetLogger("AuthorizationCode");

		[NonSerialized]
		private const string MutexName = "RDP Cache Codes Controller";

		public string Code { get; set; }

		public DateTime Expires { get; set; }

		/// <summary>
		/// Validity is counted in minutes from now in UTC, so validity 5 at 10:00 UTC gives an
		/// Expires of 10:05 UTC.
		/// </summary>
		public AuthorizationCodeCache(string code, int validity)
		{
			Code = code;
			Expires = DateTime.UtcNow.AddMinutes(validity);
		}

		/// <summary>
		/// Returns false when the mutex isn't taken within two seconds or when an exception is
		/// thrown. For a repeated code with fromAPSC, the first expiry is kept and the new instance
		/// is not stored. Persist only logs a failed write, so true can come back even though the
		/// file was not updated.
		/// </summary>
		public static bool Add(AuthorizationCodeCache code, bool fromAPSC = false)
		{
			using (Mutex mutex = new Mutex(initiallyOwned: false, MutexName))
			{
				if (mutex.WaitOne(TimeSpan.FromSeconds(2.0), exitContext: false))
				{
					try
					{
						Dictionary<string, AuthorizationCodeCache> dictionary = Read();
						if (dictionary.ContainsKey(code.Code))
						{
							log.Debug("Code " + code.Code + " already exists in cache");
							if (!fromAPSC)
							{
								log.Debug("Code is invalid because it has already been used.");
								return false;
							}
							if (dictionary[code.Code].Expires <= DateTime.UtcNow)
							{
								log.Debug("Code is invalid because it has expired at: " + dictionary[code.Code].Expires.ToString("o"));
								return false;
							}
							log.Debug("Code is still valid until: " + dictionary[code.Code].Expires.ToString("o"));
							return true;
						}
						log.Debug("Code " + code.Code + " added to cache with expiration date: " + code.Expires.ToString("o"));
						dictionary[code.Code] = code;
						Persist(dictionary);
						return true;
					}
					catch (Exception ex)
					{
						log.Error("An error occurred while adding code: " + code.Code, ex);
					}
					finally
					{
						mutex.ReleaseMutex();
					}
				}
			}
			return false;
		}

		private static void Persist(Dictionary<string, AuthorizationCodeCache> codes)
		{
			try
			{
				// FileMode.Create truncates the file, so the whole dictionary replaces the earlier
				// contents.
				using (StreamWriter writer = new StreamWriter(new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None), Encoding.UTF8))
				{
					writer.Write(JsonConvert.SerializeObject(codes));
				}
			}
			catch (Exception ex)
			{
				log.Error("An error occurred while persisting data", ex);
			}
		}

		/// <summary>
		/// A missing or unreadable file gives an empty dictionary, and Clean handles a null
		/// deserialization result.
		/// </summary>
		private static Dictionary<string, AuthorizationCodeCache> Read()
		{
			Dictionary<string, AuthorizationCodeCache> dictionary = new Dictionary<string, AuthorizationCodeCache>();
			try
			{
				if (File.Exists(filePath))
				{
					using (StreamReader reader = new StreamReader(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None), Encoding.UTF8))
					{
						dictionary = JsonConvert.DeserializeObject<Dictionary<string, AuthorizationCodeCache>>(reader.ReadToEnd());
					}
				}
			}
			catch (Exception ex)
			{
				log.Error("An error occurred while reading data", ex);
			}
			return Clean(dictionary);
		}

		/// <summary>
		/// Keeps only entries whose Expires is later than the current UTC time. If an error is
		/// thrown partway through, the entries copied so far are returned.
		/// </summary>
		private static Dictionary<string, AuthorizationCodeCache> Clean(Dictionary<string, AuthorizationCodeCache> codes)
		{
			Dictionary<string, AuthorizationCodeCache> dictionary = new Dictionary<string, AuthorizationCodeCache>();
			try
			{
				if (codes != null)
				{
					foreach (KeyValuePair<string, AuthorizationCodeCache> code in codes)
					{
						if (code.Value.Expires > DateTime.UtcNow)
						{
							dictionary.Add(code.Key, code.Value);
						}
					}
				}
			}
			catch (Exception ex)
			{
				log.Error("An error occurred while cleaning data", ex);
			}
			return dictionary;
		}
	}
}
