using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.PM;
using BrilaVan.Utils;
using com.brilavan.diggersmap;
using com.brilavan.utils;
using SQLite;

namespace DataAccess
{
	/// <summary>
	/// Static access to User.db. Each public method calls EnsureDatabase first, and all of them
	/// share one connection.
	/// </summary>
	public class UserRepository
	{
		// Name of the database in the Resources/Raw folder
		private const string DatabaseName = "User.db";

		private static string databaseFileName;

		// SQLite database connection
		private static SQLiteConnection conn;

		private const string UserDatabaseVersionSettingName = "User Database Version";

		// Ensures the availability of the locations database
		public static void EnsureDatabase()
		{
			// Construct the database file name maitaining resource separator chars
			databaseFileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/" + DatabaseName;
			// If the database does not exist (first run) copy it from the Resources/Raw folder
			if (!File.Exists(databaseFileName))
			{
				// The result is unused. A first run skips the upgrade, so the version setting
				// stays unset until a later launch.
				FileAccessHelper.GetLocalFilePath(DatabaseName);
			}
			else
			{
				// Runs on every launch that finds the file. RunNonQuery opens conn itself if it is
				// still null.
				UpgradeDatabaseIfRequired();
			}

			// Create the shared SQLite connection if needed
			if (conn == null)
			{
				// Specify that the underlying db connection will be shared in case of multiple threads
				conn = new SQLiteConnection(databaseFileName, true);
			}
		}

		public static Version GetDatabaseVersion()
		{
			var databaseVersionString = Setting.GetSetting(UserDatabaseVersionSettingName);
			// A missing setting is treated as 1.3.4, which is below 1.4 and so triggers the 1.4.0
			// script.
			return !string.IsNullOrEmpty(databaseVersionString) ? new Version(databaseVersionString) : new Version("1.3.4");
		}

		#region Upgrade Database

		private static void UpgradeDatabaseIfRequired()
		{
			if (GetDatabaseVersion() < new Version("1.4"))
			{
				UpgradeTo("1.4.0");
			}
			// The app's VersionName becomes the stored database version. It must parse as
			// System.Version, or GetDatabaseVersion throws on the next launch.
			var version = MyApplication.AppContext.PackageManager.GetPackageInfo(MyApplication.AppContext.PackageName, 0).VersionName;
			Setting.SetSetting(UserDatabaseVersionSettingName, version);

		}

		private static void UpgradeTo(string version)
		{

			var file = FileAccessHelper.GetLocalFilePath(version + ".sql");

			var queries = File.ReadAllLines(file);

			// Lines starting with "--" are skipped. Other lines are joined with newlines until a
			// line ends in ";", and the batch then runs as one statement. A final statement
			// without ";" is not run.
			var query = string.Empty;
			foreach (var q in queries)
			{
				if (q.StartsWith("--"))
					continue;
				query += q;
				if (q.EndsWith(";"))
				{
					RunNonQuery(query);
					query = string.Empty;
				}
				else
					query += "\n";
			}

		}

		#endregion


		private static void RunNonQuery(string sql)
		{
			if (string.IsNullOrEmpty(sql))
				return;

			if (conn == null)
				conn = new SQLiteConnection(databaseFileName, true);

			var command = conn.CreateCommand(sql);
			// A failing statement is ignored and the script carries on with the next.
			try
			{
				command.ExecuteNonQuery();
			}
			catch (Exception)
			{
			}

			command = null;
		}

		public static List<Location> GetFavoriteLocations()
		{
			// Ensure the database is available
			EnsureDatabase();

			var sql = "SELECT * FROM Location ORDER BY name;";
			return conn.Query<Location>(sql);
		}

		public static Location GetLocationById(int id)
		{
			// Ensure the database is available
			EnsureDatabase();

			return conn.Find<Location>(id);
		}

		public static void AddFavorite(Location location)
		{
			EnsureDatabase();
			conn.Insert(location, typeof(Location));
		}

		public static void RemoveFavorite(Location location)
		{
			EnsureDatabase();
			conn.Delete(location);
		}
	}
}
