// Stand-in for the phone's store behind Unity IAP: products get their prices from a small table, purchases answer unpaid unless a test sets PayNextPurchase, and paid ones carry a receipt whose product ProductOf tells.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public static class StandInBilling
    {
        // Set only by a test's own call: the next purchase is paid (used once).
        public static bool PayNextPurchase;

        // The ids of the products whose purchases the game confirmed, in order.
        public static readonly List<string> Confirmed = new List<string>();

        private const string Currency = "SAR";
        private static readonly Dictionary<string, decimal> prices = new Dictionary<string, decimal> {
            { "com.kammelna.600gold", 19.99m },
            { "com.kammelna.1600gold", 49.99m },
            { "com.kammelna.4500gold", 99.99m },
            { "com.kammelna.12000gold", 199.99m },
            { "com.norsatra.kammelna.week", 9.99m },
            { "com.norsatra.kammelna.month", 29.99m },
            { "com.norsatra.kammelna.year", 249.99m },
        };

        // Receipt, payload and transaction id -> the product paid for.
        private static readonly Dictionary<string, string> issued = new Dictionary<string, string>();
        private static int transactions;

        // The product a receipt, its payload or its transaction id was paid for, when this stand-in issued it; else null.
        public static string ProductOf(string receiptOrPayloadOrTransactionId)
        {
            string id = null;
            lock (issued)
                if (receiptOrPayloadOrTransactionId != null)
                    issued.TryGetValue(receiptOrPayloadOrTransactionId, out id);
            return id;
        }

        internal static void Initialize(IStoreListener listener, List<ProductDefinition> definitions)
        {
            List<Product> products = definitions.ConvertAll(d => {
                decimal price = prices[d.id];
                string priceString = Currency + " " + price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                return new Product(d, new ProductMetadata(priceString, Currency, price));
            });
            Engine.Log("[IAP] initialized with " + products.Count + " products");
            listener.OnInitialized(new Controller(listener, products), new Extensions());
        }

        private static void Purchase(IStoreListener listener, Product product, bool pay)
        {
            string id = product.definition.id;
            if (!pay)
            {
                Engine.Log("[IAP] purchase " + id + ": declined (unpaid)");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            string transactionId = "StandIn." + (++transactions) + "." + Guid.NewGuid().ToString("N").Substring(0, 8);
            string payload = "StandIn-" + Guid.NewGuid().ToString("N");
            string receipt = JsonSerializer.Serialize(new Dictionary<string, string> {
                { "Store", "StandIn" }, { "TransactionID", transactionId }, { "Payload", payload }
            });
            lock (issued)
            {
                issued.Add(transactionId, id);
                issued.Add(payload, id);
                issued.Add(receipt, id);
            }
            product.transactionID = transactionId;
            product.receipt = receipt;
            Engine.Log("[IAP] purchase " + id + ": paid, transaction " + transactionId);
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        private static void Confirm(Product product)
        {
            Confirmed.Add(product.definition.id);
            Engine.Log("[IAP] purchase " + product.definition.id + " confirmed (" + product.transactionID + ")");
        }

        private class Controller : IStoreController
        {
            private readonly IStoreListener listener;

            public Controller(IStoreListener listener, List<Product> products)
            {
                this.listener = listener;
                this.products = new ProductCollection(products);
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product)
            {
                bool pay = PayNextPurchase;
                PayNextPurchase = false;
                NextFrame(() => Purchase(listener, product, pay));
            }

            public void ConfirmPendingPurchase(Product product)
            {
                Confirm(product);
            }
        }

        // Only Apple's store has extensions (the game asks for them on Apple's platforms alone).
        private class Extensions : IExtensionProvider
        {
            public T GetExtension<T>() where T : IStoreExtension
            {
                return default(T);
            }
        }

        // Answers wait for the next frame, as the store's do; the host keeps running frames meanwhile.
        private static readonly List<Action> queued = new List<Action>();
        private static readonly Func<bool> pending = () => queued.Count > 0;

        internal static void NextFrame(Action answer)
        {
            if (!Engine.Pending.Contains(pending))
                Engine.Pending.Add(pending);
            if (queued.Count == 0)
                Engine.FrameTick += Answer;
            queued.Add(answer);
        }

        private static void Answer()
        {
            Engine.FrameTick -= Answer;
            Action[] answers = queued.ToArray();
            queued.Clear();
            foreach (Action answer in answers)
                answer();
        }
    }
}
