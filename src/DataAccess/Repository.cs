using System.Collections.Generic;
using System.Linq;
using com.brilavan.diggersmap;
using com.brilavan.utils;
using SQLite;

namespace DataAccess
{
	public class Repository
	{
		// Name of the sites database in the assets
		private const string DatabaseName = "Locations.db";

		// SQLite database connection, shared by the map's background queries
		private static SQLiteConnection conn;

		private static SQLiteConnection Connection
		{
			get
			{
				if (conn == null)
					conn = new SQLiteConnection(FileAccessHelper.GetLocalFilePath(DatabaseName), true);
				return conn;
			}
		}

		public static string GetCodeByCommodityName(string name)
		{
			return Connection.ExecuteScalar<string>("SELECT code FROM Commodity WHERE name = ?", name);
		}

		public static List<string> GetCommodityNames()
		{
			return Connection.QueryScalars<string>("SELECT name FROM Commodity ORDER BY name");
		}

		public static Location GetLocationById(int id)
		{
			return Connection.Find<Location>(id);
		}

		// The sites inside the bounds, of the given statuses and sources, whose code list holds
		// the code (any code when it is empty), at most MapFragment.MarkersLimit of them
		public static List<Location> GetLocations(string codes, List<string> statuses, List<string> sources,
			double swLat, double neLat, double swLon, double neLon)
		{
			var args = new List<object> { swLat, neLat, swLon, neLon };
			var sql = "SELECT * FROM Location WHERE latitude BETWEEN ? AND ? AND longitude BETWEEN ? AND ?" +
				" AND status IN (" + string.Join(",", statuses.Select(s => "?")) + ")" +
				" AND source IN (" + string.Join(",", sources.Select(s => "?")) + ")";
			args.AddRange(statuses);
			args.AddRange(sources);
			if (!string.IsNullOrEmpty(codes))
			{
				sql += " AND (' ' || code_list || ' ') LIKE ?";
				args.Add("% " + codes + " %");
			}
			args.Add(MapFragment.MarkersLimit);
			return Connection.Query<Location>(sql + " LIMIT ?", args.ToArray());
		}

		// The sites whose name holds the text, by name, at most MapFragment.MarkersLimit of them
		public static List<Location> SearchLocations(string text)
		{
			return Connection.Query<Location>("SELECT * FROM Location WHERE name LIKE ? ORDER BY name LIMIT ?",
				"%" + text + "%", MapFragment.MarkersLimit);
		}
	}
}
