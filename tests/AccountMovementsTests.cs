/*
 * Checks AccountMovements against an account whose bank answer is computed from its booked lines.
 * The cases are a classic and a camt fetch over December, a camt fetch where the bank lists no
 * format, swapped dates, and a period with no lines. Each test builds a fresh account with
 * NewAccount, so no test sees changes made by another. Value reads an XML value element back as
 * its sign prefix plus its digits, which is the form the expected amounts are written in.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using DDBAC.Net;
using DDBAC.Net.FinTS;
using DDBAC.Net.Swift;
using Xunit;


namespace Lannetra.Components.EBanking.Tests
{
    public class AccountMovementsTests
    {
        /// <summary>
        /// Both ends of the period are included, so lines dated exactly on these two days count as
        /// inside it.
        /// </summary>
        private static readonly DateTime December1 = new DateTime(2026, 12, 1);
        private static readonly DateTime December31 = new DateTime(2026, 12, 31);

        /// <summary>
        /// An account that starts at -100.00, with a line before December, two on its first and
        /// last days, and one after it.
        /// </summary>
        private static BACAccount NewAccount()
        {
            // -100 is the balance before every line; the 30 November line lifts it to -50, which
            // becomes December's opening balance.
            BACAccount account = new BACAccount { Balance = -100m };
            account.BPD[AcctMvmtsSpecifiedPeriodCamt.Parameter.HBCICode] = new[] { "urn:iso:std:iso:20022:tech:xsd:camt.052.001.08" };
            account.BookedLines.Add(NewLine(new DateTime(2026, 11, 30), 50m));
            account.BookedLines.Add(NewLine(December1, -30.25m, "Rent", "December"));
            account.BookedLines.Add(NewLine(December31, 200m));
            // This line lies after the period and must leave December's closing balance untouched.
            account.BookedLines.Add(NewLine(new DateTime(2027, 1, 1), 1000m));
            return account;
        }

        /// <summary>
        /// With no purpose texts given, PurposeLines is an empty array rather than null.
        /// </summary>
        private static BACSwiftStatementLine NewLine(DateTime entryDate, decimal amount, params string[] purposeLines)
        {
            return new BACSwiftStatementLine { EntryDate = entryDate, ValidityDate = entryDate, Amount = amount, CurrencyCode = "EUR", PurposeLines = purposeLines };
        }

        /// <summary>
        /// Joins the VALUE element's PREFIX attribute with its text, so an amount reads like
        /// "-50.00" or "+119.75". It throws if the named element, VALUE or the attribute is
        /// missing.
        /// </summary>
        private static string Value(XElement parent, string name)
        {
            XElement value = parent.Element(name).Element("VALUE");
            return value.Attribute("PREFIX").Value + value.Value;
        }

        [Fact]
        public void ClassicMovementsAreWrittenAsTransactionList()
        {
            AcctMvmtsSpecifiedPeriod.Response response = AccountMovements.GetAccountMovements(NewAccount(), December1, December31, out bool success, out string message);

            Assert.True(success);
            // A success without a warning from the bank leaves message null.
            Assert.Null(message);
            XElement root = XDocument.Parse(AccountMovements.GetAccountMovementsXml(response)).Root;
            Assert.Equal("-50.00", Value(root, "OPENING_BALANCE"));
            // The closing balance is -50 - 30.25 + 200 = 119.75, written with a plus prefix; the
            // January line is left out.
            Assert.Equal("+119.75", Value(root, "CLOSING_BALANCE"));
            Assert.Equal("31", root.Element("CLOSING_BALANCE").Element("DATE").Attribute("DAY").Value);
            XElement[] transactions = root.Element("TRANSACTIONS").Elements("TRANSACTION").ToArray();
            // Only the two December lines appear, in booking order, and each keeps its own sign.
            Assert.Equal(new[] { "-30.25", "+200.00" }, transactions.Select(transaction => Value(transaction, "AMOUNT")));
            // Purpose lines stay in their order, one TEXT element each.
            Assert.Equal(new[] { "Rent", "December" }, transactions[0].Element("PURPOSE").Elements("TEXT").Select(text => text.Value));
        }

        [Fact]
        public void CamtMovementsAreWrittenAsTransactionList()
        {
            AcctMvmtsSpecifiedPeriodCamt.Response response = AccountMovements.GetAccountMovementsCamt(NewAccount(), December1, December31, out bool success, out string message);

            Assert.True(success);
            Assert.Null(message);
            XElement root = XDocument.Parse(AccountMovements.GetAccountMovementsXml(response)).Root;
            // The camt answer comes out in the same TRANSACTION_LIST layout as the classic one.
            Assert.Equal("TRANSACTION_LIST", root.Attribute("TYPE").Value);
            Assert.Equal("+119.75", Value(root, "CLOSING_BALANCE"));
            Assert.Equal(2, root.Element("TRANSACTIONS").Elements("TRANSACTION").Count());
        }

        [Fact]
        public void CamtFetchNeedsACamtFormatFromTheBank()
        {
            BACAccount account = NewAccount();
            // An empty format list leaves the camt fetch no format to pick.
            account.BPD[AcctMvmtsSpecifiedPeriodCamt.Parameter.HBCICode] = new string[0];

            // The fetch throws IndexOutOfRangeException here instead of returning a failed result.
            Assert.Throws<IndexOutOfRangeException>(() => AccountMovements.GetAccountMovementsCamt(account, December1, December31, out bool success, out string message));
        }

        [Fact]
        public void StartAfterEndFailsWithTheBanksErrorAndNoXml()
        {
            AcctMvmtsSpecifiedPeriod.Response response = AccountMovements.GetAccountMovements(NewAccount(), December31, December1, out bool success, out string message);
            AcctMvmtsSpecifiedPeriodCamt.Response camtResponse = AccountMovements.GetAccountMovementsCamt(NewAccount(), December31, December1, out bool camtSuccess, out string camtMessage);

            // Both fetches fail with the same bank error and return a null response.
            Assert.False(success || camtSuccess);
            Assert.Null(response);
            Assert.Null(camtResponse);
            Assert.Equal("The start date is after the end date.", message);
            Assert.Equal(message, camtMessage);
            // GetAccountMovementsXml turns a null response into null rather than throwing.
            Assert.Null(AccountMovements.GetAccountMovementsXml(response));
            Assert.Null(AccountMovements.GetAccountMovementsXml(camtResponse));
        }

        [Fact]
        public void EmptyPeriodSucceedsWithTheBanksWarning()
        {
            // No line is dated 15 December, so the bank still succeeds but sends its warning. The
            // opening and closing balances are both -100 + 50 - 30.25 = -80.25.
            DateTime december15 = new DateTime(2026, 12, 15);
            AcctMvmtsSpecifiedPeriod.Response response = AccountMovements.GetAccountMovements(NewAccount(), december15, december15, out bool success, out string message);
            AccountMovements.GetAccountMovementsCamt(NewAccount(), december15, december15, out bool camtSuccess, out string camtMessage);

            Assert.True(success && camtSuccess);
            // On success the bank's warning is passed back as message.
            Assert.Equal("No entries for the period.", message);
            Assert.Equal(message, camtMessage);
            XElement root = XDocument.Parse(AccountMovements.GetAccountMovementsXml(response)).Root;
            Assert.Equal(Value(root, "OPENING_BALANCE"), Value(root, "CLOSING_BALANCE"));
            // TRANSACTIONS is still written when the period has no lines; it just has no children.
            Assert.Empty(root.Element("TRANSACTIONS").Elements());
        }
    }
}
