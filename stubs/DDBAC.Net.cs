// Stand-in for the commercial DDBAC.Net FinTS library and for the bank that it talks to, neither of
// which can be had here. It holds only the members that src/ calls, plus what a caller needs to set
// up an account. The bank's answer is computed from what the account holds; no PIN, TAN, dialog or
// wire format is involved.
using System;
using System.Collections.Generic;
using System.Linq;
using DDBAC.Net.Swift;

namespace DDBAC.Net
{
    /// <summary>
    /// An account, with what its bank holds for it: the bank's parameter data, by segment code, and
    /// the booked lines with the balance before them.
    /// </summary>
    public class BACAccount
    {
        public Dictionary<string, string[]> BPD { get; } = new Dictionary<string, string[]>();
        public decimal Balance { get; set; }
        public List<BACSwiftStatementLine> BookedLines { get; } = new List<BACSwiftStatementLine>();

        /// <summary>
        /// The data elements of the bank's parameter segment with the given code, or null if the
        /// bank sends no such segment.
        /// </summary>
        public string[] FindOptimalBPDSegment(string hbciCode)
        {
            return BPD.GetValueOrDefault(hbciCode);
        }
    }
}

namespace DDBAC.Net.FinTS
{
    /// <summary>
    /// Base of the orders for an account's movements over a period.
    /// </summary>
    public abstract class FinTSOrder
    {
        /// <summary>
        /// account is the one whose bank contact sends the order; the stand-in's bank needs none.
        /// </summary>
        protected FinTSOrder(BACAccount account)
        {
        }

        public bool All_Acct { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string WarningMessage { get; private set; } = "";
        public string ErrorMessage { get; private set; } = "";
        protected BACAccount OrderingAccount { get; private set; }
        protected BACSwiftStatement BookedTrans { get; private set; }

        public void InsertOrderingAccount(BACAccount account)
        {
            OrderingAccount = account;
        }

        /// <summary>
        /// Sends the order to the bank and returns whether the bank accepted it. The bank answers
        /// with the ordering account's lines booked within the period, both ends included, and the
        /// balances before and after them.
        /// </summary>
        public bool Execute()
        {
            if (StartDate.Date > EndDate.Date)
            {
                ErrorMessage = "The start date is after the end date.";
                return false;
            }

            List<BACSwiftStatementLine> lines = OrderingAccount.BookedLines;
            decimal opening = OrderingAccount.Balance + lines.Where(line => line.EntryDate.Date < StartDate.Date).Sum(line => line.Amount);
            List<BACSwiftStatementLine> periodLines = lines.Where(line => line.EntryDate.Date >= StartDate.Date && line.EntryDate.Date <= EndDate.Date).ToList();
            if (periodLines.Count == 0)
            {
                WarningMessage = "No entries for the period.";
            }
            BookedTrans = new BACSwiftStatement
            {
                OpeningBalanceAmount = opening,
                OpeningBalanceDate = StartDate,
                ClosingBalanceAmount = opening + periodLines.Sum(line => line.Amount),
                ClosingBalanceDate = EndDate,
                StatementLines = periodLines
            };
            return true;
        }
    }

    /// <summary>
    /// Order for the classic statement movements.
    /// </summary>
    public class AcctMvmtsSpecifiedPeriod : FinTSOrder
    {
        public AcctMvmtsSpecifiedPeriod(BACAccount account) : base(account)
        {
        }

        public Response getResponse => new Response { BookedTrans = BookedTrans };

        public class Response
        {
            public BACSwiftStatement BookedTrans { get; internal set; }
        }
    }

    /// <summary>
    /// Order for the camt movements, in the camt formats given by its descriptors.
    /// </summary>
    public class AcctMvmtsSpecifiedPeriodCamt : FinTSOrder
    {
        public AcctMvmtsSpecifiedPeriodCamt(BACAccount account) : base(account)
        {
        }

        public CamtDescriptorList CamtDescriptors { get; } = new CamtDescriptorList();
        public Response getResponse => new Response { BookedTrans = BookedTrans };

        public class Response
        {
            public BACSwiftStatement BookedTrans { get; internal set; }
        }

        /// <summary>
        /// The bank's parameters for camt statements, read from its parameter segment.
        /// </summary>
        public class Parameter
        {
            public const string HBCICode = "HICAZS";

            public Parameter(string[] segment)
            {
                AcctMvmtsSpecifiedPeriodCamt = new CamtParameters { Supported_Camt_DataFormats = segment };
            }

            public CamtParameters AcctMvmtsSpecifiedPeriodCamt { get; }
        }

        public class CamtParameters
        {
            /// <summary>
            /// The camt formats that the bank lists, in its order.
            /// </summary>
            public string[] Supported_Camt_DataFormats { get; internal set; }
        }
    }

    public class CamtDescriptorList : List<CamtDescriptorEntry>
    {
        /// <summary>
        /// Adds a descriptor and returns it.
        /// </summary>
        public CamtDescriptorEntry New
        {
            get
            {
                CamtDescriptorEntry entry = new CamtDescriptorEntry();
                Add(entry);
                return entry;
            }
        }
    }

    public class CamtDescriptorEntry
    {
        public string CamtDescriptor { get; set; }
    }
}

namespace DDBAC.Net.Swift
{
    /// <summary>
    /// The booked part of a statement: the balances around the lines, and the lines.
    /// </summary>
    public class BACSwiftStatement
    {
        public decimal OpeningBalanceAmount { get; set; }
        public DateTime OpeningBalanceDate { get; set; }
        public decimal ClosingBalanceAmount { get; set; }
        public DateTime ClosingBalanceDate { get; set; }
        public List<BACSwiftStatementLine> StatementLines { get; set; }
    }

    public class BACSwiftStatementLine
    {
        public string IBAN { get; set; }
        public string BIC { get; set; }
        public string Name { get; set; }
        public int BusinessTransactionCode { get; set; }
        public string BusinessTransactionText { get; set; }
        public DateTime EntryDate { get; set; }
        public DateTime ValidityDate { get; set; }
        public decimal Amount { get; set; }
        public string CurrencyCode { get; set; }
        public decimal OriginalAmount { get; set; }
        public string OriginalCurrencyCode { get; set; }
        public string[] PurposeLines { get; set; } = new string[0];
        public string SepaPurpose { get; set; }
    }
}
