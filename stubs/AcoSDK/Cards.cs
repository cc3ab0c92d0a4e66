// Stand-in for the accounting program's SDK: its card classes, with only the members the agent
// calls. Not the real SDK; see Card.cs.
using System;

namespace AcoSDK
{
    public class User : Card
    {
        public User() : base("User", "Us", "UsNumber", "UsNumber") { }
        public string PKey_UsNumber { get => G<string>(); set => S(value); }
        public int Key_UsCardPos => CardPos;
        public string UsPassword { get => G<string>(); set => S(value); }
    }

    public class Customer : Card
    {
        public Customer() : base("Customer", "Cu", "CuNumber", "CuNumber") { }
        public string PKey_CuNumber { get => G<string>(); set => S(value); }
        public string CuNumber { get => G<string>(); set => S(value); }
        public int CuUnique { get => G<int>(); set => S(value); }
        public int CuActive { get => G<int>(); set => S(value); }
        public string CuName { get => G<string>(); set => S(value); }
        public string CuCareOf { get => G<string>(); set => S(value); }
        public string CuAddress { get => G<string>(); set => S(value); }
        public string CuCity { get => G<string>(); set => S(value); }
        public string CuPostalCode { get => G<string>(); set => S(value); }
        public string CuProvince { get => G<string>(); set => S(value); }
        public string CuISOCountryCode { get => G<string>(); set => S(value); }
        public Indexed<EMailType, string> CuEMail => X<EMailType, string>();
        public string get_CuEMail(EMailType type) => CuEMail[type];
        public Indexed<PhoneType, string> CuPhoneNumber => X<PhoneType, string>();
        public string get_CuPhoneNumber(PhoneType type) => CuPhoneNumber[type];
        public Indexed<PhoneType, string> CuPhoneExtention => X<PhoneType, string>();
        public string get_CuPhoneExtention(PhoneType type) => CuPhoneExtention[type];
        public Indexed<PhoneType, string> CuPhoneDescription => X<PhoneType, string>();
        public string get_CuPhoneDescription(PhoneType type) => CuPhoneDescription[type];
        public int CuLanguage { get => G<int>(); set => S(value); }
        public int CuTaxGroupCP { get => G<int>(); set => S(value); }
        public int CuReceivable { get => G<int>(); set => S(value); }
        public string CuComment { get => G<string>(); set => S(value); }
        public int CuPrintCommentInTransactions { get => G<int>(); set => S(value); }
        public int CuShowComment { get => G<int>(); set => S(value); }
        public MarginType CuMarginType { get => G<MarginType>(); set => S(value); }
        public int CuTerritoryCP { get => G<int>(); set => S(value); }
        public int CuProjectCP { get => G<int>(); set => S(value); }
        public string CuProjectNumber { get => G<string>(); set => S(value); }
        public int CuTermCP { get => G<int>(); set => S(value); }
        public int CuSalesRepCP { get => G<int>(); set => S(value); }
        public int CuDiscountAllowed { get => G<int>(); set => S(value); }
        public int CuDiscountNumber { get => G<int>(); set => S(value); }
        public int CuInvoicedToCP { get => G<int>(); set => S(value); }
        public string CuInvoicedToNumber { get => G<string>(); set => S(value); }
        public DateTime CuTimeModified { get => G<DateTime>(); set => S(value); }

        /// <summary>
        /// The CP of a tax the customer is exempted from, by slot.
        /// </summary>
        public int this[int slot] { get => Get<int>("CuTaxExemptCP[" + slot + "]"); set => Set(value, "CuTaxExemptCP[" + slot + "]"); }
    }

    public class ControlCustomer : Card
    {
        public ControlCustomer() : base("ControlCustomer", "CC", null) { }

        /// <summary>
        /// The default tax group CP for a receivable account.
        /// </summary>
        public int this[int receivable] => Get<int>("CCTaxGroupCP[" + receivable + "]");
    }

    public class CustomerTerm : Card
    {
        public CustomerTerm() : base("CustomerTerm", "CT", "CTNumber", "CTNumber") { }
        public int Key_CTCardPos => CardPos;
        public int CTUnique { get => G<int>(); set => S(value); }
        public int CTStatus { get => G<int>(); set => S(value); }
        public int CTNumber { get => G<int>(); set => S(value); }
        public string CTDescription { get => G<string>(); set => S(value); }
    }

    public class Discount : Card
    {
        public Discount() : base("Discount", "Di", "DiNumber", "DiNumber") { }
        public int PKey_DiNumber { get => G<int>(); set => S(value); }
        public string DiDescription { get => G<string>(); set => S(value); }

        /// <summary>
        /// The discount rate, in ten-thousandths.
        /// </summary>
        public int this[int i] => Get<int>("DiRate[" + i + "]");
    }

    public class Project : Card
    {
        public Project() : base("Project", "Pr", "PrNumber", "PrNumber") { }
        public int Key_PrCardPos => CardPos;
        public int PrUnique { get => G<int>(); set => S(value); }
        public int PrStatus { get => G<int>(); set => S(value); }
        public string PrNumber { get => G<string>(); set => S(value); }
        public string PrDescription { get => G<string>(); set => S(value); }
        public DateTime PrTimeModified { get => G<DateTime>(); set => S(value); }

        /// <summary>
        /// The CP of a sub-project, by level.
        /// </summary>
        public int this[int level] => Get<int>("PrSubProjectCP[" + level + "]");
    }

    public class SalesRep : Card
    {
        public SalesRep() : base("SalesRep", "SR", "SRNumber", "SRNumber") { }
        public int SRUnique { get => G<int>(); set => S(value); }
        public int SRStatus { get => G<int>(); set => S(value); }
        public int SRNumber { get => G<int>(); set => S(value); }
        public string SRName { get => G<string>(); set => S(value); }
    }

    public class Territory : Card
    {
        public Territory() : base("Territory", "Te", "TeNumber", "TeNumber") { }
        public int Key_TeCardPos => CardPos;
        public int PKey_TeNumber { get => G<int>(); set => S(value); }
        public int TeUnique { get => G<int>(); set => S(value); }
        public int TeStatus { get => G<int>(); set => S(value); }
        public int TeNumber { get => G<int>(); set => S(value); }
        public string TeDescription { get => G<string>(); set => S(value); }
    }

    public class TaxGroup : Card
    {
        public TaxGroup() : base("TaxGroup", "TG", "TGNumber", "TGNumber") { }
        public int TGUnique { get => G<int>(); set => S(value); }
        public string TGNumber { get => G<string>(); set => S(value); }
        public Indexed<int, int> TGDefaultTaxRate => X<int>();
        public int get_TGDefaultTaxRate(int slot) => TGDefaultTaxRate[slot];
        public Indexed<int, TaxType> TGTaxType => X<TaxType>();
        public TaxType get_TGTaxType(int slot) => TGTaxType[slot];
        public Indexed<int, double> TGFixedAmount => X<double>();
        public double get_TGFixedAmount(int slot) => TGFixedAmount[slot];

        /// <summary>
        /// The CP of the tax in a slot.
        /// </summary>
        public int this[int slot] => Get<int>("TGTaxCP[" + slot + "]");
    }

    public class TaxException : Card
    {
        public TaxException() : base("TaxException", "Te", "TeDescription", "TeDescription") { }
        public int TeUnique { get => G<int>(); set => S(value); }
        public string TeDescription { get => G<string>(); set => S(value); }
        public Indexed<int, int> TETaxRateLine => X<int>();
        public int get_TETaxRateLine(int slot) => TETaxRateLine[slot];
        public Indexed<int, TaxType> TETaxType => X<TaxType>();
        public TaxType get_TETaxType(int slot) => TETaxType[slot];
        public Indexed<int, double> TETaxAmount => X<double>();
        public double get_TETaxAmount(int slot) => TETaxAmount[slot];

        /// <summary>
        /// The CP of the tax in a slot.
        /// </summary>
        public int this[int slot] => Get<int>("TETaxCP[" + slot + "]");
    }

    public interface ITax
    {
        int CardPos { get; }
        string TaNumber { get; }
        int TaCollectedTaxesCharterCP { get; }
        double this[int line] { get; }
    }

    /// <summary>
    /// A tax card whose rate lines read in ten-thousandths (5 % is 500).
    /// </summary>
    public class Tax : Card, ITax
    {
        public Tax() : base("Tax", "Ta", "TaNumber", "TaNumber") { }
        public int TaUnique { get => G<int>(); set => S(value); }
        public string TaNumber { get => G<string>(); set => S(value); }
        public string TaTaxNumber { get => G<string>(); set => S(value); }
        public int TaCollectedTaxesCharterCP { get => G<int>(); set => S(value); }
        public virtual double this[int line] => Get<double>("TaRate[" + line + "]") * 100;
    }

    /// <summary>
    /// The same tax card, its rate lines read in percent (5 % is 5).
    /// </summary>
    public class Tax029 : Tax
    {
        public override double this[int line] => Get<double>("TaRate[" + line + "]");
    }

    public interface IProduct
    {
        int PrProductTaxException { get; }
        int PrTaxExceptionCP { get; }
        string get_PrDescription(int language);
    }

    public class Product : Card, IProduct
    {
        public Product() : base("Product", "Pr", "PrNumber", "PrNumber") { }
        public string PKey_PrNumber { get => G<string>(); set => S(value); }
        public string PrNumber { get => G<string>(); set => S(value); }
        public int PrUnique { get => G<int>(); set => S(value); }
        public int PrActive { get => G<int>(); set => S(value); }
        public string PrComments { get => G<string>(); set => S(value); }
        public Indexed<int, string> PrDescription => X<string>();
        public string get_PrDescription(int language) => PrDescription[language];
        public Indexed2<double> PrSellingPrice => X2<double>();
        public double get_PrSellingPrice(int level, int quantity) => PrSellingPrice[level, quantity];
        public Indexed<int, int> PrProductSuppliersCP => X<int>();
        public int get_PrProductSuppliersCP(int slot) => PrProductSuppliersCP[slot];
        public double PrQtyOnHand { get => G<double>(); set => S(value); }
        public double PrQtyOrdered { get => G<double>(); set => S(value); }
        public double PrQtyBidded { get => G<double>(); set => S(value); }
        public double PrQtyReserved { get => G<double>(); set => S(value); }
        public double PrQtyPurchasing { get => G<double>(); set => S(value); }
        public double PrDemoQty { get => G<double>(); set => S(value); }
        public double PrQtyUnderRepair { get => G<double>(); set => S(value); }
        public int PrProductSegment { get => G<int>(); set => S(value); }
        public int PrHasSerialNumber { get => G<int>(); set => S(value); }
        public int PrSerialNumberRequired { get => G<int>(); set => S(value); }
        public string PrLongUnitCode { get => G<string>(); set => S(value); }
        public string PrUnitCode { get => G<string>(); set => S(value); }
        public string PrLocation { get => G<string>(); set => S(value); }
        public int PrShowComment { get => G<int>(); set => S(value); }
        public int PrPrintCommentInTransactions { get => G<int>(); set => S(value); }
        public double PrLastCost { get => G<double>(); set => S(value); }
        public double PrAverageCost { get => G<double>(); set => S(value); }
        public double PrTotalOnHand { get => G<double>(); set => S(value); }
        public double PrTotalOrdered { get => G<double>(); set => S(value); }
        public double PrTotalBidded { get => G<double>(); set => S(value); }
        public double PrTotalReserved { get => G<double>(); set => S(value); }
        public double PrTotalPurchasing { get => G<double>(); set => S(value); }
        public double PrReorderPoint { get => G<double>(); set => S(value); }
        public double PrMaximumQty { get => G<double>(); set => S(value); }
        public int PrProductBoAllowed { get => G<int>(); set => S(value); }
        public int PrBoAllowed { get => G<int>(); set => S(value); }
        public int PrDelivery { get => G<int>(); set => S(value); }
        public int PrStatus { get => G<int>(); set => S(value); }
        public int PrUsed { get => G<int>(); set => S(value); }
        public int PrUniqueUser { get => G<int>(); set => S(value); }
        public DateTime PrTimeModified { get => G<DateTime>(); set => S(value); }
        public int PrProductGroupCP { get => G<int>(); set => S(value); }
        public int PrSegmentCP { get => G<int>(); set => S(value); }
        public int PRSegmentNumber { get => G<int>(); set => S(value); }
        public int PrProductTaxException { get => G<int>(); set => S(value); }
        public int PrTaxExceptionCP { get => G<int>(); set => S(value); }

        /// <summary>
        /// A sort key, by number.
        /// </summary>
        public string this[int i] => Get<string>("PrSortKey[" + i + "]");
    }

    public class Product022 : Product
    {
        public double PrAvailableQty { get => G<double>(); set => S(value); }
        public int PrTaxesIncluded { get => G<int>(); set => S(value); }
        public string PrUPC { get => G<string>(); set => S(value); }
        public int PrVariableUPC { get => G<int>(); set => S(value); }
        public double PrTotalAvailableQty { get => G<double>(); set => S(value); }
    }

    public class Product033 : Product022
    {
        public string PrHashing { get => G<string>(); set => S(value); }
    }

    public class ProductGroup : Card
    {
        public ProductGroup() : base("ProductGroup", "PG", "PGNumber", "PGNumber") { }
        public int PKey_PGNumber { get => G<int>(); set => S(value); }
        public int PGUnique { get => G<int>(); set => S(value); }
        public string PGDescription { get => G<string>(); set => S(value); }
        public int PGTaxExceptionCP { get => G<int>(); set => S(value); }
        public Indexed<int, int> PGSalesAccountNumber => X<int>();
        public int get_PGSalesAccountNumber(int i) => PGSalesAccountNumber[i];
        public Indexed<int, string> PGSalesProjectNumber => X<string>();

        /// <summary>
        /// The CP of the sales project.
        /// </summary>
        public int this[int i] => Get<int>("PGSalesProjectCP[" + i + "]");
    }

    public class ProductSupplier : Card
    {
        public ProductSupplier() : base("ProductSupplier", "PS", null) { }
        public int PSUnique { get => G<int>(); set => S(value); }
    }

    public class Segment : Card
    {
        public Segment() : base("Segment", "Se", null) { }
        public int SeUnique { get => G<int>(); set => S(value); }
        public int SeCategoryCount { get => G<int>(); set => S(value); }

        /// <summary>
        /// The CP of a category of the segment.
        /// </summary>
        public int this[int i] => Get<int>("SeCategoryCP[" + i + "]");
    }

    public class Category : Card
    {
        public Category() : base("Category", "Ca", null) { }
        public string CaNumber { get => G<string>(); set => S(value); }
    }

    public class CategoryItem : Card
    {
        public CategoryItem() : base("CategoryItem", "CI", null) { }
        public int CIUnique { get => G<int>(); set => S(value); }
        public string CINumber { get => G<string>(); set => S(value); }
    }

    public class ProductItem : Card
    {
        public ProductItem() : base("ProductItem", "PI", null, "PIProductCP") { }
        public int Key_PICardPos => CardPos;
        public int Key_PIProductCP { get => G<int>(); set => S(value); }
        public int PIProductCP { get => G<int>(); set => S(value); }
        public string Key_PIProductNumber { get => G<string>(); set => S(value); }
        public string PIProductNumber { get => G<string>(); set => S(value); }
        public int PIDefaultPrice { get => G<int>(); set => S(value); }
        public Indexed2<double> PISellingPrice => X2<double>();
        public double get_PISellingPrice(int level, int quantity) => PISellingPrice[level, quantity];

        /// <summary>
        /// The CP of the category item in a slot.
        /// </summary>
        public int this[int i] => Get<int>("PICategoryItemCP[" + i + "]");
    }

    public class Components : Card
    {
        public Components() : base("Components", "Co", null, "CoMasterProductNumber") { }
        public string Key_CoMasterProductNumber { get => G<string>(); set => S(value); }
        public Indexed<int, string> CoChildProductNumber => X<string>();
        public string get_CoChildProductNumber(int i) => CoChildProductNumber[i];

        /// <summary>
        /// The quantity of a component.
        /// </summary>
        public double this[int i] => Get<double>("CoQuantity[" + i + "]");
    }
}
