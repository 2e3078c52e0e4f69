namespace PELLAFEN.XHandler.Core.Properties {
    /// <summary>
    ///   一个强类型的资源类，用于查找本地化的字符串等。
    /// </summary>
    // 此类是由 StronglyTypedResourceBuilder
    // 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
    // 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
    // (以 /str 作为命令选项)，或重新生成 VS 项目。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        #region 类属性
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   返回此类使用的缓存的 ResourceManager 实例。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PELLAFEN.XHandler.Core.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   对于使用此强类型资源类的所有资源查找
        ///   操作，重写当前线程的 CurrentUICulture 属性。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        #endregion
        
        internal static string ActionName {
            get {
                return ResourceManager.GetString("ActionName", resourceCulture);
            }
        }
        
        internal static string ActionPrefix {
            get {
                return ResourceManager.GetString("ActionPrefix", resourceCulture);
            }
        }
        
        internal static string ConfKey_ActionName {
            get {
                return ResourceManager.GetString("ConfKey_ActionName", resourceCulture);
            }
        }
        
        internal static string ConfKey_Excludes {
            get {
                return ResourceManager.GetString("ConfKey_Excludes", resourceCulture);
            }
        }
        
        internal static string ConfKey_IdKeysSessionName {
            get {
                return ResourceManager.GetString("ConfKey_IdKeysSessionName", resourceCulture);
            }
        }
        
        internal static string ConfKey_IsLoginedSessionName {
            get {
                return ResourceManager.GetString("ConfKey_IsLoginedSessionName", resourceCulture);
            }
        }
        
        internal static string ConfKey_LogExclude {
            get {
                return ResourceManager.GetString("ConfKey_LogExclude", resourceCulture);
            }
        }
        
        internal static string ConfKey_MsgAccessInvalid {
            get {
                return ResourceManager.GetString("ConfKey_MsgAccessInvalid", resourceCulture);
            }
        }
        
        internal static string ConfKey_MsgLoginNotify {
            get {
                return ResourceManager.GetString("ConfKey_MsgLoginNotify", resourceCulture);
            }
        }
        
        internal static string ConfKey_PageAccessInvalid {
            get {
                return ResourceManager.GetString("ConfKey_PageAccessInvalid", resourceCulture);
            }
        }
        
        internal static string ConfKey_PageLogin {
            get {
                return ResourceManager.GetString("ConfKey_PageLogin", resourceCulture);
            }
        }
        
        internal static string ConfKey_PageLoginNotify {
            get {
                return ResourceManager.GetString("ConfKey_PageLoginNotify", resourceCulture);
            }
        }
        
        internal static string ConfKey_PathMapping {
            get {
                return ResourceManager.GetString("ConfKey_PathMapping", resourceCulture);
            }
        }
        
        internal static string ConfKey_PathSuffix {
            get {
                return ResourceManager.GetString("ConfKey_PathSuffix", resourceCulture);
            }
        }
        
        internal static string ConfKey_Validator {
            get {
                return ResourceManager.GetString("ConfKey_Validator", resourceCulture);
            }
        }
        
        internal static string ConfKey_ValidExcludes {
            get {
                return ResourceManager.GetString("ConfKey_ValidExcludes", resourceCulture);
            }
        }
        
        internal static string ConfSectionName {
            get {
                return ResourceManager.GetString("ConfSectionName", resourceCulture);
            }
        }
        
        internal static string DefaultTypeSuffix {
            get {
                return ResourceManager.GetString("DefaultTypeSuffix", resourceCulture);
            }
        }
        
        internal static string Error404 {
            get {
                return ResourceManager.GetString("Error404", resourceCulture);
            }
        }
        
        internal static string Error500 {
            get {
                return ResourceManager.GetString("Error500", resourceCulture);
            }
        }
        
        internal static string IdKeysSessionName {
            get {
                return ResourceManager.GetString("IdKeysSessionName", resourceCulture);
            }
        }
        
        internal static string IsLoginedSessionName {
            get {
                return ResourceManager.GetString("IsLoginedSessionName", resourceCulture);
            }
        }
        
        internal static string JsLoginNotify {
            get {
                return ResourceManager.GetString("JsLoginNotify", resourceCulture);
            }
        }
        
        internal static string Json_HeaderName {
            get {
                return ResourceManager.GetString("Json_HeaderName", resourceCulture);
            }
        }
        
        internal static string LoginExcludeHandlers {
            get {
                return ResourceManager.GetString("LoginExcludeHandlers", resourceCulture);
            }
        }
        
        internal static string MsgAccessInvalid {
            get {
                return ResourceManager.GetString("MsgAccessInvalid", resourceCulture);
            }
        }
        
        internal static string MsgLoginNotify {
            get {
                return ResourceManager.GetString("MsgLoginNotify", resourceCulture);
            }
        }
        
        internal static string MsgNoLogin {
            get {
                return ResourceManager.GetString("MsgNoLogin", resourceCulture);
            }
        }
        
        internal static string MsgNoValidtor {
            get {
                return ResourceManager.GetString("MsgNoValidtor", resourceCulture);
            }
        }
        
        internal static string UnHandledException {
            get {
                return ResourceManager.GetString("UnHandledException", resourceCulture);
            }
        }
    }
}
