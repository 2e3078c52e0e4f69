/*
 * Base page that gates each request on login, per-page session keys and an optional configured
 * validator, then runs the page and reports the outcome to the client through a JSON response
 * header and an optional JSON body. Subclasses read the request through the action and parameter
 * helpers, and set the X* fields and ResponseJsonObject while their ProcessRequest override runs.
 * The sealed ProcessRequest(HttpContext) then turns those fields into the response. Action names
 * and the action field name are read once per page instance and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using PELLAFEN.XJSON.Core;

namespace PELLAFEN.XHandler.Core
{
	public class AWebPage : Page
	{
		/// <summary>
		/// Null means not yet read. The lazy getters below store the lowered value, or "" when it
		/// is absent, so each source is read at most once per instance.
		/// </summary>
		private string getActionName = null;
		private string postActionName = null;
		private string actionFieldName = null;
		private JsonSerializer serializer = new JsonSerializer();

		/// <summary>
		/// True when the session holds any non-null value under the configured key name, falling
		/// back to the resource default. Any exception while reading, such as no session being
		/// available, counts as not logged in.
		/// </summary>
		protected bool IsLogined
		{
			get
			{
				try
				{
					return Context.Session[AppUtility.GetConfValue(Properties.Resources.ConfSectionName, Properties.Resources.ConfKey_IsLoginedSessionName)
						?? Properties.Resources.IsLoginedSessionName] != null;
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// A page that lists no identifications passes. Otherwise the session value must be a
		/// string sequence sharing at least one entry: a page with {"a","b"} and a session with
		/// {"b"} passes, while a session with {"c"} or no value fails.
		/// </summary>
		bool HasKeys
		{
			get
			{
				if (Identifications == null || Identifications.Count() < 1) return true;
				var keysessionname = AppUtility.GetConfValue(Properties.Resources.ConfSectionName, Properties.Resources.ConfKey_IdKeysSessionName)
						?? Properties.Resources.IdKeysSessionName;
				var keys = Context.Session[keysessionname] as IEnumerable<string>;
				if (keys == null || keys.Count() < 1) return false;
				return keys.Intersect(Identifications).Count() > 0;
			}
		}

		protected string AppPath
		{
			get
			{
				return AppUtility.AppPath;
			}
		}

		/// <summary>
		/// Both sides are lowercased, so the match ignores case, and an empty name never matches.
		/// </summary>
		protected bool IsPostFor(string actionName)
		{
			return !string.IsNullOrEmpty(actionName) 
				&& Context.Request.HttpMethod == "POST"
				&& PostActionName == actionName.ToLower();
		}

		protected bool IsGetFor(string actionName)
		{
			return !string.IsNullOrEmpty(actionName)
				&& Context.Request.HttpMethod == "GET"
				&& GetActionName == actionName.ToLower();
		}

		string PostActionName
		{
			get
			{
				if (postActionName == null)
				{
					postActionName = (Context.Request.Form[ActionFieldName] ?? "").ToLower();
				}
				return postActionName;
			}
		}
		string GetActionName
		{
			get
			{
				if (getActionName == null)
				{
					getActionName = (Context.Request.QueryString[ActionFieldName] ?? "").ToLower();
				}
				return getActionName;
			}
		}

		public virtual IEnumerable<string> Identifications
		{
			get { return null; }
		}

		/// <summary>
		/// Unlike IsPostFor and IsGetFor, this ignores the HTTP method and matches either the query
		/// string or the form value.
		/// </summary>
		public bool IsAction(string actionName)
		{
			return GetActionName == actionName.ToLower()
				|| PostActionName == actionName.ToLower();
		}

		string ActionFieldName
		{
			get
			{
				if (actionFieldName == null)
				{
					actionFieldName = AppUtility.GetConfValue(Properties.Resources.ConfSectionName,
						Properties.Resources.ConfKey_ActionName)
						?? Properties.Resources.ActionName;
				}
				return actionFieldName;
			}
		}

		protected string F(string name)
		{
			return Context.Request.Form[name] ?? "";
		}
		protected string Q(string name)
		{
			return Context.Request.QueryString[name] ?? "";
		}
		/// <summary>
		/// The query string wins over the form when both carry the name; a name missing from both
		/// gives "".
		/// </summary>
		protected string P(string name)
		{
			return Context.Request.QueryString[name]
					?? Context.Request.Form[name]
					?? "";
		}

		protected JsonSerializer JsonSerializer
		{
			get
			{
				return serializer;
			}
		}

		protected object FromJSON(string json, Type targetType)
		{
			return JsonSerializer.Deserialize(json, targetType
				, JsonDateStringFormat);
		}
		protected object FromJSON(string json, Type targetType,string dateFormat)
		{
			return JsonSerializer.Deserialize(json, targetType
				, dateFormat);
		}
		protected T FromJSON<T>(string json)
		{
			return JsonSerializer.Deserialize<T>(json, JsonDateStringFormat);
		}
		protected T FromJSON<T>(string json,string dateFormat)
		{
			return JsonSerializer.Deserialize<T>(json, dateFormat);
		}
		protected string ToJSON(object data)
		{
			return JsonSerializer.Serialize(data, JsonDateStringFormat);
		}
		protected string ToJSON(object data,string dateFormat)
		{
			return JsonSerializer.Serialize(data, dateFormat);
		}

		protected string JsString(string str)
		{
			// Strips only the two enclosing JSON quotes, so the escaped text can be placed inside an
			// existing JS string; null stays "null".
			string json = ToJSON(str);
			return str == null ? json : json.Substring(1, json.Length - 2);
		}
		protected string HtmlEncode(string txt)
		{
			return HtmlEncode(txt, true);
		}
		protected string HtmlEncode(string txt, bool space2Entity)
		{
			return space2Entity ? AppUtility.HtmlEncode(txt).Replace(" ", "&nbsp;") 
				: AppUtility.HtmlEncode(txt);
		}

		/// <summary>
		/// These are set by the subclass while its ProcessRequest runs, then read by the sealed
		/// ProcessRequest to build the header and body.
		/// </summary>
		protected object ResponseJsonObject = null;
		protected object XJsonObject = null;
		protected string XScript = null;
		protected string XErrorScript = null;
		protected string XErrorMessage = null;

		string jsonDateStringFormat = null;
		/// <summary>
		/// The setter also pushes the format into the shared serializer, so the overloads without a
		/// dateFormat use it.
		/// </summary>
		protected string JsonDateStringFormat
		{
			get
			{
				return jsonDateStringFormat;
			}
			set
			{
				jsonDateStringFormat = value;
				JsonSerializer.DateFormat = value;
			}
		}

		/// <summary>
		/// Checks run in this order: login, keys, validator. The login and key checks are skipped
		/// when the class one level above the runtime type is a configured login exclusion.
		/// </summary>
		public sealed override void ProcessRequest(HttpContext context)
		{
			if (!IsLogined && !AppUtility.IsLoginExclude(GetType().BaseType))
			{
				AppUtility.Log("000");
				AppUtility.NotifyLogin();
			}
			else if (!HasKeys && !AppUtility.IsLoginExclude(GetType().BaseType))
			{
				AppUtility.Log("001");
				AppUtility.NotifyAccessInvalid();
			}
			else
			{
				var vmsg = AppUtility.ContextValidate(context, GetType().BaseType);
				if (!string.IsNullOrEmpty(vmsg))
				{
					AppUtility.Log("403");
					AppUtility.NotifyErrorStatus(403,vmsg);
				}
				else
				{
					AppUtility.Log(context.Response.StatusCode.ToString());
					var xjson = new JsonObject();
					try
					{
						context.Response.AppendHeader("Cache-Control", "no-cache");
						context.Response.AppendHeader("Pragma", "no-cache");
						context.Response.AppendHeader("Expires", "0");
						ProcessRequest();
					}
					catch (Exception ex)
					{
						// The random code from the exception log goes into the client message so
						// it can be matched to the log entry. The error entry added here blocks
						// the later error and data branches.
						var exc = string.Format(Properties.Resources.UnHandledException,
										AppUtility.Log(ex));
						xjson.Add("error", new JsonObject()
										.Add("errorType", HandlerErrorType.Exception)
										.Add("message", exc));
					}
					if (xjson.Count < 1 && (!string.IsNullOrEmpty(XErrorScript) || !string.IsNullOrEmpty(XErrorMessage)))
					{
						xjson.Add("error", new JsonObject()
							.Add("script", XErrorScript)
							.Add("errorType", HandlerErrorType.Other)
							.Add("message", XErrorMessage));
					}
					// Data and script are sent only when no error entry was added.
					if (xjson.Count < 1)
					{
						if (XJsonObject != null)
						{
							xjson.Add("data", XJsonObject);
						}
						if (!string.IsNullOrEmpty(XScript))
						{
							xjson.Add("script", XScript);
						}
					}

					if (xjson.Count > 0)
					{
						context.Response.AppendHeader(Properties.Resources.Json_HeaderName,
							JsonSerializer.Serialize(xjson));
					}
					if (ResponseJsonObject != null)
					{
						context.Response.Write(ToJSON(ResponseJsonObject));
					}
				}
			}
		}

		/// <summary>
		/// The default runs the standard Page processing; an override that does not call it skips
		/// the page lifecycle.
		/// </summary>
		public virtual void ProcessRequest()
		{
			base.ProcessRequest(Context);
		}
	}
}
