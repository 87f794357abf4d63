// The stock (Stm) sheet validators: what each refuses before a save, and a sheet each accepts.
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using Xunit;
using static EVMETOR.ESHOP5.Tests.DomainModules.SheetCheck;

namespace EVMETOR.ESHOP5.Tests.DomainModules
{
    /// <summary>
    /// Each test builds its sheets in memory and hands them to the shared Refused and Accepted
    /// asserts. A refusal pins three things: the exact message, the focused field and, for a line
    /// error, the zero-based row.
    /// </summary>
    public class StmValidatorTests
    {
        /// <summary>
        /// IOOSetting answered by a public field, so the same test can build OOValidator once with
        /// the reason required and once without it.
        /// </summary>
        private sealed class ReasonSetting : IOOSetting
        {
            public bool Must;

            public bool ReasonMust() { return Must; }
        }

        /// <summary>
        /// Fixed sheet number, a branch by default and no reason; a test overrides one argument to
        /// reach a single rule while the rest of the head stays valid.
        /// </summary>
        private static t_im_sheet_master Im(string branch = "000101", string reason = null)
        {
            return new t_im_sheet_master { sheet_no = "OO000100000001", branch_no = branch, reason_no = reason };
        }

        /// <summary>
        /// One line of item 1001 with valid price 2; the quantity is nullable so a test can pass a
        /// negative or a zero.
        /// </summary>
        private static t_im_sheet_detail Line(decimal? qty = 1)
        {
            return new t_im_sheet_detail { item_no = "1001", real_qty = qty, valid_price = 2 };
        }

        [Fact]
        public void OO_asks_for_a_reason_only_when_the_setting_does()
        {
            // Reason required and reason_no left null: refused on reason_no, with no row because
            // the fault is in the head.
            Refused(new OOValidator(new ReasonSetting { Must = true }), Im(), Lines(Line()), "原因不能为空！", "reason_no");
            Accepted(new OOValidator(new ReasonSetting { Must = true }), Im(reason: "01"), Lines(Line()));
            // The same empty reason passes when Must is false, so the requirement follows the
            // setting and not the validator alone.
            Accepted(new OOValidator(new ReasonSetting { Must = false }), Im(), Lines(Line()));
        }

        [Fact]
        public void IO_needs_its_branch()
        {
            // An empty string branch is refused here; JO_needs_its_branch refuses a null one with
            // the same message and field.
            Refused(new IOValidator(), Im(branch: ""), Lines(Line()), "机构不能为空！", "branch_no");
            Accepted(new IOValidator(), Im(), Lines(Line()));
        }

        [Fact]
        public void KO_refuses_a_negative_quantity()
        {
            // The first line holds -1, so the message counts it as row 1 while focus.RowIndex is
            // 0. Zero is accepted below, so only values under zero are refused.
            Refused(new KOValidator(), Im(), Lines(Line(-1)), "第1行商品[1001]数量不能为负数！", "real_qty", 0);
            Accepted(new KOValidator(), Im(), Lines(Line(0)));
        }

        [Fact]
        public void TG_needs_lines()
        {
            // No lines at all: the expected field is null, so nothing on the head or the grid gets
            // focus, and the row stays null.
            Refused(new TGValidator(), Im(), Lines<t_im_sheet_detail>(), "单据明细为空，请录入商品！", null);
            Accepted(new TGValidator(), Im(), Lines(Line()));
        }

        [Fact]
        public void JO_needs_its_branch()
        {
            Refused(new JOValidator(), Im(branch: null), Lines(Line()), "机构不能为空！", "branch_no");
            Accepted(new JOValidator(), Im(), Lines(Line()));
        }

        [Fact]
        public void CS_needs_the_combined_item_and_no_negative_combined_quantity()
        {
            // qty -1 with the combined item filled reaches the quantity check first. The test then
            // fixes qty and blanks item_no, clearing one fault at a time so each message is hit on
            // its own.
            var master = new t_im_comb_split_master { sheet_no = "CS000100000001", branch_no = "000101", item_no = "9001", qty = -1 };
            var line = new t_im_comb_split_detail { item_no = "1001", qty = 2, price = 1 };
            Refused(new CSValidator(), master, Lines(line), "组合商品数量不能为负数！", "qty");
            master.qty = 1;
            master.item_no = "";
            Refused(new CSValidator(), master, Lines(line), "组合商品不能为空！", "item_no");
            master.item_no = "9001";
            Accepted(new CSValidator(), master, Lines(line));
        }

        [Fact]
        public void PC_refuses_a_negative_new_price()
        {
            var master = new t_pc_price_flow_master { sheet_no = "PC000100000001", branch_no = "000101" };
            Refused(new PCValidator(), master, Lines(new t_pc_price_flow_detail { item_no = "1001", new_price = -1 }),
                "第1行商品[1001]价格不能为负数！", "new_price", 0);
            Accepted(new PCValidator(), master, Lines(new t_pc_price_flow_detail { item_no = "1001", new_price = 0 }));
        }

        [Fact]
        public void PD_opens_a_batch_without_lines_but_refuses_a_negative_count()
        {
            // PD is accepted with an empty line list below, unlike TG, so only a negative
            // check_qty on a line is refused.
            var master = new t_im_check_init { sheet_no = "PD000100000001", branch_no = "000101" };
            Refused(new PDValidator(), master, Lines(new t_im_check_sum { item_no = "1001", check_qty = -1 }),
                "第1行商品[1001]数量不能为负数！", "check_qty", 0);
            Accepted(new PDValidator(), master, Lines<t_im_check_sum>());
        }

        [Fact]
        public void YP_refuses_a_negative_count_in_any_of_its_columns()
        {
            var master = new t_im_checkrecord_master { sheet_no = "YP000100000001", branch_no = "000101" };
            // c_qty is valid and m_qty negative, so the focus lands on m_qty. Unlike the other
            // line messages, this one names only the row and not the item code.
            Refused(new YPValidator(), master, Lines(new t_im_checkrecord_detail { item_no = "1001", c_qty = 1, m_qty = -1 }),
                "第1行数量不能为负数！", "m_qty", 0);
            Accepted(new YPValidator(), master, Lines(new t_im_checkrecord_detail { item_no = "1001", c_qty = 1, f_qty = 0, m_qty = 2 }));
        }

        [Fact]
        public void CR_needs_the_count_batch()
        {
            var master = new t_im_check_master { sheet_no = "CR000100000001", branch_no = "000101" };
            var line = new t_im_check_detail { item_no = "1001", real_qty = 3, in_price = 1 };
            // check_no is never set on this master, so the batch-number check fails until it is
            // filled in.
            Refused(new CRValidator(), master, Lines(line), "盘点批号不能为空！", "check_no");
            master.check_no = "PD000100000001";
            Accepted(new CRValidator(), master, Lines(line));
        }

        [Fact]
        public void A_batch_input_without_a_batch_number_is_refused_before_any_lookup()
        {
            string err = null;
            // The query dictionary carries branchNo but no batch number key, and
            // ValidateBeforeBatchInputDetails answers false with the same message as the save
            // check.
            Assert.False(new CRValidator().ValidateBeforeBatchInputDetails(new System.Collections.Generic.Dictionary<string, object> { { "branchNo", "0001" } }, ref err));
            Assert.Equal("盘点批号不能为空！", err);
        }
    }
}
