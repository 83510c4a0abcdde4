// The host program: plays the Android phone that the app runs on (there is no device or
// emulator here). It starts the app's activity, then reads commands from standard input, by hand
// or from a script, and prints the screen after each:
//   screen · tap <n|text> · type <n> <text> · answer <button> · back · nfc <tag file>
//   · ble <logger file> · theme <dark|light> · wait <seconds> · quit
// Usage: AndroidHost [--activity <assembly.dll> <activity type> | --nfc <tag file>]
// (--nfc: the app is started by a tap with that tag instead of from the launcher)
using System;
using System.Reflection;
using Android.App;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    static class Program
    {
        // ==== The app's activity: the one place where the host names the app ====
        // go_nfc_bt.Droid.MainActivity (005_gonfcbtDroid), looked up by name so that the host
        // builds before 005 does; it resolves once AndroidHost.csproj references 005 (see the
        // TODO there). --activity runs another FormsAppCompatActivity from an assembly instead.
        const string AppActivity = "go_nfc_bt.Droid.MainActivity, go_nfc_bt.Droid";

        static Type ActivityType(string[] args) =>
            args.Length == 3 && args[0] == "--activity"
                ? Assembly.LoadFrom(args[1]).GetType(args[2], true)
                : Type.GetType(AppActivity, false);

        static int Main(string[] args)
        {
            var type = ActivityType(args);
            if (type == null)
            {
                Console.Error.WriteLine($"{AppActivity} is not built in (see AndroidHost.csproj); usage: AndroidHost [--activity <assembly.dll> <activity type>]");
                return 2;
            }
            MainLooper.Prepare(); // this thread is the phone's main thread
            var phone = new Phone((Activity)Activator.CreateInstance(type), Console.Out);
            int nfc = Array.IndexOf(args, "--nfc");
            phone.Start(nfc >= 0 && nfc + 1 < args.Length ? args[nfc + 1] : null);
            while (true)
            {
                if (!Console.IsInputRedirected) Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null) break;
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                if (!phone.Execute(line)) break;
            }
            return phone.Crashed ? 1 : 0;
        }
    }
}
