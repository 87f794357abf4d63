/*
 * Produces a detail report of sale lines from t_rm_saleflow. Each line is joined to item, item
 * class, branch and pay-flow rows, and to operator, salesman and member rows where they exist, and
 * carries its original value and the gap between original and actual money. GetSqlString fills {0}
 * with optional filters, whose parameters GetParams adds under the same keys and non-blank test.
 * It fills {1} with a prefix of the caller's branch written straight into the text. Dates travel
 * as day strings compared with the day part of oper_date. The sum list and default sort use the
 * select's aliases.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class STRptQueryByDetailAppService  : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<STRptQueryByDetailDTO>
    {

        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            StringBuilder sbSql = new StringBuilder();
            // source_money is source_price times sale_qnty, and zr_money is that minus sale_money.
            // For example, price 10, quantity 3 and money 27 give 30 and 3. The inner join keeps
            // only sale rows that have a t_rm_payflow row with flow_id 1 and the same flow_no,
            // branch and operator. The left joins keep rows with no matching operator, salesman or
            // member, giving NULL names. Convert(char(10), oper_date, 120) yields the yyyy-mm-dd
            // text of the day, so the date tests compare whole days as strings.
            sbSql.Append(@"                                      
        SELECT distinct t_rm_saleflow.flow_id,   
         t_rm_saleflow.flow_no,   
         t_rm_saleflow.branch_no,
         t_bd_branch_info.branch_name,   
         t_rm_saleflow.item_no,   
         t_rm_saleflow.source_price,   
	 t_rm_saleflow.source_price * t_rm_saleflow.sale_qnty AS source_money,   
         t_rm_saleflow.source_price * t_rm_saleflow.sale_qnty - t_rm_saleflow.sale_money as zr_money,
         t_rm_saleflow.sale_price,   
         t_rm_saleflow.sale_qnty,   
         t_rm_saleflow.sale_money,   
         t_rm_saleflow.sell_way,   
         t_rm_saleflow.oper_id, 
         t_sys_operator.oper_name,   
         t_rm_saleflow.sale_man, 
         t_rm_saleman.sale_name,  
         t_rm_saleflow.oper_date,   
         t_bd_item_info.item_subno,   
         t_bd_item_info.item_clsno,   
		 t_bd_item_cls.item_clsname,
         t_bd_item_info.item_name,   
         t_bd_item_info.item_size,   
      	 t_bd_item_info.pro_code1,
			t_bd_item_info.pro_code2,
			t_bd_item_info.pro_code3,
			t_bd_item_info.pro_code4,
			t_bd_item_info.pro_code5,
			t_bd_item_info.pro_code6,
			t_rm_saleflow.maf_price_memo,
			t_rm_saleflow.memo,
         IsNull(t_rm_saleflow.suit_flag,'N') as suit_flag,
			isnull(t_rm_saleflow.maf_add_price,0) as maf_add_price,
			card_id = t_rm_vip_info.card_id,
			vip_name = t_rm_vip_info.vip_name,
			card_no = t_rm_vip_info.card_no
    FROM t_rm_saleflow left join t_sys_operator on t_rm_saleflow.oper_id=t_sys_operator.oper_id
					left join t_rm_saleman on t_rm_saleman.sale_id=t_rm_saleflow.sale_man
					left join t_rm_vip_info on t_rm_saleflow.card_id = t_rm_vip_info.card_id,   
         t_bd_item_info,   
         t_rm_payflow,dbo.t_bd_item_cls,
         t_bd_branch_info  
   WHERE ( Convert(char(10),t_rm_saleflow.oper_date,120) >=@beginDate) and 
         ( Convert(char(10),t_rm_saleflow.oper_date,120) <=@endDate) and
         (( t_rm_saleflow.item_no = t_bd_item_info.item_no ) and
  ( t_bd_item_info.item_clsno = t_bd_item_cls.item_clsno ) and
         ( t_rm_saleflow.branch_no = t_bd_branch_info.branch_no ) and
         ( t_rm_saleflow.flow_no = t_rm_payflow.flow_no ) and
         ( t_rm_payflow.branch_no = t_rm_saleflow.branch_no ) and
         ( t_rm_payflow.oper_id = t_rm_saleflow.oper_id ) and
			( t_rm_payflow.flow_id=1 ) ) and
         ( t_rm_saleflow.suit_flag in('N','Y')) and
			  ( t_rm_saleflow.branch_no LIKE '{1}'  {0} )  

          ");
            sql = sbSql.ToString();
            //【根据条件】
            String sqlWhere = "";
            // Every fragment carries its own leading AND, so any subset can follow the branch LIKE
            // inside the same parentheses in the order added here.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere = @"  AND t_rm_saleflow.branch_no LIKE @branch_no";
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlWhere += @" and t_bd_item_info.item_subno like @item_subno  ";
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlWhere += @" and t_bd_item_info.item_clsno like @item_clsno  ";
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlWhere += @" and t_rm_saleflow.item_no like @item_no  ";
            }
            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {
                sqlWhere += @" and t_bd_item_info.main_supcust like @main_supcust  ";
            }

            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                sqlWhere += @" and t_rm_saleflow.flow_no like @flow_no  ";
            }

            // For current operator id "1001" the branch is emptied, so the {1} pattern becomes "%"
            // and rows of every branch pass.
            if (currentOperId == "1001")
            {
                currentBranchNo = "";
            }
            // The branch goes into a quoted literal rather than a parameter. Doubling each single
            // quote keeps it inside that literal, null becomes empty, and the trailing % gives a
            // prefix match: branch "01" yields LIKE '01%'.
            var data = string.Format(sql, sqlWhere, (currentBranchNo ?? "").Replace("'", "''") + "%");
            return data;
        }

        protected override string GetSumSqlString()
        {
            // The SUMs name aliases of the select, including the computed source_money and
            // zr_money, so alias changes there must be repeated here.
            return "SUM(sale_money) AS sale_money,SUM(source_money) AS source_money,SUM(sale_qnty) AS sale_qnty ,SUM(zr_money) AS zr_money  ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            var dateBegin = new DateTime(1900, 1, 1, 0, 0, 0);
            var dateEnd = new DateTime(9999, 1, 1, 0, 0, 0);
            //时间参数
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                // With no usable begin date the default stands and, once formatted, still lets
                // every day through.
                if (date.HasValue) dateBegin = date.Value;
            }
            // Only the yyyy-MM-dd day is sent, matching the day text in the select; begin day D
            // therefore includes all of D from its first sale.
            paras.Add(new SqlParameter("@beginDate", dateBegin.ToString("yyyy-MM-dd")));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    //[忽略结束时间]，后台可统一判断，消除外部对统一格式的依赖，如选择结束日期为今日，统一查询到时分秒数最大数值
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // This time and the 23:59:59 adjustment below are lost when the value is
                        // formatted to a day, so the end day is the only part the query sees.
                        dateEnd = time.Value;//如果结束时间大于等于当天，返回系统当时时间，将对该条件失效
                    }
                    else
                    {
                        dateEnd = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            // The day string is compared with <= against the day text, so end day D takes in every
            // sale made on D.
            paras.Add(new SqlParameter("@endDate", dateEnd.ToString("yyyy-MM-dd")));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // Each filter value gets a trailing % like the branch: item_subno "12" matches
                // "12", "120" and "12A".
                paras.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@main_supcust", conditions["main_supcust"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                // flow_no is matched by prefix too, so one value can select several sale flows
                // that share its leading characters.
                paras.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim()+"%"));
            }

            return paras;
        }

        protected override string GetDefaultSort()
        {
            // Rows are ordered by the sale time column oper_date unless another sort is requested.
            return "oper_date";
        }
    }
}
