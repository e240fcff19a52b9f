// Stand-in for the app's REST server, which can't be had here: a small in-memory server that
// serves the routes the client code calls. Start it with a loopback address:
//   dotnet run --project stubs/Server -- http://127.0.0.1:5080
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Stubs
{
    public class Server
    {
        class Fail : Exception
        {
            public int Code;
            public Fail(int code, string message) : base(message) { Code = code; }
        }

        readonly Dictionary<string, List<Dictionary<string, object>>> tables = new Dictionary<string, List<Dictionary<string, object>>>
        {
            { "users", new List<Dictionary<string, object>>() }, { "places", new List<Dictionary<string, object>>() },
            { "logs", new List<Dictionary<string, object>>() }, { "comments", new List<Dictionary<string, object>>() }
        };
        readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        readonly List<(string type, byte[] data)> files = new List<(string, byte[])>();
        int next;

        public static void Main(string[] args)
        {
            Start(args[0]).WaitForShutdown();
        }

        public static WebApplication Start(string url)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            var server = new Server();
            app.Run(server.Handle);
            app.StartAsync().Wait();
            Console.WriteLine("Servidor en " + url);
            return app;
        }

        async Task Handle(HttpContext c)
        {
            var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
            var p = c.Request.Path.Value.Trim('/').Split('/');
            object result;
            lock (this)
            {
                try
                {
                    result = Route(c, c.Request.Method, p, form);
                }
                catch (Fail f)
                {
                    c.Response.StatusCode = f.Code;
                    result = new { error = new { code = f.Code, message = f.Message } };
                }
            }
            if (result is ValueTuple<string, byte[]> file)
            {
                c.Response.ContentType = file.Item1;
                await c.Response.Body.WriteAsync(file.Item2);
            }
            else
                await c.Response.WriteAsJsonAsync(result);
        }

        object Route(HttpContext c, string method, string[] p, IFormCollection form)
        {
            string get(string key) { return form != null && form.ContainsKey(key) ? (string)form[key] : c.Request.Query[key]; }
            bool post = method == "POST", put = method == "PUT";
            switch (p[0])
            {
                case "register":
                    if (string.IsNullOrEmpty(get("username")) || string.IsNullOrEmpty(get("email")) || string.IsNullOrEmpty(get("password")))
                        throw new Fail(400, "Faltan el usuario, el email o la contraseña");
                    if (form.ContainsKey("re-password") && get("re-password") != get("password"))
                        throw new Fail(400, "Las contraseñas no coinciden");
                    if (tables["users"].Any(u => Equals(u.GetValueOrDefault("username"), get("username")) || Equals(u.GetValueOrDefault("email"), get("email"))))
                        throw new Fail(400, "El usuario o el email ya están registrados");
                    return SignIn(c, Add(c, "users", form));
                case "login":
                    if (!post)
                    {
                        // Facebook can't be had here: the token stands for one Facebook account.
                        var account = tables["users"].FirstOrDefault(u => Equals(u.GetValueOrDefault("facebook_id"), get("access_token")))
                            ?? Add(c, "users", null);
                        account["facebook_id"] = get("access_token");
                        return SignIn(c, account);
                    }
                    var user = tables["users"].FirstOrDefault(u => (Equals(u.GetValueOrDefault("email"), get("email")) || Equals(u.GetValueOrDefault("username"), get("username")))
                        && Equals(u.GetValueOrDefault("password"), get("password")));
                    if (user == null)
                        throw new Fail(401, "Usuario o contraseña incorrectos");
                    return SignIn(c, user);
                case "check_access_token":
                    return Out("users", TokenUser(get("access_token")));
                case "me":
                    var me = TokenUser(Bearer(c));
                    if (p.Length > 1)
                        Fill(c, me, form);
                    return Out("users", me);
                case "forgot_password":
                    bool found = tables["users"].Any(u => Equals(u.GetValueOrDefault("username"), get("username")) || Equals(u.GetValueOrDefault("email"), get("username")));
                    Console.WriteLine("forgot_password {0}: {1}", get("username"), found ? "se enviaría un correo" : "no existe");
                    return new { found };
                case "files":
                    int n = int.Parse(p[1]);
                    if (n >= files.Count)
                        throw new Fail(404, "No existe");
                    return files[n];
            }
            if (!tables.ContainsKey(p[0]))
                throw new Fail(404, "No existe");
            if (p[0] == "places" && p.Length == 3 && p[2] == "count")
                return tables["places"].Count(r => Equals(r["accessible"], p[1]));
            if (p[0] == "places" && p.Length == 3)
            {
                Find("places", p[1]);
                if (post)
                    return Out("comments", Add(c, "comments", form, p[1]));
                return tables["comments"].Where(r => Equals(r["place_id"], p[1])).Reverse().Select(r => Out("comments", r)).ToList();
            }
            // Comment.Save sends to /comments/places/{place_id}/comments[/{id}].
            if (p[0] == "comments" && p.Length > 2)
                p = p.Length > 4 ? new[] { "comments", p[4], p[2] } : new[] { "comments", null, p[2] };
            if (post)
                return Out(p[0], Add(c, p[0], form, p.Length > 2 ? p[2] : null));
            if (put)
            {
                TokenUser(Bearer(c));
                var record = Find(p[0], p[1]);
                Fill(c, record, form);
                return Out(p[0], record);
            }
            if (p.Length > 1)
                return Out(p[0], Find(p[0], p[1]));
            return Search(c, p[0]);
        }

        object Search(HttpContext c, string table)
        {
            var q = c.Request.Query;
            IEnumerable<Dictionary<string, object>> rows = tables[table];
            foreach (var key in q.Keys.Where(k => !new[] { "limit", "latitude", "longitude", "q" }.Contains(k)))
                rows = rows.Where(r => Equals(r.GetValueOrDefault(key), (string)q[key]));
            if (!string.IsNullOrEmpty(q["q"]))
                rows = rows.Where(r => ((r.GetValueOrDefault("name") + " " + r.GetValueOrDefault("description")).Contains(q["q"], StringComparison.OrdinalIgnoreCase)));
            if (q.ContainsKey("latitude") && q.ContainsKey("longitude"))
            {
                double lat = Number(q["latitude"]), lng = Number(q["longitude"]);
                rows = rows.OrderBy(r => Math.Pow(Number(r.GetValueOrDefault("latitude")) - lat, 2)
                    + Math.Pow((Number(r.GetValueOrDefault("longitude")) - lng) * Math.Cos(lat * Math.PI / 180), 2));
            }
            if (q.ContainsKey("limit"))
                rows = rows.Take(int.Parse(q["limit"]));
            return rows.Select(r => Out(table, r)).ToList();
        }

        static double Number(object value)
        {
            double number;
            return double.TryParse(Convert.ToString(value), NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : 0;
        }

        Dictionary<string, object> Add(HttpContext c, string table, IFormCollection form, string placeId = null)
        {
            var record = new Dictionary<string, object> { { "id", (++next).ToString() }, { "created_at", DateTime.UtcNow.ToString("s") } };
            if (table != "users")
                record["user_id"] = TokenUser(Bearer(c))["id"];
            Fill(c, record, form);
            if (placeId != null)
                record["place_id"] = placeId;
            tables[table].Add(record);
            return record;
        }

        void Fill(HttpContext c, Dictionary<string, object> record, IFormCollection form)
        {
            if (form == null)
                return;
            foreach (var field in form.Where(f => !new[] { "Id", "user", "re-password" }.Contains(f.Key)
                && !(record.ContainsKey(f.Key) && new[] { "id", "user_id", "place_id", "created_at" }.Contains(f.Key))))
                record[field.Key] = (string)field.Value;
            foreach (var file in form.Files)
            {
                var data = new MemoryStream();
                file.CopyTo(data);
                files.Add((file.ContentType, data.ToArray()));
                record[file.Name] = new Dictionary<string, object> { { "url", string.Format("{0}://{1}/files/{2}", c.Request.Scheme, c.Request.Host, files.Count - 1) } };
            }
            record["updated_at"] = DateTime.UtcNow.ToString("s");
        }

        object SignIn(HttpContext c, Dictionary<string, object> user)
        {
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = (string)user["id"];
            return new { access_token = token, user = Out("users", user) };
        }

        static string Bearer(HttpContext c)
        {
            string header = c.Request.Headers.Authorization;
            return header != null && header.StartsWith("Bearer ") ? header.Substring(7) : null;
        }

        Dictionary<string, object> TokenUser(string token)
        {
            if (token == null || !tokens.ContainsKey(token))
                throw new Fail(401, "Sesión no válida, inicie sesión de nuevo");
            return Find("users", tokens[token]);
        }

        Dictionary<string, object> Find(string table, string id)
        {
            var record = tables[table].FirstOrDefault(r => Equals(r["id"], id));
            if (record == null)
                throw new Fail(404, "No existe");
            return record;
        }

        Dictionary<string, object> Out(string table, Dictionary<string, object> record)
        {
            var copy = new Dictionary<string, object>(record);
            if (table == "users")
            {
                copy.Remove("password");
                copy["accessible"] = tables["places"].Count(r => Equals(r["user_id"], record["id"]) && Equals(r.GetValueOrDefault("accessible"), "1"));
                copy["not_accessible"] = tables["places"].Count(r => Equals(r["user_id"], record["id"]) && Equals(r.GetValueOrDefault("accessible"), "0"));
            }
            if (table == "comments")
                copy["user"] = Out("users", Find("users", (string)record["user_id"]));
            return copy;
        }
    }
}
