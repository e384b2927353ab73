/*
 * Installs the program as a LocalSystem Windows service that starts automatically, and fills in
 * its configuration file from installer parameters. During installation, OnAfterInstall first
 * rewrites the .config next to the installed assembly: appSettings keys, WCF base addresses, and
 * the issuer and audience lists under stsconfiguration. It then removes an event source left in a
 * non-Application log. Commit then starts the service, so the service reads the rewritten file on
 * its first start. Uninstall removes the event source and its log before the base installers
 * remove the service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Xml;

namespace lorraNo
{
    /// <summary>
    /// RunInstaller(true) lets the install utility find and run this installer when it loads the
    /// assembly.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs after the install transaction completes. The name comes from serviceInstaller1, so
        /// it is the name the service was registered under.
        /// </summary>
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            //  Start the service                     
            try
            {
                using (ServiceController sc = new ServiceController(serviceInstaller1.ServiceName))
                {
                    sc.Start();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // A failed start reaches the install utility as an InstallException that carries
                // the original error.
                throw new InstallException("The service could not be started.", ex);
            }
        }

        /// <summary>
        /// Rewrites the service's config file in place. Any exception propagates out of
        /// OnAfterInstall.
        /// </summary>
        private void AddConfigurationFileDetails()
        {
            try
            {
                // Context.Parameters holds the named values passed to the installer, e.g.
                // /MULTISEGMENTGATEWAYPORT=28002. The values are used as they are, with no
                // validation, and HMS later parses the port keys with Convert.ToInt32.
                string sServiceType = Context.Parameters["SERVICETYPE"];
                string sMultiSegmentGatewayPort = Context.Parameters["MULTISEGMENTGATEWAYPORT"];
                string sExternalServiceIP = Context.Parameters["EXTERNALSERVICEIP"];
                string sExternalServiceCommunicationPort = Context.Parameters["EXTERNALSERVICECOMMUNICATIONPORT"];
                string sLegacyGatewayPort = Context.Parameters["LEGACYGATEWAYPORT"];

                string sHMSIPAddress = Context.Parameters["HMSIPADDRESS"];
                string sHMSPortNumber = Context.Parameters["HMSPORT"];

                // assemblypath is the installed executable's path, so its application config file
                // is that path plus ".config".
                string fullpath = Context.Parameters["assemblypath"];
                string configFilepath = (fullpath + ".config");

                XmlDocument doc = new XmlDocument();
                doc.Load(configFilepath);

                // Only top-level nodes are searched. Without a configuration element, nothing is
                // changed and the file is not saved.
                XmlNode configNode = null;
                // Find the App.Config section
                foreach (XmlNode node in doc.ChildNodes)
                {
                    if (node.Name == "configuration")
                        configNode = node;
                }

                // Update the appSettings and client sections under the Configuration Node
                if (configNode != null)
                {
                    XmlNode appSettings = null;
                    XmlNode stsconfiguration = null;

                    // Save Each Node for Later Processing
                    foreach (XmlNode entry in configNode.ChildNodes)
                    {
                        if (entry.Name == "appSettings")
                            appSettings = entry;
                        else if (entry.Name == "stsconfiguration")
                            stsconfiguration = entry;
                        else if (entry.Name == "system.serviceModel")
                        {
                            // Update the service base addresses
                            XmlNodeList serviceNodes = entry.SelectNodes("//services/service/host/baseAddresses");

                            foreach (XmlNode node in serviceNodes)
                            {
                                // Delete all other nodes
                                node.RemoveAll();

                                XmlElement element = doc.CreateElement("add");
                                XmlAttribute attribute = doc.CreateAttribute("baseAddress");
                                attribute.Value = String.Format("http://{0}:{1}/MultiSegmentRESTLibrary/", sHMSIPAddress, sHMSPortNumber);
                                element.Attributes.Append(attribute);
                                node.AppendChild(element);
                            }
                        }
                    }

                    // Save the configuration values
                    if (appSettings != null)
                    {
                        // Only keys already in the file are updated, and a missing key is not
                        // added. The five keys handled are the ones HMS reads at start. Others,
                        // such as hostComputerIP, keep their file values.
                        foreach (XmlNode entry in appSettings.ChildNodes)
                        {
                            if (entry.Attributes != null)
                            {
                                XmlAttribute attField = entry.Attributes["value"];
                                if (entry.Attributes["key"] != null)
                                {
                                    switch (entry.Attributes["key"].Value)
                                    {
                                        case "ServiceType":
                                            attField.Value = sServiceType;
                                            break;
                                        case "MultiSegmentGatewayPort":
                                            attField.Value = sMultiSegmentGatewayPort;
                                            break;
                                        case "ExternalServiceIP":
                                            attField.Value = sExternalServiceIP;
                                            break;
                                        case "ExternalServiceCommunicationPort":
                                            attField.Value = sExternalServiceCommunicationPort;
                                            break;
                                        case "LegacyGatewayPort":
                                            attField.Value = sLegacyGatewayPort;
                                            break;
                                    }
                                }
                            }
                        }
                    }

                    if (stsconfiguration != null)
                    {
                        // Update the valid issuers and audiences
                        foreach (XmlNode node in stsconfiguration.ChildNodes)
                        {
                            // validissuers is reduced to one entry: CN= followed by the external
                            // service IP.
                            if (node.Name == "validissuers")
                            {
                                // Delete all other nodes
                                node.RemoveAll();

                                XmlElement element = doc.CreateElement("add");
                                XmlAttribute attribute = doc.CreateAttribute("stringoruri");
                                attribute.Value = String.Format("CN={0}", sExternalServiceIP);
                                element.Attributes.Append(attribute);
                                node.AppendChild(element);
                            }
                            else if (node.Name == "validaudiences")
                            {
                                // Delete all other nodes
                                node.RemoveAll();

                                // validaudiences gets two entries built from the same address and
                                // port as the base address: the service URL without its trailing
                                // slash, and that URL with /mex appended.
                                XmlElement element = doc.CreateElement("add");
                                XmlAttribute attribute = doc.CreateAttribute("stringoruri");
                                attribute.Value = String.Format("http://{0}:{1}/MultiSegmentRESTLibrary", sHMSIPAddress, sHMSPortNumber);
                                element.Attributes.Append(attribute);
                                node.AppendChild(element);

                                element = doc.CreateElement("add");
                                attribute = doc.CreateAttribute("stringoruri");
                                attribute.Value = String.Format("http://{0}:{1}/MultiSegmentRESTLibrary/mex", sHMSIPAddress, sHMSPortNumber);
                                element.Attributes.Append(attribute);
                                node.AppendChild(element);
                            }
                        }
                    }

                    // Save the updated xml file
                    doc.Save(configFilepath);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// base.OnAfterInstall runs first, then the config is written, then the event log cleanup
        /// runs. A config failure therefore skips the cleanup.
        /// </summary>
        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);

            // Write the installer's parameters into the service's configuration file
            AddConfigurationFileDetails();

            try
            {
                // This is the same text as the service name and as the source that Logging writes
                // through.
                string sEventLogName = "renrara HMS";

                // Remove an event source and log left behind by an earlier installation
                if (EventLog.SourceExists(sEventLogName))
                {
                    string logName = EventLog.LogNameFromSourceName(sEventLogName, Environment.MachineName);

                    // A source in the Application log is kept. A source bound to any other log is
                    // deleted along with that whole log, and Logging registers it again under its
                    // own log on its first write.
                    if (!string.IsNullOrWhiteSpace(logName) && !string.Equals(logName, "Application", StringComparison.OrdinalIgnoreCase))
                    {
                        EventLog.DeleteEventSource(sEventLogName);
                        EventLog.Delete(logName);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                string sEventLogName = "renrara HMS";

                // Delete the event source for the logs
                if (EventLog.SourceExists(sEventLogName))
                {
                    // The log name is read before the source is deleted, because the lookup goes
                    // through the source.
                    string logName = EventLog.LogNameFromSourceName(sEventLogName, Environment.MachineName);


                    EventLog.DeleteEventSource(sEventLogName);
                    if (!string.IsNullOrWhiteSpace(logName))
                    {
                        // Delete  Event Log
                        EventLog.Delete(logName);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            finally
            {
                // Runs even when the event log cleanup fails, so the base installers still remove
                // the service.
                base.Uninstall(savedState);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The service name here matches HMS's ServiceName. Commit starts the service by this name,
        /// and Logging and the event log cleanup use the same text. LocalSystem needs no username
        /// or password.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "renrara HMS";
            this.serviceInstaller1.DisplayName = "renrara HMS";
            this.serviceInstaller1.ServiceName = "renrara HMS";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }
    }
}
