namespace EvviLia.BrilavelService {
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:brilavel")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class OrderData : object, System.ComponentModel.INotifyPropertyChanged {
        
        private PurchaseOrderHeaeder[] pOHeaederLinesField;
        
        private PurchaseOrderData[] pODataLinesField;

        /// <remarks/>
        public PurchaseOrderHeaeder[] POHeaederLines {
            get {
                return this.pOHeaederLinesField;
            }
            set {
                this.pOHeaederLinesField = value;
                this.RaisePropertyChanged("POHeaederLines");
            }
        }
        
        /// <remarks/>
        public PurchaseOrderData[] PODataLines {
            get {
                return this.pODataLinesField;
            }
            set {
                this.pODataLinesField = value;
                this.RaisePropertyChanged("PODataLines");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChangedByName = PropertyChanged;
            if ((propertyChangedByName != null))
                propertyChangedByName(this, new PropertyChangedEventArgs(propertyName));

        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:brilavel")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ConfigData : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string configIDField;
        
        private string configPathField;
        
        private string reserveSetting1Field;
        
        private string reserveSetting2Field;
        
        private string reserveSetting3Field;
        
        private string reserveSetting4Field;
        
        private string reserveSetting5Field;
        
        private string configIntervalPeakField;
        
        private string configIntervalOffField;
        
        private string configPeakStartField;
        
        private string configPeakEndField;
        
        /// <remarks/>
        public string ConfigID {
            get {
                return this.configIDField;
            }
            set {
                this.configIDField = value;
                this.RaisePropertyChanged("ConfigID");
            }
        }
        
        /// <remarks/>
        public string ConfigPath {
            get {
                return this.configPathField;
            }
            set {
                this.configPathField = value;
                this.RaisePropertyChanged("ConfigPath");
            }
        }
        
        /// <remarks/>
        public string ReserveSetting1 {
            get {
                return this.reserveSetting1Field;
            }
            set {
                this.reserveSetting1Field = value;
                this.RaisePropertyChanged("ReserveSetting1");
            }
        }
        
        /// <remarks/>
        public string ReserveSetting2 {
            get {
                return this.reserveSetting2Field;
            }
            set {
                this.reserveSetting2Field = value;
                this.RaisePropertyChanged("ReserveSetting2");
            }
        }
        
        /// <remarks/>
        public string ReserveSetting3 {
            get {
                return this.reserveSetting3Field;
            }
            set {
                this.reserveSetting3Field = value;
                this.RaisePropertyChanged("ReserveSetting3");
            }
        }
        
        /// <remarks/>
        public string ReserveSetting4 {
            get {
                return this.reserveSetting4Field;
            }
            set {
                this.reserveSetting4Field = value;
                this.RaisePropertyChanged("ReserveSetting4");
            }
        }
        
        /// <remarks/>
        public string ReserveSetting5 {
            get {
                return this.reserveSetting5Field;
            }
            set {
                this.reserveSetting5Field = value;
                this.RaisePropertyChanged("ReserveSetting5");
            }
        }
        
        /// <remarks/>
        public string ConfigIntervalPeak {
            get {
                return this.configIntervalPeakField;
            }
            set {
                this.configIntervalPeakField = value;
                this.RaisePropertyChanged("ConfigIntervalPeak");
            }
        }
        
        /// <remarks/>
        public string ConfigIntervalOff {
            get {
                return this.configIntervalOffField;
            }
            set {
                this.configIntervalOffField = value;
                this.RaisePropertyChanged("ConfigIntervalOff");
            }
        }
        
        /// <remarks/>
        public string ConfigPeakStart {
            get {
                return this.configPeakStartField;
            }
            set {
                this.configPeakStartField = value;
                this.RaisePropertyChanged("ConfigPeakStart");
            }
        }
        
        /// <remarks/>
        public string ConfigPeakEnd {
            get {
                return this.configPeakEndField;
            }
            set {
                this.configPeakEndField = value;
                this.RaisePropertyChanged("ConfigPeakEnd");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChangedByName = PropertyChanged;
            if ((propertyChangedByName != null))
                propertyChangedByName(this, new PropertyChangedEventArgs(propertyName));

        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:brilavel")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class DataLines : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string quoteNoField;
        
        private string lineNoField;
        
        private string addlQuoteNoField;
        
        private string lineQtyField;
        
        private string itemTypeField;
        
        private string descriptionField;
        
        private string tradePriceField;
        
        private string partNRField;
        
        /// <remarks/>
        public string QuoteNo {
            get {
                return this.quoteNoField;
            }
            set {
                this.quoteNoField = value;
                this.RaisePropertyChanged("QuoteNo");
            }
        }
        
        /// <remarks/>
        public string LineNo {
            get {
                return this.lineNoField;
            }
            set {
                this.lineNoField = value;
                this.RaisePropertyChanged("LineNo");
            }
        }
        
        /// <remarks/>
        public string AddlQuoteNo {
            get {
                return this.addlQuoteNoField;
            }
            set {
                this.addlQuoteNoField = value;
                this.RaisePropertyChanged("AddlQuoteNo");
            }
        }
        
        /// <remarks/>
        public string LineQty {
            get {
                return this.lineQtyField;
            }
            set {
                this.lineQtyField = value;
                this.RaisePropertyChanged("LineQty");
            }
        }
        
        /// <remarks/>
        public string ItemType {
            get {
                return this.itemTypeField;
            }
            set {
                this.itemTypeField = value;
                this.RaisePropertyChanged("ItemType");
            }
        }
        
        /// <remarks/>
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
                this.RaisePropertyChanged("Description");
            }
        }
        
        /// <remarks/>
        public string TradePrice {
            get {
                return this.tradePriceField;
            }
            set {
                this.tradePriceField = value;
                this.RaisePropertyChanged("TradePrice");
            }
        }
        
        /// <remarks/>
        public string PartNR {
            get {
                return this.partNRField;
            }
            set {
                this.partNRField = value;
                this.RaisePropertyChanged("PartNR");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChangedByName = PropertyChanged;
            if ((propertyChangedByName != null))
                propertyChangedByName(this, new PropertyChangedEventArgs(propertyName));

        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class brilavelPortTypeClient : System.ServiceModel.ClientBase<BrilavelService.brilavelPortType>, BrilavelService.brilavelPortType {
        /// <remarks/>
        public brilavelPortTypeClient() {
        }
        
        /// <remarks/>
        public brilavelPortTypeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <remarks/>
        public brilavelPortTypeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public brilavelPortTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public brilavelPortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <remarks/>
        public bool setupClient(string clientId, string quotePackage, string quotePackageId, string dbDirectory, string imagesDirectory, string fileString, string startTime, string endTime) {
            return base.Channel.setupClient(clientId, quotePackage, quotePackageId, dbDirectory, imagesDirectory, fileString, startTime, endTime);
        }
        
        /// <remarks/>
        public string[] GetList(string ClientID) {
            return base.Channel.GetList(ClientID);
        }
        
        /// <remarks/>
        public bool ClearList(string ClientID, string[] QuoteNoList) {
            return base.Channel.ClearList(ClientID, QuoteNoList);
        }
        
        /// <remarks/>
        public int SendData(string ClientID, HeaderLines HeaderData, DataLines[] DataLines) {
            return base.Channel.SendData(ClientID, HeaderData, DataLines);
        }
        
        /// <remarks/>
        public ConfigData GetConfig(string ClientID) {
            return base.Channel.GetConfig(ClientID);
        }
        
        /// <remarks/>
        public bool UploadImage(string ClientID, int ImportID, string ImageContent) {
            return base.Channel.UploadImage(ClientID, ImportID, ImageContent);
        }
        
        /// <remarks/>
        public OrderData GetPurchaseOrders(string ClientID, string QuoteNo) {
            return base.Channel.GetPurchaseOrders(ClientID, QuoteNo);
        }
        
        /// <remarks/>
        public bool PurchaseOrderSynced(string ClientID, string QuoteNo) {
            return base.Channel.PurchaseOrderSynced(ClientID, QuoteNo);
        }
        
        /// <remarks/>
        public string[] GetWaitingPurchaseOrderList(string ClientID) {
            return base.Channel.GetWaitingPurchaseOrderList(ClientID);
        }
        
        /// <remarks/>
        public bool SendErrorReport(string ClientID, string ErrorReport) {
            return base.Channel.SendErrorReport(ClientID, ErrorReport);
        }
        
        /// <remarks/>
        public bool IsSendErrorReport(string ClientID) {
            return base.Channel.IsSendErrorReport(ClientID);
        }
        
        /// <remarks/>
        public PriceUpdate[] fetchAllPriceUpdates(string ClientID) {
            return base.Channel.fetchAllPriceUpdates(ClientID);
        }
        
        /// <remarks/>
        public PriceUpdate[] fetchSinglePriceUpdates(string ClientID, string QuoteNo) {
            return base.Channel.fetchSinglePriceUpdates(ClientID, QuoteNo);
        }
        
        /// <remarks/>
        public bool verifyPartsUpdate(string ClientID, int draftID, int draftItemID) {
            return base.Channel.verifyPartsUpdate(ClientID, draftID, draftItemID);
        }
        
        /// <remarks/>
        public OrderData_V2 GetPurchaseOrders_V2(string ClientID, string QuoteNo) {
            return base.Channel.GetPurchaseOrders_V2(ClientID, QuoteNo);
        }
        
        /// <remarks/>
        public bool updateNewItemLineNo(string ClientID, string draftItemID, string NewLineNo) {
            return base.Channel.updateNewItemLineNo(ClientID, draftItemID, NewLineNo);
        }
    }
}
