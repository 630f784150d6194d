/*
 * Order line that stores the article's name and barcode as text, not an Article reference, plus an
 * integer quantity.
 */
namespace PickingClient.Models
{
    public class Order
    {
        public string Id { get; set; }
        public string ArticleName { get; set; }
        public string ArticleBarcode { get; set; }
        public int Quantity { get; set; }
    }
}
