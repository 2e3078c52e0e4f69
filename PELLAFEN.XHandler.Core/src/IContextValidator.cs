using System.Web;

namespace PELLAFEN.XHandler.Core
{
    /// <summary>
    /// Exposes whether the data in the assigned Context is valid, with ErrorMessage explaining why
    /// when it is not.
    /// </summary>
    public interface IContextValidator
    {
        /// <summary>
        /// 指定Context
        /// </summary>
        HttpContext Context { get; set; }
        /// <summary>
        /// 前置数据是否有效
        /// </summary>
        bool IsValid { get; }
        /// <summary>
        /// 错误说明
        /// </summary>
        string ErrorMessage { get; }
    }
}
