/*
 * Wraps sqlite-net's async connection calls as static helpers over a connection passed in on every
 * call. CreateLocalDB makes the folder before opening the file, and the table, query, save and
 * delete helpers forward to the connection. The entity-constrained helpers require
 * SqliteEntityBase so Id can choose between insert and update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

namespace Cargo.MELMENO.Core.Sqlite
{
    /// <summary>
    /// The calls LocalDBService makes on its SQLite connection. A missing primary key reads as
    /// null; saving an entity whose Id is 0 inserts it (filling Id), any other Id updates it.
    /// </summary>
    public static class SqliteHelper
    {
        public static SQLiteAsyncConnection CreateLocalDB(string folderPath, string fileName)
        {
            // CreateDirectory does nothing when the folder already exists, so repeated calls are
            // harmless.
            Directory.CreateDirectory(folderPath);
            return new SQLiteAsyncConnection(Path.Combine(folderPath, fileName));
        }

        public static Task<CreateTableResult> CreateTableAsync<T>(SQLiteAsyncConnection db) where T : SqliteEntityBase, new()
        {
            return db.CreateTableAsync<T>();
        }

        public static AsyncTableQuery<T> Table<T>(SQLiteAsyncConnection db) where T : new()
        {
            return db.Table<T>();
        }

        public static Task<List<T>> QueryAsync<T>(SQLiteAsyncConnection db) where T : SqliteEntityBase, new()
        {
            return db.Table<T>().ToListAsync();
        }

        public static Task<T> QueryAsync<T>(SQLiteAsyncConnection db, int primaryId) where T : SqliteEntityBase, new()
        {
            return db.FindAsync<T>(primaryId);
        }

        public static Task<List<T>> QueryAsync<T>(SQLiteAsyncConnection db, Expression<Func<T, bool>> predicate) where T : new()
        {
            // sqlite-net translates the predicate into SQL, so it may only use members and
            // operations that translation supports.
            return db.Table<T>().Where(predicate).ToListAsync();
        }

        public static Task<List<T>> QueryAsync<T>(SQLiteAsyncConnection db, string query, params object[] args) where T : new()
        {
            // args are bound to the query's ? placeholders in order.
            return db.QueryAsync<T>(query, args);
        }

        public static Task<int> SaveAsync<T>(SQLiteAsyncConnection db, params T[] items) where T : SqliteEntityBase, new()
        {
            // Always inserts, whatever each Id holds; the count returned is the number of rows
            // inserted.
            return db.InsertAllAsync(items);
        }

        public static async Task<int> SaveAndUpdateAsync<T>(SQLiteAsyncConnection db, params T[] items) where T : SqliteEntityBase, new()
        {
            var count = 0;
            // Items are written one by one, so two new items and one with Id 7 give two inserts
            // and one update, and the count adds up the affected rows.
            foreach (var item in items)
                count += item.Id == 0 ? await db.InsertAsync(item) : await db.UpdateAsync(item);
            return count;
        }

        public static Task<int> DeleteAsync<T>(SQLiteAsyncConnection db) where T : SqliteEntityBase, new()
        {
            // Empties the whole table of T.
            return db.DeleteAllAsync<T>();
        }

        public static async Task<int> DeleteAsync<T>(SQLiteAsyncConnection db, params int[] primaryIds) where T : SqliteEntityBase, new()
        {
            var count = 0;
            // Ids absent from the table delete nothing and add 0 to the count.
            foreach (var id in primaryIds)
                count += await db.DeleteAsync<T>(id);
            return count;
        }

        public static Task<int> DeleteAsync<T>(SQLiteAsyncConnection db, Expression<Func<T, bool>> predicate) where T : SqliteEntityBase, new()
        {
            return db.Table<T>().DeleteAsync(predicate);
        }
    }
}
