/*
 * Manages baby age-section definitions stored in t_vip_baby_section_set: single-record insert,
 * update and lookup, batch delete, and a report query with export formatting. Insert and Modify
 * share one path. CreateDtoToEntity turns the string-typed DTO bounds into integers, and the
 * shared ValidateEntity checks the required fields. The write then runs inside a repository
 * transaction, and ConvertEntityToDto builds the returned DTO. GetSqlString and GetParams must
 * stay in step, since the SQL references @sfilter only when GetParams adds it. HandleExportDatas
 * rewrites the codes in returned DTOs into display labels, in place.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    using Common = EVMETOR.ESHOP5.Common;
    /// <summary>
    /// Report service for the section table. The base class is parameterized by the DTO, so report
    /// rows are VipBabySectionSetDTO objects whose start and end bounds are held as strings.
    /// </summary>
    public class VipBabySectionSetAppService : BaseReportAppService<VipBabySectionSetDTO>
    {
        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="sectionSet"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public VipBabySectionSetDTO Insert(VipBabySectionSetDTO sectionSet, Dictionary<string, object> dicQueryParams, ref string error)
        {
            try
            {
                // Conversion happens before the transaction opens. Non-numeric bounds are already
                // 0 at this point, so validation sees integers, not the raw text.
                t_vip_baby_section_set entity = CreateDtoToEntity(sectionSet);
                VipBabySectionSetDTO dto = new VipBabySectionSetDTO();

                // Validation runs inside the transaction. A rejected entity rolls the transaction
                // back, and the caller gets null with error set by the validator.
                using (var trans = Repository.Database.BeginTransaction())
                {  
                    //缺省值
                    BeforeInsert(entity);
                    //数据验证
                    if(!ValidateBeforeInsert(entity,ref error))
                    {
                        trans.Rollback();
                        return null;
                    }
                    
                   
                    //添加t_vip_baby_section_set
                    Repository.Add<t_vip_baby_section_set>(entity);
                    
                    // Save writes the added row within the open transaction. Nothing is durable
                    // until Commit below.
                    Repository.Save();
                    
                    //提交事务
                    trans.Commit();
                }
                
                // The result is rebuilt from the entity, so the bounds come back as normalized
                // integer text; for example, input ' 07' returns '7'.
                dto = ConvertEntityToDto(entity);
                
                return dto;
            }
            catch (Exception ex)
            {
                // Exceptions propagate to the caller instead of being put into error, unlike
                // Delete and QueryById.
                throw ex;
            }
        }


        /// <summary>
        /// 将DTO转换成entity
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public t_vip_baby_section_set CreateDtoToEntity(VipBabySectionSetDTO dto)
        {
            t_vip_baby_section_set entity = new t_vip_baby_section_set();
            
            // Text fields are copied as they are. Null or empty values are not rejected here but
            // later, by ValidateEntity.
            entity = new t_vip_baby_section_set
            {
                section_id=dto.section_id,
                section_name=dto.section_name,
                preg_type=dto.preg_type,
                time_type=dto.time_type,
                memo=dto.memo,
                
            };
            int start = 0;
            // Bounds arrive as text. int.TryParse accepts surrounding spaces and a sign, and
            // anything unparsable, null or empty becomes 0. For example, '12' gives 12, 'abc'
            // gives 0, and '-3' gives -3, which ValidateEntity later rejects as negative.
            if(!int.TryParse(dto.section_start, out start))
            {
                start = 0;
            }
            entity.section_start = start;
            // The same local is reused for the end bound, so it is reset before parsing
            // section_end.
            start = 0;
            if (!int.TryParse(dto.section_end, out start))
            {
                start = 0;
            }
            entity.section_end = start;

            return entity;
        }

        /// <summary>
        /// 实体转DTO
        /// </summary>
        /// <param name="section_set"></param>
        /// <returns></returns>
        public VipBabySectionSetDTO ConvertEntityToDto(t_vip_baby_section_set section_set)
        {
            VipBabySectionSetDTO dto = new VipBabySectionSetDTO();
            // A null bound in the stored entity is reported as '0', so callers cannot tell a
            // missing bound from a zero one.
            dto = new VipBabySectionSetDTO
            {
                section_id=section_set.section_id,
                section_name=section_set.section_name,
                preg_type=section_set.preg_type,
                time_type=section_set.time_type,
                section_start = (section_set.section_start.HasValue ? section_set.section_start.Value : 0).ToString(),
                section_end= (section_set.section_end.HasValue ? section_set.section_end.Value : 0).ToString(),
                memo=section_set.memo,
                
            };
            
            return dto;
        }

        /// <summary>
        /// 插入前缺省处理
        /// </summary>
        /// <param name="entity"></param>
        protected void BeforeInsert(t_vip_baby_section_set entity)
        {
            
        }

        /// <summary>
        /// 插入验证
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="error"></param>
        protected bool ValidateBeforeInsert(t_vip_baby_section_set entity, ref string error)
        {
            return ValidateEntity(entity, ref error);
        }

        /// <summary>
        /// 数据验证
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        static bool ValidateEntity(t_vip_baby_section_set entity, ref string error)
        {
            // Checks stop at the first failure, so error names only one field. The order is id,
            // name, pregnancy flag, time type, start, end.
            if (entity.section_id == null || entity.section_id == string.Empty)
            {
                error = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "section_id");
                return false;
            }
            if (entity.section_name == null || entity.section_name == string.Empty)
            {
                error = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "section_name");
                return false;
            }
            if (entity.preg_type == null || entity.preg_type == string.Empty)
            {
                error = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "preg_type");
                return false;
            }
            if (entity.time_type == null || entity.time_type == string.Empty)
            {
                error = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "time_type");
                return false;
            }
            // A negative bound is reported with the same ArgNull message as a missing one. Zero
            // passes, and start and end are each checked on their own.
            if (entity.section_start == null || entity.section_start < 0)
            {
                error = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "section_start");
                return false;
            }
            if (entity.section_end == null || entity.section_end < 0)
            {
                error = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "section_end");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="sectionSet"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public VipBabySectionSetDTO Modify(VipBabySectionSetDTO sectionSet, Dictionary<string, object> dicQueryParams, ref string error)
        {
            try
            {
                //dto -> entity
                t_vip_baby_section_set entity = CreateDtoToEntity(sectionSet);
                VipBabySectionSetDTO dto = new VipBabySectionSetDTO();

                // Same sequence as Insert: defaults, then validation with rollback and a null
                // return on failure, then the write and the commit.
                using (var trans = Repository.Database.BeginTransaction())
                {
                    
                    //缺省处理
                    BeforeModify(entity);

                    //数据验证
                    if (!ValidateBeforeModify(entity, ref error))
                    {
                        trans.Rollback();
                        return null;
                    }
                    
                    //待修改的对象 -- t_vip_baby_section_set
                    var columns = new List<System.Linq.Expressions.Expression<Func<t_vip_baby_section_set, object>>>();
                    
                    columns.Add(e => e.section_name);

                    columns.Add(e => e.preg_type);

                    columns.Add(e => e.time_type);

                    columns.Add(e => e.section_start);

                    columns.Add(e => e.section_end);

                    columns.Add(e => e.memo);

                    // The entity here is a fresh object built from the DTO, not one read from the
                    // database.
                    Repository.UpdateProperties<t_vip_baby_section_set>(entity, columns);
                    Repository.Save();

                    //提交事务
                    trans.Commit();
                }

                // The returned DTO reflects the parsed input values, not a re-read of the stored
                // row.
                dto = ConvertEntityToDto(entity);
                return dto;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 修改前置缺省处理
        /// </summary>
        /// <param name="entity"></param>
        private void BeforeModify(t_vip_baby_section_set entity)
        {

        }
        /// <summary>
        /// 修改前置校验
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool ValidateBeforeModify(t_vip_baby_section_set entity, ref string error)
        {
            return ValidateEntity(entity, ref error);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="sectionSet"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool Delete(List<VipBabySectionSetDTO> sectionSet, Dictionary<string, object> dicQueryParams, ref string error)
        {
            try
            {
                // All DTOs are converted up front. A null list throws here, and the catch below
                // turns that into error.
                List<t_vip_baby_section_set> entity = sectionSet.ConvertAll<t_vip_baby_section_set>(v => CreateDtoToEntity(v));
                                
                // One transaction covers the whole batch. If the third item fails validation, the
                // removals already saved for the first two are rolled back with it.
                using (var trans = Repository.Database.BeginTransaction())
                {
                    //数据验证
                    foreach (var e in entity)
                    {
                        // Only section_id is required for deletion; the other fields are not
                        // validated here.
                        if (!ValidateBeforeDelete(e, ref error))
                        {
                            trans.Rollback();
                            return false;
                        }

                        Repository.Remove<t_vip_baby_section_set>(e);
                        // Save runs once per item, but each save stays inside the shared
                        // transaction until Commit.
                        Repository.Save();
                    }

                    //提交事务
                    trans.Commit();
                }
                // An empty list removes nothing and still returns true.
                return true;
            }
            catch (Exception ex)
            {
                // Unlike Insert and Modify, failures here are reported through error and a false
                // result instead of being thrown.
                error = ex.Message;
                return false;
            }
        }
        protected bool ValidateBeforeDelete(t_vip_baby_section_set entity, ref string error)
        {
            //必填验证
            if (entity.section_id == null || entity.section_id == string.Empty)
            {
                error = string.Format(Common.Message.ArgNull, "section_id");
                return false;
            }
            return true;
        }

        protected override void HandleExportDatas(List<VipBabySectionSetDTO> lst)
         {
            // A null list is left untouched. Otherwise each DTO is modified in place, so the
            // caller's list holds display text afterwards.
            if (lst != null)
            {
                lst.ForEach(v => {
                    // '1' is shown as '是' (yes). Any other value, null included, is shown as '否'
                    // (no).
                    v.preg_type = v.preg_type == "1" ? "是" : "否";
                    // Each unit code relabels the time type and appends its unit to both bounds.
                    // For example, time_type 'W' with section_start '4' becomes '按周' and '4周'.
                    switch (v.time_type)
                    {
                        case "D":
                            v.time_type = "按天";
                            v.section_start = String.Format("{0}天",v.section_start);
                            v.section_end = String.Format("{0}天", v.section_end);
                            break;
                        case "W":
                            v.time_type = "按周";
                            v.section_start = String.Format("{0}周", v.section_start);
                            v.section_end = String.Format("{0}周", v.section_end);
                            break;
                        case "M":
                            v.time_type = "按月";

                            v.section_start = String.Format("{0}月", v.section_start);
                            v.section_end = String.Format("{0}月", v.section_end);
                            break;
                        case "Y":
                            v.time_type = "按年";

                            v.section_start = String.Format("{0}年", v.section_start);
                            v.section_end = String.Format("{0}年", v.section_end);
                            break;
                        // Unrecognized or null codes fall back to the day labels, the same as 'D'.
                        default:
                            v.time_type = "按天";

                            v.section_start = String.Format("{0}天", v.section_start);
                            v.section_end = String.Format("{0}天", v.section_end);
                            break;
                    }
                });
            }
         }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="section_id"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public VipBabySectionSetDTO QueryById(string section_id, Dictionary<string, object> dicQueryParams, ref string error)
        {
            VipBabySectionSetDTO dto = new VipBabySectionSetDTO();
            try
            {

                t_vip_baby_section_set entity = new t_vip_baby_section_set();
                
                // If several rows share the id, First takes whichever matching row the query
                // returns first.
                var queryResult = Repository.t_vip_baby_section_set.Where(e => e.section_id == section_id);
                if (queryResult.Any())
                {
                    entity = queryResult.First();
                    dto = ConvertEntityToDto(entity);
                }
                else
                {
                    // When no row matches, the caller gets null with a not-found message in error.
                    // An exception also yields null, with its message in error.
                    error = string.Format("宝宝属性区间定义{0}不存在！", section_id);
                    dto = null;
                }               
                return dto;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 取报表sql语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} receives the optional filter clause, and 'where 1=1' lets that clause begin with
            // AND whether or not it is present. The bounds are converted to varchar so the columns
            // match the DTO's string properties.
            string sql = @" select section_id, section_name, preg_type, time_type, convert(varchar(20),section_start) as section_start, convert(varchar(20),section_end) as section_end, memo from t_vip_baby_section_set as a where 1=1 {0} ";

            StringBuilder whereSql = new StringBuilder();
            
            // A whitespace-only filter counts as absent. GetParams uses the same test, which keeps
            // @sfilter declared exactly when this clause references it.
            if (conditions.ContainsKey("sfilter") && !string.IsNullOrEmpty(conditions["sfilter"].ToObject<string>().Trim()))
            {
                //名称条件
                whereSql.Append(" AND ( a.section_id like @sfilter or a.section_name like @sfilter or a.memo like @sfilter ) ");
            }
            string moreWhereSql = whereSql.ToString();
            string preSql = string.Format(sql, moreWhereSql);
            return preSql;
        }
        /// <summary>
        /// 取sql语句的统计行
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
				// Returns an empty string, so this report supplies no summary-row SQL.
				return "";
            }

        /// <summary>
        /// 查询参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var queryParams = new List<SqlParameter>();
            if (conditions.ContainsKey("sfilter") && !string.IsNullOrEmpty(conditions["sfilter"].ToObject<string>().Trim()))
            {
                // The trimmed filter is wrapped in % for a contains match against id, name and
                // memo; for example, ' bab ' becomes '%bab%'.
                queryParams.Add(new SqlParameter("@sfilter", "%" + conditions["sfilter"].ToObject<string>().Trim() + "%"));
            }
   
            return queryParams;
        }

        protected override string GetDefaultSort()
        {
            // The default order is section_id, then section_name, given as a comma-separated
            // column list.
            return "section_id,section_name";
        }
    }
}
