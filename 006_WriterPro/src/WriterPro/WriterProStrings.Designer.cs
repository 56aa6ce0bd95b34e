namespace WriterPro {
    /// <summary>
    ///   WriterPro 的强类型字符串资源类（WriterProStrings.resx）
    /// </summary>
    internal class WriterProStrings {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("WriterPro.WriterProStrings", typeof(WriterProStrings).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to 正在启动，请稍候....
        /// </summary>
        internal static string StartupMessage {
            get { return ResourceManager.GetString("StartupMessage"); }
        }
    }
}
