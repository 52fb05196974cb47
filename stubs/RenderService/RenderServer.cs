// Stand-in for the VallaLin render service at Common.server_url, which can't be had here (its sign-in,
// credits and AI renderer): a plain HttpListener on 127.0.0.1 at a free port, its state in memory,
// answering every request the plug-in makes in the shapes that its callers read.
// Accounts come from accounts.json and the render-mode config from config.json beside this file.
// Billing stands in unpaid: an account has only the credit its data gives, and a task spends the free
// reward first. The renderer stands in plainly: a finished artwork's image is its task's structure image.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace RenderService
{
    public class RenderServer : IDisposable
    {
        private class RenderTask
        {
            public string Id;
            public string UserId;
            public string CreateTime;
            public string Status = "RUNNING";
            public bool Read;
            public JObject Argument;
        }

        private class Artwork
        {
            public string Id;
            public string SubTaskId;
            public bool IsPublic;
            public RenderTask Task;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly JArray accounts = JArray.Parse(ReadData("accounts.json"));
        private readonly Dictionary<string, JObject> users = new Dictionary<string, JObject>();
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private readonly List<Artwork> artworks = new List<Artwork>();
        private int lastId;

        public RenderServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (Bitmap cover = new Bitmap(64, 64))
            using (MemoryStream png = new MemoryStream())
            {
                Graphics.FromImage(cover).Clear(Color.LightGray);
                cover.Save(png, ImageFormat.Png);
                files["cover.png"] = png.ToArray();
            }

            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>The address to set Common.server_url to.</summary>
        public string Url { get; }

        public void Dispose()
        {
            listener.Close();
        }

        private static string ReadData(string name)
        {
            using (StreamReader reader = new StreamReader(typeof(RenderServer).Assembly.GetManifestResourceStream("RenderService." + name)))
            {
                return reader.ReadToEnd();
            }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Handle(context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            byte[] file;
            if (path.StartsWith("/files/") && files.TryGetValue(Uri.UnescapeDataString(path.Substring("/files/".Length)), out file))
            {
                Send(context, file, "image/png");
                return;
            }

            JObject body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                body = text.Length > 0 ? JObject.Parse(text) : new JObject();
            }

            JObject user;
            JObject answer;
            if (path == "/v1/auth/mail-login")
            {
                answer = Login((string)body["email"], (string)body["password"]);
            }
            else if (!users.TryGetValue(context.Request.Headers["xauthorization"] ?? "", out user))
            {
                answer = Refuse("The account is not logged in");
            }
            else
            {
                answer = Answer(path, body, user);
            }

            if (answer == null)
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            Send(context, Encoding.UTF8.GetBytes(answer.ToString()), "application/json");
        }

        private static void Send(HttpListenerContext context, byte[] content, string contentType)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = content.Length;
            context.Response.OutputStream.Write(content, 0, content.Length);
            context.Response.Close();
        }

        private static JObject Ok(JToken data)
        {
            return new JObject { ["success"] = true, ["data"] = data };
        }

        private static JObject Refuse(string errorMessage)
        {
            return new JObject { ["success"] = false, ["error_message"] = errorMessage };
        }

        private string NextId()
        {
            return (++lastId).ToString();
        }

        private JObject Login(string email, string password)
        {
            JObject account = accounts.Children<JObject>().FirstOrDefault(a =>
                string.Equals((string)a["user_info"]["email"], email, StringComparison.OrdinalIgnoreCase) && (string)a["password"] == password);
            if (account == null)
            {
                return Refuse("Incorrect email or password");
            }
            string token = Guid.NewGuid().ToString("N");
            JObject userInfo = (JObject)account["user_info"];
            users[token] = userInfo;
            return Ok(new JObject { ["access_token"] = token, ["user_id"] = userInfo["id"], ["user_info"] = userInfo.DeepClone() });
        }

        private JObject Answer(string path, JObject body, JObject user)
        {
            string id = path.Substring(path.LastIndexOf('/') + 1);
            List<Artwork> mine = artworks.Where(a => a.Task.UserId == (string)user["id"]).ToList();
            Artwork artwork = mine.FirstOrDefault(a => a.Id == id);

            if (path == "/v1/myself")
            {
                return Ok(user.DeepClone());
            }
            if (path == "/v1/render_mode/config")
            {
                return Ok(JObject.Parse(ReadData("config.json").Replace("{base}", Url)));
            }
            if (path == "/v1/upload_file/image")
            {
                string name = (string)body["file_name"];
                files[name] = Convert.FromBase64String((string)body["base64"]);
                return Ok(Url + "/files/" + Uri.EscapeDataString(name));
            }
            if (path == "/v1/task/render_generation/create")
            {
                return CreateTask(body, user);
            }
            if (path.StartsWith("/v1/artwork/list_by_task/"))
            {
                return Ok(Show(mine.Where(a => a.Task.Id == id).ToList()));
            }
            if (path == "/v1/artwork/detail_page")
            {
                int pageSize = (int)body["page_size"];
                List<Artwork> page = mine.Skip(((int)body["page_no"] - 1) * pageSize).Take(pageSize).ToList();
                return Ok(new JObject { ["list"] = Show(page), ["total"] = mine.Count });
            }
            if (path.StartsWith("/v1/artwork/public/") || path.StartsWith("/v1/artwork/delete/"))
            {
                if (artwork == null)
                {
                    return Refuse("No such artwork");
                }
                if (path.StartsWith("/v1/artwork/public/"))
                {
                    artwork.IsPublic = (bool)body["is_public"];
                }
                else
                {
                    artworks.Remove(artwork);
                }
                return new JObject { ["success"] = true };
            }
            return null;
        }

        private JObject CreateTask(JObject body, JObject user)
        {
            int count = (int)body["output_image_count"];
            int reward = (int)user["reward"];
            int credit = (int)user["credit"];
            if (count > reward + credit)
            {
                return Refuse("Not enough credits for " + count + " images");
            }
            int fromReward = Math.Min(count, reward);
            user["reward"] = reward - fromReward;
            user["credit"] = credit - (count - fromReward);

            RenderTask task = new RenderTask
            {
                Id = NextId(),
                UserId = (string)user["id"],
                CreateTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                Argument = body
            };
            // newest first
            for (int i = 0; i < count; i++)
            {
                artworks.Insert(i, new Artwork { Id = NextId(), SubTaskId = task.Id + "-" + (i + 1), Task = task });
            }
            return Ok(new JObject { ["task_id"] = task.Id });
        }

        /// <summary>Artworks as the service lists them: a task reads RUNNING the first time, FINISHED from then on.</summary>
        private JArray Show(List<Artwork> shown)
        {
            foreach (RenderTask task in shown.Select(a => a.Task).Distinct().ToList())
            {
                if (task.Read)
                {
                    task.Status = "FINISHED";
                }
                task.Read = true;
            }
            return new JArray(shown.Select(a => new JObject
            {
                ["id"] = a.Id,
                ["task_id"] = a.Task.Id,
                ["sub_task_id"] = a.SubTaskId,
                ["img_url"] = a.Task.Status == "FINISHED" ? a.Task.Argument["struct_image_url"] : null,
                ["is_public"] = a.IsPublic,
                ["task"] = new JObject
                {
                    ["id"] = a.Task.Id,
                    ["status"] = a.Task.Status,
                    ["create_time_utc"] = a.Task.CreateTime,
                    ["render_mode_argument"] = a.Task.Argument
                }
            }));
        }
    }
}
