namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// The SQL that reads the lines of a distribution sheet (t_im_sheet_detail, parameter @sheet_no) for its detail
    /// grid: each line with its item's descriptions and own-code names (pro_code1..9), class and brand names, the
    /// line's price (valid_price), and the stock of the sending branch (my_stock) and the receiving branch
    /// (other_stock), in line order.
    /// </summary>
    public static class SheetDetailSql
    {
        public const string Im = @"
SELECT d.flow_id, d.row_id, d.sheet_no, d.item_no, i.item_name, i.item_subno, i.item_size, i.unit_no, i.item_rem, i.item_supcust,
       d.item_barcode, i.stock_type, i.combine_sta, d.memo, ISNULL(i.purchase_spec, 1) AS spec, d.real_qty, d.large_qty, d.qty,
       d.valid_price AS price, i.price AS item_price, d.sale_price, d.sub_amt, d.tax, d.num1, d.produce_date, d.valid_date,
       m.branch_no, m.d_branch_no, i.item_clsno, c.item_clsname, b.item_brandname, i.product_area,
       ISNULL((SELECT SUM(s.stock_qty) FROM t_im_branch_stock s WHERE s.item_no = d.item_no AND s.branch_no = m.branch_no), 0) AS my_stock,
       ISNULL((SELECT SUM(s.stock_qty) FROM t_im_branch_stock s WHERE s.item_no = d.item_no AND s.branch_no = m.d_branch_no), 0) AS other_stock,
       ISNULL(b1.code_name, '') AS pro_code1, ISNULL(b2.code_name, '') AS pro_code2, ISNULL(b3.code_name, '') AS pro_code3,
       ISNULL(b4.code_name, '') AS pro_code4, ISNULL(b5.code_name, '') AS pro_code5, ISNULL(b6.code_name, '') AS pro_code6,
       ISNULL(i.pro_code7, '') AS pro_code7, ISNULL(i.pro_code8, '') AS pro_code8, ISNULL(i.pro_code9, '') AS pro_code9
FROM t_im_sheet_detail d
INNER JOIN t_im_sheet_master m ON m.sheet_no = d.sheet_no
LEFT JOIN t_bd_item_info i ON i.item_no = d.item_no
LEFT JOIN t_bd_item_cls c ON c.item_clsno = i.item_clsno
LEFT JOIN t_bd_item_brand b ON b.item_brand = i.item_brand
LEFT JOIN t_bd_base_code b1 ON b1.code_id = i.pro_code1 AND b1.type_no = 'S1'
LEFT JOIN t_bd_base_code b2 ON b2.code_id = i.pro_code2 AND b2.type_no = 'S2'
LEFT JOIN t_bd_base_code b3 ON b3.code_id = i.pro_code3 AND b3.type_no = 'S3'
LEFT JOIN t_bd_base_code b4 ON b4.code_id = i.pro_code4 AND b4.type_no = 'S4'
LEFT JOIN t_bd_base_code b5 ON b5.code_id = i.pro_code5 AND b5.type_no = 'S5'
LEFT JOIN t_bd_base_code b6 ON b6.code_id = i.pro_code6 AND b6.type_no = 'S6'
WHERE d.sheet_no = @sheet_no
ORDER BY d.row_id, d.flow_id";
    }
}
