/*
 * Builds the SQL and parameters for a per-item check-sheet listing. It returns the distinct items
 * on check sheets whose check_init row has a non-empty check_cls other than '0' and passes the
 * fn_get_many_checksum test. GetSqlString assembles the text from optional filters, branch rights
 * and brand or class rights, and GetParams supplies the matching values. Both methods read the
 * same condition keys, so a filter added to one needs its parameter in the other. Rows sort by
 * item_no, and no sum columns are supplied.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptPDSheetAnalysisMoreAppService : BaseReportAppService<RptPDSheetAnalysisMoreDTO>
    {
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder builder = new StringBuilder();
            // There are two placeholders: {0} sits inside the ON clause of the join to
            // t_im_check_init and takes the date filters on c.oper_date, and {1} follows where 1=1
            // and takes every other filter. check_cls gets a trailing comma before it is passed to
            // fn_get_many_checksum, and a NULL result there counts as '1'.
            builder.Append("select distinct a.sheet_no as sheet_no,\r\n                         a.branch_no,dbo.fn_get_branch_name(a.branch_no) as branch_name,a.item_no,   \r\n                         b.item_subname,b.item_subno,b.item_name,b.unit_no,   \r\n                         b.item_clsno,dbo.fn_get_cls_name(b.item_clsno) as item_clsname, \r\n                         b.item_brand,dbo.fn_get_brand_name(b.item_brand) as item_brandname from t_im_check_sum a\r\n                         inner join t_bd_item_info b on a.item_no=b.item_no\r\n                         inner join t_im_check_init c on a.sheet_no=c.sheet_no \r\n                         and ISNULL(dbo.fn_get_many_checksum(c.sheet_no,c.check_cls+',',a.item_NO),'1')='1'\r\n                         and isnull(c.check_cls,'0')!='0' and c.check_cls!=''{0}\r\n                         where 1=1 {1}");
            StringBuilder opEx = new StringBuilder();
            StringBuilder conditionStr = new StringBuilder();
            // A key counts only when it is present and non-blank after trimming. Date filters go
            // to conditionStr, and sheet and branch filters go to opEx.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                conditionStr.Append(" AND c.oper_date>=@beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conditionStr.Append(" AND c.oper_date<=@endDate");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // LIKE with the '%'-suffixed value from GetParams makes this a prefix match.
                opEx.Append(" AND a.sheet_no like @sheet_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                opEx.Append(" AND a.branch_no like @branch_no");
            }
            string grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // The admin operator and a headquarters operator not logged in by area get no branch
            // restriction. Other operators are limited to grantBranch, and an empty grant adds 1=2
            // so no row is returned.
            if (currentOperId != ProjectContent.ADMIN_USER_ID)
            {
                if (currentBranchNo != ProjectContent.HEADQUARTERS_BRANCH_NO)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Operators outside headquarters use CreateCondition, while headquarters
                        // area logins below use CreateConditionIn.
                        opEx.AppendFormat(" AND {0}", this.CreateCondition(grantBranch, "a.branch_no"));
                    }
                    else
                    {
                        opEx.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == ProjectContent.HEADQUARTERS_BRANCH_NO && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        opEx.AppendFormat(" AND {0}", this.CreateConditionIn(grantBranch, "a.branch_no"));
                    }
                    else
                    {
                        opEx.Append(" AND 1=2");
                    }
                }
            }

            DataRightType dataType;
            string having;
            bool isUsePriceDataRight = UsePriceDataAuthorization();//系统设置用户是否需要根据品牌/分类设置权限   
            bool IsDataExit = this.CheckDataGrant(currentOperId, out dataType, out having);//用户是否有数据的权限  
            // Brand or class rights apply only when the system setting enables them. An operator
            // without any data grant then gets 1=2 and sees nothing, and a grant whose type is
            // neither brand nor class adds no filter.
            if (isUsePriceDataRight)
            {
                //柜组品牌说明：1--品牌权限; 0--柜组权限"
                if (IsDataExit)
                {
                    if (dataType == DataRightType.Brand)
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId(SysSetCodes.sys_brand_one_level_6bit_sta, SysSetDefaultValues.sys_brand_one_level_6bit_sta, true);
                        // With the setting at "1", the full brand code is tested with
                        // CreateConditionIn. Otherwise having is placed verbatim inside IN(...)
                        // and matched against the first one or two characters, so brand 0312
                        // passes if the list holds '03' or '0'.
                        if (brand_one_level_6bit == "1")
                        {
                            opEx.AppendFormat(" AND ({0}) ", this.CreateConditionIn(having, "b.item_brand"));
                        }
                        else
                        {
                            opEx.AppendFormat(" AND (LEFT(b.item_brand,2) IN({0}) OR  LEFT(b.item_brand,1) IN({0})) ", having);
                        }
                    }
                    else if (dataType == DataRightType.ItemClass)
                    {
                        // Class rights use the same one-or-two-character prefix test; for example,
                        // class 1205 passes with '12' or '1' in having.
                        opEx.AppendFormat(" AND (LEFT(b.item_clsno,2) IN({0}) OR LEFT(b.item_clsno,1) IN({0})) ", having);
                    }
                }
                else
                {
                    opEx.Append(" AND 1=2");
                }
            }
            // opEx is passed as a StringBuilder and is formatted through its ToString.
            string strSQL = string.Format(builder.ToString(), conditionStr.ToString(), opEx);
            return strSQL;
        }

        protected override string GetSumSqlString()
        {
            // Returns empty text: this listing defines no sum columns.
            return "";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // Fixed wide bounds are used by default, and both date parameters are always added
            // even when the SQL does not reference them.
            DateTime beginTime = new DateTime(1900, 1, 1);
            DateTime endTime = new DateTime(9999, 1, 1);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begin = conditions["beginDate"].ToObject<DateTime?>();
                if (begin != null) beginTime = ((DateTime)begin);
            }

            paramList.Add(new SqlParameter("@beginDate", beginTime));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? end = conditions["endDate"].ToObject<DateTime?>();
                if (end != null)
                {
                    DateTime tt = (DateTime)end;
                    DateTime today = DateTime.Now;
                    // An end date of today or later, when a time is supplied, is replaced by that
                    // time. Any earlier end date is pushed to 23:59:59 of that day so the whole
                    // day is included.
                    if (DateTime.Compare(tt, today.Date) >= 0 && time != null)
                    {
                        endTime = (DateTime)time;
                    }
                    else
                    {
                        DateTime e = ((DateTime)end);
                        e = e.AddHours(23);
                        e = e.AddMinutes(59);
                        endTime = e.AddSeconds(59);
                    }
                }

            }

            paramList.Add(new SqlParameter("@endDate", endTime));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing '%' for the prefix LIKE; for example, '01'
                // becomes '01%' and matches branch 01 and 0102.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }

        protected override string GetDefaultSort()
        {
            return "item_no asc";
        }
    }
}
