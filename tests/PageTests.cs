using System;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

[Collection("site")]
public class PageTests
{
	static string Save(Client client, string item)
	{
		return client.Send("/pub/Save.do", "action=save&password=secret&item=" + Uri.EscapeDataString(item));
	}

	[Fact]
	public void AnswersThePageResultAndErrors()
	{
		var client = Client.LoggedIn("x,editor");
		Assert.Equal("{\"Name\":\"Pen\",\"Date\":\"2024-02-29\"}", Save(client, "{\"Name\":\"Pen\",\"Date\":\"2024-02-29\"}"));
		Assert.Equal("{\"data\":\"Pen\",\"script\":\"saved()\"}", client.Headers["X-JSON"]);
		Assert.Equal("no-cache", client.Headers["Cache-Control"]);

		Assert.Equal("", Save(client, "{\"Name\":\"\"}"));
		Assert.Equal("{\"error\":{\"script\":null,\"errorType\":3,\"message\":\"The name is empty\"}}", client.Headers["X-JSON"]);

		Save(client, "not json");
		var code = Regex.Match(client.Headers["X-JSON"], "^{\"error\":{\"errorType\":0,\"message\":\"An error occurred \\(code (\\d+)\\)\\.\"}}$").Groups[1].Value;
		Assert.NotEqual("", code);
		Assert.Contains("Error Exception [" + code + "] System.ArgumentException", SiteFixture.ReadLog());
	}

	[Fact]
	public void NeedsLoginAndAMatchingKey()
	{
		// The "pub" mapping skips HandlerDo's login gate, so this notice comes from the page.
		Assert.StartsWith("<script>", Save(new Client(), "{}"));
		var client = Client.LoggedIn("x");
		Save(client, "{\"Name\":\"Pen\"}");
		Assert.Equal(HttpStatusCode.Found, client.Status);
		Assert.Equal("/Default.aspx", client.Headers["Location"]);
	}

	[Fact]
	public void MarkupPageUsesTheHelpersWithoutLogin()
	{
		Assert.Equal("<p>a&nbsp;&amp;&nbsp;&#39;b&#39;&quot;</p>\n<script>var text = \"a & 'b'\\\"\";</script>",
			new Client().Send("/Default.aspx?action=sHoW&text=a%20%26%20'b'%22").Trim());
	}

	[Fact]
	public void LogsRequestsWithMaskedPasswords()
	{
		var client = Client.LoggedIn("editor");
		Save(client, "{\"Name\":\"Log\"}");
		var session = client.Cookies.GetCookies(new Uri("http://127.0.0.1:" + SiteFixture.Port))["ASP.NET_SessionId"].Value;
		var log = SiteFixture.ReadLog();
		Assert.Matches(@"\[200\] /pub/Save\.do 127\.0\.0\.1:\d+ " + session + @" \r?\n\{action:save,password:\*\*\*,item:\{""Name"":""Log""\}\}", log);
		Assert.DoesNotContain("/pub/Login.do", log);
	}

	[Fact]
	public void WritesTheContentOfAUrlOnTheSite()
	{
		var client = Client.LoggedIn("");
		Assert.Equal("<p>hi</p>\n<script>var text = \"hi\";</script>", client.Send("/admin/Fetch.do?path=" + Uri.EscapeDataString("Default.aspx?action=show&text=hi")).Trim());
	}
}
