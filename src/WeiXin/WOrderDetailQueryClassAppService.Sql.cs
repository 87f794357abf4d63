using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Weixin
{
    public partial class WOrderDetailQueryClassAppService
    {
        /// <summary>The WeChat order lines totalled by item class (the report takes no supplier).</summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return WOrderDetailQuerySql.Build("b.item_clsno, MAX(cls.item_clsname) AS item_clsname", "b.item_clsno", conditions, false);
        }
    }
}
