/*
 * Searches travel agencies and agency classes in the repository and projects the rows into DTO
 * lists. Each paged query method starts from the whole table and narrows it by a trimmed substring
 * match on number or name when the search text is not blank. It then projects the rows, counts
 * every match into total, and orders and pages only when both paging values are given. The ById
 * methods take an id instead, do no counting or paging, and return null for a blank id.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Linq;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Rtm;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        public List<AgencyDTO> QueryAgency(string loginBranchNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            //total falg
            total = 1;
            // The always-true predicate yields an IQueryable that later Where calls can extend, so
            // filtering stays in the database query.
            var agencys = Repository.t_bd_travel_agency.Where(_ => 1 == 1);
            // The query must be non-null because Trim is called on it, and a blank or
            // whitespace-only query leaves every agency in the result.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                agencys = agencys.Where(x => x.agency_no.Contains(query.Trim())
                                          || x.agency_name.Contains(query.Trim()));
            }
            var data = from a in agencys
                       select new AgencyDTO
                       {
                           agency_no = a.agency_no,
                           agency_name = a.agency_name,
                           address = a.address,
                           phone = a.phone,
                           contact_person = a.contact_person
                       };

            // The count runs before paging, so total is the number of all matches, not the size of
            // the returned page.
            total = data.Count();
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex is one-based, so pageIndex 3 with pageSize 20 skips 40 rows and
                // returns rows 41 to 60. Ordering by agency_no keeps pages consistent between
                // calls.
                data = data.OrderBy(i => i.agency_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            // When either paging value is null, every match is returned and no ordering is
            // applied.
            return data.ToList();
        }

        public List<AgencyDTO> QueryParentAgencyById(string id, string branchNo, bool isArea, string areaNo)
        {

            // A blank id returns null rather than an empty list, so callers must check for null.
            if (string.IsNullOrEmpty(id.Trim())) return null;

            // Contains is a substring test, so an id of "01" matches every four-character agency
            // number containing "01", and more than one row can come back.
            var branchs = Repository.t_bd_travel_agency
                .Where(x => x.agency_no.Contains(id.Trim()) && x.agency_no.Length == 4);
            var data = from a in branchs
                       select new AgencyDTO
                       {
                           agency_no = a.agency_no,
                           agency_name = a.agency_name,
                           address = a.address,
                           phone = a.phone,
                           contact_person = a.contact_person
                       };

            return data.ToList();
        }

        public List<AgencyDTO> QueryParentAgency(string loginBranchNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            //total falg
            total = 1;
            // Only agencies whose number is exactly four characters long are candidates here,
            // before any search text is applied.
            var branchs = Repository.t_bd_travel_agency
                            .Where(x => 1 == 1 && x.agency_no.Length == 4);
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                branchs = branchs.Where(x => x.agency_no.Contains(query.Trim())
                                          || x.agency_name.Contains(query.Trim()));
            }
            var data = from a in branchs
                       select new AgencyDTO
                       {
                           agency_no = a.agency_no,
                           agency_name = a.agency_name,
                           address = a.address,
                           phone = a.phone,
                           contact_person = a.contact_person
                       };

            // As in QueryAgency, total counts the filtered four-character agencies before the page
            // is cut.
            total = data.Count();
            if (pageIndex != null && pageSize != null)
            {
                data = data.OrderBy(i => i.agency_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            return data.ToList();
        }

        public List<AgencyClsDTO> QueryAgencyClsById(string id, string branchNo, bool isArea, string areaNo)
        {

            if (string.IsNullOrEmpty(id.Trim())) return null;

            // Agency classes are matched by substring on agency_cls_no with no length rule, so the
            // list can hold several classes.
            var agency_clss = Repository.t_bd_travel_agency_cls
                .Where(x => x.agency_cls_no.Contains(id.Trim()));
            var data = from a in agency_clss
                       select new AgencyClsDTO
                       {
                           agency_cls_no = a.agency_cls_no,
                           agency_cls_name = a.agency_cls_name,
                           return_rate = a.return_rate,
                           memo = a.memo
                       };

            return data.ToList();
        }

        public List<AgencyClsDTO> QueryAgencyCls(string loginBranchNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            //total falg
            total = 1;
            var agency_clss = Repository.t_bd_travel_agency_cls.Where(_ => 1 == 1);
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                agency_clss = agency_clss.Where(x => x.agency_cls_no.Contains(query.Trim())
                                                  || x.agency_cls_name.Contains(query.Trim()));
            }
            var data = from a in agency_clss
                       select new AgencyClsDTO
                       {
                           agency_cls_no = a.agency_cls_no,
                           agency_cls_name = a.agency_cls_name,
                           return_rate = a.return_rate,
                           memo = a.memo
                       };

            // total reflects all matching classes, and the page below is ordered by agency_cls_no
            // so that Skip and Take give stable pages.
            total = data.Count();
            if (pageIndex != null && pageSize != null)
            {
                data = data.OrderBy(i => i.agency_cls_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            return data.ToList();
        }
    }
}
