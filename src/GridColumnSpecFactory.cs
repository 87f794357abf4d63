/*
 * Picks the column-spec object that adjusts a grid's default columns, based on the grid flag and,
 * for some flags, the sheet type. The service's DealGridColumnSpec passes the column list to the
 * returned object's Spec method. It returns null for any flag or sheet-type combination that is
 * not handled, and callers take that to mean the defaults stay as they are.
 */
using System;
using EVMETOR.ESHOP5.Application.GARRITIX;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Wsm;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Application.Lantelin;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application
{
    public class GridColumnSpecFactory
    {

        /// <summary>
        /// The switch picks by grid flag first. Inside "BaseSelectSheetNo" and "AuditCenter", the
        /// if-else chains test sheetType in order and the first match wins. For example, DO creates
        /// DISelectSheetNoGridColumnSpec with the sheet type passed in, while DI creates the same
        /// class through its parameterless constructor.
        /// </summary>
        public static IGridColumnSpec CreateGridColumnSpec(string gridFlag, string sheetType)
        {
            // Stays null for an unknown flag, and also for a known flag whose sheet type falls
            // through its whole if-chain.
            IGridColumnSpec ctrl = null;
            switch (gridFlag)
            {
                // The equality tests below return false for a null sheetType, but the two
                // StartsWith tests at the end throw on null. A null sheetType under this flag must
                // therefore match an earlier branch.
                case "BaseSelectSheetNo":                  
                    // The literal "YX" is grouped with the PI and PO constants and gets the same
                    // spec.
                    if (sheetType == Adm.SheetTypeConstant.PI || sheetType == Adm.SheetTypeConstant.PO || sheetType == "YX")
                    {
                        ctrl = new PISelectSheetNoGridColumnSpec();
                    }
                    else if (sheetType == Adm.SheetTypeConstant.ROPI)
                    {
                        ctrl = new ROPISelectSheetNoGridColumnSpec();
                    }
                    else if (sheetType == Adm.SheetTypeConstant.RODI)
                    {
                        ctrl = new RODISelectSheetNoGridColumnSpec();
                    }
                    else if (sheetType == Adm.SheetTypeConstant.DY)
                    {
                        ctrl = new DOSelectDYSheetNoGridColumnSpec();
                    }
                    else if (sheetType == Adm.SheetTypeConstant.ZO)
                    {
                        ctrl = new ZISelectZOSheetNoGridColumnSpec();
                    }
                    else if (sheetType == Adm.SheetTypeConstant.SO || sheetType == Adm.SheetTypeConstant.RI)
                    {
                        ctrl = new SOSelectSheetNoGridColumnSpec();
                    }
                    else if (sheetType == Adm.SheetTypeConstant.WO)
                    {
                        ctrl = new SOSelectSheetNoGridColumnWO();
                    }
                    else if (sheetType == Adm.SheetTypeConstant.DI)
                    {
                        ctrl = new DISelectSheetNoGridColumnSpec();
                    }
                    else if (sheetType == Adm.SheetTypeConstant.DO || sheetType == Adm.SheetTypeConstant.MD || sheetType == Adm.SheetTypeConstant.SONew)
                    {
                        // Three sheet types share one class here, and the sheet type is passed to
                        // its constructor, unlike the DI branch above.
                        ctrl = new DISelectSheetNoGridColumnSpec(sheetType);
                    }
                    else if (sheetType == Adm.SheetTypeConstant.CR)
                    {
                        ctrl = new CRSelectYPSheetNoGridColumnSpec();
                    }
                    else if (sheetType == Adm.SheetTypeConstant.CS)
                    {
                        ctrl = new CSSelectCSItemsGridColumnSpec();
                    }
                    else if (sheetType == Adm.SheetTypeConstant.MI)
                    {
                        ctrl = new MISelectMIItemsGridColumnSpec();
                    }
                    else if (sheetType == Adm.SheetTypeConstant.MC)
                    {
                        ctrl = new MCSelectMIItemsGridColumnSpec();
                    }
                    else if (sheetType == Adm.SheetTypeConstant.TO)
                    {
                        ctrl = new TOSelectSheetNoGridColumnSpec();
                    }
                    else if (sheetType == Adm.SheetTypeConstant.TI)
                    {
                        ctrl = new TISelectSheetNoGridColumnSpec();
                    }
                    else if (sheetType == Adm.SheetTypeConstant.TN)
                    {
                        ctrl = new TNSelectSheetNoGridColumnSpec();
                    }
                    else if (sheetType == Adm.SheetTypeConstant.YD)
                    {
                        ctrl = new YDSelectDYSheetNoGridColumnSpec();
                    }
                    else if (sheetType.StartsWith("MIRpt"))
                    {
                        ctrl = new MIReportSelectItemsGridColumnSpec();
                    }
                    else if (sheetType.StartsWith("DCRpt"))
                    {
                        ctrl = new DCReportSelectItemsGridColumnSpec();
                    }
                    break;
                // Only sheet type JK produces a spec under this flag; any other sheet type returns
                // null.
                case "BaseSelectPayWayGrid":
                    if (sheetType == Adm.SheetTypeConstant.JK)
                    {
                        ctrl = new BaseSelectPayWayGridColumnSpec();
                    }
                    break;
                // SOGrid and TAQueryGrid ignore sheetType entirely.
                case "SOGrid":
                    ctrl = new Wsm.SOGridColumnSpec();
                    break;
                case "TAQueryGrid":
                    ctrl = new GARRITIX.TAQueryGridColumnSpec();
                    break;
                // The constants here are named through the unqualified SheetTypeConstant, not
                // Adm.SheetTypeConstant as above. PO, PI, RO, CP, DX and FG (and LY below) get the
                // supply info spec, and FC, RP, SO and RI get the customer info spec.
                case "AuditCenter":
                    if (sheetType == SheetTypeConstant.PO || sheetType == SheetTypeConstant.PI || sheetType == SheetTypeConstant.RO
                             || sheetType == SheetTypeConstant.CP || sheetType == SheetTypeConstant.DX || sheetType == SheetTypeConstant.FG)
                    {
                        ctrl = new AuditCenterSupplyInfoGridColumnSpec();
                    }
                    else if (sheetType == SheetTypeConstant.LY)
                    {
                        // LY builds the same spec class as the branch above.
                        ctrl = new AuditCenterSupplyInfoGridColumnSpec();
                    }
                    else if (sheetType == SheetTypeConstant.FC || sheetType == SheetTypeConstant.RP || sheetType == SheetTypeConstant.SO || sheetType == SheetTypeConstant.RI)
                    {
                        ctrl = new AuditCenterCustomerInfoGridColumnSpec();
                    }
                    break;
                case "RptSaleManPlanAnalysis":
                    ctrl = new RptSaleManPlanAnalysisColumnSpec();
                    break;
                // LYGrid and DXGrid fall through to one shared spec regardless of sheet type.
                case "LYGrid":
                case "DXGrid":
                    ctrl = new LYGridColumnSpec();
                    break;
            }
            // Returns null when nothing matched; DealGridColumnSpec returns early in that case.
            return ctrl;
        }
    }
}
