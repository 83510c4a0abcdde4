/*
 * Payload for uploading one logger read. It holds a reference number, site, serial, read time,
 * reader type, a nested ReaderDic with the reader name and serial, and a sourceBlob string.
 */
using System;
using SQLiteNetExtensions.Attributes;
namespace Cargo.MELMENO.Model.Request
{
    public class UploadLoggerRequest
    {
        public string referenceNumber { get; set; }

        public int siteId { get; set; }

        public string serialNumber { get; set; }

        public DateTime readTime { get; set; }

        /// <summary>
        /// frasIgnore is typed object, so any value can be assigned to it.
        /// </summary>
        public object frasIgnore { get; set; }

        public string readerType { get; set; }

        public ReaderDic reader { get; set; }

        public string sourceBlob { get; set; }
    }

    //Included under UploadLoggerRequest Model
    public class ReaderDic
    {
        public string name { get; set; }
        public string serialNumber { get; set; }
    }


    /// <summary>
    /// RecieverDic stands alone; no property in this file uses it.
    /// </summary>
    public class RecieverDic
    {
        public int siteNumber { get; set; }
    }
}
