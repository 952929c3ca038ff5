// The portal's policy page: the policy form, its recurring and exception tabs, and the two
// date/time pickers that PortalController clicks through (part of the water-system stand-in).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace WaterSystem
{
    partial class Portal
    {
        private const string PickerScript = @"
var kind='DEFAULT',P=[null,null],views=['datepicker-days','datepicker-months','datepicker-years','timepicker-picker','timepicker-hours','timepicker-minutes'];
var names=['January','February','March','April','May','June','July','August','September','October','November','December'];
function setKind(k){kind=k;document.getElementById('kind').value=k;document.getElementById('kindlabel').innerText=k;}
function tab(t){document.getElementById('recurring').style.display=t=='recurring'?'':'none';document.getElementById('exceptions').style.display=t=='exceptions'?'':'none';}
function W(i){return document.getElementsByClassName('bootstrap-datetimepicker-widget')[i];}
function q(i,c){return W(i).getElementsByClassName(c)[0];}
function pad(n){return (n<10?'0':'')+n;}
function openPicker(i){var o=W(1-i);o.style.display='none';o.classList.remove('picker-open');
 if(!P[i]){var d=new Date();P[i]={y:d.getFullYear(),m:d.getMonth(),d:d.getDate(),h:0,mi:0,vy:d.getFullYear(),vm:d.getMonth()};}
 W(i).style.display='block';W(i).classList.add('picker-open');show(i,kind=='ONETIME'?'datepicker-days':'timepicker-picker');}
function show(i,v){var p=P[i];views.forEach(function(c){q(i,c).style.display=c==v?'block':'none';});
 q(i,'toggle').style.display=kind=='ONETIME'&&v.indexOf('date')==0?'block':'none';
 if(v=='datepicker-days'){q(i,'days-switch').innerText=names[p.vm]+' '+p.vy;var t=new Date(),first=new Date(p.vy,p.vm,1).getDay(),n=new Date(p.vy,p.vm+1,0).getDate(),h='<tr>';
  for(var b=0;b<first;b++)h+='<td class=""old""></td>';
  for(var d=1;d<=n;d++){if((first+d-1)%7==0&&d>1)h+='</tr><tr>';var today=p.vy==t.getFullYear()&&p.vm==t.getMonth()&&d==t.getDate();
   h+='<td class=""'+(today?'day active today':'day')+'"" onclick=""pickDay('+i+','+d+')"">'+d+'</td>';}
  q(i,'days-body').innerHTML=h+'</tr>';}
 if(v=='datepicker-months')q(i,'months-switch').innerText=p.vy;
 if(v=='datepicker-years'){var s=p.vy-p.vy%10,h='';q(i,'years-switch').innerText=s+'-'+(s+9);
  for(var y=s;y<s+10;y++)h+='<span onclick=""P['+i+'].vy='+y+';show('+i+',\'datepicker-months\')"">'+y+'</span> ';q(i,'years-body').innerHTML=h;}
 if(v=='timepicker-picker'){q(i,'timepicker-hour').innerText=pad(p.h);q(i,'timepicker-minute').innerText=pad(p.mi);}}
function update(i){var p=P[i];document.getElementById(i?'policy_end_date':'policy_start_date').value=
 (kind=='ONETIME'?p.y+'-'+pad(p.m+1)+'-'+pad(p.d)+' ':'')+pad(p.h)+':'+pad(p.mi);}
function pickDay(i,d){P[i].y=P[i].vy;P[i].m=P[i].vm;P[i].d=d;update(i);}
function pickMonth(i,m){P[i].vm=m;show(i,'datepicker-days');}
function pickHour(i,h){P[i].h=h;update(i);show(i,'timepicker-picker');}
function pickMinute(i,m){P[i].mi=m;update(i);show(i,'timepicker-picker');}";

        private static string Picker(int i)
        {
            var html = new StringBuilder("<div class=\"bootstrap-datetimepicker-widget\" style=\"display:none\">");
            html.AppendFormat("<div class=\"datepicker-days\"><table><thead><tr><th class=\"picker-switch days-switch\" onclick=\"show({0},'datepicker-months')\"></th></tr></thead><tbody class=\"days-body\"></tbody></table></div>", i);
            html.AppendFormat("<div class=\"datepicker-months\"><table><thead><tr><th class=\"picker-switch months-switch\" onclick=\"show({0},'datepicker-years')\"></th></tr></thead><tbody><tr><td>", i);
            foreach (var month in CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedMonthNames.Take(12).Select((name, m) => new { name, m }))
                html.AppendFormat("<span onclick=\"pickMonth({0},{1})\">{2}</span> ", i, month.m, month.name);
            html.Append("</td></tr></tbody></table></div>");
            html.Append("<div class=\"datepicker-years\"><table><thead><tr><th class=\"picker-switch years-switch\"></th></tr></thead><tbody><tr><td class=\"years-body\"></td></tr></tbody></table></div>");
            html.AppendFormat("<ul class=\"toggle\"><li class=\"picker-switch\"><a onclick=\"show({0},'timepicker-picker')\"><span class=\"glyphicon glyphicon-time\">time</span></a></li></ul>", i);
            html.AppendFormat("<div class=\"timepicker-picker\"><span class=\"timepicker-hour\" onclick=\"show({0},'timepicker-hours')\">00</span>:<span class=\"timepicker-minute\" onclick=\"show({0},'timepicker-minutes')\">00</span></div>", i);
            html.Append("<div class=\"timepicker-hours\"><table><tbody>");
            for (int r = 0; r < 6; r++)
                html.Append("<tr>" + string.Concat(Enumerable.Range(r * 4, 4).Select(h => string.Format("<td class=\"hour\" onclick=\"pickHour({0},{1})\">{1:00}</td>", i, h))) + "</tr>");
            html.Append("</tbody></table></div><div class=\"timepicker-minutes\"><table><tbody>");
            for (int r = 0; r < 3; r++)
                html.Append("<tr>" + string.Concat(Enumerable.Range(r * 4, 4).Select(m => string.Format("<td class=\"minute\" onclick=\"pickMinute({0},{1})\">{1:00}</td>", i, m * 5))) + "</tr>");
            return html.Append("</tbody></table></div></div>").ToString();
        }

        private static string Radio(string name, string id, string value, string label, bool check = false)
        {
            return string.Format("<input type=\"radio\" name=\"{0}\" id=\"{1}\" value=\"{2}\"{4}><label for=\"{1}\">{3}</label> ", name, id, value, label, check ? " checked" : "");
        }

        private string PolicyTable(string root, string type)
        {
            var rows = new StringBuilder();
            lock (device.Sync)
                foreach (Policy p in device.Policies.Where(p => p.Type == type))
                    rows.AppendFormat("<tr><td>{0}</td><td>{1}</td><td><span class=\"glyphicon glyphicon-remove\" onclick=\"if(confirm('Are you sure?'))location='{2}/policy/delete?id={0}'\">x</span></td></tr>",
                        p.Id, WebUtility.HtmlEncode(p.Name), root);
            return "<table class=\"table table-striped table-bordered event_history_table\"><thead><tr><th>Id</th><th>Name</th><th></th></tr></thead><tbody>" + rows + "</tbody></table>";
        }

        private string PolicyPage(string root, string error)
        {
            var form = new StringBuilder();
            if (error != null)
                form.Append("<div class=\"panel panel-warning\">Error: " + WebUtility.HtmlEncode(error) + "</div>");
            form.Append("<button type=\"button\" class=\"fc-create_new_recurring-button\" onclick=\"setKind('PERIODIC')\">Add Recurring Policy</button> ");
            form.Append("<button type=\"button\" class=\"fc-create_new_exception-button\" onclick=\"setKind('ONETIME')\">Add Exception</button>");
            form.Append("<form method=\"post\" action=\"" + root + "/policy\"><p>Editing: <b id=\"kindlabel\">DEFAULT</b></p><input type=\"hidden\" id=\"kind\" name=\"kind\" value=\"DEFAULT\">");
            form.Append("<p>Name <input id=\"policy_name\" name=\"name\"></p><p>Valve ");
            form.Append(Radio("valve", "policy_valve_status_0", "CLOSE", "CLOSE", true) + Radio("valve", "policy_valve_status_1", "OPEN", "OPEN"));
            form.Append("</p><p>Auto shut-off " + Radio("shutoff", "auto_shutoff_on", "TRUE", "on", true) + Radio("shutoff", "auto_shutoff_off", "FALSE", "off"));
            form.Append("</p><p>Detection " + Radio("mode", "policy_detection_mode_fixed", "FIXED", "fixed", true) + Radio("mode", "policy_detection_mode_adaptive", "ADAPTIVE", "adaptive"));
            form.Append("</p><p>Warning <input id=\"policy_warning_thresholds\" name=\"warning\"> Close <input id=\"policy_closed_thresholds\" name=\"close\"></p><p>Algorithm ");
            form.Append(Radio("algo", "policy_algo_mode_0", "EVENT_BASED", "event based", true) + Radio("algo", "policy_algo_mode_1", "CUMULATIVE", "cumulative"));
            form.Append("</p><p>Learning " + Radio("learn", "policy_do_not_learn_0", "LEARN", "learn", true) + Radio("learn", "policy_do_not_learn_1", "DO_NOT_LEARN", "do not learn") + "</p>");
            form.Append("<div id=\"date_start\">Start <input id=\"policy_start_date\" name=\"start\" autocomplete=\"off\"><span class=\"glyphicon glyphicon-calendar\" onclick=\"openPicker(0)\">cal</span></div>");
            form.Append("<div id=\"date_end\">End <input id=\"policy_end_date\" name=\"end\" autocomplete=\"off\"><span class=\"glyphicon glyphicon-calendar\" onclick=\"openPicker(1)\">cal</span></div><p>");
            foreach (string day in Days)
                form.AppendFormat("<input type=\"checkbox\" id=\"{0}\" name=\"days\" value=\"{0}\"><label for=\"{0}\">{0}</label> ", day);
            form.Append("</p><input type=\"submit\" name=\"commit\" value=\"Save\" onclick=\"return this.form.kind.value!='DEFAULT'||confirm('You are about to change the default policy. Are you sure?')\"></form>");
            form.Append("<p><a href=\"#\" onclick=\"tab('recurring');return false\">Recurring Policy</a> <a href=\"#\" onclick=\"tab('exceptions');return false\">Policy Exceptions</a></p>");
            form.Append("<div id=\"recurring\" style=\"display:none\"><a href=\"#\" onclick=\"setKind('PERIODIC');return false\">Add Recurring Policy</a>" + PolicyTable(root, "PERIODIC") + "</div>");
            form.Append("<div id=\"exceptions\" style=\"display:none\"><a href=\"#\" onclick=\"setKind('ONETIME');return false\">Add Exception</a>" + PolicyTable(root, "ONETIME") + "</div>");
            form.Append("<script>" + PickerScript + "</script>");
            return Page(root, form.ToString(), Picker(0) + Picker(1));
        }

        private string SubmitPolicy(string root, NameValueCollection form, HttpListenerResponse response)
        {
            var policy = new Policy
            {
                Type = form["kind"] ?? "DEFAULT", Name = form["name"] ?? "", ValveClose = form["valve"] == "CLOSE",
                AutoShutOff = form["shutoff"] == "TRUE", Fixed = form["mode"] != "ADAPTIVE", Cumulative = form["algo"] == "CUMULATIVE",
                Learn = form["learn"] != "DO_NOT_LEARN",
            };
            if (policy.Fixed && !(int.TryParse(form["warning"], out policy.Warning) && int.TryParse(form["close"], out policy.Close)))
                return PolicyPage(root, "thresholds must be whole numbers");
            if (policy.Type == "PERIODIC")
            {
                if (!TimeSpan.TryParseExact(form["start"] ?? "", "hh\\:mm", CultureInfo.InvariantCulture, out policy.StartTime) ||
                    !TimeSpan.TryParseExact(form["end"] ?? "", "hh\\:mm", CultureInfo.InvariantCulture, out TimeSpan end))
                    return PolicyPage(root, "start and end times are required");
                policy.Duration = (int)((end - policy.StartTime).TotalMinutes + 1440) % 1440;
                foreach (string day in form.GetValues("days") ?? new string[0])
                    policy.Days.Add((DayOfWeek)Array.IndexOf(Days, day));
                if (policy.Days.Count == 0 || policy.Duration == 0)
                    return PolicyPage(root, "days and a time window are required");
            }
            else if (policy.Type == "ONETIME")
            {
                if (!DateTime.TryParseExact(form["start"] ?? "", "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out policy.Start) ||
                    !DateTime.TryParseExact(form["end"] ?? "", "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out policy.End) ||
                    policy.End <= policy.Start)
                    return PolicyPage(root, "start and end dates are required, the end after the start");
            }
            var fields = new List<KeyValuePair<string, string>>
            {
                KV("PolicyType", policy.Type), KV("PolicyName", policy.Name), KV("ValveAction", policy.ValveClose ? "CLOSE" : "OPEN"),
                KV("AutoShutOff", policy.AutoShutOff ? "TRUE" : "FALSE"), KV("DetectionMode", policy.Fixed ? (policy.Cumulative ? "CUMULATIVE" : "EVENT_BASED") : "ADAPTIVE"),
                KV("WarningThreshold", policy.Warning.ToString()), KV("CloseThreshold", policy.Close.ToString()), KV("Learn", policy.Learn ? "1" : "0"),
                KV("Start", form["start"]), KV("End", form["end"]), KV("Days", string.Join(",", form.GetValues("days") ?? new string[0])),
            };
            device.Request("OP_REQ_POLICY_SET", fields, policy);
            return Redirect(response, root + "/policy");
        }
    }
}
