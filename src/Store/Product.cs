using Newtonsoft.Json;

namespace Store
{
    /// <summary>
    /// Wrapper class to parse a JSON variables
    /// </summary>
    [JsonObject]
    public class Product
    {
        public Product()
        {
        }

        public int quantity
        {
            get;
            set;
        }

        public string itemId
        {
            get;
            set;
        }

        public decimal price
        {
            get;
            set;
        }
    }
}
