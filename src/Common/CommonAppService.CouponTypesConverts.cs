/*
 * Queries gift-certificate coupon types and maps several entity rows to DTOs for the shared
 * application service, as one part of the partial CommonAppService class. The coupon queries build
 * a list of LINQ filter expressions on t_rm_giftcert_baseinfo. They apply those filters either
 * directly to the repository set or through the paged Repository.Query helper. Each query then
 * projects rows into CouponTypeDTO, turning the trimmed cert_type code into a display label. The
 * private Convert overloads and lookup helpers build id/name pairs, often formatted as
 * "[code]name", and read branch, scale and system settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        public List<CouponTypeDTO> QueryCouponTypeById(string id, string currentAreaNo = null)
        {
            // id must not be null, since Trim is called on it before the check. A blank or
            // whitespace-only id returns null rather than an empty list.
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                var queryWheres = new List<Expression<Func<t_rm_giftcert_baseinfo, bool>>>();
                // Contains gives a substring match on the trimmed id, so "12" also matches a code
                // such as "A123". The result is a list, not a single row.
                queryWheres.Add(t => t.cert_code.Contains(id.Trim()));

                var dbQ = Repository.t_rm_giftcert_baseinfo.Select(o => o);
                foreach (var queryWhere in queryWheres)
                {
                    dbQ = dbQ.Where(queryWhere);
                }
                dbQ = dbQ.OrderBy(e => e.cert_code);
                // The nested conditionals map trimmed cert_type "0", "1" and "2" to their labels.
                // Any other value gets the fallback unknown-type label.
                var q = dbQ.Select(e => new CouponTypeDTO
                {
                    id = e.cert_code,
                    name =
                        (e.cert_type.Trim() == "0" ? "代金券" :
                            (e.cert_type.Trim() == "1" ? "领用券" :
                                (e.cert_type.Trim() == "2" ? "折扣券" : "未知券类型"))),
                    memo = e.memo,
                });
                return q.ToList();
            }

            // Callers must handle null here, unlike the non-blank path, which returns a possibly
            // empty list.
            return null;
        }

        #region 各种常用数据查询
        /// <summary>
        /// 查询代金券/领用券/折扣券
        /// </summary>
        /// <param name="query">名称或编码查询，为空值查询所有</param>
        /// <returns></returns>
        public List<CouponTypeDTO> QueryCouponTypes(string query, int? pageIndex, int? pageSize, out int total, string currentAreaNo, string loginBranchNo, bool isAreaLogin)
        {
            var queryWheres = new List<Expression<Func<t_rm_giftcert_baseinfo, bool>>>();
            // query must not be null. When it is blank, no text filter is added and only the
            // date-validity filter applies.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                var cpType = "";//代金券类型
                // The test is reversed: it asks whether the label contains the query. So a single
                // character from a label selects that type, and the first label that matches wins.
                if ("代金券".Contains(query.Trim()))
                {
                    cpType = "0";
                }
                else if ("领用券".Contains(query.Trim()))
                    cpType = "1";
                else if ("折扣券".Contains(query.Trim()))
                    cpType = "2";
                // A row matches if its code or memo contains the query, or its type equals cpType.
                // If no label matched, cpType stays empty.
                queryWheres.Add(e => e.cert_code.Contains(query.Trim()) || e.memo.Contains(query.Trim()) || e.cert_type.Equals(cpType));
            }

            // Round-trips through a date string to get midnight of the current day in local time.
            DateTime dtNow =DateTime.Parse(DateTime.Now.ToShortDateString()+" 00:00:00");
            // A coupon is current when it began on or before today's midnight and ends on or after
            // it. For example, a begin_date of today 10:00 is later than 00:00, so that row is
            // excluded until tomorrow.
            queryWheres.Add(e => e.begin_date <= dtNow && e.end_date >= dtNow);
            // Passes the filters, cert_code as the order key, and the paging values to the
            // repository helper. The overall match count comes back through total.
            var queryCoupon=Repository.Query<t_rm_giftcert_baseinfo, string>(queryWheres, e => e.cert_code, true, pageIndex, pageSize, out total);

            // Uses the same label mapping as QueryCouponTypeById and adds cert_amt.
            var q = queryCoupon.Select(e => new CouponTypeDTO
            {
                id = e.cert_code,
                name =
                  (e.cert_type.Trim() == "0" ? "代金券" :
                      (e.cert_type.Trim() == "1" ? "领用券" :
                          (e.cert_type.Trim() == "2" ? "折扣券" : "未知券类型"))),
                memo = e.memo,
                cert_amt = e.cert_amt,
            });
            return q.ToList();
        }
        #endregion

        #region model转DTO
        private BranchDTO Convert(t_bd_branch_info b)
        {
            var bd = new BranchDTO
            {
                id = b.branch_no,
                name = b.branch_name,
                man = b.branch_man,
                tel = b.branch_tel
            };
            return bd;
        }
        private BranchAreaDTO Convert(t_bd_branch_area b)
        {
            var bd = new BranchAreaDTO
            {
                id = b.branch_clsno,
                name = b.branch_clsname
            };
            return bd;
        }
        private OperDTO Convert(t_sys_operator o)
        {
            var sd = new OperDTO
            {
                id = o.oper_id,
                name = o.oper_name
            };
            return sd;
        }
        private SupplyAreaDTO Convert(t_bd_supcust_cls c)
        {
            var sd = new SupplyAreaDTO
            {
                id = c.supcust_clsno,
                name = c.supcust_clsname
            };
            return sd;
        }
        private ItemBrandDTO Convert(t_bd_item_brand b)
        {
            var idto = new ItemBrandDTO
            {
                id = b.item_brand,
                name = "[" + b.item_brand.Trim() + "]" + b.item_brandname.Trim(),
                pid = b.brand_parent
            };
            return idto;
        }
        private ItemSupplyDTO ConvertItemSupply(t_bd_supcust_info s)
        {
            var idto = new ItemSupplyDTO
            {
                id = s.supcust_no,
                name = "[" + s.supcust_no.Trim() + "]" + s.sup_name,
                oper_id=s.oper_id
            };
            return idto;
        }
        private ItemClassDTO Convert(t_bd_item_cls c)
        {
            var idto = new ItemClassDTO
            {
                id = c.item_clsno,
                name = "[" + c.item_clsno.Trim() + "]" + c.item_clsname,
                pid = c.cls_parent
            };
            return idto;
        }
        /// <summary>
        /// The raw scale code serves as both id and pid. Only the trimmed code is shown and passed
        /// to GetScaleType.
        /// </summary>
        private ItemScaleDTO Convert(string scale_code)
        {
            var idto = new ItemScaleDTO
            {
                id = scale_code,
                name = "[" + scale_code.Trim() + "]" + GetScaleType(scale_code.Trim()),
                pid = scale_code
            };
            return idto;
        }



        private string GetScaleBranchType(string branch_no)
        {
            // Returns the branch name for an exact branch_no match, or an empty string when no
            // branch exists.
            t_bd_branch_info bbias = Repository.t_bd_branch_info.FirstOrDefault(a => a.branch_no == branch_no);
            if (bbias != null)
                return bbias.branch_name;
            return "";
        }

        /// <summary>
        /// Matching is exact and case-sensitive on single-character codes. Any unlisted code
        /// returns an empty string, so Convert then produces a bare label like "[C]".
        /// </summary>
        private string GetScaleType(string sacle_code)
        {
            if (sacle_code == "1")
            {
                return "顶尖LS2X系列";
            }
            else if (sacle_code == "2")
            {
                return "寺岗SM-80/SM-81";
            }
            else if (sacle_code == "3")
            {
                return "石田BC-3000";
            }
            else if (sacle_code == "4")
            {
                return "托利多RL100";
            }
            else if (sacle_code == "5")
            {
                return "寺岗-2";
            }
            else if (sacle_code == "6")
            {
                return "寺岗-execl文件接口";
            }
            else if (sacle_code == "7")
            {
                return "太航";
            }
            else if (sacle_code == "8")
            {
                return "寺冈SM-80XP系列(TOP2000)";
            }
            else if (sacle_code == "9")
            {
                return "大华TM系列";
            }
            else if (sacle_code == "A")
            {
                return "石田AstraXT";
            }
            else if (sacle_code == "B")
            {
                return "石田BC-8000L1";
            }
            else if (sacle_code == "F")
            {
                return "大华TM15A";
            }
            else if(sacle_code=="G")
            {
                return "耐克斯MDS/ADS系列条码标签秤";
            }

            else if (sacle_code=="K")
            {
                return "迪宝清风系列";
            }
            else if (sacle_code=="I")
            {
                return "托利多新(RL100&BCOM)";
            }
            else if (sacle_code=="J")
            {
                return "精函TM-XA系列";
            }
            else if (sacle_code=="N")
            {
                return "碧彩BIZERBR BC(新)";
            }
            else if (sacle_code=="V")
            {
                return "顶尖PX2(兼容M3)";
            }
            else if (sacle_code == "Y")
            {
                return "容大RLS1XXX系列";
            }

            else
                return "";
        }
        #endregion

        /// <summary>
        /// 会员类型
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private VipTypeDTO Convert(t_rm_vip_type c)
        {
            // memo is set to the type id, not to a separate description field.
            var vdto = new VipTypeDTO
            {
                id = c.type_id,
                name = "[" + c.type_id.Trim() + "]" + c.type_name,
                memo = c.type_id
            };
            return vdto;
        }

        /// <summary>
        /// Reads one system setting by sys_var_id. A stored value that is empty counts as missing.
        /// </summary>
        private string GetSystemValByVarId(string varId, string defaultVal = null)
        {
            var entity = Repository.t_sys_system.FirstOrDefault(e => e.sys_var_id == varId);
            if (entity != null && !string.IsNullOrEmpty(entity.sys_var_value))
                return entity.sys_var_value;
            // A null or empty default both yield string.Empty, so the result is never null.
            if (string.IsNullOrEmpty(defaultVal))
                return string.Empty;
            else
                return defaultVal;
        }
    }
}
