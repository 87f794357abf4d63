/*
 * Handles report queries and create, read, update and delete operations for master rows that pair
 * a setting number with a list of item numbers. The report members give the base report service
 * its SQL, default sort and filter parameters. That SQL joins master rows to their setting names.
 * Add saves the master before building its details, so each detail can carry the pro_id read back
 * from it. Update and delete remove every detail for a pro_id before writing. Each write runs its
 * saves inside one transaction, rolls back on an exception and returns false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ItemBuinessSettingAppService : BaseReportAppService<ItemBuSettingMasterDTO>
    {
        /// <summary>
        /// The returned text ends in where 1=1 so further AND clauses can be appended; none of the
        /// arguments are read, so the text is the same on every call.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder strSql = new StringBuilder("");

            strSql.Append("SELECT mast.pro_id,mast.setting_no,setting.setting_name,mast.creationtime FROM\t ");
            strSql.Append(" t_bd_paramset_master mast inner join t_bd_parameter_setting setting ");
            strSql.Append(" on mast.setting_no=setting.setting_no where 1=1 ");
            return strSql.ToString();
        }

        /// <summary>
        /// Returns an empty string, so no summing SQL text is supplied for this report.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "";
        }
        /// <summary>
        /// Matches the mast.creationtime column selected in GetSqlString.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "creationtime";
        }

        /// <summary>
        /// Adds a parameter only for a condition that is present and non-blank after trimming; time
        /// is not read. For example, branch_no " 01 " becomes "01%", a prefix pattern.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Unlike the other filters, item_no is wrapped on both sides, so "A1" becomes
                // "%A1%" and matches the value anywhere in the field.
                sqlParams.Add(new SqlParameter("@item_no","%" + conditions["item_no"].ToObject<string>().Trim() + "%")); 
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
          
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                    sqlParams.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
                
            }
            return sqlParams;
        }

        /// <summary>
        /// Projects every item row, with no filter, to just its number and name.
        /// </summary>
        public List<BaseItemDTO> LoadIteminfo()
        {
            var dbset = this.Repository.t_bd_item_info;
            var dto = dbset.Select(c => new BaseItemDTO
            {
                item_no =c.item_no,
                item_name=c.item_name
            });

            return dto.ToList();
        }

        /// <summary>
        /// Returns true only after Commit; any exception is swallowed and turns into false. The
        /// creation time comes from the local clock, not from the DTO.
        /// </summary>
        public bool AddItemBuinessSetting(ItemBuSettingMasterDTO Master, List<ItemBuSttingDetailDTO> Details)
        {
            bool flag = true;
            try
            {
               var MasterEntity=new t_bd_paramset_master();
               MasterEntity.setting_no = Master.setting_no;
               MasterEntity.pro_type =Master.pro_type;
               MasterEntity.flag = Master.flag;
               MasterEntity.creationtime = DateTime.Now;
               using (var transaction = this.Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
               {
                   try
                   {
                       // The master is saved before the loop so that MasterEntity.pro_id, read
                       // inside the loop, is the value held after the row is stored.
                       this.Repository.Add(MasterEntity);
                       this.Repository.Save();
                       var DetailEntity = new List<t_bd_parampro_detail>();
                       foreach(var item in Details)
                       {
                           var entity = new t_bd_parampro_detail();
                           entity.pro_id = MasterEntity.pro_id;
                           entity.item_no = item.item_no;
                           // Each detail gets an empty rev1.
                           entity.rev1 = "";
                           DetailEntity.Add(entity);
                       }
                       // All details are added and saved together. An empty Details list adds
                       // nothing, leaving a committed master with no details.
                       this.Repository.Add(DetailEntity);
                       this.Repository.Save();
                       transaction.Commit();
                   }
                   catch (Exception ex)
                   {
                       transaction.Rollback();
                       flag = false;
                   }
               }
            }
            catch (Exception ex)
            {
                // Reached when the failure happens outside the inner try, for example while
                // opening the transaction.
                flag = false;
            }
 
            return flag;
        }

        /// <summary>
        /// Of the master's fields, only setting_no is changed. The item list is replaced wholesale
        /// under the same pro_id.
        /// </summary>
        public bool UpdateBuinessSetting(ItemBuSettingMasterDTO Master, List<ItemBuSttingDetailDTO> Details)
        {
            bool flag = true;
            try
            {
                // The master and its current details are loaded before the transaction opens.
                var t_bd_paramset_master = this.Repository.t_bd_paramset_master.Where(t => t.pro_id.Equals(Master.pro_id));

                var masterEntity = t_bd_paramset_master.ToList().FirstOrDefault();
                masterEntity.setting_no = Master.setting_no;
                
                var detailQuery = this.Repository.t_bd_parampro_detail.Where(t => t.pro_id.Equals(Master.pro_id));
                var detail = detailQuery.ToList();
                using (var transaction = this.Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        
                        // All old details are removed and the new list is inserted, so an item
                        // present in both lists is deleted and re-added rather than kept.
                        this.Repository.Remove(detail);
                        this.Repository.Update(masterEntity);
                        this.Repository.Save();
                        var DetailEntity = new List<t_bd_parampro_detail>();
                        foreach (var item in Details)
                        {
                            var entity = new t_bd_parampro_detail();
                            entity.pro_id = masterEntity.pro_id;
                            entity.item_no = item.item_no;
                            entity.rev1 = "";
                            DetailEntity.Add(entity);
                        }
                        this.Repository.Add(DetailEntity);
                        this.Repository.Save();
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        flag = false;
                    }
                }
                 
            }
            catch (Exception ex)
            {
                // Also catches exceptions raised while loading the master and details before the
                // transaction starts.
                flag = false;
            }
            return flag;
        }

        public List<ItemBuSettingMasterDTO> QueryMast(string proid)
        {
            // Convert.ToInt32 returns 0 for a null string and throws for non-numeric text; that
            // exception is not caught here.
            int id = Convert.ToInt32(proid);
            // This is an inner join, so a master whose setting_no has no matching setting row
            // yields an empty list. Only setting_no and setting_name are filled in.
            var dbset = this.Repository.t_bd_paramset_master.Join(this.Repository.t_bd_parameter_setting,
                 t => t.setting_no, f => f.setting_no, (t, f) => new { t, f });
             var dto = dbset.Where(h => h.t.pro_id.Equals(id)).Select(t => new ItemBuSettingMasterDTO
            {
                setting_no =t.t.setting_no ,
                setting_name = t.f.setting_name
            });

            return dto.ToList();
        }

        public List<ItemBuSttingDetailDTO> QueryDatetial(int proid)
        {

            // Details whose item_no has no row in item info are dropped by the inner join rather
            // than returned with an empty name.
            var dbset = this.Repository.t_bd_parampro_detail.Join(this.Repository.t_bd_item_info,
                 t => t.item_no, f => f.item_no, (t, f) => new { t, f });
            var dto = dbset.Where(h => h.t.pro_id.Equals(proid)).Select(t => new ItemBuSttingDetailDTO
            {
                 pro_id=t.t.pro_id,
                 item_no=t.t.item_no,
                 item_name=t.f.item_name,
                 item_subno =t.f.item_subno,
                 unit_no=t.f.unit_no
            });

            return dto.ToList();
        }

        /// <summary>
        /// The lookups run outside any try, so an exception while loading reaches the caller. Only
        /// a failure during remove, save or commit returns false.
        /// </summary>
        public bool DeleteItemSetting(int id)
        {
            bool flag = true;
            
            var t_bd_paramset_master = this.Repository.t_bd_paramset_master.Where(t => t.pro_id.Equals(id));
            var t_bd_parampro_detail = this.Repository.t_bd_parampro_detail.Where(t => t.pro_id.Equals(id));
            var masterEntity = t_bd_paramset_master.ToList().FirstOrDefault();
            var detail = t_bd_parampro_detail.ToList();
            using (var transaction = this.Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    // Details and master are removed together and written in a single Save inside
                    // the transaction.
                    this.Repository.Remove(detail);
                    this.Repository.Remove(masterEntity);
                    this.Repository.Save();
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    flag =false;
                }
            }


            return flag;
        }

        /// <summary>
        /// Returns true only when no master row already uses settingno. For example, if a master
        /// with setting_no "S1" exists, passing "S1" returns false.
        /// </summary>
        public bool VerificationSettingNo(string settingno)
        {
            bool flag = true;
            var t_bd_paramset_master = this.Repository.t_bd_paramset_master.Where(t => t.setting_no.Equals(settingno));
            var list = t_bd_paramset_master.ToList();
            if (list != null && list.Count() > 0)
            {
                flag = false;
            }
            return flag;
        }

    }
}
