/*
 * Reads and writes the Role value in the Global section and the Server1 value in the Controllers
 * section of controllers.ini in the install folder. Each instance parses the file once, merged
 * over an empty default. Its getters return an empty string when the section or key is missing.
 * The static setters build a fresh instance so each write starts from the file's current contents,
 * then change one value and rewrite the whole file. A lock orders these writes only among threads
 * of this process.
 */
using IniParser;
using IniParser.Model;
using log4net;
using System;
using System.IO;
using System.Text;

namespace TwoFactor.Common
{
	internal class ControllersSettingsRole
	{
		internal const string Application = "Application";

		internal const string Authentication = "Authentication";
	}

	internal class ControllersSettingsSection
	{
		internal const string Global = "Global";

		internal const string Controllers = "Controllers";
	}

	internal class ControllersSettingsKey
	{
		internal const string Role = "Role";

		internal const string Server1 = "Server1";
	}

	internal class ControllersSettings
	{
		private const string SettingsFileName = "controllers.ini";

		private static readonly ILog log;

		private static readonly object lockWrite;

		private static string FilePath;

		private FileIniDataParser parser;

		private IniData values;

		static ControllersSettings()
		{
			log = LogManager.GetLogger("ControllerSettings");
			lockWrite = new object();
			FilePath = Path.Combine(Product.InstallPath, SettingsFileName);
		}

		/// <summary>
		/// A read or parse error here reaches the caller. Inside SetRole and SetController, it is
		/// caught and logged instead.
		/// </summary>
		internal ControllersSettings()
		{
			parser = new FileIniDataParser();
			values = GetDefaultData();
			if (File.Exists(FilePath))
			{
				IniData iniData = parser.ReadFile(FilePath, Encoding.UTF8);
				values.Merge(iniData);
			}
		}

		internal string GetRole()
		{
			string result = "";
			try
			{
				if (values.Sections.ContainsSection("Global") && values.Sections["Global"].ContainsKey("Role"))
				{
					result = values.Sections["Global"]["Role"];
				}
			}
			catch (Exception ex)
			{
				log.Error("An error occured while getting role");
				log.Error(ex);
			}
			return result;
		}

		/// <summary>
		/// Other sections and keys read from the file are written back with their values alongside
		/// the new role.
		/// </summary>
		internal static void SetRole(string role)
		{
			try
			{
				lock (lockWrite)
				{
					ControllersSettings controllersSettings = new ControllersSettings();
					controllersSettings.values["Global"]["Role"] = role;
					controllersSettings.parser.WriteFile(FilePath, controllersSettings.values, Encoding.UTF8);
				}
			}
			catch (Exception ex)
			{
				log.Error("An error occured while setting role");
				log.Error(ex);
			}
		}

		internal string GetController()
		{
			string result = "";
			try
			{
				if (values.Sections.ContainsSection("Controllers") && values.Sections["Controllers"].ContainsKey("Server1"))
				{
					result = values.Sections["Controllers"]["Server1"];
				}
			}
			catch (Exception ex)
			{
				log.Error("An error occured while getting controller");
				log.Error(ex);
			}
			return result;
		}

		internal static void SetController(string controller)
		{
			try
			{
				lock (lockWrite)
				{
					ControllersSettings controllersSettings = new ControllersSettings();
					controllersSettings.values["Controllers"]["Server1"] = controller;
					controllersSettings.parser.WriteFile(FilePath, controllersSettings.values, Encoding.UTF8);
				}
			}
			catch (Exception ex)
			{
				log.Error("An error occured while setting controller URL");
				log.Error(ex);
			}
		}

		/// <summary>
		/// Returns empty data, so merging the file over it yields just the file's values.
		/// </summary>
		private static IniData GetDefaultData()
		{
			return new IniData();
		}
	}
}
