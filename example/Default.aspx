<%@ Page Language="C#" Inherits="Example.HomePage" %>
<p><%= IsAction("Show") ? HtmlEncode(Q("text")) : "no action" %></p>
