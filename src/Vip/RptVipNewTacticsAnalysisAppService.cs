/*
 * A monthly analysis report runs pr_tactics_analysis for a year and a branch prefix, then reads
 * ##RptVipNewTacticsAnalysis into RptVipNewTacticsAnalysisDTO rows sorted by sort_id. The select
 * derives two ratios from the count columns and guards against division by zero. Export overrides
 * the base behaviour. It queries with the conditions and an optional time, rejects an empty
 * result, prefixes the month column title with the year, and writes an Excel file whose columns
 * are ordered by orderIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Core;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipNewTacticsAnalysisAppService : BaseReportAppService<RptVipNewTacticsAnalysisDTO>
    {
        /// <summary>
        /// Only year and branchNo are read. Unlike the evaluation services, no NULL default is
        /// added for a missing key.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo,bool isAreaLogin,string currentAreaNo)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            if (conditions.ContainsKey("year"))
            {
                // The year is passed as a string and is not trimmed.
                spParams.Add(new SqlParameter("@year", conditions["year"].ToObject<string>()));
            }
            if (conditions.ContainsKey("branchNo"))
            {
                // The branch number is trimmed and given a trailing %, so "01" matches every
                // branch starting with "01".
                spParams.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            return spParams;
        }
        protected override string GetSPSqlString()
        {
            return "exec pr_tactics_analysis @year=@year,@branch_no=@branch_no;";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin, string currentAreaNo)
        {
            // one_percent and two_percent divide each count by n_vip_num. A zero n_vip_num yields
            // 0 instead of a division error, and a null count is treated as 0.
            return @"select 
                        sort_id,
                        month,
                        n_vip_num,
                        saledate_one_num,
                        saledate_two_num,
                        case when n_vip_num=0 then 0 else isnull(saledate_one_num,0)/isnull(n_vip_num,0) end  as one_percent,
                        case when n_vip_num=0 then 0 else isnull(saledate_two_num,0)/isnull(n_vip_num,0) end  as two_percent
                    from ##RptVipNewTacticsAnalysis";
        }
        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Rows follow sort_id, not month, when no other sort is given.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sort_id asc";
        }
        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="sum">合计信息</param>
        /// <param name="sort">排序字段</param>
        /// <param name="asc">是否正序</param>
        /// <param name="columns">列定义信息</param>
        /// <param name="conditions">参数</param>
        /// <param name="currentOperId">当前操作员ID</param>
        /// <param name="currentBranchNo">当前门店编号</param>
        /// <param name="currentBranchTradeType">当前门店贸易类型</param>
        /// <param name="filePath">导出文件路径</param>
        /// <param name="error">错误信息</param>
        public override bool Export(string sort, bool asc, ReportSumDTO<RptVipNewTacticsAnalysisDTO> sum, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            // Every failure inside the block, including a missing "year" condition when titles are
            // built, is caught and returned as false with the exception message in error.
            try
            {
                DateTime? time = null;
                // The time comes from the sum object when there is one; otherwise null is passed
                // on to Query.
                if (sum != null)
                    time = sum.time;

                // Passing null for the first two Query arguments fetches the list in one call
                // instead of a page.
                List<RptVipNewTacticsAnalysisDTO> list = this.Query(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);

                // An empty result returns false with the message "没有数据导出！" and no file is created.
                if (list.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                else
                    HandleExportDatas(list);
                // Changes the caller's ExcelColumn objects in place. A month column titled T with
                // year Y becomes "Y年T", and a second export with the same list would add the
                // prefix again.
                foreach (ExcelColumn col in columns)
                {
                    if (col.field.Equals("month"))
                    {
                        col.title = conditions["year"].ToObject<string>() + "年" + col.title;
                    }
                }

                // The formatter and style maps come from the base class helpers and go to
                // createExcel together with the ordered columns.
                Dictionary<string, ExcelColumnFormatter> formatter = CreateExcelColumnFormatterDic();
                Dictionary<string, string> styler = CreateExcelColumnStyleDic();
                // Sorting by orderIndex fixes the column order in the spreadsheet, whatever order
                // the caller supplied.
                List<ExcelColumn> cols = columns.OrderBy(e => e.orderIndex).ToList<ExcelColumn>();
                filePath = createExcel(list, cols, formatter, styler, conditions);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }

    /// <summary>
    /// One row per month: a member count, two follow-up counts and the two ratios computed in the
    /// select. The counts are decimal, so the ratio columns keep fractional values.
    /// </summary>
    public class RptVipNewTacticsAnalysisDTO : BaseReportDTO
    {
        private int _sort_id;
        private string _month;
        private decimal _n_vip_num;
        private decimal _saledate_one_num;
        private decimal _saledate_two_num;
        private decimal _one_percent;
        private decimal _two_percent;

        public int sort_id
        {
            get { return _sort_id; }
            set { _sort_id = value; }
        }
        public string month
        {
            get { return _month; }
            set { _month = value; }
        }
        public decimal n_vip_num
        {
            get { return _n_vip_num; }
            set { _n_vip_num = value; }
        }
        public decimal saledate_one_num
        {
            get { return _saledate_one_num; }
            set { _saledate_one_num = value; }
        }
        public decimal saledate_two_num
        {
            get { return _saledate_two_num; }
            set { _saledate_two_num = value; }
        }
        public decimal one_percent
        {
            get { return _one_percent; }
            set { _one_percent = value; }
        }
        public decimal two_percent
        {
            get { return _two_percent; }
            set { _two_percent = value; }
        }
    }
}
