/*
 * Serves the membership-marketing screens: it lists card types and coupon types, loads and saves
 * each card type's normal marketing setup, and checks that the coupon types picked for it may be
 * given away. The list queries build lists of filter expressions and pass them to Repository.Query
 * or Where, and project to DTOs only at the end, so filtering runs in the database. Saving goes
 * through ValidateBeforeSaveNormalSett, then ConvertDTOtoEntity, then rewrites the card type's
 * t_vip_normal_cert rows inside one transaction. Loading goes the other way: QueryNormalSett reads
 * the setup row, and ConvertEntityToDTO fills its three gift lists through QueryNormalCertList.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;



namespace EVMETOR.ESHOP5.Application.Vip
{

    public class VipMarketingInfoAppService : BaseAppService
    {
        /// <summary>
        /// Reads system settings. QueryVipTypes uses it to decide whether card types are filtered
        /// by area.
        /// </summary>
        private ISysSettingService _sysSetSrv;
        IOperGrantService _operGrant;
        /// <summary>
        /// Both services are created here rather than passed in, so every instance works against
        /// its own service objects.
        /// </summary>
        public VipMarketingInfoAppService()
        {
            _sysSetSrv = new SysSettingService();
             _operGrant = new OperGrantService();
        }


        /// <summary>
        /// 查询会员卡类型列表
        /// </summary>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<VipTypeDTO> QueryVipTypes(string query, int? pageIndex, int? pageSize, out int total, string currentAreaNo, string loginBranchNo, bool isAreaLogin)
        {
            List<Expression<Func<t_rm_vip_type, bool>>> parms = new List<Expression<Func<t_rm_vip_type, bool>>>();
            string openBranchDefaultAll = string.Empty;
            // Any stored value other than "1" counts as "0", so only an exact "1" turns on area
            // filtering. The default passed in is "0".
            openBranchDefaultAll = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0", true) == "1" ? "1" : "0";
            #region 1) 界面切换地区时，如果界面选择的当前区域有对应专属会员卡类型就显示当前区域专属会员卡类型，
            //否则全部地区专属会员卡类型和“全部”专属会员卡类型都可以进行营销设置
            if (openBranchDefaultAll == "1" && (loginBranchNo != "0000" || isAreaLogin))
            {
                // Both sides are upper-cased, so the area match ignores case. currentAreaNo must
                // therefore be non-null whenever this filter is used.
                Expression<Func<t_rm_vip_type, bool>> linshi = e => e.branch_clsno.ToUpper() != "ALL" && e.branch_clsno.ToUpper() == currentAreaNo.ToUpper();
                // Count runs as its own query before the main one. It only decides whether the
                // area has card types of its own.
                if (Repository.t_rm_vip_type.Count(linshi) > 0)//总部和门店登录一样
                {
                    parms.Add(linshi);
                }
                else
                {
                    // When the area has no card types of its own, only types marked "ALL" are
                    // offered. This test is case-sensitive, unlike the area match above. For
                    // example, with area "A01" and no A01 types, only "ALL" rows are returned.
                    parms.Add(t => t.branch_clsno == "ALL");
                }
            }
            #endregion
            #region 2)界面查询，类型编号、类型名称模糊查询
            // query must be non-null because Trim is called on it. A string of only spaces counts
            // as empty, and then no text filter is added.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // Contains on an entity column becomes a substring match in the database, against
                // either the type id or the type name.
                parms.Add(e => e.type_id.Contains(query.Trim()) || e.type_name.Contains(query.Trim()));
            }
            #endregion
            // total comes back through Repository.Query together with the requested page, and the
            // page is keyed on type_id.
            var entitys = Repository.Query<t_rm_vip_type, string>(parms, e => e.type_id, true, pageIndex, pageSize, out total);
            return entitys.Select(e => new VipTypeDTO()
            {
                id = e.type_id,
                name = e.type_name.Trim(),
                memo = e.memo,
            }).ToList();
        }
        /// <summary>
        /// 查询券种基本信息
        /// </summary>
        /// <param name="sId">券种编码</param>
        /// <returns></returns>
        public t_rm_giftcert_baseinfo QueryCouponType(string sId)
        {
            // When no base-info row matches, the caller gets this empty entity rather than null.
            t_rm_giftcert_baseinfo entity = new t_rm_giftcert_baseinfo();
            List<Expression<Func<t_rm_giftcert_baseinfo, bool>>> parms = new List<Expression<Func<t_rm_giftcert_baseinfo, bool>>>();
            parms.Add(m=>m.cert_code==sId);
            IQueryable<t_rm_giftcert_baseinfo> query = Repository.Query<t_rm_giftcert_baseinfo, string>(parms, e => e.cert_code, true);
            IQueryable<t_rm_giftcert_baseinfo> dtos = query.Select(e => e);
            if (dtos.Any())
            {
                entity = dtos.First();
            }
            // The number-generation check runs even when the base-info lookup found nothing. So a
            // type whose genset says manual numbering (gen_type "0") always throws, which stops it
            // being used for normal marketing.
            List<Expression<Func<t_rm_giftcert_genset, bool>>> certparams = new List<Expression<Func<t_rm_giftcert_genset, bool>>>();
            certparams.Add(m=>m.cert_code==sId);
            IQueryable<t_rm_giftcert_genset> certquery = Repository.Query<t_rm_giftcert_genset, string>(certparams, e => e.cert_code, true);
            if(certquery.Any())
            {
                t_rm_giftcert_genset certbase = certquery.FirstOrDefault();
                if(certbase.gen_type=="0")
                {
                    throw new Exception(string.Format("券类型【{0}】设置为手工填写券号信息，不能用于会员普通营销",certbase.cert_code));
                }
            }
            
            return entity;
        }
        /// <summary>
        /// 查询符合条件的优惠券类型(注意由于IQueryable延迟执行特性，所以最后才进行Select操作)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        public List<CouponTypeDTO> QueryCouponTypeById(string id, string currentAreaNo = null)
        {
            // Uses the current time including time of day. For example, a coupon whose end_date is
            // today at 08:00 is excluded here at 15:00, while QueryCouponTypes, which compares
            // against midnight, still lists it.
            DateTime dateOfNow = DateTime.Now;
            List<CouponTypeDTO> dtos = null;
            // A blank or whitespace id returns null, not an empty list.
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                List<Expression<Func<t_rm_giftcert_baseinfo, bool>>> parms = new List<Expression<Func<t_rm_giftcert_baseinfo, bool>>>();
                parms.Add(t => t.cert_code.Contains(id.Trim()));
                // Validity type "1" means the date window must include now, while type "2" passes
                // without a date check. Only coupon types with send_status "0" are kept.
                parms.Add(e => (e.validity_type == "1" && e.begin_date <= dateOfNow && e.end_date >= dateOfNow) || (e.validity_type == "2"));
                parms.Add(e => e.send_status == "0");
                // Each Where only composes the query, and nothing runs until ToList below.
                var entitys = Repository.t_rm_giftcert_baseinfo.Select(o => o);
                foreach (var parm in parms)
                {
                    entitys = entitys.Where(parm);
                }
                //会员卡可以使用除券号方式是“手工”、“手工录入”之外的券种
                List<Expression<Func<t_rm_giftcert_genset, bool>>> certparms = new List<Expression<Func<t_rm_giftcert_genset, bool>>>();
                certparms.Add(e => e.gen_type != "0");
                var certs = Repository.Query<t_rm_giftcert_genset, string>(certparms, e => e.cert_code, true);
                // The inner join drops coupon types that have no genset row or whose gen_type is
                // "0". cert_type "0", "1" and "2" are mapped to their labels, and any other value
                // gets the unknown-type label.
                var datasets = certs.Join(entitys, s => s.cert_code, e => e.cert_code, (s, e) => new { s, e }).OrderBy(h => h.e.cert_code).Select(g => new CouponTypeDTO()
                {
                    id = g.e.cert_code,
                    name = g.e.cert_type.Trim() == "0" ? "代金券" : (g.e.cert_type.Trim() == "1" ? "领用券" : (g.e.cert_type.Trim() == "2" ? "折扣券" : "未知券类型")),
                    memo = g.e.memo
                });
                dtos = datasets.ToList();
            }
            return dtos;
        }
        /// <summary>
        /// 分页查询符合条件的优惠券类型信息
        /// </summary>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<CouponTypeDTO> QueryCouponTypes(string query, int? pageIndex, int? pageSize, out int total, string currentAreaNo, string loginBranchNo, bool isAreaLogin)
        {
            // Today's date at 00:00, so a coupon ending any time today still counts as valid and
            // one starting later today does not.
            DateTime dateOfNow = DateTime.Parse(DateTime.Now.ToShortDateString()+" 00:00:00");
            List<Expression<Func<t_rm_giftcert_baseinfo, bool>>> parms = new List<Expression<Func<t_rm_giftcert_baseinfo, bool>>>();

            #region 2)界面查询，券号、券名、券种类型模糊查询
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                string cpType = "";
                // The search text is also matched against the three type labels. For example, the
                // query "券" is contained in the first label, so cpType becomes "0" and every
                // type-0 coupon matches as well. When no label contains the text, cpType stays ""
                // and this clause matches only an empty cert_type.
                if ("代金券".Contains(query.Trim())) cpType = "0";
                else if ("领用券".Contains(query.Trim())) cpType = "1";
                else if ("折扣券".Contains(query.Trim())) cpType = "2";
                parms.Add(e => e.cert_code.Contains(query.Trim()) || e.memo.Contains(query.Trim())||e.cert_type.Equals(cpType));
            }
            parms.Add(e => (e.validity_type == "1" && e.begin_date <= dateOfNow && e.end_date >= dateOfNow)||(e.validity_type=="2"));
            parms.Add(e => e.send_status == "0");
            #endregion
            //会员卡可以使用除券号方式是“手工”、“手工录入”之外的券种
            List<Expression<Func<t_rm_giftcert_genset, bool>>> certparms = new List<Expression<Func<t_rm_giftcert_genset, bool>>>();
            certparms.Add(e => e.gen_type != "0");
            var certs = Repository.Query<t_rm_giftcert_genset, string>(certparms, e => e.cert_code, true);
            // Paging and total are applied to the base-info query before it is joined with the
            // genset rows.
            var entitys = Repository.Query<t_rm_giftcert_baseinfo, string>(parms, e => e.cert_code, true, pageIndex, pageSize, out total);
            // Same label mapping as in QueryCouponTypeById, with the face amount added for the
            // list.
            var datasets = certs.Join(entitys, s => s.cert_code, e => e.cert_code, (s, e) => new { s, e }).Select(g => new CouponTypeDTO()
            {
                id = g.e.cert_code,
                name = g.e.cert_type.Trim() == "0" ? "代金券" : (g.e.cert_type.Trim() == "1" ? "领用券" : (g.e.cert_type.Trim() == "2" ? "折扣券" : "未知券类型")),
                memo = g.e.memo,
                FaceValue = g.e.cert_amt
            });
            return datasets.ToList();
        }
        /// <summary>
        /// 查询会员普通营销设定值
        /// </summary>
        /// <returns></returns>
        public VipNormalMarketingsetDTO QueryNormalSett(string sId)
        {
            VipNormalMarketingsetDTO dto = new VipNormalMarketingsetDTO();
            // If no setup row exists for sId, this blank entity goes through the conversion, so
            // the DTO comes back with default values and a null card_type.
            t_vip_normal_marketingset entity = new t_vip_normal_marketingset();
            List<Expression<Func<t_vip_normal_marketingset, bool>>> parms = new List<Expression<Func<t_vip_normal_marketingset, bool>>>();
            parms.Add(m => m.card_type == sId);
            var query = Repository.Query<t_vip_normal_marketingset, string>(parms, e => e.card_type, true);
            if (query.Any())
            {
                entity = query.First();
            }
            dto = ConvertEntityToDTO(entity);
            return dto;
        }
        /// <summary>
        /// 将实体转换为DTO
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private VipNormalMarketingsetDTO ConvertEntityToDTO(t_vip_normal_marketingset entity)
        {
            // The three gift lists are not stored on the setup row. Each one is loaded from
            // t_vip_normal_cert by card type and send type "new", "birth" or "recom".
            VipNormalMarketingsetDTO dto = new VipNormalMarketingsetDTO();
            dto.card_type = entity.card_type;
            dto.New_chk_giftcert = entity.New_chk_giftcert;
            dto.New_chk_amt = entity.New_chk_amt;
            dto.New_amt = entity.New_amt;
            dto.New_chk_acc = entity.New_chk_acc;
            dto.New_acc_num = entity.New_acc_num;
            dto.Birth_send_day = entity.Birth_send_day;
            dto.Birth_chk_giftcert = entity.Birth_chk_giftcert;
            dto.Birth_chk_amt = entity.Birth_chk_amt;
            dto.Birth_amt = entity.Birth_amt;
            dto.Birth_chk_acc = entity.Birth_chk_acc;
            dto.Birth_acc_num = entity.Birth_acc_num;
            dto.Recom_chk_giftcert = entity.Recom_chk_giftcert;
            dto.Recom_chk_amt = entity.Recom_chk_amt;
            dto.Recom_amt = entity.Recom_amt;
            dto.Recom_chk_acc = entity.Recom_chk_acc;
            dto.Recom_acc_num = entity.Recom_acc_num;
            dto.Oper_date = entity.Oper_date;
            dto.Oper_id = entity.Oper_id;
            dto.New_gift_type = new List<VipNormalCertDTO>();
            dto.New_gift_type = QueryNormalCertList(dto.card_type, "new");
            dto.Birth_gift_type = new List<VipNormalCertDTO>();
            dto.Birth_gift_type = QueryNormalCertList(dto.card_type, "birth");
            dto.Recom_gift_type = new List<VipNormalCertDTO>();
            dto.Recom_gift_type = QueryNormalCertList(dto.card_type, "recom");
            return dto;
        }
        /// <summary>
        /// Returns false with error set when validation fails. Database failures are rethrown.
        /// </summary>
        public bool SaveNormalSett(VipNormalMarketingsetDTO dto, string CurrentOperId, ref string error)
        {
            try
            {
                // Only builds the query here. It is run at the Any/Count check further down, after
                // the cert rows have been rewritten, and tells whether a setup row already exists.
                var query = Repository.t_vip_normal_marketingset.Where(t => t.card_type == dto.card_type);
                // The raw DELETE and every Save below run inside this transaction, so the cert
                // rows and the setup row are committed together.
                var trans = Repository.Database.BeginTransaction();
                try
                {
                    // Validation runs inside the transaction, so a rejected save rolls back before
                    // anything has been written.
                    if (!ValidateBeforeSaveNormalSett(dto, ref error))
                    {
                        trans.Rollback();
                        return false;
                    }
                    // If the row already exists, ConvertDTOtoEntity returns the loaded entity with
                    // the DTO values applied. Its Oper_date and Oper_id keep their stored values.
                    t_vip_normal_marketingset entity = ConvertDTOtoEntity(dto);
                    // All existing gift rows for this card type are deleted first and then
                    // re-added from the DTO. The DTO lists therefore replace the old ones
                    // completely, and duplicates are not merged.
                    string sql = GetDeleteCertSql(entity.card_type);
                    Repository.Database.ExecuteSqlCommand(sql);
                    // All three lists must be non-null here, even when their gift flag is not "1",
                    // because validation only checks lists whose flag is "1".
                    var New_gifts = ConvertCertDTOtoEntity(dto.New_gift_type, entity.card_type, "new");
                    Repository.Add(New_gifts);
                    Repository.Save();
                    var Birth_gifts = ConvertCertDTOtoEntity(dto.Birth_gift_type, entity.card_type, "birth");
                    Repository.Add(Birth_gifts);
                    Repository.Save();
                    var Recom_gifts = ConvertCertDTOtoEntity(dto.Recom_gift_type, entity.card_type, "recom");
                    Repository.Add(Recom_gifts);
                    Repository.Save();
                    #region 新增
                    // An existing row is updated through the entity the context already tracks.
                    // Only a new row gets the operator and the current time.
                    if (query.Any() && query.Count() > 0)
                    {
                        Repository.Entry(entity).CurrentValues.SetValues(entity);
                        Repository.Save();
                    }
                    else
                    {
                        entity.Oper_date = DateTime.Now;
                        entity.Oper_id = CurrentOperId;
                        Repository.Add(entity);
                        Repository.Save();
                    }
                    #endregion
                    trans.Commit();
                    return true;
                }
                finally
                {
                    // The transaction is disposed on every exit path, including the validation
                    // return and a thrown exception, and a transaction that was not committed is
                    // not applied.
                    if (trans != null) trans.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Only sections whose gift checkbox is "1" are checked. The first failing section stops
        /// the check and sets error.
        /// </summary>
        private bool ValidateBeforeSaveNormalSett(VipNormalMarketingsetDTO dto, ref string error)
        {
            List<VipNormalCertDTO> lst;
            #region 1)如果会员普通营销-新办卡方案设置赠券选中，则需要验证设置的券种是否满足条件 
            if (dto.New_chk_giftcert == "1")
            {
                lst = dto.New_gift_type;
                if (!doValidateGift(lst, "新办会员卡", ref error)) return false;
            }
            #endregion              
            #region 2)如果会员普通营销-会员生日方案设置赠券选中，则需要验证设置的券种是否满足条件            
            if (dto.Birth_chk_giftcert == "1")
            {
                lst = dto.Birth_gift_type;
                if (!doValidateGift(lst, "会员生日", ref error)) return false;
            }
            #endregion
            #region 3)如果会员普通营销-会员推荐奖励方案设置赠券选中，则需要验证设置的券种是否满足条件            
            if (dto.Recom_chk_giftcert == "1")
            {
                lst = dto.Recom_gift_type;
                if (!doValidateGift(lst, "会员推荐奖励", ref error)) return false;
            }
            #endregion
            return true;
        }
        /// <summary>
        /// A coupon type passes only if all of these hold: a base-info row exists, its send_status
        /// is "0", and its date window covers now (or validity type is "2"); a genset row also
        /// exists with gen_type "1" or "3". This is stricter than the coupon lists, which only
        /// exclude gen_type "0", so a listed type with gen_type "2" is still rejected here.
        /// </summary>
        private bool doValidateGift(List<VipNormalCertDTO> lst, string type_flag, ref string error)
        {
            // An empty or null list fails for any section whose gift flag is on. type_flag only
            // names that section in the message.
            if (lst == null || lst.Count == 0)
            {
                error = type_flag + "赠券类型不能为空！";
                return false;
            }
            // Read once, so every coupon type in the list is checked against the same moment.
            var dateOfNow = DateTime.Now;
            foreach (var gt in lst)
            {
                #region 赠券基本设置检验
                var infoquery = Repository.t_rm_giftcert_baseinfo.Where(g => g.cert_code == gt.cert_code);
                if (infoquery.Any())
                {
                    var certinfo = infoquery.First();
                    if (certinfo.send_status != "0")//对应券种的发行状态如果已经停止发行是不允许对应券种进行赠券设置的
                    {
                        error = string.Format(type_flag + "赠券类型【{0}】已经停止发放，不能用于赠券！", gt.cert_code);
                        return false;
                    }
                    if ((certinfo.validity_type == "1" && certinfo.begin_date <= dateOfNow && certinfo.end_date >= dateOfNow) || (certinfo.validity_type == "2"))
                    {
                        //有效期内可以赠券
                    }
                    else//对应券种如果对应券种已超过有效期不允许再进行赠送券种设置
                    {
                        error = string.Format(type_flag + "赠券类型【{0}】已经超出有效期，不能用于赠券！", gt.cert_code);
                        return false;
                    }
                }
                else
                {
                    error = string.Format(type_flag + "赠券类型【{0}】不存在，可能已经删除！", gt.cert_code);
                    return false;
                }
                #endregion
                #region 券种类型设置检验
                var certquery = Repository.t_rm_giftcert_genset.Where(g => g.cert_code == gt.cert_code);
                if (certquery.Any())
                {
                    var setinfo = certquery.First();
                    if (!(setinfo.gen_type == "1" || setinfo.gen_type == "3"))
                    {
                        error = string.Format(type_flag + "赠券类型【{0}】券号不是自动生成方式，不能用于赠券！", gt.cert_code);
                        return false;
                    }
                }
                else
                {
                    error = string.Format(type_flag + "赠券类型【{0}】没有设置券号生成方式，不能用于赠券！", gt.cert_code);
                    return false;
                }

                #endregion
            }
            return true;
        }

        /// <summary>
        /// 将dtos转换为会员普通营销赠券实体
        /// </summary>
        /// <param name="dtos"></param>
        /// <returns></returns>
        private List<t_vip_normal_cert> ConvertCertDTOtoEntity(List<VipNormalCertDTO> dtos, string card_type, string send_type)
        {
            List<t_vip_normal_cert> entitys = new List<t_vip_normal_cert>();
            dtos.ForEach(dto =>
            {
                t_vip_normal_cert entity = new t_vip_normal_cert();
                // The card type and send type come from the DTO when set and fall back to the
                // values passed in otherwise. A row can therefore keep a card type that differs
                // from the one whose rows were just deleted.
                entity.card_type = dto.card_type ?? card_type;
                entity.cert_code = dto.cert_code;
                entity.send_type = dto.send_type ?? send_type;
                entity.send_num = dto.send_num;
                entitys.Add(entity);
            });
            return entitys;
        }
        /// <summary>
        /// 将DTO转换为会员普通营销设定实体(已存在时取已有实体)
        /// </summary>
        /// <param name="dto"></param>
        private t_vip_normal_marketingset ConvertDTOtoEntity(VipNormalMarketingsetDTO dto)
        {
            // A new entity is built only when no row exists for this card type. Otherwise the
            // tracked row is changed in place, and that is what the update branch of
            // SaveNormalSett relies on.
            t_vip_normal_marketingset entity = new t_vip_normal_marketingset();
            var query = Repository.t_vip_normal_marketingset.Where(t => t.card_type == dto.card_type);
            if (query.Any() && query.Count() > 0)
            {
                entity = query.First();
            }
            entity.card_type = dto.card_type;
            entity.New_chk_giftcert = dto.New_chk_giftcert;
            entity.New_chk_amt = dto.New_chk_amt;
            entity.New_amt = dto.New_amt;
            entity.New_chk_acc = dto.New_chk_acc;
            entity.New_acc_num = dto.New_acc_num;
            entity.Birth_send_day = dto.Birth_send_day;
            entity.Birth_chk_giftcert = dto.Birth_chk_giftcert;
            entity.Birth_chk_amt = dto.Birth_chk_amt;
            entity.Birth_amt = dto.Birth_amt;
            entity.Birth_chk_acc = dto.Birth_chk_acc;
            entity.Birth_acc_num = dto.Birth_acc_num;
            entity.Recom_chk_giftcert = dto.Recom_chk_giftcert;
            entity.Recom_chk_amt = dto.Recom_chk_amt;
            entity.Recom_amt = dto.Recom_amt;
            entity.Recom_chk_acc = dto.Recom_chk_acc;
            entity.Recom_acc_num = dto.Recom_acc_num;
            // The gift-type and quantity columns on the setup row are always cleared, because the
            // gift lists live only in t_vip_normal_cert.
            entity.New_gift_type = "";
            entity.Birth_gift_type = "";
            entity.Recom_gift_type = "";
            entity.New_send_qty = 0;
            entity.Birth_send_qty = 0;
            entity.Recom_send_qty = 0;
            return entity;
        }

        public int QueryGiftCntBySend(string sId)
        {
            var sb = new StringBuilder();
            sb.Append("select count(giftcert_no) as cnt from t_rm_gift_certificate where cert_code=@p0");
            int cnt = Repository.Database.SqlQuery<int>(sb.ToString(), sId ?? string.Empty).FirstOrDefault();
            return cnt;
        }

        /// <summary>
        /// 查询指定卡类型下的指定的赠券行为类型赠送券码集合
        /// </summary>
        /// <param name="card_type"></param>
        /// <param name="send_type"></param>
        /// <returns></returns>
        public List<VipNormalCertDTO> QueryNormalCertList(string card_type, string send_type)
        {
            List<VipNormalCertDTO> dtos = new List<VipNormalCertDTO>();
            // The inner join drops gift rows whose cert_code no longer has a base-info row, so
            // those rows are never shown.
            var query = (from st in Repository.t_vip_normal_cert
                         join bs in Repository.t_rm_giftcert_baseinfo
                         on st.cert_code equals bs.cert_code
                         select new { st, bs })
                        .Where(o => o.st.card_type == card_type && o.st.send_type == send_type)
                        .Select(o => new VipNormalCertDTO()
                        {
                            card_type = o.st.card_type,
                            cert_amt = o.bs.cert_amt,
                            cert_code = o.st.cert_code,
                            cert_type = o.bs.cert_type.Trim() == "0" ? "代金券" : (o.bs.cert_type.Trim() == "1" ? "领用券" : (o.bs.cert_type.Trim() == "2" ? "折扣券" : "未知券类型")),
                            send_type = o.st.send_type,
                            send_num = o.st.send_num,
                        });
            // When nothing matches, the empty list created above is returned rather than null.
            if (query != null && query.Any())
            {
                dtos = query.ToList();
            }
            return dtos;
        }
        /// <summary>
        /// The table name is taken from the entity class name, so the class and the table must have
        /// the same name. Single quotes in card_type are doubled, so for example A'B becomes
        /// 'A''B', and null becomes ''.
        /// </summary>
        protected string GetDeleteCertSql(string card_type)
        {
            string tableName = typeof(t_vip_normal_cert).Name;
            string sql = string.Format("DELETE FROM {0} WHERE card_type='{1}'", tableName, (card_type ?? string.Empty).Replace("'", "''"));
            return sql;
        }
    }
}
