/*
 * Carries one sheet header as a flat DTO that stands alone rather than deriving from the base
 * master DTO, plus a grid column controller. The amount and the operation date are serialized
 * through the project's own Json.NET converters, while the other fields use default serialization.
 * The column controller implements IGridColumnCtrl directly, and its method leaves the column list
 * as it was, unlike DCGridColumnCtrl, which passes the list through the base handling.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 记录配货单单头
    /// </summary>
    public class DCOrderDTO
    {
        private string _sheetno;
        public string sheet_no
        {
            get { return _sheetno; }
            set { _sheetno = value; }
        }

        /// <summary>
        /// A plain bool, so a header built without setting it reads as false rather than null.
        /// </summary>
        private bool _approved;
        public bool approved
        {
            get { return _approved; }
            set { _approved = value; }
        }

        private string _branchno;
        public string branch_no
        {
            get { return _branchno; }
            set { _branchno = value; }
        }

        private string _branchname;
        public string branch_name
        {
            get { return _branchname; }
            set { _branchname = value; }
        }

        /// <summary>
        /// d_branch_no and d_branch_name sit beside branch_no and branch_name as a second branch
        /// pair, set independently.
        /// </summary>
        private string _dbranchno;
        public string d_branch_no
        {
            get { return _dbranchno; }
            set { _dbranchno = value; }
        }

        private string _dbranchname;
        public string d_branch_name
        {
            get { return _dbranchname; }
            set { _dbranchname = value; }
        }

        private string _supname;
        public string sup_name
        {
            get { return _supname; }
            set { _supname = value; }
        }

        private decimal? _sheetamt;
        /// <summary>
        /// Serialized through the project's decimal converter instead of Json.NET's default number
        /// output.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt
        {
            get { return _sheetamt; }
            set { _sheetamt = value; }
        }

        private string _operid;
        public string oper_id
        {
            get { return _operid; }
            set { _operid = value; }
        }

        private string _opername;
        public string oper_name
        {
            get { return _opername; }
            set { _opername = value; }
        }

        private DateTime? _operdate;
        /// <summary>
        /// Uses EvmetorDateTimeConverter, a different converter from the one on the detail's
        /// check_date.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date
        {
            get { return _operdate; }
            set { _operdate = value; }
        }

        private string _orderStatus;
        public string order_status
        {
            get { return _orderStatus; }
            set { _orderStatus = value; }
        }

        /// <summary>
        /// Only the confirmer's display name is held here, with no matching code field.
        /// </summary>
        private string _confirmname;
        public string confirm_manName
        {
            get { return _confirmname; }
            set { _confirmname = value; }
        }

        private string _memo;
        public string memo
        {
            get { return _memo; }
            set { _memo = value; }
        }

        private string _checkno;
        public string check_no
        {
            get { return _checkno; }
            set { _checkno = value; }
        }
    }

    /// <summary>
    /// 网格Columns的控制
    /// </summary>
    public class DCQueryGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// The body is empty, so every column setting reaches the caller exactly as it was passed
        /// in, with no rights applied.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
        }
    }
}
