namespace PELLAFEN.XHandler.Core
{
    /// <summary>
    /// HandlerError错误类型
    /// </summary>
    public enum HandlerErrorType
    {
        /// <summary>
        /// 错误
        /// </summary>
        Exception,
        /// <summary>
        /// 需要登录
        /// </summary>
        NeedLogin,
        /// <summary>
        /// 无效访问
        /// </summary>
        AccessInvalid,
        /// <summary>
        /// 其它
        /// </summary>
        Other
    }
}
