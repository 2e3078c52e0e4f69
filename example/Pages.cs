using System;
using System.Collections.Generic;
using PELLAFEN.XHandler.Core;

namespace Example
{
	/// <summary>
	/// Reached through the "pub" mapping as /pub/Save.do; needs the "editor" key. A POST whose action is
	/// "save" reads the posted JSON item and answers it.
	/// </summary>
	public class SaveHandler : AWebPage
	{
		public override IEnumerable<string> Identifications
		{
			get { return new[] { "editor" }; }
		}

		public override void ProcessRequest()
		{
			JsonDateStringFormat = "yyyy-MM-dd";
			if (!IsPostFor("save")) return;
			var item = FromJSON<Item>(F("item"));
			if (string.IsNullOrEmpty(item.Name))
			{
				XErrorMessage = "The name is empty";
				return;
			}
			ResponseJsonObject = item;
			XJsonObject = item.Name;
			XScript = "saved()";
		}
	}

	public class Item
	{
		public string Name { get; set; }
		public DateTime Date { get; set; }
	}

	/// <summary>
	/// The class that Default.aspx inherits; the login excludes name it.
	/// </summary>
	public class HomePage : AWebPage
	{
	}
}
