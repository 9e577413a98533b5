using SQLite;
using ZalveLix.Models;

namespace ZalveLix.Foundation
{
    /// <summary>
    /// The user's local SQLite database (sqlite-net): tips, user options and stream-window
    /// positions. Every write replaces the row with the same key.
    /// </summary>
    public static class VSQLite
    {
        private static SQLiteConnection? db;

        private static SQLiteConnection Db => db ?? throw new InvalidOperationException("VSQLite.Open has not run");

        public static void Open(string path)
        {
            db = new SQLiteConnection(path);
            db.Execute("create table if not exists tips(id text primary key, sync_op text)");
            db.CreateTable<UserOptionsModel>();
            db.CreateTable<PhoneWindowDataModel>();
        }

        public static int ExecuteNonQuery(string sql) => Db.Execute(sql);

        public static T ExecuteScalar<T>(string sql, params object[] args) => Db.ExecuteScalar<T>(sql, args);

        public static int Insert(object row) => Db.InsertOrReplace(row);

        public static Task InsertAsync(object row) => Task.Run(() => Insert(row));

        public static T? Select<T, TKey>(TKey primaryKey) where T : new() => Db.Find<T>(primaryKey);
    }
}
