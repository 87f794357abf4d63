using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// A member report that shows stored-value balances. The balances are kept encoded
    /// (t_rm_vip_info.residual_amt, see LockOper): the rows' balance columns, the text properties
    /// named residual_amt..., come encoded from the query and are decoded before the rows are
    /// returned.
    /// </summary>
    public abstract class BaseReportVipDecryAppService<TReportDTO> : BaseReportAppService<TReportDTO> where TReportDTO : BaseReportDTO, new()
    {
        private static readonly List<PropertyInfo> BalanceProperties = typeof(TReportDTO)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.PropertyType == typeof(string) && p.CanRead && p.CanWrite
                        && p.Name.StartsWith("residual_amt", StringComparison.OrdinalIgnoreCase))
            .ToList();

        public override List<TReportDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin = false, string currentAreaNo = null, DateTime? time = null)
        {
            List<TReportDTO> rows = base.Query(beginPosition, endPosition, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            DecryptAmounts(rows);
            return rows;
        }

        /// <summary>Decodes the encoded balance columns of the rows in place (an empty balance is 0).</summary>
        protected void DecryptAmounts(List<TReportDTO> rows)
        {
            foreach (PropertyInfo property in BalanceProperties)
            {
                foreach (TReportDTO row in rows)
                {
                    string value = property.GetValue(row, null) as string;
                    if (value == null) continue;
                    property.SetValue(row, LockOper.AmountDecrypt(value).ToString(CultureInfo.InvariantCulture), null);
                }
            }
        }
    }
}
