/*
 * Builds a report of daily net sales with one amount column per store, plus its parameters, column
 * sums, grid columns and per-operator column layout. QueryBranch supplies the stores. It keeps
 * open stores of trade type 3 or 8 that fall within the login's area, branch and grant.
 * GetSqlString, GetDynamicSumSqlString and GetGridColumnsDynamic all call it and name each column
 * "dynamic" plus the branch number. GetParams must bind every @branch_noN and date name that
 * GetSqlString writes, and both derive the branch names from SplitBranchNos in the same order.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 门店销售汇总表动态查询
    /// </summary>
    /// <date>2014-07-05</date>
    public class RptBranchSaleTotalAppService : BaseReportAppService<BaseReportDTO>
    {
        /// <summary>
        /// 动态显示门店的销售
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前登录操作员ID</param>
        /// <param name="currentBranchNo">当前登录操作员所属机构</param>
        /// <param name="currentBranchTradeType">当前登录操作员所属机构类型</param>
        /// <param name="isAreaLogin">按区域登录标识</param>
        /// <param name="currentAreaNo">当前登录操作员所区域编号</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var isSupVisible = false;//0不返回总部，1返回总部
            var branchSrv = new BranchService();
            if (currentBranchNo == "0000" || branchSrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                isSupVisible = true;
            }
            // 获取数量的小数位数
            var dotNum = 0;
            var format = SysSettingSrv.GetQtyFormat();
            // The decimal places are the characters after the first dot of the quantity format.
            // "0.00" gives 2, so amounts are cast to decimal(18,2). A format without a dot keeps
            // 0.
            if (format.Split('.').Length > 1)
            {
                dotNum = SysSettingSrv.GetQtyFormat().Split('.')[1].Length;
            }

            StringBuilder stbWhere = new StringBuilder();
            string Branch_no = "";
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                Branch_no = conditions["branch_no"].ToObject<string>().Trim();
                // GetBranchNoParamNames writes one @branch_noN per part of the split. GetParams
                // binds those same parts in the same order, so the names and values line up.
                stbWhere.Append(" AND t_da_jxc_daysum.branch_no in (" + GetBranchNoParamNames(Branch_no) + ") ");
            }
            StringBuilder sql = new StringBuilder();
            //创建PIVOT脚本
            sql.Append(
                "SELECT *,{0} FROM (select 'dynamic' + t_da_jxc_daysum.branch_no AS branch_no" +
                ",oper_date" +
                ",CAST((pos_amt - pos_ret_amt) as decimal(18," + dotNum + ")) AS pos_amt" +
                " FROM dbo.t_da_jxc_daysum inner join t_bd_branch_info on dbo.t_da_jxc_daysum.branch_no=t_bd_branch_info.branch_no where 1=1 and t_bd_branch_info.trade_type IN ('3','8') {2}) AS p " +
                "PIVOT (SUM(p.pos_amt) FOR p.branch_no IN ({1})) AS T");

            string pivot = sql.ToString();

            //获取需要动态显示的机构
            List<BranchDTO> branchList = QueryBranch(currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, currentOperId, Branch_no);
            
            if (branchList != null && branchList.Count > 0)
            {
                string branchs = string.Empty;
                foreach (var item in branchList)
                {
                    var branch = item;
                    // For stores 0101 and 0102 this builds ",[dynamic0101],[dynamic0102]", and the
                    // leading comma is trimmed next.
                    branchs = branchs + ",[dynamic" + branch.id + "]";
                }
                branchs = branchs.TrimStart(',');
                // Keeps {0} literal for the total, fills {1} with the column list and renames the
                // where slot from {2} to {1}.
                pivot = string.Format(pivot, "{0}", branchs, "{1}");
            }

            if (branchList != null && branchList.Count > 0)
            {
                string sum = string.Empty;
                sum += "(";
                foreach (var item in branchList)
                {
                    var branch = item;
                    // ISNULL is needed because PIVOT yields NULL for a store with no rows that
                    // day, and a single NULL would make the whole total NULL.
                    sum += "ISNULL([dynamic" + branch.id + "],0)+";
                }
                sum = sum.TrimEnd('+');
                sum += ") AS dynamic_total";
                // Puts the total into {0} and renames the where slot from {1} to {0}.
                pivot = string.Format(pivot, sum, "{0}");
            }
            else
            {
                // With no stores the PIVOT still needs one column name, so it uses [dynamic], and
                // the total becomes the constant 0.
                pivot = string.Format(pivot, "{0}", "[dynamic]", "{1}");
                pivot = string.Format(pivot,"0 AS  dynamic_total", "{0}");
            }

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // GetParams adds @beginDate and @endDate under these same non-empty checks.
                // Changing one check without the other leaves a name unbound.
                stbWhere.Append(" AND t_da_jxc_daysum.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                stbWhere.Append(" AND t_da_jxc_daysum.oper_date <= @endDate ");
            }

            // The grant clause is appended last and ends up inside the inner select through the
            // where slot.
            var addt = GrantByBranch("t_da_jxc_daysum", "branch_no", conditions, currentOperId, currentBranchNo,currentBranchTradeType, isAreaLogin, currentAreaNo);
            stbWhere.Append(addt);
            // The only placeholder still open is {0} in the inner where clause.
            pivot = string.Format(pivot, stbWhere.ToString());
            return pivot;
        }

        /// <summary>
        /// 拆分门店编号列表
        /// </summary>
        private static List<string> SplitBranchNos(string branchNos)
        {
            // Strips spaces and single quotes around each comma-separated part but keeps empty
            // parts. "0101,,0102" gives three entries and so three parameters, the middle one
            // bound to an empty string.
            return branchNos.Split(',').Select(s => s.Trim().Trim('\'').Trim()).ToList();
        }

        /// <summary>
        /// 生成门店编号的参数名列表
        /// </summary>
        private static string GetBranchNoParamNames(string branchNos)
        {
            // Names follow position in the split, so "'0101','0102'" gives
            // "@branch_no0,@branch_no1".
            return string.Join(",", SplitBranchNos(branchNos).Select((s, idx) => "@branch_no" + idx));
        }

        protected override string GetSumSqlString()
        {
            return null;
        }

        protected override string GetDefaultSort()
        {
            // oper_date is the one column of the pivot result that is not pivoted, so sorting by
            // it lists the days in order.
            return "oper_date";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Parameters are matched by name, so the order in which they are added does not
            // matter. Each name GetSqlString writes must be added under the same condition.
            List<SqlParameter> paramters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? nStartDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the token converts to no value, the lower bound falls back to 1900-01-01.
                DateTime StartDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (nStartDate.HasValue)
                    StartDate = nStartDate.Value;
                paramters.Add(new SqlParameter("@beginDate", StartDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? nEndDate = conditions["endDate"].ToObject<DateTime?>();
                // Likewise an end value that converts to nothing falls back to 9999-01-01, which
                // admits every earlier date.
                DateTime EndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (nEndDate.HasValue)
                {
                    EndDate = nEndDate.Value;
                }
                paramters.Add(new SqlParameter("@endDate", EndDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The same split GetBranchNoParamNames used, so @branch_no0 binds the first part
                // and so on.
                var branchNoList = SplitBranchNos(conditions["branch_no"].ToObject<string>().Trim());
                for (int idx = 0; idx < branchNoList.Count; idx++)
                {
                    paramters.Add(new SqlParameter("@branch_no" + idx, branchNoList[idx]));
                }
            }

            return paramters;
        }
        
        /// <summary>
        /// 获取动态报表列
        /// </summary>
        /// <param name="dic"></param>
        public List<GridColumnDTO> GetGridColumnsDynamic(Dictionary<string, object> dic,int num, string  branchNos = "")
        {
            // A null or empty context returns null, while a context that finds no stores returns
            // an empty list.
            if (dic == null || dic.Count <= 0) return null;

            var loginBranchNo = dic.ContainsKey("loginBranchNo") && dic["loginBranchNo"] != null ? dic["loginBranchNo"].ToString() : null;
            var loginTradeType = dic.ContainsKey("loginTradeType") && dic["loginTradeType"] != null ? dic["loginTradeType"].ToString() : null;
            // isArea is false when the key is missing or null.
            var isArea = dic.ContainsKey("isArea") && dic["isArea"] != null && dic["isArea"].ToString().TryBool();
            var areaNo = dic.ContainsKey("areaNo") && dic["areaNo"] != null ? dic["areaNo"].ToString() : null;
            var currentOperId = dic.ContainsKey("currentOperId") && dic["currentOperId"] != null ? dic["currentOperId"].ToString() : null;

            // branchNos must be the same branch text GetSqlString used, or the headers will not
            // match the pivot columns.
            List<BranchDTO> branchList = QueryBranch(loginBranchNo, loginTradeType, isArea, areaNo, currentOperId, branchNos);
            if (branchList == null || branchList.Count <= 0) return new List<GridColumnDTO>();
            
            List<GridColumnDTO> cols = new List<GridColumnDTO>();

            branchList.ForEach(p =>
                                {
                                    // num is incremented before each add, so with num 3 and two
                                    // stores the orderIndex values are 4 and 5. The caller's value
                                    // is unchanged.
                                    num++;
                                    // The field "dynamic" plus the branch number ties the column
                                    // to the pivot output and to the sums from
                                    // GetDynamicSumSqlString. The title shows the store name.
                                    cols.Add(new GridColumnDTO
                                    {
                                        flag = "RptBranchSaleTotal",
                                        field = "dynamic" + p.id,
                                        title = p.name,
                                        width = 130,
                                        align = "right",
                                        halign = "center",
                                        formatter = "amount",
                                        editor = "",
                                        sortable = true,
                                        hidden = false,
                                        checkbox = false,
                                        isPrint = "1",
                                        styler = "",
                                        orderIndex = num
                                    });
                                });

            return cols;
        }

        /// <summary>
        /// 个性化自定义设置自定义设置 -- 主要是设置列宽，列显隐，列排序 -- 动态查询 
        /// </summary>
        /// <param name="gridFlag">flag 标志</param>
        /// <param name="operId">登录操作人员ID</param>
        /// <param name="retCols">查询列</param>
        public void CustomizeColumns(string gridFlag, string operId, List<GridColumnDTO> retCols)
        {
            //根据系统参数设置，进行列显示控制
            DealSystemSetting(gridFlag, retCols);
            // System settings run first, so a column they remove cannot be brought back by an
            // operator's saved layout.
            using (EvmetorRepository evmetorRepository = new EvmetorRepository())
            {
                #region -- 如果存在登录操作员的自定义设置就按照自定义的设置来返回 --

                // Without an operator id or a grid flag, no saved layout is applied and the
                // columns keep their system-setting state.
                if (!string.IsNullOrEmpty(operId) && !string.IsNullOrEmpty(gridFlag))
                {
                    // Loads every saved row for this grid flag and operator. If there are none,
                    // the columns stay as they are.
                    var setList = evmetorRepository.Query<t_sys_grid_column_setting, int?>(t => t.flag == gridFlag && t.operId == operId, t => t.orderIndex, true).ToList();
                    if (!setList.Any()) return;
                    foreach (var col in retCols)
                    {
                        // A column matches on both flag and field. Dynamic store columns, flagged
                        // RptBranchSaleTotal, pick up a saved row only when gridFlag is that same
                        // flag, and unmatched columns keep their defaults.
                        var setT = setList.FirstOrDefault(e => e.flag == col.flag && e.field == col.field);
                        if (setT == null)
                        {
                            continue;
                        }
                        if (setT != null)
                        {
                            // Width, order, print flag and title are copied as stored, so a saved
                            // title replaces the store name.
                            col.width = setT.width;//宽度
                            col.orderIndex = setT.orderIndex;//排序
                            // Only the stored text "0" shows the column; any other value hides it.
                            col.hidden = setT.hidden == "0" ? false : true;//显隐
                            col.isPrint = setT.isPrint;//打印
                            col.title = setT.title;//列名
                        }
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// 处理系统参数相关的事情
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="cols"></param>
        void DealSystemSetting(string gridFlag, List<GridColumnDTO> cols)
        {
            //选择货品中列显示控制
            if (gridFlag == "SelectItemGrid")
            {
                //货号列
                var ItemNo = SysSettingSrv.ItemNoSetting();
                // All four columns are looked up before any removal, so removing one does not
                // affect finding the others.
                var itemNoColumn = cols.FirstOrDefault(p => p.field == "item_no");
                //商品名称列
                var ItemName = SysSettingSrv.ItemNameSetting();
                var ItemNameColumn = cols.FirstOrDefault(p => p.field == "item_name");
                //规格列
                var ItemSize = SysSettingSrv.ItemSizeSetting();
                var itemSizeColumn = cols.FirstOrDefault(p => p.field == "item_size");
                //子货号列
                var ItemSubno = SysSettingSrv.ItemSubnoSetting();
                var ItemSubnoColumn = cols.FirstOrDefault(p => p.field == "item_subno");

                #region 货品参数

                //货品货号设置
                if (itemNoColumn != null)
                {
                    if (ItemNo == 0)//不显示货号列
                    {
                        cols.Remove(itemNoColumn);
                    }
                    else if (ItemNo > 1)
                    {
                        // A value above 1 becomes the width, and exactly 1 or a negative value
                        // leaves the column unchanged. Size, sub number and name follow the same
                        // rule.
                        itemNoColumn.width = ItemNo;
                    }
                }
                //规格设置
                if (itemSizeColumn != null)
                {
                    if (ItemSize == 0)//不显示规格列
                    {
                        cols.Remove(itemSizeColumn);
                    }
                    else if (ItemSize > 1)
                    {
                        itemSizeColumn.width = ItemSize;
                    }
                }
                //子货号
                if (ItemSubnoColumn != null)
                {
                    if (ItemSubno == 0)//不显示子货号列
                    {
                        cols.Remove(ItemSubnoColumn);
                    }
                    else if (ItemSubno > 1)
                    {
                        ItemSubnoColumn.width = ItemSubno;
                    }
                }
                //商品名称设置
                if (ItemNameColumn != null)
                {
                    if (ItemName == 0)//不显示商品名称列
                    {
                        cols.Remove(ItemNameColumn);
                    }
                    else if (ItemName > 1)
                    {
                        ItemNameColumn.width = ItemName;
                    }
                }
                #endregion
            }

        }

        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions,Dictionary<string,object> whereCondition)
        {
            //动态sql字符串
            string loginBranchNo = string.Empty, loginTradeType = string.Empty,  areaNo = string.Empty,currentOperId=string.Empty;
            bool isArea = false;
            // Missing or null keys keep their empty or false defaults, and the rebuilt context
            // lets QueryBranch return the same stores the pivot used.
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null) loginBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null) loginTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null) isArea = whereCondition["isArea"].TryBool();
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null) areaNo = whereCondition["areaNo"].ToString();
                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null) currentOperId = whereCondition["currentOperId"].ToString();

            }
            string Branch_no = "";
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This text is not trimmed, and QueryBranch matches store numbers as substrings of
                // it.
                Branch_no = conditions["branch_no"].ToString();
            }
            //获取需要动态显示的机构
            List<BranchDTO> branchList = QueryBranch(loginBranchNo, loginTradeType, isArea, areaNo, currentOperId, Branch_no);
            // No stores gives an empty string rather than a SUM list.
            if (branchList == null || branchList.Count <= 0) return string.Empty;
            //表头中的总和
            string totalsum = "SUM(dynamic_total) AS dynamic_total,";
            foreach (var item in branchList)
            {
               totalsum= totalsum + "SUM(dynamic"+item.id+") AS dynamic"+item.id+",";
            }
            // For stores 0101 and 0102 the result is "SUM(dynamic_total) AS
            // dynamic_total,SUM(dynamic0101) AS dynamic0101,SUM(dynamic0102) AS dynamic0102",
            // whose names must equal the pivot columns.
            totalsum = totalsum.TrimEnd(',');
            return totalsum;
        }


        /// <summary>
        /// 根据传递的序列化的json数据，反序列化数据，然后重新生整理成字典返回
        /// </summary>
        /// <param name="data">序列化的json字符串</param>
        /// <returns></returns>
        protected Dictionary<string, JToken> CreateDic(JObject data)
        {
            // JObject property names are unique, so Add never meets a duplicate key, and null
            // input gives an empty dictionary.
            Dictionary<string, JToken> dic = new Dictionary<string, JToken>();
            if (data == null) return dic;
            foreach (JProperty s in data.Properties())
            {
                dic.Add(s.Name, s.Value);
            }
            return dic;
        }


        #region 获取动态列

        /// <summary>
        /// 获取需要动态显示的门店
        /// </summary>
        /// <param name="loginBranchNo"></param>
        /// <param name="loginTradeType"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="currentOperId"></param>
        /// <param name="branchNos"></param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranch(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string currentOperId,string branchNos)
        {
            // The results are materialized with ToList inside the using block, so the query runs
            // before the repository is disposed.
            using (EvmetorRepository evmetorRepository = new EvmetorRepository())
            {
                // Starts from stores whose IsClose is not "1" and whose trade type is 3 or 8, the
                // same trade types the pivot SQL joins on.
                var query = evmetorRepository.t_bd_branch_info.Where(b => b.IsClose != "1" && (b.trade_type == "3" || b.trade_type == "8"));
                List<string> chainStoreBranches;

                //按区域登录：若是按区域登录的话，取出属于该区域下的门店
                if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                {
                    // Area login keeps stores whose branch_clsno starts with the trimmed area
                    // number, so area "01" keeps class "0103". The login branch is then not
                    // consulted.
                    query = query.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                    chainStoreBranches = evmetorRepository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                }
                else
                {
                    #region 判断登录操作员所属机构

                    // Outside area login, a login branch other than 0000 narrows the stores by
                    // branch, while 0000 narrows them only by operator grant.
                    if (loginBranchNo.Trim() != "0000")
                    {
                        // A login of trade type 2 adds no filter and sees every store the base
                        // filter allows.
                        if (loginTradeType == "1")//总店
                        {
                            // Keeps stores whose first four branch_no characters equal the login
                            // branch or whose branch_header is the login branch.
                            query = query.Where(e =>
                                                e.branch_no.Substring(0, 4) == loginBranchNo.Trim() ||
                                                e.branch_header == loginBranchNo.Trim() ||
                                                e.trade_type == "0" || e.trade_type == "2");
                        }
                        else if (loginTradeType == "2")//分店
                        {

                        }
                        else//门店或是其他的
                        {
                            // Any other trade type keeps only stores whose branch_no starts with
                            // the login branch, so login 0101 keeps 0101 and 010102.
                            query = query.Where(e =>
                                                e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                    }
                    else//登录操作员是总部机构
                    {
                        // Operator 1001 keeps the full list, as does any operator for whom
                        // SuperGrant_flag returns true.
                        if (currentOperId != "1001")
                        {
                            chainStoreBranches = evmetorRepository.t_bd_branch_info.Where(e => e.trade_type == "1")
                                .Select(e => e.branch_no).ToList();
                            var _super = new OperGrantService();
                            if (!_super.SuperGrant_flag(currentOperId))
                            {
                                // Other head-office operators see only stores headed by 0000 whose
                                // first four branch_no characters are not the number of a
                                // trade-type 1 branch.
                                query = query.Where(e => e.branch_header == "0000" && e.trade_type != "1" && chainStoreBranches.Contains(e.branch_no.Substring(0, 4))==false);
                            }
                        }
                    }
                    #endregion
                }

                // Left joins each store to the branch named by its apply_branch_no to fill the
                // apply fields. A store with no matching branch is still kept through
                // DefaultIfEmpty.
                var q = query.GroupJoin(evmetorRepository.t_bd_branch_info.Where(s => (s.branch_no != "" && s.branch_no != null)), t => t.apply_branch_no, b => b.branch_no,
                                  (h, t) => new { t1 = h, left1 = t }).SelectMany(joined => joined.left1.DefaultIfEmpty(),
                                  (t, l1) => new BranchDTO
                                  {
                                      id = t.t1.branch_no,
                                      name = t.t1.branch_name,
                                      branch_clsno = t.t1.branch_clsno,
                                      man = t.t1.branch_man,
                                      tel = t.t1.branch_tel,
                                      apply_branch_no = l1.branch_no,
                                      apply_branch_name = l1.branch_name
                                  });

                if (string.IsNullOrEmpty(branchNos))
                {
                    return q.ToList();
                }
                // A non-empty branchNos keeps stores whose id occurs anywhere in that text, so
                // "'0101', '0102'" keeps 0101 and 0102 whatever the quoting or spacing.
                return q.Where(a => branchNos.Contains(a.id)).ToList();
            }
        }
        #endregion
    }
}
