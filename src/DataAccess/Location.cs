using SQLite;

namespace DataAccess
{
	// A mineral site, as the Location tables of Locations.db and User.db hold it
	public class Location
	{
		[PrimaryKey]
		public int i { get; set; }

		public string name { get; set; }

		public double latitude { get; set; }

		public double longitude { get; set; }

		public string status { get; set; }

		// Commodity codes separated by spaces, e.g. "AU AG"
		public string code_list { get; set; }

		public bool demo { get; set; }

		// "USGS" or "Geoscience Australia"
		public string source { get; set; }

		// The device's position, once location permission is granted
		public static double CurrentLatitude { get; set; }

		public static double CurrentLongitude { get; set; }
	}
}
