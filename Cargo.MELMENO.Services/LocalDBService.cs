/*
 * Keeps device data in a local SQLite file and forwards generic create, query, save and delete
 * calls to SqliteHelper over one shared connection. The constructor opens the database under the
 * local application data folder and creates five tables before it returns. The device-specific
 * methods build on these calls. Deleting a device removes its reads' alerts, sensor values and
 * readings first, then the reads, then the device row. Lookups sort a device's reads by RecordTS,
 * newest first. Most public device methods catch exceptions and report failure as false, null or 0
 * instead of throwing.
 */
using Cargo.MELMENO.Core.Sqlite;
using Cargo.MELMENO.Model.Enum;
using Cargo.MELMENO.Model.SqliteEntities;
using Cargo.MELMENO.Services.Interface;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Cargo.MELMENO.Services
{
    public class LocalDBService : ILocalDBService
    {
        /// <summary>
        /// The single connection that every method uses. It is set once in the constructor.
        /// </summary>
        private readonly SQLiteAsyncConnection _db;

        public LocalDBService()
        {
            // Tables are created right after the connection; each create call waits until its table
            // exists, so a query issued immediately after construction finds it.
            this._db = SqliteHelper.CreateLocalDB(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "app.db3");

            //*** AppData ***
            this.CreateTableAsync<Device>();
            this.CreateTableAsync<DeviceRead>();
            this.CreateTableAsync<DeviceReading>();
            this.CreateTableAsync<DeviceAlert>();
            this.CreateTableAsync<DeviceSensorValue>();
        }

        #region ** Base Action **
        public void CreateTableAsync<T>()
            where T : SqliteEntityBase, new()
        {
            // Wait() blocks the calling thread. A failure surfaces as an AggregateException
            // wrapping the original error.
            SqliteHelper.CreateTableAsync<T>(this._db).Wait();
        }

        public AsyncTableQuery<T> Table<T>() where T : new()
        {
            // Returns a query that has not run yet. Callers add Where and OrderBy and run it with
            // ToListAsync, as the device methods below do.
            return SqliteHelper.Table<T>(this._db);
        }

        public async Task<List<T>> QueryAsync<T>()
            where T : SqliteEntityBase, new()
        {
            return await SqliteHelper.QueryAsync<T>(this._db);
        }

        public async Task<T> QueryAsync<T>(int primaryId)
            where T : SqliteEntityBase, new()
        {
            // The device methods below check this result for null before using it.
            return await SqliteHelper.QueryAsync<T>(this._db, primaryId);
        }

        public async Task<List<T>> QueryAsync<T>(Expression<Func<T, bool>> predicate)
            where T : new()
        {
            return await SqliteHelper.QueryAsync<T>(this._db, predicate);
        }

        public async Task<List<T>> QueryAsync<T>(string query, params object[] args)
            where T : new()
        {
            return await SqliteHelper.QueryAsync<T>(this._db, query, args);
        }

        public async Task<int> SaveAsync<T>(params T[] items)
            where T : SqliteEntityBase, new()
        {
            return await SqliteHelper.SaveAsync(this._db, items);
        }

        public async Task<int> SaveAndUpdateAsync<T>(params T[] items)
            where T : SqliteEntityBase, new()
        {
            return await SqliteHelper.SaveAndUpdateAsync(this._db, items);
        }

        public async Task<int> DeleteAsync<T>()
            where T : SqliteEntityBase, new()
        {
            return await SqliteHelper.DeleteAsync<T>(this._db);
        }

        public async Task<int> DeleteAsync<T>(params int[] primaryIds)
            where T : SqliteEntityBase, new()
        {
            return await SqliteHelper.DeleteAsync<T>(this._db, primaryIds);
        }

        public async Task<int> DeleteAsync<T>(Expression<Func<T, bool>> predicate)
            where T : SqliteEntityBase, new()
        {
            return await SqliteHelper.DeleteAsync<T>(this._db, predicate);
        }
        #endregion

        #region Advanced API

        public async Task<bool> DeleteAllBySerialNumber(string serialNumber, string partNumber, DeviceTypeEnum deviceTypeEnum)
        {
            bool result = false;
            try
            {
                // A device must match all three values; the enum is compared as its integer value.
                // For example, two matching rows with Ids 3 and 5 both get deleted.
                var devicelist = await Table<Device>().Where(x => x.SerialNumber == serialNumber && x.PartNumber==partNumber && x.Type == (int)deviceTypeEnum).ToListAsync();
                // When nothing matches, nothing is deleted and the method still returns true.
                if (devicelist.Any())
                {
                    var deviceIDS = devicelist.Select(x => x.Id).ToList();
                    // Detail rows and reads go first, then the Device rows, so no read is left
                    // pointing at a deleted device between steps.
                    await DeleteDeviceInfo(deviceIDS);

                    await DeleteAsync<Device>(x => deviceIDS.Contains(x.Id));
                }
                result = true;
            }
            catch (Exception ex)
            {
                // Any failure reports false, even if some rows were already deleted. No rollback
                // is done here.
                result = false;
            }
            return result;
        }

        public async Task<bool> DeleteDeviceDetailByReadId(int readId)
        {
            bool result = false;
            try
            {
                // An unknown readId skips the deletes and still yields true.
                var readInfo = await QueryAsync<DeviceRead>(readId);
                if (readInfo != null)
                {
                    var readIDS = new List<int>() { readInfo.Id };
                    // DeleteDeviceDetail already removes the DeviceRead row, so the following
                    // delete finds nothing left to remove.
                    await DeleteDeviceDetail(readIDS);

                    await DeleteAsync<DeviceRead>(readId);
                }
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }

        public async Task<bool> DeleteAllByDeviceId(int deviceId)
        {
            bool result = false;
            try
            {
                // An unknown deviceId skips the deletes and still yields true.
                var device = await QueryAsync<Device>(deviceId);
                if (device != null)
                {
                    var deviceIDS = new List<int>() { device.Id };
                    await DeleteDeviceInfo(deviceIDS);

                    await DeleteAsync<Device>(device.Id);
                }

                result = true;
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }
         

        public async Task<DateTime?> GetLastRecordTSByDeviceId(int deviceId)
        {
            DateTime? lastDate = null;
            try
            {
                // Reads are ordered newest first, so the first element carries the latest
                // RecordTS. The result stays null whenever a value cannot be produced.
                var list = await Table<DeviceRead>().Where(x => x.DeviceId == deviceId).OrderByDescending(x => x.RecordTS).ToListAsync();
                if (list != null)
                {
                    lastDate = list.FirstOrDefault().RecordTS;
                }
            }
            catch (Exception ex)
            {

            }
            return lastDate;
        }

        public async Task<DateTime?> GetPreviousRecordTSByDeviceId(int deviceId)
        {
            DateTime? lastDate = null;
            try
            {
                // Example: reads stamped t1 < t2 < t3 come back as t3, t2, t1, so index 1 gives
                // t2.
                var list = await Table<DeviceRead>().Where(x => x.DeviceId == deviceId).OrderByDescending(x => x.RecordTS).ToListAsync();
                if (list != null)
                {
                    // With fewer than two reads there is no previous one, and null is returned.
                    if (list.Count > 1)
                    {
                        lastDate = list[1].RecordTS;
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return lastDate;
        }

        public async Task<bool> DeleteHistory()
        {
            bool result = false;
            try
            {
                // Child tables are cleared before DeviceRead and Device, the rows they refer to
                // through DeviceReadId and DeviceId. The method returns false if any step throws.
                await SqliteHelper.DeleteAsync<DeviceReading>(this._db);
                await SqliteHelper.DeleteAsync<DeviceSensorValue>(this._db);
                await SqliteHelper.DeleteAsync<DeviceAlert>(this._db);
                await SqliteHelper.DeleteAsync<DeviceRead>(this._db);
                await SqliteHelper.DeleteAsync<Device>(this._db);
                result = true;
            }
            catch (Exception ex)
            {

            }
            return result;
        }
        #endregion

        #region Private
        public async Task<int> GetTheLastRecordByDeviceId(int deviceId)
        {
            int result = 0;
            try
            {
                // Uses the same newest-first order as GetLastRecordTSByDeviceId, but yields the
                // read's Id. The result stays 0 when the lookup throws.
                var list = await Table<DeviceRead>().Where(x => x.DeviceId == deviceId).OrderByDescending(x => x.RecordTS).ToListAsync();
                if (list != null)
                {
                    var theLast = list.FirstOrDefault();
                    result = theLast.Id;
                }
            }
            catch(Exception ex)
            {

            }
            return result;
        }

        public async Task<bool> DeleteTheLastRecordByDeviceId(int deviceId)
        {
            bool result = false;
            try
            {
                // Removes only the newest read and its detail rows. The Device row and older reads
                // are kept.
                var list = await Table<DeviceRead>().Where(x => x.DeviceId == deviceId).OrderByDescending(x => x.RecordTS).ToListAsync();
                if (list != null)
                {
                    var theLast = list.FirstOrDefault();
                    var readIDS = new List<int>() { theLast.Id };
                    await DeleteDeviceDetail(readIDS);
                }
                result = true;
            }
            catch(Exception ex)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Removes every read of the given devices along with their details, but not the Device
        /// rows; callers delete those afterward. It has no catch, so errors reach the caller's
        /// handler.
        /// </summary>
        private async Task DeleteDeviceInfo(List<int> deviceIDS)
        {
            var readlist = await Table<DeviceRead>().Where(x => deviceIDS.Contains(x.DeviceId)).ToListAsync();
            // Devices without reads need no detail deletion.
            if (readlist.Any())
            {
                var readIDS = readlist.Select(x => x.Id).ToList();
                await DeleteDeviceDetail(readIDS);
            }
        }

        /// <summary>
        /// Example: readIDS {7, 9} removes the alerts, sensor values and readings whose
        /// DeviceReadId is 7 or 9, then the DeviceRead rows 7 and 9. Exceptions are not caught
        /// here.
        /// </summary>
        public async Task DeleteDeviceDetail(List<int> readIDS)
        {
            await DeleteAsync<DeviceAlert>(x => readIDS.Contains(x.DeviceReadId));
            await DeleteAsync<DeviceSensorValue>(x => readIDS.Contains(x.DeviceReadId));

            await DeleteAsync<DeviceReading>(x => readIDS.Contains(x.DeviceReadId));
            // Reads go last, after every row keyed by their Id is gone.
            await DeleteAsync<DeviceRead>(x => readIDS.Contains(x.Id));
        }
        #endregion

    }
}
