/*
 * Builds the query for a report of approved transfer sheets, where trans_no is DO for outgoing and
 * DI for incoming. Rows are grouped per sending branch, receiving branch and item, with
 * quantities, case counts, amounts with and without tax, tax and a settlement amount. GetSqlString
 * reads two system settings, one of which chooses between four-character branch roll-up and full
 * branch codes. It builds a WHERE clause from the request, the login's branch scope and the
 * operator's data grant, and fills it into the {0} slot. GetParams supplies every @name used, so
 * the condition checks in both methods must agree.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class RptDirectDeliverySummaryAppService : BaseReportAppService<RptDirectDeliverySummaryDTO>
    {
        /// <summary>
        /// Reads the garritix_in_out and send_open_branch settings; both are read on each
        /// GetSqlString call.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //是否允许分配门店查看
            string isAssign = sysSetSrv.GetSystemValByVarId("garritix_in_out", "0", true);

            // When send_open_branch is "1", rows keep full branch codes. Otherwise each code is
            // cut to its first four characters in the output, the name lookups and the GROUP BY.
            // Lines of 010101 and 010102 then merge under 0101 and take that code's branch name,
            // or null if no branch has it.
            bool isOpenBranch = sysSetSrv.GetSystemValByVarId("send_open_branch", "0", true) == "1";

            // valid_price is tax-inclusive: qty 10, price 11.3, tax 0.13 gives amount 113, notax
            // 100, tax 13. tax_amt adds DI tax and subtracts DO tax. The price columns are the
            // average unit price of the detail lines. @settlement_tax is always referenced;
            // without a settlement_tax condition it is 0. The GROUP BY must list every non-aggregated
            // column, including purchase_spec, which is used as a divisor.
            string sql = @"
SELECT  LEFT(m.branch_no, 4) AS branch_no ,---调出分店编码
        branch_name = ( SELECT  branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.branch_no, 4)) ,--调出分店名称
        LEFT(m.d_branch_no, 4) AS d_branch_no ,--调入分店编码
        d_branch_name = ( SELECT    branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.d_branch_no, 4)) ,--调入分店名称
        i.item_no AS item_no ,  --款号
        i.item_subno AS item_subno ,  --自编码
        i.item_size ,
        i.unit_no ,
        dbo.fn_get_sup_name(i.main_supcust, 'S') AS sup_name ,
        i.main_supcust as sup_no,--供应商编码
        i.item_name AS item_name , --品名
        i.item_brand AS item_brand ,--品牌
        item_brandname = ( SELECT   item_brandname FROM t_bd_item_brand  WHERE item_brand = i.item_brand) , ---品牌
        SUM(d.real_qty * ISNULL(d.sale_price, 0)) AS sale_total ,--售价汇总
        SUM((CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) * ISNULL(d.sale_price, 0)) AS mosale_total ,
        SUM((CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) * ISNULL(d.sale_price, 0)) AS misale_total ,
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) AS mo_qty ,  ---调出数量
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END)/i.purchase_spec AS mo_large_qty ,  ---调出箱数
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) AS mi_qty ,  --调入数量
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END)/i.purchase_spec AS mi_large_qty ,  --调入箱数

        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt , --调出金额
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt , --调入金额
        ISNULL(AVG(CASE m.trans_no WHEN 'DO' THEN d.valid_price END), 0) AS mo_sale_price ,  ---调出价
        ISNULL(AVG(CASE m.trans_no WHEN 'DI' THEN d.valid_price END), 0) AS mi_sale_price , --调入价
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * i.sale_price ELSE 0 END) AS mo_sale_amt , --调出零售金额
        (SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price ELSE 0 END) * @settlement_tax) AS settlement_amt ,--结算金额
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * i.sale_price ELSE 0 END) AS mi_sale_amt ,  --调入零售金额
        SUM(CASE m.trans_no
              WHEN 'DI'
              THEN d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              WHEN 'DO'
              THEN -d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              ELSE 0
            END) AS tax_amt ,--税额
        SUM(CASE m.trans_no
              WHEN 'DO' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mo_amt ,--调出不含税金额
        SUM(CASE m.trans_no
              WHEN 'DI' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mi_amt , ---调入不含税金额
        i.item_clsno AS item_clsno ,i.sale_price,
        ( SELECT item_clsname FROM t_bd_item_cls WHERE  t_bd_item_cls.item_clsno = i.item_clsno) AS item_clsname,
        (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=i.pro_code1) as pro_code1,
        (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=i.pro_code2) as pro_code2,
        (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=i.pro_code3) as pro_code3,
        (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=i.pro_code4) as pro_code4,
        (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=i.pro_code5) as pro_code5,
        (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=i.pro_code6) as pro_code6
FROM    t_bd_item_info i ,
        t_im_sheet_master m ,
        t_im_sheet_detail d ,
        t_bd_branch_info C
{0}
GROUP BY LEFT(m.branch_no,4),left(m.d_branch_no,4),i.item_no,i.item_subno,i.item_name,i.item_clsno,i.item_size,i.unit_no,i.main_supcust,i.item_brand,i.pro_code1, i.pro_code2, i.pro_code3, i.pro_code4, i.pro_code5, i.pro_code6,i.sale_price,i.purchase_spec";

            // The open-branch text repeats every column of the default one but uses whole codes. A
            // column added or changed in one SELECT must be changed in the other as well,
            // including its GROUP BY.
            if (isOpenBranch)
            {
                sql = sql = @"
                        SELECT  m.branch_no AS branch_no ,---调出分店编码
                                branch_name = ( SELECT  branch_name FROM t_bd_branch_info WHERE branch_no = m.branch_no) ,--调出分店名称
                                m.d_branch_no AS d_branch_no ,--调入分店编码
                                d_branch_name = ( SELECT    branch_name FROM t_bd_branch_info WHERE branch_no = m.d_branch_no) ,--调入分店名称
                                i.item_no AS item_no ,  --款号
                                i.item_subno AS item_subno ,  --自编码
                                i.item_size ,
                                i.unit_no ,
                                dbo.fn_get_sup_name(i.main_supcust, 'S') AS sup_name ,
                                i.main_supcust as sup_no,--供应商编码
                                i.item_name AS item_name , --品名
                                i.item_brand AS item_brand ,--品牌
                                item_brandname = ( SELECT   item_brandname FROM t_bd_item_brand  WHERE item_brand = i.item_brand) , ---品牌
                                SUM(d.real_qty * ISNULL(d.sale_price, 0)) AS sale_total ,--售价汇总
                                SUM((CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) * ISNULL(d.sale_price, 0)) AS mosale_total ,
                                SUM((CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) * ISNULL(d.sale_price, 0)) AS misale_total ,
                                SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) AS mo_qty ,  ---调出数量
                                SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END)/i.purchase_spec AS mo_large_qty ,  ---调出箱数
                                SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) AS mi_qty ,  --调入数量
                                SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END)/i.purchase_spec AS mi_large_qty ,  --调入箱数

                                SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt , --调出金额
                                SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt , --调入金额
                                ISNULL(AVG(CASE m.trans_no WHEN 'DO' THEN d.valid_price END), 0) AS mo_sale_price ,  ---调出价
                                ISNULL(AVG(CASE m.trans_no WHEN 'DI' THEN d.valid_price END), 0) AS mi_sale_price , --调入价
                                SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * i.sale_price ELSE 0 END) AS mo_sale_amt , --调出零售金额
                                (SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price ELSE 0 END) * @settlement_tax) AS settlement_amt ,--结算金额
                                SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * i.sale_price ELSE 0 END) AS mi_sale_amt ,  --调入零售金额
                                SUM(CASE m.trans_no
                                      WHEN 'DI'
                                      THEN d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
                                      WHEN 'DO'
                                      THEN -d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
                                      ELSE 0
                                    END) AS tax_amt ,--税额
                                SUM(CASE m.trans_no
                                      WHEN 'DO' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
                                      ELSE 0
                                    END) AS notax_mo_amt ,--调出不含税金额
                                SUM(CASE m.trans_no
                                      WHEN 'DI' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
                                      ELSE 0
                                    END) AS notax_mi_amt , ---调入不含税金额
                                i.item_clsno AS item_clsno ,i.sale_price,
                                ( SELECT item_clsname FROM t_bd_item_cls WHERE  t_bd_item_cls.item_clsno = i.item_clsno) AS item_clsname,
                                (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=i.pro_code1) as pro_code1,
                                (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=i.pro_code2) as pro_code2,
                                (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=i.pro_code3) as pro_code3,
                                (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=i.pro_code4) as pro_code4,
                                (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=i.pro_code5) as pro_code5,
                                (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=i.pro_code6) as pro_code6
                        FROM    t_bd_item_info i ,
                                t_im_sheet_master m ,
                                t_im_sheet_detail d ,
                                t_bd_branch_info C
                        {0}
                        GROUP BY m.branch_no,m.d_branch_no,i.item_no,i.item_subno,i.item_name,i.item_clsno,i.item_size,i.unit_no,i.main_supcust,i.item_brand,i.pro_code1, i.pro_code2, i.pro_code3, i.pro_code4, i.pro_code5, i.pro_code6,i.sale_price,i.purchase_spec";
            }

            // The FROM list is comma-joined with no ON clauses. These first fragments make the
            // joins and keep only approved DO and DI sheets.
            System.Text.StringBuilder where = new System.Text.StringBuilder();

            where.Append(" AND (m.trans_no = 'DO' OR m.trans_no = 'DI')");
            //单据状态 .审核状态的决定报表是否已经完成统计
            where.Append(" AND m.approve_flag = '1'");
            where.Append(@" AND m.sheet_no = d.sheet_no");
            where.Append(@" AND d.item_no = i.item_no");

            // C is tied to the branch on the sheet's own side: the sender for DO and the receiver
            // for DI. The trade_type and branch_clsno filters below test C, so they select sheets
            // by that branch. Codes are cut to four characters here exactly when the default
            // SELECT is in use, which keeps the join in step with the grouping.
            if (!isOpenBranch)
            {
                where.Append(@" AND (( m.trans_no = 'DO' AND LEFT(m.branch_no, 4) = C.branch_no  )
                                OR ( m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = C.branch_no ))");
            }
            else
            {
                where.Append(@" AND (( m.trans_no = 'DO' AND  m.branch_no = C.branch_no  )
                                OR ( m.trans_no = 'DI' AND  m.d_branch_no = C.branch_no ))");
            }

            // Each filter is written only when its key is present and not blank after trimming,
            // the same test GetParams uses before adding the parameter. If the tests drift apart,
            // the query names a parameter that was never supplied.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.work_date <= @endDate ");
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                where.Append("  AND m.sheet_no LIKE @sheet_no");
            }

            // These filters use LIKE with the % that GetParams appends, so they match by prefix: a
            // branch filter of 01 also matches 0101. They test full codes even when the output
            // rolls up to four characters.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.d_branch_no LIKE @d_branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND c.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_brand LIKE @item_brand");
            }
            // Supplier and trade type are exact matches, because GetParams adds no wildcard for
            // them.
            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.main_supcust = @main_supcust");
            }

            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {
                where.Append(" AND c.trade_type = @trade_type");
            }

            // grantBranch is placed inside IN(...) as it stands, so it must already be SQL list
            // text. Only the area-login branch uses it.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);


            // Operator 1001 skips all of the branch scoping below.
            if (currentOperId != "1001")
            {
                // Area logins see sheets whose branch_flag starts with a granted code. Transfers
                // are excluded when the other party (the sender of a DI or the receiver of a DO)
                // is a four-character branch whose branch_header is not 0000.
                if (isAreaLogin)//区域登录
                {
                    where.Append(" AND left(m.branch_flag,4) IN(" + grantBranch + ")");
                    where.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");

                }
                else
                {
                    // Login 0000 sees only rows whose joined branch C has branch_header 0000. It
                    // also gets the same other-party exclusion as area logins.
                    if (currentBranchNo == "0000")//总部登录
                    {
                        where.Append(@"  and C.branch_header='0000'");
                        where.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");

                    }
                    else
                    {
                        // Doubling single quotes keeps the code inside the quoted literals it is
                        // spliced into. A null branch code becomes an empty string.
                        string escapedBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
                        // A login that heads branches sees sheets flagged with any branch whose
                        // branch_header is its code. It also sees its own code when that branch
                        // has trade_type 1.
                        if (IsBranchHeader(currentBranchNo))//连锁总部登录
                        {
                            where.Append(" and left(m.branch_flag,4) in (select branch_no from t_bd_branch_info where branch_header='" + escapedBranchNo + "' or ( trade_type='1' and branch_no='" + escapedBranchNo + "')) ");
                        }
                        else  //分店登录
                        {
                            // With garritix_in_out = "1", a store sees the DO sheets it sent and the DI
                            // sheets it received. Otherwise it sees only sheets whose branch_flag
                            // starts with its code.
                            if (!string.IsNullOrEmpty(isAssign) && isAssign == "1")//数据分配
                            {

                                where.Append("  and ((m.trans_no = 'DO' and left(m.branch_no,4) = '" + escapedBranchNo + "') or (m.trans_no = 'DI' and left(m.d_branch_no,4) = '" + escapedBranchNo + "')) ");
                            }
                            else
                                where.Append(" and left(m.branch_flag,4) = '" + escapedBranchNo + "' ");
                        }

                    }
                }
            }

            // Data grants apply only when UsePriceDataAuthorization returns true. CheckDataGrant
            // always overwrites type through its out parameter. It reports whether a grant exists,
            // its kind, and the list text in value, which is spliced into IN(...) as it stands.
            bool usePriceAuth = UsePriceDataAuthorization();
            DataRightType type = DataRightType.Brand;
            string value;
            bool hasGrant = CheckDataGrant(currentOperId, out type, out value);
            if (usePriceAuth)
            {
                // With the check on but no grant, AND 1=2 makes the report return no rows instead
                // of every row.
                if (hasGrant)
                {
                    // Item class grants match the first two or the first one characters of
                    // item_clsno. Grant kinds other than brand and item class add no filter.
                    if (type == DataRightType.Brand)
                    {
                        // When brand_one_level_6bit is "1", item_brand must equal a granted code.
                        // Otherwise a granted code matches the first two or the first one
                        // characters of item_brand, so a grant of 12 matches brand 1205.
                        string brand1 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand1 == "1")
                        {
                            where.AppendFormat(" AND (i.item_brand IN({0})) ", value);
                        }
                        else
                        {
                            where.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", value);
                        }

                    }
                    else if (type == DataRightType.ItemCls)
                    {
                        where.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", value);
                    }

                }
                else
                {
                    where.Append(" AND 1=2");
                }

            }
            // WHERE 1=1 lets every fragment begin with AND.
            string cond = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            string result = string.Format(sql, cond);
            return result;
        }



        /// <summary>
        /// The totals row re-sums the additive columns of the grouped rows. Average and unit prices
        /// are not in the list.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_total) AS sale_total,SUM(mosale_total) AS mosale_total,SUM(misale_total) AS misale_total,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt,SUM(mo_large_qty) AS mo_large_qty,SUM(mi_large_qty) AS mi_large_qty,SUM(settlement_amt) AS settlement_amt";
        }

        /// <summary>
        /// branch_no is an output column in both SELECT texts, so it can order the rows.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank beginDate that parses to null falls back to the far-past default.
                // Otherwise the report starts at that date's midnight.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var jdbeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null) jdbeginDate = (DateTime)beginDate;
                list.Add(new SqlParameter("@beginDate", jdbeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var jdendDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // DateTime.Now.Date is today's midnight, so an end date of today or later
                    // takes time when it is given, and rows up to that moment count. An earlier
                    // date, or a call with no time, becomes 23:59:59 of that day, so a date sent
                    // without hours covers its whole day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        jdendDate = (DateTime)time;
                    }
                    else
                        jdendDate = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                list.Add(new SqlParameter("@endDate", jdendDate));
            }
            // The trimmed value plus % gives a prefix match, so 01 becomes 01%.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@main_supcust", conditions["main_supcust"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@trade_type", conditions["trade_type"].ToObject<string>().Trim()));
            }
            // Convert.ToDecimal throws FormatException on non-numeric text. The rate multiplies
            // mo_amt, so 200 at 0.05 gives a settlement_amt of 10.
            if (conditions.ContainsKey("settlement_tax") && !string.IsNullOrEmpty(conditions["settlement_tax"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@settlement_tax", Convert.ToDecimal(conditions["settlement_tax"].ToObject<string>().Trim())));
            }
            else
            {
                // Casting to object binds the value constructor. A bare literal 0 would convert to
                // SqlDbType and select the type-setting constructor instead.
                list.Add(new SqlParameter("@settlement_tax", (object)0m));
            }
            return list;
        }
    }
}
