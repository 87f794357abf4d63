/*
 * Holds the same header fields as VipCertBagDTO except oper_name, plus two child lists, so one
 * object can carry a record together with its code rows and its branch rows. Like the header
 * fields, the lists are plain get/set properties with no logic.
 */
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipCertBagDetailDTO : EVMETOR.ESHOP5.Application.Core.BaseEntityDTO
    {
        private string _certbags_id;

        public string certbags_id
        {
            get { return _certbags_id; }
            set { _certbags_id = value; }
        }
        private string _certbags_name;

        public string certbags_name
        {
            get { return _certbags_name; }
            set { _certbags_name = value; }
        }
        private Nullable<decimal> _certbags_price;

        public Nullable<decimal> certbags_price
        {
            get { return _certbags_price; }
            set { _certbags_price = value; }
        }
        private string _memo;

        public string memo
        {
            get { return _memo; }
            set { _memo = value; }
        }
        private string _status;

        public string status
        {
            get { return _status; }
            set { _status = value; }
        }
        private string _oper_id;

        public string oper_id
        {
            get { return _oper_id; }
            set { _oper_id = value; }
        }
        private Nullable<DateTime> _oper_date;

        public Nullable<DateTime> oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }
        /// <summary>
        /// Never initialized here, so detail is null until a caller assigns a list; check for null
        /// before iterating or adding to it.
        /// </summary>
        private List<VipCertBagCodeDTO> _detail;
        public List<VipCertBagCodeDTO> detail
        {
            get { return _detail; }
            set { _detail = value; }
        }
        /// <summary>
        /// The backing field's name differs from its property: branchdetail reads and writes
        /// _detail2, which also starts as null.
        /// </summary>
        private List<VipCertBagUseBranchDTO> _detail2;
        public List<VipCertBagUseBranchDTO> branchdetail
        {
            get { return _detail2; }
            set { _detail2 = value; }
        }

    }
}
