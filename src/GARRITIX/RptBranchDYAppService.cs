/*
 * Produces a cross-tab report of approved DY order sheets, with one row per item and, for each
 * branch visible to the login, a quantity column and a box column. GetSqlString assembles the
 * pivot query in three string.Format passes and QueryBranch decides which branches become columns.
 * GetParams binds the filter values the query refers to, and GetGridColumnsDynamic and
 * GetDynamicSumSqlString describe the matching grid columns and totals row. All of them use the
 * aliases dynamic{id} and dynamic_box{id}, so they agree only while QueryBranch returns the same
 * branches for the same login and branch class. CustomizeColumns then applies system and
 * per-operator column settings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Data;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 导出要货单打印清单
    /// </summary>
    public class RptBranchDYAppService : BaseReportAppService<BaseReportDTO>
    {
        /// <summary>
        /// Returns the full report SQL, using the @ parameter names that GetParams binds. Lines of
        /// approved DY sheets are joined to item, supplier-mapping and supplier data and grouped
        /// per item and four-character branch prefix. They are then pivoted first on quantity and
        /// then on boxes, and finally folded into one row per item.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
           
            // Real supplier names are shown only for head office 0000 or for a branch whose
            // GetIsSupVisible value is "1". Otherwise every row gets the literal '****' and
            // sup_name is left out of the inner GROUP BY.
            bool isSupBranch = false;
            BranchService branchSrv = new BranchService();
            if (currentBranchNo == "0000" || branchSrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                isSupBranch = true;
            }

            var branch_clsNo = "";
            //valNum 数量小数位数
            var valNum = 0;
            // Quantity decimal places come from the quantity format. "0.00" splits into "0" and
            // "00", so valNum is 2 and quantities are cast to decimal(18,2). A format with no dot
            // keeps valNum at 0.
            string formatString = SysSettingSrv.GetQtyFormat();//获取数量格式
            if (formatString.Split('.').Length > 1)
            {
                valNum = formatString.Split('.')[1].Length;
            }

            // The template has nine numbered slots that are filled over three string.Format
            // passes, each pass renumbering the slots it leaves for the next. {1} and {6} take the
            // pivot column lists, {4} the supplier-name expression and {8} the outer SUM list. {0}
            // and {7} take the quantity and box totals. {2}, {3} and {5} become the filters, an
            // empty post-pivot condition and the supplier-join condition. Text substituted in an
            // early pass must contain no braces, because later passes parse it again.
            StringBuilder builder = new StringBuilder();
            builder.Append("select item_name,item_no,item_size,unit_no,item_clsname,sup_name,{8} from (");
            builder.Append("select *,{7} from(");
            // box is the summed quantity divided by purchase_spec, with the cast done first: 36
            // units with purchase_spec 12 give 3 boxes. A null or 0 purchase_spec makes box equal
            // to the quantity. 'dynamic' and 'dynamic_box' joined to the first four characters of
            // the branch number are the keys the pivots spread into columns.
            builder.Append("SELECT *,{0} FROM (select i.item_name,i.item_no,i.item_size,(case isnull(i.purchase_spec,0) when 0 then CAST(sum(pd.real_qty) as decimal(18," + valNum + ")) else CAST(sum(pd.real_qty) as decimal(18," + valNum + "))/i.purchase_spec end) as box" +
                ",i.unit_no,dbo.fn_get_cls_name(i.item_clsno) as item_clsname,'dynamic'+left(p.branch_no,4) as branch_no,'dynamic_box'+left(p.branch_no,4) as branch_box ");
            builder.Append(",CAST(sum(pd.real_qty) as decimal(18," + valNum + ")) as real_qty,sup_name = {4} from t_pm_sheet_detail pd left join t_pm_sheet_master p on pd.sheet_no=p.sheet_no  ");
            builder.Append("left join t_bd_item_info i on pd.item_no=i.item_no  ");
            // The alias n exists only when a branch class filter is given. The WHERE fragment on
            // n.branch_clsno is added under the same check further down, so the two must stay
            // paired.
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                builder.Append(@"left join t_bd_branch_info n on p.branch_no=n.branch_no  ");
                branch_clsNo = conditions["branch_clsno"].ToString();
            }
            // b is the main-supplier mapping row for the four-character branch prefix, and slot
            // {5} later adds to this join condition. With no match, ISNULL falls back to the
            // item's main_supcust, and the inner join drops lines whose resolved supplier has no
            // record flagged 'S'. Only approved DY sheets pass, and slot {2} later receives the
            // filters.
            builder.Append(@" LEFT JOIN t_bd_branch_mainsup b ON b.branch_no=LEFT(p.branch_no,4) AND b.item_no = pd.item_no {5}
                              inner JOIN t_bd_supcust_info sup ON sup.supcust_no = ISNULL(b.supcust_no,i.main_supcust) AND sup.supcust_flag = 'S'  where p.trans_no ='DY' AND p.approve_flag='1' {2}  ");
            // Grouping on the first four characters merges all branch numbers sharing that prefix
            // into one column. sup.sup_name is grouped only when names are shown, because
            // otherwise the selected value is a constant.
            builder.Append("group by i.item_no,i.item_name,left(p.branch_no,4),i.item_clsno,i.item_size,i.purchase_spec,i.unit_no" + (isSupBranch ? ",sup.sup_name" : "") + "   ");
            // The first pivot spreads real_qty into [dynamic{id}] columns and slot {0} totals
            // them. The second pivot spreads box into [dynamic_box{id}] columns and slot {7}
            // totals those. Rows whose quantity total is null or not above 0 are dropped.
            builder.Append(@" ) AS P PIVOT ( SUM(real_qty) FOR p.branch_no IN ({1}) ) AS T where 1=1 {3}) as u PIVOT ( SUM(box) FOR u.branch_box IN ({6}) ) as w where isnull(dynamic_total,0)>0");
            // After both pivots each row still belongs to one branch, because branch_box and box
            // differ per branch. This GROUP BY, with the SUM list in slot {8}, folds those rows
            // into one row per item.
            builder.Append(") x group by item_name,item_no,item_size,unit_no,item_clsname,sup_name");
            string retSql = builder.ToString();
            // This branch list decides the pivot columns. GetGridColumnsDynamic and
            // GetDynamicSumSqlString must see the same list, or their fields and totals do not
            // line up with these columns.
            List<BranchDTO> branch = QueryBranch(currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, currentOperId, branch_clsNo);
            if (branch != null && branch.Count > 0)
            {
                string str = string.Empty;
                string str_box = string.Empty;
                string strFormat = string.Empty;
                foreach (var m in branch)
                {
                    // For ids 0001 and 0002, str becomes [dynamic0001],[dynamic0002] once the
                    // leading comma is trimmed, and str_box is built the same way with
                    // dynamic_box. strFormat sums each column under its own name, and its trailing
                    // comma is used up by the two total sums appended next.
                    str += ",[dynamic" + m.id + "]";
                    str_box += ",[dynamic_box" + m.id + "]";
                    strFormat += "sum([dynamic" + m.id + "]) as [dynamic" + m.id + "],sum([dynamic_box" + m.id + "]) as [dynamic_box" + m.id + "],";
                }
                str = str.TrimStart(',').ToString();
                str_box = str_box.TrimStart(',').ToString();
                strFormat += "sum(dynamic_total) as dynamic_total,sum(dynamic_box_total) as dynamic_box_total";
                // In the first pass, each slot not filled now is written back as a lower-numbered
                // placeholder. Afterwards {0} is the quantity total, {1} the filters, {2} the
                // post-pivot condition, {3} the supplier-join condition and {4} the box total.
                retSql = string.Format(retSql, "{0}", str, "{1}", "{2}", isSupBranch ? "sup.sup_name" : "'****'", "{3}", str_box, "{4}", strFormat);
            }
            if (branch != null && branch.Count > 0)
            {
                string str_total = string.Empty;
                string str_box_total = string.Empty;
                foreach (var x in branch)
                {
                    // The totals add every branch column, counting null as 0. For 0001 and 0002
                    // this gives ISNULL([dynamic0001],0)+ISNULL([dynamic0002],0) AS dynamic_total
                    // once the trailing plus is trimmed. The box total is built the same way.
                    str_total += "ISNULL([dynamic" + x.id + "],0)+";
                    str_box_total += "ISNULL([dynamic_box" + x.id + "],0)+";
                }
                str_total = str_total.TrimEnd('+').ToString();
                str_total = str_total + " AS dynamic_total";
                str_box_total = str_box_total.TrimEnd('+').ToString();
                str_box_total = str_box_total + " AS dynamic_box_total";
                // The second pass fills both totals and shifts the rest down again. That leaves
                // {0} for the filters, {1} for the post-pivot condition and {2} for the supplier
                // join, which the final Format fills.
                retSql = string.Format(retSql, str_total, "{0}", "{1}", "{2}", str_box_total);
            }
            else
            {
                // With no branches, the pivots still need an IN list, so the columns [dynamic] and
                // [dynamic_box] are used and both totals are the constant 0. The filter
                // isnull(dynamic_total,0)>0 then removes every row, and the report comes back
                // empty. The later slots end up in the same positions as in the other path.
                retSql = string.Format(retSql, "{0}", "[dynamic]", "{1}", "{2}", isSupBranch ? "sup.sup_name" : "'****'", "{3}", "[dynamic_box]", "{4}", "sum(dynamic_total) as dynamic_total,sum(dynamic_box_total) as dynamic_box_total");
                retSql = string.Format(retSql, "0 AS  dynamic_total", "{0}", "{1}", "{2}", "0 AS  dynamic_box_total");
            }

            // whereSql goes into the inner WHERE after the fixed sheet conditions. whereSql1 goes
            // only into the supplier-mapping join condition, so it changes which supplier a line
            // resolves to rather than filtering lines by itself.
            StringBuilder whereSql = new StringBuilder();//参数sql 
            StringBuilder whereSql1 = new StringBuilder();//店铺权限截取
            bool isHavebranch = false;


            //查询条件
            if (conditions.ContainsKey("branch_no_to") && !String.IsNullOrEmpty(conditions["branch_no_to"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND p.branch_no like @branch_no_to ");
                isHavebranch = true;
            }
            //查询条件
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND p.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND p.oper_date <= @endDate ");
            }

            // Item class, number and name filters match by prefix through the %-suffixed
            // parameters from GetParams.
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSql.Append(string.Format(" AND i.item_clsno LIKE @item_clsno"));
            }

            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND i.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_name") && !String.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND i.item_name LIKE @item_name");
            }
            // This fragment depends on the n join added under the same condition near the top of
            // the method.
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND n.branch_clsno LIKE @branch_clsno");
            }

            // Filters on the resolved supplier, whether it came from the branch mapping or from
            // the item's main supplier.
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND sup.supcust_no LIKE @supcust_no");
            }
            //店铺权限过滤
            //查询条件过滤得供应商仅门店显示选中
            //首先判断总部,如果查看门店直接截取
            if (currentBranchNo == "0000" && !isHavebranch)
            {
                whereSql1.Append(" and b.branch_no='0000' ");
            }

            // isStop true leaves out sheets whose order_status is 3. This is literal text, so no
            // parameter is needed.
            if (conditions.ContainsKey("isStop") && conditions["isStop"].ToObject<bool>())
            {
                whereSql.Append(" AND p.order_status != 3 ");
            }


            // When data authorization is on, an operator with a grant is limited by brand or by
            // item class. An operator without a grant gets the always-false AND 1=2, so the report
            // is empty. With the setting off, no data-right filter is added, and a grant of any
            // other right type adds nothing.
            bool branchDataAuthorization =  UsePriceDataAuthorization();
            bool grant_flag = CheckDataGrant(currentOperId, out DataRightType dataRightType, out string dataRightRefTable);
            if (branchDataAuthorization)//供应商数据权限  加启用 又有 数据量权限就走供应商权限
            {
                if (grant_flag)
                {
                    if (dataRightType == DataRightType.商品品牌)
                    {
                        // If brand_one_level_6bit is "1", the whole brand code is matched against
                        // the granted list. Otherwise a brand passes when its first two or first
                        // one characters are in the list, so brand 0312 passes with 03 or 0
                        // granted.
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_one_level_6bit == "1")
                        {
                            whereSql.AppendFormat(@" AND (i.item_brand IN({0})) ", dataRightRefTable);
                        }
                        else
                        {
                            whereSql.AppendFormat(@" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", dataRightRefTable);
                        }
                    }
                    else if (dataRightType == DataRightType.商品分类)
                    {
                        // Item class is matched on its first two or first one characters: class
                        // 0105 passes when 01 or 0 is granted.
                        whereSql.AppendFormat(@" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataRightRefTable);
                    }
                }
                else
                {
                    whereSql.Append(" AND 1=2");
                }
                
            }
            // In the final pass the filters go into the inner WHERE, the post-pivot condition
            // stays empty, and the supplier join receives whereSql1.
            retSql = string.Format(retSql, whereSql.ToString(), "", whereSql1.ToString());//动态列总和
            return retSql;
        }

        protected override string GetSumSqlString()
        {
            return null;
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            List<SqlParameter> p = new List<SqlParameter>();
            //查询条件
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime tmpBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime != null) tmpBeginDate = (DateTime)beginTime;
                p.Add(new SqlParameter("@beginDate", tmpBeginDate));
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime tmpENdDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime != null)
                {
                    tmpENdDate = (DateTime)endTime;
                }
                p.Add(new SqlParameter("@endDate", tmpENdDate));
            }
            if (conditions.ContainsKey("branch_no_to") && !String.IsNullOrEmpty(conditions["branch_no_to"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@branch_no_to", conditions["branch_no_to"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_name") && !String.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            return p;
        }


        /// <summary>
        /// Returns null for a null or empty dictionary and an empty list when QueryBranch finds no
        /// branch. Otherwise it gives one column per branch when dy_stop_box is "1", or else a
        /// quantity column followed by a box column. orderIndex continues from num, so num 3 with
        /// two branches and box columns gives 4, 5, 6, 7.
        /// </summary>
        public List<GridColumnDTO> GetGridColumnsDynamic(Dictionary<string, object> dic, int num, string branch_clsNo = "")
        {
            if (dic == null || dic.Count <= 0) return null;
            //添加 ？判断conditions["Name"],不然之前的可能会报错
            var loginBranchNo = (dic.ContainsKey("loginBranchNo") && dic["loginBranchNo"] != null) ? dic["loginBranchNo"].ToString() : null;
            var loginTradeType = (dic.ContainsKey("loginTradeType") && dic["loginTradeType"] != null) ? dic["loginTradeType"].ToString() : null;
            var isArea = (dic.ContainsKey("isArea") && dic["isArea"] != null) ? SIConverter.TryBool(dic["isArea"].ToString()) : false;
            var areaNo = (dic.ContainsKey("areaNo") && dic["areaNo"] != null) ? dic["areaNo"].ToString() : null;
            var currentOperId = (dic.ContainsKey("currentOperId") && dic["currentOperId"] != null) ? dic["currentOperId"].ToString() : null;
            List<BranchDTO> branch = QueryBranch(loginBranchNo, loginTradeType, isArea, areaNo, currentOperId, branch_clsNo);
            if (branch == null || branch.Count <= 0) return new List<GridColumnDTO>();
            var cols = new List<GridColumnDTO>();
            var stopBox = _sysSetSrv.GetSystemValByVarId("dy_stop_box", "0", true) == "1";//不显示箱数列
            if (stopBox)
            {
                branch.ForEach(p =>
                {
                    num++;
                    // The field dynamic{id} is the alias the pivot and the outer SUM list in
                    // GetSqlString produce, and branch_clsNo carries each branch's class.
                    cols.Add(new GridColumnDTO
                    {
                        flag = "RptBranchDY",
                        field = "dynamic" + p.id,
                        title = p.name,
                        width = 130,
                        align = "left",
                        halign = "center",
                        formatter = "qty",
                        editor = "",
                        sortable = true,
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        styler = "",
                        orderIndex = num,
                        branch_clsNo = p.branch_clsno,
                        isbranch = "1"
                    });
                });
            }
            else
            {
                branch.ForEach(p =>
                {
                    num++;
                    cols.Add(new GridColumnDTO
                    {
                        flag = "RptBranchDY",
                        field = "dynamic" + p.id,
                        title = p.name + "要货数量",
                        width = 130,
                        align = "left",
                        halign = "center",
                        formatter = "qty",
                        editor = "",
                        sortable = true,
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        styler = "",
                        orderIndex = num,
                        branch_clsNo = p.branch_clsno,
                        isbranch = "1"
                    });   
                    // The second increment keeps each box column directly after its branch's
                    // quantity column.
                    num++;
                    cols.Add(new GridColumnDTO
                    {
                        flag = "RptBranchDY",
                        field = "dynamic_box" + p.id,
                        title = p.name + "要货箱数",
                        width = 130,
                        align = "left",
                        halign = "center",
                        formatter = "qty",
                        editor = "",
                        sortable = true,
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        styler = "",
                        orderIndex = num,
                        branch_clsNo = p.branch_clsno,
                        isbranch = "1"
                    });
                });
            }
            return cols;
        }


        /// <summary>
        /// Applies the system width rules first, then the operator's saved settings for this grid.
        /// A column whose flag and field match a saved row takes that row's width, order,
        /// visibility, print flag and title; other columns keep their defaults. With an empty
        /// operId or gridFlag, or no saved rows, only the system rules apply.
        /// </summary>
        public void CustomizeColumns(string gridFlag, string operId, List<GridColumnDTO> retCols)
        {
            //处理系统设置
            DealSystemSetting(gridFlag, retCols);
            using (var db = new EvmetorRepository())
            {
                if (!string.IsNullOrEmpty(operId) && !string.IsNullOrEmpty(gridFlag))
                {
                    var gridSettingList = db.Query<t_sys_grid_column_setting, int?>(t => t.flag == gridFlag && t.operId == operId, p => p.orderIndex, true).ToList();
                    // With no saved rows for this operator and grid, the method returns and the
                    // columns keep their defaults.
                    if (!gridSettingList.Any()) return;
                    foreach (var col in retCols)
                    {
                        // Matching needs both flag and field. When several saved rows fit one
                        // column, the first in the query's orderIndex ordering is used.
                        var setting = gridSettingList.FirstOrDefault(e => e.flag == col.flag && e.field == col.field);
                        if (setting == null)
                        {
                            continue;
                        }
                        col.width = setting.width;
                        col.orderIndex = setting.orderIndex;
                        // A stored hidden of "0" means visible; any other value, null included,
                        // hides the column.
                        col.hidden = setting.hidden == "0" ? false : true;
                        col.isPrint = setting.isPrint;

                        col.title = setting.title;
                    }
                }
            }

        }


        /// <summary>
        /// Only SelectItemGrid is adjusted. For item number, size, sub number and name, a setting
        /// of 0 removes the column, a value above 1 becomes its width (150 gives width 150), and 1
        /// keeps the current width.
        /// </summary>
        private void DealSystemSetting(string gridFlag, List<GridColumnDTO> cols)
        {
            if (gridFlag != "SelectItemGrid")
                return;
            // All four columns are found before any is removed, so the order of the removals below
            // does not matter.
            var ItemNoWidth = SysSettingSrv.ItemNoSetting();
            var itemNoCol = cols.FirstOrDefault(p => p.field == "item_no");
            var ItemNameWidth = SysSettingSrv.ItemNameSetting();
            var itemNameCol = cols.FirstOrDefault(p => p.field == "item_name");
            var ItemSizeWidth = SysSettingSrv.ItemSizeSetting();
            var itemSizeCol = cols.FirstOrDefault(p => p.field == "item_size");
            var ItemSubWidth = SysSettingSrv.ItemSubnoSetting();
            var ItemSubCol = cols.FirstOrDefault(p => p.field == "item_subno");
            if (itemNoCol != null)//货号
            {
                if (ItemNoWidth == 0)
                {
                    cols.Remove(itemNoCol);
                }
                else if (ItemNoWidth > 1)
                {
                    itemNoCol.width = ItemNoWidth;
                }
            }
            if (itemSizeCol != null)//配码
            {
                if (ItemSizeWidth == 0)
                {
                    cols.Remove(itemSizeCol);
                }
                else if (ItemSizeWidth > 1)
                {
                    itemSizeCol.width = ItemSizeWidth;
                }
            }
            if (ItemSubCol != null)//明细
            {
                if (ItemSubWidth == 0)
                {
                    cols.Remove(ItemSubCol);
                }
                else if (ItemSubWidth > 1)
                {
                    ItemSubCol.width = ItemSubWidth;
                }
            }
            if (itemNameCol != null)//品名
            {
                if (ItemNameWidth == 0)
                {
                    cols.Remove(itemNameCol);
                }
                else if (ItemNameWidth > 1)
                {
                    itemNameCol.width = ItemNameWidth;
                }
            }
        }

        /// <summary>
        /// Builds the SUM list for the totals row: the two totals first, then a quantity sum and a
        /// box sum per branch. It returns an empty string when QueryBranch finds no branch. Login
        /// values missing from whereCondition stay empty strings.
        /// </summary>
        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            string currentBranchNo = string.Empty;
            string currentBranchTradeType = string.Empty;
            string currentAreaNo = string.Empty;
            string currentOperId = string.Empty;
            bool isAreaLogin = false;
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null) currentBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null) currentBranchTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null) isAreaLogin = SIConverter.TryBool(whereCondition["isArea"]);
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null) currentAreaNo = whereCondition["areaNo"].ToString();
                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null) currentOperId = whereCondition["currentOperId"].ToString();
            }

          

            var branch_clsNo = "";
            // The branch class comes from conditions exactly as in GetSqlString, so QueryBranch
            // yields the same columns the pivot produced.
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                branch_clsNo = conditions["branch_clsno"].ToString();
            }
            List<BranchDTO> branch = QueryBranch(currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, currentOperId, branch_clsNo);
            if (branch == null || branch.Count <= 0) return string.Empty;
            string retSql = "SUM(dynamic_total) AS dynamic_total,SUM(dynamic_box_total) AS dynamic_box_total,";
            foreach (var m in branch)
            {
                // For branch 0001 this appends SUM(dynamic0001) AS
                // dynamic0001,SUM(dynamic_box0001) AS dynamic_box0001, and the last comma is
                // trimmed afterwards.
                retSql += "SUM(dynamic" + m.id + ") AS dynamic" + m.id+",SUM(dynamic_box" + m.id + ") AS dynamic_box" + m.id + ",";
            };
            retSql = retSql.TrimEnd(',');
            return retSql;
        }


        /// <summary>
        /// Copies each top-level property of data into a dictionary by name, and a null object
        /// gives an empty dictionary. JObject names are unique, so Add meets no duplicate key.
        /// </summary>
        protected Dictionary<string, JToken> CreateDic(JObject data)
        {
            Dictionary<string, JToken> retDic = new Dictionary<string, JToken>();
            if (data == null) return retDic;
            foreach (var j in data.Properties())
            {
                retDic.Add(j.Name, j.Value);
            }
            return retDic;
        }

        /// <summary>
        /// Returns open branches (IsClose not "1", trade_type not "5") that the login may see, each
        /// with its apply branch number and name. The list is narrowed to one branch class when
        /// branch_clsNo is given. The query runs inside one repository context that is disposed on
        /// return, so results are materialized with ToList before leaving.
        /// </summary>
        public List<BranchDTO> QueryBranch(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string currentOperId, string branch_clsNo)
        {
            using (var db = new EvmetorRepository())
            {
                var query = db.t_bd_branch_info.Where(b => b.IsClose != "1" && b.trade_type != "5");
                // An area login keeps branches whose class starts with the area number: for area
                // 01, class 0103 matches because its first two characters are 01.
                if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                {
                    query = query.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                    var subBranch = db.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();

                }
                else
                {
                    if (loginBranchNo.Trim() != "0000")
                    {
                        if (loginTradeType == "1")
                        {
                            // For a trade type 1 login, the list holds the login's own branches by
                            // their first four characters, branches whose branch_header is the
                            // login branch, and every branch of trade type 0 or 2.
                            query = query.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim() || e.trade_type == "0" || e.trade_type == "2");
                        }
                        else if (loginTradeType == "2")
                        {
                            //零售商店
                        }
                        else
                        {
                            // Any other trade type sees only branches whose first four characters
                            // equal the login branch number, while trade type 2 gets no filter
                            // beyond the base one.
                            query = query.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }

                    }
                    else
                    {
                        // At head office, operator 1001 sees every open branch that passed the
                        // base filter; other operators are checked for a super grant.
                        if (currentOperId != "1001")//管理员没限制
                        {
                            var chainStoreBranches = db.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                            IOperGrantService IOperGrantSrv = new OperGrantService();
                            bool isSuperGrant = IOperGrantSrv.SuperGrant_flag(currentOperId);
                            if (!isSuperGrant)
                            {
                                // Without a super grant, only branches headed by 0000 that are not
                                // trade type 1 remain, and only if their four-character prefix is
                                // not the number of any trade type 1 branch.
                                query = query.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            }
                        }
                    }
                }
                // Left join of each branch to the branch named in its apply_branch_no. A branch
                // with no match still appears, with null apply_branch_no and apply_branch_name,
                // and rows with a null or empty branch_no are left out of the joined side.
                var dbQuery = query
                     .GroupJoin(db.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null), t => t.apply_branch_no, b => b.branch_no, (t, l1) => new { t = t, left1 = l1 })
                     .SelectMany(h => h.left1.DefaultIfEmpty(), (h, l1) => new BranchDTO
                     {
                         id = h.t.branch_no,
                         name = h.t.branch_name,
                         branch_clsno = h.t.branch_clsno,
                         man = h.t.branch_man,
                         tel = h.t.branch_tel,
                         apply_branch_no = l1.branch_no,
                         apply_branch_name = l1.branch_name,
                     });
                // The branch class filter is an exact match on the projected branch_clsno, applied
                // after the join.
                if (string.IsNullOrEmpty(branch_clsNo))
                {
                    return dbQuery.ToList();
                }
                else
                {
                    return dbQuery.Where(a => a.branch_clsno == branch_clsNo).ToList();
                }
            }
        }


    }
}
