// Stand-in for Xamarin.Essentials' e-mail, browser, share and phone dialer (the served package is
// a reference assembly that throws off a device). Nothing leaves the machine: each call writes
// what it would hand to the phone into a new folder under <LocalApplicationData>/outbox/ (a
// message.txt, plus copies of any files) and prints that folder's path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// None of the calls in this stub throw this, whereas Essentials throws it where the device
    /// lacks the feature.
    /// </summary>
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        public static Task ComposeAsync(string subject, string body, params string[] to) =>
            ComposeAsync(new EmailMessage { Subject = subject, Body = body, To = new List<string>(to ?? new string[0]) });

        public static Task ComposeAsync(EmailMessage message)
        {
            var text = new StringBuilder()
                .AppendLine("To: " + string.Join(", ", message.To ?? new List<string>()))
                .AppendLine("Subject: " + message.Subject)
                .AppendLine()
                .AppendLine(message.Body);
            var files = new List<string>();
            foreach (var attachment in message.Attachments ?? new List<EmailAttachment>())
                files.Add(attachment.FullPath);
            Outbox.Write("email", text, files);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode { External }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Outbox.Write("browser", new StringBuilder().AppendLine(launchMode + " browser: " + uri), new string[0]);
            return Task.CompletedTask;
        }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            Outbox.Write("share", new StringBuilder().AppendLine("Title: " + request.Title), new[] { request.File?.FullPath });
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        /// <summary>
        /// A null or empty number is written as it is, whereas Essentials throws
        /// ArgumentNullException for it.
        /// </summary>
        public static void Open(string number) =>
            Outbox.Write("call", new StringBuilder().AppendLine("Dial: " + number), new string[0]);
    }

    static class Outbox
    {
        static readonly object gate = new object();

        /// <summary>Writes message.txt and copies the files into a new outbox folder; a file that does not exist is listed as missing.</summary>
        public static void Write(string kind, StringBuilder text, IEnumerable<string> files)
        {
            string folder;
            lock (gate)
            {
                var outbox = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "outbox");
                var name = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + kind;
                folder = Path.Combine(outbox, name);
                for (int n = 2; Directory.Exists(folder); n++)
                    folder = Path.Combine(outbox, name + "-" + n);
                Directory.CreateDirectory(folder);
            }
            foreach (var file in files)
            {
                if (file != null && File.Exists(file))
                {
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
                    text.AppendLine("Attached: " + Path.GetFileName(file));
                }
                else
                {
                    text.AppendLine("Missing attachment: " + file);
                }
            }
            File.WriteAllText(Path.Combine(folder, "message.txt"), text.ToString());
            Console.WriteLine($"[{kind}] written to {folder}");
        }
    }
}
