using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Domain.Common.Contract
{
    /// <summary>
    /// The items offered for selection on a sheet.
    /// </summary>
    public interface IItemService
    {
        /// <summary>
        /// One page of items, each as a JSON object of the item's columns and its prices and stock
        /// at the branch. type "cls", "brand" or "supply" limits the items to the class, brand or
        /// main supplier id; itemNo limits them to matching item numbers.
        /// </summary>
        List<JObject> GetItems(string type, string id, Dictionary<string, object> dicQueryParams, string currentOperId,
            string itemNo, int? pageIndex, int? pageSize, out int total);
    }
}
