// The water system's web portal: plain HTML pages with a little inline JS, served on 127.0.0.1
// (part of the water-system stand-in, see Program.cs).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace WaterSystem
{
    partial class Portal
    {
        private readonly Device device;
        private readonly string session = Guid.NewGuid().ToString("N");
        private static readonly string[] Days = { "sunday", "monday", "tuesday", "wednesday", "thursday", "friday", "saturday" };
        private static readonly Dictionary<string, string> Commands = new Dictionary<string, string>
        {
            { "Close valve -- OP_REQ_VLV_CLSVLV", Input("OwnerId") },
            { "Open valve -- OP_REQ_VLV_OPNVLV", Input("OwnerId") },
            { "Deletes a policy -- OP_REQ_DELETE_POLICY", Input("PolicyId") },
            { "Download firmware -- OP_REQ_DBM_WORKSET_DNLD", null },
            { "Set irrigation exists -- OP_REQ_ALG_CNF_IRRIG_SYS_EXISTS_SET", Input("data") },
            { "Sets next comm window in minutes -- OP_REQ_SMG_GEN_KEEP_ALIVE", Input("minutes") },
            { "Reset -- OP_REQ_SMG_RESET", Input("schedule") +
                "<span class=\"glyphicon glyphicon-calendar\" onclick=\"document.getElementsByName('command_params[schedule]')[0].value=new Date().toISOString()\">cal</span>" },
            { "Clear all leaks -- OP_REQ_ALG_CLEAR_ALL_LEAKS", "" },
            { "Delete valve error flag -- OP_REQ_CLEAN_VALVE_ERROR", "" },
            { "Enable -- OP_REQ_SMG_ENABLE", "" },
            { "Disable -- OP_REQ_SMG_DISABLE", "" },
        };

        public Portal(Device device)
        {
            this.device = device;
            Commands["Download firmware -- OP_REQ_DBM_WORKSET_DNLD"] =
                Select("ServerFileName", device.Builds.Select(b => b + "IL.bin")) + Select("bankID", new[] { "1", "2", "3" }) + Select("do_upgrade", new[] { "0", "1" });
        }

        private static string Input(string name)
        {
            return string.Format("<label>{0}</label><input name=\"command_params[{0}]\"><br>", name);
        }

        private static string Select(string name, IEnumerable<string> values)
        {
            return string.Format("<label>{0}</label><select name=\"command_params[{0}]\">{1}</select><br>", name,
                string.Concat(values.Select(v => string.Format("<option value=\"{0}\">{0}</option>", v))));
        }

        public void Start()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", Settings.PortalPort));
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                string html = Route(context.Request, context.Response);
                if (html != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(html);
                    context.Response.ContentType = "text/html; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("portal: " + e);
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }

        private static string Redirect(HttpListenerResponse response, string location)
        {
            response.StatusCode = 303;
            response.RedirectLocation = location;
            return null;
        }

        private static NameValueCollection Form(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return HttpUtility.ParseQueryString(reader.ReadToEnd());
        }

        private string Route(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            if (path == "/login" && request.HttpMethod == "POST")
            {
                NameValueCollection login = Form(request);
                string next = request.QueryString["next"] ?? "/water_systems/1";
                if (login["email"] != Settings.User || login["password"] != Settings.Password)
                    return LoginPage(next, true);
                response.SetCookie(new Cookie("ws_session", session, "/"));
                return Redirect(response, next);
            }
            if (request.Cookies["ws_session"]?.Value != session)
                return LoginPage(request.Url.PathAndQuery, false);
            string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || parts[0] != "water_systems")
                return Redirect(response, "/water_systems/1");
            string root = "/" + parts[0] + "/" + parts[1];
            string page = string.Join("/", parts.Skip(2));
            switch (page)
            {
                case "": return Page(root, "<h3>Water system " + parts[1] + "</h3><p>Firmware " + device.Firmware + "</p>");
                case "policy":
                    return request.HttpMethod == "POST" ? SubmitPolicy(root, Form(request), response) : PolicyPage(root, null);
                case "policy/delete":
                    device.Request("OP_REQ_DELETE_POLICY", new List<KeyValuePair<string, string>> { KV("PolicyId", request.QueryString["id"]) });
                    return Redirect(response, root + "/policy");
                case "commands":
                    if (request.HttpMethod == "POST")
                    {
                        NameValueCollection form = Form(request);
                        string name = form["command_name"] ?? "";
                        var fields = form.AllKeys.Where(k => k != null && k.StartsWith("command_params["))
                            .Select(k => KV(k.Substring(15, k.Length - 16), form[k])).ToList();
                        device.Request(name.Substring(name.IndexOf("-- ") + 3), fields);
                        return Redirect(response, root + "/commands");
                    }
                    return CommandsPage(root, request.QueryString["tab"]);
                case "commands/delete_waiting":
                    device.DeleteWaiting();
                    return Redirect(response, root + "/commands");
                case "commands/new": return NewCommandPage(root);
                case "edit": return EditPage(root);
                case "product": return ProductPage(root);
            }
            response.StatusCode = 404;
            return Page(root, "Not found");
        }

        private static KeyValuePair<string, string> KV(string key, string value)
        {
            return new KeyValuePair<string, string>(key, value ?? "");
        }

        private static string E(string text)
        {
            return WebUtility.HtmlEncode(text);
        }

        // every page after login: the menu is /html/body/div/div[4]/div/a[7] and its neighbours
        private static string Page(string root, string content, string afterMain = "")
        {
            var menu = new StringBuilder();
            foreach (var link in new[] { "", "Home", "policy", "Policy", "commands", "Commands", "edit", "Edit", "product", "Product", "commands?tab=norespond", "Events", "", "Logout" }
                .Select((v, i) => new { v, i }).GroupBy(x => x.i / 2).Select(g => g.Select(x => x.v).ToArray()))
                menu.AppendFormat("<a href=\"{0}\">{1}</a> ", link[1] == "Logout" ? "/logout" : root + (link[0] == "" ? "" : "/" + link[0]), link[1]);
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Water system</title><style>" +
                ".bootstrap-datetimepicker-widget{border:1px solid #888;padding:4px;margin:4px;width:320px}td,th{padding:2px 6px}span{cursor:pointer}</style></head><body>" +
                "<div><div>Water portal</div><div>" + E(Settings.User) + "</div><div></div><div><div>" + menu + "</div></div><div>" + content + "</div></div>" +
                afterMain + "</body></html>";
        }

        private string LoginPage(string next, bool failed)
        {
            return "<!DOCTYPE html><html><body><form method=\"post\" action=\"/login?next=" + E(Uri.EscapeDataString(next)) + "\">" +
                "<input id=\"user_email\" name=\"email\"> <input id=\"user_password\" name=\"password\" type=\"password\"> " +
                "<button id=\"login-btn\" type=\"submit\">Log in</button></form>" +
                (failed ? "<script>alert('Invalid credentials')</script>" : "") + "</body></html>";
        }

        private static string Content(Row row)
        {
            return E("{" + string.Join(", ", row.Fields.Select(f => "\"" + f.Key + "\"=>\"" + f.Value + "\"")) + "}");
        }

        private string CommandsPage(string root, string tab)
        {
            List<Row> rows;
            lock (device.Sync)
            {
                IEnumerable<Row> shown = device.Rows;
                if (tab == "norespond") shown = shown.Where(r => r.Request && !r.Answered);
                else if (tab != null) shown = Enumerable.Empty<Row>();
                rows = shown.Reverse().Take(60).ToList();
            }
            var html = new StringBuilder();
            html.AppendFormat("<a href=\"{0}/commands/new\">New</a> ", root);
            html.AppendFormat("<a href=\"#\" onclick=\"if(confirm('Are you sure?'))location='{0}/commands/delete_waiting';return false\">Delete waiting</a> ", root);
            html.AppendFormat("<a href=\"{0}/commands\">All commands</a> <a href=\"{0}/commands?tab=norespond\">No respond</a> ", root);
            html.AppendFormat("<a href=\"{0}/commands?tab=inprogress\">In progress</a> <a href=\"{0}/commands?tab=max_retries\">Max retries</a>", root);
            html.AppendFormat("<table class=\"table table-striped table-bordered\"><thead><tr><th>Version</th><th>Timezone</th></tr></thead>" +
                "<tbody><tr><td>{0}</td><td>{1}</td></tr></tbody></table>", device.Firmware, TimeZoneInfo.Local.Id);
            html.Append("<table class=\"table table-striped table-bordered\"><thead><tr><th>Id</th><th>Command</th><th>Content</th><th>Type</th>" +
                "<th>Status</th><th>Retries</th><th>User</th><th>Source</th><th>Priority</th><th>Time</th></tr></thead><tbody>");
            foreach (Row row in rows)
                html.AppendFormat("<tr class=\"{0}\"><td>{1}</td><td>{2}</td><td><div class=\"command_content\">{3}</div></td><td>{4}</td><td>{5}</td>" +
                    "<td>0</td><td>{6}</td><td>portal</td><td>1</td><td>{7}</td></tr>",
                    row.Request ? "blue_border" : "red_border", row.Id, row.Opcode, Content(row), row.Request ? "request" : "device",
                    row.Request && !row.Answered ? "waiting" : "done", E(Settings.User), row.Time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            html.Append("</tbody></table>");
            return Page(root, html.ToString());
        }

        private string NewCommandPage(string root)
        {
            string commands = string.Join(",", Commands.Select(c => HttpUtility.JavaScriptStringEncode(c.Key, true) + ":" + HttpUtility.JavaScriptStringEncode(c.Value, true)));
            return Page(root, "<input class=\"custom-combobox-input\" oninput=\"filter()\" autocomplete=\"off\">" +
                "<div id=\"ui-id-1\" style=\"display:none;cursor:pointer;border:1px solid #888\" onclick=\"choose()\"></div>" +
                "<form method=\"post\" action=\"" + root + "/commands\"><input type=\"hidden\" id=\"cn\" name=\"command_name\"><div id=\"fields\"></div>" +
                "<button type=\"submit\" id=\"new_command_button\">Create</button></form><script>var cmds={" + commands + "};" +
                "var inp=document.getElementsByClassName('custom-combobox-input')[0],menu=document.getElementById('ui-id-1');" +
                "function filter(){var v=inp.value.toLowerCase();var m=Object.keys(cmds).filter(function(n){return n.toLowerCase().indexOf(v)>=0;});" +
                "m.sort(function(a,b){return (b.toLowerCase()==v)-(a.toLowerCase()==v);});" +
                "if(v&&m.length){menu.innerText=m[0];menu.style.display='block';}else menu.style.display='none';}" +
                "function choose(){var n=menu.innerText;document.getElementById('cn').value=n;document.getElementById('fields').innerHTML=cmds[n];menu.style.display='none';inp.value=n;}</script>");
        }

        private string EditPage(string root)
        {
            string Group(string label, string value) =>
                "<div class=\"form-group\"><label class=\"col-sm-3  control-label\">" + label + "</label><div class=\"col-sm-9\">" + value + "</div></div>";
            return Page(root, "<form method=\"post\">" +
                Group("Meter model", "<input class=\"form-control\" value=\"'M-100'\">") +
                Group("Pulse ratio", "<input class=\"form-control\" value=\"" + Device.PulseRatio.ToString(CultureInfo.InvariantCulture) + "\">") +
                Group("Valve type", "<select class=\"form-control\"><option>Ball</option><option selected>Motorized</option></select>") +
                Group("Irrigation", "<label class=\"radio-inline\"><input type=\"radio\" name=\"irr\" checked>Yes</label><label class=\"radio-inline\"><input type=\"radio\" name=\"irr\">No</label>") +
                Group("Node ID", "<input class=\"form-control\" value=\"1\">") +
                "<input type=\"submit\" name=\"commit\" value=\"Update\"></form>");
        }

        private string ProductPage(string root)
        {
            string config = string.Format(CultureInfo.InvariantCulture, "{{\"vmaxConsump\"=>\"{0}\", \"vminConsump\"=>\"10\", \"pipeDiameter\"=>\"20\", \"maxFlowRate\"=>\"5000\"}}", Device.VmaxConsump);
            return Page(root, "<a href=\"" + root + "/edit\">Edit</a><div><h4 id=\"conf_OP_REQ_ALG_CNF_PIPE_DIAMETER_CONFIG_SET\">OP_REQ_ALG_CNF_PIPE_DIAMETER_CONFIG_SET</h4><pre>" + E(config) + "</pre></div>");
        }
    }
}
