// The host program: plays the Android phone that the app runs on (there is no device or
// emulator here). It starts the app's activity, then reads commands from standard input, by hand
// or from a script, and prints the screen after each:
//   screen · tap <n|text> · type <n> <text> · answer <button> · back · nfc <tag file>
//   · nfcswitch <on|off> · ble <logger file> · home · open · theme <dark|light> · wait <seconds> · quit
// Usage: AndroidHost [--nfc <tag file>]
// (--nfc: the app is started by a tap with that tag instead of from the launcher)
using System;
using go_nfc_bt.Droid;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            MainLooper.Prepare(); // this thread is the phone's main thread
            var phone = new Phone(new MainActivity(), Console.Out);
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
