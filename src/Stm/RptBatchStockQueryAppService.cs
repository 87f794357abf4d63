/*
 * Builds the SQL text, parameter list, sum expression and default sort for a report of batch
 * (barcode) stock per sub-branch. GetSqlString assembles a SELECT over t_im_barcode_stock joined
 * to item, branch, branch-price, supplier, code and stock-target tables, leaving a {0} slot. It
 * fills that slot with a WHERE fragment built from the user's conditions, the operator's branch
 * scope and the goods data-grant rules. GetParams checks the same condition keys, so each @name
 * placed in the fragment gets a matching SqlParameter. Operator rights read through
 * OperGrantService are written into the SQL as literals and decide per row whether stock_qty is
 * shown or replaced by 0.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Report service whose result rows are RptBatchStockQueryDTO; it only supplies the query
    /// pieces through its overrides.
    /// </summary>
    public class RptBatchStockQueryAppService : BaseReportAppService<RptBatchStockQueryDTO>
    {
        /// <summary>
        /// Returns the finished SQL. User-entered filter values stay as @ parameters, while the
        /// operator id, branch prefix and right flags are inlined as quoted literals through
        /// SqlText. currentAreaNo is used only for the grant-branch lookup.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string currentOperId1;//1001和操作员是否有查看库存数量 1是有 
            string currentOperId2;//1001和操作员是否有查看其他库存 1是有
            string condition = "0"; //区域经理标志
            // Keeps the first four characters of the login branch, e.g. '000102' becomes '0001',
            // for comparison with left(a.branch_no,4). Shorter values pass through unchanged, and
            // null becomes an empty literal in the SQL.
            string flag_branch = currentBranchNo != null && currentBranchNo.Length > 4 ? currentBranchNo.Substring(0, 4) : currentBranchNo;//门店前4位 根据当前第一记录门店判断
            string OperId = currentOperId;
            // Area login selects the first branch of the stock_qty CASE below, where only the
            // own-stock right counts.
            if (isAreaLogin)
            {
                condition = "1";//区域经理1 
            }

            //判断是否是区域经理，区域经理需判断是否有分仓库存权限；非区域经理需判断是否有分店库存权限
            currentOperId1 = "0";
            currentOperId2 = "0";

            // Both rights are looked up once here and enter the SQL only as the text flags '1' or
            // '0'.
            OperGrantService rightService = new OperGrantService();
            bool blnIsQueryMyStock = rightService.HasStockRight(OperId);     //我的库存权限 
            bool blnIsOtherStock = rightService.HasOtherStockRight(OperId);  //其他的库存权限

            if (blnIsQueryMyStock)
                currentOperId1 = "1"; //查询自己的库存权限

            if (blnIsOtherStock)
                currentOperId2 = "1"; //查询其他的库存权限；

            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT DISTINCT a.branch_no,dbo.fn_get_branch_name(a.branch_no) as branch_name,");
            sbSql.Append("b.item_clsno,dbo.fn_get_cls_name(b.item_clsno) as item_clsname,");
            sbSql.Append("b.item_brand,dbo.fn_get_brand_name(b.item_brand) as item_brandname, ");
            sbSql.Append("b.item_no,b.item_subno,b.item_name,b.item_rem,b.item_supcust, ");
            // Operator 1001 always sees a.stock_qty. With condition '1', others see it only if the
            // own-stock flag is '1'. With condition '0', a row whose first four branch characters
            // equal flag_branch uses the own-stock flag, and any other row uses the other-stock
            // flag. For example, a '0001' user with only the own-stock right reads 0 on branch
            // '000201'. A denied row still appears, with quantity 0.
            sbSql.Append(@"stock_qty=case when '" + SqlText(OperId) + @"' <> '1001' then
                            case '" + condition + @"'
                            when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                            then
                            --库存数量(1001和操作员)             
                                case '" + currentOperId1 + @"'  when '1' then a.stock_qty
                                                    when '0' then 0 end 
                        
                            when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                            then   
                            --库存数量(1001和操作员) (其它用户 自营店)   
                                 case when left(a.branch_no,4) = '" + SqlText(flag_branch) + @"'
                                 then  case '" + currentOperId1 + @"'  when '1' then a.stock_qty
                                                    when '0' then 0 end 
                                 else   case '" + currentOperId2 + @"' when '1' then a.stock_qty
                                                    when '0' then 0 end 
                                 end
                            end
                       else a.stock_qty
                       end,                        ");
            // Style 120 into char(10) keeps only the yyyy-mm-dd part, which matches the string
            // date fields of the DTO.
            sbSql.Append("a.item_barcode,convert(char(10),a.produce_date,120) produce_date,convert(char(10),a.valid_date,120) valid_date,");

            // The main supplier comes from the branch price row through join s, not from the
            // item's own supplier column.
            sbSql.Append("b.unit_no,b.item_size,b.item_subname,s.supcust_no as main_supcust,dbo.fn_get_sup_name(s.supcust_no,'S') as sup_name, ");

            sbSql.Append(" c.branch_clsno , ( select branch_clsname from dbo.t_bd_branch_area where branch_clsno = c.branch_clsno ) branch_clsname,");



            //货号代码表
            sbSql.Append(" pro_code1 = s1.code_name, ");
            // Each pro_codeN shows the code name from its own joined code table sN, or NULL when
            // the item has no matching code.
            sbSql.Append(" pro_code2 = s2.code_name, ");
            sbSql.Append(" pro_code3 = s3.code_name, ");
            sbSql.Append(" pro_code4 = s4.code_name, ");
            sbSql.Append(" pro_code5 = s5.code_name, ");
            sbSql.Append(" pro_code6 = s6.code_name,");
            // place_name comes through the stock-target row's place_no and falls back to '' when
            // either lookup is missing.
            sbSql.Append(" isnull((SELECT top 1 place_name FROM t_bd_item_place p WHERE p.place_no=t.place_no),'') as place_name ");
            sbSql.Append(" FROM t_im_barcode_stock a  ");
            sbSql.Append(" inner join t_bd_item_info b on a.item_no = b.item_no  ");
            sbSql.Append(" inner join t_bd_branch_info c on a.branch_no = c.branch_no  ");
            // Prices are joined on the four-character parent branch, so every sub-branch stock row
            // uses its parent's price row. Stock rows with no such price row drop out.
            sbSql.Append(" inner join t_pc_branch_price d on a.item_no=d.item_no and left(a.branch_no,4)=d.branch_no ");
            sbSql.Append(" left join t_bd_supcust_info s on s.supcust_no = d.supcust_no and s.supcust_flag = 'S' ");
            //货号代码表
            sbSql.Append("  LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1 ");
            sbSql.Append(" LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2 ");
            sbSql.Append(" LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3 ");
            sbSql.Append(" LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4 ");
            sbSql.Append("  LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5 ");
            sbSql.Append("  LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6 ");

            // Left join, so items without a stock target keep their rows and only lose place_name.
            sbSql.Append(" left join t_im_stock_target t on a.branch_no=t.branch_no and a.item_no=t.item_no ");
            // len(a.branch_no) > 4 limits rows to sub-branch stock. string.Format puts the sbWhere
            // fragment at the {0} slot at the end.
            sbSql.Append(" WHERE (d.sale_flag<>'2') " +
                         " and (b.stock_type ='P' ) " +
                         " and (b.item_stock = '1') " +
                         " and len(a.branch_no) > 4 {0}");

            StringBuilder sbWhere = new StringBuilder();
            // Every text filter is added only when the key exists and its trimmed value is
            // non-empty, the same test GetParams applies, so a placeholder never appears without
            // its parameter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND (a.branch_no like @branch_no) ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.item_no like @item_no ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.item_clsno like @item_clsno ");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The supplier filter reads the branch-price supplier s.supcust_no, under the
                // parameter name @item_supcust that GetParams also uses.
                sbWhere.Append(" AND s.supcust_no like @item_supcust ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // This goes into sbSql after the {0} slot rather than into sbWhere, so in the
                // final text it follows the sbWhere conditions, still joined by AND. A NULL
                // barcode is compared as '0'.
                sbSql.Append(" AND isnull(a.item_barcode,'0') like @item_barcode ");
            }
            // Both bounds are strict and apply only when the value is non-empty and converts to a
            // decimal, the same test GetParams uses.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) && conditions["stock_less"].ToObject<decimal?>().HasValue)
            {
                sbWhere.Append(" AND a.stock_qty < @stock_less");
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) && conditions["stock_more"].ToObject<decimal?>().HasValue)
            {
                sbWhere.Append(" AND a.stock_qty > @stock_more");
            }
            //数量大于0(不含）
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                sbWhere.Append(" AND a.stock_qty > 0");
            }

            //仅查询大供应商商品的变量设置
            ISysSettingService sysSetSrv = new SysSettingService();
            // When this system variable is on, only items whose own main supplier has sale_way 'B'
            // remain.
            var open_only_bsup = sysSetSrv.ShowSysVarId("open_only_bsup");
            if (open_only_bsup)
            {
                sbWhere.Append(" AND EXISTS (SELECT 1 FROM t_bd_supcust_info gg WHERE gg.supcust_no=b.main_supcust AND gg.sale_way='B') ");
            }


            // The returned text goes straight inside IN(...) for area logins, so it must already
            // be a valid SQL value list.
            string grantBranch = GetGrantBranch(OperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator 1001 gets no branch scoping at all.
            if (OperId != "1001")
            {
                if (isAreaLogin)
                {
                    // Area operators see the sub-branches of their granted four-character
                    // branches, and only under header '0000' with trade_type other than '1'.
                    sbWhere.Append(@" AND left(a.branch_no,4) IN(" + grantBranch + @") and c.branch_header='0000' and c.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        sbWhere.Append("  and c.branch_header='0000' and c.trade_type!='1'  ");
                    }
                    else
                    {

                        // Loaded only for the other_stock_flag test below; null when no operator
                        // row matches.
                        var oper = new EvmetorRepository().t_sys_operator.FirstOrDefault(p => p.oper_id == OperId);

                        // A header branch sees the prefixes of all branches it heads, plus its own
                        // number when that branch has trade_type '1'. Otherwise a trade-type-3
                        // operator with other_stock_flag '1' gets the wider rule, and everyone
                        // else sees only their own prefix.
                        if (this.IsBranchHeader(currentBranchNo))
                            sbWhere.Append(" and left(a.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + SqlText(currentBranchNo) + "' or ( trade_type='1' and branch_no='" + SqlText(currentBranchNo) + "')) ");
                        else if (currentBranchTradeType == "3" && oper != null && oper.other_stock_flag == "1")
                            //总部操作员，可查看所有非分仓的其他库存 
                            sbWhere.Append(@" and c.trade_type!='1' and '8'!=(SELECT TOP 1 trade_type FROM t_bd_branch_info WHERE branch_no = LEFT(a.branch_no,4))");
                        else
                            sbWhere.Append(" and left(a.branch_no,4) = '" + SqlText(currentBranchNo) + "' ");

                    }
                }
            }

            //检查商品权限 - 需后台变量控制
            var usepricedataauth = UsePriceDataAuthorization();
            // CheckDataGrant fills RightType and OperCls even when authorization is off; they are
            // only used when it is on.
            DataRightType RightType = default(DataRightType);
            string OperCls = null;
            bool bllOperCls = CheckDataGrant(OperId, out RightType, out OperCls);
            if (usepricedataauth)
            {
                if (bllOperCls)
                {
                    // OperCls goes straight into IN(...) and must be a SQL value list. With
                    // brand_one_level_6bit '1', whole brand codes must match. Otherwise a grant
                    // entry matches on the first one or two characters, e.g. '01' covers brand
                    // '010203'.
                    if (RightType == DataRightType.Brand)
                    {
                        //查询操作员的商品品牌权限
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_one_level_6bit == "1")
                        {
                            sbWhere.AppendFormat(" AND (b.item_brand IN({0})) ", OperCls);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", OperCls);
                        }
                    }
                    else if (RightType == DataRightType.Cls)
                    {
                        // Class grants match on the first one or two characters of item_clsno, in
                        // the same way.
                        sbWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", OperCls);
                    }
                }
                else
                {
                    // With authorization on and no grant found, 1=2 makes the query return no
                    // rows.
                    sbWhere.Append(" AND 1=2");
                }
            }

            // sbSql must hold no other braces, because string.Format reads them as format items.
            var sqlStr = string.Format(sbSql.ToString(), sbWhere.ToString());
            return sqlStr;
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside one quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil. null is returned as null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Aggregate expression over the stock_qty column of the generated query.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(stock_qty) AS stock_qty";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// Text values are trimmed and matched by prefix, e.g. ' 0001 ' becomes '0001%'. Barcode
        /// uses a contains match and stock bounds are passed as decimals. time is not used.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_barcode", "%" + conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_supcust", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) && conditions["stock_less"].ToObject<decimal?>().HasValue)
            {
                sqlParams.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) && conditions["stock_more"].ToObject<decimal?>().HasValue)
            {
                sqlParams.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
            }
            return sqlParams;
        }

        /// <summary>
        /// Returns the operator's sup_grant_flag, "0" when no operator row exists, and always "0"
        /// for operator 1001, whatever the stored value.
        /// </summary>
        public string SupGrantFlag(string CurrentOperId)
        {
            string grant_flag = "0";
            var oper = Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == CurrentOperId);
            if (oper != null)
            {
                grant_flag = oper.sup_grant_flag;
            }
            if (CurrentOperId == "1001")
            {
                grant_flag = "0";
            }
            return grant_flag;
        }
    }

    /// <summary>
    /// Row shape of the report, filled from the query's columns by name. sheet_no has no matching
    /// column in the SQL above, and several selected columns, such as unit_no, have no property
    /// here.
    /// </summary>
    public class RptBatchStockQueryDTO : BaseReportDTO
    {
        public string item_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sheet_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_barcode { get; set; }
        public decimal? stock_qty { get; set; }
        public string produce_date { get; set; }
        public string valid_date { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string sup_name { get; set; }
        public string place_name { get; set; }
    }
}
