namespace CalneVio.Common.Resources
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The common strings (Language.resx).
    /// </summary>
    public class Language
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("CalneVio.Common.Resources.Language", typeof(Language).Assembly);
                }
                return _resourceManager;
            }
        }

        public static CultureInfo Culture { get; set; }

        public static string TrayToolTip
        {
            get { return ResourceManager.GetString("TrayToolTip", Culture); }
        }

        public static string TrayOpen
        {
            get { return ResourceManager.GetString("TrayOpen", Culture); }
        }

        public static string TrayShow
        {
            get { return ResourceManager.GetString("TrayShow", Culture); }
        }

        public static string TrayClose
        {
            get { return ResourceManager.GetString("TrayClose", Culture); }
        }
    }
}
