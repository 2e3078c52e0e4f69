using System;
using PELLAFEN.XJSON.Core;
using Xunit;

public class JsonParserTests
{
	[Fact]
	public void SplitsTopLevelItemsAndRejectsMalformedText()
	{
		var parser = new JsonParser();
		Assert.Equal(new[] { "1", " \"a,\\\"]\"", " [2,{\"b\":3}]" }, parser.ParseArray("1, \"a,\\\"]\", [2,{\"b\":3}]"));
		var members = parser.ParseObject("\"a\":1, \"b\":[1,2]");
		Assert.Equal("1", members["a"]);
		Assert.Equal("[1,2]", members["b"]);
		Assert.Equal("2", parser.ParseObject("\"a\\\"b\\\\\":2")["a\\\"b\\\\"]);
		var ex = Assert.Throws<ArgumentException>(() => parser.ParseArray("[1,\"open"));
		Assert.False(string.IsNullOrEmpty(ex.Message));
		Assert.Throws<ArgumentException>(() => parser.ParseObject("1"));
	}
}
