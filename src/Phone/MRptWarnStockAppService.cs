/*
 * Produces a stock-warning list per item and branch. The SQL joins items, branch stock and summed
 * stock targets, and labels each row with stock_flag. GetSqlString fills the {0} slot with
 * optional filters, a stock-state mode, branch-permission clauses and item-permission clauses.
 * GetParams supplies a prefix pattern for each optional filter under the same condition, which
 * keeps placeholders and parameters paired. MRptWarnStockGroupAppService repeats this WHERE logic
 * and counts rows per stock_flag, so its totals match this list only while both builders stay
 * identical.
 */
namespace EVMETOR.ESHOP5.Application.Phone
{
    using Core;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System;
    using Domain.Admin.Contract;
    using Newtonsoft.Json.Linq;
    using System.Text;

    public class MRptWarnStockAppService : BasePhoneReportAppService<MRptWarnStockDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var whereStr = new StringBuilder();   //组织where语句用的
            var sqlCMD = new StringBuilder();
            // Targets are summed per item and branch before the join. Only stock rows with a
            // six-character branch_no are used, and their first four characters must match a
            // t_bd_branch_info row. stock_flag is tested in order, so zero wins over a minimum:
            // quantity 0 with min 5 gives '零库存', while -3 with min 2 gives '低于下限'. Under the stock
            // filters below, any row that reaches the last branch has negative quantity.
            sqlCMD.Append(@"SELECT A.item_no,A.item_name,A.unit_no,A.item_size,A.item_clsno,dbo.fn_get_cls_name(A.item_clsno) as item_clsname,
B.branch_no,dbo.fn_get_branch_name(B.branch_no) as branch_name,stock_qty = isnull(B.stock_qty,0),
stock_amt = isnull(B.cost_amt,0),c.max_qty,c.min_qty,  
(case  when isnull(B.stock_qty,0)=0  then '零库存' when isnull(B.stock_qty,0)<isnull(c.min_qty,0) and c.min_qty is not null 
then '低于下限' when isnull(B.stock_qty,0)>isnull(c.max_qty,0) and c.max_qty is not null 
then '高于上限' else '负库存' end) as stock_flag
 FROM t_bd_item_info A with(nolock) 
 inner join t_im_branch_stock B with(nolock) on A.item_no = B.item_no   
 left join (SELECT item_no, branch_no, SUM(min_qty) as min_qty, SUM(max_qty) as max_qty 
 FROM t_im_stock_target with(nolock) GROUP BY item_no, branch_no ) C on (B.branch_no=C.branch_no and B.item_no=c.item_no)   
 inner join t_bd_branch_info  info with(nolock)  on left(B.branch_no,4)=info.branch_no  
 WHERE  1=1 and len(B.branch_no) = 6  and (A.item_stock = '1') {0}

");

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND (B.branch_no like @branch_no)");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND B.item_no like @item_no ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND A.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND A.main_supcust like @main_supcust");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND A.item_brand like @item_brand");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND A.item_subno like @item_subno");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND info.branch_clsno like @branch_clsno");
            }

            // The three modes are exclusive and are checked in this order. ckContainsZeroStock
            // keeps zero and negative stock, only_zeroStock keeps zero but not negative stock, and
            // the default keeps negative stock only. Every mode also keeps stock above a non-null
            // max_qty or below a non-null min_qty. A null stock_qty fails every comparison and is
            // excluded.
            if (conditions.ContainsKey("ckContainsZeroStock") && conditions["ckContainsZeroStock"].ToObject<bool>())
            {
                whereStr.Append(" and (B.stock_qty<=0 or (B.stock_qty>c.max_qty and c.max_qty is not null) or (B.stock_qty<c.min_qty and c.min_qty is not null) )");
            }
            else if (conditions.ContainsKey("only_zeroStock") && conditions["only_zeroStock"].ToObject<bool>())
            {
                whereStr.Append(" and (B.stock_qty=0 or (B.stock_qty>c.max_qty and c.max_qty is not null) or (B.stock_qty<c.min_qty and c.min_qty is not null) )");
            }
            else
            {
                whereStr.Append(" and (B.stock_qty<0 or (B.stock_qty>c.max_qty and c.max_qty is not null) or (B.stock_qty<c.min_qty and c.min_qty is not null) )");
            }


            #region 数据权限控制
            string grantBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips branch restrictions. Area login limits rows to the granted
            // list, which is inserted into IN(...) as raw SQL text. Otherwise, "0000" sees only
            // branches whose branch_header is '0000' and whose trade_type is not '1'.
            if (currentOperId != "1001")
            {

                if (isAreaLogin)
                {
                    whereStr.Append(" AND left(B.branch_no,4) IN(" + grantBranchs + ") and info.branch_header='0000' and info.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")//总部登录
                    {
                        whereStr.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");//总部登录，默认查询的数据为总部自身能处理的数据
                    }
                    else
                    {
                        // Doubling single quotes keeps the branch number inside the quoted
                        // literals built below. A header branch sees itself when its trade_type is
                        // '1', plus every branch whose branch_header equals it. Any other branch
                        // sees only itself.
                        string safeBranchNo = currentBranchNo == null ? null : currentBranchNo.Replace("'", "''");
                        if (IsBranchHeader(currentBranchNo))////现在至允许电商公司才可以有管理的分店
                            whereStr.Append(" and left(B.branch_no,4) in (select branch_no from t_bd_branch_info with(nolock) where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        else
                            whereStr.Append(" and left(B.branch_no,4) = '" + safeBranchNo + "' ");
                    }
                }
            }
            #endregion


            #region 商品权限
            //使用商品级权限隔离
            bool needBrandGrant = UsePriceDataAuthorization();
            DataRightType rightType;
            string levelValues;
            // The grant lookup runs even when item-level permission is off, but its result is only
            // used inside the needBrandGrant branch. A failed lookup appends 1=2, which returns no
            // rows. A rightType other than ClsType or PriceType adds no item filter.
            var rst = CheckDataGrant(currentOperId, out rightType, out levelValues);
            if (needBrandGrant)
            {
                if (rst)
                {
                    if (rightType == DataRightType.ClsType)//品牌
                    {
                        // With the brand setting at "1", brands must match levelValues exactly.
                        // Otherwise a two- or one-character brand prefix is enough, so levelValues
                        // '01','2' admits brands "01A" and "2B". levelValues is inserted as raw
                        // SQL and must be a list of literals.
                        var isSelfBrand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (isSelfBrand == "1")
                        {
                            whereStr.AppendFormat(" AND (A.item_brand IN({0})) ", levelValues);
                        }
                        else
                        {
                            whereStr.AppendFormat(" AND (left(A.item_brand,2) IN({0}) OR  left(A.item_brand,1) IN({0})) ", levelValues);
                        }
                    }
                    else if (rightType == DataRightType.PriceType)
                    {
                        // Class permission matches the first two or first one characters of
                        // item_clsno, in the same way as the brand-prefix case.
                        whereStr.AppendFormat(" AND (left(A.item_clsno,2) IN({0}) OR left(A.item_clsno,1) IN({0})) ", levelValues);
                    }
                }
                else
                {
                    whereStr.Append(" AND 1=2");
                }
            }
            #endregion

            //组织生成的sql
            var sqlCMDTemplate = sqlCMD.ToString();


            // The template is copied out before Clear so the buffer can hold the formatted result.
            // string.Format fills {0} with the WHERE text, so the template must contain no other
            // unescaped braces.
            sqlCMD.Clear();
            sqlCMD.Append(string.Format(sqlCMDTemplate, whereStr));

            return sqlCMD.ToString();
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> listPara = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Size 6 matches the six-character branch_no rows the SQL keeps; "0101" becomes
                // "0101%".
                listPara.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                listPara.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar });
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                string itemClsno = conditions["item_clsno"].ToObject<string>().Trim() + "%";
                // Sizing to the pattern length keeps the whole pattern, so "12" gives "12%" with a
                // size of 3.
                listPara.Add(new SqlParameter("@item_clsno", itemClsno) { SqlDbType = SqlDbType.VarChar, Size = itemClsno.Length });
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The supcust_no condition is sent under the @main_supcust name, which the SQL
                // compares against A.main_supcust.
                listPara.Add(new SqlParameter("@main_supcust", conditions["supcust_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar });
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                listPara.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar });
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                listPara.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar });
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                listPara.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }

            return listPara;
        }

        /// <summary>
        /// This must name a selected column; item_no comes from A.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }
    }
}
