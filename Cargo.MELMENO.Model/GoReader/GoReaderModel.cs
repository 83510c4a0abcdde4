/*
 * Flat display model for one reader item: identifiers, raw values, formatted strings, image
 * sources, visibility flags and a font size. It is a plain property bag with no logic and no
 * change notification, so a Xamarin.Forms binding only picks up the values already set when it
 * binds.
 */
using System;
using Cargo.MELMENO.Model.Enum;

namespace Cargo.MELMENO.Model.GoReader
{
    public class GoReaderModel
    {
        #region Public Properties

        public int Id { get; set; }

        public string SerialNo { get; set; }

        public string ShipmentID { get; set; }

        public string Values { get; set; }

        public int Type { get; set; }

        public bool IsVisible { get; set; }
        public bool IsValue { get; set; }

        public string T { get; set; }

        public string P { get; set; }

        public string H { get; set; }

        public string T_String { get; set; }
        public string P_String { get; set; }
        public string H_String { get; set; }

        public bool InRange { get; set; }

        public string BatteryImage { get; set; }
        /// <summary>
        /// UploadedImage and StatusImage are Xamarin.Forms ImageSource objects, while BatteryImage
        /// and ICONImage are plain strings.
        /// </summary>
        public Xamarin.Forms.ImageSource UploadedImage { get; set; }
        public Xamarin.Forms.ImageSource StatusImage { get; set; }

        public string ICONImage { get; set; }

        public double FontSize { get; set; }

        public int SchemaInfo { get; set; }

        public bool IsUpload { get; set; }

        public bool battery_visible { get; set; }

        public bool status_visible { get; set; }

        public bool typeicon_visible { get; set; }

        #endregion


    }
}
