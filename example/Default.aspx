<%@ Page Language="C#" Inherits="Example.HomePage" %>
<p><%= IsAction("Show") ? HtmlEncode(Q("text")) : "no action" %></p>
<script>var text = "<%= JsString(Q("text")) %>";</script>
