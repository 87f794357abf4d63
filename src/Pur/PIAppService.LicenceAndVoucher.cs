/*
 * Removes licence records and their stored image files for one stock-in sheet line, and imports
 * source voucher details as stock-in detail DTOs. DeleteLicence reads its keys from a dictionary
 * and builds a client file name from them. It collects the matching sheet details, which are
 * narrowed by barcode when the item_batch setting is on, and deletes their images under
 * ExportFiles/Licence. Inside one transaction it then deletes the licence rows, after updating the
 * details if the sheet is unapproved. It reports failures through err and a false return instead
 * of throwing. ImportVoucherOrderDetails checks its paging arguments, loads details through the
 * base class and picks a converter overload by sheet type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Domain.Core;

using System.IO;
using Gma.QrCodeNet.Encoding;
using System.Drawing.Imaging;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity;
using EntityState = System.Data.Entity.EntityState;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.Xml.Serialization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 入库单应用服务
    /// </summary>
    public partial class PIAppService







    {

        #region  撤销、反审核等回滚操作


        /// <summary>
        /// 根据连码证序列号去删除授权码（证）
        /// </summary>
        /// <param name="dicQueryParams">传输字段过来的key，value包含sheet_no、item_no、item_barcode、img_name</param>
        /// <param name="err">服务器返回的错误信息</param>
        /// <param name="txtFilePath">客户端的路径</param>
        /// <returns>返回delete false或true</returns>
        public virtual Boolean DeleteLicence(Dictionary<String, object> dicQueryParams, out String err, out String txtFilePath)
        {
            // err starts empty so that a successful run reports no message. file_path records the
            // name of an image that was actually deleted.
            err = "";
            String file_path = string.Empty;

            // Any exception below, including one rethrown from the transaction block, becomes a
            // false return with its message in err.
            try
            {
                //获取并且处理后台路径，包含在文件名里面
                var serverMapPath = HttpContext.Current.Server.MapPath("~/ExportFiles/Licence");


                //用于判断传过来的核心字段为空或者没传过来，判断为空则默认“”
                var sheet_no = !dicQueryParams.ContainsKey("sheet_no") ? "" : Convert.ToString(dicQueryParams["sheet_no"]);
                // A missing key becomes an empty string, so the queries below then match on ""
                // instead of failing.
                var item_barcode = !dicQueryParams.ContainsKey("item_barcode") ? "" : Convert.ToString(dicQueryParams["item_barcode"]);
                var item_no = !dicQueryParams.ContainsKey("item_no") ? "" : Convert.ToString(dicQueryParams["item_no"]);
                var img_name = !dicQueryParams.ContainsKey("img_name") ? "" : Convert.ToString(dicQueryParams["img_name"]);

                if (!string.IsNullOrEmpty(img_name))
                {
                    // For example, sheet_no "PI001", item_no "A1", item_barcode "B9" and img_name
                    // "x.png" give "PI001_A1_B9_x.png", the same pattern used for the image files
                    // on disk.
                    txtFilePath = sheet_no + "_" + item_no + "_" + item_barcode + "_" + img_name;
                }
                else
                {
                    // This barcode-only prefix is replaced at the end by file_path, which is empty
                    // unless an image was deleted.
                    txtFilePath = sheet_no + "_" + item_no + "_" + item_barcode;
                }
                //根据连码证序列号去查询是否存在明码证详情
                var detail = this.Repository.t_pm_sheet_detail.Where(r =>
                                r.sheet_no == sheet_no
                                && r.item_no == item_no
                                ).ToList();
                // When item_batch is shown, the details are narrowed to items whose rights_flag is
                // "Y" (null counts as "N") and to the requested barcode. Otherwise every detail of
                // the sheet and item is processed, whatever its barcode.
                var sys = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();
                var show = sys.ShowSysVarId("item_batch");
                if (show)
                {
                    //根据取出个性化的授权码（证）+批号的检查项找到下面的授权码（证）
                    var item_barcodes = detail.Join(Repository.t_bd_item_info, p => p.item_no, i => i.item_no, (p, i) => new { p, i }).Where(a =>
                        ((a.i.rights_flag ?? "N") == "Y" && a.p.item_barcode == item_barcode)).Select(a => a.p).ToList();
                    // detail is already a list, so this join runs in memory against the item
                    // table.
                    detail = item_barcodes;
                }
                // detail comes from ToList, so this block runs even when no rows matched.
                if (detail != null)
                {
                    //首先删除明码证图片
                    detail.ForEach(r =>
                    {
                        // Rows without an image name have no file to remove.
                        if (!string.IsNullOrEmpty(r.img_name))
                        {
                            var full_path = FileOper.LocalPath(serverMapPath + @"\" + r.sheet_no + "_" + r.item_no + "_" + r.item_barcode + "_" + r.img_name);
                            if (File.Exists(full_path))
                            {
                                // When several files are deleted, file_path keeps only the name of
                                // the last one.
                                file_path = r.sheet_no + "_" + r.item_no + "_" + r.item_barcode + "_" + r.img_name;
                                File.Delete(full_path);
                            }
                        }
                    });
                    // First throws when no master row matches. That ends in the outer catch and
                    // returns false, after the image files have already been deleted.
                    var master = this.Repository.t_pm_sheet_master.Where(r => r.sheet_no == sheet_no).First();
                    // Licence rows are matched on the exact barcode even when the detail set was
                    // not narrowed by barcode.
                    var q = Repository.t_bd_licence_info.Where(r =>
                                r.sheet_no == sheet_no
                                && r.item_no == item_no
                                && r.item_barcode == item_barcode
                                ).ToList();
                    //事务操作
                    using (var tran = this.Repository.Database.BeginTransaction())
                    {
                        // The detail updates and licence deletions are committed together, but
                        // files deleted above are not restored on rollback.
                        try
                        {
                            //如果单据未审核，则回滚入出库明细
                            if (master.approve_flag != "1" && master.audit_status == "0")
                                detail.ForEach(r => Repository.UpdateRelative<t_pm_sheet_detail>(r));

                            // Marking the entries Deleted makes the following Save issue the
                            // deletes.
                            q.ForEach(r => this.Repository.Entry(r).State = EntityState.Deleted);
                            this.Repository.Save();
                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            tran.Rollback();
                            // The rethrow reaches the outer catch, which turns it into err and a
                            // false return.
                            throw ex;
                        }
                    }
                }
                //如果文件路径为空则为空
                if (string.IsNullOrEmpty(img_name))
                    txtFilePath = file_path;
                // Returns true even when no detail or licence row matched.
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                txtFilePath = file_path;
                return false;
            }

        }

        #endregion

        #region 获取方法

        /// <summary>
        /// <para>导入来自拆零单、采购订单(PO)的明细</para>
        /// <para>通过该方法导入的明细记录type=System.Collections.Generic.List{PIDetailDTO}</para>
        /// </summary>
        /// <param name="voucherNo">PI单据号</param>
        /// <param name="branchNo">机构码</param>
        /// <param name="sheetType">来源单据类型</param>
        /// <param name="curOperId">出入库管理员代码</param>
        /// <param name="curBranchNo">出入库方机构号</param>
        /// <param name="pageIndex">分页码</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="total">总记录数</param>
        /// <returns></returns>
        public virtual List<PIDetailDTO> ImportVoucherOrderDetails(String voucherNo, String branchNo, String sheetType, String curOperId, String curBranchNo, Int32? pageIndex, Int32? pageSize, out Int32 total)
        {
            // The voucher number is required, a non-null pageIndex must be zero or more, and a
            // non-null pageSize must be positive. Null values mean no paging limit is passed.
            if (String.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");
            if (pageIndex != null && pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", String.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", String.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">0"));

            var result = new List<PIDetailDTO>();
            var pis = new List<PIDetailDTO>();

            // total is set by the base paging query. An empty sheetType or "PO" uses the
            // two-argument converter, and any other type is passed on to the overload that takes
            // sheetType.
            var details = base.GetInnerDetails(voucherNo, pageIndex, pageSize, out total);

            //根据sheetType在ConvertVoucher2DetailDTO有重载方法
            if (String.IsNullOrEmpty(sheetType) || !String.IsNullOrEmpty(sheetType) && sheetType == "PO")
                pis = ConvertVoucher2DetailDTO(details, branchNo);
            else
                pis = ConvertVoucher2DetailDTO(details, branchNo, sheetType);

            // A null or empty conversion yields an empty list, never null.
            if (pis != null && pis.Count > 0) result.AddRange(pis);

            return result;
        }
        #endregion

    }
}
