/*
 * Holds one shared Siaqodb database for the process and opens it on the first request. The static
 * constructor resolves configuration and file storage from the Mvx container, so both must be
 * registered before the class is first used. GetInstance applies the licence and the per-type
 * storage settings to SiaqodbConfigurator, then opens the database in a siaqodb folder under the
 * app data path. CloseDatabase closes the database and clears the cached instance, so the next
 * GetInstance configures and opens it again.
 */
using System.Configuration;
using Cirrious.CrossCore;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Configuration;
using Cirrious.MvvmCross.Plugins.File;
using Sqo;

namespace Zalmeto.Core.Plugins.Wpf.LocalDB.Shared
{
    public static class SiaqodbFactory
    {
        private static string siaoqodbPath;
        private static Siaqodb instance;
        private static readonly IConfiguration config;
        private static readonly IMvxFileStore fileStore;
        static SiaqodbFactory()
        {
            config = Mvx.Resolve<IConfiguration>();
            fileStore = Mvx.Resolve<IMvxFileStore>();
        }

        /// <summary>
        /// An open instance is returned as is. Otherwise every configurator call below runs before
        /// the database is constructed at the end, so the settings are in place when it opens.
        /// </summary>
        public static Siaqodb GetInstance()
        {
            if (instance != null)
                return instance;

            var s = ConfigurationManager.AppSettings["siaqodbLicense"];

            SiaqodbConfigurator.SetLicense(s);

            SiaqodbConfigurator.AddMaxLength("Token", 500, typeof(Credential));
            SiaqodbConfigurator.AddMaxLength("_id", 1000, typeof(Photo));
            SiaqodbConfigurator.AddMaxLength("Path", 1000, typeof(Photo));
            SiaqodbConfigurator.AddMaxLength("Name", 1000, typeof(Photo));
            SiaqodbConfigurator.AddIgnore("Exif", typeof(Photo));
            SiaqodbConfigurator.AddIgnore("ClusterId", typeof(Photo));
            SiaqodbConfigurator.AddMaxLength("Extra", 1000, typeof(Notification));
            SiaqodbConfigurator.AddUniqueConstraint("_id", typeof(Cluster));
            SiaqodbConfigurator.AddMaxLength("Title", 1000, typeof(Cluster));
            SiaqodbConfigurator.AddMaxLength("MainImage", 1000, typeof(Cluster));
            SiaqodbConfigurator.AddMaxLength("FullPath", 1000, typeof(Cluster));

            // These calls tie each property to the field Siaqodb stores for it. For example,
            // Contact.Email is read and queried through _id.
            SiaqodbConfigurator.PropertyUseField("Email", "_id", typeof(Contact));

            SiaqodbConfigurator.PropertyUseField("Id", "_id", typeof(Cluster));
            SiaqodbConfigurator.PropertyUseField("Id", "_id", typeof(Photo));

            SiaqodbConfigurator.PropertyUseField("Provider", "_id", typeof(ImportedContactProvider));

            SiaqodbConfigurator.PropertyUseField("TradeState", "_tradeState", typeof(Trade));
            SiaqodbConfigurator.PropertyUseField("Cluster", "_cluster", typeof(Trade));
            SiaqodbConfigurator.PropertyUseField("Event", "_event", typeof(Trade));

            SiaqodbConfigurator.PropertyUseField("Email", "_id", typeof(InviteeContact));
            SiaqodbConfigurator.AddUniqueConstraint("_id", typeof(InviteeContact));
            

            siaoqodbPath = fileStore.PathCombine(config.AppDataPath, "siaqodb");
            fileStore.EnsureFolderExists(siaoqodbPath);
            instance = new Siaqodb(siaoqodbPath);
            return instance;
        }

        public static void CloseDatabase()
        {
            if(instance == null)
                return;
            instance.Close();
            // Clearing the field makes a later GetInstance open a new database instead of
            // returning the closed one.
            instance = null;
        }
    }
}
