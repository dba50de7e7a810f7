// Stands in for the message web service: serves the four operations that BatchSendMail calls,
// over the mail queue kept in an XML file (MailTo and MailAttachment elements).
using System;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace MsgWebService
{
    [ServiceContract(Name = "IService1", Namespace = "http://tempuri.org/")]
    public interface IMsgService
    {
        [OperationContract]
        DataTable GetMailToData();

        [OperationContract]
        DataTable GetMailAttachment(string EmailID);

        [OperationContract]
        int SetMailIsSend(int ukey);

        [OperationContract]
        string DeleteMailtoData();
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class MsgService : IMsgService
    {
        private const string SentFlag = "IsSend";
        private readonly string queueFile;

        public MsgService(string queueFile)
        {
            this.queueFile = queueFile;
        }

        public DataTable GetMailToData()
        {
            return Select(Load().Tables["MailTo"], row => !IsSent(row));
        }

        public DataTable GetMailAttachment(string EmailID)
        {
            return Select(Load().Tables["MailAttachment"], row => row["EmailID"].ToString() == EmailID);
        }

        public int SetMailIsSend(int ukey)
        {
            DataSet ds = Load();
            DataRow[] rows = Rows(ds.Tables["MailTo"]).Where(row => row["ukey"].ToString() == ukey.ToString()).ToArray();
            foreach (DataRow row in rows)
                row[SentFlag] = "1";
            ds.WriteXml(queueFile);
            return rows.Length;
        }

        public string DeleteMailtoData()
        {
            DataSet ds = Load();
            DataRow[] sent = Rows(ds.Tables["MailTo"]).Where(IsSent).ToArray();
            // An attachment goes with the last row of its EmailID.
            string[] kept = Rows(ds.Tables["MailTo"]).Except(sent).Select(row => row["EmailID"].ToString()).ToArray();
            foreach (DataRow row in sent.Concat(Rows(ds.Tables["MailAttachment"]).Where(att => !kept.Contains(att["EmailID"].ToString()))))
                row.Delete();
            ds.AcceptChanges();
            ds.WriteXml(queueFile);
            return "Deleted " + sent.Length + " sent rows";
        }

        private DataSet Load()
        {
            DataSet ds = new DataSet("MailQueue");
            ds.ReadXml(queueFile);
            DataTable mailTo = ds.Tables["MailTo"];
            if (mailTo != null && !mailTo.Columns.Contains(SentFlag))
                mailTo.Columns.Add(SentFlag);
            return ds;
        }

        private static bool IsSent(DataRow row)
        {
            return row[SentFlag].ToString() == "1";
        }

        private static DataRow[] Rows(DataTable table)
        {
            return table == null ? new DataRow[0] : table.Rows.Cast<DataRow>().ToArray();
        }

        // WCF sends only a DataTable that has a name.
        private static DataTable Select(DataTable table, Func<DataRow, bool> keep)
        {
            if (table == null)
                return new DataTable("Empty");
            DataTable result = table.Clone();
            foreach (DataRow row in Rows(table).Where(keep))
                result.ImportRow(row);
            return result;
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(new MsgService(args[0]));
            host.Open();
            Console.WriteLine("Message web service stand-in listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
