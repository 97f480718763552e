/*
 * Maps a settings record for a ZeroMQ or websocket server and a PAE server to JSON, and saves or
 * loads it as zmq_config.json in the current working directory. setConfig first proves the
 * directory is writable by writing and deleting a probe file, then replaces the saved file with
 * the serialized object. GetConfig reads that file back and returns null if it is missing or
 * cannot be turned into a ZmqConfig.
 */
using System;
using Newtonsoft.Json;
using System.IO;

namespace GardaTia
{
    public class ZmqConfig
    {
        /// <summary>
        /// Required.Always makes deserialization throw when any of these keys is absent from the
        /// JSON; GetConfig catches that and returns null.
        /// </summary>
        [JsonProperty("enable_zmq", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public bool EnableZMQ { get; set; }
        [JsonProperty("zmq_server_address", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public string ZmqServerAddress { get; set; }
        [JsonProperty("use_websockets", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public bool UseWebsockets { get; set; }
        [JsonProperty("start_zmq_server", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public bool UseZmqServer { get; set; }
        [JsonProperty("zmq_server_path", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public string ZmqServerPath { get; set; }
        [JsonProperty("start_pae_server", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public bool UsePaeServer { get; set; }
        [JsonProperty("pae_server_path", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public string PaeServerPath { get; set; }

        public static void setConfig(ZmqConfig config)
        {
            // A null config writes nothing and leaves any existing file in place.
            if (config == null)
                return;

            //don't write config if we can't  write files
            string tpath = System.Environment.CurrentDirectory.ToString() + "\\test.json";
            try {
                if (File.Exists(tpath))
                    File.Delete(tpath);
                File.WriteAllText(tpath, "test");
                if (File.Exists(tpath))
                    File.Delete(tpath);
            } catch {
                // If the probe fails, the method stops before the existing config file is touched.
                return;
            }

            string str = Newtonsoft.Json.JsonConvert.SerializeObject(config);

            string cpath = System.Environment.CurrentDirectory.ToString() + "\\zmq_config.json";            
            // The old file is deleted before the write, so if the write below throws, no config
            // file remains.
            if (File.Exists(cpath))
                File.Delete(cpath);

            try {
                // Write errors are swallowed, so the caller gets no signal that saving failed.
                File.WriteAllText(cpath, str);
            } catch {
                
            }
        }

        public static ZmqConfig GetConfig()
        {
            string cpath = System.Environment.CurrentDirectory.ToString() + "\\zmq_config.json";

            if(File.Exists(cpath)) {
                // This read sits outside the try, so read errors reach the caller, while bad JSON
                // only yields null.
                string str = File.ReadAllText(cpath);
                try {
                    ZmqConfig cfg = Newtonsoft.Json.JsonConvert.DeserializeObject<ZmqConfig>(str);
                    return cfg;
                } catch {

                }
            }
            
            return null;
        }
    }
}
