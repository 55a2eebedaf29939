namespace OpenDingTalkCommand {
    /// <summary>
    ///   一个强類型的資源類別，用於查詢當地語系化字串等。
    /// </summary>
    // 這個類別是自動利用 StronglyTypedResourceBuilder
    // Classes via a tool like ResGen or Visual Studio.
    // 若要加入或移除成員，請編輯您的 .ResX 檔，然後再重新執行 ResGen
    // (利用 /str 選項) 或重建您的 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        /// <summary>
        ///   傳回這個類別使用的快取的 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("OpenDingTalkCommand.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   覆寫目前執行緒的 CurrentUICulture 屬性，對象是所有
        ///   使用這個強型別資源類別的資源查閱。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   查詢類似 钉钉 的當地語系化字串。
        /// </summary>
        public static string Command_Category_DingTalk {
            get {
                return ResourceManager.GetString("Command_Category_DingTalk", resourceCulture);
            }
        }
        
        public static string OpenDingTalkCommandCommand_DefaultSuccessMessage {
            get {
                return ResourceManager.GetString("OpenDingTalkCommandCommand_DefaultSuccessMessage", resourceCulture);
            }
        }
    }
}
