/*
 * Reads and writes three system settings through the system setting service, keyed by the variable
 * ids the caller passes in a dictionary. Writing goes key by key, and a failure is reported as
 * false. Reading maps the returned values by position onto a VASSettingDTO. The SQL overrides
 * required by the report base class return only whitespace.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vas
{
    public class VASSettingAppService : BaseReportAppService<VASSettingDTO>
    {
        private ISysSettingService _sysSetSrv = new SysSettingService();

        protected override string GetSumSqlString()
        {
            return "\r\n                   ";
        }

        /// <summary>
        /// GetDefaultSort
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "";
        }

        /// <summary>
        /// GetSqlString
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sqlStr = "\t";
            return sqlStr;
        }

        /// <summary>
        /// SaveSetting
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public bool SaveSetting(Dictionary<string, string> dic)
        {
            // Keys are written one at a time, so an exception stops the loop and returns false,
            // and no rollback of the keys already written happens here.
            try
            {
                foreach (string key in dic.Keys)
                {
                    _sysSetSrv.SetSystemValByVarId(key, dic[key]);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// QuerySetting
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Dictionary<string, string> QuerySetting(Dictionary<string, string> dic, VASSettingDTO dto)
        {
            try
            {
                List<string> valueList = new List<string>();
                foreach (string key in dic.Keys)
                {
                    // Each key is read with "0" as the second argument, and the values are
                    // collected in the dictionary's enumeration order.
                    valueList.Add(_sysSetSrv.GetSystemValByVarId(key, "0", true));
                }
                // The mapping is by position, so the caller's keys must come in the order
                // price-auto, limit-day, return-once. With fewer than three keys the index fails,
                // and the method returns null.
                dto.is_price_auto = valueList[0];
                dto.lend_limit_day = valueList[1];
                dto.lend_ret_once = valueList[2];
                // The input dictionary is returned unchanged, and the values read are available
                // only through dto.
                return dic;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
