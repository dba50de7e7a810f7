/*
 * Checks how one BatchSendMail run handles rows it cannot send. Each fact reads the shared run's
 * error list or the queue.xml it left behind, and expects every failing row to stay queued. The
 * last fact makes its own run with aiosmtpd on port 2525 instead of 25, so a well-formed paper row
 * finds no mail server.
 */
using System;
using System.Text;
using Xunit;

namespace BatchSendMail.Tests
{
    public class ErrorPathTests
    {
        // The rows run in this order; the missing ePaper half of row 13 ends the loop before row 14.
        private static readonly Lazy<MailRun> Failed = new Lazy<MailRun>(() => new MailRun()
            .Write("secret.txt", "outside Board", Encoding.ASCII)
            .Run(@"
<MailTo><ukey>10</ukey><EmailID>11</EmailID><sendType>fax</sendType><MailSubject>x</MailSubject><UserMail>eve@example.com</UserMail></MailTo>
<MailTo><ukey>11</ukey><EmailID>12</EmailID><sendType>email</sendType><MailSubject>x</MailSubject><UserMail>fay@example.com</UserMail>
  <MailBody>x</MailBody><xDeptName>x</xDeptName><xName>x</xName><UserName>x</UserName></MailTo>
<MailTo><ukey>12</ukey><EmailID></EmailID><sendType>paper</sendType><MailSubject>x</MailSubject><UserMail>gus@example.com</UserMail></MailTo>
<MailTo><ukey>13</ukey><EmailID>99</EmailID><sendType>paper</sendType><MailSubject>x</MailSubject><UserMail>hal@example.com</UserMail></MailTo>
<MailTo><ukey>14</ukey><EmailID>15</EmailID><sendType>email</sendType><MailSubject>x</MailSubject><UserMail>ida@example.com</UserMail>
  <MailBody>x</MailBody><xDeptName>x</xDeptName><xName>x</xName><UserName>x</UserName></MailTo>
<MailAttachment><EmailID>12</EmailID><NewName>../secret.txt</NewName></MailAttachment>"));

        /// <summary>
        /// Reading Failed.Value starts the shared run on first use, and every fact reads that same
        /// result. On Unix, Path.Combine keeps this as one literal file name inside the run folder,
        /// because a backslash is no separator there and C: is no root.
        /// </summary>
        private static string ErrorList
        {
            get { return Failed.Value.Read("C:\\SendMailErrorList.txt"); }
        }

        [Fact]
        public void UnknownSendTypeIsListedWithItsKey()
        {
            // Row 10 has sendType fax, which is expected to be listed as an error by its ukey
            // while the row stays in the queue.
            Assert.Contains("Error:10", ErrorList);
            Assert.Contains("10", Failed.Value.QueuedKeys());
        }

        [Fact]
        public void AttachmentOutsideBoardSendsNoMailAndLeavesTheRowQueued()
        {
            // No mail arrives at all. Row 11's attachment names ../secret.txt, which leads out of
            // Board/ to the file written at the folder root, and row 14 is never reached.
            Assert.Empty(Failed.Value.Mails);
            Assert.Contains("11", Failed.Value.QueuedKeys());
        }

        [Fact]
        public void PaperRowWithoutEmailIdIsListedAsFailed()
        {
            // Row 12's EmailID is empty, and the expected line names its UserMail rather than its
            // key.
            Assert.Contains("此帳號寄出失敗:gus@example.com", ErrorList);
            Assert.Contains("12", Failed.Value.QueuedKeys());
        }

        [Fact]
        public void MissingEpaperHalfEndsTheLoopAndLeavesLaterRowsQueued()
        {
            // The ePaper file name follows ePaperPublish{EmailID}_1.htm, as with
            // ePaperPublish7_1.htm below, and no file was written for 99. Expecting all five keys,
            // 14 included, shows that no row was removed.
            Assert.Contains("ePaperPublish99_1.htm", ErrorList);
            Assert.Equal(new[] { "10", "11", "12", "13", "14" }, Failed.Value.QueuedKeys());
        }

        [Fact]
        public void PaperRowStaysQueuedWhenNoMailServerTakesIt()
        {
            // Both halves exist here, so only the mail server is missing: aiosmtpd listens on 2525
            // and records nothing, and ukey 3 must remain queued.
            MailRun run = new MailRun()
                .Write("ePaperPublish/ePaperPublish7_1.htm", "<p>1</p>", Encoding.ASCII)
                .Write("ePaperPublish/ePaperPublish7_2.htm", "<p>2</p>", Encoding.ASCII)
                .Run("<MailTo><ukey>3</ukey><EmailID>7</EmailID><sendType>paper</sendType><MailSubject>x</MailSubject><UserMail>carl@example.com</UserMail></MailTo>", 2525);
            Assert.Empty(run.Mails);
            Assert.Equal(new[] { "3" }, run.QueuedKeys());
        }
    }
}
