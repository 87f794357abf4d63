/*
 * Handles the approval steps of a sheet service. Before approval, if the system setting
 * Open_Auto_Process is "1", it finds the detail items flagged combine_sta "P" and runs a stored
 * procedure on the sheet number to convert them into component items, leaving a notice in err. It
 * then defers to the base approval, turning any exception into err and false. It also selects the
 * master fields written on approve and stop, loads details by sheet number and prefixes export
 * file names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
   public partial class YDAppService

    {
       /// <summary>
       /// Finds the detail items flagged combine_sta "1". If there are any, it sets err to a notice
       /// listing them, e.g. items A and B give "A,B", and runs pr_pm_combitem on the trimmed sheet
       /// number. It returns true either way, so err is a notice rather than a failure.
       /// </summary>
       private bool CombineStaToComponent(t_pm_sheet_master master, List<t_pm_sheet_detail> details, ref string err)
       {
           var itemNos = details.Select(e => e.item_no).ToList();
           // Contains becomes an SQL IN over the detail item numbers, so empty details match
           // nothing and no procedure runs.
           var query = Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
           var noList = query.ToList();
           if (noList != null && noList.Count > 0)
           {
               var ds = string.Join(",", noList.ToArray());
               err = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品做要货!", ds);
               var pars = new[]
                    {
                       new SqlParameter("@sheet_no",SqlDbType.VarChar, 20)
                   };
               // The sheet number is trimmed before it is bound to a VarChar(20) parameter.
               pars[0].Value = master.sheet_no.Trim();
               int cReturn = Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", pars);
               return true;
           }
           return true;

       }
       /// <summary>
       /// Same flow as the combine check, but it matches combine_sta "P" and runs
       /// pr_pm_autoprocess_combitem.
       /// </summary>
       private bool AutoProcessToComponent(t_pm_sheet_master master, List<t_pm_sheet_detail> details, ref string err)
       {
           var itemNos = details.Select(e => e.item_no).ToList();
           var query = Repository.t_bd_item_info.Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
           var noList = query.ToList();
           if (noList != null && noList.Count > 0)
           {
               var ds = string.Join(",", noList.ToArray());
               err = string.Format("商品【{0}】是自动加工商品，将被转换成成分商品做要货!", ds);
               var pars = new[]
                    {
                       new SqlParameter("@sheet_no",SqlDbType.VarChar, 20)
                   };
               pars[0].Value = master.sheet_no.Trim();
               int cReturn = Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_autoprocess_combitem @sheet_no", pars);
               return true;
           }
           return true;

       }


       #region 审核



       /// <summary>
       /// Gives the base approval logic selectors for approve_flag, confirm_man and work_date.
       /// </summary>
       protected override List<Expression<Func<t_pm_sheet_master, object>>> GetMasterApproveProperties()
       {
           var properties = new List<Expression<Func<t_pm_sheet_master, object>>>();
           properties.Add(e => e.approve_flag);
           properties.Add(e => e.confirm_man);
           properties.Add(e => e.work_date);
           return properties;
       }

       protected override bool BeforeApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
       {
           try
           {
               // The setting defaults to "0", and only the exact value "1" turns on the
               // auto-process conversion.
               if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
               {
                   // As written, AutoProcessToComponent returns true, so control reaches the base
                   // check with err possibly holding the notice.
                   if (!AutoProcessToComponent(master, details, ref err))
                       return false;
               }
               return base.BeforeApprove(master, details, operId, branchNo, ref err);
           }
           catch (Exception ex)
           {
               // The exception message overwrites any notice already placed in err.
               err = ex.Message;
               return false;
           }
       }
       protected override bool AfterApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
       {
           //当前单据需要的审核后操作-如触发器
           return base.AfterApprove(master, details, operId, branchNo, ref err);
       }
       #endregion


       #region 终止


       /// <summary>
       /// Stopping a sheet exposes only order_status.
       /// </summary>
       protected override List<Expression<Func<t_pm_sheet_master, object>>> GetMasterStopProperties()
       {
           var properties = new List<Expression<Func<t_pm_sheet_master, object>>>();
           properties.Add(x => x.order_status);
           return properties;
       }


       #endregion



       public override List<t_pm_sheet_detail> GetDetailBySheetNo(string sheetNo)
       {
           // Matches sheet_no exactly, with no trimming, unlike the procedure calls.
           return Repository.t_pm_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
       }

       public override string GenerateItemDetailsExportFileName(string sheetNo)
       {
           string stand = base.GenerateItemDetailsExportFileName(sheetNo);
           // A fixed prefix is placed in front of the base-generated name.
           stand = "永续配送单" + stand;
           return stand;
       }


   }
}
