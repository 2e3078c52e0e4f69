/*
 * Static helpers shared by the page base class and the mapping: configuration lookup, request and
 * exception logging, the login and validator exclusion lists, and the responses that tell the
 * client it must log in, was refused, or hit an error status. Configuration values come from one
 * named section read as a NameValueCollection. The two exclusion lists are built from that section
 * on first use and then kept in static fields, so later configuration edits do not reach them.
 * Logging goes through the Enterprise Library Logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Web;
using System.Configuration;
using System.Collections.Specialized;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Diagnostics;
using PELLAFEN.XJSON.Core;

namespace PELLAFEN.XHandler.Core
{
	public static class AppUtility
	{
		static Random random = new Random();
		static List<string> validexcludetypes = null;
		static List<string> excludetypes = null;

		/// <summary>
		/// Renders a form as "{key:value,...}" with password-like values masked,
		/// case-insensitively; for example, user=a and pwd=x give "{user:a,pwd:***}". An empty
		/// collection gives "" rather than "{}".
		/// </summary>
		static string nvConvert(NameValueCollection nv)
		{
			var str = new StringBuilder();
			foreach (var key in nv.AllKeys)
				str.AppendFormat("{0}:{1},", key, IsSecretKey(key) ? "***" : nv[key]);
			if (nv.AllKeys.Length > 0)
				str.Length -= 1;
			return str.Length > 0 ? str.Insert(0, "{").Append("}").ToString() : "";
		}

		static bool IsSecretKey(string key)
		{
			if (key == null) return false;
			var lower = key.ToLower();
			return lower.Contains("pass") || lower.Contains("pwd");
		}

		/// <summary>
		/// The configured list is a set of '|'-separated URL fragments, and a URL containing any
		/// non-empty fragment is not logged; for example, "/ping|/health" skips "/app/ping.ashx".
		/// </summary>
		internal static bool containsLogEx(string url)
		{
			var lglist = GetConfValue(Properties.Resources.ConfSectionName, Properties.Resources.ConfKey_LogExclude);
			if (string.IsNullOrEmpty(lglist)) return false;
			string[] logexcludes = lglist.Split('|');
			foreach (var item in logexcludes)
			{
				if (string.IsNullOrEmpty(item)) continue;
				if (url.Contains(item))
					return true;
			}
			return false;
		}

		internal static void Log(string errorcode)
		{
			var le = new LogEntry();
			var request = HttpContext.Current.Request;

			if (containsLogEx(request.RawUrl)) return;

			// The title is "[code] url ip:port sessionId". The message holds the referrer path and
			// the masked form, joined by a line break only when both exist.
			le.Title = string.Format("[{0}] {1} {2}:{3} {4}"
				, errorcode, request.RawUrl, request.UserHostAddress
				, request.Params["REMOTE_PORT"], HttpContext.Current.Session.SessionID);
			string strpost = nvConvert(request.Form);
			le.Message = string.Format("{0}{1}"
				, request.UrlReferrer == null ? "" : request.UrlReferrer.PathAndQuery + (strpost.Length > 0 ? "\r\n" : "")
				, strpost);
			if (le.Message.Length > 0)
				le.Message = "\r\n" + le.Message;
			Logger.Write(le);
		}

		/// <summary>
		/// The returned code runs from 0 to 99998 and only labels the log entry for the user
		/// message; it is not unique.
		/// </summary>
		internal static int Log(Exception ex)
		{
			var le = new LogEntry();
			int errorcode;
			// Random is not thread-safe, and requests log at the same time.
			lock (random) errorcode = random.Next(99999);
			le.Title = string.Format("Exception [{0}]", errorcode);
			le.Message = ex.ToString();
			le.Severity = TraceEventType.Error;
			Logger.Write(le);
			return errorcode;
		}

		/// <summary>
		/// Null or "" means pass, and any other text is the refusal message. Excluded types and an
		/// unset validator pass. A validator type that cannot be loaded, lacks a parameterless
		/// constructor or does not implement IContextValidator yields the no-validator message,
		/// which the page turns into a 403. A new validator is created on every call.
		/// </summary>
		internal static string ContextValidate(HttpContext context, Type type)
		{
			if (IsValidExclude(type)
				|| IsLoginExclude(type))
				return null;

			var validatorname = GetConfValue(Properties.Resources.ConfSectionName, Properties.Resources.ConfKey_Validator);
			if (string.IsNullOrEmpty(validatorname)) return validatorname;

			IContextValidator validator = null;
			try
			{
				var validatortype = Type.GetType(validatorname, false);
				validator = (IContextValidator)validatortype.GetConstructor(Type.EmptyTypes).Invoke(null);
			}
			catch
			{
			}
			if (validator == null) return Properties.Resources.MsgNoValidtor;

			validator.Context = context;
			if (!validator.IsValid)
				return validator.ErrorMessage;
			return "";
		}

		/// <summary>
		/// The list joins the built-in LoginExcludeHandlers resource with the configured names,
		/// trimmed, with blanks and duplicates dropped. Matching is on the exact, case-sensitive
		/// full type name, and any exception, such as a null type, gives false.
		/// </summary>
		internal static bool IsValidExclude(Type type)
		{
			try
			{
				var typename = type.FullName;
				if (validexcludetypes == null)
				{
					var handlerlist = Properties.Resources.LoginExcludeHandlers + ","
						+ GetConfValue(Properties.Resources.ConfSectionName, Properties.Resources.ConfKey_ValidExcludes);
					var typenames = handlerlist.Split(',');
					var list = new List<string>();
					foreach (var item in typenames)
					{
						var conft = item.Trim();
						if (conft == "" || list.Contains(conft)) continue;
						list.Add(conft);
					}
					// Published only once filled, so a concurrent request never reads a partial list.
					validexcludetypes = list;
				}
				return validexcludetypes.Contains(typename);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Built like the validator list, from the same built-in names plus a different
		/// configuration key. A type listed here skips the login, key and validator checks, while
		/// one listed only in the validator list still needs login.
		/// </summary>
		internal static bool IsLoginExclude(Type type)
		{
			try
			{
				var typename = type.FullName;
				if (excludetypes == null)
				{
					var handlerlist = Properties.Resources.LoginExcludeHandlers + ","
						+ GetConfValue(Properties.Resources.ConfSectionName, Properties.Resources.ConfKey_Excludes);
					var typenames = handlerlist.Split(',');
					var list = new List<string>();
					foreach (var item in typenames)
					{
						var conft = item.Trim();
						if (conft == "" || list.Contains(conft)) continue;
						list.Add(conft);
					}
					// Published only once filled, so a concurrent request never reads a partial list.
					excludetypes = list;
				}
				return excludetypes.Contains(typename);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// A missing section makes the indexer throw on null, and a section of another type fails
		/// the cast; both are caught and give null, as does an absent key.
		/// </summary>
		public static string GetConfValue(string section, string key)
		{
			var sct = ConfigurationManager.GetSection(section);
			try
			{
				return ((NameValueCollection)sct)[key];
			}
			catch
			{
				return null;
			}
		}

		public static object CreateDefaultObject(Type type)
		{
			try
			{
				return type.GetConstructor(Type.EmptyTypes).Invoke(null);
			}
			catch
			{
				return null;
			}
		}

		public static void Notify404()
		{
			Notify404(Properties.Resources.Error404);
		}

		public static void Notify404(string desc)
		{
			NotifyErrorStatus(404, desc);
		}

		public static void Notify500()
		{
			NotifyErrorStatus(500, Properties.Resources.Error500);
		}

		public static void Notify500(string message)
		{
			NotifyErrorStatus(500, message);
		}

		/// <summary>
		/// Only sets the status code and description; it writes no body and does not end the
		/// response.
		/// </summary>
		public static void NotifyErrorStatus(int statusCode,string statusDesc)
		{
			var context = HttpContext.Current;
			context.Response.StatusCode = statusCode;
			context.Response.StatusDescription = statusDesc;
		}

		/// <summary>
		/// The root application gives "" rather than "/", so AppPath + "/page" never starts with
		/// "//".
		/// </summary>
		public static string AppPath
		{
			get
			{
				return HttpContext.Current.Request.ApplicationPath == "/" ? "" : HttpContext.Current.Request.ApplicationPath;
			}
		}

		public static void NotifyLogin()
		{
			NotifyResponse(HandlerErrorType.NeedLogin
				, Properties.Resources.MsgLoginNotify, Properties.Resources.ConfKey_MsgLoginNotify
				, Properties.Resources.ConfKey_PageLoginNotify);
		}

		public static void NotifyAccessInvalid()
		{
			NotifyResponse(HandlerErrorType.AccessInvalid
				, Properties.Resources.MsgAccessInvalid, Properties.Resources.ConfKey_MsgAccessInvalid
				, Properties.Resources.ConfKey_PageAccessInvalid);
		}

		/// <summary>
		/// The configured message overrides the default. Requests carrying an X-Requested-With
		/// header get a JSON error header. Other requests are redirected to the configured page
		/// under AppPath, which ends the response. With no page configured, they get the notify
		/// script instead: bare if the client accepts JavaScript, wrapped in a script tag
		/// otherwise.
		/// </summary>
		static void NotifyResponse(HandlerErrorType errorType, string defaultMsg, string msgConfKey, string redirectUrlConfKey)
		{
			var json = new JsonSerializer();
			string errorMsg = GetConfValue(Properties.Resources.ConfSectionName, msgConfKey);
			if (string.IsNullOrEmpty(errorMsg))
			{
				errorMsg = defaultMsg;
			}
			// Both values are JSON-serialised, so they enter the script template as quoted
			// JavaScript strings.
			string script = string.Format(Properties.Resources.JsLoginNotify,
				json.Serialize(errorMsg),
				json.Serialize(LoginPage));
			bool isajax = !string.IsNullOrEmpty(HttpContext.Current.Request.Params["HTTP_X_REQUESTED_WITH"]);
			if (isajax)
			{
				HttpContext.Current.Response.AppendHeader(
                    Properties.Resources.Json_HeaderName, 
                    json.Serialize(new JsonObject().Add("error", new JsonObject().Add("loginPage", LoginPage).Add("errorType", errorType).Add("message", errorMsg))));
			}
			else
			{
				string redirectUrl = GetConfValue(Properties.Resources.ConfSectionName, redirectUrlConfKey);
				if (!string.IsNullOrEmpty(redirectUrl))
				{
					HttpContext.Current.Response.Redirect(string.Format("{0}{1}", AppPath, redirectUrl), true);
				}
				else
				{
					var accepttypes = HttpContext.Current.Request.AcceptTypes ?? new string[0];
					if (accepttypes.Contains("text/javascript")
					|| accepttypes.Contains("application/javascript"))
					{
						HttpContext.Current.Response.Write(script);
					}
					else
					{
						HttpContext.Current.Response.Write(string.Format("<script>{0}</script>", script));
					}
				}
			}
		}

		public static string LoginPage
		{
			get
			{
				return AppPath
					+ GetConfValue(Properties.Resources.ConfSectionName, Properties.Resources.ConfKey_PageLogin);
			}
		}

		/// <summary>
		/// Buffers the whole remote body before writing, then decodes it with Encoding.Default.
		/// </summary>
		public static void WriteUrlContent(string url)
		{
			List<byte> bytes = new List<byte>();
			using (var client = new WebClient())
			using (Stream stream = client.OpenRead(url))
			{
				while (true)
				{
					int value = stream.ReadByte();
					if (value == -1)
					{
						break;
					}
					bytes.Add((byte)value);
				}
			}
			HttpContext.Current.Response.Write(Encoding.Default.GetString(bytes.ToArray()));
		}

		/// <summary>
		/// Single quotes become &amp;#39; too, so the text can sit inside a single-quoted
		/// attribute.
		/// </summary>
		internal static string HtmlEncode(string s)
		{
			return HttpUtility.HtmlEncode(s).Replace("'", "&#39;");
		}
	}
}
