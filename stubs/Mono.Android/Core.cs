// Stand-in for Mono.Android (the Android platform is not on this machine): the base Android
// types that the app's head and the plug-in stand-ins are given. The host program
// (stubs/AndroidHost) plays the system that creates activities and calls their lifecycle.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { }
    }

    // A Java class object; only its name is read.
    public sealed class Class : Object
    {
        internal Class(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public interface IParcelable { }

    public enum BuildVersionCodes { S = 31 }

    public static class Build
    {
        // The phone played here runs Android 12.
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.S;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name, string signature, string connector)
        {
            Name = name; Signature = signature; Connector = connector;
        }
        public string Name { get; }
        public string Signature { get; }
        public string Connector { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        // Library resource ids are final here: there is nothing to renumber.
        public static void UpdateIdValues() { }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public Res.Resources Resources { get; } = new Res.Resources();
    }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    public class Intent : Java.Lang.Object
    {
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        readonly Dictionary<string, Java.Lang.Object> extras = new Dictionary<string, Java.Lang.Object>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { ActivityType = type; }
        public string Action { get; set; }
        public Type ActivityType { get; }
        public ActivityFlags Flags { get; set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, Android.OS.IParcelable value)
        {
            extras[name] = (Java.Lang.Object)value;
            return this;
        }

        public Java.Lang.Object GetParcelableExtra(string name) =>
            extras.TryGetValue(name, out var value) ? value : null;
    }

    public class IntentFilter : Java.Lang.Object { }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public enum LaunchMode { SingleInstance = 3 }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
    }
}

namespace Android.Content.Res
{
    // The night bits of the UI mode are what the requested theme is read from.
    [Flags]
    public enum UiMode { TypeNormal = 0x01, NightNo = 0x10, NightYes = 0x20, NightMask = 0x30 }

    public sealed class Configuration : Java.Lang.Object
    {
        public UiMode UiMode { get; set; } = UiMode.TypeNormal | UiMode.NightNo;
    }

    public sealed class Resources : Java.Lang.Object
    {
        public Configuration Configuration { get; internal set; } = new Configuration();
    }
}
