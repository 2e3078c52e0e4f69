using System;
using System.Web;
using System.Web.SessionState;
using PELLAFEN.XHandler.Core;

namespace Example
{
	/// <summary>
	/// Reached through the "pub" mapping, which is flagged 0, so it needs no login. Stores the login
	/// session value and the posted comma-separated keys under the core's default session names.
	/// </summary>
	public class LoginHandler : IHttpHandler, IRequiresSessionState
	{
		public bool IsReusable { get { return false; } }

		public void ProcessRequest(HttpContext context)
		{
			context.Session["IsLogined"] = true;
			context.Session["IdKeys"] = (context.Request.Form["keys"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			context.Response.Write("OK");
		}
	}

	/// <summary>
	/// A request whose Referer names another host than the request's own is not valid.
	/// </summary>
	public class RefererValidator : IContextValidator
	{
		public HttpContext Context { get; set; }

		public bool IsValid
		{
			get { return Context.Request.UrlReferrer == null || Context.Request.UrlReferrer.Host == Context.Request.Url.Host; }
		}

		public string ErrorMessage
		{
			get { return "The request comes from another site"; }
		}
	}
}

namespace Example.Admin
{
	/// <summary>
	/// Reached through the root mapping ("admin" is not mapped): writes the page at ?path= of this site.
	/// </summary>
	public class FetchHandler : IHttpHandler
	{
		public bool IsReusable { get { return false; } }

		public void ProcessRequest(HttpContext context)
		{
			AppUtility.WriteUrlContent(context.Request.Url.GetLeftPart(UriPartial.Authority) + AppUtility.AppPath + "/" + context.Request.QueryString["path"]);
		}
	}
}

namespace Example.Pub
{
	/// <summary>
	/// Not found under the "pub" mapping, so /pub/Hello.do is retried on the root mapping.
	/// </summary>
	public class HelloHandler : IHttpHandler
	{
		public bool IsReusable { get { return false; } }

		public void ProcessRequest(HttpContext context)
		{
			context.Response.Write("Hello");
		}
	}
}
