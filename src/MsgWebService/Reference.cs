namespace BatchSendMail.MsgWebService {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MsgWebService.IService1")]
    public interface IService1 {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService1/DoWork", ReplyAction="http://tempuri.org/IService1/DoWorkResponse")]
        void DoWork();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService1/GetVW_MsgData", ReplyAction="http://tempuri.org/IService1/GetVW_MsgDataResponse")]
        System.Data.DataTable GetVW_MsgData();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService1/GetVW_MsgDetail", ReplyAction="http://tempuri.org/IService1/GetVW_MsgDetailResponse")]
        System.Data.DataTable GetVW_MsgDetail(string msgid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService1/GetVW_MsgDataWeek", ReplyAction="http://tempuri.org/IService1/GetVW_MsgDataWeekResponse")]
        System.Data.DataTable GetVW_MsgDataWeek(string sdate, string edate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService1/GetVW_DeptName", ReplyAction="http://tempuri.org/IService1/GetVW_DeptNameResponse")]
        System.Data.DataTable GetVW_DeptName();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService1/GetVW_DeptName1", ReplyAction="http://tempuri.org/IService1/GetVW_DeptName1Response")]
        System.Data.DataTable GetVW_DeptName1();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService1/VW_SchTableItem", ReplyAction="http://tempuri.org/IService1/VW_SchTableItemResponse")]
        System.Data.DataTable VW_SchTableItem(string DeptID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService1/VW_SchTable", ReplyAction="http://tempuri.org/IService1/VW_SchTableResponse")]
        System.Data.DataTable VW_SchTable(string Item);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService1/VW_QATableItem", ReplyAction="http://tempuri.org/IService1/VW_QATableItemResponse")]
        System.Data.DataTable VW_QATableItem(string DeptID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService1/VW_QATable", ReplyAction="http://tempuri.org/IService1/VW_QATableResponse")]
        System.Data.DataTable VW_QATable(string Item, string DeptID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService1/GetMailToData", ReplyAction="http://tempuri.org/IService1/GetMailToDataResponse")]
        System.Data.DataTable GetMailToData();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService1/GetMailAttachment", ReplyAction="http://tempuri.org/IService1/GetMailAttachmentResponse")]
        System.Data.DataTable GetMailAttachment(string EmailID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService1/DeleteMailtoData", ReplyAction="http://tempuri.org/IService1/DeleteMailtoDataResponse")]
        string DeleteMailtoData();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService1/SetMailIsSend", ReplyAction="http://tempuri.org/IService1/SetMailIsSendResponse")]
        int SetMailIsSend(int ukey);
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class Service1Client : System.ServiceModel.ClientBase<IService1>, IService1 {

        public Service1Client() {
        }

        public Service1Client(string endpointConfigurationName) :
                base(endpointConfigurationName) {
        }

        public Service1Client(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }

        public Service1Client(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }

        public Service1Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        public void DoWork() {
            base.Channel.DoWork();
        }

        public System.Data.DataTable GetVW_MsgData() {
            return base.Channel.GetVW_MsgData();
        }

        public System.Data.DataTable GetVW_MsgDetail(string msgid) {
            return base.Channel.GetVW_MsgDetail(msgid);
        }

        public System.Data.DataTable GetVW_MsgDataWeek(string sdate, string edate) {
            return base.Channel.GetVW_MsgDataWeek(sdate, edate);
        }

        public System.Data.DataTable GetVW_DeptName() {
            return base.Channel.GetVW_DeptName();
        }

        public System.Data.DataTable GetVW_DeptName1() {
            return base.Channel.GetVW_DeptName1();
        }

        public System.Data.DataTable VW_SchTableItem(string DeptID) {
            return base.Channel.VW_SchTableItem(DeptID);
        }

        public System.Data.DataTable VW_SchTable(string Item) {
            return base.Channel.VW_SchTable(Item);
        }

        public System.Data.DataTable VW_QATableItem(string DeptID) {
            return base.Channel.VW_QATableItem(DeptID);
        }

        public System.Data.DataTable VW_QATable(string Item, string DeptID) {
            return base.Channel.VW_QATable(Item, DeptID);
        }

        public System.Data.DataTable GetMailToData() {
            return base.Channel.GetMailToData();
        }

        public System.Data.DataTable GetMailAttachment(string EmailID) {
            return base.Channel.GetMailAttachment(EmailID);
        }

        public string DeleteMailtoData() {
            return base.Channel.DeleteMailtoData();
        }

        public int SetMailIsSend(int ukey) {
            return base.Channel.SetMailIsSend(ukey);
        }
    }
}
