/*
 * Pages through item records and returns them as MItemDTO rows, optionally narrowed to items
 * priced for a supplier at a branch. It also checks two system variables that switch services on,
 * and reads one scalar from a database function. The methods share only Repository and do not call
 * each other.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {

        public virtual List<MItemDTO> MQueryItemsNew(Dictionary<string, dynamic> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            var result = new List<MItemDTO>();

            var query = default(IQueryable<t_bd_item_info>);

            // topNum is the page size as well as the row limit, and it defaults to 20 when the
            // caller leaves it out.
            var topNum = 20;
            if (dicQueryParams.ContainsKey("topNum"))
                topNum = System.Convert.ToInt32(dicQueryParams["topNum"]);

            var supNo = "";
            if (dicQueryParams.ContainsKey("supNo"))
                supNo = dicQueryParams["supNo"];

            // An explicit branchNo parameter takes priority over the caller's own branch, but only
            // the supplier join uses this value.
            var branchNo = "";
            if (dicQueryParams.ContainsKey("branchNo"))
                branchNo = dicQueryParams["branchNo"];
            else
                branchNo = currentBranchNo;

            // pageIndex is required and is read as a 1-based number, so a dictionary without it
            // throws KeyNotFoundException.
            int pageIndex = int.Parse(dicQueryParams["pageIndex"]);

            // The base filter is built from currentBranchNo, not from the branchNo resolved above.
            query = GetItemsByBaseWhere(dicQueryParams, currentOperId, currentBranchNo);

            if (!string.IsNullOrEmpty(supNo.Trim()))
            {
                // This join keeps only items that have a branch price row for the first four
                // characters of branchNo whose supplier equals the trimmed supNo.
                query = from q in query
                        join t in Repository.t_pc_branch_price.Where(x => x.branch_no == branchNo.Substring(0, 4))
                        on q.item_no equals t.item_no
                        where t.supcust_no == supNo.Trim()
                        select q;
            }

            // The projection, sort and paging all run in the database. LINQ to Entities needs the
            // OrderBy before Skip. For example, pageIndex 3 with topNum 20 skips 40 rows and
            // returns rows 41 to 60 by item_no.
            var resultlist = query.Select(i => new MItemDTO
            {
                item_no = i.item_no,
                item_subname = i.item_subname,
                item_name = i.item_name,
                item_subno = i.item_subno,
                item_size = i.item_size,
                item_rem = i.item_rem,
                item_supcust = i.item_supcust,
                sale_price = i.sale_price,
                product_area = i.product_area,
                price = i.price,
                package_ratio = i.package_ratio,
                purchase_spec = i.purchase_spec,
                stock_type = i.stock_type,
                purchase_tax = i.purchase_tax,
                vip_price = i.vip_price,
                measure_flag = i.measure_flag,
                valid_days = i.valid_days,
                item_clsno = i.item_clsno,
                item_brand = i.item_brand
            }).OrderBy(t => t.item_no).Skip((pageIndex - 1) * topNum).Take(topNum).ToList();



            // ToList always returns a list, so an empty page simply leaves result empty.
            if (resultlist != null && resultlist.Count > 0)
            {
                result.AddRange(resultlist);
            }

            return result;
        }

        /// <summary>
        /// 判断是否已经开通微信商城服务
        /// </summary>
        /// <returns></returns>
        public bool WapRegisterService()
        {
            bool blnRegisterService = false;

            // The service counts as enabled when this system variable row exists and its value is
            // not blank.
            t_sys_system sysSystem = Repository.t_sys_system.FirstOrDefault(p => p.sys_var_id == "vafunc_26");
            if (sysSystem != null && !string.IsNullOrWhiteSpace(sysSystem.sys_var_value))
            {
                blnRegisterService = true;
            }
            // Demo mode reports the service as enabled even when the variable is missing or blank.
            if (!GlobalContext.Gvar.IsDemo && !blnRegisterService)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 判断是否已经开通店铺订货服务
        /// </summary>
        /// <returns></returns>
        public bool MapRegisterService()
        {
            bool blnRegisterService = false;

            // This follows the same rule as WapRegisterService but reads a different system
            // variable.
            t_sys_system sysSystem = Repository.t_sys_system.FirstOrDefault(p => p.sys_var_id == "vafunc_27");
            if (sysSystem != null && !string.IsNullOrWhiteSpace(sysSystem.sys_var_value))
            {
                blnRegisterService = true;
            }
            if (!GlobalContext.Gvar.IsDemo && !blnRegisterService)
            {
                return false;
            }
            return true;
        }

        public string GetZJM(string code)
        {
            object result = null;//函数的返回值

            //函数调用代码
            var commandText = @"select top 1 dbo.f_get_zjm(@code)";
            // The code is passed as a SQL parameter rather than joined into the command text.
            SqlParameter[] parameters = { new SqlParameter("@code", code)};

            // The context's own connection is opened just for this call, and the finally block
            // closes it whether the call succeeds or throws.
            var connection = Repository.Database.Connection;
            try
            {
                var command = connection.CreateCommand();
                command.CommandText = commandText;
                command.Parameters.AddRange(parameters);
                connection.Open();
                result = command.ExecuteScalar();
                connection.Close();
            }
            catch (Exception ex)
            {
                connection.Close();

                throw ex;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
            }

            // A missing or NULL scalar comes back as an empty string instead of null.
            if (object.Equals(result, null) || object.Equals(result, DBNull.Value))
                return "";

            return result.ToString();
        }

    }
}
