/*
 * Supplies the SQL, totals, default sort and parameters for a joint-operation sales report, which
 * BaseReportAppService runs. GetSqlString groups t_im_flow rows of types PT, SO and RI by item, by
 * the first four characters of the branch code, and by supplier, rate and pay flag, and it counts
 * returns as negative. It narrows the rows by user filters, by the operator's branch grant, and by
 * the brand or category data rights that base-class helpers supply. GetParams adds each
 * user-filter parameter under the same test that makes GetSqlString write the clause, so the two
 * methods must stay in step. The supplier is the branch-specific main supplier from
 * t_bd_branch_mainsup when one exists, else the item's main_supcust.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Core;
namespace EVMETOR.ESHOP5.Application.Fim
{
    public class RptJointSaleAppService : BaseReportAppService<RptJointSaleDTO>
    {
        protected override string GetSqlString(
            Dictionary<string, JToken> conditions,
            string currentOperId
            ,string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rows whose trans_no is RI, or whose sale_way is B or D, count negatively. Take a PT
            // row with qty 5 and amount 50 and an RI row with qty 2 and amount 20 in one group:
            // sale_qty is 3 and sale_amt is 30, and with sup_ly_rate 0.2, rate_amt is 30 × 0.2 =
            // 6. The sum can be multiplied by t.sup_ly_rate because the rate is a GROUP BY key and
            // so has one value per group. The branch_no column holds the name that
            // fn_get_branch_name returns for the first four characters of the branch code.
            string strSql = @"
                     SELECT  t.item_no ,
                             t_bd_item_info.item_subno ,
                             t_bd_item_info.item_name ,
                             SUM(( CASE WHEN t.trans_no = 'RI'
                                             OR t.sale_way = 'B'
                                             OR t.sale_way = 'D' THEN -t.real_qty
                                        ELSE t.real_qty
                                   END )) sale_qty ,
                             SUM(( CASE WHEN t.trans_no = 'RI'
                                                    OR t.sale_way = 'B'
                                                    OR t.sale_way = 'D' THEN -t.sheet_amt
                                               ELSE t.sheet_amt
                                          END )) sale_amt ,
                                    SUM(( CASE WHEN t.trans_no = 'RI'
                                                    OR t.sale_way = 'B'
                                                    OR t.sale_way = 'D' THEN -t.sheet_amt
                                               ELSE t.sheet_amt
                                          END )) * t.sup_ly_rate AS rate_amt ,
                            t_bd_item_info.item_size ,
                            dbo.fn_get_branch_name(SUBSTRING(t.branch_no, 1, 4)) AS branch_no ,
                            supcust_no = ISNULL(b.supcust_no,dbo.t_bd_item_info.main_supcust) ,
                            dbo.fn_get_sup_name(ISNULL(b.supcust_no,dbo.t_bd_item_info.main_supcust), 'S') AS supcust_name ,
                            t.sup_ly_rate ,
                            ( CASE t.pay_flag
                                        WHEN '1' THEN '已生成'
                                        ELSE '未生成'
                                      END ) AS pay_flag
                     FROM    t_im_flow t
                             LEFT JOIN t_bd_item_info ON ( t.item_no = t_bd_item_info.item_no )
                             LEFT JOIN t_bd_branch_mainsup b ON b.branch_no=left(t.branch_no,4) AND b.item_no=t.item_no
					         left JOIN t_bd_supcust_info c ON c.supcust_no=ISNULL(b.supcust_no,dbo.t_bd_item_info.main_supcust) AND c.supcust_flag='S'
                     {0}";
            var strSqlWhere = new System.Text.StringBuilder();
            #region 固定查询条件
            // These fixed filters drop rows whose quantity and amount are both zero and read only
            // transaction types PT, SO and RI. Because they are always appended, strSqlWhere is
            // never empty and the WHERE clause is always written.
            strSqlWhere.Append(@" AND ( t.real_qty <> 0 or t.sheet_amt <> 0 )");
            strSqlWhere.Append(@" AND t.trans_no IN ( 'PT', 'SO', 'RI' )");
            #endregion
            #region 其他查询条件
            // Each optional filter is written only when its key exists and its trimmed value is
            // non-empty, which is the same test GetParams uses to add the parameter. The sup_no
            // filter compares against the item's main_supcust, not the branch-specific supplier
            // that the supcust_no column shows.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(@" AND t.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(@" AND t.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(@" AND t.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(@" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(@" AND t_bd_item_info.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(@" AND t_bd_item_info.main_supcust LIKE @sup_no");
            }
            // sup_sale_way is an exact match, so GetParams adds no % to it.
            if (conditions.ContainsKey("sup_sale_way") && !string.IsNullOrEmpty(conditions["sup_sale_way"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(@" AND t.sup_sale_way=@sup_sale_way");
            }
            #endregion
            // Operator 1001 gets no branch clause. For any other operator logged in at a branch
            // other than 0000, a header branch sees its own rows and those of branches whose
            // branch_header it is. A non-header branch sees only its own rows. An empty grant
            // string yields 1=2, which returns no rows. The grant string is formatted straight
            // into the SQL, so it must already be text that forms a valid SQL value or list in
            // these positions.
            var branchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            strSqlWhere.AppendFormat(@" AND left(t.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchStr);
                        }
                        else
                        {
                            strSqlWhere.AppendFormat(@" AND left(t.branch_no,4)={0}", branchStr);
                        }
                    }
                    else
                        strSqlWhere.Append(@" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    //区域登录查询本区域下所辖门店数据
                    if (!string.IsNullOrEmpty(branchStr))
                        strSqlWhere.AppendFormat(@" AND left(t.branch_no,4) IN({0})", branchStr);
                    else
                        strSqlWhere.Append(@" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    // At branch 0000 without area login, a non-empty grant excludes branches whose
                    // branch_header is not 0000 and whose trade_type is not 5. The grant value
                    // itself is not used in this clause.
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        strSqlWhere.Append(@" AND left(t.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    }
                    else strSqlWhere.Append(@" AND 1=2");

                }
            }

            // Data-right filtering applies only when UsePriceDataAuthorization is on. An operator
            // that CheckDataGrant does not grant sees nothing (1=2). With a brand right, the item
            // brand is matched whole when the system value brand_one_level_6bit is 1, and
            // otherwise by its first one or two characters. With a category right, the item class
            // code is matched by its first one or two characters. dataRightValue goes into IN(...)
            // as it stands, and any other right type adds no clause.
            DataRightType dataRightType = new DataRightType();
            string dataRightValue = "";
            bool userPriceDataAuthorization = UsePriceDataAuthorization();
            bool CheckDataGrant = this.CheckDataGrant(currentOperId, out dataRightType, out dataRightValue);

            if (userPriceDataAuthorization)
            {
                if (CheckDataGrant)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);

                        if (brand_one_level_6bit == "1")
                        {
                            strSqlWhere.AppendFormat(@" AND (t_bd_item_info.item_brand IN({0})) ", dataRightValue);

                        }
                        else
                        {
                            strSqlWhere.AppendFormat(@" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataRightValue);
                        }
                    }
                    else if (dataRightType == DataRightType.Category)
                    {
                        strSqlWhere.AppendFormat(@" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataRightValue);
                    }
                }
                else
                {
                    strSqlWhere.Append(@" AND 1=2");
                }
            }

            // GROUP BY must list every non-aggregated SELECT expression, including sup_ly_rate and
            // the ISNULL supplier expression, so a column added to the SELECT must be added here
            // too. The HAVING clause continues in the next append and keeps a group when its net
            // quantity or its net amount is non-zero. It uses the same sign rule as the SELECT.
            strSqlWhere.Append(@"  GROUP BY  t.item_no ,
			                         t_bd_item_info.item_subno ,
			                         t_bd_item_info.item_name,t_bd_item_info.item_size,t.sup_ly_rate,
			                substring(t.branch_no,1,4),ISNULL(b.supcust_no,dbo.t_bd_item_info.main_supcust),t.pay_flag
			                having sum((case when t.trans_no='RI' or t.sale_way='B' or t.sale_way='D' then -t.real_qty else t.real_qty end))<>0 ");
            strSqlWhere.Append(@"  or sum((case when t.trans_no='RI' or t.sale_way='B' or t.sale_way='D' then -t.sheet_amt else t.sheet_amt end))<>0 ");
            // Puts the collected clauses after WHERE 1=1 so each can start with AND. The GROUP BY
            // and HAVING text travels in the same string, so it lands after the filters.
            string strWhere = strSqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strSqlWhere.ToString()) : "";
            string strRetSql = string.Format(strSql, strWhere);
            return strRetSql;
        }

        protected override string GetSumSqlString()
        {
            // Totals by the SELECT aliases; sup_ly_rate is a rate and is not summed.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(rate_amt) AS rate_amt";
        }

        protected override string GetDefaultSort()
        {
            // item_no is the first output column and a group key.
            return "item_no";
        }



        /// <summary>
        /// Each date parameter is added only when its filter was written, and as a DateTime value,
        /// so every parameter is paired with its clause.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var choose_sendDateBegin = conditions["beginDate"].ToObject<DateTime?>();
                DateTime bTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (choose_sendDateBegin.HasValue)
                    bTime = choose_sendDateBegin.Value;

                paramList.Add(new SqlParameter("@beginDate", bTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var choose_sendDateEnd = conditions["endDate"].ToObject<DateTime?>();
                DateTime eTime = new DateTime(9999, 1, 1, 0, 0, 0);
                // An end date of today or later, given a supplied time, uses that time as the
                // bound. An earlier end date covers the whole day up to 23:59:59. An unreadable
                // end date keeps the far-future default.
                if (choose_sendDateEnd.HasValue)
                    if (choose_sendDateEnd.Value >= DateTime.Now.Date && time != null)
                    {
                        eTime = time.Value;
                    }
                    else
                    {
                        eTime = choose_sendDateEnd.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                paramList.Add(new SqlParameter("@endDate", eTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE filters get a trailing % for prefix matching: item_no 69 becomes 69% and
                // matches every item code that starts with 69.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_sale_way") && !string.IsNullOrEmpty(conditions["sup_sale_way"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sup_sale_way", conditions["sup_sale_way"].ToObject<string>().Trim()));
            }
            return paramList;
        }
    }

    #region RptJointSaleDTO
    /// <summary>
    /// 联营商品销售情况DTO
    /// </summary>
    public class RptJointSaleDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no
        {
            // Receives the query's branch_no column, which holds the branch name from
            // fn_get_branch_name rather than a code.
            get;
            set;
        }
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string supcust_no
        {
            // Filled from the branch-specific main supplier when one exists, else from the item's
            // main_supcust.
            get;
            set;
        }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string supcust_name
        {
            get;
            set;
        }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no
        {
            get;
            set;
        }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name
        {
            get;
            set;
        }
        /// <summary>
        /// 商品内部编码
        /// </summary>
        public string item_subno
        {
            get;
            set;
        }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string item_size
        {
            get;
            set;
        }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal? sale_qty
        {
            // Net quantity: RI rows and rows with sale_way B or D are subtracted, so the value can
            // be negative.
            get;
            set;
        }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? sale_amt
        {
            get;
            set;
        }
        /// <summary>
        /// 供应商联营扣率
        /// </summary>
        public decimal? sup_ly_rate
        {
            get;
            set;
        }
        /// <summary>
        /// 联营提成金额
        /// </summary>
        public decimal? rate_amt
        {
            // The group's net sale_amt multiplied by its sup_ly_rate.
            get;
            set;
        }
        /// <summary>
        /// 联营单据对账标志
        /// </summary>
        public string pay_flag
        {
            // Already text, because the query turns pay_flag '1' into 已生成 and any other value into
            // 未生成.
            get;
            set;
        }
    }
    #endregion
}
