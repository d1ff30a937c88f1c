// Stand-in for Unity's platform services: Application, PlayerPrefs (a file under
// persistentDataPath), SystemInfo, Debug (standard output and error), Input, WWW/WWWForm over
// HttpClient, and AndroidJavaClass/AndroidJavaObject, which print the device calls they stand for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum RuntimePlatform { Android = 0, IPhonePlayer = 1, OSXPlayer = 2, LinuxPlayer = 3 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage { Unknown = 0, Russian = 1, Belarusian = 2, Ukrainian = 3, English = 4 }

    public static class Application
    {
        static string _dataPath;
        /// <summary>A writable folder; the stand-in's own setter lets tests point it elsewhere.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (_dataPath == null)
                    _dataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TomaGame");
                Directory.CreateDirectory(_dataPath);
                return _dataPath;
            }
            set { _dataPath = value; Directory.CreateDirectory(value); PlayerPrefs.Reload(); }
        }
        /// <summary>
        /// Always Android here, whatever the host; Unity reports the platform the player actually
        /// runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// A fixed value that never reports NotReachable; Unity reflects the device's current
        /// connection.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static SystemLanguage systemLanguage
        {
            get
            {
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "ru": return SystemLanguage.Russian;
                    case "be": return SystemLanguage.Belarusian;
                    case "uk": return SystemLanguage.Ukrainian;
                    default: return SystemLanguage.English;
                }
            }
        }

        public static void Quit()
        {
            if (PlayerLoop.quitRequested) return;
            PlayerLoop.quitRequested = true;
            PlayerLoop.SendToAll("OnApplicationQuit");
        }

        /// <summary>
        /// Only prints the address; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }

        public static void CaptureScreenshot(string filename)
        {
            string path = Path.Combine(persistentDataPath, filename);
            // Writes a fixed blank image rather than what is on screen, as Unity would.
            File.WriteAllBytes(path, Texture2D.BlankPng);
            Console.WriteLine("CaptureScreenshot " + path);
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
        static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            int i = line.IndexOf('=');
                            if (i > 0) _values[line.Substring(0, i)] = line.Substring(i + 1);
                        }
                }
                return _values;
            }
        }
        internal static void Reload() { _values = null; }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); }
        public static void Save() { File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value)); }
    }

    public static class SystemInfo
    {
        static string _id;
        /// <summary>Stable per machine.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (_id == null)
                {
                    string machine = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                    _id = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(machine))).ToLowerInvariant();
                }
                return _id;
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Console.Error.WriteLine("Exception: " + e); }
    }

    public static class Input
    {
        /// <summary>Where the pointer is, in screen pixels; the Player sets it.</summary>
        public static Vector3 mousePosition { get; set; }
    }

    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }

    /// <summary>A real HTTP request; HttpClient honours the http_proxy setting.</summary>
    public sealed class WWW : IDisposable
    {
        static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task<HttpResponseMessage> _request;
        byte[] _bytes;
        string _error;
        bool _disposed;

        public WWW(string url)
        {
            // A data: URL (the sign-in stand-ins' avatars) holds its bytes itself.
            if (url.StartsWith("data:")) { _bytes = Convert.FromBase64String(url.Substring(url.IndexOf(',') + 1)); _request = Task.FromResult<HttpResponseMessage>(null); return; }
            _request = _client.GetAsync(url);
            lock (_pending) _pending.Add(_request);
        }
        public WWW(string url, WWWForm form)
        {
            _request = _client.PostAsync(url, new FormUrlEncodedContent(form.fields));
            lock (_pending) _pending.Add(_request);
        }

        static readonly List<Task> _pending = new List<Task>();

        /// <summary>
        /// The frame loop waits for requests in flight, so a request takes one frame whatever the
        /// pace of the frames: runs of game time stay deterministic.
        /// </summary>
        internal static void WaitPending()
        {
            Task[] pending;
            lock (_pending) { pending = _pending.ToArray(); _pending.Clear(); }
            if (pending.Length > 0) Task.WaitAll(pending.Select(t => t.ContinueWith(_ => { })).ToArray(), TimeSpan.FromSeconds(10));
        }

        public bool isDone
        {
            get
            {
                if (_disposed || !_request.IsCompleted) return false;
                if (_bytes == null && _error == null)
                {
                    try
                    {
                        HttpResponseMessage r = _request.Result;
                        _bytes = r.Content.ReadAsByteArrayAsync().Result;
                        if (!r.IsSuccessStatusCode) _error = (int)r.StatusCode + " " + r.ReasonPhrase;
                    }
                    catch (Exception e) { _bytes = new byte[0]; _error = (e.InnerException ?? e).Message; }
                }
                return true;
            }
        }
        public string error { get { return isDone ? _error : null; } }
        public byte[] bytes { get { return isDone ? _bytes : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture { get { Texture2D t = new Texture2D(1, 1); t.LoadImage(bytes); return t; } }
        public void Dispose() { _disposed = true; }
    }

    /// <summary>Stands for the device's Java side: a call prints the class, method and arguments.</summary>
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string className;
        public AndroidJavaObject(string className) { this.className = className; }
        public void CallStatic(string methodName, params object[] args) { Console.WriteLine("Android " + className + "." + methodName + "(" + string.Join(", ", args) + ")"); }
        /// <summary>
        /// Any type but AndroidJavaObject gives the default value, never a field read from Java as
        /// in Unity.
        /// </summary>
        public T GetStatic<T>(string fieldName) { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className + "." + fieldName) : default(T); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
