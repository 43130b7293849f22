// Stand-in for the GarteLix web service (a sign-in and billing service that is not rebuilt).
// A plain HTTP server on 127.0.0.1 that takes each request DTO GarteLix.DataService sends
// (POST /json/reply/{RequestDtoName}, and the plain, unencrypted envelope the ServiceStack
// stand-in sends to /json/reply/EncryptedMessage), and serves Upgrade.xml for the update check.
// It stores bug reports in a folder. It grants nothing paid: sign-in, registration, password,
// PIN and order requests are refused, services answer the free edition with no expiry, and no
// product, broker, ad or notice is listed. GET or POST /stop stops it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using GarteLix.MSG;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarteLixService
{
    public class StandInServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly ManualResetEvent stopped = new ManualResetEvent(false);
        Thread loop;
        int bugReportCount;

        public StandInServer(int port, string bugReportFolder, string appVersion)
        {
            Port = port;
            BugReportFolder = bugReportFolder;
            AppVersion = appVersion;
            listener.Prefixes.Add(BaseUrl);
        }

        public int Port { get; private set; }

        /// <summary>http://127.0.0.1:port/</summary>
        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }

        /// <summary>Where each bug report's zip (and a .txt with user and description) is stored.</summary>
        public string BugReportFolder { get; private set; }

        /// <summary>The AppVersion the served Upgrade.xml announces.</summary>
        public string AppVersion { get; set; }

        public void Start()
        {
            Directory.CreateDirectory(BugReportFolder);
            listener.Start();
            loop = new Thread(Listen) { IsBackground = true, Name = "GarteLixService" };
            loop.Start();
        }

        /// <summary>Blocks until /stop is requested or the time limit passes; true when /stop came.</summary>
        public bool WaitForStop(TimeSpan limit)
        {
            return stopped.WaitOne(limit);
        }

        public void Dispose()
        {
            stopped.Set();
            try { listener.Close(); } catch (Exception) { }
        }

        void Listen()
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
                    return; // listener closed
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                Console.WriteLine("{0} {1}", context.Request.HttpMethod, path);
                if (path == "/stop")
                {
                    Write(context, 200, "text/plain", "stopping");
                    stopped.Set();
                    return;
                }
                if (path.Equals("/Upgrade.xml", StringComparison.OrdinalIgnoreCase))
                {
                    // One element per line: the update check reads the line holding <AppVersion>.
                    string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Upgrade>\n  <AppVersion>"
                        + AppVersion + "</AppVersion>\n</Upgrade>\n";
                    Write(context, 200, "text/xml", xml);
                    return;
                }
                // The predefined route, under whatever base path "ServiceBaseUrl" gives.
                const string route = "/json/reply/";
                int at = path.IndexOf(route, StringComparison.Ordinal);
                if (context.Request.HttpMethod != "POST" || at < 0)
                {
                    Error(context, 404, "NotFound", "No such page on the stand-in service: " + path);
                    return;
                }

                string name = path.Substring(at + route.Length);
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                if (name == "EncryptedMessage")
                {
                    // Plain envelope of the ServiceStack stand-in: no decryption takes place.
                    var envelope = JObject.Parse(body);
                    name = (string)envelope["RequestName"];
                    body = (string)envelope["Body"];
                }
                Answer(context, name, body);
            }
            catch (Exception ex)
            {
                try { Error(context, 500, ex.GetType().Name, ex.Message); } catch (Exception) { }
            }
        }

        void Answer(HttpListenerContext context, string name, string body)
        {
            switch (name)
            {
                case nameof(ReportBugREQ):
                    StoreBugReport(JsonConvert.DeserializeObject<ReportBugREQ>(body));
                    Json(context, new ReportBugANS());
                    return;
                case nameof(GetUsersServicesREQ):
                    var services = JsonConvert.DeserializeObject<GetUsersServicesREQ>(body);
                    Json(context, new GetUsersServicesANS
                    {
                        UsersService = new UserServiceInfo { UserName = services.UserName, VipType = VipType.Free }
                    });
                    return;
                case nameof(GetUsersServices2REQ):
                    var services2 = JsonConvert.DeserializeObject<GetUsersServices2REQ>(body);
                    Json(context, new GetUsersServices2ANS { UserName = services2.UserName, Services = new List<PurchasedService>() });
                    return;
                case nameof(GetIsUserNameExistsREQ):
                    Json(context, new GetIsUserNameExistsANS { Exists = false });
                    return;
                case nameof(GetUsersCountREQ):
                    Json(context, new GetUsersCountANS { Count = 0 });
                    return;
                case nameof(GetAllBrokersREQ):
                    Json(context, new GetAllBrokersANS { Brokers = new List<BrokerInfo>() });
                    return;
                case nameof(GetAllProductsREQ):
                    Json(context, new GetAllProductsANS { Products = new List<Product>() });
                    return;
                case nameof(QueryADREQ):
                    Json(context, new QueryADANS { ADs = new List<AD>() });
                    return;
                case nameof(QueryReportNoticeREQ):
                    var notice = JsonConvert.DeserializeObject<QueryReportNoticeREQ>(body);
                    Json(context, new QueryReportNoticeANS { MesList = new List<string>(), LastID = notice.LastID });
                    return;
                case nameof(CheckPINCodeREQ):
                    Json(context, new CheckPINCodeANS { IsValid = false });
                    return;
                case nameof(GetContentREQ):
                    Error(context, 404, "NotFound", "The stand-in service holds no content.");
                    return;
                case nameof(LogInREQ):
                    Error(context, 401, "NotAvailable", "The stand-in service offers no sign-in.");
                    return;
                case nameof(UserRegisterREQ):
                case nameof(ChangePasswordREQ):
                case nameof(ResetPasswordREQ):
                case nameof(ModifyUserInfoREQ):
                case nameof(SendPhonePINCodeREQ):
                    Error(context, 403, "NotAvailable", "The stand-in service keeps no user accounts.");
                    return;
                case nameof(GenerateNewOrderREQ):
                    Error(context, 403, "NotAvailable", "The stand-in service takes no orders.");
                    return;
                default:
                    Error(context, 404, "NotFound", "Unknown request: " + name);
                    return;
            }
        }

        void StoreBugReport(ReportBugREQ req)
        {
            int n = Interlocked.Increment(ref bugReportCount);
            string stem = Path.Combine(BugReportFolder, DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + "_" + n);
            if (req.AttachmentContent != null)
                File.WriteAllBytes(stem + ".zip", req.AttachmentContent);
            File.WriteAllText(stem + ".txt", "UserName: " + req.UserName + "\nDescription: " + req.Description + "\n", Encoding.UTF8);
        }

        static void Json(HttpListenerContext context, object answer)
        {
            Write(context, 200, "application/json", JsonConvert.SerializeObject(answer));
        }

        static void Error(HttpListenerContext context, int status, string errorCode, string message)
        {
            var answer = new JObject { ["ResponseStatus"] = new JObject { ["ErrorCode"] = errorCode, ["Message"] = message } };
            Write(context, status, "application/json", answer.ToString(Formatting.None));
        }

        static void Write(HttpListenerContext context, int status, string contentType, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
