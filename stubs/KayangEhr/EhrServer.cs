// Stand-in for the EHR system's web API (KayangWebApi) that SyncWorkClassInfo posts to, on 127.0.0.1:
// StartSession gives a new token for the right account and password; PutData takes the rows of
// funcId 13 (attendance totals), 14 (shifts) and 15 (attendance) for a valid token and keeps them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace KayangEhr
{
    public sealed class EhrServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string account, password;
        readonly HashSet<string> tokens = new HashSet<string>();

        /// <summary>The rows taken, by funcId.</summary>
        public readonly Dictionary<string, List<JsonNode>> Rows = new Dictionary<string, List<JsonNode>>
        {
            ["13"] = new List<JsonNode>(), ["14"] = new List<JsonNode>(), ["15"] = new List<JsonNode>()
        };

        public EhrServer(int port, string account, string password)
        {
            this.account = account;
            this.password = password;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose() => listener.Close();

        async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JsonObject answer;
                lock (Rows)
                    answer = Answer(context.Request.Url.AbsolutePath, body);
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
                context.Response.ContentType = "application/json;charset=utf-8";
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }
        }

        JsonObject Answer(string path, string body)
        {
            JsonNode request;
            try { request = JsonNode.Parse(body); }
            catch (JsonException) { return Reply("1", "请求不是JSON", ""); }
            if (path == "/KayangWebApi/Data/StartSession")
            {
                if ((string)request?["acc"] != account || (string)request?["pwd"] != password)
                    return Reply("1", "账号或密码错误", "");
                string token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                return Reply("0", "登录成功", token);
            }
            if (path != "/KayangWebApi/Data/PutData")
                return Reply("1", "接口不存在:" + path, "");
            if (!tokens.Contains((string)request?["accessToken"] ?? ""))
                return Reply("2", "accessToken无效", "");
            string funcId = (string)request["funcId"] ?? "";
            if (!Rows.ContainsKey(funcId))
                return Reply("3", "funcId无效:" + funcId, "");
            JsonNode[] rows = (request["bizData"] as JsonArray)?.ToArray() ?? new JsonNode[0];
            foreach (JsonNode row in rows)
                if (string.IsNullOrEmpty((string)row?["OAID"]) || !DateTime.TryParse((string)row["Term"], out _))
                    return Reply("4", "OAID或Term无效:" + row?.ToJsonString(), "");
            Rows[funcId].AddRange(rows.Select(r => r.DeepClone()));
            Console.WriteLine("考勤汇总(13):{0} 排班(14):{1} 考勤(15):{2}", Rows["13"].Count, Rows["14"].Count, Rows["15"].Count);
            return Reply("0", "成功", rows.Length.ToString());
        }

        static JsonObject Reply(string msgId, string msg, string result) =>
            new JsonObject { ["MsgId"] = msgId, ["Msg"] = msg, ["Result"] = result };
    }
}
