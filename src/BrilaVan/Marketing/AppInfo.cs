/*
 * Plain data for one entry of the list fetched by SystemServiceHelper.GetMoreAppsRest.
 */
namespace BrilaVan.Marketing
{
    public class AppInfo
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Url { get; set; }

        public byte[] Icon { get; set; }
    }
}
