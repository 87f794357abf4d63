/*
 * Builds the SQL text and parameters for a report that lists items with the place, branch and
 * min/max quantities from their stock-target rows, and updates an item's place within a branch.
 * GetSqlString fills the template's {0} with AND fragments built from the request conditions, from
 * branch-scope rules based on the operator and login, and from an optional data-right filter.
 * GetParams must add a parameter for every @name that GetSqlString writes, using the same key
 * checks. SetPlaceNo finds the stock-target row for an item and branch, then rewrites its place_no
 * with a parameterized UPDATE.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class RptItemPlaceQueryAppService
    {

        #region 
        /// <summary>
        /// 获取sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The template is later passed through string.Format, so {0} must stay its only brace
            // pair.
            StringBuilder sb_sql = new StringBuilder();

            // Left joins keep items that have no stock-target row, and the class and brand names
            // come from correlated subqueries. "WHERE 1=1" lets every appended fragment begin with
            // AND.
            sb_sql.Append(@"SELECT
	                        a.item_no,
	                        a.item_name,
	                        a.item_subno  ,
	                        unit_no,
	                        min_qty,
	                        max_qty ,
	                        info.branch_no,
	                        info.branch_name ,
	                        place.place_no,
	                        place.place_name ,
                            a.item_clsno,
	                        (select item_clsname from t_bd_item_cls b where b.item_clsno=a.item_clsno) as item_clsname,
	                        (select item_brandname from t_bd_item_brand br where br.item_brand=a.item_brand) as item_brand

                        FROM
	                        t_bd_item_info a
	                        left join t_im_stock_target b on a.item_no = b.item_no
	                        left join t_bd_item_place place on b.place_no = place.place_no
	                        left join t_bd_branch_info info on b.branch_no = info.branch_no

                        WHERE 1=1 {0} ");

            // Collects every AND fragment, in order, before it is placed into the template.
            StringBuilder whereBuild = new StringBuilder();
            StringBuilder brandBuild = new StringBuilder();

            #region 
            // Any non-blank not_place value keeps only rows with no place. Otherwise a.item_no =
            // b.item_no drops items that lack a stock-target row, so the left join to b acts as an
            // inner join.
            if (conditions.ContainsKey("not_place")
                     && !string.IsNullOrEmpty(conditions["not_place"].ToObject<string>().Trim()))
            {
                whereBuild.Append(" AND isnull(place.place_no,'')='' ");
            }
            else
            {
                whereBuild.Append(" AND a.item_no = b.item_no ");
            }

            // The LIKE matches a substring because GetParams wraps the value in %. This test must
            // match GetParams exactly, or @branch_no is referenced without being declared.
            if (conditions.ContainsKey("branch_no")
                     && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereBuild.Append(" AND info.branch_no like @branch_no ");
            }

            if (conditions.ContainsKey("item_no")
                    && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereBuild.Append(" AND a.item_no like @item_no ");
            }

            if (conditions.ContainsKey("item_name")
                   && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                whereBuild.Append(" AND a.item_name like @item_name ");
            }

            if (conditions.ContainsKey("place_no")
             && !string.IsNullOrEmpty(conditions["place_no"].ToObject<string>().Trim()))
            {
                // The place filter is inlined rather than parameterized. Values split on '|'
                // become an exact-match IN list with quotes doubled, e.g. "A01|B'2" gives
                // 'A01','B''2'; an empty segment such as in "A01|" adds ''.
                string phone_nos = conditions["place_no"].ToObject<string>().Trim();

                string[] phone_nosString = phone_nos.Split('|');

                string sql_Phon = string.Empty;

                foreach (var _no in phone_nosString)
                {
                    sql_Phon += "'" + _no.Replace("'", "''") + "',";
                }

                if (!string.IsNullOrEmpty(sql_Phon))
                {
                    whereBuild.Append(" AND place.place_no in (" + sql_Phon.TrimEnd(',') + ") ");
                }
            }
            #endregion

            // True only when the Look_Other_Stock setting is "1"; the default is "0".
            bool isLook = base.SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1";

            #region 其他检查

            // Consulted only for a non-area login at branch 0000.
            bool superGrant_flag = operGntSrv.SuperGrant_flag(currentOperId);
            // Operator "1001" gets no branch-scope fragment at all.
            if (currentOperId != "1001")
            {
                // The result is put straight inside IN(...), so it must already be SQL list or
                // subquery text. Only the area-login case uses it.
                string sql = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                #region MyRegion

                if (isAreaLogin)
                {
                    // Area login limits rows to the granted branches that have header 0000 and a
                    // trade_type other than '1'.
                    whereBuild.Append(" AND info.branch_no IN(" + sql + ") and info.branch_header='0000' and info.trade_type!='1' ");
                }
                else
                {
                    // 总部
                    if (currentBranchNo == "0000")
                    {
                        // Without the super grant, branch 0000 sees only branches headed by 0000
                        // with a trade_type other than '1'. With it, no branch filter is added.
                        if (!superGrant_flag)
                        {
                            whereBuild.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                        }
                    }
                    else
                    {
                        // Quotes are doubled because the branch number is concatenated into the
                        // SQL text below.
                        string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");

                        // A header branch sees the branches under it, plus itself when its own
                        // trade_type is '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereBuild.Append(" and info.branch_no in (select branch_no from t_bd_branch_info   with(nolock) where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        }
                        else
                        {
                            if (isLook)
                            {
                                // If the current branch's header is 0000, rows from any non-0000
                                // branch with trade_type other than '1' are allowed. Rows from
                                // branches sharing the current branch's header are allowed too.
                                whereBuild.Append(" and (('0000'=(select branch_header from t_bd_branch_info   with(nolock) where branch_no='" + safeBranchNo + "') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + safeBranchNo + "')))");
                            }
                            else
                            {
                                // Otherwise only the operator's own branch is shown.
                                whereBuild.Append(" and info.branch_no = '" + safeBranchNo + "' ");
                            }
                        }
                    }
                }
                #endregion
            }
            #endregion

            #region 权限控制
            // The data-right filter applies only when price data authorization is switched on.
            var usePriceDataAuthorization = this.UsePriceDataAuthorization();

            if (usePriceDataAuthorization)
            {
                DataRightType type = 0;
                String rightData = null;
                // rightData is inserted unquoted into IN lists, so it must already be SQL literal
                // text.
                bool isPriceClsGrant = base.CheckDataGrant(currentOperId, out type, out rightData);
                if (isPriceClsGrant)
                {
                    if (type == DataRightType.Brand)
                    {
                        var brand_one = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With setting "1", brands must match exactly. Otherwise the first one or
                        // two characters are matched, e.g. a rightData of '1','23' matches brands
                        // 1xxxx and 23yyy.
                        if (brand_one == "1")
                        {
                            whereBuild.AppendFormat(" AND (a.item_brand IN({0})) ", rightData);
                        }
                        else
                        {
                            whereBuild.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", rightData);
                        }
                    }
                    else if (type == DataRightType.Cls)
                    {
                        // Class rights match on the one- or two-character class prefix, the same
                        // way as brands.
                        whereBuild.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", rightData);
                    }
                }
                else
                {
                    // Without a data grant, 1=2 makes the report return no rows.
                    whereBuild.Append(" AND 1=2");
                }
            }
            #endregion

            // An empty fragment leaves just "WHERE 1=1" in the template.
            var sqlwhere = whereBuild.Length > 0 ? whereBuild.ToString() : "";

            string sql2 = string.Format(sb_sql.ToString(), sqlwhere);

            return sql2;
        }
        /// <summary>
        /// 获取sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // An empty string means the report has no summary query.
            return "";
        }

        /// <summary>
        /// 获取排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Rows are sorted by item_no when no sort is requested.
            return "item_no";
        }

        /// <summary>
        /// 获取sql语句参数
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            // Parameters exist only for the LIKE clauses; not_place, place_no and the branch-scope
            // values are written straight into the SQL.
            List<System.Data.SqlClient.SqlParameter> sqlParameters = new List<System.Data.SqlClient.SqlParameter>();

            if (conditions.ContainsKey("branch_no")
                    && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // For example, "01" becomes "%01%".
                sqlParameters.Add(new System.Data.SqlClient.SqlParameter("@branch_no", "%" + conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no")
                    && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new System.Data.SqlClient.SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name")
                   && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new System.Data.SqlClient.SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }

            return sqlParameters;
        }
        #endregion

        /// <summary>
        /// 设置库位
        /// </summary>
        /// <param name="item_no"></param>
        /// <param name="place_no"></param>
        /// <param name="branch_no"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SetPlaceNo(string item_no, string place_no, string branch_no, ref string msg)
        {
            // Only the first matching row is checked; no row means the item is not set up in that
            // branch.
            var item = base.Repository.t_im_stock_target.FirstOrDefault(c => c.item_no == item_no && c.branch_no == branch_no);

            if (item != null)
            {
                string strSql = "";

                // string.Equals also treats two nulls as equal, so setting a null place on a row
                // whose place is null is rejected.
                if (string.Equals(item.place_no, place_no))
                {
                    msg = "[" + place_no + "]库位已设置过此商品，不能重复设置！";
                    return false;
                }
                else
                {
                    // The UPDATE touches every row for this item and branch, not only the row read
                    // above.
                    strSql = " update t_im_stock_target set place_no = @place_no where item_no = @item_no and branch_no = @branch_no ";

                    // Null arguments are bound as empty strings, so that no parameter is left
                    // without a value.
                    System.Data.SqlClient.SqlParameter[] sqlParameters =
                    {
                        new System.Data.SqlClient.SqlParameter("@place_no", place_no ?? ""),
                        new System.Data.SqlClient.SqlParameter("@item_no", item_no ?? ""),
                        new System.Data.SqlClient.SqlParameter("@branch_no", branch_no ?? "")
                    };

                    // ExecuteSqlCommand returns the number of rows affected.
                    int userNum = Repository.Database.ExecuteSqlCommand(strSql, sqlParameters);

                    // Both branches return true; only msg tells a changed row apart from an
                    // unchanged one.
                    if (userNum != 0)
                    {
                        msg = "修改成功！";
                        return true;
                    }
                    else
                    {
                        msg = "修改失败！";
                        return true;
                    }
                }
            }
            else
            {
                // A missing stock-target row returns false, with a message naming the item and
                // branch.
                msg = "[" + item_no + "]商品在[" + branch_no + "]仓库下未设置库位！";
                return false;
            }
        }
    }
}
