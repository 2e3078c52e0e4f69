/*
 * Routes a request only when its path ends with a configured suffix; any other path gets a 404.
 * Process keeps the context in an instance field and reads the current mapping, whose slot 0 is a
 * MappingNode and slot 1 is the handler Type. It creates that handler with its parameterless
 * constructor, then checks login and validates the context before handing the request to it. Each
 * failure logs a code, sends a 404, login or 403 response, and stops. IsLogined reads the session
 * through the stored field, so it works only after Process has set it.
 */
using System;
using System.Web;
using System.Web.SessionState;

namespace PELLAFEN.XHandler.Core
{
    /// <summary>
    /// Routes requests with the configured path suffix to their mapped handler types.
    /// </summary>
    public sealed class HandlerDo : IHttpHandler, IRequiresSessionState
    {
        #region  逻辑处理
        /// <summary>
        /// 处理器
        /// </summary>
        public bool IsReusable
        {
            get
            {
                // Not reusable: Process keeps the request's context in an instance field.
                return false;
            }
        }
        /// <summary>
        /// 开始逻辑处理
        /// </summary>
        /// <param name="context">context</param>
        public void ProcessRequest(HttpContext context)
        {
            // Both sides are lowercased, so the match ignores case: a path ending ".DO" passes a
            // ".do" suffix.
            if (!context.Request.Path.ToLower().EndsWith(AppUtility.GetConfValue(Properties.Resources.ConfSectionName, Properties.Resources.ConfKey_PathSuffix).ToLower()))
            {
                AppUtility.Notify404();
                return;
            }
            Process(context);
        }
        /// <summary>
        /// 是否登录
        /// </summary>
        private bool IsLogined
        {
            get
            {
                try
                {
                    // The session key comes from configuration, or from the resource default when
                    // configuration returns null; any non-null session value counts as logged in.
                    return 
                        Context.Session[
                        AppUtility.GetConfValue(Properties.Resources.ConfSectionName, Properties.Resources.ConfKey_IsLoginedSessionName)
                        ?? Properties.Resources.IsLoginedSessionName
                        ] != null;
                }
                catch
                {
                    // Any exception, such as a null Context or session, counts as not logged in.
                    return false;
                }
            }
        }
        HttpContext Context = null;
        /// <summary>
        /// 处理逻辑
        /// </summary>
        /// <param name="context">context</param>
        private void Process(HttpContext context)
        {
            Context = context;
            object[] currentMapping = Mapping.Current.CurrentMapping;
            Type handler = currentMapping == null ? null : (Type)currentMapping[1];
            if (handler == null)
            {
				AppUtility.Log("404");
                AppUtility.Notify404();
                return;
            }
            IHttpHandler handlerInstance;
            try
            {
                // A failed cast, or a type with no public parameterless constructor, throws here
                // and ends as a 404.
                handlerInstance = (IHttpHandler)handler.GetConstructor(Type.EmptyTypes).Invoke(null);
            }
            catch
            {
				AppUtility.Log("404");
                AppUtility.Notify404();
                return;
            }
            // The login prompt is sent only when the user is not logged in and neither the handler
            // type nor the mapping node is excluded.
            if (!this.IsLogined && !AppUtility.IsLoginExclude(handler) && !((MappingNode)currentMapping[0]).IsLoginExclude)
            {
				AppUtility.Log("000");
                AppUtility.NotifyLogin();
                return;
            }
            // A null or empty message means validation passed.
            string errorMessage = AppUtility.ContextValidate(context, handler);
            if (!string.IsNullOrEmpty(errorMessage))
            {
				AppUtility.Log("403");
                AppUtility.NotifyErrorStatus(403, errorMessage);
                return;
            }
			// This logs the status code before the handler runs.
			AppUtility.Log(context.Response.StatusCode.ToString());
            handlerInstance.ProcessRequest(context);
        }
        #endregion
    }
}
