// Stand-in for the game's cloud back-end (a Kii Cloud style REST API): not the real server, a plain local one on
// 127.0.0.1 that keeps users, tokens, bucket objects and object bodies (in memory, and in a JSON file when it is given
// one) and answers the paths the game's cloud classes call: user register, token login, users/me read/update/delete,
// application bucket object create/read/replace/delete, object body upload/publish, and bucket queries evaluating the
// clause JSON (all, and, or, not, eq, in, range, prefix).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServerStandIn
{
    public static class CloudServer
    {
        class Reply
        {
            public int Status;
            public JToken Json;
            public byte[] Bytes;
            public string ContentType = "application/json";
            public Reply(int status, JToken json = null) { Status = status; Json = json; }
        }

        static readonly object s_lock = new object();
        static HttpListener s_listener;
        static string s_baseUrl;
        static Dictionary<string, JObject> s_users;                        // userID -> user (with its password)
        static Dictionary<string, string> s_tokens;                        // access token -> userID
        static Dictionary<string, Dictionary<string, JObject>> s_buckets;  // bucket -> objectID -> object
        static Dictionary<string, Reply> s_bodies;                         // bucket/objectID -> body (bytes base64 in the file)
        static Dictionary<string, string> s_published;                     // published key -> body key
        static long s_lastNumber;
        static string s_file;

        /// <summary>
        /// The app segment of the path is matched but never checked, and no app ID or app key
        /// header is read, unlike Kii Cloud, which answers only requests made for a known
        /// application.
        /// </summary>
        static readonly Regex s_userPath = new Regex("^/api/apps/[^/]+/users(?:/([^/]+))?$");
        static readonly Regex s_bucketPath = new Regex("^/api/apps/[^/]+/buckets/([^/]+)/(query|objects(?:/([^/]+)(/body(/publish)?)?)?)$");

        /// <summary>
        /// Starts the server on a free port of 127.0.0.1 with what file keeps (empty without a file) and returns its
        /// base URL; returns the URL if it already runs.
        /// </summary>
        public static string Start(string file = null)
        {
            lock (s_lock)
            {
                if (s_listener != null)
                    return s_baseUrl;
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                s_baseUrl = "http://127.0.0.1:" + port;
                s_file = file;
                var kept = file != null && File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
                s_users = Kept<Dictionary<string, JObject>>(kept, "users");
                s_tokens = Kept<Dictionary<string, string>>(kept, "tokens");
                s_buckets = Kept<Dictionary<string, Dictionary<string, JObject>>>(kept, "buckets");
                s_bodies = Kept<Dictionary<string, Reply>>(kept, "bodies");
                // Published links are not written to the file, so they last only until Stop or a
                // restart while the bodies they point to stay kept, unlike Kii Cloud, where a
                // published URL stays valid until its expiry time.
                s_published = new Dictionary<string, string>();
                s_lastNumber = (long?)kept["lastNumber"] ?? 100000;
                s_listener = new HttpListener();
                s_listener.Prefixes.Add(s_baseUrl + "/");
                s_listener.Start();
                var listener = s_listener;
                new Thread(() => Serve(listener)) { IsBackground = true, Name = "CloudServer" }.Start();
                return s_baseUrl;
            }
        }

        static T Kept<T>(JObject kept, string name) where T : new()
        {
            return kept[name] == null ? new T() : kept[name].ToObject<T>();
        }

        // Writes what the server keeps back to its file, if it has one.
        static void Save()
        {
            lock (s_lock)
                if (s_file != null)
                    File.WriteAllText(s_file, new JObject { ["users"] = JObject.FromObject(s_users), ["tokens"] = JObject.FromObject(s_tokens),
                        ["buckets"] = JObject.FromObject(s_buckets), ["bodies"] = JObject.FromObject(s_bodies), ["lastNumber"] = s_lastNumber }.ToString());
        }

        /// <summary>Stops the server; what it kept stays only in its file.</summary>
        public static void Stop()
        {
            lock (s_lock)
            {
                if (s_listener == null)
                    return;
                s_listener.Close();
                s_listener = null;
                s_baseUrl = null;
            }
        }

        static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                Reply reply;
                try
                {
                    reply = Handle(ctx.Request);
                    if (reply.Status < 300 && ctx.Request.HttpMethod != "GET" && !ctx.Request.Url.AbsolutePath.EndsWith("/query"))
                        Save();
                }
                catch (Exception e) { reply = Error(400, "INVALID_INPUT_DATA", e.Message); }
                try
                {
                    byte[] data = reply.Bytes ?? (reply.Json == null ? new byte[0] : Encoding.UTF8.GetBytes(reply.Json.ToString(Formatting.None)));
                    ctx.Response.StatusCode = reply.Status;
                    ctx.Response.ContentType = reply.ContentType;
                    ctx.Response.ContentLength64 = data.Length;
                    ctx.Response.OutputStream.Write(data, 0, data.Length);
                    ctx.Response.Close();
                }
                catch (Exception) { }
            }
        }

        static Reply Error(int status, string code, string message = null)
        {
            return new Reply(status, new JObject { ["errorCode"] = code, ["message"] = message ?? code });
        }

        static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        static Reply Handle(HttpListenerRequest request)
        {
            byte[] raw;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                raw = ms.ToArray();
            }
            string path = request.Url.AbsolutePath.TrimEnd('/');
            string method = request.HttpMethod;
            string auth = request.Headers["Authorization"];
            lock (s_lock)
            {
                string me = null;
                if (auth != null && auth.StartsWith("Bearer "))
                    s_tokens.TryGetValue(auth.Substring(7), out me);

                Match m;
                if (path == "/api/oauth2/token" && method == "POST")
                    return Login(Json(raw));
                if ((m = s_userPath.Match(path)).Success)
                    return m.Groups[1].Success ? User(method, m.Groups[1].Value, me, raw) : Register(Json(raw));
                if ((m = s_bucketPath.Match(path)).Success)
                    return Bucket(m, method, me, raw, request.ContentType);
                string bodyKey;
                if (path.StartsWith("/published/") && method == "GET" && s_published.TryGetValue(path.Substring(11), out bodyKey) && s_bodies.ContainsKey(bodyKey))
                    return s_bodies[bodyKey];
                return Error(404, "NOT_FOUND", path);
            }
        }

        static JObject Json(byte[] raw)
        {
            return raw.Length == 0 ? new JObject() : JObject.Parse(Encoding.UTF8.GetString(raw));
        }

        static JObject FindUser(string loginName)
        {
            return s_users.Values.FirstOrDefault(u => (string)u["loginName"] == loginName);
        }

        static JObject Public(JObject user)
        {
            var copy = (JObject)user.DeepClone();
            copy.Remove("password");
            return copy;
        }

        static Reply Register(JObject body)
        {
            string loginName = (string)body["loginName"];
            if (string.IsNullOrEmpty(loginName) || string.IsNullOrEmpty((string)body["password"]))
                return Error(400, "INVALID_INPUT_DATA", "loginName and password are required");
            if (FindUser(loginName) != null)
                return Error(409, "USER_ALREADY_EXISTS");
            var user = (JObject)body.DeepClone();
            string id = Guid.NewGuid().ToString("N");
            user["userID"] = id;
            user["internalUserID"] = ++s_lastNumber;
            user["_created"] = Now();
            s_users[id] = user;
            return new Reply(201, new JObject { ["userID"] = id, ["loginName"] = loginName, ["internalUserID"] = user["internalUserID"] });
        }

        static Reply Login(JObject body)
        {
            var user = FindUser((string)body["username"]);
            if (user == null || (string)user["password"] != (string)body["password"])
                return Error(400, "invalid_grant", "The user was not found or the password is wrong");
            string token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            s_tokens[token] = (string)user["userID"];
            return new Reply(200, new JObject { ["id"] = user["userID"], ["access_token"] = token, ["expires_in"] = int.MaxValue, ["token_type"] = "Bearer" });
        }

        static Reply User(string method, string target, string me, byte[] raw)
        {
            string id = target == "me" ? me : target;
            JObject user;
            if (id == null || !s_users.TryGetValue(id, out user))
                return target == "me" ? Error(401, "UNAUTHORIZED") : Error(404, "USER_NOT_FOUND");
            if (method == "GET")
                return new Reply(200, Public(user));
            if (id != me)
                return Error(403, "WRONG_TOKEN");
            if (method == "DELETE")
            {
                s_users.Remove(id);
                foreach (var token in s_tokens.Where(t => t.Value == id).Select(t => t.Key).ToList())
                    s_tokens.Remove(token);
                return new Reply(204);
            }
            if (method != "POST")
                return Error(405, "METHOD_NOT_ALLOWED");
            var body = Json(raw);
            string loginName = (string)body["loginName"];
            if (loginName != null && loginName != (string)user["loginName"] && FindUser(loginName) != null)
                return Error(409, "USER_ALREADY_EXISTS");
            foreach (var p in body.Properties())
                if (p.Name != "userID" && p.Name != "internalUserID" && p.Name != "password")
                    user[p.Name] = p.Value.DeepClone();
            user["_modified"] = Now();
            return new Reply(200, new JObject { ["modifiedAt"] = user["_modified"] });
        }

        /// <summary>
        /// No bucket or object ACLs are kept here, so any caller, with or without a token, may
        /// create, read, replace or delete objects, unlike Kii Cloud, which checks ACLs on each of
        /// these calls.
        /// </summary>
        static Reply Bucket(Match m, string method, string me, byte[] raw, string contentType)
        {
            string key = m.Groups[1].Value;
            Dictionary<string, JObject> bucket;
            if (!s_buckets.TryGetValue(key, out bucket))
                bucket = new Dictionary<string, JObject>();

            if (m.Groups[2].Value == "query")
                return method == "POST" ? Query(bucket, Json(raw)) : Error(405, "METHOD_NOT_ALLOWED");
            if (!m.Groups[3].Success)
            {
                if (method != "POST")
                    return Error(405, "METHOD_NOT_ALLOWED");
                var created = Store(key, bucket, Guid.NewGuid().ToString("N"), Json(raw), me);
                return new Reply(201, new JObject { ["objectID"] = created["_id"], ["createdAt"] = created["_created"], ["dataType"] = "application/json" });
            }

            string id = m.Groups[3].Value;
            JObject obj;
            bucket.TryGetValue(id, out obj);
            string bodyKey = key + "/" + id;
            if (m.Groups[5].Success)
            {
                if (method != "POST")
                    return Error(405, "METHOD_NOT_ALLOWED");
                if (!s_bodies.ContainsKey(bodyKey))
                    return Error(404, "OBJECT_BODY_NOT_FOUND");
                string published = Guid.NewGuid().ToString("N");
                s_published[published] = bodyKey;
                return new Reply(201, new JObject { ["url"] = s_baseUrl + "/published/" + published });
            }
            if (m.Groups[4].Success)
            {
                if (obj == null)
                    return Error(404, "OBJECT_NOT_FOUND");
                if (method == "PUT")
                {
                    s_bodies[bodyKey] = new Reply(200) { Bytes = raw, ContentType = contentType ?? "application/octet-stream" };
                    return new Reply(200, new JObject { ["modifiedAt"] = Now() });
                }
                Reply body;
                return method == "GET" && s_bodies.TryGetValue(bodyKey, out body) ? body : Error(404, "OBJECT_BODY_NOT_FOUND");
            }
            switch (method)
            {
                case "GET":
                    return obj == null ? Error(404, "OBJECT_NOT_FOUND") : new Reply(200, obj);
                case "PUT":
                    var stored = Store(key, bucket, id, Json(raw), me);
                    return new Reply(obj == null ? 201 : 200, new JObject { ["createdAt"] = stored["_created"], ["modifiedAt"] = stored["_modified"] });
                case "DELETE":
                    if (obj == null)
                        return Error(404, "OBJECT_NOT_FOUND");
                    bucket.Remove(id);
                    s_bodies.Remove(bodyKey);
                    return new Reply(204);
            }
            return Error(405, "METHOD_NOT_ALLOWED");
        }

        static JObject Store(string key, Dictionary<string, JObject> bucket, string id, JObject body, string me)
        {
            JObject old;
            bucket.TryGetValue(id, out old);
            var obj = new JObject();
            foreach (var p in body.Properties())
                if (!p.Name.StartsWith("_"))
                    obj[p.Name] = p.Value.DeepClone();
            long now = Now();
            obj["_id"] = id;
            obj["_owner"] = old != null ? old["_owner"] : me;
            obj["_created"] = old != null ? old["_created"] : now;
            obj["_modified"] = now;
            obj["_version"] = old != null ? (int)old["_version"] + 1 : 1;
            bucket[id] = obj;
            s_buckets[key] = bucket;
            return obj;
        }

        static Reply Query(Dictionary<string, JObject> bucket, JObject body)
        {
            var query = body["bucketQuery"] as JObject ?? new JObject();
            IEnumerable<JObject> found = bucket.Values.Where(o => Matches(o, query["clause"]));
            string orderBy = (string)query["orderBy"];
            if (orderBy != null)
            {
                var byField = Comparer<JToken>.Create((a, b) => Compare(a, b) ?? (IsNull(a) ? -1 : IsNull(b) ? 1 : 0));
                found = (bool?)query["descending"] == true ? found.OrderByDescending(o => o[orderBy], byField) : found.OrderBy(o => o[orderBy], byField);
            }
            var list = found.ToList();
            // The pagination key here is the plain offset into the matched, sorted list rather
            // than an opaque key: with 450 matches and no bestEffortLimit, pages start at 0, 200
            // and 400, the first two give nextPaginationKey "200" and "400", and the last, holding
            // 50, gives none because 400 + 50 is not below 450.
            int start = body["paginationKey"] == null ? 0 : int.Parse((string)body["paginationKey"]);
            int limit = body["bestEffortLimit"] == null ? 200 : Math.Max(1, (int)body["bestEffortLimit"]);
            var page = list.Skip(start).Take(limit).ToList();
            var result = new JObject { ["queryDescription"] = "WHERE " + (query["clause"] ?? "all").ToString(Formatting.None), ["results"] = new JArray(page) };
            if (start + page.Count < list.Count)
                result["nextPaginationKey"] = (start + page.Count).ToString();
            return new Reply(200, result);
        }

        static bool IsNull(JToken t)
        {
            return t == null || t.Type == JTokenType.Null || t.Type == JTokenType.Undefined;
        }

        // Compares two JSON values of one kind (numbers, strings, booleans); null when they cannot be compared.
        static int? Compare(JToken a, JToken b)
        {
            if (IsNull(a) || IsNull(b))
                return IsNull(a) && IsNull(b) ? 0 : (int?)null;
            bool an = a.Type == JTokenType.Integer || a.Type == JTokenType.Float;
            bool bn = b.Type == JTokenType.Integer || b.Type == JTokenType.Float;
            if (an && bn)
                return ((double)a).CompareTo((double)b);
            if (a.Type == JTokenType.Boolean && b.Type == JTokenType.Boolean)
                return ((bool)a).CompareTo((bool)b);
            if (!an && !bn && a.Type != JTokenType.Boolean && b.Type != JTokenType.Boolean && a is JValue && b is JValue)
                return string.CompareOrdinal((string)a, (string)b);
            return null;
        }

        static bool Matches(JObject obj, JToken clause)
        {
            if (IsNull(clause))
                return true;
            string field = (string)clause["field"];
            JToken value = field == null ? null : obj[field];
            switch ((string)clause["type"])
            {
                case "all":
                    return true;
                case "and":
                    return clause["clauses"].All(c => Matches(obj, c));
                case "or":
                    return clause["clauses"].Any(c => Matches(obj, c));
                case "not":
                    return !Matches(obj, clause["clause"]);
                case "eq":
                    return Compare(value, clause["value"]) == 0;
                case "in":
                    return clause["values"].Any(v => Compare(value, v) == 0);
                case "prefix":
                    return value != null && value.Type == JTokenType.String && ((string)value).StartsWith((string)clause["prefix"], StringComparison.Ordinal);
                case "range":
                    if (IsNull(value))
                        return false;
                    if (clause["lowerLimit"] != null)
                    {
                        int? c = Compare(value, clause["lowerLimit"]);
                        if (c == null || c < 0 || c == 0 && (bool?)clause["lowerIncluded"] == false)
                            return false;
                    }
                    if (clause["upperLimit"] != null)
                    {
                        int? c = Compare(value, clause["upperLimit"]);
                        if (c == null || c > 0 || c == 0 && (bool?)clause["upperIncluded"] == false)
                            return false;
                    }
                    return true;
            }
            // Clause types outside this switch, such as Kii Cloud's hasField and geo clauses,
            // throw here, and Serve answers that with 400 INVALID_INPUT_DATA instead of running
            // the query.
            throw new ArgumentException("unknown clause type " + clause["type"]);
        }
    }
}
