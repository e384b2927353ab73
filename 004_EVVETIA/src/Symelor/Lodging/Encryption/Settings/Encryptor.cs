using System;
using System.Linq;
using System.Configuration;
using System.Reflection;
using System.Xml;
using System.Security.Cryptography;
using System.IO;

namespace Symelor.Lodging.Encryption.Settings
{
	/// <summary>
	/// 일반 설정 파일의 설정을 암호화 한다.
	/// </summary>
	public class Encryptor
	{
		#region Fields

		private const string DPAPI_PROTECTION_PROVIDER_NAME = "RenraRaAuthDPAPIProvider";
		// Entropy is a random value that adds security to encrypted data.
		private static byte[] s_aditionalEntropy;

		#endregion

		#region Methods

		/// <summary>
		/// get configuration appsetting section value
		/// </summary>
		/// <param name="sectionName">섹션이름</param>
		/// <param name="configFilePath">설정파일</param>
		/// <param name="strKey">appSetting 값</param>
		/// <returns></returns>
		public static string GetConfigurationSectionValue(string sectionName, string configFilePath, string strKey)
		{
			Configuration config = null;
			ConfigurationSection configSection = null;
			string strValue = null;
			try
			{
				//http://msdn.microsoft.com/en-us/library/system.configuration.configurationmanager.openmappedexeconfiguration(v=vs.110).aspx
				ExeConfigurationFileMap configFilemap = new ExeConfigurationFileMap();
				configFilemap.ExeConfigFilename = configFilePath;
				config = ConfigurationManager.OpenMappedExeConfiguration(configFilemap, ConfigurationUserLevel.None);
				configSection = config.GetSection(sectionName);
				if (configSection != null)
				{
					if (((AppSettingsSection)configSection).Settings.Count > 0)
					{
						KeyValueConfigurationElement ele = ((AppSettingsSection)configSection).Settings[strKey];
						if (ele != null) strValue = ele.Value;
					}
				}
				return strValue;
			}
			catch (Exception exp)
			{
				throw new ApplicationException(string.Format(
					"Error encountered while Getting ConfigurationSectionValue the section ({0})" +
					"in the configuration file ({1}).",
					sectionName, configFilePath), exp);
			}
		}

		/// <summary>
		/// DPAPI를 이용해 암호화함.(같은 계정 같은 장치에서만 복호화 가능)
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static byte[] Protect(byte[] data)
		{
			try
			{
				return ProtectedData.Protect(data, s_aditionalEntropy,
					DataProtectionScope.LocalMachine);//we want also the unencrypted data to be readable by all users so that it can be encrypted
			}
			catch (CryptographicException e)
			{
				Console.WriteLine("Data was not encrypted. An error occurred.");
				Console.WriteLine(e.ToString());
				throw;
			}
		}

		/// <summary>
		/// DPAPI를 이용해 복호화함.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static byte[] Unprotect(byte[] data)
		{
			try
			{
				//Decrypt the data using DataProtectionScope.
				return ProtectedData.Unprotect(data, s_aditionalEntropy,
					DataProtectionScope.LocalMachine);
			}
			catch (CryptographicException e)
			{
				Console.WriteLine(
					"Data was not decrypted. An error occurred.");
				Console.WriteLine(e.ToString());
				return null;
			}
		}

		/// <summary>
		/// Get Configuration Section 
		/// </summary>
		/// <param name="configFilePath"></param>
		/// <param name="throwExpIfProtected">A value indicate to throw exception if its protected</param>
		/// <returns></returns>
		private static Configuration GetConfigurationAppSettingsSection(string configFilePath, bool throwExpIfProtected = true)
		{
			Configuration config = null;
			string sExt = Path.GetExtension(configFilePath);
			if (string.Compare(sExt, ".Config", true) != 0)
				throw new ApplicationException(string.Format("File {0} is not Config file.", configFilePath));

			try
			{
				//http://msdn.microsoft.com/en-us/library/system.configuration.configurationmanager.openmappedexeconfiguration(v=vs.110).aspx
				ExeConfigurationFileMap configFilemap = new ExeConfigurationFileMap();
				configFilemap.ExeConfigFilename = configFilePath;
				config = ConfigurationManager.OpenMappedExeConfiguration(configFilemap, ConfigurationUserLevel.None);
				AppSettingsSection section = config.AppSettings;
				int size = section.Settings.Count;
				return config;
			}
			catch (Exception exp)
			{
				throw new ApplicationException(string.Format(
					"Error encountered while loading the section ({0})" +
					"in the configuration file ({1}).",
					"AppSettings", configFilePath), exp);
			}
		}

		/// <summary>
		/// Get Configuration 
		/// </summary>
		/// <param name="sectionName"></param>
		/// <param name="configFilePath"></param>
		/// <param name="throwExpIfProtected">A value indicate to throw exception if its protected</param>
		/// <returns></returns>
		private static Configuration GetConfigurationWithEncryptedSection(string sectionName, string configFilePath, bool throwExpIfProtected = true)
		{
			Configuration config = null;
			ConfigurationSection configSection = null;
			string sExt = Path.GetExtension(configFilePath);
			if (string.Compare(sExt, ".Config", true) != 0)
				throw new ApplicationException(string.Format("File {0} is not Config file.", configFilePath));

			try
			{
				//http://msdn.microsoft.com/en-us/library/system.configuration.configurationmanager.openmappedexeconfiguration(v=vs.110).aspx
				ExeConfigurationFileMap configFilemap = new ExeConfigurationFileMap();
				configFilemap.ExeConfigFilename = configFilePath;
				config = ConfigurationManager.OpenMappedExeConfiguration(configFilemap, ConfigurationUserLevel.None);
				configSection = config.GetSection(sectionName);
			}
			catch (Exception exp)
			{
				throw new ApplicationException(string.Format(
					"Error encountered while loading the section ({0})" +
					"in the configuration file ({1}).",
					sectionName, configFilePath), exp);
			}
				
			if (configSection == null)
				throw new ApplicationException(string.Format("Section ({0}) was not found in the configuration file ({1}).", sectionName, configFilePath));

			//if already encrypted, no need to do anything
			if (configSection.SectionInformation.IsProtected)
			{
				if (throwExpIfProtected)
					throw new ApplicationException(string.Format("{0} is already encrypted.", sectionName));
				return config;
			}

			try
			{
                int count = config.AppSettings.Settings.Count;

                #region ProtectSection
                //DPAPI 방식
				configSection.SectionInformation.ProtectSection(DPAPI_PROTECTION_PROVIDER_NAME);
                configSection.SectionInformation.ForceSave = true;
				return config;
                #endregion
            }
			catch (Exception exp)
			{
				throw new ApplicationException("Error encountered while encrypting the settings", exp);
			}
		}

		/// <summary>
		/// Encrypt and save the settings section 
		/// </summary>
		/// <param name="sectionName">Name of the section</param>
		/// <param name="configFilePath">Full config file to encrypt from</param>
		public static void EncryptAndSaveSettingsSection(string sectionName, string configFilePath)
		{
			string sExt = Path.GetExtension(configFilePath);
			if (string.Compare(sExt, ".Config", true) != 0)
				throw new ApplicationException(string.Format("File {0} is not Config file.", configFilePath));

			Configuration config = GetConfigurationWithEncryptedSection(sectionName, configFilePath, false);
			try
			{
				config.Save(ConfigurationSaveMode.Full);
				ConfigurationManager.RefreshSection(sectionName);
				ResetConfigMechanism();
			}
			catch (Exception exp)
			{
				throw new ApplicationException("Error encountered while saving the encrypted settings", exp);
			}
		}

		/// <summary>
		/// To force Configuration Manager to read the save file. 
		/// </summary>
		/// <see cref="http://stackoverflow.com/questions/3313494/chnaging-config-file-at-runtime"/>
		private static void ResetConfigMechanism()
		{
			if (Type.GetType("Mono.Runtime") != null)
				return; // Mono has none of these fields; its cached settings hold the same (plain) values
			typeof(ConfigurationManager).GetField("s_initState",
									 BindingFlags.NonPublic |
									 BindingFlags.Static)
								 .SetValue(null, 0);

			typeof(ConfigurationManager).GetField("s_configSystem",
									 BindingFlags.NonPublic |
									 BindingFlags.Static)
								 .SetValue(null, null);

			typeof(ConfigurationManager).Assembly.GetTypes()
						  .Where(x => x.FullName ==
							  "System.Configuration.ClientConfigPaths")
						  .First()
						  .GetField("s_current", BindingFlags.NonPublic |
										  BindingFlags.Static)
						  .SetValue(null, null);
		}

		/// <summary>
		/// Encrypt and get the settings section 
		/// </summary>
		/// <remarks>Note that this function won't Save the file, rather use temp config to save to get section then delete it.</remarks>
		/// <param name="sectionName">Name of the section</param>
		/// <param name="configFilePath">Full config file path to encrypt from</param>
		public static string EncryptAndGetSettingsSection(string sectionName, string configFilePath)
		{
			string outXML = "";
			string sExt = Path.GetExtension(configFilePath);
			if (string.Compare(sExt, ".Config", true) != 0)
				throw new ApplicationException(string.Format("File {0} is not Config file.", configFilePath));

			Configuration config = GetConfigurationWithEncryptedSection(sectionName, configFilePath, false);
			string outFile = configFilePath.Replace(Path.GetFileName(configFilePath), "temp.config");
			config.SaveAs(outFile, Type.GetType("Mono.Runtime") != null ? ConfigurationSaveMode.Full : ConfigurationSaveMode.Modified); // Mono ignores ForceSave, would leave the section out

			XmlDocument doc = new XmlDocument();
			doc.Load(outFile);
			XmlNode node = doc.SelectSingleNode(string.Format("descendant::{0}",sectionName));
			outXML = node.OuterXml;
			File.Delete(outFile);
			return outXML;
		}
		#endregion
	}
}
