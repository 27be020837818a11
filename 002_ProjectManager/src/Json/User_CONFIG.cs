/*
 * Loads and saves two JSON settings files in the application's base folder with
 * JavaScriptSerializer: usercfg.json fills UserData and servercfg.json fills mServerConfig.
 * Json_ReadConfig must run before Json_WriteConfig, because only the read sets Json_Path. The
 * server pair builds its path on every access through Server_Path, so it needs no earlier call.
 * All four public methods catch their exceptions and report success or failure as a bool.
 */
using System;
using System.Web.Script.Serialization;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace ProjectManager.Json
{
    class User_CONFIG 
    {
        /// <summary>
        /// Holds the contents of usercfg.json. JSON keys map onto these two properties, and any key
        /// that is absent leaves its property null.
        /// </summary>
        public struct User_Data
        {
            public string Company { get; set; }
            public string User { get; set; }
        }

        /// <summary>
        /// Public field, so callers set it directly before calling Json_WriteConfig.
        /// </summary>
        public User_Data UserData;

        /// <summary>
        /// The RabbitMQ broker that RbtMQ connects with: host, account, TLS flag and virtual host (path).
        /// </summary>
        public struct Server_Config
        {
            public string serverUrl;
            public string user;
            public string password;
            public bool tlsEnable;
            public string path;
        }

        public Server_Config mServerConfig;

        JavaScriptSerializer JSS;

        string Json_Path;

        /// <summary>
        /// Returns false when the file is missing or its contents fail to deserialize; UserData
        /// then keeps its earlier value. This also sets Json_Path, which Json_WriteConfig needs.
        /// </summary>
        public bool Json_ReadConfig()
        {
            // The path is rebuilt on each read, and the writer reuses whatever the last read
            // stored here.
            Json_Path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\usercfg.json";
            if (!File.Exists(Json_Path))
                return false;

            FileStream stream = new FileStream(Json_Path, FileMode.Open);
            if (stream == null)
            {
                stream.Close();
                return false;
            }
            else
            {
                try
                {
                    StreamReader sr = new StreamReader(stream);
                    string s = "";
                    // Lines are joined with no separator, so line breaks vanish. Breaks between
                    // JSON tokens are only whitespace, so the joined text still parses.
                    string buffer = sr.ReadLine();
                    while (buffer != null)
                    {
                        s += buffer;
                        buffer = sr.ReadLine();
                    }
                    stream.Close();
                    //反序列化
                    JSS = new JavaScriptSerializer();
                    UserData = JSS.Deserialize<User_Data>(s);
                    return true;
                }
                catch
                {
                    stream.Close();
                    return false;
                }
            }
        }

        /// <summary>
        /// Used only by Json_WriteConfig. It produces one line of JSON, e.g. Company "A" and User
        /// "B" become {"Company":"A","User":"B"}.
        /// </summary>
        private string ScriptSerialize(User_Data customer)
        {
            return new JavaScriptSerializer().Serialize(customer);
        }

        public bool Json_WriteConfig()
        {
            // FileMode.Create truncates an existing file. Json_Path is null until Json_ReadConfig
            // has run.
            FileStream fs = new FileStream(Json_Path, FileMode.Create);
            try
            {
                if (!File.Exists(Json_Path))
                {
                    File.Create(Json_Path);
                }
                // Encoding.UTF8 writes a byte-order mark first, and the StreamReader in
                // Json_ReadConfig detects and skips it.
                StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
                sw.Write(ScriptSerialize(UserData));
                // Closing fs does not empty the writer's buffer, so without this Flush the file
                // could be left truncated or empty.
                sw.Flush();
                fs.Close();
                return true;
            }
            catch
            {
                fs.Close();
                return false;
            }
        }

        /// <summary>
        /// Computed on each access, unlike Json_Path, which stays null until Json_ReadConfig runs.
        /// </summary>
        string Server_Path
        {
            get { return AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\servercfg.json"; }
        }

        /// <summary>
        /// Reads servercfg.json from the application folder; false when it is missing or unreadable.
        /// </summary>
        public bool serverReadConfig()
        {
            try
            {
                mServerConfig = new JavaScriptSerializer().Deserialize<Server_Config>(File.ReadAllText(Server_Path));
                // Success needs serverUrl to be present. A file that parses but lacks that key
                // returns false, yet mServerConfig has already been overwritten.
                return mServerConfig.serverUrl != null;
            }
            catch
            {
                return false;
            }
        }

        public bool serverWriteConfig()
        {
            try
            {
                // Creates or replaces servercfg.json with the public fields of mServerConfig, in
                // the same shape serverReadConfig expects.
                File.WriteAllText(Server_Path, new JavaScriptSerializer().Serialize(mServerConfig), Encoding.UTF8);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
