using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Weixin
{
    public partial class WOrderDetailQueryItemAppService
    {
        /// <summary>The WeChat order lines totalled by item, with the item's price, sale price and class.</summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return WOrderDetailQuerySql.Build("a.item_no, MAX(b.item_name) AS item_name, MAX(b.price) AS price, MAX(b.sale_price) AS sale_price, "
                + "MAX(b.item_clsno) AS item_clsno, MAX(cls.item_clsname) AS item_clsname", "a.item_no", conditions, true);
        }
    }
}
