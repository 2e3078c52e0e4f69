using System.Net;
using Xunit;

[Collection("site")]
public class HandlerDoTests
{
	const string Notice = "alert(\"Please log in first.\");top.location.href=\"/pub/Login.do\";";

	[Fact]
	public void RoutesThroughThePathMapping()
	{
		var client = Client.LoggedIn("");
		Assert.Equal("OK", client.Send("/pub/Login.do", "keys="));
		Assert.Equal("OK", client.Send("/Login.do"));
		// "admin" is not mapped: the root mapping gets admin/Fetch, i.e. Example.Admin.FetchHandler, which
		// needs login.
		Assert.StartsWith("<script>", new Client().Send("/admin/Fetch.do"));
		// Example.HelloHandler is missing under "pub", so the root mapping finds Example.Pub.HelloHandler,
		// also once the miss is cached.
		Assert.Equal("Hello", client.Send("/pub/Hello.do"));
		Assert.Equal("Hello", client.Send("/pub/Hello.do"));
		Assert.Equal("Hello", client.Send("/Pub/Hello.DO"));
		client.Send("/pub/Hello.do/x");
		Assert.Equal(HttpStatusCode.NotFound, client.Status);
		client.Send("/Hello.do");
		Assert.Equal(HttpStatusCode.NotFound, client.Status);
	}

	[Fact]
	public void AsksForLoginFirst()
	{
		var client = new Client();
		Assert.Equal("<script>" + Notice + "</script>", client.Send("/pub/Hello.do"));
		Assert.Equal(Notice, client.Send("/pub/Hello.do", null, r => r.Accept = "text/javascript"));
		Assert.Equal("", client.Send("/pub/Hello.do", null, r => r.Headers["X-Requested-With"] = "XMLHttpRequest"));
		Assert.Equal("{\"error\":{\"loginPage\":\"/pub/Login.do\",\"errorType\":1,\"message\":\"Please log in first.\"}}",
			client.Headers["X-JSON"]);
		client.Send("/pub/Login.do", "keys=");
		Assert.Equal("Hello", client.Send("/pub/Hello.do"));
	}

	[Fact]
	public void RejectsAForeignReferer()
	{
		var client = Client.LoggedIn("");
		client.Send("/pub/Hello.do", null, r => r.Referer = "http://elsewhere.example/page");
		Assert.Equal(HttpStatusCode.Forbidden, client.Status);
		Assert.Equal("The request comes from another site", client.Reason);
		Assert.Equal("Hello", client.Send("/pub/Hello.do", null, r => r.Referer = "http://127.0.0.1:" + SiteFixture.Port + "/"));
	}
}
