namespace EvviLia.BrilavelService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:brilavel", ConfigurationName="BrilavelService.brilavelPortType")]
    public interface brilavelPortType {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#setupClient", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        bool setupClient(string clientId, string quotePackage, string quotePackageId, string dbDirectory, string imagesDirectory, string fileString, string startTime, string endTime);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#GetList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        string[] GetList(string ClientID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#ClearList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        bool ClearList(string ClientID, string[] QuoteNoList);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#SendData", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        int SendData(string ClientID, HeaderLines HeaderData, DataLines[] DataLines);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#GetConfig", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        ConfigData GetConfig(string ClientID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#UploadImage", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        bool UploadImage(string ClientID, int ImportID, string ImageContent);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#GetPurchaseOrders", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        OrderData GetPurchaseOrders(string ClientID, string QuoteNo);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#PurchaseOrderSynced", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        bool PurchaseOrderSynced(string ClientID, string QuoteNo);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#GetWaitingPurchaseOrderList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        string[] GetWaitingPurchaseOrderList(string ClientID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#SendErrorReport", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        bool SendErrorReport(string ClientID, string ErrorReport);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#IsSendErrorReport", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        bool IsSendErrorReport(string ClientID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#fetchAllPriceUpdates", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        PriceUpdate[] fetchAllPriceUpdates(string ClientID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#fetchSinglePriceUpdates", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        PriceUpdate[] fetchSinglePriceUpdates(string ClientID, string QuoteNo);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#verifyPartsUpdate", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        bool verifyPartsUpdate(string ClientID, int draftID, int draftItemID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#GetPurchaseOrders_V2", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        OrderData_V2 GetPurchaseOrders_V2(string ClientID, string QuoteNo);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:brilavel#updateNewItemLineNo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        bool updateNewItemLineNo(string ClientID, string draftItemID, string NewLineNo);
    }
}
