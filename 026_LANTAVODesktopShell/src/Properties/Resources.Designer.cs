namespace LANTAVO.Desktop.Shell.Properties
{
    
    
    /// <summary>
    ///   用於查詢當地語系化字串等的強類型資源類別。
    /// </summary>
    // 此類別是自動利用 StronglyTypedResourceBuilder
    // 類別透過類似 ResGen 或 Visual Studio 的工具，
    // 自動產生的。
    // 若要加入或移除成員，請編輯您的 .ResX 檔，
    // 然後重新執行 ResGen
    // (利用 /str 選項)，或重建您的 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }
        
        /// <summary>
        ///   傳回這個類別使用的快取 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SCP.Desktop.Shell.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   覆寫目前執行緒的 CurrentUICulture 屬性，對象是使用
        ///   這個強類型資源類別的所有資源查閱。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   查詢類似 System.Drawing.Bitmap 的 Bitmap 類型的限制式 (Unmanaged) 資源。
        /// </summary>
        internal static System.Drawing.Bitmap _0820_niutuku_com_30946 {
            get {
                object obj = ResourceManager.GetObject("_0820_niutuku_com_30946", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 SCP.Desktop.Client.Search
        ///{
        ///    SCP.Desktop.Client.Search.exe
        ///    SCP.Desktop.Components.Core.dll
        ///    SCP.Desktop.RestfulService.dll
        ///    SCP.Encryption.dll
        ///    System.Data.SQLite.dll
        ///    System.Data.SQLite.EF6.dll
        ///    System.Data.SQLite.Linq.dll
        ///    System.ServiceProcess.dll
        ///}
        ///SCP.Desktop.Module.Training
        ///{
        ///    SCP.Desktop.Module.Training.dll
        ///}
        ///SCP.Desktop.Module.RemoteAssist
        ///{
        ///    SCP.Desktop.Module.RemoteAssist.Message.dll
        ///    SCP.Remote.Host.exe
        ///}
        ///SCP.Desktop.Updater
        ///{
        ///    SCP.Desktop.Updater.exe
        ///}
        ///SCP.Desktop.Module.Operation
        ///{
        ///    SCP.Desktop.Module.Operation.Plugin.dll
        ///}
        ///SCP.Desktop.Module.Issue
        ///{
        ///    SCP.Desktop.Module.Issue.X [字串的其餘部分已遭截斷]&quot;;的本地化字串。
        /// </summary>
        internal static string kbFileManifest {
            get {
                return ResourceManager.GetString("kbFileManifest", resourceCulture);
            }
        }
    }
}
