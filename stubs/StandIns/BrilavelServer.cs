// Stand-in for the Brilavel SOAP service: the same contract (brilavelPortType) served by
// ServiceHost. Its state is a data folder that a person can write and read:
//   <hash>/config.json        the client's ConfigData; a hash without it is unknown
//   <hash>/list.txt           requested quote numbers, one a line (GetList, ClearList)
//   <hash>/orders.json        waiting purchase orders: quote number -> OrderData_V2
//   <hash>/priceupdates.json  waiting price updates: a list of PriceUpdate, each handed out once
//   imports/<id>.json, imports/<id>-<n>.jpg   what SendData and UploadImage received
//   record.log                every call received, one a line
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using EvviLia.BrilavelService;
using EVVOVANTools;

namespace StandIns
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    class BrilavelServer : brilavelPortType
    {
        protected string data;

        public BrilavelServer(string data)
        {
            this.data = Path.GetFullPath(data);
            Directory.CreateDirectory(Path.Combine(this.data, "imports"));
        }

        public static void start(string prefix, string data)
        {
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MaxReceivedMessageSize = 33554432;
            binding.MaxBufferSize = 33554432;
            ServiceHost host = new ServiceHost(new BrilavelServer(data), new Uri(prefix));
            host.AddServiceEndpoint(typeof(brilavelPortType), binding, "");
            host.Open();
        }

        protected void record(string operation, params object[] arguments)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + operation + " " + JSON.encode(arguments);
            Console.WriteLine(line);
            File.AppendAllText(Path.Combine(data, "record.log"), line + Environment.NewLine);
        }

        protected string file(string clientId, string name)
        {
            return Path.Combine(data, clientId, name);
        }

        protected bool known(string clientId)
        {
            return File.Exists(file(clientId, "config.json"));
        }

        protected T load<T>(string path) where T : new()
        {
            return File.Exists(path) ? JSON.decode<T>(File.ReadAllText(path)) : new T();
        }

        protected void save(string path, object value)
        {
            File.WriteAllText(path, JSON.encode(value));
        }

        public ConfigData GetConfig(string ClientID)
        {
            record("GetConfig", ClientID);
            return known(ClientID) ? load<ConfigData>(file(ClientID, "config.json")) : null;
        }

        protected List<string> list(string clientId)
        {
            string path = file(clientId, "list.txt");
            return File.Exists(path) ? File.ReadAllLines(path).Select(line => line.Trim()).Where(line => line != "").ToList() : new List<string>();
        }

        public string[] GetList(string ClientID)
        {
            record("GetList", ClientID);
            return list(ClientID).ToArray();
        }

        public bool ClearList(string ClientID, string[] QuoteNoList)
        {
            record("ClearList", ClientID, QuoteNoList);
            if (!known(ClientID)) return false;
            File.WriteAllLines(file(ClientID, "list.txt"), list(ClientID).Where(quote => !QuoteNoList.Contains(quote)).ToArray());
            return true;
        }

        public int SendData(string ClientID, HeaderLines HeaderData, DataLines[] DataLines)
        {
            if (!known(ClientID))
            {
                record("SendData", ClientID, -1);
                return -1;
            }
            int importId = Directory.GetFiles(Path.Combine(data, "imports"), "*.json").Length + 1;
            record("SendData", ClientID, importId, HeaderData, DataLines);
            save(Path.Combine(data, "imports", importId + ".json"), new object[] { ClientID, HeaderData, DataLines });
            return importId;
        }

        public bool UploadImage(string ClientID, int ImportID, string ImageContent)
        {
            if (!File.Exists(Path.Combine(data, "imports", ImportID + ".json")))
            {
                record("UploadImage", ClientID, ImportID, false);
                return false;
            }
            int count = Directory.GetFiles(Path.Combine(data, "imports"), ImportID + "-*.jpg").Length + 1;
            string name = ImportID + "-" + count + ".jpg";
            File.WriteAllBytes(Path.Combine(data, "imports", name), Convert.FromBase64String(ImageContent));
            record("UploadImage", ClientID, ImportID, name);
            return true;
        }

        public string[] GetWaitingPurchaseOrderList(string ClientID)
        {
            // The processors also send their JSON: messages through this call; they are recorded.
            record("GetWaitingPurchaseOrderList", ClientID);
            if (ClientID.StartsWith("JSON:")) return new string[0];
            return load<Dictionary<string, OrderData_V2>>(file(ClientID, "orders.json")).Keys.ToArray();
        }

        public OrderData_V2 GetPurchaseOrders_V2(string ClientID, string QuoteNo)
        {
            record("GetPurchaseOrders_V2", ClientID, QuoteNo);
            Dictionary<string, OrderData_V2> orders = load<Dictionary<string, OrderData_V2>>(file(ClientID, "orders.json"));
            return orders.ContainsKey(QuoteNo) ? orders[QuoteNo] : new OrderData_V2 { POHeaderLines_V2 = new PurchaseOrderHeader_V2[0], PODataLines_V2 = new PurchaseOrderData_V2[0] };
        }

        public bool PurchaseOrderSynced(string ClientID, string QuoteNo)
        {
            record("PurchaseOrderSynced", ClientID, QuoteNo);
            Dictionary<string, OrderData_V2> orders = load<Dictionary<string, OrderData_V2>>(file(ClientID, "orders.json"));
            if (!orders.Remove(QuoteNo)) return false;
            save(file(ClientID, "orders.json"), orders);
            return true;
        }

        protected PriceUpdate[] takePriceUpdates(string clientId, Func<PriceUpdate, bool> wanted)
        {
            List<PriceUpdate> updates = load<List<PriceUpdate>>(file(clientId, "priceupdates.json"));
            if (updates.Count > 0) save(file(clientId, "priceupdates.json"), updates.Where(update => !wanted(update)).ToList());
            return updates.Where(wanted).ToArray();
        }

        public PriceUpdate[] fetchAllPriceUpdates(string ClientID)
        {
            record("fetchAllPriceUpdates", ClientID);
            return takePriceUpdates(ClientID, update => true);
        }

        public PriceUpdate[] fetchSinglePriceUpdates(string ClientID, string QuoteNo)
        {
            record("fetchSinglePriceUpdates", ClientID, QuoteNo);
            return takePriceUpdates(ClientID, update => update.quoteNr == QuoteNo);
        }

        public bool verifyPartsUpdate(string ClientID, int draftID, int draftItemID)
        {
            record("verifyPartsUpdate", ClientID, draftID, draftItemID);
            return known(ClientID);
        }

        public bool updateNewItemLineNo(string ClientID, string draftItemID, string NewLineNo)
        {
            record("updateNewItemLineNo", ClientID, draftItemID, NewLineNo);
            return known(ClientID);
        }

        // Not called by PCSoap.
        public bool setupClient(string clientId, string quotePackage, string quotePackageId, string dbDirectory, string imagesDirectory, string fileString, string startTime, string endTime)
        {
            throw new NotSupportedException();
        }

        public OrderData GetPurchaseOrders(string ClientID, string QuoteNo)
        {
            throw new NotSupportedException();
        }

        public bool SendErrorReport(string ClientID, string ErrorReport)
        {
            throw new NotSupportedException();
        }

        public bool IsSendErrorReport(string ClientID)
        {
            throw new NotSupportedException();
        }
    }
}
