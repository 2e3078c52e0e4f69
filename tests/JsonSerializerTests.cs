using System;
using System.Collections.Generic;
using PELLAFEN.XJSON.Core;
using Xunit;

public class JsonSerializerTests
{
	public enum Kind { None, Book, Pen }

	public class Item
	{
		public string Text { get; set; }
		public double Price { get; set; }
		public bool Sold { get; set; }
		public Kind Kind { get; set; }
		public DateTime Date { get; set; }
		public List<Item> Parts { get; set; }
		public Dictionary<string, int> Stock { get; set; }
	}

	[Fact]
	public void RoundTripsAnObjectWithADateFormat()
	{
		var item = new Item
		{
			Text = "say \"hi\"\nÉmile", Price = 12.5, Sold = true, Kind = Kind.Pen, Date = new DateTime(2024, 2, 29),
			Parts = new List<Item> { new Item { Text = "cap", Price = -1 } },
			Stock = new Dictionary<string, int> { { "north", 3 }, { "south", 0 } }
		};
		var serializer = new JsonSerializer();
		var json = serializer.Serialize(item, "yyyy-MM-dd");
		Assert.Contains("\"Text\":\"say \\\"hi\\\"\\u000a\\u00c9mile\"", json);
		Assert.Contains("\"Kind\":2,\"Date\":\"2024-02-29\"", json);

		var back = serializer.Deserialize<Item>(" " + json.Replace(",", " , ") + " ", "yyyy-MM-dd");
		Assert.Equal(item.Text, back.Text);
		Assert.Equal(12.5, back.Price);
		Assert.True(back.Sold);
		Assert.Equal(Kind.Pen, back.Kind);
		Assert.Equal(item.Date, back.Date);
		Assert.Equal("cap", Assert.Single(back.Parts).Text);
		Assert.Equal(-1, back.Parts[0].Price);
		Assert.Equal(item.Stock, back.Stock);
	}

	[Fact]
	public void WritesAChainedJsonObjectAndDatesWithoutFormat()
	{
		var serializer = new JsonSerializer();
		var obj = new JsonObject().Add("error", new JsonObject().Add("errorType", Kind.Book).Add("message", null))
			.Add("list", new[] { 1.5, 2 }).Add("at", new DateTime(2020, 1, 2, 3, 4, 5));
		Assert.Equal("{\"error\":{\"errorType\":1,\"message\":null},\"list\":[1.5,2],\"at\":\"2020-01-02T03:04:05\"}",
			serializer.Serialize(obj));
		serializer.DateFormat = "dd.MM.yyyy";
		Assert.Equal("\"02.01.2020\"", serializer.Serialize(new DateTime(2020, 1, 2)));
	}

	[Theory]
	[InlineData("{\"Price\":abc}")]
	[InlineData("{\"Text\":\"a\"b\"}")]
	[InlineData("{\"Parts\":[{\"Text\":1}")]
	[InlineData("{\"Date\":\"29/02/2024\"}")]
	public void RejectsMalformedText(string json)
	{
		var ex = Assert.Throws<ArgumentException>(() => new JsonSerializer().Deserialize(json, typeof(Item), "yyyy-MM-dd"));
		Assert.False(string.IsNullOrEmpty(ex.Message));
	}
}
