// Stand-in for the sign-in service, which is not rebuilt here: a small HTTP server on this
// machine. It answers the app's cmsignin and getuserguid posts by looking the user up by the
// identity token in a users file, one user a line: TOKEN ROLE TENANT GUID. An unknown token gets
// isValid false.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LoginService
{
    public class SignInService : IDisposable
    {
        private readonly HttpListener mListener = new HttpListener();
        private readonly Dictionary<string, string[]> mUsers;

        public string Url { get; }
        public Action<string> Log { get; set; } = Console.WriteLine;

        public SignInService(string usersFile, string url)
        {
            mUsers = File.ReadAllLines(usersFile)
                .Select(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => fields.Length == 4 && !fields[0].StartsWith("#"))
                .ToDictionary(fields => fields[0]);
            Url = url.EndsWith("/") ? url : url + "/";
            mListener.Prefixes.Add(Url);
            mListener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            mListener.Close();
        }

        async Task Serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext context;
                try { context = await mListener.GetContextAsync(); }
                catch (Exception) { return; }

                string path = context.Request.Url.AbsolutePath.Trim('/');
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = await reader.ReadToEndAsync();
                Log(context.Request.HttpMethod + " /" + path + " " + body);

                var response = context.Response;
                if (context.Request.HttpMethod != "POST" || (path != "cmsignin" && path != "getuserguid"))
                {
                    response.StatusCode = 404;
                    response.Close();
                    continue;
                }

                string token = (string)JObject.Parse(body)["identityToken"] ?? "";
                var answer = mUsers.TryGetValue(token, out var user)
                    ? new { guid = user[3], role = user[1], tenant = user[2], isValid = true }
                    : new { guid = "", role = "", tenant = "", isValid = false };
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                response.ContentType = "application/json";
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
        }
    }

    public static class Program
    {
        /// <summary>Arguments: USERS_FILE [URL], the URL http://127.0.0.1:8085/ by default.</summary>
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: LoginService USERS_FILE [URL]");
                return;
            }
            using (var service = new SignInService(args[0], args.Length > 1 ? args[1] : "http://127.0.0.1:8085/"))
            {
                Console.WriteLine("sign-in service at " + service.Url);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
