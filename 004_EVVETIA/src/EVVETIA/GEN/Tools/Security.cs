using System;
using System.Configuration;

namespace EVVETIA.GEN.Tools
{
    public static class Security
    {
        #region Methods

        /// <summary>
        /// 连接字符 加密/解密
        /// Encrypts or decrypts the "connectionStrings" section
        /// of an App.exe.Config or Web.config file
        /// </summary>
        public static  void ToggleConnectionStringProtection(string pathName,
            bool protect, bool web)
        {
            try
            {
                ToggleConfigurationSectionProtection(pathName,
                    "connectionStrings", protect, web);
            }
            catch (Exception ex)
            {
                throw ex; // re-throw the exception
            }
        }

        /// <summary>
        /// App之外设置加密或解密 Encrypts or decrypts the "appSettings" section
        /// of an App.exe.Config or Web.config file
        /// </summary>
        /// <param name="pathName">The path and filename of the config file
        /// which contains the section to encrypt or decrypt</param>
        /// <param name="protect">True if the section is to be encrypted,
        /// false if it is to be decrypted</param>
        /// <param name="web">True if the config file is a web.config,
        /// false if it is an App.exe.config file</param>
        public static  void ToggleAppSettingsSectionProtection(string pathName,
            bool protect, bool web)
        {
            try
            {
                ToggleConfigurationSectionProtection(pathName,
                    "appSettings", protect, web);
            }
            catch (Exception ex)
            {
                throw ex; // re-throw the exception
            }
        }

        /// <summary>
        /// 指定配置文件,判断连接字符串是否已经加密 Checks to see if the config file contains encrypted
        /// connectionStrings or appSettings sections
        /// </summary>
        /// <param name="pathName">The path and filename of the config file to check</param>
        /// <param name="web">True if the config file is a web.config,
        /// false if it is an App.exe.config file</param>
        /// <returns>True if the connectionStrings or appSettings sections are
        /// currently encrypted</returns>
        public static  bool IsConfigFileProtected(string pathName, bool web)
        {

            Configuration config = null;
            ConfigurationSection configSection = null;
            ConfigurationSection configSectionA = null;

            try
            {

                // Open the desired config file.
                config = OpenConfigFile(pathName, web);

                if (null != config)
                {

                    // Get the connectionStrings section.
                    configSection = config.GetSection("connectionStrings");

                    // Get the appSettings section.
                    configSectionA = config.GetSection("appSettings");

                    if ((null != configSection) && (null != configSectionA))
                    {

                        // Check to see if either the connectionStrings section or appSettings
                        // section is protected.
                        return ((configSection.SectionInformation.IsProtected)
                                || (configSectionA.SectionInformation.IsProtected));

                    }

                    else
                        // Failed to get the correct section.
                        return false;

                }

                else
                {

                    // Failure - throw an exception.
                    Exception ex = new Exception("Cannot find Configuration file: "
                                                 + pathName);
                    throw ex;
                }

            }

            catch (Exception ex)
            {

                throw ex; // re-throw the exception

            }

        }

        /// <summary>
        /// 具体加密/解密连接字符串Implements the "toggling" of the encryption state of a configuration
        /// file section
        /// </summary>
        /// <param name="pathName">The fully-qualified physical path and file name of the
        /// configuration file (App.exe.config or Web.config) that contains the
        /// section to encrypt or decrypt</param>
        /// <param name="configSection">The name of the section
        /// within the configuration file to encrypt or decrypt</param>
        /// <param name="protect">True if the section is to be encrypted,
        /// false if it is to be decrypted</param>
        /// <param name="web">True if the config file is a web.config,
        /// false if it is an App.exe.config file</param>
        private static  void ToggleConfigurationSectionProtection(string pathName,
            string configSection, bool protect, bool web)
        {

            Configuration config = null;
            ConfigurationSection oSection = null;

            try
            {

                // Open the desired config file.
                config = OpenConfigFile(pathName, web);

                if (null != config)
                {

                    bool bModified = false;

                    // Get the section to unencrypt.
                    oSection = config.GetSection(configSection);

                    // Toggle its encryption state.
                    bModified = ToggleSectionProtection(oSection, protect);

                    if (bModified)
                    {
                        // Indicate that the section should be saved during config.Save() call.
                        oSection.SectionInformation.ForceSave = true;

                        // Save the configuration file (in full under Mono, whose Save ignores ForceSave and drops the section).
                        config.Save(Type.GetType("Mono.Runtime") != null ? ConfigurationSaveMode.Full : ConfigurationSaveMode.Modified);
                    }

                }
                else
                {

                    // Failure - throw an exception.
                    Exception ex = new Exception("Cannot find configuration file: "
                                                 + pathName);
                    throw ex;
                }

            }

            catch (Exception ex)
            {

                throw ex; // re-throw the exception

            }

        }

        /// <summary>
        /// 找到程序配置文件 Opens either the App.exe.config or Web.config file and returns a reference
        /// to the Configuration object that represents it
        /// </summary>
        /// <param name="pathName">The fully-qualified physical path and file name
        /// of the configuration file to be returned</param>
        /// <param name="web">True if the config file is a web.config,
        /// false if it is an App.exe.config file</param>
        /// <returns>A Configuration object reference</returns>
        private static  Configuration OpenConfigFile(string pathName, bool web)
        {

            Configuration config = null;

            try
            {

                if (!web)
                {
                    if (string.IsNullOrEmpty(pathName))
                        pathName = System.Windows.Forms.Application.ExecutablePath;
                    // Get a Configuration object that represents the current App.exe.config file.
                    config = ConfigurationManager.OpenExeConfiguration(pathName);
                }
                else
                {

                    if (string.IsNullOrEmpty(pathName))
                        // Get a Configuration object that represents the current Web.config file.
                        config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("~");
                    else
                        // Get a Configuration object that represents the current Web.config file.
                        config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(pathName);

                }

            }

            catch (Exception ex)
            {

                throw ex;

            }

            return config;

        }

        /// <summary>
        /// Toggles the current protection state of a configuration file section.
        /// If the section is currently encrypted, it will be decrypted - if it is
        /// currently not encrypted, it will be encrypted
        /// </summary>
        /// <param name="oSection">The Configuration Section to toggle</param>
        /// <returns>True if the section was modified,
        /// false if its protection state was left unchanged</returns>
        private static bool ToggleSectionProtection(ConfigurationSection oSection, bool protect)
        {

            string myProvider = "DataProtectionConfigurationProvider";
            bool bModified = false;

            try
            {

                // Check to see if the section exists.
                if (null != oSection)
                {

                    // Check to see if the section is locked.
                    if (!(oSection.ElementInformation.IsLocked)
                        && !oSection.SectionInformation.IsLocked)
                    {

                        if (protect)
                        {
                            // Check to see if the section is encrypted,
                            // and if not, protect it.
                            if (!oSection.SectionInformation.IsProtected)
                            {
                                bModified = true;

                                oSection.SectionInformation.ProtectSection(myProvider);
                            }
                        }
                        else
                        {
                            // If it is encrypted, decrypt the section.
                            if (oSection.SectionInformation.IsProtected)
                            {
                                bModified = true;
                                oSection.SectionInformation.UnprotectSection();
                            }

                        }

                    }

                }

                else
                    // Failed to get the section.
                    return false;

            }

            catch (Exception ex)
            {

                throw ex; // re-throw the exception

            }

            return bModified;

        }
        #endregion
    }
}
