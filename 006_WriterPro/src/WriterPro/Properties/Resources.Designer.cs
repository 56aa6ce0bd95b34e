namespace WriterPro.Properties {
    /// <summary>
    ///   WriterPro 的强类型资源类（Resources.resx）
    /// </summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("WriterPro.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Icon logo {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("logo"); }
        }

        internal static global::System.Drawing.Bitmap startpage {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("startpage"); }
        }
    }
}
