/*
 * Turns a dictionary of JSON filter conditions into SQL parameters for a daily purchase report on
 * items, and also supplies the SUM column list and the default sort column to the generic purchase
 * report base class. GetParams adds a parameter only for a condition whose key is present and
 * whose trimmed text is not empty. Most text filters get a trailing % so they can serve as prefix
 * patterns. A supplier code written in brackets is matched exactly instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RptPurchaseDayQueryItemAppService : Pur.BasePurchaseReportAppService<RptPurchaseDayQueryItemDTO>
    {
        /// <summary>
        /// Returns one SELECT fragment that sums every quantity and amount column under its own
        /// name, so totals keep the same column names as the detail rows.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(pi_qty) AS pi_qty, SUM(return_qty) AS return_qty,
                     SUM(pi_amt) AS pi_amt,SUM(return_amt) AS return_amt,
                     SUM(give_qty) AS give_qty,SUM(sub_amt_tax) AS sub_amt_tax,SUM(sub_amt_notax) AS sub_amt_notax,
                     SUM(plus_amt) AS plus_amt,SUM(sub_qty) AS sub_qty,
                     SUM(sub_amt) AS sub_amt,SUM(sale_amt) AS sale_amt";
        }

        /// <summary>
        /// The time argument matters only for an end date of today or later; all other conditions
        /// come from the dictionary alone.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();

                // Used only when the token is non-empty text but converts to a null date.
                DateTime begin = new DateTime(1900, 1, 1, 0, 0, 0);

                if (beginDate != null)
                {
                    begin = (DateTime)beginDate;
                }

                paramList.Add(new SqlParameter("@beginDate", begin));
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();

                // Used only when the end date converts to null.
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);

                if (endDate != null)
                {
                    // DateTime.Now.Date is today at midnight, so any end date from today onward
                    // counts here. In that case the supplied time replaces the whole end of day.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        end = (DateTime)time;
                    }
                    else
                    {
                        // A past end date at midnight is stretched to 23:59:59 on that day, so
                        // rows from the whole day are included.
                        end = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                paramList.Add(new SqlParameter("@endDate", end));
            }
           
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // The trailing % turns the trimmed branch code into a prefix, so "01" becomes
                // "01%".
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                // Unlike the other parameters, which take their SQL type from the value, this one
                // is fixed as varchar of size 40. The value includes the added %.
                SqlParameter param = new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 40);
                param.Value = conditions["item_no"].ToObject<String>().Trim() + "%";
                paramList.Add(param);
            }
            //采购员
            if (conditions.ContainsKey("order_man") && !String.IsNullOrEmpty(conditions["order_man"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_type") && !String.IsNullOrEmpty(conditions["sheet_type"].ToObject<String>().Trim()))
            {
                // Sheet type gets no %, so it is passed as the exact trimmed value.
                paramList.Add(new SqlParameter("@sheet_type", conditions["sheet_type"].ToObject<String>().Trim()));
            }

            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim() + "%"));
            }
            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_noStr = conditions["supcust_no"].ToObject<string>().Trim();
                // Input of the form "[code]name" uses only the exact code, so "[S01]Name" gives
                // Substring(1, 4 - 1) = "S01" with no %. Any other text becomes a prefix pattern.
                if (supcust_noStr.IndexOf('[') == 0 && supcust_noStr.Contains('[') && supcust_noStr.Contains(']'))
                {
                    supcust_noStr = supcust_noStr.Substring(1, supcust_noStr.IndexOf(']') - 1);
                    paramList.Add(new SqlParameter("@supcust_no", supcust_noStr));
                }
                else
                {
                    paramList.Add(new SqlParameter("@supcust_no", supcust_noStr + "%"));
                }
            }

            //区域

            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<String>().Trim() + "%"));
            }
            // Holds between zero and ten parameters, one for each supplied condition.
            return paramList;
        }
        /// <summary>
        /// 检查供应商是否存在
        /// </summary>
        /// <param name="supcust_no">供应商编码</param>
        /// <param name="supcust_flag">供应商类型 1是主供商 0是订货供应商</param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no,string supcust_flag) {
            // Returns true when at least one supplier row matches both the code and the flag.
            var repository = new EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository();

            string Sql = @"SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";

            // Null arguments are sent as empty strings, so each parameter always has a value.
            List<t_bd_supcust_info> reslut = repository.Database.SqlQuery<t_bd_supcust_info>(Sql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();

            // Only whether rows exist matters, so duplicate matches still give true.
            if (reslut.Count == 0)
            {
                return false;
            }
            else {
                return true;
            }
        }
        protected override string GetDefaultSort()
        {
            // Report rows are ordered by work_date unless another order is chosen.
            return "work_date";
        }
    }
}
