/*
 * Checks that each item number in a comma-separated list has a t_bd_supcust_item row for the
 * chosen supplier with supcust_flag "S". One method checks head-office branch "0000", the other
 * checks a given branch. Both methods return false and put a message in err when no rows match, or
 * when some items lack a row. In that second case the message lists those items. Otherwise they
 * return true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;

using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.Entity;
using System.Data;
using System.Data.SqlTypes;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.Model;
using EVMETOR.ESHOP5.PublicComponent;

using System.Net.Http;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService



    {
        /// <summary>
        /// Uses the fixed head-office branch "0000"; err is written only when the result is false.
        /// </summary>
        private bool ValidateMainSupplyHead(string main_supcust_no, string itemNoList, ref string err)
        {
            var itemNos = new List<string>();
            // itemNoList is split on commas, so the query and the Except below match each item
            // number on its own.
            itemNos.AddRange(itemNoList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            var query = this.Repository.t_bd_supcust_item.Where(i =>
                i.supcust_flag.Equals("S") &&
                i.supcust_no == main_supcust_no &&
                i.Branch_no == "0000"
            ).Where(i => itemNos.Contains(i.item_no)).Select(i => new
            {
                i.supcust_no,
                i.item_no
            });
            var data = query.ToList();

            // An empty or all-comma itemNoList also lands here, because itemNos is empty and the
            // query can match nothing.
            if (!(data.Count > 0))
            {
                err = string.Format("所选供应商在【商品档案--供应商】标签功能中没有任何设定为总部的有效商品，请重新选择供应商！");
                return false;
            }

            var str = "";
            // Stored item numbers are trimmed before comparing, so padded database values still
            // match, but the input items are not trimmed. Except also drops duplicates. Example:
            // itemNos {A,B,C}, rows {A,C} gives str "B,", so err names B.
            var results = itemNos.Except(data.Select(p => p.item_no.Trim()).ToList());
            foreach (var item in results)
            {
                str += item + ",";
            }

            if (!string.IsNullOrEmpty(str))
            {
                // The trailing comma left by the loop is trimmed off before formatting.
                err = string.Format("根据所选供应商，商品【{0}】分别在【商品档案--供应商】标签功能中没有设定分店为总部的设置项，请重新选择对应的商品！", str.Trim(new char[] { ',' }));
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Same rules and steps as ValidateMainSupplyHead, but matched against the branch taken
        /// from main_branch_no.
        /// </summary>
        private bool ValidateMainSupplyBranch(string main_branch_no, string main_supcust_no, string itemNoList, ref string err)
        {
            var itemNos = new List<string>();
            itemNos.AddRange(itemNoList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            // main_branch_no must have at least four characters or Substring throws; for example
            // "000101" gives "0001".
            var Branch_no = main_branch_no.Substring(0, 4);
            var query = this.Repository.t_bd_supcust_item.Where(i =>
                i.supcust_flag.Equals("S") &&
                i.supcust_no == main_supcust_no &&
                i.Branch_no == Branch_no
            ).Where(i => itemNos.Contains(i.item_no)).Select(i => new
            {
                i.supcust_no,
                i.item_no
            });
            var data = query.ToList();

            if (!(data.Count > 0))
            {
                err = string.Format("所选供应商在【商品档案--供应商】标签功能中没有任何设定为所选分店的有效商品，请重新选择供应商！");
                return false;
            }

            var str = "";
            var results = itemNos.Except(data.Select(p => p.item_no.Trim()).ToList());
            foreach (var item in results)
            {
                str += item + ",";
            }

            if (!string.IsNullOrEmpty(str))
            {
                err = string.Format("根据所选供应商，商品[{0}]分别在【商品档案--供应商】标签功能中没有设定所选分店与所选供应商的设置项，请重新选择对应的商品！", str.Trim(new char[] { ',' }));
                return false;
            }
            else
                return true;
        }

    }
}
