/*
 * Holds the bridge's settings with built-in defaults and persists them as indented JSON. Load
 * returns a fresh default object when the file is absent, unreadable, unparsable or deserializes
 * to null, so callers never receive null.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace AGBWin
{
    public class AppConfig
    {
        public string UdpListenIp { get; set; } = "0.0.0.0";
        public int    UdpListenPort { get; set; } = 12060;

        public string AgHost { get; set; } = "192.168.1.50";
        public int    AgPort { get; set; } = 9007;

        public int    LogMaxLines { get; set; } = 200;

        public string Radio1Ip { get; set; } = "";
        public string Radio2Ip { get; set; } = "";
        public bool UseIpRadioMapping { get; set; } = false;

        /// <summary>
        /// Resolved against the application base directory rather than the working directory, so
        /// Load and Save reach the same file wherever the process is started.
        /// </summary>
        public static string Path => System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AG_Bridge.json");

        public static AppConfig Load()
        {
            try
            {
                if (File.Exists(Path)) return JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(Path)) ?? new AppConfig();
            }
            catch {}
            return new AppConfig();
        }
        public void Save()
        {
            var json = JsonConvert.SerializeObject(this, Formatting.Indented);
            File.WriteAllText(Path, json);
        }
    }
}
