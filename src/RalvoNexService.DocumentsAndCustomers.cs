/*
 * Reads and writes records of a CDN-schema SQL Server database over ODBC. It adds a warehouse when
 * its symbol is not yet present, looks up workstation and operator ids, and fetches document
 * headers, document attributes, sales order lines, article replacements and customers. It also
 * exports customers into one or more XML files. Each method opens its own AdtOdbc2 connection with
 * the service's server, credentials and the "{SQL Server}" driver, runs SQL text it builds itself,
 * and returns the resulting DataTable or its first cell. The two id lookups connect to
 * DatabaseConfiguration, while the other methods use Database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using WelbelioDataTransfer;
using Logger;
using System.Xml.Linq;
using System.IO;
using WelbelioWorkflow;
using System.Reflection;

namespace RalvoNex
{
    public partial class RalvoNexService
    {
        /// <summary>
        /// Dodaj magazyn
        /// </summary>
        /// <param name="operatorId">Id operatora</param>
        /// <param name="stanowiskoId">ID stanowiska komputerowego</param>
        /// <param name="typeId">Typ magazynu</param>
        /// <param name="code">Kod magazynu</param>
        /// <param name="name">Nazwa magazynu</param>
        /// <param name="description">Opis magazynu</param>
        /// <returns>id</returns>
        public int? AddWarehouse(int operatorId, int stanowiskoId, int? typeId, string code, string name, string description)
        {
            // The batch looks up a warehouse by symbol first. If one exists, its id is returned
            // and nothing is updated; otherwise a row is inserted and SCOPE_IDENTITY returns the
            // new id. operatorId and stanowiskoId are written straight into the text through
            // format slots {0} and {1}, filling both the creation and modification columns. Every
            // '?' is a positional ODBC parameter instead.
            var sqlCommand = new StringBuilder();
            sqlCommand.AppendFormat(
            @"

DECLARE @OLD INT = (SELECT TOP 1 [Mag_MagId] FROM [CDN].[Magazyny] WITH(NOLOCK) WHERE [Mag_Symbol] = ?)

IF (@OLD IS NULL)
BEGIN
    INSERT INTO [CDN].[Magazyny]
               ([Mag_GIDNumer]
               ,[Mag_MagazynZwrotnyXL]
               ,[Mag_Typ]
               ,[Mag_Symbol]
               ,[Mag_Nazwa]
               ,[Mag_Opis]
               ,[Mag_Rejestr]
               ,[Mag_NieAktywny]
               ,[Mag_MagIdXL]
               ,[Mag_Unijny]
               ,[Mag_UEKraj]
               ,[Mag_KodTransakcji]
               ,[Mag_OpeZalId]
               ,[Mag_StaZalId]
               ,[Mag_TS_Zal]
               ,[Mag_OpeModId]
               ,[Mag_StaModId]
               ,[Mag_TS_Mod]
               ,[Mag_TwCNumer]
               ,[Mag_Konto])
         VALUES
               (null
               ,null
               ,?
               ,?
               ,?
               ,?
               ,? 
               ,0
               ,null
               ,0
               ,''
               ,''
               ,{0}
               ,{1}
               ,CURRENT_TIMESTAMP
               ,{0}
               ,{1}
               ,CURRENT_TIMESTAMP
               ,0
               ,null)  

    SELECT CAST( SCOPE_IDENTITY() AS INT )
END
ELSE
BEGIN
   SELECT @OLD
END
",
            operatorId,
            stanowiskoId);

            // The order of this list must match the order of the '?' markers, because ODBC binds
            // them by position, not by name. The symbol appears twice: once for the existence
            // check and once for the insert. A null typeId becomes 1. The register takes at most
            // the first five characters of the code, so "MAGAZYN1" gives "MAGAZ". A null code
            // throws at code.Length.
            List<OdbcParameter> parameters = new List<OdbcParameter>()
            {
                new OdbcParameter("@Mag_SymbolOLD", code),
                new OdbcParameter("@Mag_Typ", typeId.HasValue ? typeId.Value : 1),
                new OdbcParameter("@Mag_Symbol", code),
                new OdbcParameter("@Mag_Nazwa", name),
                new OdbcParameter("@Mag_Opis", description),
                new OdbcParameter("@Mag_Rejestr", code.Length > 5 ? code.Substring(0, 5) : code)
            };

            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");
                DataTable result = odbc.getDataTable(sqlCommand.ToString(), parameters);
                if (result != null && result.Rows.Count > 0)
                {
                    // Both branches of the batch yield a single int column, so column 0 holds
                    // either the existing id or the newly inserted one.
                    return result.Rows[0].Field<int?>(0);
                }
                return null;
            }
        }

        /// <summary>
        /// Pobiera id stanowiska komputerowego po nazwie maszyny.
        /// </summary>
        /// <param name="machineName">nazwa maszyny</param>
        /// <returns>id stanowiska komputerowego</returns>
        public int? GetStanowiskoId(string machineName)
        {
            var sbSelect = new StringBuilder();
            // A null machine name becomes an empty string. Single quotes are doubled so the name
            // stays inside the SQL literal. Only the first matching workstation id is returned, or
            // null if there is none.
            sbSelect.AppendFormat("SELECT TOP 1 [Sta_StaID] FROM [CDN].[StanowiskaKomp] WITH(NOLOCK) WHERE Sta_Nazwa = '{0}'", (machineName ?? "").Replace("'", "''"));
            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.DatabaseConfiguration, this.TrustedConnection, "{SQL Server}");
                DataTable result = odbc.getDataTable(sbSelect.ToString());
                if (result != null && result.Rows.Count > 0)
                {
                    return result.Rows[0].Field<int?>("Sta_StaID");
                }
                return null;
            }
        }

        /// <summary>
        /// Zwraca id operatora po jego kodzie.
        /// </summary>
        /// <param name="code">kod operatora</param>
        /// <returns>id operatora</returns>
        public int? GetOperatorIdByCode(string code)
        {
            var sbSql = new StringBuilder();
            // Unlike GetStanowiskoId, the code is not null-checked, so a null code throws a
            // NullReferenceException at Replace.
            sbSql.AppendFormat(
            "SELECT TOP 1 [Ope_OpeID] FROM CDN.Operatorzy WITH(NOLOCK) WHERE Ope_Kod = '{0}'",
            code.Replace("'", "''"));

            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.DatabaseConfiguration, this.TrustedConnection, "{SQL Server}");
                DataTable result = odbc.getDataTable(sbSql.ToString());
                if (result != null && result.Rows.Count > 0)
                {
                    return result.Rows[0].Field<int?>("Ope_OpeID");
                }
                return null;
            }
        }

        /// <summary>
        /// Zwraca dokument.
        /// </summary>
        /// <param name="documentId">id dokumentu</param>
        /// <returns>dokument</returns>
        public DataTable GetDocument(int documentId)
        {
            // The inner JOIN to Kontrahenci means a document whose TrN_PodID matches no customer
            // yields an empty table rather than a header without a customer code. documentId is
            // formatted directly into the query as an integer.
            string sql = string.Format(@"SELECT 
TN.TrN_TrnId as DocumentId,
TN.TrN_TypDokumentu as DocumentTypeId,
TN.TrN_NumerPelny as DocumentNumber,
TN.TrN_DataDok as DateCreated,
TN.TrN_DataOpe as DateOperation,
TN.TrN_DataWys as DateIssue,
TN.TrN_RazemNetto as NetValue,
TN.TrN_RazemBrutto as GrossValue,
TN.TrN_PodID as CustomerId,
KP.Knt_Kod as CustomerCode

FROM 
CDN.TraNag TN WITH(NOLOCK)
JOIN CDN.Kontrahenci KP ON KP.Knt_KntId = TN.TrN_PodID
WHERE TrN_TrNID = {0}", documentId);

            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");

                return odbc.getDataTable(sql);
            }
        }

        public DataTable GetDocumentAttributeList(int documentId)
        {
            // Returns every attribute attached to the document as Code/Value pairs, using the raw
            // stored text with no conversion by attribute format.
            string sql = string.Format(
            @"
SELECT 
	DAt_Kod as Code,
	DAt_WartoscTxt as Value
FROM 
	CDN.DokAtrybuty WITH(NOLOCK)
WHERE
	DAt_TrNId = {0}
", documentId);

            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");

                return odbc.getDataTable(sql);
            }
        }

        /// <summary>
        /// Pobiera dane z atrybutów dla faktury pro forma.
        /// </summary>
        /// <param name="TrnID">id dokumentu</param>
        /// <returns>tabela atrybutów</returns>
        public DataTable GetProFormaInvoicesAtr(int TrnID)
        {
            var sbSql = new StringBuilder();
            // When the attribute definition has format 4, the stored text is cast to int, passed
            // through CDN.FromClarionDate and rendered with style 120 (yyyy-mm-dd hh:mi:ss). All
            // other formats come back as stored. Because the join to DefAtrybuty is inner,
            // attributes with no definition are omitted.
            sbSql.Append(@"select DAt_Kod, (case Dea_format WHEN 4 THEN convert(varchar, (SELECT [CDN].[FromClarionDate] (cast(DAt_WartoscTxt as int))), 120) else DAt_WartoscTxt END) as DAt_WartoscTxt ");
            sbSql.Append(@"from cdn.DokAtrybuty with (nolock) join cdn.DefAtrybuty with (nolock) on DAt_DeAId=DeA_DeAId ");
            sbSql.AppendFormat(@"where DAt_TrNId = {0}", TrnID);

            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");
                return odbc.getDataTable(sbSql.ToString());
            }
        }

        /// <summary>
        /// sprawdza istnienia dokumentu
        /// </summary>
        /// <param name="documentId">id dokumentu</param>
        /// <param name="documentType">typ dokumentu</param>
        /// <returns>czy istnieje</returns>
        public bool TraNagDocumentExists(int documentId, int? documentType)
        {
            // With a null documentType only the id is matched. With (5, 308) the condition becomes
            // "TrN_TrNID = 5 AND TrN_TypDokumentu = 308", so a document of another type counts as
            // missing.
            string selectSql = string.Format
            (@"select TrN_TrNID
                            from CDN.Tranag
                            where
                            TrN_TrNID = {0} {1}", documentId, documentType == null ? "" : string.Format(" AND TrN_TypDokumentu = {0} ", documentType.Value));

            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");
                var queryResult = odbc.getDataTable(selectSql);

                // A null table from getDataTable is treated the same as no rows, giving false.
                if (queryResult != null && queryResult.Rows.Count > 0)
                {
                    return true;
                }

                return false;
            }

        }

        /// <summary>
        /// Generuje plik XML z listą klientów.
        /// </summary>
        /// <param name="saveTo">Miejsce zapisu plików.</param>
        /// <param name="lastSyncDate">Data ostatniej synchronizacji (pobierane zmiany po tej dacie i teraz).</param>
        /// <param name="customerGroup">Grupa kontrahenta.</param>
        /// <param name="subCustomerGroup">Includes subgroups</param>
        /// <param name="xmlMaxItemsCount">Maksymalna ilość kontrahentów w jednum przetworzonym pliku xml.</param>
        public void generateCustomerListXML(string saveTo, DateTime? lastSyncDate = null, string customerGroup = null, bool subCustomerGroup = true, 
            int xmlMaxItemsCount = 0)
        {
            string xmlString = null;

            // saveTo is split so every output file is named with a counter before the extension.
            // For example, "C:\out\klienci.xml" produces "C:\out\klienci_1.xml", then
            // "klienci_2.xml", and so on. fileIter counts the files written so far and also names
            // the error file in the catch block.
            string path = System.IO.Path.GetDirectoryName(saveTo);
            string fileName = System.IO.Path.GetFileName(saveTo);
            string extension = System.IO.Path.GetExtension(fileName);
            string fileNameOnly = System.IO.Path.GetFileNameWithoutExtension(fileName);
            int fileIter = 0;

            try
            {
                DateTime startDate = DateTime.Now;

                int i = 0;
                Console.WriteLine(DateTime.Now + " Pobieranie klientów...");

                // isArchive is passed as null, so active and inactive customers are both exported.
                // lastSyncDate limits the export to customers modified on or after that day.
                DataTable result = this.GetCustomers(customerGroup, lastSyncDate, null);
                if (result != null && result.Rows.Count > 0)
                {
                    // dzielenie na pliki xml
                    DataTable resultPartialCopy = result.Clone();
                    // resultPartialCopy has the schema of result but no rows. It collects the rows
                    // of the current chunk before they are turned into XML.
                    XDocument doc = new XDocument();
                    int xmlSplitIter = 0;

                    for (i = 0; i < result.Rows.Count; i++)
                    {
                        // Rows are copied by value through ItemArray, because a DataRow cannot be
                        // added to a second table.
                        resultPartialCopy.Rows.Add(result.Rows[i].ItemArray);

                        if (xmlMaxItemsCount > 0)
                        {
                            xmlSplitIter++;
                            // A file is written when the chunk reaches the limit or the last row
                            // is reached. With 250 rows and a limit of 100, files are written at i
                            // = 99, 199 and 249, giving three files of 100, 100 and 50 customers.
                            if (xmlSplitIter >= xmlMaxItemsCount || i + 1 == result.Rows.Count)
                            {
                                fileIter++;

                                doc = DataTableToCustomerListXml(resultPartialCopy);
                                // The chunk table is emptied only after its XML document has been
                                // built, so the next file starts from zero rows.
                                resultPartialCopy.Clear();

                                using (StreamWriter sw = new StreamWriter(Path.Combine(path, fileNameOnly + "_" + fileIter + extension), false, new UTF8Encoding(false)))
                                {
                                    doc.Save(sw);
                                }

                                xmlSplitIter = 0;
                            }
                        }
                    }

                    // With no positive limit the loop only accumulates rows, and all customers go
                    // into a single file with suffix _1.
                    if (xmlMaxItemsCount <= 0)
                    {
                        fileIter++;

                        doc = DataTableToCustomerListXml(resultPartialCopy);
                        using (StreamWriter sw = new StreamWriter(Path.Combine(path, fileNameOnly + "_" + fileIter + extension), false, new UTF8Encoding(false)))
                        {
                            doc.Save(sw);
                        }
                    }

                    Console.WriteLine();
                }
                else
                {
                    Console.Out.WriteLine("brak artykułów");
                }

                // Logs how many customers were read and the elapsed time in minutes, with at most
                // two decimals.
                logger.Info("Zapisano poprawnie " + result.Rows.Count + " kontrahentów (czas pracy:" + (DateTime.Now - startDate).TotalMinutes.ToString("0.##") + "min)");
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // The exception details are written to a file named like the chunk being
                // processed, using the index from GetOneWhenZero(fileIter). The exception is
                // logged and printed but not rethrown, so the caller returns normally.
                var failPath = Path.Combine(path, fileNameOnly + "_" + GetOneWhenZero(fileIter) + extension);
                SaveExceptionToFile(ex, failPath);

                logger.Info("wyjątek podczas przetwarzania " + xmlString);

                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(Environment.NewLine + "Błąd: " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Zwraca liste klientów.
        /// </summary>
        /// <param name="group">grupa klientów</param>
        /// <param name="update">data od kiedy pobierać</param>
        /// <param name="isArchive">czy jest archiwalny</param>
        /// <returns>klienci</returns>
        public DataTable GetCustomers(string group, DateTime? update, bool? isArchive)
        {
            // A WHERE clause is built only when at least one filter is given. Each condition
            // checks the text already built to decide whether it needs a leading AND. For example,
            // a group plus an update date gives "WHERE Knt_Grupa = 'X' AND Knt_TS_Mod >=
            // 'yyyy-MM-dd'".
            var sbWhere = new StringBuilder();
            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");
                if (!string.IsNullOrWhiteSpace(group) || update != null || isArchive != null)
                {
                    sbWhere.Append("WHERE ");

                    if (!string.IsNullOrWhiteSpace(group))
                    {
                        // The group name is checked against CDN.Grupy with Gru_Typ 31 before
                        // filtering. An unknown name throws instead of returning an empty list.
                        string sqlFindGroup = string.Format("SELECT COUNT(*) FROM CDN.Grupy WITH(NOLOCK) WHERE Gru_Typ = 31 AND Gru_Nazwa = '{0}'", group.Trim().Replace("'", "''"));
                        var groupCount = odbc.getDataTable(sqlFindGroup);

                        if ((int)groupCount.Rows[0][0] == 0)
                        {
                            throw new Exception(string.Format("Brak grupy w systemie o nazwie '{0}'", group.Trim()));
                        }

                        // The filter is an exact match on the customer's own group name, so
                        // customers in subgroups are not included.
                        sbWhere.AppendFormat("Knt_Grupa = '{0}' ", group.Trim().Replace("'", "''"));
                    }

                    if (update != null)
                    {
                        if (sbWhere != null && sbWhere.ToString().Contains("Knt_Grupa"))
                        {
                            sbWhere.Append("AND");
                        }
                        // Only the date part is used, so the comparison starts at midnight and
                        // includes every change made on that day.
                        sbWhere.AppendFormat(" Knt_TS_Mod >= '{0}' ", update.Value.ToString("yyyy-MM-dd"));
                    }

                    if (isArchive != null)
                    {
                        if (sbWhere != null)
                        {
                            if (sbWhere.ToString().Contains("Knt_Grupa") || sbWhere.ToString().Contains("Knt_TS_Mod"))
                            {
                                sbWhere.Append("AND");
                            }
                        }
                        // isArchive true selects inactive customers (1) and false selects active
                        // ones (0).
                        sbWhere.AppendFormat(" Knt_Nieaktywny = {0}", (isArchive.Value ? 1 : 0));
                    }
                }
                var sbSql = new StringBuilder();
                // Characters 0x1a, 0x1b, 0x1e and 0x1f are stripped from the code and all three
                // name fields. An empty credit limit currency is reported as PLN. Street joins the
                // street, the house number and, when a local number is non-blank, "/local". The
                // LEFT JOINs keep customers without a payment form (name '', id 0) or without a
                // matching group (IdGrupy 0). The group join uses Knt_Grupa as a LIKE pattern, so
                // each matching group yields its own row.
                sbSql.AppendFormat(
                @"SELECT
            	Knt_KntId AS [CustomerId],
            	Knt_Ceny AS [PriceTypeId],
            	DfC_Nazwa AS [PriceTypeName], 
                DfC_Waluta AS [PriceTypeCurrencyCodeISO],
            	REPLACE(REPLACE(REPLACE(REPLACE(Knt_Kod, CHAR(0x1a), ''), CHAR(0x1b), ''), CHAR(0x1e), ''),CHAR(0x1f), '') AS [CustomerCode],
            	Knt_PodatekVat AS [Vat],
            	Knt_LimitKredytu AS [CreditLimitValue],
            	Knt_LimitPrzeterKredytWartosc AS [CreditLimitValueAfterPaymentTerm],
            	(case when Knt_LimitKredytuWal = '' THEN 'PLN' else Knt_LimitKredytuWal END) AS [CreditLimitCurrency],
            	Knt_TS_Mod AS [LAStUpdate],
            	REPLACE(REPLACE(REPLACE(REPLACE(Knt_Nazwa1, CHAR(0x1a), ''), CHAR(0x1b), ''), CHAR(0x1e), ''),CHAR(0x1f), '') AS [CustomerName1],
            	REPLACE(REPLACE(REPLACE(REPLACE(Knt_Nazwa2, CHAR(0x1a), ''), CHAR(0x1b), ''), CHAR(0x1e), ''),CHAR(0x1f), '') AS [CustomerName2],
            	REPLACE(REPLACE(REPLACE(REPLACE(Knt_Nazwa3, CHAR(0x1a), ''), CHAR(0x1b), ''), CHAR(0x1e), ''),CHAR(0x1f), '') AS [CustomerName3],
            	isnull(Knt_Nip,'') AS [CustomerNIP],
            	isnull(Knt_NipKraj,'') AS [CustomerNIPPrefix],
            	Knt_EAN AS [LoyaltyCardNumber],
            	Knt_BlokadaDok AS [TransactionLocked],
            	Knt_Kraj AS [Country], 
            	Knt_KrajISO AS [CountryISO],
            	Knt_MiASto AS [City], 
            	Knt_KodPocztowy AS [ZipCode],
            	Knt_Ulica + ' ' + Knt_NrDomu + (case when len(RTRIM(ltrim(Knt_NrLokalu))) > 0 THEN '/' + Knt_NrLokalu else '' END) AS [Street],
            	Knt_Fax AS [Fax], 
            	Knt_Telefon1 AS [PhoneNumber1], 
            	Knt_Telefon2 AS [PhoneNumber2], 
            	Knt_TelefonSms AS [GSM], 
            	Knt_Email AS [Email], 
            	Knt_Nieaktywny AS [IsArchive],
            	isnull(FPl_Nazwa, '') AS [PaymentFormName], 
            	Knt_Termin AS [PaymentDate],
            	isnull(FPl_FPlId, 0) AS [PaymentFormId], 
                Knt_OpiekunId AS [IdOpiekuna],
                Knt_OpiekunTyp AS [TypOpiekuna],
				ISNULL(grupy.Gru_GruID, 0) AS [IdGrupy]
            FROM 
                CDN.Kontrahenci WITH(NOLOCK)
                LEFT JOIN CDN.FormyPlatnosci WITH(NOLOCK) ON Knt_FplID = FPl_FPlId
                LEFT JOIN CDN.DefCeny WITH(NOLOCK) ON DfC_DfCId = Knt_Ceny
				LEFT JOIN CDN.Grupy grupy WITH(NOLOCK) ON grupy.Gru_Nazwa like Knt_Grupa {0}",
                    sbWhere != null ? sbWhere.ToString() : "");
                return odbc.getDataTable(sbSql.ToString());
            }
        }

        /// <summary>
        /// Zwraca zamienniki
        /// </summary>
        /// <param name="articleCodeListIn">kody</param>
        /// <param name="articleGroup">grupa</param>
        /// <param name="subArticleGroup">Includes subgroups</param>
        /// <returns>zamienniki</returns>
        public DataTable GetArticleRelationship(string articleCodeListIn, string articleGroup = null, bool subArticleGroup = true)
        {
            // Each result row pairs an article code with the code of one of its replacement
            // articles.
            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");

                var sbSql = new StringBuilder();
                sbSql.Append(
                    @"select T.Twr_Kod as kod , isnull(Z.Twr_Kod,'') as kod_r
from cdn.Towary as T with (nolock) left join cdn.Zamienniki with(nolock)
	on T.Twr_TwrId = ZAM_TwrId and T.Twr_NieAktywny = 0
join cdn.Towary as Z with (nolock) 
	on ZAM_ZamTwrId = Z.Twr_TwrId ");

                // The group filter matches articles by their path in TwrGrupyView. When
                // subArticleGroup is false, only the exact path matches. When it is true, any path
                // starting with the given text matches, which also takes in subgroups.
                if (articleGroup != null && articleGroup.Length > 0)
                {
                    sbSql.Append(@"where T.Twr_TwrId in (select TwG_GIDNumer from cdn.TwrGrupy with(nolock) 
where TwG_GIDTyp = 16 and TwG_GrONumer ");

                    if (!subArticleGroup)
                    {
                        sbSql.AppendFormat(@"= (select GIDNumer from cdn.TwrGrupyView where Sciezka = '{0}')) ", articleGroup.Replace("'", "''"));
                    }
                    else
                    {
                        sbSql.AppendFormat(@"in (select GIDNumer from cdn.TwrGrupyView where Sciezka like '{0}%')) ", articleGroup.Replace("'", "''"));
                    }
                }

                // articleCodeListIn goes verbatim into the IN list, so the caller must pass
                // already quoted, comma-separated codes such as 'A1','B2'.
                if (articleCodeListIn != null && articleCodeListIn.Length > 0)
                {
                    // Contains is case-sensitive and the base query has no lowercase "where", so
                    // this finds one only when the group filter has been appended.
                    if (sbSql.ToString().Contains("where"))
                    {
                        sbSql.Append(@"and ");
                    }
                    else
                    {
                        sbSql.Append(@" where ");
                    }
                    sbSql.AppendFormat("T.twr_kod in ({0}) ", articleCodeListIn);
                }

                // When the test-mode setting is on, the full SQL text is written to the log before
                // it runs.
                if (Settings.testMode_saveSqlQuery)
                {
                    logger.Info("SqlQuery - GetArticleRelationship: " + sbSql.ToString());
                }

                return odbc.getDataTable(sbSql.ToString());
            }
        }

        /// <summary>
        /// Zwraca dane dotyczące zamówienia sprzedaży.
        /// </summary>
        /// <param name="top">górny licznik rekordów</param>
        /// <param name="excludeAtomStore">czy wykluczyć</param>
        /// <param name="dateFrom">data od</param>
        /// <returns>duane dotyczące zamówienia sprzedaży</returns>
        public DataTable GetSalesOrderDocument(DateTime? dateFrom, int? top, bool excludeAtomStore)
        {
            // Returns one row per document line, repeating header and customer columns on each
            // line. The subquery picks documents of type 308, and TOP n limits the number of
            // documents, not lines. With excludeAtomStore set, only documents with no value for
            // the XML-file attribute are kept. The attribute codes default to "DOSTAWA" and "PLIK
            // XML" when the settings are blank. The extra WHERE setting is appended verbatim, so
            // it must begin with AND. Recipient phone and email fall back to the customer card
            // when empty on the document. TrE_Flaga maps 2→1, 1→0, 3→3 and anything else→2.
            var sql = string.Format(
            @"

DECLARE @excludeAtom BIT = {0}

SELECT 
	TrN_TrNID AS DocumentId,
	TrN_TypDokumentu AS DocumentTypeId,
	TrN_NumerPelny AS DocumentNumber,
    TrN_NumerObcy AS ForeignNumber,
	TrN_DataDok AS DateIssue,
	TrN_Opis as Description,
	ISNULL(delivery.DAt_WartoscTxt, '') as DeliveryType,
	FPl_Nazwa as PaymentType,
	CAST(CASE WHEN TrN_TypNB = 1 THEN 1 ELSE 0 END AS BIT) as DocumentFromNet,
	'' as DocumentSerial,

	mainCustomer.Knt_Kod as CustomerCode,
	TrN_PodNazwa1 as CustomerName1,
	TrN_PodNazwa2 as CustomerName2,
	TrN_PodNazwa3 as CustomerName3,
	TrN_PodNipE as CustomerNIP,
	TrN_PodNipKraj as CustomerNIPPrefix,
	TrN_PodMiasto as CustomerCity,
	TrN_PodKodPocztowy as CustomerZipCode,
	RTRIM(TrN_PodUlica + ' ' + Trn_PodNrDomu + (CASE WHEN LEN(TrN_PodNrLokalu) > 0 THEN '/' + TrN_PodNrLokalu ELSE '' END)) as CustomerStreet,
	'' as CustomerAddress2,
	mainCustomer.Knt_Fax as CustomerFax,
	mainCustomer.Knt_Telefon1 as CustomerPhoneNumber1,
	mainCustomer.Knt_Telefon2 as CustomerPhoneNumber2,
	mainCustomer.Knt_TelefonSms as CustomerGSM,
	mainCustomer.Knt_Email as CustomerEmail,
	CAST(CASE WHEN TrN_Finalny = 0 THEN 1 ELSE 0 END AS bit) as CustomerBusinessEntity,
	TrN_PodKraj as CustomerCountry,

	shipCustomer.Knt_Kod as CustomerRecipientCode,
	TrN_OdbNazwa1 as CustomerRecipientName1,
	TrN_OdbNazwa2 as CustomerRecipientName2,
	TrN_OdbNazwa3 as CustomerRecipientName3,
	TrN_OdbNipE as CustomerRecipientNIP,
	TrN_OdbNipKraj as CustomerRecipientNIPPrefix,
	TrN_OdbMiasto as CustomerRecipientCity,
	TrN_OdbKodPocztowy as CustomerRecipientZipCode,
	RTRIM(TrN_OdbUlica + ' ' + TrN_OdbNrDomu + (CASE WHEN LEN(TrN_OdbNrLokalu) > 0 THEN '/' + TrN_OdbNrLokalu ELSE '' END)) as CustomerRecipientStreet,
	'' as CustomerRecipientAddress2,
	shipCustomer.Knt_Fax as CustomerRecipientFax,
	(CASE WHEN LEN(TrN_OdbTelefon) > 0 THEN TrN_OdbTelefon ELSE shipCustomer.Knt_Telefon1 END) as CustomerRecipientPhoneNumber1,
	shipCustomer.Knt_Telefon2 as CustomerRecipientPhoneNumber2,
	shipCustomer.Knt_TelefonSms as CustomerRecipientGSM,
	(CASE WHEN LEN(TrN_OdbEmail) > 0 THEN TrN_OdbEmail ELSE shipCustomer.Knt_Email END)  as CustomerRecipientEmail,
	TrN_OdbKraj as CustomerRecipientCountry,

	Twr_Kod as ArticleCode,
	Twr_Ean as ArticleEan,
	Twr_TwrId as ArticleId,
	TrE_TwrNazwa as ArticleName,
	TrE_IloscJM as Quantity,
	TrE_Jm as Unit,
	'' as VatGroup,
	TrE_Stawka as VatValue,
	CAST(CASE TrE_Flaga 
		WHEN 2 THEN 1
		WHEN 1 THEN 0
		WHEN 3 THEN 3
		ELSE 2	 
	END as tinyint) as VatType,
	TrE_Waluta as CurrencyCode,
	TrE_CenaW as Price,
	ISNULL(TrE_TwrOpis, '') as ItemDescription

FROM
	CDN.TraNag  JOIN CDN.FormyPlatnosci WITH(NOLOCK)
		ON TrN_FPlId = FPl_FPlId
	JOIN CDN.TraElem 
		ON TrN_TrNID = TrE_TrNId
	JOIN CDN.Towary WITH(NOLOCK)
		ON TrE_TwrId = Twr_TwrId
	LEFT JOIN CDN.DokAtrybuty as delivery
		ON TrN_TrNID = delivery.DAt_TrNId AND delivery.DAt_Kod = '{2}'
	LEFT JOIN CDN.Kontrahenci as mainCustomer WITH(NOLOCK)
		ON TrN_PodID = mainCustomer.Knt_KntId
	LEFT JOIN CDN.Kontrahenci as shipCustomer WITH(NOLOCK)
		ON TrN_OdbID = shipCustomer.Knt_KntId

WHERE
	Trn_TrnId IN 
	(
		SELECT {1}
			Trn_TrnId
		FROM
			CDN.TraNag WITH(NOLOCK) LEFT JOIN CDN.DokAtrybuty as xml
				ON TrN_TrNID = xml.DAt_TrNId AND xml.DAt_Kod = '{3}'
			WHERE
				TrN_TypDokumentu = 308
				AND (@excludeAtom = 0 OR @excludeAtom = 1 AND xml.DAt_WartoscTxt IS NULL) 
				{4}   
				{5}  
	) 
   
", excludeAtomStore ? "1" : "0",
top.HasValue ? "TOP " + top.Value.ToString() : "",
string.IsNullOrWhiteSpace(Settings.DeliveryAttributeCode) ? "DOSTAWA" : Settings.DeliveryAttributeCode,
string.IsNullOrWhiteSpace(Settings.attributeName_PlikXML) ? "PLIK XML" : Settings.attributeName_PlikXML,
dateFrom.HasValue ? string.Format("AND TrN_DataDok >= CAST('{0}' AS DATETIME)", dateFrom.Value.ToString("yyyy-MM-dd")) : "",
string.IsNullOrWhiteSpace(Settings.GetSalesOrderList2_ExtraWhereCondition) ? "" : Settings.GetSalesOrderList2_ExtraWhereCondition);

            // Declared outside the try so the finally block can disconnect it. Without a using
            // block, disconnect is the only place the connection is closed.
            AdtOdbc2 odbc = null;
            try
            {
                odbc = new AdtOdbc2();
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");
                return odbc.getDataTable(sql);
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(Environment.NewLine + "GetSalesOrderDocument Błąd: " + ex.Message + Environment.NewLine + ex.StackTrace);
                // The exception is logged and printed in red, then rethrown with its original
                // stack, so callers still see the failure.
                throw;
            }
            finally
            {
                odbc.disconnect();
            }
        }
    }
}
