/*
 * Drives one end-to-end run of BatchSendMail for the tests. A MailRun is filled with Write, then
 * Run starts the SMTP server and the service stub, waits until both are up, runs the exe to
 * completion and loads whatever mail arrived. Read, MailTo and QueuedKeys then inspect the files
 * left in Folder. All three processes use Folder as their working folder, so queue.xml, mail/ and
 * every relative path the exe uses land there. Parallel tests are off because every run binds the
 * same SMTP port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using MimeKit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BatchSendMail.Tests
{
    /// <summary>
    /// One run of BatchSendMail.exe as a person starts it: in a fresh working folder holding Board/
    /// and ePaperPublish/, against the web service stand-in on a queue file, with Debian's aiosmtpd
    /// taking the mail on 127.0.0.1:25, or on another port so that no server takes it.
    /// </summary>
    sealed class MailRun
    {
        /// <summary>
        /// Four levels above the test binaries, matching the bin/Debug/net48 depth used for both
        /// executables in Run, so this names the folder holding src/ and stubs/.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        /// <summary>
        /// Each MailRun gets a new folder, so runs never share queue.xml or mail.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "BatchSendMail." + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Null until Run has finished.
        /// </summary>
        public List<MimeMessage> Mails;

        public MailRun()
        {
            // Write targets such as Board/a.txt and ePaperPublish/... need these folders to exist
            // beforehand.
            Directory.CreateDirectory(Path.Combine(Folder, "Board"));
            Directory.CreateDirectory(Path.Combine(Folder, "ePaperPublish"));
        }

        public MailRun Write(string name, string text, Encoding encoding)
        {
            File.WriteAllText(Path.Combine(Folder, name), text, encoding);
            return this;
        }

        public MailRun Run(string queueRows, int smtpPort = 25)
        {
            // Wraps the rows in one root element so the stub's DataSet.ReadXml sees MailTo and
            // MailAttachment tables.
            Write("queue.xml", "<MailQueue>" + queueRows + "</MailQueue>", Encoding.UTF8);
            // aiosmtpd's Mailbox handler stores each message in a Maildir named mail, whose new/
            // folder is read after the run.
            Process smtp = Start("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + smtpPort + " -c aiosmtpd.handlers.Mailbox mail");
            Process service = Start("mono", Root + "/stubs/MsgWebService/bin/Debug/net48/MsgWebService.exe queue.xml");
            try
            {
                // Blocks until the stub prints its listening line, which comes only after
                // host.Open, so the service is up before the exe starts.
                service.StandardOutput.ReadLine();
                // Polls every 100 ms until the SMTP port accepts a connection.
                while (!Listening(smtpPort))
                    Thread.Sleep(100);
                // The exe must exit within 60 seconds or the run fails. The finally block still
                // stops both servers.
                Assert.True(Start("mono", Root + "/src/bin/Debug/net48/BatchSendMail.exe").WaitForExit(60000));
            }
            finally
            {
                smtp.Kill();
                service.Kill();
            }
            Mails = Directory.GetFiles(Path.Combine(Folder, "mail/new")).Select(file => MimeMessage.Load(file)).ToList();
            return this;
        }

        public string Read(string name)
        {
            return File.ReadAllText(Path.Combine(Folder, name));
        }

        public MimeMessage MailTo(string address)
        {
            return Mails.Single(mail => mail.To.Mailboxes.Single().Address == address);
        }

        public IEnumerable<string> QueuedKeys()
        {
            // Lists every MailTo row left in queue.xml, flagged as sent or not, in file order. A
            // row without ukey gives null.
            return XDocument.Load(Path.Combine(Folder, "queue.xml")).Root.Elements("MailTo").Select(row => (string)row.Element("ukey"));
        }

        private Process Start(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            return Process.Start(info);
        }

        private static bool Listening(int port)
        {
            try
            {
                // The TcpClient constructor connects at once and throws SocketException while
                // nothing listens on the port.
                new TcpClient("127.0.0.1", port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
