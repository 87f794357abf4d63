/*
 * Serves a fruit-and-vegetable picking workflow in three steps: it builds branch dropdown data
 * filtered by branch class, trade type and login scope, it runs the stored procedure pr_jh_guide
 * to create picking sheets from a list of source sheets, and it lists source sheets that are still
 * free to be referenced. The listing query unions one select per sheet type and drops sheets whose
 * number already appears in t_jh_sheet_master.voucher_list. It then narrows the result by
 * branch-number prefixes and area class prefixes. Both JSON-driven methods fall back to defaults
 * for missing keys, and all data access goes through the inherited Repository. A separate grid
 * spec class appends five column settings, then marks every column in the list sortable.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using Newtonsoft.Json.Linq;
using Quartz.Util;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Application service for picking-guide screens; it keeps no per-call state besides the grant
    /// service created in the constructor.
    /// </summary>
    public class PickingGuideAppService : BaseAppService
    {
        /// <summary>
        /// Used only by LoadBranchByArea to decide whether the operator has the super grant.
        /// </summary>
        IOperGrantService _operGrant;

        public PickingGuideAppService()
        {
            // The grant service is created directly here, so every instance of this service
            // carries its own OperGrantService.
            _operGrant = new OperGrantService();
        }

       

        /// <summary>
		/// 根据当前可登录组织加载下拉框数据
		/// </summary>
		/// <param name="brancNo"></param>
		/// <param name="IsAreaLogin"></param>
		/// <param name="branch_area"></param>
		/// <param name="areaNo"></param>
		/// <returns></returns>
		public object LoadBranchByArea(string brancNo, bool IsAreaLogin, string branch_area, string areaNo, string currentBranchTradeType, string currentOperId)
        {
            // Filters are composed on an IQueryable and run once at the ToList below, so each
            // block adds an AND condition to the earlier ones rather than replacing them.
            IEnumerable<dy<string, string>> selectList;

            // Each '|' part is a class-number prefix; for example "01|02" keeps branches whose
            // branch_clsno starts with "01" or with "02".
            string[] arr = branch_area.Split('|');
            //out_条件（表示打水果单的下拉框，Branches枚举，排除了型配门店：['0','2','3','8','1']）
            string[] searchConditions = new string[] { "0", "2", "3", "8", "1" };

            // Trade types outside the five listed codes never reach the dropdown, whatever the
            // login scope.
            var source = Repository.t_bd_branch_info.Where(x => (arr.Any(a => x.branch_clsno.StartsWith(a)) && searchConditions.Contains(x.trade_type)));

            //“0000” 总部、出货加盟、自营 
            if (brancNo != "0000" && currentBranchTradeType != "1")
            {
                // A branch that is neither "0000" nor of trade type "1" sees only itself.
                source = source.Where(t => t.branch_no == brancNo);
            }
            //型配总部
            if (currentBranchTradeType == "1")
            {
                // A trade type "1" branch sees itself plus every branch whose branch_header points
                // to it.
                source = source.Where(t => t.branch_header == brancNo || t.branch_no == brancNo);
            }

            if (IsAreaLogin)
            {
                // The exception to the narrower filter needs both values together: branch "0000"
                // and operator "1001"; operators holding the super grant also take the else path.
                if (!_operGrant.SuperGrant_flag(currentOperId) && !(brancNo == "0000" && currentOperId == "1001"))
                {
                    //为了支持配销中心绑定特约门店 关联特约门店
                    var temptspecialbraninfo = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").ToList().Select(e => e.branch_no);
                    // Without the grant, the list keeps only branches under header "0000" and
                    // removes trade type "1" branches.
                    source = source.Where(e => e.branch_header == "0000" && e.trade_type != "1");                    
                }
                else
                {
                    // With the grant, trade type "1" branches under header "0000" stay in the
                    // list.
                    source = source.Where(t => t.branch_header == "0000");
                }
            }

            // The database query runs here; an empty result yields an empty sequence, not null.
            IEnumerable<t_bd_branch_info> list = source.ToList();

            // Each pair holds the display name first and the branch number second, in the order
            // the dropdown binding expects.
            selectList = list.Select(x => new dy<string, string>(x.branch_name, x.branch_no));

            return selectList;
        }

        /// <summary>
        /// 生成果蔬打单单据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public bool GenerateJHSheet(Dictionary<string, JToken> data, out string errMsg)
        {
            // errMsg is assigned before anything else so the out parameter is set on every return
            // path, including the exception path.
            errMsg = "";
            int result = 0;
            try
            {                
                string allocateWay = "";
                string sheetList = "";
                string cur_oper_id = "";
                string cur_branch_no = "";             
                string billoption = "";

                // A missing key yields an empty string, which is still passed to the procedure
                // instead of failing early.
                allocateWay = !data.ContainsKey("allocateWay") ? "" : data["allocateWay"].ToObject<string>();
                sheetList = !data.ContainsKey("sheetList") ? "" : data["sheetList"].ToObject<string>();
                cur_oper_id = !data.ContainsKey("cur_oper_id") ? "" : data["cur_oper_id"].ToObject<string>();
                cur_branch_no = !data.ContainsKey("cur_branch_no") ? "" : data["cur_branch_no"].ToObject<string>();
               

                // The procedure's arguments are positional in this text, but each placeholder
                // binds to a SqlParameter by name, so the order of the array below does not
                // matter.
                string sql = @"exec pr_jh_guide @sheet_list,@oper_id,@allocate_way,@cur_branch_no,@msg out";
                SqlParameter[] arraySqlParam = new SqlParameter[]
                {
                     new SqlParameter("@allocate_way", allocateWay),
                     new SqlParameter("@sheet_list", sheetList),
                     new SqlParameter("@oper_id", cur_oper_id),
                     new SqlParameter("@cur_branch_no", cur_branch_no),
                     new SqlParameter("@msg", SqlDbType.VarChar,100)
                };
                // The @msg value is the procedure's message, capped by the 100-character varchar
                // size set above.
                arraySqlParam[4].Direction = ParameterDirection.Output;
                arraySqlParam[4].Value = "";
               
                // ExecuteSqlCommand returns the row count that SQL Server reports for the batch,
                // so success depends on reported affected rows and not on the message.
                result = Repository.Database.ExecuteSqlCommand(sql, arraySqlParam);

                // The message is read even when rows were affected, so a caller can receive text
                // together with true.
                errMsg = arraySqlParam[4].Value.ToString();
                return result > 0;
            }
            catch (Exception e)
            {
                // Any exception, including a JSON conversion failure on a key, ends in false with
                // the exception message.
                errMsg = e.Message;
                return false;
            }            
        }

        /// <summary>
        /// 分页得到所有可引用的水果检品或退货单信息
        /// </summary>
        /// <param name="data"></param>
        /// <param name="pageIndex">当前索引页</param>
        /// <param name="pageSize">当前页记录条数</param>
        /// <param name="total">总记录条数</param>
        /// <returns></returns>
        public List<FruitPickingSheetNoDTO> QueryFruitPickingSheetNoList(Dictionary<string, JToken> data, int? pageIndex, int? pageSize, out int total)
        {
            // total is fixed at 1; the page arguments are never used in this method.
            total = 1;

            string query = "";
            string sheetType = "";
            string branches = "";
            string areas = "";

            query = !data.ContainsKey("query") ? "" : data["query"].ToObject<string>();
            // A missing sheetType becomes "ALL", which takes the three-query branch below.
            sheetType = !data.ContainsKey("sheetType") ? "ALL" : data["sheetType"].ToObject<string>();
            // With no dates given, the window runs from three months before now up to now; for
            // example, a call on 15 June covers 15 March to 15 June, start exclusive and end
            // inclusive.
            var startDate = !data.ContainsKey("startDate") ? System.DateTime.Now.AddMonths(-3) : data["startDate"].ToObject<DateTime>();
            var endDate = !data.ContainsKey("endDate") ? System.DateTime.Now : data["endDate"].ToObject<DateTime>();
            branches = !data.ContainsKey("branches") ? "" : data["branches"].ToObject<string>();
            areas = !data.ContainsKey("areas") ? "" : data["areas"].ToObject<string>();
            string status = !data.ContainsKey("status") ? "" : data["status"].ToObject<string>();//单据状态： 1 已审核 0 未审核 

            // "all" in any letter case means no area filter.
            if ("ALL".Equals(areas.ToUpper()))
            {
                areas = "";
            }

            string sql = "";
            List<string> listSql = new List<string>();
            // In the ALL case all three queries return approved sheets only, and status is
            // ignored.
            if (sheetType == "ALL")
            {
                listSql.Add(@" SELECT sheet_no,branch_no AS branch_no,oper_date as approve_date,confirm_man as approve_man FROM t_pm_sheet_master WHERE trans_no='DY' AND approve_flag='1' and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no ");
                listSql.Add(@" SELECT sheet_no,branch_no AS branch_no,oper_date as approve_date,confirm_man as approve_man FROM t_im_sheet_master WHERE trans_no='DO' AND approve_flag='1' and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no ");
                listSql.Add(@" SELECT sheet_no,branch_no AS branch_no,oper_date as approve_date,confirm_man as approve_man FROM t_wm_sheet_master WHERE (trans_no='SO' OR trans_no='SS') AND approve_flag='1' and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no ");
            }
            else
            {
                // The check is a substring test, so a value such as "DO|SO" adds both the DO and
                // the SO queries.
                if (sheetType.IndexOf("DY") != -1)
                {
                    listSql.Add(@" SELECT sheet_no,branch_no AS branch_no,oper_date as approve_date,confirm_man as approve_man FROM t_pm_sheet_master WHERE trans_no='DY' AND approve_flag='1' and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no ");
                }

                // For DO, only status "1", "0" or "3" adds a query; any other status, including an
                // empty one, adds nothing for this type.
                if (sheetType.IndexOf("DO") != -1)
                {
                    //列出所有的水果打单(获取未审核和已审核的打单)
                    if (status == "1") listSql.Add(@" SELECT sheet_no,branch_no AS branch_no,oper_date as approve_date,confirm_man as approve_man FROM t_im_sheet_master WHERE trans_no='DO' AND approve_flag='1' and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no ");
                    else if (status == "0") listSql.Add(@" SELECT sheet_no,branch_no AS branch_no, null as approve_date,confirm_man as approve_man FROM t_im_sheet_master WHERE trans_no='DO'  AND approve_flag='0'   and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no");
                    else if (status == "3") listSql.Add(@" SELECT sheet_no,branch_no AS branch_no,case approve_flag when '0' then null else oper_date end as approve_date,confirm_man as approve_man FROM t_im_sheet_master WHERE trans_no='DO'  AND approve_flag in('0','1')   and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no");
                }

                // SO follows the same status rule as DO; with "3", unapproved rows get a null
                // approve_date through the CASE expression.
                if (sheetType.IndexOf("SO") != -1)
                {
                    //列出所有的水果退货单(获取未审核和已审核的退货单)
                    if (status == "1") listSql.Add(@" SELECT sheet_no,branch_no AS branch_no,oper_date as approve_date,confirm_man as approve_man FROM t_wm_sheet_master WHERE trans_no='SO' AND approve_flag='1' and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no and (approve_flag=@status or @status='')");
                    else if (status == "0") listSql.Add(@" SELECT sheet_no,branch_no AS branch_no,null as approve_date,confirm_man as approve_man FROM t_wm_sheet_master WHERE trans_no='SO'  AND approve_flag='0'  and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no ");
                    else if (status == "3") listSql.Add(@" SELECT sheet_no,branch_no AS branch_no,case approve_flag when '0' then null else oper_date end as approve_date,confirm_man as approve_man FROM t_wm_sheet_master WHERE trans_no='SO'  AND approve_flag in('0','1')  and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no ");
                }

                // SS always returns approved sheets only, whatever the status.
                if (sheetType.IndexOf("SS") != -1)
                {
                    listSql.Add(@" SELECT sheet_no,branch_no AS branch_no,oper_date as approve_date,confirm_man as approve_man FROM t_wm_sheet_master WHERE trans_no='SS' AND approve_flag='1' and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no ");
                }
            }

            string inAreas = "";
            string inBranches = "";
            StringBuilder swhere = new StringBuilder(); //循环内部累计追加的Where条件，这个会动态设置变化
            StringBuilder sjoin = new StringBuilder(); //循环右连接区域条件临时表 区域+门店目录
            List<SqlParameter> branchParams = new List<SqlParameter>();


            // Without any selected query, sql stays empty and the early return further down
            // applies.
            if (listSql.Count > 0)
            {

                // {0} receives the extra where conditions and {1} the area join. The NOT EXISTS
                // test matches the trimmed sheet number anywhere inside voucher_list, so a number
                // that is a substring of another listed number also counts as used. DISTINCT
                // removes duplicates produced by the union and the joins.
                sql = @"Set ARITHABORT ON  select distinct
m.*,b.branch_name,o.oper_name
from (" + string.Join(" union all ", listSql) + @" ) as m
left join t_bd_branch_info as b on b.branch_no=m.branch_no
left join t_sys_operator o on m.approve_man=o.oper_id {1}
where 1=1 and not exists(select 1 from t_jh_sheet_master where voucher_list like '%'+LTRIM(RTRIM(m.sheet_no))+'%') {0}";

                if (!string.IsNullOrEmpty(branches))
                {
                    // Each branch becomes its own parameter; for example "0001|0002" yields
                    // "left(b.branch_no,4) in (@branch0,@branch1)" with two SqlParameters.
                    var itemInBranches = branches.Split('|').ToList();
                    inBranches = string.Join(",", itemInBranches.Select((x, idx) => "@branch" + idx));
                    branchParams.AddRange(itemInBranches.Select((x, idx) => new SqlParameter("@branch" + idx, x)));
                    if (!string.IsNullOrEmpty(inBranches))
                    {
                        swhere.AppendLine(" and left(b.branch_no,4) in (" + inBranches + ") ");
                    }
                }
                if (!string.IsNullOrEmpty(areas))
                {
                    // Area codes are split on '|' and rejoined with ',', since the SQL splits
                    // @areas on commas.
                    var itemInAreas = areas.Split('|').ToList();
                    inAreas = string.Join(",", itemInAreas);
                    if (!string.IsNullOrEmpty(inAreas))
                    {
                        // The XML trick turns "01,0203" into rows "01" and "0203" (cast to
                        // varchar(20)). The ON clause then keeps branches whose branch_clsno
                        // starts with one of them, comparing as many leading characters as the
                        // code has.
                        sjoin.AppendLine(" inner join ( select v from (select DISTINCT b.v from (select v=cast('<v>'+replace(@areas,',','</v><v>')+'</v>' as xml)) a outer apply (select v=T.C.value('.','varchar(20)') from a.v.nodes('/v') as T(C)) b) as tt) as cc");
                        sjoin.AppendLine(" ON left(b.branch_clsno,len(cc.v))=cc.v");
                    }
                }

            }

            // @areas and @status are always supplied, even when the SQL does not reference them;
            // @sheet_no wraps the trimmed query in % so it matches anywhere in the sheet number.
            SqlParameter[] sqlParams = new SqlParameter[]
            {
                new SqlParameter("@sheet_no",string.IsNullOrEmpty(query) ? "%": "%"+query.Trim()+"%"),
                new SqlParameter("@dateStart",startDate),
                new SqlParameter("@dateEnd", endDate),
                new SqlParameter("@areas", inAreas),
                new SqlParameter("@status", status)//单据状态： 1 已审核 0 未审核 
            };

            // The SQL holds placeholders only when listSql had entries: {0} takes the extra where
            // conditions and {1} takes the area join. If no sheet type matched, sql is empty and
            // an empty list is returned.
            if (string.IsNullOrEmpty(sql))
            {
                return new List<FruitPickingSheetNoDTO>();
            }
            // Formatting happens only after the empty check, so the placeholders are always
            // present when this runs.
            sql = string.Format(sql, swhere.ToString(), sjoin.ToString());

            // Branch parameters are appended only when branches were given, matching the @branchN
            // names written into the where clause.
            var dbQuery = Repository.Database.SqlQuery<FruitPickingSheetNoDTO>(sql, sqlParams.Concat(branchParams).ToArray());
            return dbQuery.ToList();
        }
    }
    /// <summary>
    /// Grid column spec for the "BaseSelectSheetNo" grid; Spec appends columns to the list it is
    /// given, which may already hold others.
    /// </summary>
    public class ZISelectZOSheetNoGridColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            // orderIndex values 2, 4, 5, 6 and 7 set where each added column sits among the grid's
            // columns.
            var wh = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "branch_name",
                title = "仓库",
                width = 60,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 2,
                operId = ""
            };

            var Used_VoucherText = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "Used_VoucherText",
                title = "是否引用",
                width = 60,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };

            // A zero-width hidden column that is not printed, so the Used_Voucher field is present
            // in the grid without being visible.
            var Used_Voucher = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "Used_Voucher",
                title = "",
                width = 0,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "1",
                checkbox = "",
                isPrint = "0",
                styler = "",
                orderIndex = 5,
                operId = ""
            };

            // The column binds field work_date and renders it with the datetime formatter.
            var oper_date = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "work_date",
                title = "操作时间",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "datetime",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            var memo = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "memo",
                title = "备注",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            cols.Add(wh);
            cols.Add(Used_VoucherText);
            cols.Add(Used_Voucher);
            cols.Add(oper_date);
            cols.Add(memo);
            // EnSort runs last, so the empty sortable values set above end up as "1".
            EnSort(cols);
        }
        /// <summary>
        /// Sets sortable to "1" on every column in the list, including columns added before Spec
        /// was called.
        /// </summary>
        public void EnSort(IList<t_sys_grid_column_setting> cols)
        {
            foreach (var item in cols)
            {
                if (item.sortable != "1") item.sortable = "1";
            }
        }
    }
}
