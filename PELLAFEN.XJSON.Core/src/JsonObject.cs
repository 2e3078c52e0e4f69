using System.Collections.Generic;

namespace PELLAFEN.XJSON.Core
{
  /// <summary>
  /// Json对象，按添加顺序保存名值。
  /// </summary>
  public sealed class JsonObject : Dictionary<string, object>
  {
    /// <summary>
    /// 添加一个名值，返回本对象以便链式调用。
    /// </summary>
    public new JsonObject Add(string name, object value)
    {
      base.Add(name, value);
      return this;
    }
  }
}
