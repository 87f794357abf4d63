/*
 * Header of a LliaoBack document on top of BaseBusinessMasterDTO. It holds department, branch,
 * payment, amount, flag and status fields plus display names, all as plain auto-properties with no
 * logic or cross-checks between them.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Objects.DataClasses;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class LliaoBackMasterDTO:BaseBusinessMasterDTO 
    {
           /// <summary>
           /// DisplayName supplies the Chinese label that System.ComponentModel consumers such as
           /// grids and property editors show for this member; the same attribute labels
           /// bom_branch_no, Com_item_qty and branch_no.
           /// </summary>
           [DisplayName("生产部门")] 
        public virtual string DeptNo
        {
            set;
            get;
        }
        /// <summary>
        /// Flag and status members are plain strings, so this type places no limit on their values.
        /// </summary>
        public virtual string Com_flag
        {
            set;
            get;
        }
        public virtual string In_flag
        {
            set;
            get;
        }
        public virtual string Bom_no
        {
            set;
            get;
        }
        public virtual string Group_no
        {
            set;
            get;
        }
        public virtual string Bs_type
        {
            set;
            get;
        }
          [DisplayName("原料仓库")] 
        public virtual string bom_branch_no
        {
            get;
            set;
        }
          /// <summary>
          /// Nullable&lt;decimal&gt; is the same type as decimal?, so Com_item_qty, Order_amt and
          /// Sheet_amt can be null when unset.
          /// </summary>
          [DisplayName("数量")] 
        public virtual Nullable<decimal> Com_item_qty
        {
            set;
            get;
        }
        public virtual string Trans_no
        {
            set;
            get;
        }
        public virtual string Db_no
        {
            set;
            get;
        }
           /// <summary>
           /// branch_no and bom_branch_no hold codes, while branch_name and bom_branch_name hold
           /// separate text; nothing here keeps each name in step with its code.
           /// </summary>
           [DisplayName("入库仓库")] 
        public virtual string branch_no
        {
            set;
            get;
        }
        public virtual string D_branch_no
        {
            set;
            get;
        }
        public virtual string Voucher_no
        {
            set;
            get;
        }
        public virtual string Supcust_no
        {
            set;
            get;
        }
        public virtual string Coin_no
        {
            set;
            get;
        }
        public virtual string Pay_way
        {
            set;
            get;
        }
        public virtual Nullable<System.DateTime> Pay_date
        {
            set;
            get;
        }
        public virtual Nullable<decimal> Order_amt
        {
            set;
            get;
        }
        public virtual string Order_status
        {
            set;
            get;
        }
        public virtual string Trans_flag
        {
            set;
            get;
        }
        public virtual string Acct_flag
        {
            set;
            get;
        }
        public virtual Nullable<decimal> Sheet_amt
        {
            set;
            get;
        }
        public virtual string Branch_flag
        {
            set;
            get;
        }
        public virtual string branch_name
        {
            set;
            get;
        }
        public virtual string bom_branch_name
        {
            set;
            get;
        }
        /// <summary>
        /// order_man and order_manName are not virtual, so unlike the members above they cannot be
        /// overridden by a subclass or proxy.
        /// </summary>
        public string order_man
        {
            set;
            get;
        }
        public string order_manName
        {
            set;
            get;
        }


    }
}
