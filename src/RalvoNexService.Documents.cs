/*
 * Reads document headers, linked documents, customer history, credit limits, open settlements,
 * attributes and document lines from tables in the CDN schema, and returns them as DataTables,
 * lists of code/value pairs or single ids. Every method builds its SQL text first. It then opens
 * its own AdtOdbc2 connection with the service's ServerName, UserID, Password, Database and
 * TrustedConnection through the "{SQL Server}" driver, and runs the query inside a using block, so
 * the connection is disposed when the method returns or throws. GetDocumentsList is the only
 * method that runs two queries on one connection and hands the second result back through an out
 * parameter.
 */
using WelbelioDataTransfer;
using System;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using Logger;
using System.Collections.Generic;

namespace RalvoNex
{
    public partial class RalvoNexService
    {
        /// <summary>
        /// Returns one row per document header matching the filters, and sets roDT to the linked
        /// documents of those same headers. Both queries share the same where, sort and top
        /// fragments, so the header set behind roDT is chosen exactly like the main result. An
        /// unknown methodName adds no document-type filter, so all types are returned.
        /// </summary>
        public DataTable GetDocumentsList(int? top, int? customerId, DateTime? date, string sortBy, bool desc, string methodName, out DataTable roDT)
        {

            StringBuilder stringBuilder = new StringBuilder();
            StringBuilder where = new StringBuilder();

            // Each known methodName adds a fixed TrN_TypDokumentu condition:
            // "GetSalesOrderHeaderList" adds 308, "GetSalesInvoiceHeaderList" adds 302 and
            // "GetReceiptsHeaderList" adds 305. This condition is added before the customer and
            // date conditions.
            switch (methodName)
            {
                case "GetSalesOrderHeaderList":
                    addWhereAnd(where, " TraNag.TrN_TypDokumentu = 308 ");
                    break;
                case "GetSalesInvoiceHeaderList":
                    addWhereAnd(where, " TraNag.TrN_TypDokumentu in (302) ");
                    break;
                case "GetReceiptsHeaderList":
                    addWhereAnd(where, " TraNag.TrN_TypDokumentu in (305) ");
                    break;
                default:
                    break;
            }

            string sort = string.Empty;
            // With desc false the sort direction is left empty, which SQL Server reads as
            // ascending.
            string descString = desc ? " desc " : string.Empty;

            if (string.IsNullOrWhiteSpace(sortBy))
            {
                // With no sortBy, the list is ordered by the raw document date column rather than
                // by an output alias.
                sort = string.Format(" order by TraNag.TrN_DataDok {0} ", descString);
            }
            else
            {
                // Only these seven alias names may reach the ORDER BY. Any other value falls back
                // to "Date", so sortBy "Amount" with desc true gives " order by [Date]  desc ".
                // The comparison is case-sensitive, so "date" also falls back.
                if (!sortBy.Equals("LastModification") && !sortBy.Equals("Id") && !sortBy.Equals("CustomerId") && !sortBy.Equals("NumberString") && !sortBy.Equals("Date") && !sortBy.Equals("DocumentType") && !sortBy.Equals("StateId"))
                {
                    sortBy = "Date";
                }
                // The brackets name an output alias, so the sort applies to the column values as
                // the SELECT converts them. For example, Date and LastModification are sorted as
                // the varchar text produced by CONVERT style 120.
                sort = string.Format(" order by [{0}] {1} ", sortBy, descString);
            }

            string topString;

            // A null, zero or negative top produces no TOP clause, so every matching row is
            // returned. A top of 50 yields "top 50 ", which is placed right after SELECT.
            if (top != null && top > 0)
            {
                topString = string.Format("top {0} ", top);
            }
            else
            {
                topString = string.Empty;
            }

            // Zero or negative customer ids are ignored rather than matched.
            if (customerId != null && customerId > 0)
            {
                addWhereAnd(where, string.Format(" TraNag.TrN_PodID={0} ", customerId));
            }

            if (date != null)
            {
                // Only the year, month and day are used, and they are written without zero
                // padding, for example month 3 as "3". The condition keeps documents dated on or
                // after midnight of that day.
                addWhereAnd(where, string.Format(" CONVERT(DATETIME,TraNag.TrN_DataDok, 120) >= CONVERT(DATETIME,'{0}-{1}-{2} 00:00:00.000', 120) ", date.Value.Year, date.Value.Month, date.Value.Day));
            }

            // The template has no WHERE keyword of its own, so whatever addWhereAnd has left in
            // `where` is spliced in verbatim after the last join, followed by the sort. The
            // DokAtrybuty join goes through a TOP 1 subquery, so at most one PLIK_XML attribute is
            // attached per document. An empty TrN_Waluta is reported as 'PLN'. StateId and State
            // use the same TrN_Bufor/TrN_ZwroconoCalaIlosc cases, for example Bufor 0 with
            // ZwroconoCalaIlosc null gives 3. Combinations outside these cases give a null StateId
            // and the 'uknown' State.
            stringBuilder.AppendFormat(
                @"SELECT {2}
                     TrN_TrNID AS 'Id'
                	,TrN_TypDokumentu AS 'Typ'
                	,DAt_WartoscTxt AS 'Guid'
                	,TrN_PodID AS 'CustomerId'
                	,CONVERT(VARCHAR, TrN_TS_Mod, 120) AS 'LastModification'
                	,TrN_RazemBruttoWal AS 'TotalAmount'
                	,CASE
                        WHEN LEN(TrN_Waluta) = 0 THEN 'PLN'
                        ELSE TrN_Waluta
                     END AS 'Currency'
                	,FPl_Nazwa AS 'PaymentFormName'
                	,TrN_FPlId AS 'PaymentFormId'
                	,TrN_NrListuPrzewozowego AS 'Waybill'
                	,CONVERT(VARCHAR, TrN_DataDok, 120) AS 'Date'
                	,TrN_NumerObcy AS 'ForeignNumber'
                	,TrN_NumerPelny AS 'NumberString'
                	,Knt_Kod AS 'CustomerCode'
                	,RTRIM(Knt_Nazwa1 + Knt_Nazwa2 + Knt_Nazwa3) AS 'CustomerName'
                	,TrN_TypDokumentu AS 'DocumentType'
                	,CASE WHEN TrN_TypDokumentu = 308 THEN '' ELSE CONVERT(VARCHAR, TrN_Termin,120) END AS 'PaymentDate'
                	,ISNULL(CASE BZd_Rozliczono WHEN 1 THEN(CASE WHEN YEAR(BZd_Termin) < 2100 AND DATEDIFF(d, BZd_Termin, GetDate()) > 0 THEN DATEDIFF(d, BZd_Termin, GetDate()) ELSE null END) ELSE null END, '') AS 'AfterDeadline'
                	,CASE
                        WHEN  TrN_Bufor = 1 AND(TrN_ZwroconoCalaIlosc IS NULL OR TrN_ZwroconoCalaIlosc = 1)  THEN 2
                        WHEN TrN_Bufor = 0 AND(TrN_ZwroconoCalaIlosc IS NULL OR TrN_ZwroconoCalaIlosc = 1)  THEN 3
                        WHEN TrN_Bufor = -1 AND(TrN_ZwroconoCalaIlosc IS NULL OR TrN_ZwroconoCalaIlosc = 1)  THEN 35
                        WHEN TrN_ZwroconoCalaIlosc = 2 THEN 5
                        WHEN TrN_ZwroconoCalaIlosc = 3 THEN 21
                        WHEN TrN_ZwroconoCalaIlosc = 4 THEN 45
                     END AS 'StateId'
                	,CASE
                        WHEN  TrN_Bufor = 1 AND(TrN_ZwroconoCalaIlosc IS NULL OR TrN_ZwroconoCalaIlosc = 1)  THEN 'bufor'
                        WHEN TrN_Bufor = 0 AND(TrN_ZwroconoCalaIlosc IS NULL OR TrN_ZwroconoCalaIlosc = 1)  THEN 'zatwierdzony'
                        WHEN TrN_Bufor = -1 AND(TrN_ZwroconoCalaIlosc IS NULL OR TrN_ZwroconoCalaIlosc = 1) THEN 'anulowany'
                        WHEN TrN_ZwroconoCalaIlosc = 2 THEN 'w realizacji'
                        WHEN TrN_ZwroconoCalaIlosc = 3 THEN 'zrealizowano'
                        WHEN TrN_ZwroconoCalaIlosc = 4 THEN 'zamknięto'
                        ELSE 'uknown'
                     END AS 'State'
                	,CASE
                        BZd_Rozliczono WHEN 0 THEN null
                        ELSE
                            CASE
                                BZd_Kierunek WHEN 1 THEN BZd_Kwota-BZd_KwotaRoz
                                ELSE null
                            END
                     END AS 'ToPay'
                	,CASE
                        WHEN TrN_TypDokumentu = 308 THEN ''
                        ELSE CONVERT(VARCHAR, BZd_DataRoz,120) 
                	 END AS 'SettlementDate'
                FROM CDN.TraNag WITH(NOLOCK)
                    JOIN CDN.Kontrahenci WITH(NOLOCK)ON TrN_PodID = Knt_KntId
                    JOIN CDN.FormyPlatnosci WITH(NOLOCK) ON TrN_FPlId = FPl_FPlId
                    LEFT JOIN CDN.BnkZdarzenia WITH(NOLOCK) ON TrN_TrNID = BZd_DokumentID AND TrN_TypDokumentu != 308 AND BZd_Kierunek = 1
                    LEFT JOIN CDN.DokAtrybuty WITH(NOLOCK) ON DAt_DAtId = (SELECT TOP 1 DAt_DAtId  FROM CDN.DokAtrybuty  WITH(NOLOCK) WHERE DAt_Kod = 'PLIK_XML' AND DAt_TrNId = TrN_TrNID )  
                    {0} {1}", where, sort, topString);




            // Inserts the same filtered, sorted and limited header set into a table variable. It
            // then applies cdn.Powiazania to each header and returns the linked documents'
            // NumberString next to the header's Id, DocumentType and CustomerId. Because this is
            // CROSS APPLY, headers with no linked rows do not appear at all.
            StringBuilder roQuery = new StringBuilder();
            roQuery.AppendFormat(
            @"DECLARE @MyTable TABLE
(
  TrN_TrNID int ,
  TrN_TypDokumentu int,
  TrN_NumerPelny varchar(31),
  TrN_PodID int,
  TrN_TS_Mod datetime,
  TrN_DataDok datetime,
  StateId int
)
INSERT INTO @MyTable (TrN_TrNID, TrN_TypDokumentu, TraNag.TrN_NumerPelny, TrN_PodID, TrN_TS_Mod, TrN_DataDok, StateId)
SELECT {2}
	TraNag.TrN_TrNID as 'Id',
	TraNag.TrN_TypDokumentu as 'DocumentType',
	TraNag.TrN_NumerPelny as 'NumberString',
	TrN_PodID as 'CustomerId',
	convert(varchar,TrN_TS_Mod,120) as 'LastModification',
	convert(varchar,TrN_DataDok,120) as 'Date',
	(CASE WHEN  TrN_Bufor = 1 and (TrN_ZwroconoCalaIlosc IS NULL OR TrN_ZwroconoCalaIlosc = 1)  THEN 2
	   WHEN  TrN_Bufor = 0 and (TrN_ZwroconoCalaIlosc IS NULL OR TrN_ZwroconoCalaIlosc = 1)  THEN 3
	   WHEN  TrN_Bufor = -1 and (TrN_ZwroconoCalaIlosc IS NULL OR TrN_ZwroconoCalaIlosc = 1)  THEN 35
	   WHEN TrN_ZwroconoCalaIlosc = 2 THEN 5
	   WHEN TrN_ZwroconoCalaIlosc = 3 THEN 21
	   WHEN TrN_ZwroconoCalaIlosc = 4 THEN 45 END) as 'StateId'
FROM cdn.TraNag with(nolock) 
 {0} {1}
SELECT
	TraNag.TrN_TrNID as 'Id',
	TraNag.TrN_TypDokumentu as 'DocumentType',
	b.TrN_NumerPelny as 'NumberString',
	TrN_PodID as 'CustomerId'
FROM @MyTable as TraNag 
Cross apply cdn.Powiazania (TrN_TrNID, TrN_TypDokumentu) as b  "

            , where, sort, topString);

            // Only the main header query is logged, and only when the test-mode setting is on.
            if (Settings.testMode_saveSqlQuery)
            {
                logger.Info("SqlQuery - " + methodName + " " + stringBuilder.ToString());
            }

            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");
                // The header query runs first and the linked-document query second on the same
                // open connection. roDT is assigned before the return, so a normal return always
                // leaves both tables set.
                DataTable dataTable = odbc.getDataTable(stringBuilder.ToString());
                roDT = odbc.getDataTable(roQuery.ToString());
                return dataTable;
            }
        }

        /// <summary>
        /// Returns the customer's document history from two unioned branches, ordered by TrN_TrnId.
        /// The customer set has three sources: the given id, contractors whose Knt_NadID equals it,
        /// and the Knt_NadID of the given contractor. Only documents whose source or destination
        /// warehouse is active (Mag_NieAktywny = 0) are included.
        /// </summary>
        public DataTable GetCustomerHistory(int customerId, DateTime? date, bool withOrders)
        {
            // The types list filters only the first, element-based branch. The second branch
            // always selects TrN_TypDokumentu 302 with TrN_Rodzaj 302010 and TrN_Korekta 6,
            // whatever withOrders is.
            string types = withOrders ? "(302,305,308)" : "(302,305)";

            // The fragment starts with AND so that it can be appended to both branches' WHERE
            // clauses. When date is null it is empty, and no date limit applies.
            string dateString = date.HasValue ? string.Format("AND CONVERT(DATETIME,TrN_DataDok, 120) >= CONVERT(DATETIME,'{0}-{1}-{2} 00:00:00.000', 120) ", date.Value.Year, date.Value.Month, date.Value.Day) : "";
            // In the first branch, inactive elements (TrE_Aktywny = 0) still count in three cases:
            // the header's TrN_Rodzaj is 302200 or 302202 with TrN_Bufor above -1, or the document
            // has a relation row with TrR_FATyp 305. DISTINCT collapses the per-element join back
            // to one row per header, because every selected column is header-level. Zaleglosc sums
            // bzd_kierunek times (bzd_kwotasys - bzd_kwotarozsys) over the document's events of
            // type 1, and is 0 when there are none. The format arguments repeat customerId eight
            // times and dateString twice to fill placeholders {0} through {10}.
            string query = string.Format(
                @"
SELECT DISTINCT convert(varchar,TrN_DataDok,120) as DataDok ,CDN.TypDokumentu(TrN_TypDokumentu) As TypDokumentu, TrN_TrNID,TrN_NumerPelny As NumerPelny,TrN_RazemNetto As WartoscNetto,TrN_RazemVAT As WartoscVAT,TrN_RazemBrutto As WartoscBrutto,IsNull((select sum(bzd_kierunek*(bzd_kwotasys - bzd_kwotarozsys)) 
from cdn.bnkzdarzenia with(nolock)
where bzd_dokumentid = TrN_TrnId and BzD_DokumentTyp = 1), 0) As Zaleglosc,(select Knt_LimitFlag from cdn.Kontrahenci with(nolock) where Knt_KntId = {0}) as Knt_LimitFlag,Pod_LimitKredytu As LimitKredytowy,TrN_TypDokumentu As TrnTyp,Pod_PodId,Pod_Kod As KntKod,CASE TrN_TypDokumentu WHEN 301 THEN TrN_NumerObcy WHEN 307 THEN TrN_NumerObcy ELSE '' END As NumerObcy,TrN_TrnId As TrnId,TrN_Bufor As 
Bufor,TrN_VaNID As VaNId,TrN_DekID As DekId FROM CDN.TraElem with(nolock) JOIN CDN.TraNag with(nolock) ON TrE_TrNId = TrN_TrNId 
JOIN CDN.PodmiotyView ON Pod_PodId = TrE_PodId AND Pod_PodmiotTyp = TrE_PodmiotTyp  
JOIN cdn.Magazyny M ON M.Mag_MagId = TrN_MagZrdId OR M.Mag_MagId = TrN_MagDocId  
WHERE ((TrE_Aktywny=1 OR (((TrN_Rodzaj=302200 AND TrN_Bufor>-1) OR (TrN_Rodzaj=302202  AND TrN_Bufor>-1) OR (SELECT Count(*) 
FROM CDN.TraNagRelacje N with(nolock) WHERE TrR_FATyp=305 And N.TrR_TrNId=TrE_TrNId)>0) AND TrE_Aktywny=0)) AND (TrE_PodmiotTyp = 1 AND 
(TrE_PodId IN (SELECT {1} UNION SELECT Knt_KntID FROM CDN.Kontrahenci with(nolock) WHERE Knt_NadID = {2} UNION SELECT Knt_NadID FROM CDN.Kontrahenci with(nolock) WHERE Knt_KntID = {3}))) AND (Mag_MagId in (Select Mag_MagId from cdn.Magazyny with(nolock) where Mag_NieAktywny = 0))) AND TrE_TypDokumentu IN {4} 
{5}
UNION 
SELECT DISTINCT convert(varchar,TrN_DataDok,120) as DataDok ,CDN.TypDokumentu(TrN_TypDokumentu) As TypDokumentu, TrN_TrNID,TrN_NumerPelny As NumerPelny,TrN_RazemNetto As WartoscNetto,TrN_RazemVAT As WartoscVAT,TrN_RazemBrutto As WartoscBrutto,IsNull((select sum(bzd_kierunek*(bzd_kwotasys - bzd_kwotarozsys)) 
 from cdn.bnkzdarzenia with(nolock) where bzd_dokumentid = TrN_TrnId and BzD_DokumentTyp = 1), 0) As Zaleglosc,(select Knt_LimitFlag from cdn.Kontrahenci with(nolock) where Knt_KntId = {6}) as Knt_LimitFlag, Pod_LimitKredytu As LimitKredytowy,TrN_TypDokumentu As TrnTyp,Pod_PodId,Pod_Kod As KntKod,CASE TrN_TypDokumentu WHEN 301 THEN TrN_NumerObcy WHEN 307 THEN TrN_NumerObcy ELSE '' END As NumerObcy,TrN_TrnId As TrnId,TrN_Bufor As Bufor,TrN_VaNID As VaNId,TrN_DekID As DekId 
 FROM CDN.TraNag with(nolock) JOIN CDN.PodmiotyView ON Pod_PodId = TrN_PodId AND Pod_PodmiotTyp = TrN_PodmiotTyp  JOIN cdn.Magazyny M ON M.Mag_MagId = TrN_MagZrdId OR M.Mag_MagId = TrN_MagDocId  WHERE TrN_TypDokumentu=302 AND TrN_Rodzaj=302010 AND TrN_Korekta = 6 AND TrN_Bufor <> -1 AND ((TrN_PodmiotTyp = 1 AND (TrN_PodId IN (SELECT {7} UNION SELECT Knt_KntID FROM CDN.Kontrahenci with(nolock) WHERE Knt_NadID = {8} UNION SELECT Knt_NadID FROM CDN.Kontrahenci with(nolock) WHERE Knt_KntID = {9})     ))
  AND (Mag_MagId in (Select Mag_MagId from cdn.Magazyny with(nolock) where Mag_NieAktywny = 0)))
{10}
ORDER BY TrN_TrnId
"
            , customerId, customerId, customerId, customerId, types, dateString, customerId, customerId, customerId, customerId, dateString);
            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");
                return odbc.getDataTable(query);
            }
        }

        public DataTable GetCustomerLimit(int customerId)
        {
            // Returns at most one row: the used credit limit (0 when null), and overdue, the sum
            // of unsettled amounts (Bzd_KwotaSys - Bzd_KwotaRozSys) for events with direction 1,
            // Bzd_Rozliczono 1 and BzD_DataReal before today. Overdue is 0 when no such events
            // exist. An unknown customerId yields an empty table.
            string query = string.Format(@"
select ISNULL(knt_LimitKredytuWykorzystany,0) limit_used, ISNULL((SELECT Sum(Bzd_KwotaSys-Bzd_KwotaRozSys) 
FROM cdn.BnkZdarzenia WHERE BzD_Kierunek=1 AND Bzd_Rozliczono=1  AND BzD_DataReal < Convert(DATE,GETDATE(),120)  AND BzD_PodmiotTyp = 1 
AND BzD_PodmiotId = knt_kntid),0) overdue
from cdn.kontrahenci where knt_kntid = {0}
",
            customerId);

            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");
                return odbc.getDataTable(query);
            }
        }

        public DataTable GetCustomerBalance(int customerId)
        {
            // The inner query unions bank events (RS_DokumentTyp 1) and bank records
            // (RS_DokumentTyp 2) for every contractor whose Knt_GlID equals customerId. It keeps
            // only rows with an empty currency, a nonzero Rozliczono and a document date not after
            // now. Settled amounts count only settlement rows dated up to now or undated, and
            // HAVING drops rows whose amount is fully settled. For example, Kwota 100 with 30
            // settled leaves 70. The outer query puts that 70 in kwota_wn for events and for
            // records with BZp_Kierunek -1, and in kwota_ma for records with BZp_Kierunek 1.
            // RS_Numer falls back from the foreign number to the full number, then to the first 30
            // characters of the description.
            string query = string.Format(@"
select 
	a.RS_Kwota,
	a.RS_Rozliczono,
	a.RS_Numer,
	a.RS_DokumentId,
	a.RS_DokumentTyp,
	ISNULL((CASE WHEN a.RS_DokumentTyp = 1 THEN a.RS_Kwota - a.RS_Rozliczono  
		 WHEN a.RS_DokumentTyp = 2 AND (SELECT BZp_Kierunek FROM cdn.BnkZapisy with(nolock) WHERE BZp_BZpID = a.RS_DokumentId) = -1 THEN a.RS_Kwota - a.RS_Rozliczono  END),0) as kwota_wn,
	ISNULL((CASE WHEN a.RS_DokumentTyp = 2 AND (SELECT BZp_Kierunek FROM cdn.BnkZapisy with(nolock) WHERE BZp_BZpID = a.RS_DokumentId) = 1 THEN a.RS_Kwota - a.RS_Rozliczono  END),0) as kwota_ma
from 
(SELECT BZd_Kwota As RS_Kwota, IsNull(SUM(BRK_Kwota),0) As RS_Rozliczono, CASE WHEN BZd_NumerObcy<>'' THEN BZd_NumerObcy WHEN BZd_NumerPelny<>'' THEN BZd_NumerPelny ELSE CAST (BZd_Opis As VARCHAR(30)) END As RS_Numer, 1 As RS_DokumentTyp, BZd_BZdId As RS_DokumentId, BZd_NieNaliczajOdsetek As RS_NieNaliczajOdsetek 
FROM CDN.BnkZdarzenia with(nolock) LEFT OUTER JOIN (CDN.BnkRozRelacje with(nolock) JOIN CDN.BnkRozKwoty with(nolock) ON BRR_BRKId = BRK_BRKId) 
	ON BZd_BZdId = BRR_ZDokId AND BRR_ZDokTyp = 1 AND (BRK_DataDok<=GETDATE() OR BRK_DataDok Is NULL) JOIN CDN.DokDefinicje with(nolock) ON DDf_DDfID = BZd_DDfID 
WHERE BZd_PodmiotTyp = 1 AND BZd_PodmiotID IN (SELECT Knt_KntID FROM cdn.Kontrahenci with(nolock) WHERE Knt_GlID = {0}) AND BZd_Waluta = '' AND BZd_Rozliczono<>0 AND BZd_DataDok<=GETDATE()   GROUP BY BZd_Kwota, BZd_BZdId, CASE WHEN BZd_NumerObcy<>'' THEN BZd_NumerObcy WHEN BZd_NumerPelny<>'' THEN BZd_NumerPelny ELSE CAST (BZd_Opis As VARCHAR(30)) END, BZd_NieNaliczajOdsetek HAVING BZd_Kwota<>IsNull(SUM(BRK_Kwota),0) 
UNION ALL SELECT BZp_Kwota As RS_Kwota, IsNull(SUM(BRK_Kwota),0) As RS_Rozliczono, BZp_NumerPelny As RS_Numer, 2 As RS_DokumentTyp, BZp_BZpId As RS_DokumentId, 0 As RS_NieNaliczajOdsetek 
FROM CDN.BnkZapisy with(nolock) LEFT OUTER JOIN (CDN.BnkRozRelacje with(nolock)JOIN CDN.BnkRozKwoty with(nolock) ON BRR_BRKId = BRK_BRKId) ON BZp_BZpId = BRR_ZDokId AND BRR_ZDokTyp = 2 AND (BRK_DataDok <= GETDATE() OR BRK_DataDok Is NULL) 
JOIN CDN.DokDefinicje with(nolock) ON DDf_DDfID = BZp_DDfID WHERE BZp_PodmiotTyp = 1 AND BZp_PodmiotID IN (SELECT Knt_KntID FROM cdn.Kontrahenci with(nolock) WHERE Knt_GlID = {1}) AND BZp_Waluta = '' 
AND BZp_Rozliczono<>0 AND BZp_DataDok <= GETDATE()  GROUP BY BZp_Kwota, BZp_BzpId, BZp_NumerPelny HAVING BZp_Kwota<>IsNull(SUM(BRK_Kwota),0)) as a"
, customerId, customerId);

            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");
                return odbc.getDataTable(query);
            }
        }

        /// <summary>
        /// Returns every attribute code and text value attached to the document, in whatever order
        /// the database returns them. Repeated codes stay as separate pairs.
        /// </summary>
        public List<KeyValuePair<string, string>> GetAttributes(int objectId)
        {
            string query = string.Format(
                    "select DAt_Kod, DAt_WartoscTxt " +
                    "from cdn.DokAtrybuty with(nolock) where DAt_TrNId = {0}"
                    , objectId);

            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");
                DataTable atrTable = odbc.getDataTable(query);
                // With no attributes the result is null rather than an empty list, so callers must
                // check for null before iterating.
                if (atrTable != null && atrTable.Rows.Count > 0)
                {
                    return atrTable.AsEnumerable().Select(dr => new KeyValuePair<string, string>(dr.Field<string>("DAt_Kod"), dr.Field<string>("DAt_WartoscTxt"))).ToList();
                }
                else
                    return null;
            }
        }

        public DataTable GetDocumentItems(int invoiceId)
        {
            StringBuilder query = new StringBuilder();
            // Returns all element columns in TrE_Lp order. Each row also carries the parent
            // header's TrN_TypNB, fetched through a per-row subquery.
            query.AppendFormat(" select *, (select TrN_TypNB from cdn.tranag with(nolock) where TrN_TrNID = tre_trnid) as TrN_TypNB from cdn.TraElem with(nolock) where TrE_TrNId = {0} order by TrE_Lp asc", invoiceId);

            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");
                return odbc.getDataTable(query.ToString());
            }
        }

        /// <summary>
        /// Returns the element's attribute code/value pairs in TrA_Lp order, or null when the
        /// element has none.
        /// </summary>
        public List<KeyValuePair<string, string>> GetDocumentItemsAtr(int elemId)
        {
            string query = string.Format(
                "select * from cdn.TraElemAtr with(nolock) where TrA_TrEId = {0} order by TrA_Lp asc", elemId);

            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");
                DataTable atrTable = odbc.getDataTable(query);
                if (atrTable != null && atrTable.Rows.Count > 0)
                {
                    return atrTable.AsEnumerable().Select(dr => new KeyValuePair<string, string>(dr.Field<string>("TrA_Kod"), dr.Field<string>("TrA_Wartosc"))).ToList();
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Treats roId as a document of type 308 and searches the documents cdn.Powiazania links to
        /// it for one of type 305 with TrN_Korekta 0. TOP 1 has no ORDER BY, so when several match,
        /// which one is returned is not fixed. The result is null when nothing matches.
        /// </summary>
        public int? GetPAIdByRO(int roId)
        {
            string query = string.Format(@" 
                SELECT TOP 1 
                    TrN_TrNId 
                FROM 
                    CDN.Powiazania({0}, 308) 
                WHERE 
                    TrN_TypDokumentu = 305 
                    AND TrN_Korekta = 0",
            roId);

            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");
                DataTable roIdTable = odbc.getDataTable(query);
                if (roIdTable != null && roIdTable.Rows.Count > 0)
                {
                    // Field<int?> turns a database null into null instead of throwing.
                    return roIdTable.Rows[0].Field<int?>("TrN_TrNId");
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetPAIdByRO, but it returns the first linked uncorrected document of type
        /// 302.
        /// </summary>
        public int? GetFSIdByRO(int roId)
        {
            string query = string.Format(@" 
                SELECT TOP 1 
                    TrN_TrNId 
                FROM 
                    CDN.Powiazania({0}, 308) 
                WHERE 
                    TrN_TypDokumentu = 302 
                    AND TrN_Korekta = 0",
            roId);

            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");
                DataTable fsIdTable = odbc.getDataTable(query);
                if (fsIdTable != null && fsIdTable.Rows.Count > 0)
                {
                    return fsIdTable.Rows[0].Field<int?>("TrN_TrNId");
                }
            }
            return null;
        }

        /// <summary>
        /// Reads TrN_FaId straight from the header row instead of searching linked documents. The
        /// result is null both when the header is missing and when the column is null.
        /// </summary>
        public int? GetFSIdByRO2(int roId)
        {
            string query = string.Format(@"select TrN_FaId
                            from CDN.Tranag
                            where
                            TrN_TrNID = {0}",
            roId);

            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");
                DataTable fsIdTable = odbc.getDataTable(query);

                if (fsIdTable != null && fsIdTable.Rows.Count > 0)
                {
                    return fsIdTable.Rows[0].Field<int?>("TrN_FaId");
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the header's own waybill number when it is filled in. Otherwise, for ids that
        /// fit in an int, it falls back to the DPD_WAYBILL attribute of the document that
        /// getExternalReleaseIdBySalesOrderId returns. The result is an empty string when neither
        /// source yields a row.
        /// </summary>
        public string GetWaybillFromDocument(long GidNumer)
        {
            string waybill = string.Empty;
            string query = @"
               SELECT TOP (1) TrN_NrListuPrzewozowego FROM cdn.TraNag with(nolock) WHERE TrN_TrNID = ?";

            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");

                // ODBC binds ? placeholders by position, so the parameter name "@id" is not what
                // links it to the query.
                DataTable dataTable = odbc.getDataTable(query, new List<OdbcParameter>() { new OdbcParameter("@id", GidNumer) });
                // TOP (1) returns at most one row. When the document is missing, waybill stays the
                // empty string it started as.
                if (dataTable.Rows.Count > 0)
                    waybill = dataTable.Rows.Count == 1 ? dataTable.Rows[0].Field<string>("TrN_NrListuPrzewozowego") : "";

                // The range check keeps the (int) cast from overflowing. IsNullOrWhiteSpace also
                // catches a null read from a database null.
                if (GidNumer <= Int32.MaxValue && String.IsNullOrWhiteSpace(waybill))
                {
                    int releaseId = getExternalReleaseIdBySalesOrderId((int)GidNumer);
                    if (releaseId > 0)
                    {
                        query = @"SELECT TOP 1 [DAt_WartoscTxt] FROM [CDN].[DokAtrybuty] WITH(NOLOCK) WHERE DAt_TrNId = ? AND DAt_Kod = 'DPD_WAYBILL'";
                        dataTable = odbc.getDataTable(query, new List<OdbcParameter>() { new OdbcParameter("@id", releaseId) });
                        // A missing attribute row resets waybill to "". A database null in
                        // DAt_WartoscTxt is returned as null.
                        waybill = dataTable.Rows.Count == 1 ? dataTable.Rows[0].Field<string>("DAt_WartoscTxt") : "";
                    }
                }

                return waybill;
            }
        }

        /// <summary>
        /// Finds the type 308 document carrying the given guid in the attribute named by
        /// Settings.attributeName_PlikXML, then returns the id of its related document of type 302
        /// or 305. It returns -4 when no such document exists and -5 when one exists but no related
        /// document is found.
        /// </summary>
        public int GetInvoiceIdBySalesOrderGuid(string guid)
        {
            // The relation is searched in two steps. First the batch looks for a direct link from
            // the 308 document to a 302/305 document. Only when there is none does it go through
            // an intermediate type 306 document that is itself linked to a 302/305 document. If
            // several rows match an assignment, the variable keeps just one of them.
            string query = @"
                DECLARE @roId int
DECLARE @fsId int
select @roId = DAt_TrNId from cdn.DokAtrybuty with(nolock) 	join [CDN].[TraNag] with(nolock) on  DAt_TrNId  = TRN_TrNId  where DAt_Kod = ? AND DAt_WartoscTxt = ?  AND TrN_TypDokumentu = 308

IF @roId IS NULL
    SET @fsId = -4
ELSE
BEGIN

    select @fsId = TrR_FaId
    from cdn.TraNagRelacje with(nolock)
    where TrR_TrNId = @roId
            and TrR_TrNTyp = 308
            and TrR_FaTyp in (302,305)
	
	IF @fsId IS NULL

    BEGIN
        select @fsId = wz.TrR_FaId
        from cdn.TraNagRelacje as ro with(nolock)
            join cdn.TraNagRelacje as wz with(nolock)
        on ro.TrR_FaTyp = wz.TrR_TrNTyp and ro.TrR_FaId = wz.TrR_TrNId and ro.TrR_FaTyp = 306 and wz.TrR_FaTyp in (302,305)
		where ro.TrR_TrNId = @roId and ro.TrR_TrNTyp = 308

    END
END

SELECT ISNULL(@fsId, -5) as Id";

            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");
                // The parameters must stay in this order, because the first ? is the attribute
                // code and the second is the guid value.
                DataTable fsIdTable = odbc.getDataTable(query, new List<OdbcParameter>() { new OdbcParameter("@xml", Settings.attributeName_PlikXML), new OdbcParameter("@guid", guid) });
                // The final SELECT in the batch always produces exactly one row, so Rows[0] is
                // present whenever the batch completes.
                return fsIdTable.Rows[0].Field<int>("Id");
            }
        }
    }
}
