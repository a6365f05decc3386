/*
 * Runs the web site inside ASP.NET's own in-process host, so tests can send it HTTP requests
 * without a server. Start prepares the site folder (or an STO copy of it), puts this test assembly
 * in its bin and asks ApplicationHost for a SiteHost living in the site's new AppDomain. The
 * static Send runs in the test domain and forwards each request to that instance's Process, which
 * feeds a Request worker to HttpRuntime, waits for it to end and returns status, body, redirect
 * target and cookie. Send keeps the last cookie in a static field and sends it with every later
 * call, to either host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace Telrelor.Tests
{
    /// <summary>
    /// The web application (005) run in-process by ASP.NET's own host, as the site runs it: requests go
    /// through Global.asax, the sign-in, the routes, the controllers and the views.
    /// </summary>
    public class SiteHost : MarshalByRefObject
    {
        /// <summary>
        /// Each host is started once, on first use, and then shared by every test in the run.
        /// </summary>
        static readonly Lazy<SiteHost> host = new Lazy<SiteHost>(() => Start(false));
        static readonly Lazy<SiteHost> stoHost = new Lazy<SiteHost>(() => Start(true));

        public static SiteHost Site => host.Value;

        /// <summary>
        /// The site with STO mode on (a copy of the site folder whose Web.config says so)
        /// </summary>
        public static SiteHost StoSite => stoHost.Value;

        static SiteHost Start(bool sto)
        {
            // Reading Folder first makes the data copy and sets SCADA_STUB_DATA; environment
            // variables are process-wide, so the site's AppDomain created below sees it.
            _ = StubData.Folder;
            string site = Path.GetFullPath(Path.Combine(StubData.Repository, "Telrelor.Web.WebHMI"));
            // The STO copy holds only bin, Views, Scripts, Content, Global.asax and a rewritten
            // Web.config; it sits in the run's new data folder, so the non-overwriting copies do
            // not collide.
            if (sto)
            {
                string copy = StubData.In("site-sto");
                foreach (string dir in new[] { "bin", "Views", "Scripts", "Content" })
                {
                    StubData.Copy(Path.Combine(site, dir), Path.Combine(copy, dir));
                }
                File.Copy(Path.Combine(site, "Global.asax"), Path.Combine(copy, "Global.asax"));
                // Only the exact text "STOMode" value="false" is switched; if Web.config spells it
                // any other way, the copy keeps the setting unchanged.
                File.WriteAllText(Path.Combine(copy, "Web.config"), File.ReadAllText(Path.Combine(site, "Web.config")).Replace("\"STOMode\" value=\"false\"", "\"STOMode\" value=\"true\""));
                site = copy;
            }
            // ApplicationHost loads SiteHost in the new AppDomain from the site's bin, so the test
            // assembly is copied there first, overwriting an earlier copy.
            File.Copy(typeof(SiteHost).Assembly.Location, Path.Combine(site, "bin", Path.GetFileName(typeof(SiteHost).Assembly.Location)), true);
            return (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", site);
        }

        /// <summary>
        /// A null lease keeps the remoting proxy to this instance from expiring between tests.
        /// </summary>
        public override object InitializeLifetimeService() => null;


        /// <summary>
        /// Called through the proxy, this runs in the site's AppDomain and so names the log in the
        /// folder that host serves.
        /// </summary>
        public string LogFile => HttpRuntime.AppDomainAppPath + "App_Data/webhmi.log";

        /// <summary>
        /// The page of the connection went away (as the SignalR stand-in says when it stops asking)
        /// </summary>
        public void Disconnect(string connectionId)
        {
            new Telrelor.Web.WebHMI.Hubs.DashboardHub { Context = new Microsoft.AspNet.SignalR.HubCallerContext(connectionId) }.OnDisconnected(false).Wait();
        }

        /// <summary>
        /// The session cookie that the last answer set; sent with the next requests
        /// </summary>
        static string cookie;

        /// <summary>
        /// Defaults make a form POST as the operator account against the plain site; a null user
        /// sends no Authorization header.
        /// </summary>
        public static (int Status, string Body, string Location) Send(string method, string path, string body = null, string contentType = "application/x-www-form-urlencoded", string user = "operator:Operator1!", bool sto = false)
        {
            var result = (sto ? StoSite : Site).Process(method, path, body, contentType, user, cookie);
            // Example: an answer setting "id=abc" stores it, and the next call, even as another
            // user, sends it back; an answer without Set-Cookie leaves the stored value as it was.
            cookie = (string)result[3] ?? cookie;
            return ((int)result[0], (string)result[1], (string)result[2]);
        }

        /// <summary>
        /// The cookie parameter hides the static field, so the value used here is the one the
        /// caller stored in the test domain.
        /// </summary>
        public object[] Process(string method, string path, string body, string contentType, string user, string cookie)
        {
            var output = new StringWriter();
            var request = new Request(method, path, body, contentType, user, output) { Cookie = cookie };
            HttpRuntime.ProcessRequest(request);
            // If the request has not ended within 30 seconds, the wait gives up and whatever
            // output was written so far is returned.
            request.Done.WaitOne(TimeSpan.FromSeconds(30));
            return new object[] { request.Status, output.ToString(), request.Location, request.SetCookie };
        }

        class Request : SimpleWorkerRequest
        {
            readonly string method, body, contentType, user, path, query;
            readonly TextWriter output;
            public int Status = 200;
            public string Location, Cookie, SetCookie;
            public readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);

            /// <summary>
            /// "/Map/GetMapPins?a=1" gives the base page "Map/GetMapPins" and query "a=1"; a path
            /// without '?' gives an empty query.
            /// </summary>
            public Request(string method, string path, string body, string contentType, string user, TextWriter output)
                : base(path.Split('?')[0].TrimStart('/'), path.Contains("?") ? path.Substring(path.IndexOf('?') + 1) : "", output)
            {
                this.method = method;
                this.output = output;
                this.path = path.Split('?')[0];
                this.query = path.Contains("?") ? path.Substring(path.IndexOf('?') + 1) : "";
                this.body = body ?? "";
                this.contentType = contentType;
                this.user = user;
            }

            public override string GetHttpVerbName() => method;
            public override string GetUriPath() => path;
            public override string GetFilePath() => path;
            public override string GetPathInfo() => "";
            public override string GetQueryString() => query;
            public override string GetRawUrl() => path + (query == "" ? "" : "?" + query);
            public override byte[] GetPreloadedEntityBody() => Encoding.UTF8.GetBytes(body);
            public override bool IsEntireEntityBodyIsPreloaded() => true;
            public override void SendStatus(int statusCode, string statusDescription) => Status = statusCode;
            public override void SendResponseFromFile(string filename, long offset, long length) => output.Write(File.ReadAllText(filename));
            /// <summary>
            /// Releases the wait in Process once ASP.NET has finished the response.
            /// </summary>
            public override void EndOfRequest() { base.EndOfRequest(); Done.Set(); }

            public override void SendKnownResponseHeader(int index, string value)
            {
                if (index == HeaderLocation) Location = value;
                // Only the part before the first ';' is kept, e.g. "id=abc; path=/" keeps
                // "id=abc", the form a Cookie request header takes.
                if (index == HeaderSetCookie) SetCookie = value.Split(';')[0];
            }

            public override void SendUnknownResponseHeader(string name, string value)
            {
                if (name == "Set-Cookie") SetCookie = value.Split(';')[0];
            }

            public override string GetKnownRequestHeader(int index)
            {
                switch (index)
                {
                    // Content type and length are declared only for POST, so a GET never presents
                    // a body.
                    case HeaderContentType: return method == "POST" ? contentType : null;
                    case HeaderContentLength: return method == "POST" ? Encoding.UTF8.GetByteCount(body).ToString() : null;
                    case HeaderCookie: return Cookie;
                    case HeaderAuthorization: return user == null ? null : "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user));
                    default: return base.GetKnownRequestHeader(index);
                }
            }
        }
    }
}
