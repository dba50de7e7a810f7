/*
 * Sends every queued mail row returned by the mail web service, then asks the service to delete
 * its queue. Main drives one pass through DoNewJob, which branches on each row's sendType. Mail
 * rows go to SendMail with their attachment table; paper rows go to SendEpaper with a body read
 * from two Big5 files. Each successful send marks its row by ukey and increments countI, which
 * saveLog appends to each log line. PathInFolder keeps attachment and paper file names inside
 * their configured folders, and ReplaceBig5 turns numeric character references in bodies back into
 * characters.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Mail;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.IO; 

using BatchSendMail;
using BatchSendMail.MsgWebService;

namespace BatchSendMail
{
   static class Program
   {
       /// <summary>
       /// The settings paths are joined to file names by plain concatenation, so each configured
       /// value needs a trailing separator.
       /// </summary>
       private static string errfilePath = Properties.Settings.Default.errfilePath;
       private static string filePath = Properties.Settings.Default.filePath;
       private static string ePaperfilePath = Properties.Settings.Default.ePaperfilePath;
       /// <summary>
       /// Successful sends in this run; reset in Main and written into every log line.
       /// </summary>
       private static int countI;

      [STAThread]
      static void Main()
      {
          // DeleteMail runs only after DoNewJob returns without throwing, so a failure outside
          // DoNewJob's own catch leaves the queue in place.
          try {
              countI = 0;
              DoNewJob();
              saveLog("寄信成功!");
              DeleteMail();               
          }       
          catch (Exception e)
          {
              saveLog(e.Message);
          }
      }

      /// <summary>
      /// Appends one line to error.log in errfilePath, creating the folder first if it is missing;
      /// the line is the timestamp, the message, " : " and the count.
      /// </summary>
      private static void saveLog(string msg)
      {
          DirectoryInfo di = new DirectoryInfo(errfilePath);
          FileInfo fi = new FileInfo(errfilePath + "error.log");
          if (!di.Exists)
              di.Create();


          StreamWriter sw = fi.AppendText();
          sw.WriteLine(System.DateTime.Now.ToString() +  msg+" : " + countI.ToString()+"筆");
          sw.Flush();
          sw.Close();
          sw.Dispose();
          sw = null;
      }

       //#########################  開啟服務虛擬資料夾後發送 #######################################

      private static void DoNewJob()
       {

           // Opening this fixed path without append mode overwrites the previous run's list.
           System.IO.StreamWriter errorList = new System.IO.StreamWriter("C:\\SendMailErrorList.txt");

          try
          {
              Service1Client client = new Service1Client();
              DataTable dt = client.GetMailToData();

              // An exception anywhere in this loop, such as a missing paper file or a rejected
              // path, jumps to the outer catch and ends the loop, so later rows wait for the next
              // run.
              for (int i = 0; i < dt.Rows.Count; i++)
              {
                  string emailID = dt.Rows[i]["EmailID"].ToString();
                  string sendType = dt.Rows[i]["sendType"].ToString();
                  // Rows with an empty sendType are skipped without logging.
                  if (!sendType.Equals("") && !sendType.Equals(null))
                  {
                      switch (sendType)
                      {
                          // The "email" and "PWChg" cases send identically: fetch the attachment
                          // rows for EmailID, send, and mark the row sent only if SendMail returns
                          // true.
                          case "email":
                              DataTable dt1 = client.GetMailAttachment(emailID);
                              bool sent = SendMail(dt.Rows[i]["EmailID"].ToString(), dt.Rows[i]["MailSubject"].ToString(), dt.Rows[i]["UserMail"].ToString(), dt.Rows[i]["MailBody"].ToString(),
                           dt.Rows[i]["xDeptName"].ToString(), dt.Rows[i]["xName"].ToString(), dt.Rows[i]["UserName"].ToString(), dt1);
                              if (sent)
                                  client.SetMailIsSend(Convert.ToInt32( dt.Rows[i]["ukey"] ));
                              break;
                          case "paper":

                              // The two parts are read in order and joined, so part _1 comes
                              // before part _2 in the body.
                              if (emailID != null && emailID != "")
                              {
                                  Encoding big5 = Encoding.GetEncoding("big5");
                                  string str = "";
                                  using (StreamReader sr1 = new StreamReader(PathInFolder(ePaperfilePath, "ePaperPublish" + emailID + "_1.htm"), big5))
                                  using (StreamReader sr2 = new StreamReader(PathInFolder(ePaperfilePath, "ePaperPublish" + emailID + "_2.htm"), big5))
                                      str = sr1.ReadToEnd() + sr2.ReadToEnd();

                                  if (SendEpaper(dt.Rows[i]["EmailID"].ToString(), dt.Rows[i]["MailSubject"].ToString(), dt.Rows[i]["UserMail"].ToString(), str ))
                                      client.SetMailIsSend(Convert.ToInt32(dt.Rows[i]["ukey"]));
                              }
                              else
                              {
                                  errorList.WriteLine("此帳號寄出失敗:" + dt.Rows[i]["UserMail"].ToString());

                              }
                              break;
                          case "PWChg":
                              DataTable dt11 = client.GetMailAttachment(emailID);
                              if (SendMail(dt.Rows[i]["EmailID"].ToString(), dt.Rows[i]["MailSubject"].ToString(), dt.Rows[i]["UserMail"].ToString(), dt.Rows[i]["MailBody"].ToString(),
                           dt.Rows[i]["xDeptName"].ToString(), dt.Rows[i]["xName"].ToString(), dt.Rows[i]["UserName"].ToString(), dt11))
                                  client.SetMailIsSend(Convert.ToInt32(dt.Rows[i]["ukey"]));
                              break;
                          // Unknown send types are written to the error list by ukey and stay
                          // unsent.
                          default:
                              errorList.WriteLine("Error:" + dt.Rows[i]["ukey"].ToString());
                              break;
                      }

                      

                  }
              }
          }
          catch (Exception e)
          {
              errorList.WriteLine(e.Message);
          }
           // Closing here flushes the error list after both normal and caught exits.
           errorList.Close();

       }

      /// <summary>
      /// Returns the full path of name under basePath, or throws ArgumentException if it resolves
      /// outside it. Example: basePath "D:\pub\" and name "..\x.htm" resolve to "D:\x.htm", which
      /// does not start with "D:\pub\" and is rejected. The comparison ignores case, and the
      /// trailing separator added to root stops a sibling such as "D:\pub2\" from matching.
      /// </summary>
      private static string PathInFolder(string basePath, string name)
      {
          string root = Path.GetFullPath(basePath);
          if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
              root += Path.DirectorySeparatorChar;
          string full = Path.GetFullPath(basePath + name);
          if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
              throw new ArgumentException("File is outside the base folder: " + name);
          return full;
      }

      /// <summary>
      /// Runs after the send pass, so rows that failed there are deleted too if the service removes
      /// the whole queue.
      /// </summary>
      private static void DeleteMail()
      {
          Service1Client client = new Service1Client();
          client.DeleteMailtoData();
      }

      private static bool SendEpaper(string emailID, string MailSubject, string GetAddress, string MailBody)
      {
          try
          {
              // Returns false on a send failure, so the caller leaves this row unsent for the next run.
              MailMessage mailMsg = new MailMessage("service@mailer.example", GetAddress);

              mailMsg.IsBodyHtml = true;  //是否為 html 格式
              mailMsg.BodyEncoding = Encoding.UTF8;  //郵件本文編碼       

              mailMsg.Subject = MailSubject;  //郵件標題
              mailMsg.Body = ReplaceBig5(MailBody);  //郵件本文

              // Both send methods use an SMTP server on the local machine at port 25; this one
              // also passes the process's default network credentials.
              SmtpClient smtp = new SmtpClient("127.0.0.1",25);
              smtp.Credentials = CredentialCache.DefaultNetworkCredentials;

              smtp.Send(mailMsg);
              // Incremented only after Send returns, so failed sends are not counted.
              countI++;
              return true;
          }
          catch (Exception)
          {
              return false;
          }

      }
      /// <summary>
      /// Returns false on any exception, including a rejected attachment path, so the caller leaves
      /// the row unsent.
      /// </summary>
      private static bool SendMail(string emailID, string MailSubject, string GetAddress, string MailBody,
            string xDeptName, string xName, string UserName, DataTable dtA)
      {
          MailMessage mailMsg = null;
          try
          {
              Encoding big5 = Encoding.GetEncoding("BIG5");
              mailMsg = new MailMessage("service@mailer.example", GetAddress);

              mailMsg.IsBodyHtml = true;  //是否為 html 格式

              mailMsg.Subject = MailSubject;  //郵件標題
              mailMsg.SubjectEncoding = big5;

              // Uses xDeptName if it is not null, otherwise xName; when both are non-null they are
              // joined with two non-breaking spaces.
              string sendername = "";
              if (xDeptName != null)
              {
                  sendername = xDeptName;
              }
              else
                  if (xName != null)
                      sendername = xName;
              if (xDeptName != null && xName != null)
                  sendername = xDeptName + "&nbsp;&nbsp;" + xName;

              mailMsg.Body = "<pre>" + UserName + "</dt>" + "<br/>" + "<dd>" + "&nbsp;" + ReplaceBig5(MailBody) +
            "</dd>" + "<br/>" + "<dd>" + "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" +
            "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + sendername + "</dd>" + "</pre>";  //郵件本文

              // Subject and body are both encoded as Big5, unlike SendEpaper, which encodes its
              // body as UTF-8.
              mailMsg.BodyEncoding = big5;

              // Each attachment row's NewName is resolved under filePath; a rejected name throws
              // and the whole message returns false.
              for (int i = 0; i < dtA.Rows.Count; i++)
              {
                  Attachment attach = new
                      Attachment(PathInFolder(filePath, dtA.Rows[i]["NewName"].ToString()));
                  mailMsg.Attachments.Add(attach);
              }

              SmtpClient smtp = new SmtpClient("127.0.0.1", 25);
              smtp.Send(mailMsg);
              countI++;
              return true;
          }
          catch (Exception)
          {
              return false;
          }
          finally
          {
              // Disposing the message closes its attachment files.
              if (mailMsg != null)
                  mailMsg.Dispose();
          }
      }
      #region 取代 unicode
      /// <summary>
      /// 替換
      /// </summary>
      /// <param name="str">原始字串</param>
      /// <returns>結果</returns>
      public static string ReplaceBig5(string str)
      {
          // matches received the original text, so replacing into str during the loop does not
          // change which references are found. A repeated reference is replaced on its first
          // match, and later matches find nothing left to replace.
          foreach (string MyString in matches("&#+[0-9]+;", str, 0))
          {
              str = str.Replace(MyString, Unicode2Big5(MyString));
          }
          return str;
      }
      /// <summary>
      /// 轉換
      /// </summary>
      /// <param name="unistring">原始字串</param>
      /// <returns>結果</returns>
      private static string Unicode2Big5(string unistring)
       {
           int intNumber = int.Parse(unistring.Replace("&", "").Replace("#", "").Replace(";", ""));
           string unicode = @"\u" + string.Format("{0:X}", intNumber);
           string strReturn = "";

           if (!string.IsNullOrEmpty(unicode) && unicode.Length > 0)
           {
               // Removing the backslash and splitting on 'u' gives ["", "E9"]; index 0 is the
               // empty part before the 'u', so the loop starts at 1 and yields the character
               // U+00E9.
               string[] strAry = unicode.Replace(@"\", "").Split('u');
               try
               {
                   for (int i = 1; i < strAry.Length; i++)
                   {
                       strReturn += (char)int.Parse(strAry[i], NumberStyles.HexNumber);
                   }
               }
               catch (FormatException e)
               {
                   // On a parse failure the exception message becomes the replacement text.
                   strReturn = e.Message;
               }
           }
           return strReturn;
       }
      /// <summary>
      /// 把正則匹配到的全部拿出來
      /// </summary>
      /// <param name="pPattern">正規表示</param>
      /// <param name="pText">文字</param>
      /// <param name="pGroupId">第幾組</param>
      /// <returns></returns>
      public static IEnumerable matches(string pPattern, string pText, int pGroupId)
      {
          // Returns the matches lazily, one per loop iteration; group 0 is the whole match.
          Regex tReg = new Regex(pPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
          for (Match tMatch = tReg.Match(pText); tMatch.Success; tMatch = tMatch.NextMatch())
              yield return tMatch.Groups[pGroupId].Value;

      }
      #endregion 取代 unicode
  }
}
