/*
 * Application service for creating tour-guide records. Save refuses a phone number that is already
 * in use, then builds a guide row and a guide–agency link row. Inside a database transaction it
 * picks the next free numeric guide number, checks it again, saves both rows in one Save call and
 * commits. Failures come back as a null result with the reason in msg. Reload fills a ReloadDTO
 * from the branch, default-setting, guide-class and payment tables. VaidGuidInfo and IsHavingAlp
 * are small lookups used as checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;
using System.Text.RegularExpressions;
namespace EVMETOR.ESHOP5.Application.Phone.GuideInfo
{
  public  class MGuideAppService:BaseAppService
    {
      /// <summary>
      /// Increments the numeric code and pads it to six digits, e.g. "000099" gives "000100"; Save
      /// pads with PadLeft instead of calling this.
      /// </summary>
      public string GetNo(string oldno)
      {
          string newno;
          int tmp = int.Parse(oldno);
          tmp++;
          if (tmp.ToString().Length == 1)
          {
              newno = "00000" + tmp.ToString();
          }
          else
              if (tmp.ToString().Length == 2)
              {
                  newno = "0000" + tmp.ToString();
              }
              else
                  if (tmp.ToString().Length == 3)
                  {
                      newno = "000" + tmp.ToString();
                  }
                  else
                      if (tmp.ToString().Length == 4)
                      {
                          newno = "00" + tmp.ToString();
                      }
                      else
                          if (tmp.ToString().Length == 5)
                          {
                              newno = "0" + tmp.ToString();
                          }
                          else
                          {
                              newno = tmp.ToString();
                          }
          return newno;
      }   
    
        /// <summary>
        /// On success the result carries only the assigned guide_no; on any failure it returns null
        /// and msg holds the reason.
        /// </summary>
        public MGuideDTO Save(MGuideDTO Model,ref string msg)
        {
            //t_bd_travel_guide : 导游基本信息表;
            //t_bd_travel_guideagency : 导游关联旅行社信息;

            MGuideDTO tmpDTO = new MGuideDTO();
            try
            {
                bool flag = false;
                // An empty or null phone skips the duplicate check, so many guides may share a
                // blank phone.
                if (!string.IsNullOrEmpty(Model.phone))
                {
                    flag = Repository.t_bd_travel_guide.Where(t => t.phone == Model.phone).ToList().Count > 0;
                    if (flag)
                    {
                        msg = "存在相同电话，请重新输入！";
                        return null;
                    }
                }
                t_bd_travel_guide GuideModel = new t_bd_travel_guide();
                // This value is only provisional; the number is replaced inside the transaction
                // below.
                GuideModel.guide_no = Model.guide_no;
                GuideModel.guide_name = Model.guide_name;
                GuideModel.sex = Model.sex;
                GuideModel.phone = Model.phone;
                GuideModel.branch_no = Model.branch_no;
                GuideModel.guide_cls_no = Model.guide_cls_no;
                GuideModel.pay_way = Model.pay_way;
                GuideModel.bank_name = Model.bank_name;
                GuideModel.bank_address = Model.bank_address;
                GuideModel.bank_cardno = Model.bank_cardno;
                GuideModel.sale_discount = Model.sale_discount;
                GuideModel.memo = Model.memo;
                GuideModel.oper_id = "admin";       //当前操作员

                GuideModel.oper_date = DateTime.Now;
                t_bd_travel_guideagency Guideagency = new t_bd_travel_guideagency();
                Guideagency.agency_no = Model.agency_no;
                // The new agency link is always stored with is_locate set to "1".
                Guideagency.is_locate = "1";
                using (DbContextTransaction trans = Repository.Database.BeginTransaction())   //开启的事务
                {
                    try
                    {
                        //查询当前数据库中最大的导游编码 且不包含字母的
                        var maxguide_no = Repository.t_bd_travel_guide.OrderByDescending(s => s.guide_no).Select(s => s.guide_no);
                        List<string> list = maxguide_no.ToList();
                        List<int> list2 = new List<int>();
                        foreach (var str in list)
                        {
                            // Codes containing any ASCII letter are left out of the numbering.
                            if (IsHavingAlp(str) == false)
                            {
                                list2.Add(SIConverter.TryInt(str));
                            }
                        }
                        if (list2.Count > 0)
                        {
                            // Descending sort puts the largest number first; with codes "000009",
                            // "000010" and "A001", list2 is [10, 9] and the new code is "000011".
                            list2.Sort(
               delegate(int x, int y)
               {
                   return -(x.CompareTo(y));
               }
           );
                            GuideModel.guide_no = ((list2[0] + 1).ToString()).PadLeft(6, '0');
                        }
                        else
                        {
                            // When no letter-free code exists, numbering starts at "000001".
                            GuideModel.guide_no = "000001";
                        }
                        // Re-checks the chosen number before inserting.
                        var guidelist = Repository.t_bd_travel_guide.Where(l => l.guide_no == GuideModel.guide_no);
                        if (guidelist.Count() > 0)
                        {
                            msg = string.Format("已存在编号为【{0}】的导游！",GuideModel.guide_no);
                            // Returning here skips Commit, so the transaction ends uncommitted
                            // when the using block disposes it.
                            return null;
                        }
                        Guideagency.guide_no = GuideModel.guide_no;

                        // Both rows are added before the single Save, so they are written together
                        // under the transaction.
                        Repository.Add(GuideModel);
                        Repository.Add(Guideagency);
                        Repository.Save();
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rollback undoes both inserts; setting tmpDTO to null also stops guide_no
                        // from being copied below.
                        trans.Rollback();
                        msg = ex.Message;
                        tmpDTO = null;
                    }
                    if (tmpDTO != null)
                    {
                        // The link row's guide_no equals the number assigned to the guide.
                        tmpDTO.guide_no = Guideagency.guide_no;
                    }
                }

            }
            catch (Exception ex)
            {
                // Catches failures outside the transaction, such as the phone query or
                // BeginTransaction itself.
                msg = ex.Message;
                tmpDTO = null;
            }
            return tmpDTO;
 

        }
        /// <summary>
        /// 验证导游信息是否已存在
        /// </summary>
        /// <param name="Model"></param>
        /// <returns></returns>
        public bool VaidGuidInfo(MGuideDTO Model)
        {
            // Returns true only when no guide already has this guide_no.
            var ent = Repository.t_bd_travel_guide.Where(t => t.guide_no.Equals(Model.guide_no));
            var emplist = ent.ToList();
            if ((emplist==null)||(emplist.Count>0))
            {
                return false;
            }
            return true;
        
        }

        /// <summary>
        /// 根据当前分店网点带出分店名称
        /// </summary>
        /// <param name="branch_no"></param>
        /// <returns></returns>
        public ReloadDTO Reload(string branch_no)
        {
            // Any exception during the lookups yields null rather than a partly filled DTO.
            ReloadDTO dto;
            try
            {
                dto = new ReloadDTO();
                dto.branch_no = branch_no;
                dto.branch_name = Repository.t_bd_branch_info.Where(t => t.branch_no == branch_no).Select(t => t.branch_name).FirstOrDefault();      //分店名称
                dto.guide_cls_no = Repository.t_bd_travel_defaultset.Where(t => t.info_type == "01"&&t.default_type=="0101").Select(t => t.default_val).FirstOrDefault();  //默认导游类型
                // Depends on guide_cls_no from the line above, so these two lookups must stay in
                // this order.
                dto.guide_cls_name = Repository.t_bd_travel_guide_cls.Where(t => t.guide_cls_no == dto.guide_cls_no).Select(t => t.guide_cls_name).FirstOrDefault();    //导游类型名称
                dto.pay_way = Repository.t_bd_travel_defaultset.Where(t => t.info_type == "01" && t.default_type == "0102").Select(t => t.default_val).FirstOrDefault();  //默认结算方式
                // Uses pay_way from the previous line and only matches payment rows whose pay_flag
                // is "2".
                dto.pay_name = Repository.t_bd_payment_info.Where(t => t.pay_way == dto.pay_way && t.pay_flag == "2").Select(t => t.pay_name).FirstOrDefault();        //结算方式名称

            }
            catch (Exception)
            {
                dto = null;
            }
            return dto;
        }
        /// <summary>
        /// 判断是否含有字母
        /// </summary>
        /// <param name="guide_no"></param>
        /// <returns></returns>
        public bool IsHavingAlp(string guide_no)
        {
            // Same rule as the pattern check in the helper file: one ASCII letter anywhere is
            // enough.
            string pattern = @"[A-Za-z]";
            Match match = Regex.Match(guide_no, pattern);
            return match.Success;
        } 
    }
    /// <summary>
    /// Filled by Reload; each property maps directly to its backing field.
    /// </summary>
    public class ReloadDTO
    {
        private string _branch_no;
        private string _branch_name;
        private string _guide_cls_no;
        private string _guide_cls_name;
        private string _pay_way;
        private string _pay_name;
        /// <summary>
        /// 分店代码
        /// </summary>
        public string branch_no { get { return _branch_no; } set { _branch_no = value; } }
        /// <summary>
        /// 分店名称
        /// </summary>
        public string branch_name { get { return _branch_name; } set { _branch_name = value; } }
        /// <summary>
        /// 导游类型编码
        /// </summary>
        public string guide_cls_no { get { return _guide_cls_no; } set { _guide_cls_no = value; } }
        /// <summary>
        /// 导游类型名称
        /// </summary>
        public string guide_cls_name { get { return _guide_cls_name; } set { _guide_cls_name = value; } }
        /// <summary>
        /// 结算方式
        /// </summary>
        public string pay_way { get { return _pay_way; } set { _pay_way = value; } }
        /// <summary>
        /// 结算方式名称
        /// </summary>
        public string pay_name { get { return _pay_name; } set { _pay_name = value; } }
    
    
    }
}
