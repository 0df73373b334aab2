/*
 * Fetches booked account movements for a date range through the DDBAC FinTS library, either in
 * camt form or through the plain movements order, and turns a response into an XML
 * transaction-list string. Each fetch method builds an order for the account, runs it through
 * DDBACHelper.ExecuteOrder, and reports the outcome through out parameters, returning null on
 * failure. Both XML overloads forward to one dynamic writer, which reads the same BookedTrans
 * members from either response type at runtime. A null response from a failed fetch therefore
 * becomes a null string.
 */
using System;
using System.IO;
using System.Xml;
using DDBAC.Net;
using DDBAC.Net.FinTS;
using DDBAC.Net.Swift;


namespace Lannetra.Components.EBanking
{
    /// <summary>
    /// Class for account movements
    /// </summary>
    internal class AccountMovements
    {
        /// <summary>
        /// Requests movements between from and to in a camt format; on success returns the order's
        /// response, otherwise null with the error text in message.
        /// </summary>
        internal static AcctMvmtsSpecifiedPeriodCamt.Response GetAccountMovementsCamt(BACAccount account, DateTime from, DateTime to, out bool success, out string message)
        {
            // The first camt format listed in the bank parameter segment found for this order's
            // HBCI code is the one requested.
            string camtDescriptor = new AcctMvmtsSpecifiedPeriodCamt.Parameter(account.FindOptimalBPDSegment(AcctMvmtsSpecifiedPeriodCamt.Parameter.HBCICode)).AcctMvmtsSpecifiedPeriodCamt.Supported_Camt_DataFormats[0];

            AcctMvmtsSpecifiedPeriodCamt order = new AcctMvmtsSpecifiedPeriodCamt(account);
            order.InsertOrderingAccount(account);
            order.CamtDescriptors.New.CamtDescriptor = camtDescriptor;
            // With All_Acct false the request covers only the ordering account inserted above.
            order.All_Acct = false;
            order.StartDate = from;
            order.EndDate = to;

            success = DDBACHelper.ExecuteOrder(null, order);

            // A warning is passed back only when it is non-empty, otherwise message is null; on
            // failure this value is replaced by the error message, so warnings are not returned
            // then.
            message = (order.WarningMessage.Length > 0) ? order.WarningMessage : null;
            if (success)
            {
                return order.getResponse;
            }
            else
            {
                message = order.ErrorMessage;
                return null;
            }
        }

        /// <summary>
        /// Same flow as the camt variant but without choosing a camt format.
        /// </summary>
        internal static AcctMvmtsSpecifiedPeriod.Response GetAccountMovements(BACAccount account, DateTime from, DateTime to, out bool success, out string message)
        {
            AcctMvmtsSpecifiedPeriod order = new AcctMvmtsSpecifiedPeriod(account);
            order.InsertOrderingAccount(account);
            order.All_Acct = false;
            order.StartDate = from;
            order.EndDate = to;

            success = DDBACHelper.ExecuteOrder(null, order);

            message = (order.WarningMessage.Length > 0) ? order.WarningMessage : null;
            if (success)
            {
                return order.getResponse;
            }
            else
            {
                message = order.ErrorMessage;
                return null;
            }
        }

        /// <summary>
        /// The typed overloads limit callers to the two response types, whose members the dynamic
        /// writer needs at runtime.
        /// </summary>
        internal static string GetAccountMovementsXml(AcctMvmtsSpecifiedPeriodCamt.Response response)
        {
            return GetAccountMovementsXmlDynamic(response);
        }

        internal static string GetAccountMovementsXml(AcctMvmtsSpecifiedPeriod.Response response)
        {
            return GetAccountMovementsXmlDynamic(response);
        }

        /// <summary>
        /// Because response is dynamic, members such as BookedTrans are bound at runtime, so a type
        /// lacking them fails only when this runs, not when it compiles.
        /// </summary>
        private static string GetAccountMovementsXmlDynamic(dynamic response)
        {
            if (response == null)
            {
                return null;
            }

            // The XmlWriter writes into an in-memory StringWriter, so the XML declaration it emits
            // names UTF-16 as the encoding.
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter))
                {
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement("RESPONSE");
                    xmlWriter.WriteAttributeString("TYPE", "TRANSACTION_LIST");
                    xmlWriter.WriteStartElement("OPENING_BALANCE");
                    xmlWriter.WriteStartElement("VALUE");
                    // Balance currency is written as EUR, while each transaction takes its
                    // currency from its own statement line.
                    xmlWriter.WriteAttributeString("CURRENCY", "EUR");
                    // Sign and magnitude are split: -12.5 gives PREFIX "-" and text "12.50", since
                    // "F" with the invariant culture gives two decimals and a dot; zero gets "+".
                    xmlWriter.WriteAttributeString("PREFIX", (response.BookedTrans.OpeningBalanceAmount >= 0) ? "+" : "-");
                    xmlWriter.WriteString(Math.Abs(response.BookedTrans.OpeningBalanceAmount).ToString("F", System.Globalization.CultureInfo.InvariantCulture));
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("DATE");
                    // Dates are split into zero-padded YEAR, MONTH and DAY attributes, so month 3
                    // becomes "03".
                    xmlWriter.WriteAttributeString("YEAR", response.BookedTrans.OpeningBalanceDate.ToString("yyyy"));
                    xmlWriter.WriteAttributeString("MONTH", response.BookedTrans.OpeningBalanceDate.ToString("MM"));
                    xmlWriter.WriteAttributeString("DAY", response.BookedTrans.OpeningBalanceDate.ToString("dd"));
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                    // Closing balance mirrors the opening balance block: fixed currency, sign
                    // prefix, absolute amount and split date.
                    xmlWriter.WriteStartElement("CLOSING_BALANCE");
                    xmlWriter.WriteStartElement("VALUE");
                    xmlWriter.WriteAttributeString("CURRENCY", "EUR");
                    xmlWriter.WriteAttributeString("PREFIX", (response.BookedTrans.ClosingBalanceAmount >= 0) ? "+" : "-");
                    xmlWriter.WriteString(Math.Abs(response.BookedTrans.ClosingBalanceAmount).ToString("F", System.Globalization.CultureInfo.InvariantCulture));
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("DATE");
                    xmlWriter.WriteAttributeString("YEAR", response.BookedTrans.ClosingBalanceDate.ToString("yyyy"));
                    xmlWriter.WriteAttributeString("MONTH", response.BookedTrans.ClosingBalanceDate.ToString("MM"));
                    xmlWriter.WriteAttributeString("DAY", response.BookedTrans.ClosingBalanceDate.ToString("dd"));
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("TRANSACTIONS");

                    // Each statement line becomes one TRANSACTION element; the cast to
                    // BACSwiftStatementLine happens at runtime as the dynamic collection is
                    // enumerated.
                    foreach (BACSwiftStatementLine statementLine in response.BookedTrans.StatementLines)
                    {
                        xmlWriter.WriteStartElement("TRANSACTION");

                        // PEER groups the counterparty's IBAN, BIC and name.
                        xmlWriter.WriteStartElement("PEER");
                        xmlWriter.WriteStartElement("ACCOUNT");
                        xmlWriter.WriteElementString("ACCOUNTID", statementLine.IBAN);
                        xmlWriter.WriteElementString("FI", statementLine.BIC);
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteElementString("NAME", statementLine.Name);
                        xmlWriter.WriteEndElement();

                        // The business transaction code is written as its string form, followed by
                        // its text in TYPE.
                        xmlWriter.WriteElementString("TXCODE", statementLine.BusinessTransactionCode.ToString());
                        xmlWriter.WriteElementString("TYPE", statementLine.BusinessTransactionText);

                        xmlWriter.WriteStartElement("ENTRY_DATE");
                        xmlWriter.WriteStartElement("DATE");
                        xmlWriter.WriteAttributeString("YEAR", statementLine.EntryDate.ToString("yyyy"));
                        xmlWriter.WriteAttributeString("MONTH", statementLine.EntryDate.ToString("MM"));
                        xmlWriter.WriteAttributeString("DAY", statementLine.EntryDate.ToString("dd"));
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();

                        // VALIDITY_DATE is filled from ValidityDate, in the same split form as
                        // ENTRY_DATE.
                        xmlWriter.WriteStartElement("VALIDITY_DATE");
                        xmlWriter.WriteStartElement("DATE");
                        xmlWriter.WriteAttributeString("YEAR", statementLine.ValidityDate.ToString("yyyy"));
                        xmlWriter.WriteAttributeString("MONTH", statementLine.ValidityDate.ToString("MM"));
                        xmlWriter.WriteAttributeString("DAY", statementLine.ValidityDate.ToString("dd"));
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();

                        // Transaction amounts carry the line's own currency code and the same
                        // sign-prefix scheme as the balances.
                        xmlWriter.WriteStartElement("AMOUNT");
                        xmlWriter.WriteStartElement("VALUE");
                        xmlWriter.WriteAttributeString("PREFIX", (statementLine.Amount >= 0) ? "+" : "-");
                        xmlWriter.WriteAttributeString("CURRENCY", statementLine.CurrencyCode);
                        xmlWriter.WriteString(Math.Abs(statementLine.Amount).ToString("F", System.Globalization.CultureInfo.InvariantCulture));
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();

                        // The original amount and its currency are written for every line, with
                        // the same sign and formatting rules.
                        xmlWriter.WriteStartElement("ORIGINAL_AMOUNT");
                        xmlWriter.WriteStartElement("VALUE");
                        xmlWriter.WriteAttributeString("PREFIX", (statementLine.OriginalAmount >= 0) ? "+" : "-");
                        xmlWriter.WriteAttributeString("CURRENCY", statementLine.OriginalCurrencyCode);
                        xmlWriter.WriteString(Math.Abs(statementLine.OriginalAmount).ToString("F", System.Globalization.CultureInfo.InvariantCulture));
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement("PURPOSE");
                        // Each purpose line becomes its own TEXT element; an empty list leaves
                        // PURPOSE empty.
                        foreach (string purposeLine in statementLine.PurposeLines)
                        {
                            xmlWriter.WriteElementString("TEXT", purposeLine);
                        }
                        xmlWriter.WriteEndElement();

                        // The SEPA purpose is a single TEXT element inside SEPAPURPOSE.
                        xmlWriter.WriteStartElement("SEPAPURPOSE");
                        xmlWriter.WriteElementString("TEXT", statementLine.SepaPurpose);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteEndElement();
                    }

                    // These two calls close TRANSACTIONS and then the RESPONSE root, in that
                    // order.
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();

                    // Flushing and closing push all buffered output into the StringWriter before
                    // its text is read below.
                    xmlWriter.Flush();
                    xmlWriter.Close();
                }
                // The text is read after the XmlWriter's using block has ended, so the full
                // document is present.
                return stringWriter.ToString();
            }
        }
    }
}
