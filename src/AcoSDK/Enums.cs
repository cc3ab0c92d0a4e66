using System;
using System.Runtime.InteropServices;


namespace AcoSDK
{
    /// <summary>
    /// The Guid pins this enum to the accounting package's COM type, so member values must match
    /// the values that package uses and must not be renumbered. IL_Min and IL_Max alias the first
    /// and last real members, so a range check runs from 1 to 9 inclusive.
    /// </summary>
    [Guid("0000001B-0000-000F-1000-000AC0BA1001")]
    public enum InvoicingLineType
    {
        //
        // Summary:
        //     Min value
        IL_Min = 1,
        //
        // Summary:
        //     Invoice
        IL_Invoice = 1,
        //
        // Summary:
        //     Order
        IL_Order = 2,
        //
        // Summary:
        //     Opened Order
        IL_OpenedOrder = 3,
        //
        // Summary:
        //     Bid
        IL_Bid = 4,
        //
        // Summary:
        //     Purchase invoice
        IL_Purchase = 5,
        //
        // Summary:
        //     Format
        IL_Format = 6,
        //
        // Summary:
        //     Shipping
        IL_Shipping = 7,
        //
        // Summary:
        //     Tax
        IL_Tax = 8,
        //
        // Summary:
        //     Posting
        IL_Posting = 9,
        //
        // Summary:
        //     Max value
        IL_Max = 9
    }

    /// <summary>
    /// Unlike the line types, invoicing types stop at Format, so Shipping, Tax and Posting have no
    /// counterpart here. ITp_None is 0 and lies below ITp_Min, so a range check from Min to Max
    /// treats None as invalid.
    /// </summary>
    [Guid("0000001E-0000-000F-1000-000AC0BA1001")]
    public enum InvoicingType
    {
        //
        // Summary:
        //     None
        ITp_None = 0,
        //
        // Summary:
        //     Min value
        ITp_Min = 1,
        //
        // Summary:
        //     Invoice
        ITp_Invoice = 1,
        //
        // Summary:
        //     Order
        ITp_Order = 2,
        //
        // Summary:
        //     Opened Order
        ITp_OpenedOrder = 3,
        //
        // Summary:
        //     Bid
        ITp_Bid = 4,
        //
        // Summary:
        //     Purchase invoice
        ITp_Purchase = 5,
        //
        // Summary:
        //     Format
        ITp_Format = 6,
        //
        // Summary:
        //     Max value
        ITp_Max = 6
    }

    /// <summary>
    /// MT_Min shares 0 with MT_NoMargin, so "no margin" is a valid value within range and not an
    /// unset marker. Values must stay as the COM type defines them.
    /// </summary>
    [Guid("00000021-0000-000F-1000-000AC0BA1001")]
    public enum MarginType
    {
        //
        // Summary:
        //     Min value
        MT_Min = 0,
        //
        // Summary:
        //     No margin
        MT_NoMargin = 0,
        //
        // Summary:
        //     Authorization needed
        MT_AuthorizationNeeded = 1,
        //
        // Summary:
        //     We check limit
        MT_CheckLimit = 2,
        //
        // Summary:
        //     Unlimited
        MT_Unlimited = 3,
        //
        // Summary:
        //     Max value
        MT_Max = 3
    }

    /// <summary>
    /// Phone slots run from 1 to 4 with no zero member, so a default-initialised PhoneType falls
    /// outside Ph_Min to Ph_Max.
    /// </summary>
    [Guid("00000035-0000-000F-1000-000AC0BA1001")]
    public enum PhoneType
    {
        //
        // Summary:
        //     Min value
        Ph_Min = 1,
        //
        // Summary:
        //     Number (Tel)
        Ph_Number = 1,
        //
        // Summary:
        //     Fax
        Ph_Fax = 2,
        //
        // Summary:
        //     User1
        Ph_User1 = 3,
        //
        // Summary:
        //     User2
        Ph_User2 = 4,
        //
        // Summary:
        //     Max value
        Ph_Max = 4
    }

    /// <summary>
    /// TTax_Min and TTax_Max use a different prefix from the other members but alias
    /// TT_NonTaxableTax and TT_TaxableFixedAmount, giving a range of 0 to 3.
    /// </summary>
    [Guid("0000000F-0000-000F-1000-000AC0BA1001")]
    public enum TaxType
    {
        //
        // Summary:
        //     Min value
        TTax_Min = 0,
        //
        // Summary:
        //     Non taxable tax
        TT_NonTaxableTax = 0,
        //
        // Summary:
        //     Taxable tax
        TT_TaxableTax = 1,
        //
        // Summary:
        //     Fixed amount
        TT_FixedAmount = 2,
        //
        // Summary:
        //     Taxable Fixed amount
        TT_TaxableFixedAmount = 3,
        //
        // Summary:
        //     Max value
        TTax_Max = 3
    }

    /// <summary>
    /// Monthly is 0, so a default-initialised value reads as monthly periodicity and not as unset.
    /// </summary>
    [Guid("00000023-0000-000F-1000-000AC0BA1001")]
    public enum TermPeriodicityAR
    {
        //
        // Summary:
        //     Min value
        TPAR_Min = 0,
        //
        // Summary:
        //     Monthly
        TPAR_Monthly = 0,
        //
        // Summary:
        //     Weekly
        TPAR_Weekly = 1,
        //
        // Summary:
        //     Every two Weeks
        TPAR_EveryTwoWeeks = 2,
        //
        // Summary:
        //     Quarterly
        TPAR_Quarterly = 3,
        //
        // Summary:
        //     Twice A Year
        TPAR_TwiceAYear = 4,
        //
        // Summary:
        //     Days
        TPAR_Days = 5,
        //
        // Summary:
        //     Max value
        TPAR_Max = 5
    }

    /// <summary>
    /// Discount in days is 0 and serves as the default term type. Valid values run from 0 to 3.
    /// </summary>
    [Guid("00000022-0000-000F-1000-000AC0BA1001")]
    public enum TermTypeAR
    {
        //
        // Summary:
        //     Min value
        TTAR_Min = 0,
        //
        // Summary:
        //     Discount in days
        TTAR_DiscountInDays = 0,
        //
        // Summary:
        //     Discount according to a date
        TTAR_DiscountAccordingToDate = 1,
        //
        // Summary:
        //     Periodic Installments
        TTAR_PeriodicInstallments = 2,
        //
        // Summary:
        //     Payment Schedule
        TTAR_PaymentSchedule = 3,
        //
        // Summary:
        //     Max value
        TTAR_Max = 3
    }

    /// <summary>
    /// TA_None is 0 and lies outside TA_Min to TA_Max, which span 1 to 7 from Overpayment to
    /// Penalty.
    /// </summary>
    [Guid("00000020-0000-000F-1000-000AC0BA1001")]
    public enum TransARType
    {
        //
        // Summary:
        //     None
        TA_None = 0,
        //
        // Summary:
        //     Minmum value
        TA_Min = 1,
        //
        // Summary:
        //     Overpayment
        TA_Overpayment = 1,
        //
        // Summary:
        //     Credit
        TA_Credit = 2,
        //
        // Summary:
        //     Invoice
        TA_Invoice = 3,
        //
        // Summary:
        //     Interest charge
        TA_InterestCharge = 4,
        //
        // Summary:
        //     Other charge
        TA_OtherCharge = 5,
        //
        // Summary:
        //     Deposit
        TA_Deposit = 6,
        //
        // Summary:
        //     Penalty
        TA_Penalty = 7,
        //
        // Summary:
        //     Max value
        TA_Max = 7
    }


}
