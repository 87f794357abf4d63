/*
 * Reports, for a branch and a set of item numbers, the quantity tied up in open unapproved sheets
 * next to the branch's stock quantity. Pending SO and DO lines are combined and summed per trimmed
 * item number, then attached to each item that has a stock row, with zero when nothing is pending.
 */
using Quartz.Util;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService
    {
        public List<PreStockHelp> GetPreStockItems(string sheet_no,string branchNo, List<string> itemnos)
        {
            // Stays empty and is returned as is unless the setting below is "1".
            var reList = new List<PreStockHelp>();
            if (_ssSetSrv.PromptPreStockZero() == "1") {
                 // SO lines count real_qty plus send_qty, with a null send_qty taken as 0; the
                 // sheet being edited is excluded so its own lines are not counted.
                 var newList1 = Repository.t_wm_sheet_detail.Join(Repository.t_wm_sheet_master, d => d.sheet_no, m => m.sheet_no, (d, m) => new { d, m })
                    .Where(t =>  t.m.trans_no== "SO" && t.m.branch_no.Trim() == branchNo && t.m.order_status=="0" && t.m.approve_flag == "0" && itemnos.Contains(t.d.item_no)&& t.m.sheet_no !=sheet_no)
                    .Select(t => new { item_no = t.d.item_no, preStock_Qty = t.d.real_qty + (t.d.send_qty ?? 0) });
                // Unlike the SO query, DO lines count only real_qty and do not exclude sheet_no.
                var newList2 = Repository.t_im_sheet_detail.Join(Repository.t_im_sheet_master, d => d.sheet_no, m => m.sheet_no, (d, m) => new { d, m })
                    .Where(t => t.m.trans_no == "DO" && t.m.branch_no.Trim() == branchNo && t.m.order_status == "0" && t.m.approve_flag == "0" && itemnos.Contains(t.d.item_no))
                    .Select(t => new { item_no =t.d.item_no.Trim(), preStock_Qty = t.d.real_qty });

                var items = Repository.t_bd_item_info.Where(t => itemnos.Contains(t.item_no)).Select(t=>t.item_no.Trim()).ToList();

                var storelist = Repository.t_im_branch_stock.Where(t => t.branch_no.Trim() == branchNo && itemnos.Contains(t.item_no)).ToList();


                // Example: one SO line with real 5 and send 2 plus one DO line with real 3 for the
                // same item give preStock_Qty 10.
                var lastlist = newList1.Concat(newList2).GroupBy(t => t.item_no.Trim())
                    .Select(t1 => new PreStockHelp()
                    {
                        item_no = t1.Key,
                        preStock_Qty = t1.Sum(qq => qq.preStock_Qty)
                    }).ToList();

                // The inner join drops items without a branch stock row, and each matching stock
                // row yields one entry; the group join keeps items with no pending quantity and
                // sets them to 0.
                reList = items.Join(storelist, s => s, ss => ss.item_no.Trim(), (s, ss) => new { s, ss })
                    .GroupJoin(lastlist, a => a.s, p => p.item_no, (a, tempp) => new {
                        chsf=a,tempp = tempp
                    }).SelectMany(a => a.tempp.DefaultIfEmpty(), (a, pp) => new PreStockHelp()
                    { item_no=a.chsf.s,
                        preStock_Qty = pp == null ? 0 : pp.preStock_Qty,
                        stock_qty = a.chsf.ss == null ? 0 : a.chsf.ss.stock_qty
                    }
                    ).ToList();
                
            }
            return reList;
        }
    }
}
