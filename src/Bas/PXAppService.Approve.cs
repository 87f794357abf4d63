/*
 * Handles the approval side of price-change sheets. It maps one detail DTO into a flow-detail row,
 * approves a sheet inside one database transaction, copies approved prices onto item and
 * branch-price records, counts prints, and looks up items. ApproveSheet builds and validates the
 * master and details, marks the stored master approved, calls UpdateSaleMinPrice, saves, commits,
 * and then fills the returned DTO. UpdateSaleMinPrice and UpdatePrice only change tracked entities
 * on the shared Repository, so their changes reach the database only through a later SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Common.Implement;
namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService
    {
        /// <summary>
        /// Builds a new flow-detail entity where each old/new column pair takes the DTO's before
        /// and after value. Nullable VIP, base and lyrate values fall back to 0, while the numbered
        /// price pairs are copied as they are.
        /// </summary>
        protected override t_pc_price_flow_detail CreateDetail(string sheetNo, PXDetailDTO dto)
        {
            var detail = new t_pc_price_flow_detail();

            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.sheet_no = sheetNo;
            detail.item_no = dto.item_no;
            // Every detail row made here gets price type "1", whatever the DTO holds.
            detail.price_type = "1";
            detail.old_price = dto.old_price;
            detail.new_price = dto.price;

            detail.old_price1 = dto.old_sale_price;
            detail.new_price1 = dto.sale_price;

            detail.old_vip2 = dto.old_vip_price2??0;
            detail.new_vip2 = dto.vip_price2??0;

            detail.old_vip3 = dto.old_vip_price3??0;
            detail.new_vip3 = dto.vip_price3??0;

            detail.old_vip4 = dto.old_vip_price4??0;
            detail.new_vip4 = dto.vip_price4??0;

            detail.old_vip5 = dto.old_vip_price5??0;
            detail.new_vip5 = dto.vip_price5??0;

            detail.old_price2 = dto.old_vip_price;
            detail.new_price2 = dto.vip_price;

            //贸易版本为B时
            if ("B".Equals(tradeVersion))
            {
                // For any other trade version, old_price6 and new_price6 keep the values the new
                // entity starts with.
                detail.old_price6 = dto.old_counter_price;
                detail.new_price6 = dto.counter_price;
            }

            detail.old_base1 = dto.old_base_price1 ?? 0;
            detail.new_base1 = dto.base_price1 ?? 0;
                      
            detail.old_base2 = dto.old_base_price2 ?? 0;
            detail.new_base2 = dto.base_price2 ?? 0;

            detail.old_base3 = dto.old_base_price3 ?? 0;
            detail.new_base3 = dto.base_price3 ?? 0;


            detail.old_base4 = dto.old_base_price4 ?? 0;
            detail.new_base4 = dto.base_price4 ?? 0;

            detail.old_base5 = dto.old_base_price5 ?? 0;
            detail.new_base5 = dto.base_price5 ?? 0;

            detail.old_base6 = dto.old_base_price6 ?? 0;
            detail.new_base6 = dto.base_price6 ?? 0;

            detail.old_base7 = dto.old_base_price7 ?? 0;
            detail.new_base7 = dto.base_price7 ?? 0;


            detail.old_base8 = dto.old_base_price8 ?? 0;
            detail.new_base8 = dto.base_price8 ?? 0;

            detail.old_price3 = dto.old_base_price;
            detail.new_price3 = dto.base_price;


            detail.old_price4 = dto.old_scheme_price;
            detail.new_price4 = dto.scheme_price;

            detail.old_lyrate = dto.old_lyrate ?? 0;
            detail.new_lyrate = dto.lyrate ?? 0;

            detail.old_price5 = dto.old_sale_min_price;
            detail.new_price5 = dto.sale_min_price;
            return detail;
        }
        /// <summary>
        /// Runs the whole approval in one transaction. It returns the same mstDTO on success, or
        /// null with err set when validation fails or anything throws.
        /// </summary>
        public override PXMasterDTO ApproveSheet(PXMasterDTO mstDTO, List<PXDetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err, Domain.Core.FocusHelper focus = null)
        {
            using (var dbTran = Repository.Database.BeginTransaction())
            {
                var committed = false;
                try
                {
                    var master = CreateApproveMaster(mstDTO, operId, branchNo);
                    var dets = detDTOs.Select(CreateApproveDetail).ToList();
                    // If validation rejects the sheet, it returns before any change; leaving the
                    // using block disposes the transaction without committing it.
                    if (!BeforeApprove(master, dets, operId, branchNo, ref err))
                        return null;

                    // If no stored master matches the sheet number, mstDB is null and the next
                    // line throws. The general catch then rolls back and returns that message.
                    var mstDB = Repository.t_pc_price_flow_master
                        .FirstOrDefault(x => x.sheet_no == mstDTO.sheet_no);
                    mstDB.confirm_man = operId;
                    mstDB.work_date = DateTime.Now;
                    mstDB.approve_flag = "1";
                    //可提交多门店
                    string[] branchlist = (mstDB.branch_list ?? string.Empty).Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                    UpdateSaleMinPrice(branchlist, mstDB.price_list, master.sheet_no);
                    // One SaveChanges persists both the approval fields and any sale_min_price
                    // edits made by UpdateSaleMinPrice.
                    Repository.SaveChanges();

                    dbTran.Commit();
                    // Set right after commit, so the general catch skips rollback if building the
                    // return DTO fails. In that case the approval stays in the database, but the
                    // method still returns null with err set.
                    committed = true;

                    DealApproveReturnMasterDTO(mstDTO, mstDB, operId, operName, branchNo, branchName);
                    return mstDTO;
                }
                catch (System.Data.Entity.Core.OptimisticConcurrencyException)
                {
                    // A concurrency conflict raised during save is rolled back and reported with a
                    // fixed message asking the user to reopen the sheet.
                    dbTran.Rollback();
                    err = "此单据已被其它用户修改，请重新打开！";
                    return null;
                }
                catch (Exception ex)
                {
                    if (!committed)
                        dbTran.Rollback();
                    err = ex.Message;
                    return null;
                }
            }
        }

        /// <summary>
        /// 发布修改售价下限
        /// </summary>
        /// <param name="branch_list">门店列表</param>
        /// <param name="sheet_no">单号</param>
        public void UpdateSaleMinPrice(string[] branch_list, string priceList, string sheet_no)
        {
            try
            {
                // Runs only when "0000" is an exact entry of the branch list and the price list
                // has at least 18 characters.
                if (branch_list.Contains("0000") && priceList.Length >= 18)
                {
                    // Reads the 18th character; the length check above guarantees index 17 exists,
                    // and only "1" triggers the update.
                    string sale_min_price = priceList.Substring(17, 1);
                    if (sale_min_price.Equals("1"))
                    {
                        //发布修改售价下限
                        var dicItemNo = Repository.t_pc_price_flow_detail.Where(a => a.sheet_no == sheet_no).ToDictionary(a => a.item_no, a => a.new_price5);
                        // Selects the item records whose item_no is among the sheet's items; the
                        // loop edits them without saving.
                        var item_list = Repository.t_bd_item_info.Where(a => dicItemNo.Keys.Contains(a.item_no));
                        foreach (var item in item_list)
                        {
                            // Copies the new minimum sale price from the sheet onto the matching
                            // item record.
                            item.sale_min_price = dicItemNo.FirstOrDefault(a => a.Key.Equals(item.item_no)).Value;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="branch_list">门店列表</param>
        /// <param name="sheet_no">单号</param>
        public void UpdatePrice(string[] branch_list, string sheet_no)
        {
            //更新数据
            List<PXDetailDTO> detailDTOLst = GetDetailDTO(Repository.t_pc_price_flow_detail.Where(x => x.sheet_no == sheet_no));
            // For each detail row, upserts the price row of every listed branch and then maps the
            // same detail onto the item record. Nothing is saved here, so the caller must call
            // SaveChanges.
            foreach (PXDetailDTO detailDto in detailDTOLst)
            {
                foreach (string branch_no in branch_list)
                {
                    //更新价格表
                    EVMETOR.ESHOP5.Entity.t_pc_branch_price Priceentity = Repository.t_pc_branch_price.FirstOrDefault(x => x.branch_no == branch_no && x.item_no == detailDto.item_no);
                    // When a branch has no price row for this item, a new one is added to the
                    // context first so that Mapper fills a tracked entity.
                    if (Priceentity == null)
                    {
                        Priceentity = new EVMETOR.ESHOP5.Entity.t_pc_branch_price();
                        Repository.t_pc_branch_price.Add(Priceentity);
                    }
                    Mapper(detailDto, Priceentity);
                }

                //更新商品资料表
                EVMETOR.ESHOP5.Entity.t_bd_item_info item = Repository.t_bd_item_info.FirstOrDefault(x => x.item_no == detailDto.item_no);
                Mapper(detailDto, item);
            }
        }

           
        /// <summary>
        /// 设置打印次数
        /// </summary>
        /// <param name="sheetNo">单号</param>
        public void SetPrintNumber(string sheetNo)
        {
            var item = Repository.t_pc_price_flow_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            // A null print count counts as 0, so the first print stores 1; the change is saved at
            // once.
            item.print_num = (item.print_num ?? 0) + 1;
            Repository.SaveChanges();
        }

        /// <summary>
        /// 通过商品编号获取商品信息
        /// </summary>
        /// <param name="item_no">商品编号</param>
        /// <returns></returns>
        public ReferenceInfoDTO GetItemByNo(string item_no)
        {
            var item = Repository.t_bd_item_info.Where(x => x.item_no == item_no).FirstOrDefault();
            var itemDto = new ReferenceInfoDTO();
            // When no item matches, an empty DTO is returned instead of null.
            if (item != null)
            {
                Mapper(item, itemDto);
            }
            return itemDto;
        }
    }
}
