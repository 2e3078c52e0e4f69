/*
 * Splits JSON text into raw top-level pieces without building a value tree. ParseArray walks the
 * characters once, keeping a linked stack of JsonContainer nodes for open strings, escapes, arrays
 * and objects. It cuts the text at commas met while only the outer level is open. ParseObject
 * reuses that split and hands each piece to parseNameValue, which takes a quoted name up to the
 * first colon outside a string and returns the rest unparsed as the value. Malformed text raises
 * ArgumentException with the resource message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace PELLAFEN.XJSON.Core
{
  /// <summary>
  /// Json文本解析类。
  /// </summary>
  public sealed class JsonParser
  {
    /// <summary>
    /// 解析array json文本。
    /// </summary>
    /// <param name="json">json文本。</param>
    /// <returns>解析完成的json key value。</returns>
    public List<string> ParseArray(string json)
    {
      List<string> result = new List<string>();
      // Null or empty input gives an empty list rather than an error.
      if (string.IsNullOrEmpty(json)) return result;
      StringReader reader = new StringReader(json);

      int code;
      char c;
      // The root stands for an array whose brackets are already stripped, and its null Parent
      // marks the level where commas split elements. A leading '[' in the input opens a nested
      // level instead, so the whole array comes back as one element.
      JsonContainer cur = new JsonContainer() { State = ParseStates.InArray, Parent = null };
      StringBuilder builder = new StringBuilder();
      while (true)
      {
        // 读一个字符。
        code = reader.Read();
        if (code < 0)
        {
          break;
        }
        // 准备字符。
        c = (char)code;
        // Every character, quotes and whitespace included, is kept, so elements come back as raw
        // text.
        builder.Append(c);
        // Inside a string a backslash pushes an escape level, and a second backslash pops it
        // again. Outside any string a backslash is an error.
        if (c == '\\')
        {
          if (cur.State == ParseStates.InString)
          {
            cur = new JsonContainer() { State = ParseStates.InStringEscape, Parent = cur };
          }
          else if (cur.State == ParseStates.InStringEscape)
          {
            cur = cur.Parent;
          }
          else
          {
            throw new ArgumentException(Properties.Resources.JsonException, "json");
          }
          continue;
        }
        if (c == ',')
        {
          if (cur.State == ParseStates.InString)
          {
          }
          else if (cur.State == ParseStates.InStringEscape)
          {
            cur = cur.Parent;
          }
          else
          {
            if (cur.Parent == null)
            {
              // Drop the comma just appended. Example: "a,b",[1,2],3 gives "a,b", [1,2] and 3.
              builder.Length -= 1;
              result.Add(builder.ToString());
              builder.Length = 0;
            }
          }
          continue;
        }
        if (c == '\"')
        {
          // A quote after a backslash only pops the escape level, so the string stays open.
          if (cur.State == ParseStates.InString || cur.State == ParseStates.InStringEscape)
          {
            cur = cur.Parent;
          }
          else
          {
            cur = new JsonContainer() { State = ParseStates.InString, Parent = cur };
          }
          continue;
        }
        if (c == '[')
        {
          if (cur.State == ParseStates.InString)
          {
          }
          else if (cur.State == ParseStates.InStringEscape)
          {
            cur = cur.Parent;
          }
          else
          {
            cur = new JsonContainer() { State = ParseStates.InArray, Parent = cur };
          }
          continue;
        }
        // Either closing bracket pops the innermost open container.
        if (c == ']' || c == '}')
        {
          if (cur.State == ParseStates.InString)
          {
          }
          else if (cur.State == ParseStates.InStringEscape)
          {
            cur = cur.Parent;
          }
          else
          {
            // A closing bracket with no open container is malformed.
            if (cur.Parent == null) throw new ArgumentException(Properties.Resources.JsonException, "json");
            cur = cur.Parent;
          }
          continue;
        }
        if (c == '{')
        {
          if (cur.State == ParseStates.InString)
          {
          }
          else if (cur.State == ParseStates.InStringEscape)
          {
            cur = cur.Parent;
          }
          else
          {
            cur = new JsonContainer() { State = ParseStates.InObject, Parent = cur };
          }
          continue;
        }


        // Any other character ends a pending escape.
        if (cur.State == ParseStates.InStringEscape)
        {
          cur = cur.Parent;
        }
      }
      // Unclosed strings or brackets are rejected. The last element has no trailing comma, so it
      // is added here, and an empty tail after a final comma adds nothing.
      if (cur.Parent != null) throw new ArgumentException(Properties.Resources.JsonException, "json");
      if (builder.Length > 0) result.Add(builder.ToString());
      return result;
    }

    /// <summary>
    /// 解析object json文本。
    /// </summary>
    /// <param name="json">json文本。</param>
    /// <returns>解析完成的json key value。</returns>
    public Dictionary<string, string> ParseObject(string json)
    {
      Dictionary<string, string> result = new Dictionary<string, string>();
      // Each top-level piece is expected to be one name: value pair.
      List<string> temp = ParseArray(json);
      foreach (string t in temp)
      {
        var nv = parseNameValue(t);
        // Dictionary.Add throws ArgumentException on a repeated name.
        result.Add(nv.Key, nv.Value);
      }

      return result;
    }

    /// <summary>
    /// Returns the name without its quotes but with escape sequences as written, plus the raw
    /// remainder after the colon as the value. Example: "a\"b" : 1 gives name a\"b and value " 1".
    /// </summary>
    private KeyValuePair<string, string> parseNameValue(string json)
    {
      StringReader reader = new StringReader(json);

      int code;
      char c;
      JsonContainer cur = new JsonContainer() { State = ParseStates.InObject, Parent = null };
      StringBuilder builder = new StringBuilder();
      // Becomes true once a quoted string has closed. A colon before that is an error.
      bool hasName = false;
      while (true)
      {
        // 读一个字符。
        code = reader.Read();
        if (code < 0)
        {
          break;
        }
        c = (char)code;
        // The state is tested before the quote handling, so the opening quote is not captured but
        // the closing quote is; an escaped character is captured with its backslash.
        if (cur.State == ParseStates.InString || cur.State == ParseStates.InStringEscape) builder.Append(c);
        if (c == '\\')
        {
          if (cur.State == ParseStates.InString)
          {
            cur = new JsonContainer() { State = ParseStates.InStringEscape, Parent = cur };
          }
          else if (cur.State == ParseStates.InStringEscape)
          {
            cur = cur.Parent;
          }
          else
          {
            throw new ArgumentException(Properties.Resources.JsonException, "json");
          }
          continue;
        }
        if (c == '\"')
        {
          if (cur.State == ParseStates.InString)
          {
            cur = cur.Parent;
            hasName = true;
          }
          else if (cur.State == ParseStates.InStringEscape)
          {
            cur = cur.Parent;
          }
          else
          {
            cur = new JsonContainer() { State = ParseStates.InString, Parent = cur };
          }
          continue;
        }
        if (c == ':')
        {
          if (cur.State == ParseStates.InString)
          {
          }
          else if (cur.State == ParseStates.InStringEscape)
          {
            cur = cur.Parent;
          }
          else
          {
            if (hasName)
            {
              builder.Length -= 1;
              // Remove the closing quote that was captured with the name; ReadToEnd then returns
              // the rest untouched, keeping leading whitespace and nested text.
              return new KeyValuePair<string, string>(builder.ToString(), reader.ReadToEnd());
            }
            else
            {
              throw new ArgumentException(Properties.Resources.JsonException, "json");
            }
          }
          continue;
        }

        if (cur.State == ParseStates.InStringEscape)
        {
          cur = cur.Parent;
        }
      }
      // Reaching the end without a colon after a name means the pair is malformed.
      throw new ArgumentException(Properties.Resources.JsonException, "json");
    }

    private enum ParseStates
    {
      None, InString, InStringEscape, InArray, InObject
    }

    /// <summary>
    /// One node of a linked stack of open states: cur is the top, and Parent is the next node down,
    /// null at the outermost level.
    /// </summary>
    private class JsonContainer
    {
      public ParseStates State { get; set; }

      public JsonContainer Parent { get; set; }

    }

  }
}
