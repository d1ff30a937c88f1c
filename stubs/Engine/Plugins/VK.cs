// Stand-in for the VK plugin (com.playGenesis.VkUnityPlugin): a sign-in stand-in. Login completes
// at once for a stand-in user (id 1, "Test User"); Call answers users.get with that user (avatar:
// a data: URL of a blank PNG) and other methods with an error; VKShare prints the post and reports
// success when logged in. MiniJSON.Json.Deserialize parses with System.Text.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Web;
using UnityEngine;

namespace com.playGenesis.VkUnityPlugin
{
    public class VKToken
    {
        public string access_token = "";
        public string user_id = "";
    }

    public class VKError
    {
        public string error_code;
        public string error_msg;
        public override string ToString() { return "VK error " + error_code + ": " + error_msg; }
    }

    public class VKRequest
    {
        public string url;
        public Action<VKRequest> CallBackFunction;
        public string response;
        public VKError error;
    }

    public enum ImageType { Png }

    public class ShareImage
    {
        public byte[] data;
        public string imageName;
        public ImageType imagetype;
    }

    public class VKUser
    {
        public string first_name;
        public string last_name;
        public string photo_100;

        /// <summary>Reads one user object as MiniJSON gives it (a Dictionary).</summary>
        public static VKUser Deserialize(object o)
        {
            Dictionary<string, object> d = o as Dictionary<string, object>;
            if (d == null) return null;
            Func<string, string> get = key => d.TryGetValue(key, out object v) && v != null ? v.ToString() : null;
            return new VKUser { first_name = get("first_name"), last_name = get("last_name"), photo_100 = get("photo_100") };
        }
    }

    /// <summary>A MonoBehaviour made on first use on its own kept GameObject; made again (signed out) if destroyed.</summary>
    public class VkApi : MonoBehaviour
    {
        internal const long UserId = 1;
        internal const string UserFirstName = "Test", UserLastName = "User";

        static VkApi _instance;
        static VKToken _token = new VKToken();

        public static VkApi VkApiInstance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("VkApi");
                    DontDestroyOnLoad(go);
                    _token = new VKToken();
                    _instance = go.AddComponent<VkApi>();
                }
                return _instance;
            }
        }

        /// <summary>Never null; empty fields when signed out.</summary>
        public static VKToken CurrentToken { get { return _token; } }

        public bool IsUserLoggedIn { get; set; }
        public event Action LoggedIn;

        /// <summary>
        /// Login finishes at once with no authorisation screen, and LoggedIn fires before the call
        /// returns. The plugin instead waits for VK's sign-in to complete.
        /// </summary>
        public void Login()
        {
            _token.access_token = "stand-in-token";
            _token.user_id = UserId.ToString();
            IsUserLoggedIn = true;
            Debug.Log("VK stand-in: logged in as " + UserFirstName + " " + UserLastName + " (id " + UserId + ")");
            if (LoggedIn != null) LoggedIn();
        }

        public void Logout()
        {
            _token.access_token = "";
            _token.user_id = "";
            IsUserLoggedIn = false;
            Debug.Log("VK stand-in: logged out");
        }

        /// <summary>Answers at once: users.get for the stand-in user; anything else is an error.</summary>
        public void Call(VKRequest request)
        {
            string url = request.url ?? "";
            int q = url.IndexOf('?');
            string method = q < 0 ? url : url.Substring(0, q);
            var query = HttpUtility.ParseQueryString(q < 0 ? "" : url.Substring(q + 1));
            request.response = null;
            request.error = null;

            if (!IsUserLoggedIn) request.error = new VKError { error_code = "5", error_msg = "User authorization failed: not logged in" };
            else if (method == "users.get")
            {
                string ids = query["user_ids"];
                var users = new List<object>();
                if (string.IsNullOrEmpty(ids) || ids.Split(',').Contains(UserId.ToString())) users.Add(StandInUser());
                request.response = JsonSerializer.Serialize(new Dictionary<string, object> { ["response"] = users });
            }
            else request.error = new VKError { error_code = "3", error_msg = "Unknown method passed: " + method };

            // The callback runs inside Call, before it returns, whereas the plugin sends the
            // request over the network and calls back later.
            if (request.CallBackFunction != null) request.CallBackFunction(request);
        }

        static Dictionary<string, object> StandInUser()
        {
            return new Dictionary<string, object>
            {
                ["id"] = UserId,
                ["first_name"] = UserFirstName,
                ["last_name"] = UserLastName,
                // A blank picture that needs no network.
                ["photo_100"] = "data:image/png;base64," + Convert.ToBase64String(new Texture2D(100, 100).EncodeToPNG()),
            };
        }
    }

    public class VKShare
    {
        static int _posts;
        readonly Action<VKRequest> _onFinished;
        readonly string _message, _link;
        readonly List<ShareImage> _attachments;

        public VKShare(Action<VKRequest> onFinished, string message, List<ShareImage> attachments, string link)
        {
            _onFinished = onFinished; _message = message; _attachments = attachments ?? new List<ShareImage>(); _link = link;
        }

        /// <summary>Posts at once: prints the post and answers success when logged in, an error otherwise.</summary>
        public void Share()
        {
            VKRequest request = new VKRequest { url = "wall.post" };
            if (!VkApi.VkApiInstance.IsUserLoggedIn)
            {
                Debug.Log("VK stand-in: post refused, not logged in");
                request.error = new VKError { error_code = "5", error_msg = "User authorization failed: not logged in" };
            }
            else
            {
                Debug.Log("VK post: \"" + _message + "\" link " + _link + ", attachments: " + (_attachments.Count == 0 ? "none" : string.Join(", ", _attachments.Select(Describe))));
                request.response = JsonSerializer.Serialize(new Dictionary<string, object> { ["response"] = new Dictionary<string, object> { ["post_id"] = ++_posts } });
            }
            if (_onFinished != null) _onFinished(request);
        }

        static string Describe(ShareImage image)
        {
            int bytes = image.data != null ? image.data.Length : 0;
            Texture2D t = new Texture2D(0, 0);
            string size = t.LoadImage(image.data) ? t.width + "x" + t.height : "undecoded";
            return image.imageName + " (" + image.imagetype + ", " + bytes + " bytes, " + size + ")";
        }
    }
}

namespace com.playGenesis.VkUnityPlugin.MiniJSON
{
    /// <summary>Parses JSON into Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long, double, bool or null; null if the text is not JSON.</summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json)) return ToObject(doc.RootElement);
            }
            catch (JsonException) { return null; }
        }

        static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var d = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = ToObject(p.Value);
                    return d;
                case JsonValueKind.Array: return e.EnumerateArray().Select(ToObject).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
