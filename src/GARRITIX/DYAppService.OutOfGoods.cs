/*
 * Fills supplier names and purchase fields into item DTOs, reads item sale flags, and logs sheet
 * deletions for DYAppService. The DTO conversion runs one supplier query for the whole list and
 * edits each DTO in place. The flag checks read one row each and return false when no row exists.
 * The deletion log is written after the base deletion, and only when a system setting turns it on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService
    {
        // 2018-10-08  要订成订单，一次性查完供应商名称
        private List<DYItemDTO> Convert2ItemDTO_New(List<DYItemDTO> items)
        {
            // These codes become a Contains filter, so all suppliers come back from one query
            // instead of one query per item.
            var main_sups = items.Select(s => s.main_supcust).ToList();
            var infos = from sup in (from e in Repository.t_bd_supcust_info
                                     where e.supcust_flag == "S"
                                     select e)
                        where sup.supcust_flag == "S" && main_sups.Contains(sup.supcust_no)
                        select new { main_supcust = sup.supcust_no, main_supcustname = sup.sup_name };
            // 2015-04-08  使用键值对字典，提升查询效率
            var supDic = infos.ToDictionary(k => k.main_supcust, v => v.main_supcustname);
            foreach (var info in items)
            {
                // An item whose supplier code has no matching "S" row keeps whatever
                // main_supcustname it already had.
                if (supDic.ContainsKey(info.main_supcust))
                {
                    info.main_supcustname = supDic[info.main_supcust];
                }
                // Purchase spec, purchase tax and average cost overwrite the general fields, and
                // null pro codes become empty strings. The same list instance is returned.
                info.spec = info.purchase_spec;
                info.tax = info.purchase_tax;
                info.pro_code7 = info.pro_code7 ?? "";
                info.pro_code8 = info.pro_code8 ?? "";
                info.pro_code9 = info.pro_code9 ?? "";
                info.cost_price = info.avg_cost;
            }
            return items;
        }

        public bool IsOutOfGoods(string itemNo, string branchNo)
        {
            var item = (from u in Repository.t_pc_branch_price
                        where u.branch_no == branchNo && u.item_no == itemNo
                        select u).FirstOrDefault();
            // When no branch price row matches this branch and item, the result is false rather
            // than an error.
            return item != null && item.sale_flag == "2";
        }
        public bool IsitemInfoOutOfGoods(string itemNo)
        {
            var item = (from u in Repository.t_bd_item_info
                        where u.item_no == itemNo
                        select u).FirstOrDefault();
            return item != null && item.sale_flag == "2";
        }
        public bool IsNoBuyOfGoods(string itemNo, string branchNo)
        {
            var item = (from u in Repository.t_pc_branch_price
                        where u.branch_no == branchNo && u.item_no == itemNo
                        select u).FirstOrDefault();
            // Uses the same lookup as IsOutOfGoods but tests for flag "3".
            return item != null && item.sale_flag == "3";
        }


        protected override void AfterDelete(string sheetNo, string operId, string branchNo)
        {
            // The base deletion runs first, so the log entry is only reached if that call returns
            // without throwing.
            base.AfterDelete(sheetNo, operId, branchNo);

            // The setting defaults to "0", so logging stays off unless dy_del_record is set to
            // "1".
            var f = _sysSetSrv.GetSystemValByVarId("dy_del_record", "0",true) == "1";
            if (f)
            {
                var log = new t_sys_operator_log
                {
                    oper_date = DateTime.Now,
                    oper_id = operId,
                    computer_name = System.Environment.MachineName.ToUpper(),
                    trans_no = "要货单",
                    branch_no = branchNo,
                    modify_type = "D",
                    modify_values = sheetNo,
                    table_name = "t_pm_sheet_master",
                    memo = "后台数据库日志",
                    description = "删除成功",
                };


                // Save commits the log row here; when the setting is off, nothing is written.
                Repository.Add(log);
                Repository.Save();
            }
        }
    }
}
