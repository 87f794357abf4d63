/*
 * Manages count-card package plans as master/detail sheets on top of BaseSheet2AppService. The
 * overrides build t_rm_vip_packageinfo masters and detail rows from DTOs for the new, update,
 * approve, stop and print-number paths, and afterwards copy the saved values back into the DTO.
 * Plan lookups run one raw SQL query over t_rm_vip_storedinfo, filtered by a ';'-joined branch
 * list, then filter, page and map the rows to plan or detail DTOs in memory. Saving a new package
 * splits the master's branch list and writes one numbered copy of the master and its details per
 * branch, taking each number from the JP sheet-number counter. Resuming a stopped package writes
 * only stop_flag inside a transaction and reports the result back through the DTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
	//次卡方案档
	public class JiCiPackageAppService : BaseSheet2AppService<JiCiPackageMasterDTO, JiCiPackageDetailDTO, JiCiPackageOrderDTO, t_rm_vip_packageinfo, t_rm_vip_packageinfo_detail>
	{
		/// <summary>
		/// Passes a JiCiPackageValidator instance to the base class constructor; nothing else is
		/// set up here.
		/// </summary>
		public JiCiPackageAppService()
			: base(new JiCiPackageValidator())
		{
            
		}


        //打印用DTO
        #region"打印编号DTO"

        protected override t_rm_vip_packageinfo CreateIncPrintNumMaster(JiCiPackageMasterDTO dto, string operId, string branchNo)
        {

            // Builds a master carrying only the key, id, name, branch and stop flag for the
            // print-number path; amounts, pack_way, approve_flag and memo stay at their defaults.
            var master = new t_rm_vip_packageinfo
            {
                package_no = dto.package_no,
                package_id = dto.package_id,
                package_name = dto.package_name,
                branch_no = dto.branch_no,              
                stop_flag = dto.stop_flag,
            };

            return master;
        }

        /// <summary>
        /// Left empty, so the print-number path returns the DTO without copying anything back from
        /// the master.
        /// </summary>
        protected override void DealIncPrintNumMasterReturnDTO(JiCiPackageMasterDTO mstDTO, t_rm_vip_packageinfo master, string operId, string operName, string branchNo, string branchName)
        {

        }

        #endregion

        #region "格式化方法"
 
        /// <summary>
        /// Maps the stored_flag codes "0" to "4" to card-type labels; null, empty or any other code
        /// yields an empty string, e.g. "1" gives the monthly-card label and "9" gives "".
        /// </summary>
        private string FormatCardType(string value)
        {
            string valueName = string.Empty;
            if (string.IsNullOrEmpty(value))
                return valueName;

            switch (value)
            {
                case "0":
                    valueName = "普通卡";
                    break;
                case "1":
                    valueName = "月卡";
                    break;
                case "2":
                    valueName = "季卡";
                    break;
                case "3":
                    valueName = "年卡";
                    break;
                case "4":
                    valueName = "半年卡";
                    break;
            }

            return valueName;
        }

        /// <summary>
        /// Null gives an empty string, zero gives the unlimited-uses label, and any other count
        /// becomes its plain number, e.g. 5 gives "5".
        /// </summary>
        private string FormatConsumNum(int? value)
        {
            string valueName = string.Empty;
            if (value == null)
                return valueName;

            valueName = value.Value == 0 ? "不限次数" : value.Value.ToString();                      

            return valueName;
        }


        #endregion

        #region"格式化更新返回方法"

        /// <summary>
        /// After an update, copies the master's stored fields back into the DTO; sheet_no is not
        /// touched here, unlike the new-sheet path.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(JiCiPackageMasterDTO mstDTO, t_rm_vip_packageinfo master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.package_no = master.package_no;
            mstDTO.package_id = master.package_id;
            mstDTO.package_name = master.package_name;
            mstDTO.branch_no = master.branch_no;
            mstDTO.consum_amt = master.consum_amt;
            mstDTO.sale_amt = master.sale_amt;
            mstDTO.pack_way = master.pack_way;
            mstDTO.approve_flag = master.approve_flag;
            mstDTO.stop_flag = master.stop_flag;         
            mstDTO.memo = master.memo;
            
        }

        #endregion

        #region"创建保存master"

        /// <summary>
        /// Builds the update master from the DTO as-is, including its approve_flag and stop_flag,
        /// and returns null for a null DTO. GetMasterUpdateProperties lists the columns for update,
        /// and it leaves out both flags.
        /// </summary>
        protected override t_rm_vip_packageinfo CreateUpdateMaster(JiCiPackageMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            var master = new t_rm_vip_packageinfo
            {
                package_no = dto.package_no,
                package_id = dto.package_id,
                package_name = dto.package_name,
                branch_no = dto.branch_no,
                consum_amt = dto.consum_amt,
                sale_amt = dto.sale_amt,
                pack_way = dto.pack_way,
                approve_flag = dto.approve_flag,
                stop_flag = dto.stop_flag,
                memo = dto.memo
                
            };


            return master;
        }

        #endregion

        #region"新增返回DTO方法"

        /// <summary>
        /// Same copy-back as the update path, plus sheet_no set to package_no, so the caller sees
        /// the package number as the sheet number.
        /// </summary>
        protected override void DealNewReturnMasterDTO(JiCiPackageMasterDTO mstDTO, t_rm_vip_packageinfo master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.package_no = master.package_no;
            mstDTO.package_id = master.package_id;
            mstDTO.package_name = master.package_name;
            mstDTO.branch_no = master.branch_no;
            mstDTO.consum_amt = master.consum_amt;
            mstDTO.sale_amt = master.sale_amt;
            mstDTO.pack_way = master.pack_way;
            mstDTO.approve_flag = master.approve_flag;
            mstDTO.stop_flag = master.stop_flag;
            mstDTO.sheet_no = master.package_no;
            mstDTO.memo = master.memo;
            
        }

        #endregion

        #region"创建保存detail"

        /// <summary>
        /// Each detail takes package_no from the given master, so details always follow the
        /// master's number; a missing server_qty becomes 1 and missing amounts become 0.
        /// </summary>
        protected override t_rm_vip_packageinfo_detail CreateDetail(t_rm_vip_packageinfo master, JiCiPackageDetailDTO p)
        {
            var detail = new t_rm_vip_packageinfo_detail
            {
                flow_id = p.flow_id,
                package_no = master.package_no,
                server_no = p.server_no,
                server_qty = p.server_qty ?? 1,
                consum_amt = p.consum_amt ?? 0,
                original_consum_amt = p.original_consum_amt ?? 0,
                default_valid_date = p.default_valid_date
            };


            return detail;
        }

        #endregion

        #region"生成审核master/detail"


        /// <summary>
        /// New packages always start active (stop_flag "0") and not approved, whatever flags the
        /// DTO carries; returns null for a null DTO.
        /// </summary>
        protected override t_rm_vip_packageinfo CreateNewMaster(JiCiPackageMasterDTO dto, string operId, string branchNo)
        {
            

            if (dto == null)
                return null;

                var master = new t_rm_vip_packageinfo
                {
                    package_no = dto.package_no,
                    package_id = dto.package_id,
                    package_name = dto.package_name,
                    branch_no = dto.branch_no,
                    consum_amt = dto.consum_amt,
                    stop_flag = "0",
                    memo = dto.memo,
                    sale_amt = dto.sale_amt,
                    pack_way = dto.pack_way,
                    approve_flag = ApproveFlag.NotApproved

                };

            return master;
        }      

        /// <summary>
        /// Copies the approved master back into the DTO, so the caller sees approve_flag as set by
        /// CreateApproveMaster.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(JiCiPackageMasterDTO mstDTO, t_rm_vip_packageinfo master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.package_no = master.package_no;
            mstDTO.package_id = master.package_id;
            mstDTO.package_name = master.package_name;
            mstDTO.branch_no = master.branch_no;
            mstDTO.consum_amt = master.consum_amt;
            mstDTO.sale_amt = master.sale_amt;
            mstDTO.pack_way = master.pack_way;
            mstDTO.approve_flag = master.approve_flag;
            mstDTO.stop_flag = master.stop_flag;            
            mstDTO.memo = master.memo;
            
        }

        /// <summary>
        /// Same as the update master except that approve_flag is forced to Approved; stop_flag
        /// still comes from the DTO.
        /// </summary>
        protected override t_rm_vip_packageinfo CreateApproveMaster(JiCiPackageMasterDTO dto, string operId, string branchNo)
        {
            

            if (dto == null)
                return null;

            var master = new t_rm_vip_packageinfo
            {
                package_no = dto.package_no,
                package_id = dto.package_id,
                package_name = dto.package_name,
                branch_no = dto.branch_no,
                consum_amt = dto.consum_amt,
                sale_amt = dto.sale_amt,
                pack_way = dto.pack_way,
                approve_flag = ApproveFlag.Approved,
                stop_flag = dto.stop_flag,
                memo = dto.memo
                
            };

            return master;
        }

        #endregion

        #region"查询方案档"
        /// <summary>
        /// Loads all active plans visible to the requested branches, optionally narrows them by id,
        /// then pages them. pageIndex is 1-based: pageIndex 3 with pageSize 20 skips 40 rows and
        /// takes 20. Paging only happens when both values are given; otherwise every match is
        /// returned.
        /// </summary>
        public List<JiCiPackagePlanDTO> LoadSelectPlans(string id, string branch_no, Dictionary<string, object> dicQueryParams,
         string CurrentOperId, string CurrentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<t_rm_vip_storedinfo> servers;
            List<JiCiPackagePlanDTO> ret = new List<JiCiPackagePlanDTO>();
            total = 0;

            servers = GetPlansByBaseWhere(id, dicQueryParams, CurrentOperId, CurrentBranchNo).ToList();

            // The filter runs in memory on the already loaded list, so Contains here is an
            // ordinal, case-sensitive substring match on either number or name.
            if (!string.IsNullOrEmpty(id))
                servers = servers.Where(e => e.server_no.Contains(id) || e.server_name.Contains(id)).ToList();


            total = servers.Count;
            if (pageIndex != null && pageSize != null)
                servers = servers.OrderBy(i => i.server_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();

            if (servers != null && servers.Count() > 0)
            {
                // total is counted before paging, so it is the full match count rather than the
                // size of the current page.
                servers.ToList().ForEach(i =>
                {
                    // Each plan starts as one unit, with its original amount equal to its current
                    // amount. default_valid_date is today plus valid_days at 23:59:59, e.g.
                    // valid_days 30 gives the end of the day 30 days from now, and a null
                    // valid_days gives the end of today.
                    ret.Add(new JiCiPackagePlanDTO()
                    {
                        server_no = i.server_no,
                        server_name = i.server_name,
                        server_qty = 1,
                        card_type = i.stored_flag,
                        consum_num = i.consum_count,
                        consum_amt = i.consum_amt,
                        original_consum_amt = i.consum_amt,
                        default_valid_date =DateTime.Now.Date.AddDays(i.valid_days??0).AddHours(23).AddMinutes(59).AddSeconds(59)
                    });
                });
            }
            return ret;
        }

        /// <summary>
        /// Runs one raw SQL query over t_rm_vip_storedinfo and returns the rows as a materialized
        /// list; the branch list comes from dicQueryParams["branch_no"], and a missing key sends an
        /// empty list.
        /// </summary>
        protected virtual IEnumerable<t_rm_vip_storedinfo> GetPlansByBaseWhere(string server_no, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            dynamic branch_nos = dicQueryParams.ContainsKey("branch_no") ? dicQueryParams["branch_no"] : string.Empty;
            string strBranchNos = branch_nos;
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT  i.[server_no] , ");
            strSql.AppendLine("        i.[server_id] , ");
            strSql.AppendLine("        i.[server_name] , ");
            // branch_no is filled with an empty string; the query yields plan rows, not
            // plan-branch rows.
            strSql.AppendLine("        '' AS [branch_no] , ");
            strSql.AppendLine("        i.[consum_amt] , ");
            strSql.AppendLine("        i.[consum_count] , ");
            strSql.AppendLine("        i.[valid_days] , ");
            strSql.AppendLine("        i.[stored_flag] , ");
            strSql.AppendLine("        i.[stop_flag] , ");
            strSql.AppendLine("        i.[memo]  ");
            strSql.AppendLine("FROM    [dbo].[t_rm_vip_storedinfo] AS i ");
            // The branch test is grouped, so the stop_flag filter applies to both the 'ALL' branch
            // and the EXISTS part. The EXISTS part matches any plan linked to a listed branch. CHARINDEX
            // is a substring test against the ';'-joined list.
            strSql.AppendLine("WHERE i.stop_flag='0' AND ( CHARINDEX('ALL',@branch_nos)>0 OR ( EXISTS (SELECT 1 FROM t_rm_vip_stored_usebranch WHERE server_no=i.server_no AND CHARINDEX(branch_no,@branch_nos)>0 ))) ");
            // GROUP BY lists every selected column except the constant branch_no, so identical
            // plan rows collapse into one.
            strSql.AppendLine("GROUP BY i.[server_no] , ");
            strSql.AppendLine("        i.[server_id] , ");
            strSql.AppendLine("        i.[server_name] , ");
            strSql.AppendLine("        i.[consum_amt] , ");
            strSql.AppendLine("        i.[consum_count] , ");
            strSql.AppendLine("        i.[valid_days] , ");
            strSql.AppendLine("        i.[stored_flag] , ");
            strSql.AppendLine("        i.[stop_flag] , ");
            strSql.AppendLine("        i.[memo] ");


        
            

            // The branch list is sent as a parameter with a trailing ';' appended, e.g.
            // "0001;0002" becomes "0001;0002;".
            var query = Repository.Database.SqlQuery<t_rm_vip_storedinfo>(strSql.ToString(),
            new object[] { new SqlParameter("@branch_nos", strBranchNos+";") });



            return query.ToList();
        }

        //获取单个方案信息
        public int GetJiCiPlan(string server_no, Dictionary<string, object> queryParams, out JiCiPackageDetailDTO packageDTO, ref string msg)
        {
            // Returns the number of matching plans. A result of 0 sets msg and leaves packageDTO
            // null. A result of 1 fills packageDTO with the plan as a detail row. More than one
            // returns that count with packageDTO still null, so callers must check the return
            // value before using the out parameter.
            IEnumerable<t_rm_vip_storedinfo> servers;
            List<t_rm_vip_storedinfo> lsSrever;


            packageDTO = null;

            // Empty operator and branch values are passed; the branch filter comes from
            // queryParams.
            servers = GetPlansByBaseWhere(server_no, queryParams, "", "");

            // Substring match on number or name, so a short code can match several plans, e.g.
            // "01" matches both "S01" and "S010" and the call then returns 2 with no DTO.
            if (!string.IsNullOrEmpty(server_no))
                servers = servers.Where(e => e.server_no.Contains(server_no) || e.server_name.Contains(server_no));

            lsSrever = servers.ToList();

            int countRet = lsSrever.Count;


            if (countRet == 0)
            {
                msg = "没有找到相关方案！";
                return 0;
            }
            else
            {
                if (lsSrever.Count == 1)
                {
                    var p = lsSrever.First();
                    // Unlike the plan list, a null use count and a null original amount become 0
                    // here, and the card-type and use-count labels are filled in through the
                    // format helpers.
                    packageDTO = new JiCiPackageDetailDTO()
                    {
                        server_no = p.server_no,
                        server_name=p.server_name,
                        server_qty=1,
                        card_type = p.stored_flag,
                        consum_num = p.consum_count ?? 0,
                        consum_amt = p.consum_amt,
                        original_consum_amt = p.consum_amt ?? 0,
                        default_valid_date = DateTime.Now.Date.AddDays(p.valid_days ?? 0).AddHours(23).AddMinutes(59).AddSeconds(59),
                        card_type_name = FormatCardType(p.stored_flag),
                        consum_name=FormatConsumNum(p.consum_count)

                    };

                    return 1;
                }
                else
                    return lsSrever.Count;
            }
        }

        #endregion

              
        #region"保存新档额外操作"
        //生成方案单号(为true时先取新号，否则只预估下一个单号)

        private string GeneratePackageNo(bool generateNewPackageNo)
        {
            // With true, the batch first runs pr_get_sheetno for sheet id 'JP' at branch '0000'
            // and then reads the counter, so the number returned is the one just taken. With
            // false, it only reads the counter and adds 1 to preview the next number without
            // consuming it. E.g. with counter 7, preview gives "JP0008".
            StringBuilder strSql = new StringBuilder();
            if (generateNewPackageNo)
            {
                strSql.AppendLine("DECLARE @v_no VARCHAR(20); EXEC dbo.pr_get_sheetno 'JP', '0000', @v_no OUTPUT; ");
            }
            strSql.AppendLine("SELECT CAST(sf.sheet_value AS INT) FROM t_sys_sheetno_flow sf WHERE sf.branch_no = '0000' AND sf.sheet_id = 'JP' ");
            int packageNoValue = Repository.Database.SqlQuery<int>(strSql.ToString()).FirstOrDefault();
            // d4 pads to at least four digits, so 12 gives "JP0012" and 12345 gives "JP12345". If
            // no counter row exists, FirstOrDefault yields 0, so a preview gives "JP0001".
            string packageNo = string.Format("JP{0:d4}", generateNewPackageNo ? packageNoValue : packageNoValue + 1);
            return packageNo;
        }


        /// <summary>
        /// Splits master.branch_no on ';' and saves one master per branch, each with its own drawn
        /// number and its own copy of every detail row. The incoming master and details first get a
        /// preview number and the first branch, and the per-branch copies take their other fields
        /// from that master. A null branch_no throws inside the try and ends as false, with the
        /// message in err.
        /// </summary>
        protected override bool SaveNew(t_rm_vip_packageinfo master, List<t_rm_vip_packageinfo_detail> details, string operId, string branchNo, ref string err)
        {
    
            try
            {
                string[] strArrayBranchNo = master.branch_no.Split(';');
                if (strArrayBranchNo != null && strArrayBranchNo.Length > 0)
                {
                    ///第一次新增返回的是0000的前缀
                    master.package_no = GeneratePackageNo(false);
                    //新建DTO会造成BranchNo为各个分店连接 这边需要修改
                    master.branch_no = strArrayBranchNo[0];
                    //第一次值绑定savenew返回的master的订单号到detail中
                    details.ForEach(d => d.package_no = master.package_no);                 
                    // Each pass draws a fresh number with GeneratePackageNo(true), so branches
                    // "0001;0002" give two masters with different numbers, each carrying copies of
                    // all details.
                    foreach (var t in strArrayBranchNo)
                    {

                        string newpackageNo = GeneratePackageNo(true);
                        //这只是0000的masterpackageNo
                        
                        var newmaster = new t_rm_vip_packageinfo
                        {
                            package_no = newpackageNo,                           
                            branch_no = t,
                            package_id = master.package_id,
                            package_name = master.package_name,
                            consum_amt = master.consum_amt,
                            sale_amt = master.sale_amt,
                            pack_way = master.pack_way,
                            approve_flag = master.approve_flag,
                            stop_flag = master.stop_flag,
                            memo = master.memo,
                        };

                        //下面是把新的detad中的packageNo 绑定到当前切换门店的packageNo上

                        var details1 = new List<t_rm_vip_packageinfo_detail>();
                       
                        // Details are copied rather than reused, so each branch's rows carry that
                        // branch's package_no.
                        foreach (var d in details)
                        {
                            
                            details1.Add(new t_rm_vip_packageinfo_detail
                            {
                                package_no = newpackageNo,                              
                                flow_id = d.flow_id,
                                server_no = d.server_no,
                                server_qty = d.server_qty,
                                consum_amt = d.consum_amt,
                                original_consum_amt = d.original_consum_amt,
                                default_valid_date = d.default_valid_date
                            });

                           
                            
                        }

                        if (details1 != null && details1.Count > 0)
                        {
                            // In each pass, the details are added and saved before their master.
                            Repository.Add(details1);
                            Repository.Save();
                        }

                            Repository.Add(newmaster);
                            Repository.Save();
                        

                        
                    }


                }

                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }

        }
        #endregion

		
		#region "Gets methods"
		//主从明细转DTO
		protected JiCiPackageMasterDTO GeJiCiPackageMasterDTO(t_rm_vip_packageinfo master)
		{
			// Maps an entity into a fresh DTO through AutoMapperHelper and returns the mapped
			// result.
			var ret = new JiCiPackageMasterDTO();
			return AutoMapperHelper.MapTo<t_rm_vip_packageinfo, JiCiPackageMasterDTO>(master, ret);
          }

  
  

        /// <summary>
        /// Always returns exactly one total row, labelled in server_no. With details, it sums
        /// consum_amt and original_consum_amt, counting nulls as 0, e.g. amounts 10 and null give
        /// 10. With null or empty input, the row carries only the label.
        /// </summary>
        public override List<JiCiPackageDetailDTO> GetFooterDTO(List<JiCiPackageDetailDTO> details)
        {
            List<JiCiPackageDetailDTO> lstRetFooter = new List<JiCiPackageDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal totalConsumAmt = 0;
                decimal totalOriginalConsumAmt = 0;

                foreach (var detail in details)
                {

                    totalConsumAmt += detail.consum_amt.GetValueOrDefault(0);
                    totalOriginalConsumAmt+=detail.original_consum_amt??0;
                   
                }

                lstRetFooter.Add(new JiCiPackageDetailDTO
                {
                    server_no =  "合计",
                    consum_amt = totalConsumAmt,
                    original_consum_amt = totalOriginalConsumAmt,                 
                });
            }

            if (lstRetFooter.Count == 0)
            {
                lstRetFooter.Add(new JiCiPackageDetailDTO
                {
                    server_no = "合计",                  
                });
            }

            return lstRetFooter;
        }

		#endregion

		#region "删除单据"
		//删除多个单据SQL
		protected override string GetDeleteDetailSql(string sheetNo)
		{
			// The table name is the entity type's name, and single quotes in sheetNo are doubled
			// before it is placed in the literal, e.g. JP'1 becomes 'JP''1'; a null sheetNo
			// targets rows whose package_no is empty.
			var tableName = typeof(t_rm_vip_packageinfo_detail).Name;
			var sqlFormat = string.Format("DELETE FROM {0} WHERE package_no='{1}'", tableName, (sheetNo ?? string.Empty).Replace("'", "''"));
			return sqlFormat;
        }

		//删除多个单据SQL
		protected override string GetDeleteMasterSql(string sheetNo)
		{
			// Same pattern as the detail delete, aimed at the master table.
			var tableName = typeof(t_rm_vip_packageinfo).Name;
			var sqlFormat = string.Format("DELETE FROM {0} WHERE package_no='{1}'", tableName, (sheetNo ?? string.Empty).Replace("'", "''"));
			return sqlFormat;
		}
		#endregion

		#region "保存更新"
		//修改master属性字段
		protected override List<System.Linq.Expressions.Expression<Func<t_rm_vip_packageinfo, object>>> GetMasterUpdateProperties()
		{
			// Lists the master columns for update; approve_flag and stop_flag are absent, and
			// stop_flag has its own list in GetMasterStopProperties.
			return new List<System.Linq.Expressions.Expression<Func<t_rm_vip_packageinfo, object>>>
			{

				e => e.package_name,                 
                e => e.consum_amt,
                e => e.sale_amt,
                e => e.pack_way,
                e => e.branch_no,
                e => e.package_id,
                e => e.memo
				
			};
            
		}
        

		//修改detail属性字段
		protected override List<System.Linq.Expressions.Expression<Func<t_rm_vip_packageinfo_detail, object>>> GetDetailUpdateProperties()
		{
            // No detail columns are named for update; null is returned instead of a list.
            return null;
            
		}

		#endregion

        #region "停用单据"

        /// <summary>
        /// Only the key and stop_flag "1" are set; GetMasterStopProperties names stop_flag as the
        /// single column for this path.
        /// </summary>
        protected override t_rm_vip_packageinfo CreateStopMaster(JiCiPackageMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_rm_vip_packageinfo
            {
                stop_flag = "1",               
                package_no = dto.package_no
            };

            return master;
        }

        /// <summary>
        /// Also reused by ResumeSheet, since stopping and resuming change the same single column.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_rm_vip_packageinfo, object>>> GetMasterStopProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_rm_vip_packageinfo, object>>>
            {

                e => e.stop_flag
            };
        }

        #endregion

        #region "启用单据"

        /// <summary>
        /// Reactivates a package by writing stop_flag "0" for its package_no inside a database
        /// transaction. A null DTO or detail list, or an empty operator or branch, throws
        /// ArgumentNullException before any work; any later failure returns null with the message
        /// in err.
        /// </summary>
        public virtual JiCiPackageMasterDTO ResumeSheet(JiCiPackageMasterDTO mstDTO, List<JiCiPackageDetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err)
        {

            if (mstDTO == null)
                throw new ArgumentNullException("mstDTO");

            if (detDTOs == null)
                throw new ArgumentNullException("detDTOs");

            if (string.IsNullOrEmpty(operId))
                throw new ArgumentNullException("operId");

            if (string.IsNullOrEmpty(branchNo))
                throw new ArgumentNullException("branchNo");

            try
            {
                var master = CreateResumeMaster(mstDTO, operId, branchNo);
                var details = detDTOs.Select(d => CreateDetail(master, d)).ToList();

                using (var tranScope = Repository.Database.BeginTransaction())
                {
                    var committed = false;
                    try
                    {
                        // The stop-column list is reused, so only stop_flag is passed to
                        // UpdateProperties.
                        var keyProps = GetMasterStopProperties();
                        Repository.UpdateProperties(master, keyProps);
                        Repository.Save();

                        tranScope.Commit();
                        // committed is set right after Commit, so an exception thrown later while
                        // filling the DTO does not call Rollback on a transaction that is already
                        // committed.
                        committed = true;

                        ///界面上检测不出0000上的方案档审核两边都显示成审核,审核不会联级修改,所以将检测改
                        ///为件PackageMasterDTO返回值赋给MasterDTO然后返回到界面显示出来.
                        DealResumeReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);

                        

                        return mstDTO;
                    }
                    catch (Exception ex)
                    {
                        if (!committed)
                            tranScope.Rollback();
                        err = ex.Message;
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers failures before the transaction starts, such as building
                // the master or details or opening the transaction.
                err = ex.Message;
                return null;
            }

        }


        /// <summary>
        /// Builds a master with only the key and stop_flag "0", mirroring CreateStopMaster.
        /// </summary>
        protected t_rm_vip_packageinfo CreateResumeMaster(JiCiPackageMasterDTO dto, string operId, string branchNo)
        {


            var master = new t_rm_vip_packageinfo
            {
                stop_flag = "0",
                package_no = dto.package_no
            };

            return master;
        }

        /// <summary>
        /// Reports the package as active and approved; approve_flag is set to Approved without
        /// reading the master's value.
        /// </summary>
        protected void DealResumeReturnMasterDTO(JiCiPackageMasterDTO mstDTO, t_rm_vip_packageinfo master, string operId, string operName, string branchNo, string branchName)
        {

            mstDTO.stop_flag = master.stop_flag;
            mstDTO.approve_flag = ApproveFlag.Approved;

        }

        #endregion

    }
}
