/*
 * Keeps a single shared list of purchasable products, refreshed from the server. ExecutePoll asks
 * Api for the product data. The callback rebuilds the array, raises a change notification for
 * Products and calls Start again.
 */
using System.Collections.Generic;
using System.Linq;
using NorvoNia.Logging;
using NorvoNia.Pollers;

namespace NorvoNia
{
    /// <summary>
    /// Keeps the list of purchasable products, refreshed from the server.
    /// </summary>
    public class ProductsPoller : PollerClass
    {
        /// <summary>
        /// 3,600,000 ms is one hour.
        /// </summary>
        private const double ProductsInterval = 3600000;
        private static readonly ProductsPoller instance = new ProductsPoller();
        /// <summary>
        /// Starts as an empty array, not null, so readers see no products before the first answer.
        /// </summary>
        private Product[] products = new Product[0];

        public static ProductsPoller Instance { get { return instance; } }

        public class Product
        {
            public string ProductId { get; set; }

            public string Name { get; set; }
        }

        private ProductsPoller() : base(ProductsInterval) { }

        public Product[] Products
        {
            get { return products; }
            private set { products = value; OnPropertyChanged("Products"); }
        }

        /// <summary>
        /// Loads the products now; later refreshes follow the poll interval.
        /// </summary>
        public void Initialize()
        {
            ExecutePoll();
        }

        protected override void ExecutePoll()
        {
            Api.Instance.RefreshProducts(RefreshProducts_Callback);
        }

        private void RefreshProducts_Callback(List<Dictionary<string, object>> data, bool success)
        {
            // Cleared first so that it is reset on both the success and the failure path.
            this.WaitingForResponse = false;
            if (success && data != null)
            {
                Products = data.Select(product => new Product
                {
                    ProductId = Util.ExtractAsString(product, "product_id"),
                    Name = Util.ExtractAsString(product, "name")
                }).ToArray();
            }
            else
            {
                // On failure the previous list stays in place.
                ZenDebugger.Log("Products could not be refreshed.");
            }
            // Start is called after every answer, failed or not, so polling goes on after an
            // error.
            this.Start();
        }
    }
}
