using Windows.ApplicationModel.Store;

namespace RenraFen
{
    /// <summary>
    /// This app's Store licence, as the Store reports it when the source is created.
    /// </summary>
    public class AppLicenseDataSource
    {
        public AppLicenseDataSource()
        {
            this.LicenseInformation = CurrentApp.LicenseInformation;
        }

        public LicenseInformation LicenseInformation { get; private set; }
    }
}
