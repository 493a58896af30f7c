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
    public class HeaderLines : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string quoteNoField;
        
        private string localAppVersionField;
        
        private string claimNoField;
        
        private string custNameField;
        
        private string estimatorNameField;
        
        private string regoField;
        
        private string vehMakeField;
        
        private string vehModelField;
        
        private string vehModelNoField;
        
        private string vehSeriesField;
        
        private string vehBodyStyleField;
        
        private string vehColourField;
        
        private string vehTransmissionField;
        
        private string vehMonthField;
        
        private string vehYearField;
        
        private string vINNoField;
        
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
        public string localAppVersion {
            get {
                return this.localAppVersionField;
            }
            set {
                this.localAppVersionField = value;
                this.RaisePropertyChanged("localAppVersion");
            }
        }
        
        /// <remarks/>
        public string ClaimNo {
            get {
                return this.claimNoField;
            }
            set {
                this.claimNoField = value;
                this.RaisePropertyChanged("ClaimNo");
            }
        }
        
        /// <remarks/>
        public string CustName {
            get {
                return this.custNameField;
            }
            set {
                this.custNameField = value;
                this.RaisePropertyChanged("CustName");
            }
        }
        
        /// <remarks/>
        public string EstimatorName {
            get {
                return this.estimatorNameField;
            }
            set {
                this.estimatorNameField = value;
                this.RaisePropertyChanged("EstimatorName");
            }
        }
        
        /// <remarks/>
        public string Rego {
            get {
                return this.regoField;
            }
            set {
                this.regoField = value;
                this.RaisePropertyChanged("Rego");
            }
        }
        
        /// <remarks/>
        public string VehMake {
            get {
                return this.vehMakeField;
            }
            set {
                this.vehMakeField = value;
                this.RaisePropertyChanged("VehMake");
            }
        }
        
        /// <remarks/>
        public string VehModel {
            get {
                return this.vehModelField;
            }
            set {
                this.vehModelField = value;
                this.RaisePropertyChanged("VehModel");
            }
        }
        
        /// <remarks/>
        public string VehModelNo {
            get {
                return this.vehModelNoField;
            }
            set {
                this.vehModelNoField = value;
                this.RaisePropertyChanged("VehModelNo");
            }
        }
        
        /// <remarks/>
        public string VehSeries {
            get {
                return this.vehSeriesField;
            }
            set {
                this.vehSeriesField = value;
                this.RaisePropertyChanged("VehSeries");
            }
        }
        
        /// <remarks/>
        public string VehBodyStyle {
            get {
                return this.vehBodyStyleField;
            }
            set {
                this.vehBodyStyleField = value;
                this.RaisePropertyChanged("VehBodyStyle");
            }
        }
        
        /// <remarks/>
        public string VehColour {
            get {
                return this.vehColourField;
            }
            set {
                this.vehColourField = value;
                this.RaisePropertyChanged("VehColour");
            }
        }
        
        /// <remarks/>
        public string VehTransmission {
            get {
                return this.vehTransmissionField;
            }
            set {
                this.vehTransmissionField = value;
                this.RaisePropertyChanged("VehTransmission");
            }
        }
        
        /// <remarks/>
        public string VehMonth {
            get {
                return this.vehMonthField;
            }
            set {
                this.vehMonthField = value;
                this.RaisePropertyChanged("VehMonth");
            }
        }
        
        /// <remarks/>
        public string VehYear {
            get {
                return this.vehYearField;
            }
            set {
                this.vehYearField = value;
                this.RaisePropertyChanged("VehYear");
            }
        }
        
        /// <remarks/>
        public string VINNo {
            get {
                return this.vINNoField;
            }
            set {
                this.vINNoField = value;
                this.RaisePropertyChanged("VINNo");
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
    public class PurchaseOrderHeaeder : object, System.ComponentModel.INotifyPropertyChanged {
        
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
    public class PurchaseOrderData : object, System.ComponentModel.INotifyPropertyChanged {
        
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
    public class PriceUpdate : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string quoteNrField;
        
        private string lineNoField;
        
        private string draftID_fPKField;
        
        private string draftItemID_fPKField;
        
        private string insPartNrField;
        
        private string insListPriceField;
        
        private string insMarkupField;
        
        private string qtyRequestedField;
        
        private string partDescnField;
        
        /// <remarks/>
        public string quoteNr {
            get {
                return this.quoteNrField;
            }
            set {
                this.quoteNrField = value;
                this.RaisePropertyChanged("quoteNr");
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
        public string draftID_fPK {
            get {
                return this.draftID_fPKField;
            }
            set {
                this.draftID_fPKField = value;
                this.RaisePropertyChanged("draftID_fPK");
            }
        }
        
        /// <remarks/>
        public string draftItemID_fPK {
            get {
                return this.draftItemID_fPKField;
            }
            set {
                this.draftItemID_fPKField = value;
                this.RaisePropertyChanged("draftItemID_fPK");
            }
        }
        
        /// <remarks/>
        public string insPartNr {
            get {
                return this.insPartNrField;
            }
            set {
                this.insPartNrField = value;
                this.RaisePropertyChanged("insPartNr");
            }
        }
        
        /// <remarks/>
        public string insListPrice {
            get {
                return this.insListPriceField;
            }
            set {
                this.insListPriceField = value;
                this.RaisePropertyChanged("insListPrice");
            }
        }
        
        /// <remarks/>
        public string insMarkup {
            get {
                return this.insMarkupField;
            }
            set {
                this.insMarkupField = value;
                this.RaisePropertyChanged("insMarkup");
            }
        }
        
        /// <remarks/>
        public string QtyRequested {
            get {
                return this.qtyRequestedField;
            }
            set {
                this.qtyRequestedField = value;
                this.RaisePropertyChanged("QtyRequested");
            }
        }
        
        /// <remarks/>
        public string partDescn {
            get {
                return this.partDescnField;
            }
            set {
                this.partDescnField = value;
                this.RaisePropertyChanged("partDescn");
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
    public class OrderData_V2 : object, System.ComponentModel.INotifyPropertyChanged {
        
        private PurchaseOrderHeader_V2[] pOHeaderLines_V2Field;
        
        private PurchaseOrderData_V2[] pODataLines_V2Field;
        
        /// <remarks/>
        public PurchaseOrderHeader_V2[] POHeaderLines_V2 {
            get {
                return this.pOHeaderLines_V2Field;
            }
            set {
                this.pOHeaderLines_V2Field = value;
                this.RaisePropertyChanged("POHeaderLines_V2");
            }
        }
        
        /// <remarks/>
        public PurchaseOrderData_V2[] PODataLines_V2 {
            get {
                return this.pODataLines_V2Field;
            }
            set {
                this.pODataLines_V2Field = value;
                this.RaisePropertyChanged("PODataLines_V2");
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
    public class PurchaseOrderHeader_V2 : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string poIDField;
        
        private string poNumberField;
        
        private string poDateField;
        
        private string quoteNrField;
        
        private string isCreditField;
        
        private string poStatusDescnField;
        
        private string poTotalValueCostField;
        
        private string poTotalValueRetailField;
        
        private string supplierIDField;
        
        private string clientNameField;
        
        private string clientABNField;
        
        private string clientStreetField;
        
        private string clientSuburbField;
        
        private string clientPostCodeField;
        
        private string stateDescnField;
        
        private string countryDescnField;
        
        private string clientContactPhField;
        
        private string clientContactFaxField;
        
        private string clientContactEmailField;
        
        /// <remarks/>
        public string poID {
            get {
                return this.poIDField;
            }
            set {
                this.poIDField = value;
                this.RaisePropertyChanged("poID");
            }
        }
        
        /// <remarks/>
        public string poNumber {
            get {
                return this.poNumberField;
            }
            set {
                this.poNumberField = value;
                this.RaisePropertyChanged("poNumber");
            }
        }
        
        /// <remarks/>
        public string poDate {
            get {
                return this.poDateField;
            }
            set {
                this.poDateField = value;
                this.RaisePropertyChanged("poDate");
            }
        }
        
        /// <remarks/>
        public string quoteNr {
            get {
                return this.quoteNrField;
            }
            set {
                this.quoteNrField = value;
                this.RaisePropertyChanged("quoteNr");
            }
        }
        
        /// <remarks/>
        public string isCredit {
            get {
                return this.isCreditField;
            }
            set {
                this.isCreditField = value;
                this.RaisePropertyChanged("isCredit");
            }
        }
        
        /// <remarks/>
        public string poStatusDescn {
            get {
                return this.poStatusDescnField;
            }
            set {
                this.poStatusDescnField = value;
                this.RaisePropertyChanged("poStatusDescn");
            }
        }
        
        /// <remarks/>
        public string poTotalValueCost {
            get {
                return this.poTotalValueCostField;
            }
            set {
                this.poTotalValueCostField = value;
                this.RaisePropertyChanged("poTotalValueCost");
            }
        }
        
        /// <remarks/>
        public string poTotalValueRetail {
            get {
                return this.poTotalValueRetailField;
            }
            set {
                this.poTotalValueRetailField = value;
                this.RaisePropertyChanged("poTotalValueRetail");
            }
        }
        
        /// <remarks/>
        public string supplierID {
            get {
                return this.supplierIDField;
            }
            set {
                this.supplierIDField = value;
                this.RaisePropertyChanged("supplierID");
            }
        }
        
        /// <remarks/>
        public string clientName {
            get {
                return this.clientNameField;
            }
            set {
                this.clientNameField = value;
                this.RaisePropertyChanged("clientName");
            }
        }
        
        /// <remarks/>
        public string clientABN {
            get {
                return this.clientABNField;
            }
            set {
                this.clientABNField = value;
                this.RaisePropertyChanged("clientABN");
            }
        }
        
        /// <remarks/>
        public string clientStreet {
            get {
                return this.clientStreetField;
            }
            set {
                this.clientStreetField = value;
                this.RaisePropertyChanged("clientStreet");
            }
        }
        
        /// <remarks/>
        public string clientSuburb {
            get {
                return this.clientSuburbField;
            }
            set {
                this.clientSuburbField = value;
                this.RaisePropertyChanged("clientSuburb");
            }
        }
        
        /// <remarks/>
        public string clientPostCode {
            get {
                return this.clientPostCodeField;
            }
            set {
                this.clientPostCodeField = value;
                this.RaisePropertyChanged("clientPostCode");
            }
        }
        
        /// <remarks/>
        public string stateDescn {
            get {
                return this.stateDescnField;
            }
            set {
                this.stateDescnField = value;
                this.RaisePropertyChanged("stateDescn");
            }
        }
        
        /// <remarks/>
        public string countryDescn {
            get {
                return this.countryDescnField;
            }
            set {
                this.countryDescnField = value;
                this.RaisePropertyChanged("countryDescn");
            }
        }
        
        /// <remarks/>
        public string clientContactPh {
            get {
                return this.clientContactPhField;
            }
            set {
                this.clientContactPhField = value;
                this.RaisePropertyChanged("clientContactPh");
            }
        }
        
        /// <remarks/>
        public string clientContactFax {
            get {
                return this.clientContactFaxField;
            }
            set {
                this.clientContactFaxField = value;
                this.RaisePropertyChanged("clientContactFax");
            }
        }
        
        /// <remarks/>
        public string clientContactEmail {
            get {
                return this.clientContactEmailField;
            }
            set {
                this.clientContactEmailField = value;
                this.RaisePropertyChanged("clientContactEmail");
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
    public class PurchaseOrderData_V2 : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string poIDField;
        
        private string poNumberField;
        
        private string quoteNrField;
        
        private string lineNoField;
        
        private string partNrField;
        
        private string partDescnField;
        
        private string partCostField;
        
        private string partRetailField;
        
        private string qtyOrderedField;
        
        private string qtySuppliedField;
        
        private string qtyCreditedField;
        
        private string dateReceivedField;
        
        private string supplierInvNrField;
        
        private string supplierCreditNrField;
        
        /// <remarks/>
        public string poID {
            get {
                return this.poIDField;
            }
            set {
                this.poIDField = value;
                this.RaisePropertyChanged("poID");
            }
        }
        
        /// <remarks/>
        public string poNumber {
            get {
                return this.poNumberField;
            }
            set {
                this.poNumberField = value;
                this.RaisePropertyChanged("poNumber");
            }
        }
        
        /// <remarks/>
        public string quoteNr {
            get {
                return this.quoteNrField;
            }
            set {
                this.quoteNrField = value;
                this.RaisePropertyChanged("quoteNr");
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
        public string partNr {
            get {
                return this.partNrField;
            }
            set {
                this.partNrField = value;
                this.RaisePropertyChanged("partNr");
            }
        }
        
        /// <remarks/>
        public string partDescn {
            get {
                return this.partDescnField;
            }
            set {
                this.partDescnField = value;
                this.RaisePropertyChanged("partDescn");
            }
        }
        
        /// <remarks/>
        public string partCost {
            get {
                return this.partCostField;
            }
            set {
                this.partCostField = value;
                this.RaisePropertyChanged("partCost");
            }
        }
        
        /// <remarks/>
        public string partRetail {
            get {
                return this.partRetailField;
            }
            set {
                this.partRetailField = value;
                this.RaisePropertyChanged("partRetail");
            }
        }
        
        /// <remarks/>
        public string qtyOrdered {
            get {
                return this.qtyOrderedField;
            }
            set {
                this.qtyOrderedField = value;
                this.RaisePropertyChanged("qtyOrdered");
            }
        }
        
        /// <remarks/>
        public string qtySupplied {
            get {
                return this.qtySuppliedField;
            }
            set {
                this.qtySuppliedField = value;
                this.RaisePropertyChanged("qtySupplied");
            }
        }
        
        /// <remarks/>
        public string qtyCredited {
            get {
                return this.qtyCreditedField;
            }
            set {
                this.qtyCreditedField = value;
                this.RaisePropertyChanged("qtyCredited");
            }
        }
        
        /// <remarks/>
        public string dateReceived {
            get {
                return this.dateReceivedField;
            }
            set {
                this.dateReceivedField = value;
                this.RaisePropertyChanged("dateReceived");
            }
        }
        
        /// <remarks/>
        public string supplierInvNr {
            get {
                return this.supplierInvNrField;
            }
            set {
                this.supplierInvNrField = value;
                this.RaisePropertyChanged("supplierInvNr");
            }
        }
        
        /// <remarks/>
        public string supplierCreditNr {
            get {
                return this.supplierCreditNrField;
            }
            set {
                this.supplierCreditNrField = value;
                this.RaisePropertyChanged("supplierCreditNr");
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChangedByName = PropertyChanged;
            if ((propertyChangedByName != null))
                propertyChangedByName(this, new PropertyChangedEventArgs(propertyName));

        }
    }
}
