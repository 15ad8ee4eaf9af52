/*
 * Tests RalvoNexService by building its input DataTables by hand, reading back the XML it returns,
 * and calling its helpers directly. The answer builders, the customer and settlement exports and
 * the text and date helpers need no database. The print test writes into the Printing folder
 * beside the program. The database jobs are expected to fail, and the tests show how each one
 * reports that failure: in an answer file, through a return code, or as an exception.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RalvoNex.Custom_Objects;
using Xunit;

namespace RalvoNex.Tests
{
    public class RalvoNexServiceTests
    {
        /// <summary>
        /// xUnit creates the class again for each test, so each test has its own service. Building
        /// it must succeed without reaching the database, because the database test expects the
        /// later calls to fail instead.
        /// </summary>
        private readonly RalvoNexService service = new RalvoNexService("localhost", "", "", "CDN_Firma");

        /// <summary>
        /// Every column takes the default string type, so rows are filled with text; tests that
        /// need int or DateTime columns add them separately.
        /// </summary>
        private static DataTable createTable(params string[] columns)
        {
            DataTable table = new DataTable();
            foreach (string column in columns)
                table.Columns.Add(column);
            return table;
        }

        [Fact]
        public void ReturnXml_Response_AndErrorMessage_HoldWhatTheirCallersRead()
        {
            // This overload writes ok as 1 or 0 together with messageId and message, but no
            // documentId element; the overload that takes the document id first adds one.
            XElement answer = XDocument.Parse(RalvoNexService.getReturnXML(false, "brak", -3)).Root;
            Assert.Equal("return", answer.Name.LocalName);
            Assert.Equal("0", answer.Element("ok").Value);
            Assert.Equal("-3", answer.Element("messageId").Value);
            Assert.Equal("brak", answer.Element("message").Value);
            Assert.Null(answer.Element("documentId"));

            XElement documentAnswer = XDocument.Parse(RalvoNexService.getReturnXML(15, true, "ok")).Root;
            Assert.Equal("1", documentAnswer.Element("ok").Value);
            Assert.Equal("15", documentAnswer.Element("documentId").Value);

            // The arguments come back in order: ok, message, messageId, then document id and
            // document type id.
            AResponse response = RalvoNexService.getRespose(false, "błąd", -2, 7, 302);
            Assert.False(response.OK);
            Assert.Equal(-2, response.MessageId);
            Assert.Equal("błąd", response.Message);
            Assert.Equal(7, response.DocumentId);
            Assert.Equal(302, response.DocumentTypeId);

            XDocument error = XDocument.Parse(service.xmlErrorMsg("zły plik"));
            Assert.Equal("zły plik", error.Root.Element("Error").Element("ErrorMessage").Value);
        }

        [Fact]
        public void DataTableToCustomerXml_WritesNipLimitAttributesAndAccounts()
        {
            DataTable customers = createTable("CustomerId", "CustomerCode", "CustomerName1", "CustomerName2", "CustomerName3", "CustomerGroup",
                "CustomerNIP", "CustomerNIPPrefix", "Country", "City", "ZipCode", "Street", "PhoneNumber1", "PhoneNumber2", "GSM", "Fax", "Email",
                "IsArchive", "TransactionLocked", "PaymentFormName", "PaymentDate", "PriceTypeId", "Vat", "CreditLimitValue");
            // Worked case: NIP "5260001246 " with prefix "PL" is expected as "PL 5260001246", so
            // the number is trimmed and joined to the prefix with one space. The padded payment
            // form " przelew " comes out trimmed.
            customers.Rows.Add("1", "ALFA", "Alfa", "", "", "HURT", "5260001246 ", "PL", "Polska", "Kraków", "30-001", "Długa 1", "", "", "", "", "",
                "0", "0", " przelew ", "14", "2", "1", "1500");
            // A blank prefix leaves the NIP "123" as it is. DBNull in CreditLimitValue drops that
            // element entirely instead of writing it empty.
            customers.Rows.Add("2", "BETA", "Beta", "", "", "HURT", "123", " ", "Polska", "Kraków", "30-001", "Krótka 2", "", "", "", "", "",
                "0", "0", "gotówka", "0", "1", "1", DBNull.Value);

            // Only the first customer's Attributes and BankAccounts are checked below; the code
            // goes out as Code and the text value as Value.
            DataTable attributes = createTable("DeA_Kod", "DAt_WartoscTxt");
            attributes.Rows.Add("PLATNOSC", "TAK");

            DataTable accounts = createTable("BNa_Akronim", "BNa_Nazwa", "SPL_RachunekNr", "SPL_Opis", "SPL_IBAN", "SPL_Reszta");
            // SPL_SplId is added as an int after the string columns, so the last value of the row
            // (4) fills it, and it is written out as AccId.
            accounts.Columns.Add("SPL_SplId", typeof(int));
            accounts.Rows.Add("PKO", "PKO BP", "10 1020 0000", "główny", "PL10102000000", "1", 4);

            XElement[] xml = service.DataTableToCustomerXml(customers, attributes, accounts).Root.Elements("Customer").ToArray();

            Assert.Equal("PL 5260001246", xml[0].Element("CustomerNIP").Value);
            Assert.Equal("123", xml[1].Element("CustomerNIP").Value);
            Assert.Equal("przelew", xml[0].Element("PaymentFormName").Value);
            Assert.Equal("1500", xml[0].Element("CreditLimitValue").Value);
            Assert.Null(xml[1].Element("CreditLimitValue"));

            XElement attribute = xml[0].Element("Attributes").Element("Attribute");
            Assert.Equal("PLATNOSC", attribute.Element("Code").Value);
            Assert.Equal("TAK", attribute.Element("Value").Value);

            // Column mapping checked here: SPL_SplId to AccId, BNa_Akronim to BankCode,
            // SPL_RachunekNr to AccNo, SPL_IBAN to IBAN and SPL_Reszta to Default; the bank name
            // and account description are not checked.
            XElement account = xml[0].Element("BankAccounts").Element("BankAccount");
            Assert.Equal("4", account.Element("AccId").Value);
            Assert.Equal("PKO", account.Element("BankCode").Value);
            Assert.Equal("10 1020 0000", account.Element("AccNo").Value);
            Assert.Equal("PL10102000000", account.Element("IBAN").Value);
            Assert.Equal("1", account.Element("Default").Value);
        }

        [Fact]
        public void DataTableToSettlementsListXml_WritesDatesInTheServiceFormat()
        {
            DataTable settlements = createTable("CustomerPayerId", "CustomerPayerCode", "CustomerBuyerId", "CustomerBuyerCode", "DocumentNumber",
                "ValueDocument", "ValueNoSettled", "SettleType", "DaysAfterPaymentDate");
            // The three date columns are typed DateTime, so the service formats real dates rather
            // than copying strings.
            settlements.Columns.Add("DocumentDate", typeof(DateTime));
            settlements.Columns.Add("PaymentDate", typeof(DateTime));
            settlements.Columns.Add("PaymentDateExpected", typeof(DateTime));
            settlements.Rows.Add("1", "ALFA", "2", "BETA", "FA/1/2024", "100", "40", "1", "5",
                new DateTime(2024, 3, 5, 14, 30, 15, 123), new DateTime(2024, 3, 19), new DateTime(2024, 3, 20, 8, 0, 0));

            XElement settlement = service.dataTableToSettlementsListXml(settlements).Root.Element("Settlement");

            Assert.Equal("2024-03-05 14.30.15.123", settlement.Element("DocumentDate").Value);
            Assert.Equal("2024-03-19 00.00.00.000", settlement.Element("PaymentDate").Value);
            Assert.Equal("2024-03-20 08.00.00.000", settlement.Element("PaymentDateExpected").Value);
            Assert.Equal("FA/1/2024", settlement.Element("DocumentNumber").Value);
            Assert.Equal("40", settlement.Element("ValueNoSettled").Value);
        }

        [Fact]
        public void AddPrinting_QueuesThePrintData_WithRisingIds()
        {
            byte[] data = { 37, 80, 68, 70 };
            Printing printing = new Printing { ObjectId = 10, ObjectTypeId = 302, ModuleId = 135, FileName = "FA_10.pdf", PrintData = data };

            // The print queue numbers each job as the count of files already in the Printing
            // folder plus one, and stores it as id_FileName. Two saves in a row therefore differ
            // by one, as long as nothing else writes there between them.
            int firstId = service.AddPrinting(printing);
            int secondId = service.AddPrinting(printing);

            Assert.Equal(firstId + 1, secondId);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Printing", secondId + "_FA_10.pdf")));
        }

        [Fact]
        public void DatabaseJobs_WithNoDatabase_AnswerWithTheError()
        {
            // A fresh temporary folder keeps the output predictable: the answer is expected in
            // ArticlesQuantity_1.xml, next to the requested ArticlesQuantity.xml.
            string folder = Path.Combine(Path.GetTempPath(), "RalvoNexExport_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);

            service.generateArticleQuantityListXML(Path.Combine(folder, "ArticlesQuantity.xml"));

            XElement answer = XDocument.Load(Path.Combine(folder, "ArticlesQuantity_1.xml")).Root;
            // This job does not throw when the database cannot be reached; it writes the failure
            // as ok 0 with messageId -3.
            Assert.Equal("0", answer.Element("ok").Value);
            Assert.Equal("-3", answer.Element("messageId").Value);

            // getDocumentStatusByFileName reports the failure through its return value -2 and an
            // out message that carries the ODBC error text. invoiceExists instead lets the
            // OdbcException through.
            Assert.Equal(-2, service.getDocumentStatusByFileName("guid", out int status, out string errorMessage));
            Assert.Contains("Odbc", errorMessage);
            Assert.Throws<System.Data.Odbc.OdbcException>(() => service.invoiceExists(1));
        }

        /// <summary>
        /// Dashes and spaces are dropped and percent signs kept. Any other character, such as the
        /// letters in "PL526", empties the whole result rather than being skipped.
        /// </summary>
        [Theory]
        [InlineData("526-000 12", "52600012")]
        [InlineData("%526%", "%526%")]
        [InlineData("PL526", "")]
        public void GetOnlyNumbers_KeepsDigitsAndPercent_SkipsDashAndSpace_RejectsOtherCharacters(string text, string expected)
        {
            Assert.Equal(expected, service.getOnlyNumbers(text));
        }

        [Fact]
        public void GetNipString_PutsThePrefixBeforeTheNumberWhenGiven()
        {
            // The number is trimmed and the prefix placed before it with a space. A blank prefix
            // gives the number alone.
            Assert.Equal("DE 123456789", service.getNipString("123456789 ", "DE"));
            Assert.Equal("5260001246", service.getNipString("5260001246", " "));
        }

        [Fact]
        public void ConvertToXmlNoodName_ReplacesCharactersANodeNameCannotHold()
        {
            // The space and the colon each become an underscore. A leading digit is replaced
            // rather than prefixed, as "2KOLOR-2.1" gives "_KOLOR-2.1", and hyphens and dots stay.
            Assert.Equal("RODZAJ_PRODUKTU_", RalvoNexService.convertToXmlNoodName("RODZAJ PRODUKTU:"));
            Assert.Equal("WAGA", RalvoNexService.convertToXmlNoodName("WAGA"));
            Assert.Equal("_KOLOR-2.1", RalvoNexService.convertToXmlNoodName("2KOLOR-2.1"));
        }

        [Fact]
        public void DaysFromMilenium_CountsFrom2000_RejectsEarlierDates()
        {
            // The count is in whole days from 1 January 2000: the leap year 2000 gives 366 by 1
            // January 2001, and the extra 12 hours add nothing. Assert.Throws needs the exact
            // type, so earlier dates must throw a plain Exception.
            Assert.Equal(0, service.DaysFromMilenium(new DateTime(2000, 1, 1)));
            Assert.Equal(366, service.DaysFromMilenium(new DateTime(2001, 1, 1, 12, 0, 0)));
            Assert.Throws<Exception>(() => service.DaysFromMilenium(new DateTime(1999, 12, 31)));
        }
    }
}
