using System;
using Microsoft.WindowsAzure.MobileServices;

namespace PickingManager.Models
{
    /// <summary>
    /// An order row as the service holds it.
    /// </summary>
    public class Order
    {
        public string Id { get; set; }
        public string ArticleName { get; set; }
        public string ArticleBarcode { get; set; }
        public int Quantity { get; set; }

        [UpdatedAt]
        public DateTimeOffset? UpdatedAt { get; set; }
    }
}
