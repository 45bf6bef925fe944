/*
 * Holds the service's persisted configuration. Nested option classes carry built-in defaults, and
 * Settings overlays on them the values from the Settings section of the loaded configuration. Save
 * writes the whole aggregate back to the JSON file under a top-level Settings key, the same
 * section the constructor binds from. ErrorDetails is the JSON error body written by the global
 * exception handler.
 */
using System;
using System.Reflection;
using System.IO;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Serilog;

namespace WSIG.Models
{
    #region Configuration Classes
    /// <summary>
    /// Program treats any modus other than a case-insensitive "dynamic" as hybrid, so a nonzero
    /// chosenPort is then used as is.
    /// </summary>
    public class PortConfiguration
    {
        // Define how to select a port between 20100 and MaxUInt16=65535
        public string modus {get; set;}
        // if modus is hybrid or fixed a chosen port is stored in chosenPort
        // default value is 0
        public int chosenPort {get; set;}
        // Enable/disable tls1.2/ssl encryption 
        public bool httpsEnabled {get; set;}

        public PortConfiguration() {
            modus = "hybrid";
            chosenPort = 0;
            httpsEnabled = false;
        }
    }

    /// <summary>
    /// Name and type are joined with a space to form the advertised mDNS instance name; name
    /// defaults to the machine's host name.
    /// </summary>
    public class mDNSConfiguration
    {
        public string name {get; set;}
        public string type {get; set;}

        public mDNSConfiguration() {
            name = System.Net.Dns.GetHostName();
            type = "privoLio";
        }
    }

    public class SystemInfo 
    {
        public string LastWSIGVersion {get; set;}

        public SystemInfo() {
            LastWSIGVersion = String.Empty;
        }
    }

    public class ExportConfiguration
    {
        public string path {get; set;}

        public ExportConfiguration() {
            path = GetDefaultPath();
        }

        public string GetDefaultPath() {
            return @"c:\ProgramData\privoLio\DWScanImport";
        }
    }

    public class OnlineUpdateConfiguration
    {
        public TimeSpan dueTime {get; set;}
        public TimeSpan period {get; set;}
        public bool enabled {get; set;}
        // address of the update server; empty uses the client's default endpoint
        public string serverAddress {get; set;}

        public OnlineUpdateConfiguration() {
            dueTime = TimeSpan.FromSeconds(5);
            period = TimeSpan.FromHours(1);
            enabled = true;
        }
    }    
    #endregion
    public class Settings
    {
        #region Properties
        public PortConfiguration port {get; set;}
        public mDNSConfiguration mDNS {get; set;}
        public ExportConfiguration export {get; set;}
        public OnlineUpdateConfiguration onlineUpdate {get; set;}
        public SystemInfo systemInfo {get; set;}
        #endregion
        #region Constructor
        public Settings(IConfiguration config)
        {
            port = new PortConfiguration();
            mDNS = new mDNSConfiguration();
            export = new ExportConfiguration();
            onlineUpdate = new OnlineUpdateConfiguration();
            systemInfo = new SystemInfo();

            // Load the settings data from the configuration
            try
            {
                // Bind overwrites only keys present in the section, so missing ones keep the
                // defaults set above. An InvalidOperationException from a value that cannot be
                // converted is logged, and the settings stay partly bound.
                config.GetSection("Settings").Bind(this);
            }
            catch (System.InvalidOperationException ex)
            {
                Log.Logger.Error("Settings could not be read completely: {0}", ex.Message);
            }
            if(String.IsNullOrEmpty(export.path)) {
                export.path = export.GetDefaultPath();
            }
            if(!Version.TryParse(systemInfo.LastWSIGVersion, out Version lastVersion) || lastVersion < new Version("1.3.5.1")) { // new version
                port.httpsEnabled = false; // set to false to avoid breakings in former versions
            }
            systemInfo.LastWSIGVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
        }
        #endregion
        #region Methods
        public void Save(string configFileName)
        {
            // Wrapping in SettingsRoot puts everything under a Settings key, matching the section
            // the constructor reads.
            SettingsRoot settingsRoot = new SettingsRoot() { Settings = this };
            
            string output = String.Empty;
            string input = String.Empty;
            string tempFilePathname = String.Empty;
            try
            {
                output = JsonConvert.SerializeObject(settingsRoot, Newtonsoft.Json.Formatting.Indented);
                // Writes a temp file in the current directory, reads it back, and replaces the
                // config file only when the round trip matches exactly, so a failed write leaves
                // the old file in place. The old file is deleted first because File.Move fails
                // when the destination exists.
                tempFilePathname = Path.Combine(Directory.GetCurrentDirectory(), configFileName + ".temp");
                if(File.Exists(tempFilePathname)) {
                    File.Delete(tempFilePathname);
                }
                File.WriteAllText(tempFilePathname, output);
                input = File.ReadAllText(tempFilePathname);
                if(String.Compare(output, input) == 0) {
                    File.Delete(configFileName);
                    File.Move(tempFilePathname, configFileName);
                } else {
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Settings could not be saved to {0}: {1}", configFileName, ex.Message);
                File.Delete(tempFilePathname);
            }
        }
        #endregion
    }

    public class SettingsRoot {
      public Settings Settings;
    }

    public class ErrorDetails
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }
        
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
