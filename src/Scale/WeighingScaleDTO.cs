using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Scale
{
    /// <summary>
    /// An item of a price-change sheet as the scale takes it: its number, names, new sale price and the scale's department.
    /// </summary>
    public class ItemInfoDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string item_size { get; set; }
        public string item_rem { get; set; }
        public string item_supcust { get; set; }
        public string product_area { get; set; }
        public string unit_no { get; set; }
        public decimal? sale_price { get; set; }
        public string measure_flag { get; set; }
        public string depart_no { get; set; }
        public string id { get; set; }
    }
    /// <summary>
    /// A scale transfer row to edit: the branch, the scale and the item sent to it.
    /// </summary>
    public class WeighingScaleDTO
    {
        public string branch_no { get; set; }
        public string scale_code { get; set; }
        public string item_no { get; set; }
    }
    /// <summary>
    /// One scale transfer row (t_bd_scale_transfer_flow) with its branch, scale and item names.
    /// </summary>
    public class WeighingScaleGridDTO : Core.BaseReportDTO
    {
        public int id { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string scale_code { get; set; }
        public string scale_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? sale_price { get; set; }
        public string measure_flag { get; set; }
        public string down_flag { get; set; }
        public DateTime? oper_date { get; set; }
        public DateTime? down_date { get; set; }
        public string department_no { get; set; }
    }
    /// <summary>
    /// A row of the scale transfer list.
    /// </summary>
    public class WeighingScaleListDTO : WeighingScaleGridDTO
    {
    }
    /// <summary>
    /// A row of the scale transfer report.
    /// </summary>
    public class WeighingScaleInfoDTO : Core.BaseReportDTO
    {
        public int id { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string scale_code { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string ip_addr { get; set; }
        public string down_flag { get; set; }
        public string item_clsno { get; set; }
        public DateTime? oper_date { get; set; }
        public DateTime? down_date { get; set; }
        public string department_no { get; set; }
    }
}
