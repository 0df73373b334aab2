/*
 * Builds one account with three booked November lines and a camt format in its bank parameters,
 * then fetches its movements three times through AccountMovements and prints each outcome with its
 * XML. All three fetches read the same account, so each answer comes from the same lines and
 * starting balance. The last call swaps the dates to show the failure path, where no XML comes
 * back.
 */
using System;
using DDBAC.Net;
using DDBAC.Net.FinTS;
using DDBAC.Net.Swift;


namespace Lannetra.Components.EBanking.Example
{
    /// <summary>
    /// Runs the component's three jobs against one stand-in account
    /// </summary>
    internal class Program
    {
        private static void Main()
        {
            // Balance is the amount before every booked line; the bank adds the lines dated before
            // a period's start to it to get that period's opening balance.
            BACAccount account = new BACAccount { Balance = 1500m };
            // The camt fetch takes its format from this parameter segment; the tests show that an
            // empty list here makes it throw.
            account.BPD[AcctMvmtsSpecifiedPeriodCamt.Parameter.HBCICode] = new[] { "urn:iso:std:iso:20022:tech:xsd:camt.052.001.08" };
            account.BookedLines.Add(new BACSwiftStatementLine { IBAN = "DE02120300000000202051", BIC = "BYLADEM1001", Name = "Example Employer", BusinessTransactionCode = 153, BusinessTransactionText = "SALARY", EntryDate = new DateTime(2026, 11, 2), ValidityDate = new DateTime(2026, 11, 2), Amount = 2400m, CurrencyCode = "EUR", OriginalAmount = 2400m, OriginalCurrencyCode = "EUR" });
            account.BookedLines.Add(new BACSwiftStatementLine { IBAN = "DE02500105170137075030", BIC = "INGDDEFF", Name = "Example Landlord", BusinessTransactionCode = 116, BusinessTransactionText = "TRANSFER", EntryDate = new DateTime(2026, 11, 3), ValidityDate = new DateTime(2026, 11, 3), Amount = -950m, CurrencyCode = "EUR", OriginalAmount = -950m, OriginalCurrencyCode = "EUR", PurposeLines = new[] { "Rent November", "Flat 4B" }, SepaPurpose = "RENT" });
            account.BookedLines.Add(new BACSwiftStatementLine { IBAN = "DE02100500000054540402", BIC = "BELADEBE", Name = "Example Utility", BusinessTransactionCode = 105, BusinessTransactionText = "DIRECT DEBIT", EntryDate = new DateTime(2026, 11, 20), ValidityDate = new DateTime(2026, 11, 21), Amount = -84.3m, CurrencyCode = "EUR", OriginalAmount = -84.3m, OriginalCurrencyCode = "EUR" });

            // All three lines fall in November, so the opening balance is 1500 and the closing
            // balance is 1500 + 2400 - 950 - 84.30 = 2865.70.
            AcctMvmtsSpecifiedPeriod.Response response = AccountMovements.GetAccountMovements(account, new DateTime(2026, 11, 1), new DateTime(2026, 11, 30), out bool success, out string message);
            Print("Classic, November", success, message, AccountMovements.GetAccountMovementsXml(response));

            // Only the 3 November line lies in this period, and the 2 November line comes before
            // it, so the opening balance is 1500 + 2400 = 3900 and the closing balance is 3900 -
            // 950 = 2950.
            AcctMvmtsSpecifiedPeriodCamt.Response camtResponse = AccountMovements.GetAccountMovementsCamt(account, new DateTime(2026, 11, 3), new DateTime(2026, 11, 15), out success, out message);
            Print("Camt, 3 to 15 November", success, message, AccountMovements.GetAccountMovementsXml(camtResponse));

            // A start after the end makes the bank reject the order: success is false, message
            // holds the bank's error, and the null response gives null XML, so Print shows "(no
            // XML)".
            response = AccountMovements.GetAccountMovements(account, new DateTime(2026, 11, 30), new DateTime(2026, 11, 1), out success, out message);
            Print("Classic, start after end", success, message, AccountMovements.GetAccountMovementsXml(response));
        }

        /// <summary>
        /// Either message or xml may be null: message when a fetch succeeds without a warning, xml
        /// when the fetch failed.
        /// </summary>
        private static void Print(string title, bool success, string message, string xml)
        {
            Console.WriteLine($"{title}: success {success}, message {message ?? "(none)"}");
            Console.WriteLine(xml ?? "(no XML)");
            Console.WriteLine();
        }
    }
}
