// Stand-in for the accounting program's SDK: the invoicing cards (orders, invoices, deposits).
// Invoicing reads their header; ITransaction, Transaction and Transaction027 are views of the same
// cards with their lines. Not the real SDK; see Card.cs.
using System;

namespace AcoSDK
{
    public class Invoicing : Card
    {
        public Invoicing() : base("Invoicing", "In", "InInvoiceNumber", "InInvoiceType", "InInvoiceNumber") { }
        public InvoicingType Key_InInvoiceType { get => G<InvoicingType>(); set => S(value); }
        public string Key_InInvoiceNumber { get => G<string>(); set => S(value); }
        public InvoicingType InInvoiceType { get => G<InvoicingType>(); set => S(value); }
        public int InUnique { get => G<int>(); set => S(value); }
        public string InInvoiceNumber { get => G<string>(); set => S(value); }
        public TransARType InTransactionType { get => G<TransARType>(); set => S(value); }
        public int InTransactionActive { get => G<int>(); set => S(value); }
        public DateTime InDate { get => G<DateTime>(); set => S(value); }
        public int InCurrentDay { get => G<int>(); set => S(value); }
        public string InReference { get => G<string>(); set => S(value); }
        public string InDescription { get => G<string>(); set => S(value); }
        public int InCustomerSupplierCP { get => G<int>(); set => S(value); }
        public string InCustomerSupplierNumber { get => G<string>(); set => S(value); }
        public int InInvoicedToCP { get => G<int>(); set => S(value); }
        public int InReceivableOffset { get => G<int>(); set => S(value); }
        public int InSalesRepCP { get => G<int>(); set => S(value); }
        public int InTaxGroupCP { get => G<int>(); set => S(value); }
        public int InTerritoryCP { get => G<int>(); set => S(value); }
        public int InProjectCP { get => G<int>(); set => S(value); }
        public int InOrderCP { get => G<int>(); set => S(value); }
        public string InAssociatedOrder { get => G<string>(); set => S(value); }
        public string InAddress { get => G<string>(); set => S(value); }
        public string InCity { get => G<string>(); set => S(value); }
        public string InPostalCode { get => G<string>(); set => S(value); }
        public string InISOCountryCode { get => G<string>(); set => S(value); }
        public string InShipName { get => G<string>(); set => S(value); }
        public string InShipCareOf { get => G<string>(); set => S(value); }
        public string InShipAddress { get => G<string>(); set => S(value); }
        public string InShipCity { get => G<string>(); set => S(value); }
        public string InShipPostalCode { get => G<string>(); set => S(value); }
        public string InShipISOCountryCode { get => G<string>(); set => S(value); }
        public Indexed<PhoneType, string> InShipPhoneNumber => X<PhoneType, string>();
        public Indexed<PhoneType, string> InShipPhoneExtention => X<PhoneType, string>();
        public Indexed<PhoneType, string> InShipPhoneDescription => X<PhoneType, string>();
        public string InTermDescription { get => G<string>(); set => S(value); }
        public double InTermPercent { get => G<double>(); set => S(value); }
        public TermTypeAR InTermType { get => G<TermTypeAR>(); set => S(value); }
        public int InNumberOfDays { get => G<int>(); set => S(value); }
        public int InDueDays { get => G<int>(); set => S(value); }
        public int InNumberOfPayments { get => G<int>(); set => S(value); }
        public TermPeriodicityAR InPeriodicity { get => G<TermPeriodicityAR>(); set => S(value); }
        public int InDaysBetweenPayments { get => G<int>(); set => S(value); }
        public DateTime InFirstPayment { get => G<DateTime>(); set => S(value); }
        public int InNumberOfSchedules { get => G<int>(); set => S(value); }

        /// <summary>
        /// A billing phone number, by type.
        /// </summary>
        public string this[PhoneType type]
        {
            get => Get<string>("InPhoneNumber[" + (int)type + "]");
            set => Set(value, "InPhoneNumber[" + (int)type + "]");
        }

        /// <summary>
        /// A card written with InCurrentDay set is dated today.
        /// </summary>
        protected override void OnWrite()
        {
            if (InCurrentDay == 1)
                InDate = DateTime.Today;
        }
    }

    public abstract class ITransaction : Invoicing
    {
        public string PKey_InInvoiceNumber { get => G<string>(); set => S(value); }
        public int PKey_InInvoiceType { get => G<int>(); set => S(value); }
        public int PKey_InReceivable { get => G<int>(); set => S(value); }
        public int TANumLines { get => G<int>(); set => S(value); }
        public int TANumPositions { get => G<int>(); set => S(value); }

        /// <summary>
        /// The CP of the invoice written by the last OrderToInvoice.
        /// </summary>
        public int Var_InvoiceCP { get; private set; }

        public Indexed<int, InvoicingLineType> ILType => X<InvoicingLineType>();
        public InvoicingLineType get_ILType(int i) => ILType[i];
        public void set_ILType(int i, InvoicingLineType v) => ILType[i] = v;
        public Indexed<int, int> ILLineNumber => X<int>();
        public int get_ILLineNumber(int i) => ILLineNumber[i];
        public void set_ILLineNumber(int i, int v) => ILLineNumber[i] = v;
        public Indexed<int, int> ILStatus => X<int>();
        public int get_ILStatus(int i) => ILStatus[i];
        public Indexed<int, string> ILDescription => X<string>();
        public string get_ILDescription(int i) => ILDescription[i];
        public void set_ILDescription(int i, string v) => ILDescription[i] = v;
        public Indexed<int, string> ILProductNumber => X<string>();
        public string get_ILProductNumber(int i) => ILProductNumber[i];
        public void set_ILProductNumber(int i, string v) => ILProductNumber[i] = v;
        public Indexed<int, int> ILProductCP => X<int>();
        public int get_ILProductCP(int i) => ILProductCP[i];
        public void set_ILProductCP(int i, int v) => ILProductCP[i] = v;
        public Indexed<int, int> ILProductGroupCP => X<int>();
        public int get_ILProductGroupCP(int i) => ILProductGroupCP[i];
        public void set_ILProductGroupCP(int i, int v) => ILProductGroupCP[i] = v;
        public Indexed<int, int> ILProductGroupNumber => X<int>();
        public int get_ILProductGroupNumber(int i) => ILProductGroupNumber[i];
        public Indexed<int, int> ILProductItemCP => X<int>();
        public Indexed2<string> ILProductItemDescriptor => X2<string>();
        public Indexed<int, double> ILOrderedQty => X<double>();
        public double get_ILOrderedQty(int i) => ILOrderedQty[i];
        public void set_ILOrderedQty(int i, double v) => ILOrderedQty[i] = v;
        public Indexed<int, double> ILInvoicedQty => X<double>();
        public void set_ILInvoicedQty(int i, double v) => ILInvoicedQty[i] = v;
        public Indexed<int, double> ILPriceBeforeDiscount => X<double>();
        public double get_ILPriceBeforeDiscount(int i) => ILPriceBeforeDiscount[i];
        public void set_ILPriceBeforeDiscount(int i, double v) => ILPriceBeforeDiscount[i] = v;
        public Indexed<int, int> ILDiscountPercent => X<int>();
        public int get_ILDiscountPercent(int i) => ILDiscountPercent[i];
        public void set_ILDiscountPercent(int i, int v) => ILDiscountPercent[i] = v;
        public Indexed<int, double> ILSellingPrice => X<double>();
        public double get_ILSellingPrice(int i) => ILSellingPrice[i];
        public void set_ILSellingPrice(int i, double v) => ILSellingPrice[i] = v;
        public Indexed<int, double> ILTotalAmount => X<double>();
        public double get_ILTotalAmount(int i) => ILTotalAmount[i];
        public void set_ILTotalAmount(int i, double v) => ILTotalAmount[i] = v;
        public Indexed<int, int> ILCharterCP => X<int>();
        public void set_ILCharterCP(int i, int v) => ILCharterCP[i] = v;
        public Indexed<int, int> ILProjectCP => X<int>();
        public void set_ILProjectCP(int i, int v) => ILProjectCP[i] = v;
        public Indexed<int, string> ILProjectNumber => X<string>();
        public void set_ILProjectNumber(int i, string v) => ILProjectNumber[i] = v;
        public Indexed<int, int> ILKeepBO => X<int>();
        public int get_ILKeepBO(int i) => ILKeepBO[i];
        public void set_ILKeepBO(int i, int v) => ILKeepBO[i] = v;
        public Indexed2<int> ILTaxLineRate => X2<int>();
        public int get_ILTaxLineRate(int i, int k) => ILTaxLineRate[i, k];
        public void set_ILTaxLineRate(int i, int k, int v) => ILTaxLineRate[i, k] = v;
        public Indexed2<double> ILUnitTaxAmount => X2<double>();
        public Indexed<int, int> LPOldPosition => X<int>();
        public void set_LPOldPosition(int i, int v) => LPOldPosition[i] = v;
        public Indexed<int, int> LPNewPosition => X<int>();
        public void set_LPNewPosition(int i, int v) => LPNewPosition[i] = v;
        public Indexed<int, int> LPKeepBO => X<int>();
        public void set_LPKeepBO(int i, int v) => LPKeepBO[i] = v;

        /// <summary>
        /// Writes this card over the order at orderCp.
        /// </summary>
        public int ModifyOrder(int orderCp, bool free)
        {
            lock (Store.Lock)
                return Store.Table("Invoicing").ContainsKey(orderCp) ? Write(orderCp) : 10;
        }

        /// <summary>
        /// Writes this card as a new invoice for the order at orderCp and sets Var_InvoiceCP.
        /// </summary>
        public int OrderToInvoice(int orderCp)
        {
            lock (Store.Lock)
            {
                if (!Store.Table("Invoicing").ContainsKey(orderCp))
                    return 10;
                InInvoiceType = InvoicingType.ITp_Invoice;
                InInvoiceNumber = null;
                int status = AddCard();
                Var_InvoiceCP = CardPos;
                return status;
            }
        }
    }

    public class Transaction : ITransaction
    {
    }

    public class Transaction027 : Transaction
    {
        public int InTermNumber { get => G<int>(); set => S(value); }
    }
}
