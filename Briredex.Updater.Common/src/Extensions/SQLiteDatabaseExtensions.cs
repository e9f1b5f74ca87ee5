/*
 * Builds the local SQLite schema in numbered steps: CreateDbVersion0 creates the base tables and
 * each UpgradeFromNToN+1 adds what the next version needs. sqlite-net's CreateTable only creates a
 * table when it is missing, so repeating a step keeps the existing rows.
 */
using SQLite;
using Briredex.Updater.Common.UpdaterRegistry;

namespace Briredex.Updater.Common.Extensions
{
    public static class SQLiteDatabaseExtensions
    {
        public static void CreateDbVersion0(this SQLiteConnection database)
        {
            database.CreateTable<Product>();
            database.CreateTable<ProductChannel>();
            database.CreateTable<ProductVersion>();
            database.CreateTable<RegisteredInstallation>();
        }

        public static void UpgradeFrom0To1(this SQLiteConnection database)
        {
            database.CreateTable<ProductUpdate>();
        }

        public static void UpgradeFrom1To2(this SQLiteConnection database)
        {
            database.CreateTable<UserSettings>();
        }

        public static void UpgradeFrom2To3(this SQLiteConnection database)
        {
            database.CreateTable<GlobalSettings>();
        }

        public static void UpgradeFrom3To4(this SQLiteConnection database)
        {
            // RegisteredInstallation already exists from version 0; calling CreateTable on it
            // again lets sqlite-net add any columns the class has gained.
            database.CreateTable<RegisteredInstallation>();
        }
    }

}
