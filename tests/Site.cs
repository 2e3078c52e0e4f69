using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>
/// Starts the example site with example/run.sh on 127.0.0.1 for the site tests, and stops it.
/// </summary>
public sealed class SiteFixture : IDisposable
{
	public const int Port = 18080;
	public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
	readonly Process process;

	public SiteFixture()
	{
		File.Delete(Path.Combine(Root, "example", "site.log"));
		var info = new ProcessStartInfo("bash", "example/run.sh") { WorkingDirectory = Root, UseShellExecute = false };
		info.EnvironmentVariables["PORT"] = Port.ToString();
		process = Process.Start(info);
		var client = new Client();
		for (int i = 0; i < 180 && client.Status != HttpStatusCode.NotFound; i++)
		{
			Thread.Sleep(1000);
			try { client.Send("/Nothing.do"); } catch (WebException) { }
		}
	}

	static string FindRoot(string dir)
	{
		return File.Exists(Path.Combine(dir, "example", "run.sh")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
	}

	public static string ReadLog()
	{
		using (var stream = new FileStream(Path.Combine(Root, "example", "site.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
		using (var reader = new StreamReader(stream))
			return reader.ReadToEnd();
	}

	public void Dispose()
	{
		// run.sh stops both servers when it gets TERM.
		Process.Start("kill", process.Id.ToString()).WaitForExit();
		process.WaitForExit(20000);
	}
}

[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<SiteFixture> { }

/// <summary>
/// A browser-like visitor with its own cookies; Send keeps the last answer's status, headers and body.
/// </summary>
public sealed class Client
{
	public readonly CookieContainer Cookies = new CookieContainer();
	public HttpStatusCode Status;
	public string Reason;
	public WebHeaderCollection Headers;
	public string Body;

	public string Send(string path, string form = null, Action<HttpWebRequest> setup = null)
	{
		var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + SiteFixture.Port + path);
		request.CookieContainer = Cookies;
		request.AllowAutoRedirect = false;
		request.Accept = "text/html";
		if (setup != null) setup(request);
		if (form != null)
		{
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			var bytes = Encoding.UTF8.GetBytes(form);
			using (var stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
		}
		HttpWebResponse response;
		try { response = (HttpWebResponse)request.GetResponse(); }
		catch (WebException ex) when (ex.Response != null) { response = (HttpWebResponse)ex.Response; }
		using (response)
		using (var reader = new StreamReader(response.GetResponseStream()))
		{
			Status = response.StatusCode;
			Reason = response.StatusDescription;
			Headers = response.Headers;
			return Body = reader.ReadToEnd();
		}
	}

	public static Client LoggedIn(string keys)
	{
		var client = new Client();
		client.Send("/pub/Login.do", "keys=" + keys);
		return client;
	}
}
