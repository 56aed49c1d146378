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

        public static string Ok
        {
            get { return ResourceManager.GetString("Ok", Culture); }
        }

        public static string Cancel
        {
            get { return ResourceManager.GetString("Cancel", Culture); }
        }

        public static string Close
        {
            get { return ResourceManager.GetString("Close", Culture); }
        }

        public static string Yes
        {
            get { return ResourceManager.GetString("Yes", Culture); }
        }

        public static string No
        {
            get { return ResourceManager.GetString("No", Culture); }
        }

        public static string Skip
        {
            get { return ResourceManager.GetString("Skip", Culture); }
        }

        public static string Update
        {
            get { return ResourceManager.GetString("Update", Culture); }
        }

        public static string Next
        {
            get { return ResourceManager.GetString("Next", Culture); }
        }

        public static string Back
        {
            get { return ResourceManager.GetString("Back", Culture); }
        }

        public static string Finish
        {
            get { return ResourceManager.GetString("Finish", Culture); }
        }

        public static string MyVideosFolder
        {
            get { return ResourceManager.GetString("MyVideosFolder", Culture); }
        }

        public static string TipConnectionNoBbid
        {
            get { return ResourceManager.GetString("TipConnectionNoBbid", Culture); }
        }

        public static string TipConnectionYesBbid
        {
            get { return ResourceManager.GetString("TipConnectionYesBbid", Culture); }
        }

        public static string ___ProgressProcessing
        {
            get { return ResourceManager.GetString("___ProgressProcessing", Culture); }
        }

        public static string ___SyncTo
        {
            get { return ResourceManager.GetString("___SyncTo", Culture); }
        }

        public static string PageNumbering
        {
            get { return ResourceManager.GetString("PageNumbering", Culture); }
        }
    }
}
