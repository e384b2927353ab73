/*
 * Encrypts or decrypts the appSettings and connectionStrings sections of a web.config or an
 * executable's .config file in place, and reports whether either section is encrypted. Every
 * public entry point opens the file through OpenConfigFile, which chooses the web or desktop
 * loader and supplies a default location for an empty path. The two toggle methods differ only in
 * the section name they pass to ToggleConfigurationSectionProtection. That method asks
 * ToggleSectionProtection to change the state and saves the file only when a change was made. All
 * exceptions are rethrown to the caller.
 */
using System;
using System.Configuration;
using System.Web.Configuration;

namespace EVVETIA.GEN.Server.Tools
{
    /// <summary>
    /// This class alters the <appSettings> and <connectionStrings> 
    /// elements of a configuration file to protect or remove protection
    /// using a datas protection provider.
    /// </summary>
    public static class Security
    {
        /// <summary>
        /// The function checks the state of a configuration file.
        /// </summary>
        public static bool IsConfigFileProtected(string pathName, bool web)
        {
            ConfigurationSection oConSect;
            ConfigurationSection oAppSect;
            Configuration oConfig;

            try
            {
                oConfig = OpenConfigFile(pathName, web);
                if (oConfig == null)
                {
                    throw new Exception("Cannot find Configuration file: " + pathName);
                }

                // Get the connectionstring section.
                oConSect = oConfig.GetSection("connectionStrings");

                // Get the Appsettings section.
                oAppSect = oConfig.GetSection("appSettings");

                // A missing section makes the method return false, even if the other section is
                // protected.
                if (oConSect == null || oAppSect == null)
                {
                    return false;
                }
                // True when at least one of the two sections is encrypted, so a file with only
                // connectionStrings protected already reports true.
                return (oConSect.SectionInformation.IsProtected || oAppSect.SectionInformation.IsProtected);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The private OpenConfigFile function opens the specified configuration file.
        /// </summary>
        private static Configuration OpenConfigFile(string pathName, bool web)
        {
            Configuration oConfig = null;

            try
            {
                if (web)
                {
                    // Specify a path to a configuration file. 
                    if (!string.IsNullOrEmpty(pathName))
                    {
                        oConfig = WebConfigurationManager.OpenWebConfiguration(pathName);
                    }
                    else
                    {
                        // With no path given, "~" opens the configuration at the web application
                        // root.
                        oConfig = WebConfigurationManager.OpenWebConfiguration("~");
                    }
                }
                else
                {
                    // Map to the directory and
                    // open a configuration file as an
                    // executable and retrieve
                    // application settings and connection strings.
                    if (string.IsNullOrEmpty(pathName))
                    {
                        // Desktop mode defaults to the running program's executable;
                        // OpenExeConfiguration then opens that path with .config appended, so
                        // App.exe leads to App.exe.config.
                        pathName = System.Windows.Forms.Application.ExecutablePath;
                    }

                    // Open the configuration file as an executable file type.
                    oConfig = ConfigurationManager.OpenExeConfiguration(pathName);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Return the configuration file.
            return oConfig;
        }

        /// <summary>
        /// Protects or unprotects the appSettings section.
        /// </summary>
        public static void ToggleAppSettingsSectionProtection(string pathName, bool protect, bool web)
        {
            try
            {
                // Protect or unprotect configuration section based on the
                // setting of the "protect" boolean paramter.
                ToggleConfigurationSectionProtection(pathName, "appSettings", protect, web);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static void ToggleConfigurationSectionProtection(string pathName, string configSection, bool protect, bool web)
        {
            Configuration oConfig = null;
            ConfigurationSection oConfigSection = null;

            try
            {
                oConfig = OpenConfigFile(pathName, web);
                if (oConfig == null)
                {
                    throw new Exception("Cannot find configuration file: " + pathName);
                }
                // GetSection returns null for an undeclared section; ToggleSectionProtection then
                // returns false and nothing is saved.
                oConfigSection = oConfig.GetSection(configSection);

                // Determine the current state.
                if (ToggleSectionProtection(oConfigSection, protect))
                {
                    // This will be false if oConfigSection is null 
                    // or already in the correct state.
                    oConfigSection.SectionInformation.ForceSave = true;
                    // ForceSave makes Save write the section out even if the configuration system
                    // does not count the protection change as a modification, so the new form
                    // reaches the file. Mono's Save ignores ForceSave and drops the section: it saves in full there.
                    oConfig.Save(Type.GetType("Mono.Runtime") != null ? ConfigurationSaveMode.Full : ConfigurationSaveMode.Modified);
                }
            }
            catch (Exception excep)
            {
                throw excep;
            }
        }

        ///<summary>
        /// The ToggleConnectionStringProtection routine has the same signature as 
        /// the ToggleAppSettingsSectionProtection routine and protects or
        /// unprotects the connectionStrings section.
        /// </summary>
        public static void ToggleConnectionStringProtection(string pathName, bool protect, bool web)
        {
            try
            {
                // Protect or unprotect configuration section based on the
                // setting of the "protect" boolean paramter.
                ToggleConfigurationSectionProtection(pathName, "connectionStrings", protect, web);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This function toggles the protection of the configuration section.
        /// It accepts an instance of a ConfigurationSection object that represents
        /// a configuration section. It determines whether the section is locked
        /// and, if it is not locked, whether to protect or unprotect it based on the
        /// state of the protect Boolean and whether the section is already protected.
        /// </summary>
        private static bool ToggleSectionProtection(ConfigurationSection oSection, bool protect)
        {
            // Names the provider registered for the Windows Data Protection API, so a protected
            // section can normally be decrypted only on the machine that protected it.
            String sProvider = "DataProtectionConfigurationProvider";
            bool bRet = false;

            try
            {
                if (oSection == null)
                {
                    return false;
                }

                // A section locked at either the element or the section level is left untouched,
                // and the method returns false.
                if (!(oSection.ElementInformation.IsLocked || oSection.SectionInformation.IsLocked))
                {
                    if (protect)
                    {
                        if (!(oSection.SectionInformation.IsProtected))
                        {
                            bRet = true;
                            // Protect the section.
                            oSection.SectionInformation.ProtectSection(sProvider);
                        }
                    }
                    else
                    {
                        if (oSection.SectionInformation.IsProtected)
                        {
                            bRet = true;
                            // Unprotect the section.
                            oSection.SectionInformation.UnprotectSection();
                        }
                    }
                }
                // True only for an actual change of state; protecting an already protected
                // section, or unprotecting an unprotected one, returns false, so the caller skips
                // the save.
                return bRet;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
