/*
 * Defines local storage with two layers. The first is generic create, query, save and delete
 * operations over any SqliteEntityBase type. The second is device-specific operations that remove
 * a device's reads and their detail rows, or find a device's newest and second-newest read. The
 * device-specific operations report failure through their return values.
 */
using Cargo.MELMENO.Core.Sqlite;
using Cargo.MELMENO.Model.Enum;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Cargo.MELMENO.Services.Interface
{
    public interface ILocalDBService
    {
        #region Base API
        /// <summary>
        /// Returns void, so callers cannot await table creation. The implementation blocks until
        /// the table exists instead.
        /// </summary>
        void CreateTableAsync<T>() where T : SqliteEntityBase, new();

        /// <summary>
        /// Only requires new(), unlike the primary-key members, so any mapped type can be queried
        /// with this builder.
        /// </summary>
        AsyncTableQuery<T> Table<T>() where T : new();


        Task<List<T>> QueryAsync<T>() where T : SqliteEntityBase, new();

        Task<T> QueryAsync<T>(int primaryId) where T : SqliteEntityBase, new();

        Task<List<T>> QueryAsync<T>(Expression<Func<T, bool>> predicate) where T : new();

        Task<List<T>> QueryAsync<T>(string query, params object[] args) where T : new();


        /// <summary>
        /// Save one or more
        /// </summary>
        Task<int> SaveAsync<T>(params T[] items) where T : SqliteEntityBase, new();

        Task<int> SaveAndUpdateAsync<T>(params T[] items) where T : SqliteEntityBase, new();

        Task<int> DeleteAsync<T>() where T : SqliteEntityBase, new();

        Task<int> DeleteAsync<T>(params int[] primaryIds) where T : SqliteEntityBase, new();

        Task<int> DeleteAsync<T>(Expression<Func<T, bool>> predicate) where T : SqliteEntityBase, new();
        #endregion



        Task<bool> DeleteAllBySerialNumber(string serialNumber, string partNumber, DeviceTypeEnum deviceTypeEnum);
        Task<bool> DeleteAllByDeviceId(int deviceId);

        /// <summary>
        /// Delete a detail under a device
        /// </summary>
        Task<bool> DeleteDeviceDetailByReadId(int readId);
        Task<bool> DeleteTheLastRecordByDeviceId(int deviceId);

        /// <summary>
        /// Gives the timestamp of the device's newest read, or null if none can be found.
        /// </summary>
        Task<DateTime?> GetLastRecordTSByDeviceId(int deviceId);

        Task<int> GetTheLastRecordByDeviceId(int deviceId);
        Task DeleteDeviceDetail(List<int> readIDS);
        /// <summary>
        /// Gives the timestamp of the second-newest read, one step older than
        /// GetLastRecordTSByDeviceId.
        /// </summary>
        Task<DateTime?> GetPreviousRecordTSByDeviceId(int deviceId);
        Task<bool> DeleteHistory();

    }
}
