/*
 * Builds the SQL for a report of per-branch item prices, joining branch price rows to branch,
 * item, brand, supplier, operator and code tables and turning stored codes into labels.
 * GetSqlString fills two builders: sbSql holds the SELECT and joins, with request filters placed
 * in the inner-join ON clauses, and sbWhere collects permission conditions that later fill the {0}
 * slot after where 1=1. GetParams supplies values for the @ placeholders under the same key tests,
 * so both must change together. When a permission check fails, 1=2 is appended and the report
 * returns no rows.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RptBranchItemQueryAppService : BaseReportAppService<RptBranchItemQueryDTO>
    {
        /// <summary>
        /// Only request filters are parameterized; values from GetGrantBranch, CheckDataGrant and
        /// GetBranchInfo are pasted into the text, so they must already be valid SQL fragments.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSql = new StringBuilder();
            // isnull takes the branch price unless it is NULL, else the item master price.
            // scheme_price also falls back on 0: a branch value of 0 or NULL yields the item's,
            // while 5.5 stays 5.5. price falls back to 0 for trade_type '8' branches and to the
            // item base_price otherwise. sale_flag reads the item's flag for branch '0000' and the
            // branch row's flag otherwise, and any value other than 1, 2 or 3, NULL included, maps
            // to 正常. Raw codes are also emitted under short aliases beside their labels.
            sbSql.Append(@"SELECT  t_pc_branch_price.branch_no,
                                      t_bd_branch_info.branch_name as branch_name,
                                       t_pc_branch_price.item_no ,
                                      t_bd_item_info.item_subno ,
                                      t_bd_item_info.item_name ,
                                      t_bd_item_info.item_subname ,
                                      t_bd_item_info.item_clsno ,
                                      t_bd_item_brand.item_brandname as item_brand,
                                      t_bd_item_info.product_area ,
                                      t_bd_item_info.unit_no,
                                      t_bd_item_info.item_size,
                                      (case when isnull(t_pc_branch_price.scheme_price,0) = 0 then t_bd_item_info.scheme_price else t_pc_branch_price.scheme_price end) as scheme_price,
                                      isnull(t_pc_branch_price.base_price, t_bd_item_info.base_price) as base_price,
                                      isnull(t_pc_branch_price.sale_price, t_bd_item_info.sale_price) as sale_price,
                                      isnull(t_pc_branch_price.vip_price, t_bd_item_info.vip_price) as vip_price ,
                                      isnull(t_pc_branch_price.vip_price2, t_bd_item_info.vip_price2) as vip_price2 ,
                                      isnull(t_pc_branch_price.vip_price3, t_bd_item_info.vip_price3) as vip_price3 ,
                                      isnull(t_pc_branch_price.vip_price4, t_bd_item_info.vip_price4) as vip_price4 ,
                                      isnull(t_pc_branch_price.vip_price5, t_bd_item_info.vip_price5) as vip_price5 ,
                                      isnull(t_pc_branch_price.base_price1, t_bd_item_info.base_price1) as base_price1 ,
                                      isnull(t_pc_branch_price.base_price2, t_bd_item_info.base_price2) as base_price2 ,
                                      isnull(t_pc_branch_price.base_price3, t_bd_item_info.base_price3) as base_price3 ,
                                      isnull(t_pc_branch_price.base_price4, t_bd_item_info.base_price4) as base_price4 ,
                                      isnull(t_pc_branch_price.base_price5, t_bd_item_info.base_price5) as base_price5 ,
                                      isnull(t_pc_branch_price.price, (case t_bd_branch_info.trade_type when '8' then 0 else t_bd_item_info.base_price end) ) as price,
                                      t_bd_item_info.sale_min_price ,
                                      t_pc_branch_price.supcust_no as c ,
                                      t_bd_supcust_info.sup_name as main_supcust,
                                      t_bd_item_info.item_sup_flag as d ,
                                      (select code_name from t_bd_base_code where type_no = 'SW' and t_bd_base_code.code_id =  t_bd_item_info.item_sup_flag) as item_sup_flag,
                                      t_bd_item_info.build_date,
                                      t_bd_item_info.modify_date,
                                      a.oper_name as last_modi_man,
                                      b.oper_name as build_man,
                                      t_bd_item_info.change_price,
									   t_bd_item_info.en_dis,
									   t_bd_item_info.en_gift,
									   dbo.fn_get_item_saleflag(t_pc_branch_price.item_no,'sale_flag',t_pc_branch_price.branch_no)  as e ,
									(case (case t_pc_branch_price.branch_no when '0000' then t_bd_item_info.sale_flag else t_pc_branch_price.sale_flag end) when '1' then '停售' when '2' then '淘汰' when '3' then '停购' else '正常' end) as sale_flag,
                                     t_bd_item_info.vip_acc_flag,
									t_bd_item_info.purchase_tax,
									t_bd_item_info.sale_tax,
									t_bd_item_info.vip_acc_num,
									t_bd_item_info.item_stock,
									t_bd_item_info.combine_sta as f,
									(case combine_sta when '0' then '普通商品' when '1' then '捆绑商品' when '2' then '制单拆分' when '3' then '制单组合' when '4' then '自动转货' when 'P' then '自动加工' end) as combine_sta,
									base_sn_flag,
									t_bd_item_info.measure_flag as g,
                                    (case measure_flag when '0' then '普通' when '1' then '计重' when '2' then '计数' else '普通' end) as measure_flag,
                                   branch_price,
                                   s1.code_name as pro_code1,
                                   s2.code_name as pro_code2,
                                   s3.code_name as pro_code3,
                                   s4.code_name as pro_code4,
                                   s5.code_name as pro_code5,
                                   s6.code_name as pro_code6");
            // The branch_no filter sits in this INNER JOIN's ON clause; for an inner join this
            // drops the same rows a WHERE test would.
            sbSql.Append(@"	FROM t_pc_branch_price INNER JOIN t_bd_branch_info ON t_pc_branch_price.branch_no = t_bd_branch_info.branch_no ");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND t_pc_branch_price.branch_no like @branch_no ");
            }
            // The item_no, item_subno, item_clsno and supcust_no filters all extend this join's ON
            // clause. They must be appended before the LEFT JOIN block, because after it they
            // would join the last LEFT JOIN's condition and stop removing rows.
            sbSql.Append(" INNER JOIN t_bd_item_info ON t_pc_branch_price.item_no = t_bd_item_info.item_no ");
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND t_pc_branch_price.item_no like @item_no ");
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND t_bd_item_info.item_subno like @item_subno  ");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND t_bd_item_info.item_clsno like @item_clsno ");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND  t_pc_branch_price.supcust_no like @supcust_no ");
            }

            // where 1=1 lets every condition in sbWhere begin with AND. {0} is filled by
            // String.Format at the end, so the SQL text must contain no other unescaped braces.
            sbSql.Append(@" 	   LEFT JOIN t_bd_item_cls ON t_bd_item_info.item_clsno = t_bd_item_cls.item_clsno
								   LEFT JOIN t_bd_item_brand ON t_bd_item_info.item_brand = t_bd_item_brand.item_brand
								   LEFT JOIN t_bd_supcust_info ON t_pc_branch_price.supcust_no = t_bd_supcust_info.supcust_no
								   LEFT JOIN t_sys_operator a ON t_bd_item_info.modify_oper_id = a.oper_id
								   LEFT JOIN t_sys_operator b ON t_bd_item_info.new_oper_id = b.oper_id
								   LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' and s1.code_id = t_bd_item_info.pro_code1
								   LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' and s2.code_id = t_bd_item_info.pro_code2
								   LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' and s3.code_id = t_bd_item_info.pro_code3
								   LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' and s4.code_id = t_bd_item_info.pro_code4
								   LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' and s5.code_id = t_bd_item_info.pro_code5
								   LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' and s6.code_id = t_bd_item_info.pro_code6
                            where 1=1 {0}
                            ");
            StringBuilder sbWhere = new StringBuilder();

            /**************数据权限start***********/
            //正常情况要判断操作员所属门店是否在数据权限规定范围内

            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips both this branch restriction and the later supplier restriction.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //门店抬头
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // For a header branch, this keeps rows whose branch_header equals
                            // grantBranch, plus the grantBranch branch itself when its trade_type
                            // is '1'. grantBranch goes in unquoted, so it must already be in SQL
                            // literal form.
                            sbWhere.Append(@" AND t_pc_branch_price.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            sbWhere.Append(@" AND t_pc_branch_price.branch_no=" + grantBranch);
                        }
                    }
                    else
                        //门店没权限
                        sbWhere.Append(@" AND 1=2");
                }
                //区域登录
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For an area login, grantBranch is used as an IN list, so it must be one
                        // or more comma-separated SQL literals.
                        sbWhere.Append(@" AND t_pc_branch_price.branch_no IN(" + grantBranch + ")");
                    }
                    else
                        //门店没权限
                        sbWhere.Append(@" AND 1=2");
                }
                else if (currentBranchNo == "0000")//总部
                {
                    //总部只能查自己的
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Here grantBranch only has to be non-empty; its value is not used. The
                        // condition excludes rows from any branch whose branch_header is not
                        // '0000'.
                        sbWhere.Append(" AND t_pc_branch_price.branch_no NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' )");
                    }
                    else
                        sbWhere.Append(@" AND 1=2");
                }
            }

            //能查看的柜组权限
            DataRightType dataWay;
            string grantPriceStr;

            //是手动查询能用的到柜组权限
            bool exeGrant = UsePriceDataAuthorization();
            // CheckDataGrant returns whether a grant exists, and through its out parameters the
            // grant kind and the code list. It runs even when exeGrant is false, but its results
            // are then ignored.
            bool grant = CheckDataGrant(currentOperId, out dataWay, out grantPriceStr);

            if (exeGrant)
            {
                if (grant)
                {
                    // Q_WAY filters by brand and C_WAY by item class; any other dataWay with a
                    // grant adds no condition.
                    if (dataWay == DataRightType.Q_WAY)
                    {
                        var brand_one_level_6bits = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // When the setting is '1', the whole item_brand must appear in
                        // grantPriceStr; any other value switches to prefix matching.
                        if (brand_one_level_6bits == "1")
                        {
                            sbWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", grantPriceStr);
                        }
                        else
                        {
                            // A brand passes when its first two characters, or its first
                            // character, are in the list. With grantPriceStr '03','1', brands
                            // '0312' and '17' pass and '0412' does not.
                            sbWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", grantPriceStr);
                        }
                    }
                    else if (dataWay == DataRightType.C_WAY)
                    {
                        // Item classes use the same one- or two-character prefix test.
                        sbWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", grantPriceStr);
                    }
                }
                else
                {
                    // When grant checking is enforced and no grant is found, the report is empty.
                    sbWhere.Append(" AND 1=2");
                }
            }
            /**************数据权限end***********/
            /**************供应商权限 控制start***********/
            //操作员对应门店
            if (currentOperId != "1001")
            {
                // These supplier conditions test the left-joined t_bd_supcust_info in WHERE, so
                // rows without a matching supplier record drop out for every operator but 1001.
                BranchService branchSrv = new BranchService();
                var branchW = branchSrv.GetBranchInfo(currentBranchNo);
                if (branchW != null)
                {
                    if (branchW.trade_type == "1" || branchW.branch_header != "0000")
                    {
                        // braNo is the login branch itself when its trade_type is '1', and its
                        // header otherwise.
                        var braNo = (branchW.trade_type == "1" ? branchW.branch_no : branchW.branch_header);

                        if (branchW.trade_type == "1")
                        {
                            // A trade_type '1' branch sees its own suppliers, and also suppliers
                            // granted '0000' when its isSupVisible is '1'.
                            sbWhere.AppendFormat(" and ( t_bd_supcust_info.branch_grant = '{0}' ", braNo);
                            if (branchW.isSupVisible == "1")
                            {
                                sbWhere.AppendFormat(" or t_bd_supcust_info.branch_grant = '{0}' ", "0000");
                            }
                            sbWhere.Append(" )");
                        }
                        else
                        {
                            // A branch under a header starts from 1=2, so it sees no rows unless
                            // its isSupVisible is '1'. In that case the header's suppliers are
                            // added, and '0000' suppliers as well when the header's own
                            // isSupVisible is '1'.
                            sbWhere.AppendFormat(" and ( 1=2 ");
                            if (branchW.isSupVisible == "1")
                            {
                                sbWhere.AppendFormat(" or t_bd_supcust_info.branch_grant = '{0}' ", braNo);

                                //抬头权限查找的是连锁配货门店
                                var supports = branchSrv.GetBranchInfo(braNo);
                                if (supports.isSupVisible == "1")
                                {
                                    sbWhere.AppendFormat(" or t_bd_supcust_info.branch_grant = '{0}' ", "0000");
                                    //只有抬头和连锁门店 可以看总部的权限
                                }
                            }
                            sbWhere.Append(" )");
                        }
                    }
                    else
                    {
                        // A branch whose trade_type is not '1' and whose header is '0000' sees
                        // only suppliers granted '0000'.
                        sbWhere.AppendFormat(" and t_bd_supcust_info.branch_grant = '{0}' ", "0000");
                    }
                }
                else
                {
                    // If no branch record is found for the login branch, the report is empty.
                    sbWhere.Append(" and 1=2 ");
                }
            }
            /**************供应商权限 控制end***********/

            var res = String.Format(sbSql.ToString(), sbWhere);
            return res;
        }

        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// Gives a value to each placeholder GetSqlString wrote, using the identical key-present
        /// and non-blank test. If only one side changes, the command can reference a placeholder
        /// that has no value.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameterList = new List<SqlParameter>();

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Supplier, branch, class and subno values become prefix patterns, so ' 02 '
                // becomes '02%'.
                parameterList.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameterList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Only item_no matches anywhere in the code, so '88' becomes '%88%'.
                parameterList.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameterList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                parameterList.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            return parameterList;
        }
    }
}
