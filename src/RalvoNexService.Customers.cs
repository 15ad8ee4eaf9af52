/*
 * Turns customer rows from DataTables into XML documents and runs ODBC queries against tables in
 * the CDN schema for customers, contact persons, assistants, bank records, attachments and pro
 * forma invoices. Each query method builds its SQL as text, opens a new AdtOdbc2 with the class's
 * connection settings, and returns the result before the adapter is disposed.
 * DataTableToCustomerListXml calls getPersons for every row and getCustomerAssistant for every row
 * that has an assistant, so exporting n customers can open up to 2n extra connections.
 * getCustomerId and getCustomerList share one filter builder: addWhereAnd joins conditions,
 * getSqlString doubles quotes and getOnlyNumbers normalises tax numbers. getNipString formats the
 * tax number in both XML builders.
 */
using WelbelioDataTransfer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace RalvoNex
{
    public partial class RalvoNexService
    {
        /// <summary>
        /// Builds a Customers document with one Customer element per row of customerDT. The
        /// attribute and bank-account tables are not filtered per row, so every Customer element
        /// gets the same full lists from customerAttributeDT and customerAccountsDT. A DBNull
        /// column turns into an empty element, because DBNull.ToString() returns an empty string. A
        /// column name missing from customerDT makes the DataRow indexer throw an
        /// ArgumentException.
        /// </summary>
        public XDocument DataTableToCustomerXml(DataTable customerDT, DataTable customerAttributeDT, DataTable customerAccountsDT)
        {
            XDocument doc = new XDocument(new XDeclaration("1.0", "utf-8", null));

            XElement ElementCustomers = new XElement("Customers");

            doc.Add(ElementCustomers);

            foreach (DataRow dr in customerDT.Rows)
            {
                XElement ElementCustomer = new XElement("Customer");

                ElementCustomer.Add(new XElement("CustomerId", dr["CustomerId"].ToString()));
                ElementCustomer.Add(new XElement("CustomerCode", dr["CustomerCode"].ToString()));
                ElementCustomer.Add(new XElement("CustomerName1", dr["CustomerName1"].ToString()));
                ElementCustomer.Add(new XElement("CustomerName2", dr["CustomerName2"].ToString()));
                ElementCustomer.Add(new XElement("CustomerName3", dr["CustomerName3"].ToString()));
                ElementCustomer.Add(new XElement("CustomerGroup", dr["CustomerGroup"].ToString()));
                // Joins prefix and number, so NIP "123" with prefix "PL" gives "PL 123". With an
                // empty prefix the result is "123".
                ElementCustomer.Add(new XElement("CustomerNIP", getNipString(dr["CustomerNIP"].ToString(), dr["CustomerNIPPrefix"].ToString())));
                ElementCustomer.Add(new XElement("Country", dr["Country"].ToString()));
                ElementCustomer.Add(new XElement("City", dr["City"].ToString()));
                ElementCustomer.Add(new XElement("ZipCode", dr["ZipCode"].ToString()));
                ElementCustomer.Add(new XElement("Street", dr["Street"].ToString()));
                ElementCustomer.Add(new XElement("PhoneNumber1", dr["PhoneNumber1"].ToString()));
                ElementCustomer.Add(new XElement("PhoneNumber2", dr["PhoneNumber2"].ToString()));
                ElementCustomer.Add(new XElement("GSM", dr["GSM"].ToString()));
                ElementCustomer.Add(new XElement("Fax", dr["Fax"].ToString()));
                ElementCustomer.Add(new XElement("Email", dr["Email"].ToString()));
                ElementCustomer.Add(new XElement("IsArchive", dr["IsArchive"].ToString()));
                ElementCustomer.Add(new XElement("TransactionLocked", dr["TransactionLocked"].ToString()));
                // Trimmed because the value can come from a SQL CASE with fixed labels or from
                // padded text columns, and trailing spaces would end up in the XML.
                ElementCustomer.Add(new XElement("PaymentFormName", dr["PaymentFormName"].ToString().Trim()));
                ElementCustomer.Add(new XElement("PaymentDate", dr["PaymentDate"].ToString()));
                ElementCustomer.Add(new XElement("PriceTypeId", dr["PriceTypeId"].ToString()));
                ElementCustomer.Add(new XElement("Vat", dr["Vat"].ToString()));

                // The element is left out entirely when the limit is NULL, so a missing
                // CreditLimitValue means no limit value was read. An empty element here would mean
                // something else.
                if (dr["CreditLimitValue"] != DBNull.Value)
                {
                    ElementCustomer.Add(new XElement("CreditLimitValue", dr["CreditLimitValue"].ToString()));
                }

                // Attribute columns are read by position: column 0 is the code and column 1 the
                // value. Field<string> throws an InvalidCastException if either column holds
                // something other than text.
                ElementCustomer.Add(new XElement("Attributes", customerAttributeDT.AsEnumerable().Select(row =>
                                   new XElement("Attribute",
                                               new XElement("Code", row.Field<string>(0)),
                                               new XElement("Value", row.Field<string>(1))))));

                // Field<int> on SPL_SplId throws if that column is DBNull. IBAN and Default go
                // through the indexer and ToString, so a NULL in those becomes an empty element.
                ElementCustomer.Add(new XElement("BankAccounts", customerAccountsDT.AsEnumerable().Select(row =>
                                    new XElement("BankAccount",
                                                new XElement("AccId",  row.Field<int>("SPL_SplId")),
                                                new XElement("BankCode", row.Field<string>("BNa_Akronim")),
                                                new XElement("BankName", row.Field<string>("BNa_Nazwa")),
                                                new XElement("AccNo", row.Field<string>("SPL_RachunekNr")),
                                                new XElement("AccDescription", row.Field<string>("SPL_Opis")),
                                                new XElement("IBAN", row["SPL_IBAN"].ToString()),
                                                new XElement("Default", row["SPL_Reszta"].ToString())
                                                ))));
                
                ElementCustomers.Add(ElementCustomer);
            }

            return doc;
        }

        /// <summary>
        /// Builds the richer customer list document. For each row it adds contact persons, an
        /// optional assistant, credit limits and a group id, querying the database per row. Every
        /// column named here has to exist in dT, or the indexer throws.
        /// </summary>
        public XDocument DataTableToCustomerListXml(DataTable dT)
        {
            XDocument doc = new XDocument(new XDeclaration("1.0", "utf-8", null));

            XElement ElementCustomers = new XElement("Customers");

            doc.Add(ElementCustomers);

            foreach (DataRow dr in dT.Rows)
            {
                XElement ElementCustomer = new XElement("Customer");

                ElementCustomer.Add(new XElement("CustomerId", dr["CustomerId"].ToString()));
                ElementCustomer.Add(new XElement("CustomerCode", dr["CustomerCode"].ToString()));
                ElementCustomer.Add(new XElement("CustomerName1", dr["CustomerName1"].ToString()));
                ElementCustomer.Add(new XElement("CustomerName2", dr["CustomerName2"].ToString()));
                ElementCustomer.Add(new XElement("CustomerName3", dr["CustomerName3"].ToString()));
                ElementCustomer.Add(new XElement("LastUpdate", dr["LastUpdate"].ToString()));
                ElementCustomer.Add(new XElement("CustomerNIPPrefix", dr["CustomerNIPPrefix"].ToString()));
                // CustomerNIPPrefix is written on its own above and is also prepended to
                // CustomerNIP through getNipString.
                ElementCustomer.Add(new XElement("CustomerNIP", getNipString(dr["CustomerNIP"].ToString(), dr["CustomerNIPPrefix"].ToString())));
                ElementCustomer.Add(new XElement("Street", dr["Street"].ToString()));
                ElementCustomer.Add(new XElement("City", dr["City"].ToString()));
                ElementCustomer.Add(new XElement("ZipCode", dr["ZipCode"].ToString()));
                ElementCustomer.Add(new XElement("Country", dr["Country"].ToString()));
                ElementCustomer.Add(new XElement("CountryISO", dr["CountryISO"].ToString()));
                ElementCustomer.Add(new XElement("PhoneNumber1", dr["PhoneNumber1"].ToString()));
                ElementCustomer.Add(new XElement("PhoneNumber2", dr["PhoneNumber2"].ToString()));
                ElementCustomer.Add(new XElement("GSM", dr["GSM"].ToString()));
                ElementCustomer.Add(new XElement("Fax", dr["Fax"].ToString()));
                ElementCustomer.Add(new XElement("Email", dr["Email"].ToString()));
                ElementCustomer.Add(new XElement("IsArchive", dr["IsArchive"].ToString()));
                ElementCustomer.Add(new XElement("TransactionLocked", dr["TransactionLocked"].ToString()));
                ElementCustomer.Add(new XElement("PaymentFormName", dr["PaymentFormName"].ToString().Trim()));
                ElementCustomer.Add(new XElement("PaymentDate", dr["PaymentDate"].ToString()));
                ElementCustomer.Add(new XElement("PaymentFormId", dr["PaymentFormId"].ToString()));
                ElementCustomer.Add(new XElement("PriceTypeId", dr["PriceTypeId"].ToString()));
                ElementCustomer.Add(new XElement("PriceTypeName", dr["PriceTypeName"].ToString().Trim()));
                // PriceDefaultName is filled from the PriceTypeName column too, so both elements
                // carry the same text.
                ElementCustomer.Add(new XElement("PriceDefaultName", dr["PriceTypeName"].ToString().Trim()));
                ElementCustomer.Add(new XElement("PriceTypeCurrencyCodeISO", dr["PriceTypeCurrencyCodeISO"].ToString()));
                ElementCustomer.Add(new XElement("Vat", dr["Vat"].ToString()));
                ElementCustomer.Add(new XElement("LoyaltyCardNumber", dr["LoyaltyCardNumber"].ToString()));

                // The credit limit elements are written only when CreditLimitValue is not NULL. In
                // each value a dot becomes a comma, so "1500.50" is written as "1500,50".
                if (dr["CreditLimitValue"] != DBNull.Value)
                {
                    ElementCustomer.Add(new XElement("CreditLimitValue", dr["CreditLimitValue"].ToString().Replace(".",",")));
                    ElementCustomer.Add(new XElement("CreditLimitValueAfterPaymentTerm", dr["CreditLimitValueAfterPaymentTerm"].ToString().Replace(".", ",")));
                    ElementCustomer.Add(new XElement("CreditLimitCurrency", dr["CreditLimitCurrency"].ToString()));

                    // Holds a single CreditLimit entry whose Id is the customer id. It has a fixed
                    // DateFrom and an empty DateTo, and its amounts are the same comma-converted
                    // values written above.
                    XElement creditLimit = new XElement("CreditLimits");
                    ElementCustomer.Add(creditLimit);
                    creditLimit.Add(new XElement("CreditLimit",
                                                 new XElement("Id", dr["CustomerId"].ToString()),
                                                 new XElement("DateFrom", "1753-01-01 00.00.00.000"),
                                                  new XElement("DateTo", ""),
                                                 new XElement("Amount", dr["CreditLimitValue"].ToString().Replace(".", ",")),
                                                 new XElement("AmountAfterPaymentTerm", dr["CreditLimitValueAfterPaymentTerm"].ToString().Replace(".", ","))
                                                ));
                }

                // Runs one query per customer. Field<int> throws if CustomerId is DBNull or not an
                // int column. A null or empty result adds no Persons element.
                DataTable persons = getPersons(dr.Field<int>("CustomerId"));
                if (persons != null && persons.Rows.Count > 0)
                {
                    XElement listPersons = new XElement("Persons");
                    ElementCustomer.Add(listPersons);

                    foreach (DataRow person in persons.Rows)
                    {
                        listPersons.Add(new XElement("Person",
                                       new XElement("Id", person["Id"].ToString()),
                                       new XElement("Name", person["Name"].ToString()),
                                       new XElement("Title", person["Title"].ToString()),
                                       new XElement("Phone1", person["Phone1"].ToString()),
                                       new XElement("Phone2", person["Phone2"].ToString()),
                                       new XElement("Mail", person["Mail"].ToString()),
                                       new XElement("IsDefault", person["IsDefault"].ToString()),
                                       new XElement("IsActive", person["IsActive"].ToString()))
                                       );
                    }
                }

                // The assistant is looked up only when IdOpiekuna is set. Its type is read as a
                // nullable short and widened to int? for getCustomerAssistant, which returns null
                // for types other than 3 and 8.
                if (dr.Field<int?>("IdOpiekuna") != null)
                {
                    int customerAssistantId = dr.Field<int>("IdOpiekuna");
                    int? customerAssistantType = dr.Field<short?>("TypOpiekuna");
                    DataTable ca = getCustomerAssistant(customerAssistantId, customerAssistantType);

                    if (ca != null && ca.Rows.Count > 0)
                    {
                        XElement ElementCustomerAssistant = new XElement("CustomerAssistant");
                        ElementCustomer.Add(ElementCustomerAssistant);
                        // Only the first returned row is used, even if the lookup returned more
                        // than one.
                        ElementCustomerAssistant.Add(new XElement("Id", ca.Rows[0]["OpeId"].ToString()),
                                                     new XElement("Employee", ca.Rows[0]["OpeAkronim"].ToString()),
                                                     new XElement("Name", ca.Rows[0]["OpeName"].ToString()),
                                                     new XElement("LastName", ca.Rows[0]["OpeLastName"].ToString()),
                                                     new XElement("Email", ca.Rows[0]["OpeEmail"].ToString()),
                                                     new XElement("MobilePhone", ca.Rows[0]["OpeMobilePhone"].ToString()),
                                                     new XElement("Phone", ca.Rows[0]["OpePhone"].ToString()));
                    }
                }
                // When IdGrupy parses, the id is negated, so "5" is written as -5. When it does
                // not parse (for example DBNull gives ""), TryParse leaves 0 and GroupId is
                // written as 0.
                int groupId = 0;
                if (Int32.TryParse(dr["IdGrupy"].ToString(), out groupId))
                {
                    groupId = -groupId;
                }

                ElementCustomer.Add(new XElement("CustomerGroupsIds",
                                 new XElement("GroupId", groupId)
                                ));

                ElementCustomers.Add(ElementCustomer);
            }

            return doc;
        }
        /// <summary>
        /// Returns the contact persons whose KnO_KntId equals customerId, with columns aliased to
        /// the names DataTableToCustomerListXml reads.
        /// </summary>
        public DataTable getPersons(int customerId)
        {
            string sql = $@"
                SELECT 
                	   [KnO_KnOId] AS 'Id'
                      ,[KnO_Tytul] AS 'Title' 
                      ,[KnO_Nazwisko] AS 'Name'
                      ,[KnO_Telefon] AS 'Phone1'
                      ,[KnO_TelefonSms] AS 'Phone2' 
                      ,[KnO_Email] AS 'Mail' 
                      ,[KnO_Domyslny] AS 'IsDefault' 
                      ,[KnO_Nieaktywny] AS 'IsActive'
                FROM 
                	[CDN].[KntOsoby]
                WHERE
                	[KnO_KntId] = {customerId} ";

            // The using block disposes the adapter after getDataTable returns, so every call opens
            // and closes its own connection.
            using (AdtOdbc2 adt = new AdtOdbc2())
            {
                adt.connect(ServerName, UserID, Password, Database, TrustedConnection);
                return adt.getDataTable(sql);
            }
        }

        /// <summary>
        /// Chooses the source table by assistant type. Type 3 reads CDN.PracEtaty from Database,
        /// type 8 reads CDN.Operatorzy from DatabaseConfiguration, and any other value, null
        /// included, returns null without querying.
        /// </summary>
        public DataTable getCustomerAssistant(int customerAssistantId, int? customerAssistantType)
        {
            string sql = string.Empty;

            if (customerAssistantType == 3)
            {
                // OpeName joins the two first-name columns with a space and trims the result, so
                // "A" and an empty second name give "A" with no trailing space.
                sql = $@"
                    SELECT
                        PRE_PreId AS OpeId
                    	,PRE_Kod AS OpeAkronim
                    	,LTRIM(RTRIM(RTRIM(PRE_Imie1) + ' ' + PRE_Imie2)) AS OpeName
                        ,PRE_Nazwisko AS OpeLastName
                    	,PRE_HDKEmail AS OpeEmail
                    	,PRE_HDKTelefon1 AS OpePhone
                    	,PRE_TelefonSms AS OpeMobilePhone
                    FROM 
                    	CDN.PracEtaty WITH(NOLOCK)
                    WHERE 
                    	PRE_PreId = {customerAssistantId}";

                using (AdtOdbc2 adt = new AdtOdbc2())
                {
                    adt.connect(ServerName, UserID, Password, Database, TrustedConnection);

                    return adt.getDataTable(sql);
                }
            }
            else if (customerAssistantType == 8)
            {
                // The id is negated here, so operator 12 comes back as OpeId -12, which keeps it
                // apart from the positive ids that type 3 returns.
                sql = $@"	
                    SELECT 
                        Ope_OpeID * (-1) AS OpeId --w xSale nie są rozróżniane typ id obcego
	                    ,Ope_Kod AS OpeAkronim
                        ,Ope_Kod AS OpeName
	                    ,Ope_Nazwisko AS OpeLastName
	                    ,Ope_Email AS OpeEmail
	                    ,Ope_Telefon AS OpePhone
	                    ,Ope_NumerSMS AS OpeMobilePhone
	                FROM 
	                	CDN.Operatorzy WITH(NOLOCK)
	                WHERE 
	                	Ope_OpeID = {customerAssistantId}";

                using (AdtOdbc2 adt = new AdtOdbc2())
                {
                    // Unlike the other queries in this file, this one connects to
                    // DatabaseConfiguration rather than Database.
                    adt.connect(ServerName, UserID, Password, DatabaseConfiguration, TrustedConnection);

                    return adt.getDataTable(sql);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Looks up the CDN.BnkZdarzenia row for the invoice, restricted to BZd_DokumentTyp 1.
        /// BZd_BZdID is selected first, ahead of the remaining columns, and getIntNullable turns
        /// the result into an int?.
        /// </summary>
        public int? getPaymentEstimateIdByInvoiceId(int invoiceId)
        {
            string sql = $@"	
                SELECT 
                	BZd_BZdID, *
                FROM
                	CDN.BnkZdarzenia WITH(NOLOCK) 
                WHERE 
                	BZd_DokumentTyp = 1 
                	AND BZd_DokumentID = {invoiceId}";

            using (AdtOdbc2 adt = new AdtOdbc2())
            {
                adt.connect(ServerName, UserID, Password, Database, TrustedConnection);

                return adt.getIntNullable(sql);
            }
        }

        /// <summary>
        /// Finds the CDN.BnkZapisy records whose description marks them as imported for this sales
        /// order, and returns their BZp_BZpID values.
        /// </summary>
        public List<int> getCashBankRecordIdsImportedFromXSaleBySalesOrderId(int salesOrderId)
        {
            List<int> cashRegisterOperationIds = new List<int>();

            // In LIKE, "_" matches exactly one character and "%" matches any run. For order 42 the
            // pattern is '42 kb_%.xml%', which matches "42 kbX....xml" followed by anything.
            string sql = $@"	
                SELECT 
                	BZp_BZpID
                FROM 
                	CDN.BnkZapisy
                WHERE 
                	BZp_Opis LIKE '{salesOrderId.ToString()} kb_%.xml%'";

            using (AdtOdbc2 adt = new AdtOdbc2())
            {
                adt.connect(ServerName, UserID, Password, Database, TrustedConnection);

                DataTable cashBankRecords = adt.getDataTable(sql);

                // Returns null, not an empty list, when nothing matches, so callers have to check
                // for null. Field<int> throws if any BZp_BZpID is NULL.
                if (cashBankRecords != null && cashBankRecords.Rows.Count > 0)
                {
                    foreach (DataRow row in cashBankRecords.Rows)
                    {
                        cashRegisterOperationIds.Add(row.Field<int>("BZp_BZpID"));
                    }

                    return cashRegisterOperationIds;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the id of the first customer matching every filter that was given. With no
        /// usable filter the query has no WHERE clause, and TOP 1 returns any single customer.
        /// </summary>
        public int? getCustomerId(string nip, string code, int? id)
        {
            StringBuilder sqlText = new StringBuilder();
            StringBuilder where = new StringBuilder();

            // The code goes through LIKE, so "%" or "_" in the input act as wildcards. Quotes are
            // doubled first.
            if (!string.IsNullOrWhiteSpace(code))
            {
                addWhereAnd(where, $" Knt_Kod like '{getSqlString(code)}' ");
            }

            if (id.HasValue)
            {
                addWhereAnd(where, $" Knt_KntId = {id} ");
            }

            // Only a normalised tax number is used, matched anywhere in knt_nip. "123-456 78"
            // becomes '%12345678%'. Input with a letter, such as "PL123", normalises to empty, and
            // the filter is dropped.
            if (!string.IsNullOrWhiteSpace(nip))
            {
                string nipNumber = getOnlyNumbers(nip);

                if (!string.IsNullOrWhiteSpace(nipNumber))
                {
                    addWhereAnd(where, $" knt_nip like '%{nipNumber}%' ");
                }
            }

            sqlText.Append("SELECT TOP 1 Knt_KntId as [CustomerId]");
            sqlText.AppendFormat("FROM CDN.Kontrahenci with (nolock) {0}", where);

            using (AdtOdbc2 adt = new AdtOdbc2())
            {
                adt.connect(ServerName, UserID, Password, Database, TrustedConnection);

                return adt.getIntNullable(sqlText.ToString());
            }
        }

        /// <summary>
        /// Uses the same filters as getCustomerId plus an optional email, and returns every match
        /// with columns aliased to the names DataTableToCustomerXml reads.
        /// </summary>
        public DataTable getCustomerList(string nip, string code, int? id, string email = null)
        {
            StringBuilder sqlText = new StringBuilder();
            StringBuilder where = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(code))
            {
                addWhereAnd(where, $" Knt_Kod like '{getSqlString(code)}' ");
            }

            if (id.HasValue)
            {
                addWhereAnd(where, $" Knt_KntId = {id} ");
            }

            if (!string.IsNullOrWhiteSpace(nip))
            {
                string nipNumber = getOnlyNumbers(nip);

                if (!string.IsNullOrWhiteSpace(nipNumber))
                {
                    addWhereAnd(where, $" knt_nip like '%{nipNumber}%' ");
                }
            }

            // This check uses IsNullOrEmpty rather than IsNullOrWhiteSpace, so an email of only
            // spaces still adds a filter.
            if (!string.IsNullOrEmpty(email))
            {
                addWhereAnd(where, $" Knt_Email LIKE '{getSqlString(email)}' ");
            }

            sqlText.Append("SELECT	Knt_KntId as [CustomerId], Knt_Ceny as [PriceTypeId], Knt_Kod as [CustomerCode], Knt_PodatekVat as [Vat], Knt_LimitKredytu as [CreditLimitValue], Knt_Grupa as [CustomerGroup], ");
            sqlText.Append("Knt_TS_Mod as [LastUpdate], Knt_Nazwa1 as [CustomerName1], Knt_Nazwa2 as [CustomerName2], Knt_Nazwa3 as [CustomerName3], ");
            // isnull turns a NULL NIP or prefix into '', so the later ToString and Trim in
            // getNipString get a plain empty string.
            sqlText.Append("isnull(Knt_Nip,'') as [CustomerNIP], isnull(Knt_NipKraj,'') as [CustomerNIPPrefix], Knt_BlokadaDok as [TransactionLocked], Knt_Kraj as [Country], Knt_Miasto as [City], Knt_KodPocztowy as [ZipCode], ");
            // Street is built as street, space, house number and "/unit" only when the unit is
            // non-blank after trimming. For example, "Main", "5", "2" gives "Main 5/2", and
            // "Main", "5", "" gives "Main 5".
            sqlText.Append("Knt_Ulica + ' ' + Knt_NrDomu + (case WHEN len(RTRIM(ltrim(Knt_NrLokalu))) > 0 THEN '/' + Knt_NrLokalu else '' END)as [Street], ");
            sqlText.Append("Knt_Fax as [Fax], Knt_Telefon1 as [PhoneNumber1], Knt_Telefon2 as [PhoneNumber2], Knt_TelefonSms as [GSM], Knt_Email as [Email], Knt_Nieaktywny as [IsArchive], ");
            // Knt_FplID values 1 to 4 map to fixed labels, and any other value maps to the
            // fallback label.
            sqlText.Append("(case Knt_FplID WHEN 1 THEN 'gotówka' WHEN 2 THEN 'czek' WHEN 3 THEN 'przelew' WHEN 4 THEN 'kredyt' else 'inne' END)as [PaymentFormName], Knt_TerminPlat as [PaymentDate]");
            sqlText.AppendFormat("FROM CDN.Kontrahenci with (nolock) {0}", where);

            using (AdtOdbc2 adt = new AdtOdbc2())
            {
                adt.connect(ServerName, UserID, Password, Database, TrustedConnection);

                return adt.getDataTable(sqlText.ToString());
            }
        }

        /// <summary>
        /// Puts the prefix and a single space in front of the trimmed number only when the prefix
        /// is not blank. The prefix itself is not trimmed when appended, so " PL" gives " PL 123".
        /// </summary>
        public string getNipString(string nip, string prefix)
        {
            StringBuilder sb = new StringBuilder();

            // prefix.Trim() throws on null, so this method needs a non-null prefix. Both XML
            // builders pass ToString() results, which are never null.
            if (!string.IsNullOrWhiteSpace(prefix.Trim()))
            {
                sb.Append(prefix);
                sb.Append(" ");
            }

            sb.Append(nip.Trim());

            return sb.ToString();
        }

        /// <summary>
        /// The first call prefixes " WHERE " and later calls prefix " AND ". Two calls give " WHERE
        /// a AND b" (with the conditions' own spaces), so the caller appends the builder right
        /// after FROM.
        /// </summary>
        private void addWhereAnd(StringBuilder where, string text)
        {
            if (where.Length == 0)
            {
                where.Append(" WHERE ");
            }
            else
            {
                where.Append(" AND ");
            }

            where.Append(text);
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside a SQL string literal: "a'b" becomes
        /// "a''b". Null or whitespace input comes back unchanged.
        /// </summary>
        private string getSqlString(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
                return text.Replace("'", "''");
            return text;
        }

        /// <summary>
        /// Keeps digits and "%", skips "-" and spaces, and gives up on anything else. "12-34 5"
        /// becomes "12345", while "12A" returns "". Null or whitespace returns "".
        /// </summary>
        public string getOnlyNumbers(string text)
        {
            StringBuilder result = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(text))
            {
                foreach (char c in text)
                {
                    // "%" is kept so a caller can pass a LIKE wildcard through with the number.
                    if (c == '%')
                    {
                        result.Append('%');
                    }
                    else if (char.IsNumber(c))
                    {
                        // char.IsNumber accepts any Unicode numeric character, and GetNumericValue
                        // converts it to its value. An Arabic-Indic three becomes "3", and "½"
                        // gives 0.5, which Convert.ToInt32 rounds to even, giving "0".
                        result.Append(Convert.ToInt32(Char.GetNumericValue(c)));
                    }
                    else if (c == '-' || c == ' ')
                    {
                        continue;
                    }
                    else
                    {
                        // A single disallowed character discards the whole input, including digits
                        // already collected.
                        return string.Empty;
                    }
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Returns the binary-data id and file name of each file linked to the given document,
        /// joining DokNagPliki to DaneBinarne on DnP_DnPID = DAB_TwAID.
        /// </summary>
        public DataTable getAttachIDFromFPF(int? documentID)
        {
            StringBuilder sqlText = new StringBuilder();

            sqlText.Append("Select DAB_DABID, DAB_NazwaPliku ");
            sqlText.Append("from cdn.DokNagPliki with(nolock) join cdn.DaneBinarne with(nolock) ");
            sqlText.Append("on DnP_DnPID=DAB_TwAID ");
            sqlText.AppendFormat("where DnP_DoNID = {0}", documentID);

            using (AdtOdbc2 adt = new AdtOdbc2())
            {
                adt.connect(ServerName, UserID, Password, Database, TrustedConnection);
                return adt.getDataTable(sqlText.ToString());
            }

        }

        /// <summary>
        /// Lists documents of type 320 in a date range. FA is the summed quantity of the elements
        /// of related documents found through TraNagRelacje, and FPF is the summed quantity of the
        /// document's own elements. condition picks how FA compares with FPF.
        /// </summary>
        public DataTable GetProFormaInvoices(DateTime from, DateTime to, int status, int condition)
        {
            StringBuilder sqlText = new StringBuilder();

            sqlText.Append("select TrN_TrNID, TrN_NumerPelny, TrN_Bufor, Trn_DataDok, Trn_RazemNetto, knt_nazwa1, Knt_Kod, sum(TrE_Ilosc) as FA, ");
            sqlText.Append("(select fpf from (select TrE_TrNId, sum(TrE_Ilosc) as fpf from cdn.TraElem as b with(nolock) group by TrE_TrNId) as b where b.TrE_TrNId=TrN_TrNID) as FPF ");
            sqlText.Append("from cdn.TraNag with(nolock) left join cdn.TraNagRelacje with(nolock) on TrN_TrNID=TrR_TrNId ");
            sqlText.Append("left join cdn.TraElem with(nolock) on TrR_FaId=TrE_TrNId ");
            sqlText.Append("join cdn.Kontrahenci with(nolock) on Knt_KntId=TrN_PodID ");
            sqlText.Append("WHERE TrN_TypDokumentu = 320 ");
            // Status 2 selects both TrN_Bufor values 0 and 1. Any other status is inserted as the
            // single allowed value.
            if (status == 2)
                sqlText.Append("and TrN_Bufor in (0,1) and ");
            else
                sqlText.AppendFormat("and TrN_Bufor in ({0}) and ", status);
            // Both dates are cut to yyyy-MM-dd and cast to date, and BETWEEN includes both ends,
            // so from = to selects a single day.
            sqlText.AppendFormat("trn_datadok between cast('{0:yyyy-MM-dd}' as date) and cast('{1:yyyy-MM-dd}' as date) ", from, to);
            sqlText.Append("group by TrN_TrNID, TrN_NumerPelny, TrN_Bufor, Trn_DataDok, Trn_RazemNetto, knt_nazwa1, Knt_Kod ");
            // Case 0 keeps documents whose related quantity equals their own, for example 10 of
            // 10. Case 1 keeps those below it, for example 4 of 10. Case 2 keeps those with no
            // related elements, where the left joins make the sum NULL. Any other value adds no
            // HAVING and returns all groups.
            switch(condition)
            {
                case 0:
                    sqlText.Append("having sum(TrE_Ilosc) = (select fpf from (select TrE_TrNId, sum(TrE_Ilosc) as fpf from cdn.TraElem as b with(nolock) group by TrE_TrNId) as b where b.TrE_TrNId=TrN_TrNID)");
                    break;
                case 1:
                    sqlText.Append("having sum(TrE_Ilosc) < (select fpf from (select TrE_TrNId, sum(TrE_Ilosc) as fpf from cdn.TraElem as b with(nolock) group by TrE_TrNId) as b where b.TrE_TrNId=TrN_TrNID)");
                    break;
                case 2:
                    sqlText.Append("having sum(TrE_Ilosc) is null");
                    break;
            }
            using (AdtOdbc2 adt = new AdtOdbc2())
            {
                adt.connect(ServerName, UserID, Password, Database, TrustedConnection);
                return adt.getDataTable(sqlText.ToString());
            }
        }
    }
}
