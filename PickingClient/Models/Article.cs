/*
 * Plain data class holding an article's identifier, name and barcode as settable string
 * properties.
 */
using Microsoft.WindowsAzure.MobileServices;

namespace PickingClient.Models
{
    public class Article
    {
        public string Id { get; set; }

        public string Name { get; set; }
        public string Barcode { get; set; }
    }
}
