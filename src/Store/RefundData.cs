using System.Collections.Generic;
using Newtonsoft.Json;

namespace Store
{
    /// <summary>
    /// Class to hold the refund information
    /// </summary>	
    [JsonObject]
    public class RefundData
    {
        /// <summary>
        /// Field names are serialized as written, so renaming one changes the JSON key.
        /// </summary>
        public string transRefNum;
        public string currencyCode;
        public decimal price;
        public List<Product> items;
    }
}
