/*
 * Runs BatchSendMail once over four queue rows and checks each delivered mail as aiosmtpd stored
 * it, then the run log and the queue left behind. The shared run starts on first access to
 * Sent.Value, so every fact reads the same mails and queue.xml. The facts cover the charsets (Big5
 * for the email and PWChg rows, UTF-8 for the paper row), the signature and attachment, and that
 * only the unsent row stays queued.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using Xunit;

namespace BatchSendMail.Tests
{
    public class JobTests
    {
        /// <summary>
        /// The ePaper halves are written in Big5, while the paper mail is expected in UTF-8, so the
        /// run must decode them correctly before sending.
        /// </summary>
        private static readonly Encoding Big5 = Encoding.GetEncoding("big5");

        // One run sends an "email", a "PWChg" and a "paper" row, and leaves a row with no sendType.
        private static readonly Lazy<MailRun> Sent = new Lazy<MailRun>(() => new MailRun()
            .Write("Board/a.txt", "hello attachment", Encoding.ASCII)
            .Write("ePaperPublish/ePaperPublish7_1.htm", "<p>第一部</p>", Big5)
            .Write("ePaperPublish/ePaperPublish7_2.htm", "<p>第二部</p>", Big5)
            .Run(@"
<MailTo><ukey>1</ukey><EmailID>5</EmailID><sendType>email</sendType><MailSubject>公告</MailSubject><UserMail>amy@example.com</UserMail>
  <MailBody>Hello &amp;#20013;文</MailBody><xDeptName>總務處</xDeptName><xName>王小明</xName><UserName>Amy</UserName></MailTo>
<MailTo><ukey>2</ukey><EmailID>6</EmailID><sendType>PWChg</sendType><MailSubject>密碼變更</MailSubject><UserMail>bob@example.com</UserMail>
  <MailBody>new password</MailBody><xDeptName>資訊室</xDeptName><xName>李四</xName><UserName>Bob</UserName></MailTo>
<MailTo><ukey>3</ukey><EmailID>7</EmailID><sendType>paper</sendType><MailSubject>電子報</MailSubject><UserMail>carl@example.com</UserMail></MailTo>
<MailTo><ukey>4</ukey><EmailID>8</EmailID><sendType></sendType><MailSubject>x</MailSubject><UserMail>dan@example.com</UserMail></MailTo>
<MailAttachment><EmailID>5</EmailID><NewName>a.txt</NewName></MailAttachment>"));

        [Fact]
        public void EmailRowArrivesInBig5WithSignatureAndAttachment()
        {
            MimeMessage mail = Sent.Value.MailTo("amy@example.com");
            Assert.Equal("公告", mail.Subject);
            // Subject above is already decoded by MimeKit, so this reads the raw header, which
            // must hold an RFC 2047 encoded word in big5.
            Assert.Contains("=?big5?", Encoding.ASCII.GetString(mail.Headers[mail.Headers.IndexOf(HeaderId.Subject)].RawValue), StringComparison.OrdinalIgnoreCase);
            Assert.Equal("big5", mail.BodyParts.OfType<TextPart>().First().ContentType.Charset, StringComparer.OrdinalIgnoreCase);
            // The signature is expected to carry UserName Amy, and xDeptName and xName joined by
            // two &nbsp;.
            Assert.Contains("<pre>Amy</dt>", mail.HtmlBody);
            // The queue XML turns &amp;#20013; into the text &#20013; in MailBody, so finding 中
            // means the run resolved that character reference before sending.
            Assert.Contains("Hello 中文", mail.HtmlBody);
            Assert.Contains("總務處&nbsp;&nbsp;王小明", mail.HtmlBody);
            // Row 1's MailAttachment names a.txt, read from Board/a.txt, and its bytes must come
            // through unchanged.
            MimePart attachment = mail.Attachments.OfType<MimePart>().Single();
            Assert.Equal("a.txt", attachment.FileName);
            Assert.Equal("hello attachment", new StreamReader(attachment.Content.Open()).ReadToEnd());
            // Key 1 missing from queue.xml means the row was removed, not only flagged as sent.
            Assert.DoesNotContain("1", Sent.Value.QueuedKeys());
        }

        [Fact]
        public void PasswordChangeRowIsSentAndMarked()
        {
            MimeMessage mail = Sent.Value.MailTo("bob@example.com");
            Assert.Equal("密碼變更", mail.Subject);
            Assert.Contains("new password", mail.HtmlBody);
            Assert.DoesNotContain("2", Sent.Value.QueuedKeys());
        }

        [Fact]
        public void PaperRowArrivesAsOneUtf8HtmlMailPartOneFirst()
        {
            MimeMessage mail = Sent.Value.MailTo("carl@example.com");
            Assert.Equal("電子報", mail.Subject);
            // Although the halves were written in Big5, the body must be UTF-8 and hold part _1,
            // then _2, with nothing between them.
            Assert.Equal("utf-8", mail.Body.ContentType.Charset, StringComparer.OrdinalIgnoreCase);
            Assert.Equal("<p>第一部</p><p>第二部</p>", mail.HtmlBody);
            Assert.DoesNotContain("3", Sent.Value.QueuedKeys());
        }

        [Fact]
        public void RunLogCountsTheSendsAndTheQueueKeepsOnlyUnsentRows()
        {
            // Three sends are rows 1, 2 and 3. Row 4, with an empty sendType, is not counted, gets
            // no mail and is the only key left.
            Assert.EndsWith("寄信成功! : 3筆", Sent.Value.Read("log/error.log").TrimEnd());
            Assert.Equal(new[] { "4" }, Sent.Value.QueuedKeys());
            Assert.DoesNotContain(Sent.Value.Mails, mail => mail.To.Mailboxes.Single().Address == "dan@example.com");
        }
    }
}
