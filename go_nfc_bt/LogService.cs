/*
 * Sends App Center analytics events built from a payload of any type. A string payload goes out as
 * one event. Any other non-null object is read by reflection, and each of its non-null public
 * properties becomes its own event under the same name. Properties holding a ReaderDic or
 * RecieverDic are unpacked one level, with one event for each inner property.
 */
using Cargo.MELMENO.Model.Request;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
 

namespace go_nfc_bt
{
    public static class LogService
    {
        public static void Log<T>(string eventName, string activity, string deviceName, T data)
        {
            // Every event from one call shares this name; for example, eventName "Scan" and
            // deviceName "R1" give "Scan - R1".
            var key = $"{eventName} - {deviceName}";

            if (typeof(T) == typeof(string))
            {
                // A string payload goes out as one event whose property is named by activity; a
                // null one goes with a null value.
                Analytics.TrackEvent(key, new Dictionary<string, string> { { activity, data?.ToString() } });
            }
            else if (data != null)
            {

                Console.WriteLine("eventName\u00A0" + " :- " + eventName);
                // This branch runs only for a non-null, non-string payload, so a null one sends
                // nothing.
                var properties = data.GetType().GetProperties(); 
                foreach (var property in properties)
                { 
                    Object name = property.Name;
                    Object value = property.GetValue(data, null);

                    if (value != null)
                    {
                        if (value is ReaderDic || value is RecieverDic)
                        {
                            // Inner values are not null-checked, so a null inner property still
                            // sends "Name : ".
                            foreach (var innerProperty in value.GetType().GetProperties())
                            {
                                var innerName = innerProperty.Name;
                                var innerValue = innerProperty.GetValue(value, null);
                                Console.WriteLine("Key_\u00A0" + " :- " + innerName);
                                Console.WriteLine($"Value_\u00A0 :- {innerValue}");
                                Analytics.TrackEvent(key, new Dictionary<string, string> { { activity, innerName + " : " + innerValue?.ToString() } });
                            }
                        }
                        else
                        {
                            Analytics.TrackEvent(key, new Dictionary<string, string> { { activity, name + " : " + value?.ToString() } });
                        }
                    }
                }
            }
        }
    }
}
