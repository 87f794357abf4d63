/*
 * Reports stock and recent sales for one item at a branch, grouping branch numbers by their first
 * four characters. Filter values from the dictionary are trimmed and sent as SQL parameters, and
 * the requesting user's branch is used when none is given. One raw SQL query joins stock rows with
 * a ten-day sales summary and can add the stock held at a delivering branch. If that query finds
 * nothing and a delivering branch was given, a single zeroed row carrying only that branch's stock
 * total is returned instead.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 业务实现
    /// </summary>
    public partial class CommonAppService
    {
        /// <summary>
        /// 查询库存信息
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <returns></returns>
        public virtual List<MSaleInfoDTO> MQueryItemSaleInfo(Dictionary<string, dynamic> dicQueryParams, string currentOperId, string currentBranchNo)
        {

            List<MSaleInfoDTO> ResultsMSaleInfo = new List<MSaleInfoDTO>();
            #region  拼接sql
        

            // Parameters are added only for filters that were supplied; the SQL text below refers
            // to them by these names.
            List<SqlParameter> paramsCollection = new List<SqlParameter>();
            StringBuilder sbr = new StringBuilder();

            if (dicQueryParams.ContainsKey("item_no") && !string.IsNullOrEmpty(dicQueryParams["item_no"].ToObject<string>().Trim()))
            {
                paramsCollection.Add(new SqlParameter("@item_no", dicQueryParams["item_no"].ToObject<string>().Trim()));
            }
            if (dicQueryParams.ContainsKey("branch_no") && !string.IsNullOrEmpty(dicQueryParams["branch_no"].ToObject<string>().Trim()))
            {
                paramsCollection.Add(new SqlParameter("@branch_no", dicQueryParams["branch_no"].ToObject<string>().Trim()));
            }
            else {
                // Without a branch filter, the query runs for the caller's own branch.
                paramsCollection.Add(new SqlParameter("@branch_no", currentBranchNo));
            }
            if (dicQueryParams.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(dicQueryParams["d_branch_no"].ToObject<string>().Trim()))
            {
                paramsCollection.Add(new SqlParameter("@d_branch", dicQueryParams["d_branch_no"].ToObject<string>().Trim()));
            }
            // Null sales from the outer join become 0, so branches with stock but no recent sales
            // still report zero.
            sbr.Append("select left(a.branch_no,4) as branch_no, a.stock_qty,isnull(b.avgsale_qty,0) as avgsale_qty,isnull(b.sale_qyt,0) as  sale_qyt ");
           
            if (dicQueryParams.ContainsKey("d_branch_no")&&!string.IsNullOrEmpty(dicQueryParams["d_branch_no"].ToObject<string>().Trim())) {

                // This column is added only when a delivering branch is given, because @d_branch
                // exists only then.
                sbr.Append(",ISNULL((select sum(ISNULL(stock_qty,0))  from	t_im_branch_stock where left(branch_no,4)=@d_branch and item_no=@item_no ),0) as deliver_qty ");
            }


            sbr.Append("  from t_im_branch_stock a ");
            // avgsale_qty is the net sold quantity (sales minus returns) divided by 10; for
            // example, 25 net units give 2.5.
            sbr.Append(" left outer join  ( select branch_no,CONVERT(decimal(16,4),isnull(sum(pos_qty-pos_ret_qty),0)) as sale_qyt,CONVERT(decimal(16,4),isnull(sum(pos_qty-pos_ret_qty),0)/10) as avgsale_qty ");
            // Dates are cut to 10-character yyyy-mm-dd strings, so the window runs from the day
            // ten days back through today.
            sbr.Append(" from t_da_jxc_daysum   where item_no=@item_no and branch_no=@branch_no  and oper_date>= CONVERT(varchar(10),DATEADD(D,-10,GETDATE()),121) and oper_date<=CONVERT(varchar(10),GETDATE(),121) ");
            sbr.Append(" group by branch_no )b ");
            // Stock rows for all branch numbers sharing a four-character prefix each join the same
            // sales summary row.
            sbr.Append(" on left(a.branch_no,4)=b.branch_no ");
            sbr.Append(" where left(a.branch_no,4)=@branch_no and item_no=@item_no ");
            #endregion
      

            // Rows map to MSaleInfoDTO by column name, so the SQL aliases must match the DTO
            // property names.
            List<MSaleInfoDTO> dataResults = Repository.Database.SqlQuery<MSaleInfoDTO>(sbr.ToString(), paramsCollection.ToArray()).ToList();

            if (dataResults != null && dataResults.Count > 0)
            {
                ResultsMSaleInfo.AddRange(dataResults);
            }
            else {
                // With no stock rows and no delivering branch, the method returns an empty list.
                if (dicQueryParams.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(dicQueryParams["d_branch_no"].ToObject<string>().Trim()))
                {
                    var _jgz = new
                    {
                        d_branch_no = (string)dicQueryParams["d_branch_no"].ToObject<string>().Trim(),
                        item_no = (string)dicQueryParams["item_no"].ToObject<string>().Trim()
                    };
                    // The trimmed values are copied into an object first, so the LINQ query uses
                    // them as fixed values.
                    var results = Repository.t_im_branch_stock.Where(t => t.branch_no.Substring(0, 4).Equals(_jgz.d_branch_no) && t.item_no.Equals(_jgz.item_no));

                    var results2 = new List<MSaleInfoDTO>();
                    MSaleInfoDTO msale = new MSaleInfoDTO();
                    var resultsGz = results.ToList();
                    if (resultsGz != null && resultsGz.Count() > 0)
                    {
                        // The stock of every matching row at the delivering branch is added into
                        // one total.
                        msale.deliver_qty = resultsGz.Sum(p=>p.stock_qty);
                    }
                    else
                    {
                        msale.deliver_qty = new decimal(0);
                    }
                    // The branch has no stock rows here, so its stock and sales fields are all set
                    // to zero.
                    msale.stock_qty = new decimal(0);

                    msale.sale_qyt = new decimal(0);

                    msale.avgsale_qty = new decimal(0);

                    results2.Add(msale);

                    ResultsMSaleInfo.AddRange(results2);

                
                }
            }

            // The list holds either the SQL rows, one fallback row, or nothing.
            return ResultsMSaleInfo;
        }
    }
}
