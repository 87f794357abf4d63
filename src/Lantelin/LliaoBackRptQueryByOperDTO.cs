/*
 * Holds one row of the 'RE' sheet report, with property names matching the query's column aliases.
 * The three nullable decimals carry the per-sheet sums, which come back null when a sheet has no
 * detail rows.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class LliaoBackRptQueryByOperDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string sheet_no
        { get; set; }

        public string branch_no
        { get; set; }

        public string branch_name
        { get; set; }

        public string order_man
        { get; set; }

        public string order_name
        { get; set; }

        public decimal? sheet_qty
        { get; set; }

        public decimal? sheet_amt
        { get; set; }

        public decimal? sheet_saleamt
        { get; set; }

        public DateTime? oper_date
        { get; set; }

        public DateTime? work_date
        { get; set; }

        public string memo
        { get; set; }

    }
}
