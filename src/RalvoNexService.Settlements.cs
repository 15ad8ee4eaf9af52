/*
 * Reads document and settlement data from an SQL Server database over ODBC, opening a new AdtOdbc2
 * connection on each call with the class's connection settings. One method turns a shipment
 * waybill and courier into a sales document id. Another returns a customer's open settlement rows
 * as a DataTable, and dataTableToSettlementsListXml turns those rows into a Settlements XML
 * document. The column aliases in the settlements query are the names the XML conversion reads, so
 * the two must change together. A last method counts the rows of the Rabaty table.
 */
using WelbelioDataTransfer;
using AlpolInterface;
using RalvoNex.Custom_Objects;
using Logger;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace RalvoNex
{
    public partial class RalvoNexService
    {
        /// <summary>
        /// Returns the sales document id for a waybill and courier, or null when no document
        /// matches or the query gives no rows.
        /// </summary>
        public int? GetDocumentByWaybill(string waybill, CourierType courierType)
        {
            // The lookup runs in up to three steps. First the waybill and courier are looked up
            // through the shipment table function. If that finds no document, TraNag is searched
            // by its waybill number, limited to document types 308 and 302. Only when either step
            // finds an id is it passed to the second function, whose result set carries ObjectId.
            // When neither finds one, no rows come back.
            string query = @"
	                                DECLARE @DocumentId INT
	                                DECLARE @DocumentTypeId INT
	                                SELECT 
		                                @DocumentId = DocumentId,
		                                @DocumentTypeId = DocumentType
	                                 FROM [CDN].[ALPOL_GetDocumentByShipmentWaybill] (
                                   ?
                                  ,?)

                                IF(@DocumentId IS NULL)
                                BEGIN
                                    SELECT 
			                            @DocumentId =   TrN_TrNID, 
			                            @DocumentTypeId = TrN_TypDokumentu
                                    FROM [CDN].[TraNag] WITH (NOLOCK)
                                    WHERE TrN_NrListuPrzewozowego  = ? AND TrN_TypDokumentu IN( 308,302)
                                END

                                  IF(@DocumentId IS NOT NULL)
                                  BEGIN
	                                SELECT * FROM [CDN].[ALPOL_GetSalesDocumentIdByDocumentId] (
	                                   @DocumentId
	                                  ,@DocumentTypeId)
                                  END
                                ";
            using (AdtOdbc2 adtOdbc = new AdtOdbc2())
            {
                try
                {
                    adtOdbc.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");
                    // ODBC binds the question marks by position, not by name, so the parameters
                    // must be added in the order waybill, courier type, waybill again.
                    List<OdbcParameter> settlementListParameters = new List<OdbcParameter>()
                    {
                        new OdbcParameter("@Waybill",waybill)
                    };

                    // The courier enum is turned into the text the table function expects. A value
                    // with no case here leaves the text empty, and the first lookup step runs with
                    // an empty courier.
                    string courierTypeString = string.Empty;
                    switch (courierType)
                    {
                        case CourierType.DHL:
                            courierTypeString = "DHL";
                            break;
                        case CourierType.InPost:
                            courierTypeString = "INPOST";
                            break;
                        case CourierType.DPD:
                            courierTypeString = "DPD";
                            break;
                        case CourierType.ENPP:
                            courierTypeString = "ENPP";
                            break;
                        case CourierType.OTHER:
                            courierTypeString = "OTHER";
                            break;
                        default:
                            break;
                    }
                    settlementListParameters.Add(new OdbcParameter("@CourierType", courierTypeString));

                    //// Jeżeli wyszukiwany po numerach listów przewozowych nie daje rezultatu wyszukiwany jest  odczyt po numerze na dokumencie sprzedażowym
                    settlementListParameters.Add(new OdbcParameter("@Waybill2", waybill));
                    // A null or empty table means no step of the query found a document.
                    System.Data.DataTable documentTable = adtOdbc.getDataTable(query, settlementListParameters);
                    if (documentTable != null && documentTable.Rows.Count > 0)
                    {
                        // Only the first row is read. A database NULL in ObjectId comes back as
                        // null through Field<int?>.
                        return documentTable.Rows[0].Field<int?>("ObjectId");
                    }

                    return null;
                }
                finally
                {
                    // Disconnect runs in finally, so the connection is closed even when connect or
                    // the query throws.
                    adtOdbc.disconnect();
                }
            }
        }

        /// <summary>
        /// Returns settlement events for customers, one row per event, ordered by settled flag,
        /// realisation date and event id.
        /// </summary>
        public System.Data.DataTable getCustomerSettlements(int? customerId = null)
        {
            string settlementsCondition = "";
            // With no customerId, the filter is left empty and rows for every customer are
            // returned.
            if (customerId != null)
            {
                // Interpolating the id is limited to an int, so only digits reach the SQL text.
                settlementsCondition = $"AND [PodmiotyView].Pod_PodId = {customerId} ";
            }

            // The query strips four control characters from both customer codes. ValueNoSettled is
            // the amount minus the settled amount, so 100 minus 40 gives 60. DaysAfterPaymentDate
            // counts the days from the due date to today, so a date three days past gives 3, and a
            // future date gives a negative number. The WHERE clause keeps rows with
            // BZd_Rozliczono=1, BZd_Kierunek=1, BZd_Stan not 0 and BZd_PodmiotTyp=1. It drops
            // customers whose 'PLATNOSC POWIADOM' attribute text is 'NIE'.
            string settlementsQuery = $@"
                SELECT	
                	[PodmiotyView].Pod_PodId AS 'CustomerPayerId'
                	, REPLACE(REPLACE(REPLACE(REPLACE([PodmiotyView].[Pod_Kod], CHAR(0x1a), ''), CHAR(0x1b), ''), CHAR(0x1e), ''),CHAR(0x1f), '') AS 'CustomerPayerCode'
                	, buyer.[Knt_KntId] AS 'CustomerBuyerId' 
                	, REPLACE(REPLACE(REPLACE(REPLACE(buyer.[Knt_Kod], CHAR(0x1a), ''), CHAR(0x1b), ''), CHAR(0x1e), ''),CHAR(0x1f), '') AS  'CustomerBuyerCode' 
                	, [BZd_DataDok] AS 'DocumentDate'
                	, [BZd_NumerPelny] AS 'DocumentNumber'
                	, [BZd_Kwota] AS 'ValueDocument'
                	, [BZd_Kwota] - [BnkZdarzenia].[BZd_KwotaRoz] AS 'ValueNoSettled' 
                	, BZd_Kierunek AS 'SettleType'
                	, [BnkZdarzenia].[BZd_Termin] AS 'PaymentDate'
                	, [BnkZdarzenia].[BZd_DataReal] AS 'PaymentDateExpected' 
                	, datediff(day, [BnkZdarzenia].[BZd_Termin], GETDATE()) as 'DaysAfterPaymentDate'
                FROM 
                	[CDN].[BnkZdarzenia] [BnkZdarzenia] 
                	LEFT OUTER JOIN [CDN].[Kategorie] [Kategorie] ON [BnkZdarzenia].[BZd_KatID]=[Kategorie].[Kat_KatID]
                	LEFT OUTER JOIN [CDN].[PodmiotyView] [PodmiotyView] ON [BnkZdarzenia].[BZd_PodmiotTyp] = [PodmiotyView].[Pod_PodmiotTyp] AND [BnkZdarzenia].[BZd_PodmiotID] = [PodmiotyView].[Pod_PodId] 
                	left outer join [CDN].[Kontrahenci] [Kontrahenci] ON ([PodmiotyView].[Pod_PodId]=[Kontrahenci].[Knt_KntId]) AND ([PodmiotyView].[Pod_PodmiotTyp]=1) 
                	left outer join [CDN].[KntOsoby] [Osoby] ON ([Osoby].[KnO_KntId]=[Kontrahenci].[Knt_KntId] AND [Osoby].[KnO_Nazwisko]='Płatność') 
                	left outer join [CDN].[DefAtrybuty] AtrPl on DeA_Kod='PLATNOSC' and AtrPl.DeA_Typ = 2 
                	left outer join [CDN].[KntAtrybuty] AtrPlVal on AtrPlVal.KnA_DeAId=AtrPl.DeA_DeAId and AtrPlVal.KnA_PodmiotId=[Kontrahenci].Knt_KntId 
                	left outer join [CDN].[DefAtrybuty] AtrPlPow on  AtrPlPow.DeA_Kod='PLATNOSC POWIADOM' and AtrPlPow.DeA_Typ = 2 
                	left outer join [CDN].[KntAtrybuty] AtrPlPowVal on AtrPlPowVal.KnA_DeAId=AtrPlPow.DeA_DeAId and AtrPlPowVal.KnA_PodmiotId=[Kontrahenci].Knt_KntId 
                	left outer join [CDN].[PracKod] [OpiekunPracownicy] ON ([Kontrahenci].[Knt_OpiekunId]=[OpiekunPracownicy].[PRA_PraId]) AND ([Kontrahenci].[Knt_OpiekunTyp]=3) 
                	left join cdn.tranag  tranag on [BnkZdarzenia].BZd_DokumentId=tranag.trn_trnid 
                	left join [CDN].[DokDefinicje] dokDef on dokDef.[DDf_DDfID]= tranag.trn_ddfid 
                	left join [CDN].[Kontrahenci] buyer ON buyer.Knt_KntId = tranag.TrN_PodID 
                WHERE (AtrPlPowVal.KnA_WartoscTxt is null or AtrPlPowVal.KnA_WartoscTxt not like 'NIE') and BZd_Rozliczono=1  AND  (BZd_Rozliczono<>2 OR (BZd_Rozliczono=2 AND BZD_Termin<BZD_DataRoz)) and BZd_Kierunek=1 and BZd_Stan<>0 and BZd_PodmiotTyp=1 --BZD_Kierunek -1 to będzie przeciwny kierunek - jednak w dobrym płatniku pobierany był jedynie  BZd_Kierunek=1
                {settlementsCondition}
                ORDER BY [BnkZdarzenia].[BZd_Rozliczono], [BnkZdarzenia].[BZd_DataReal], [BnkZdarzenia].[BZd_BZdID]
                ";

            using (AdtOdbc2 adtOdbc = new AdtOdbc2())
            {
                // No try/finally surrounds this call, so the connection is released only through
                // Dispose at the end of the using block.
                adtOdbc.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");
                return adtOdbc.getDataTable(settlementsQuery);
            }

        }
        /// <summary>
        /// Builds a Settlements root with one Settlement child per row. A null or empty table still
        /// yields an empty root.
        /// </summary>
        public XDocument dataTableToSettlementsListXml(System.Data.DataTable settlementsListDT)
        {
            XDocument xDocument = new XDocument(new XDeclaration("1.0", "utf-8", null));
            XElement xmlSettlementsList = new XElement("Settlements");
            xDocument.Add(xmlSettlementsList);
            if (settlementsListDT != null && settlementsListDT.Rows.Count > 0)
            {
                foreach (DataRow settlementDR in settlementsListDT.Rows)
                {

                    // The three date columns are read as non-nullable DateTime, so each row needs
                    // a value in them. Dates are written with dots between hours, minutes, seconds
                    // and milliseconds. The other values use plain ToString, so a DBNull becomes
                    // an empty element.
                    xmlSettlementsList.Add(
                        new XElement("Settlement",
                            new XElement("CustomerPayerId", settlementDR["CustomerPayerId"].ToString()),
                            new XElement("CustomerPayerCode", settlementDR["CustomerPayerCode"].ToString()),
                            new XElement("CustomerBuyerId", settlementDR["CustomerBuyerId"].ToString()),
                            new XElement("CustomerBuyerCode", settlementDR["CustomerBuyerCode"].ToString()),
                            new XElement("DocumentDate", settlementDR.Field<DateTime>("DocumentDate").ToString("yyyy-MM-dd HH.mm.ss.fff")),
                            new XElement("DocumentNumber", settlementDR["DocumentNumber"].ToString()),
                            new XElement("ValueDocument", settlementDR["ValueDocument"].ToString()),
                            new XElement("ValueNoSettled", settlementDR["ValueNoSettled"].ToString()),
                            new XElement("SettleType", settlementDR["SettleType"].ToString()),
                            new XElement("PaymentDate", settlementDR.Field<DateTime>("PaymentDate").ToString("yyyy-MM-dd HH.mm.ss.fff")),
                            new XElement("PaymentDateExpected", settlementDR.Field<DateTime>("PaymentDateExpected").ToString("yyyy-MM-dd HH.mm.ss.fff")),
                            new XElement("DaysAfterPaymentDate", settlementDR["DaysAfterPaymentDate"].ToString())
                            )
                        );
                }
            }
            return xDocument;
        }



        /// <summary>
        /// Returns the number of rows in the Rabaty table, or throws when no count can be read.
        /// </summary>
        public int GetPromotionListCount()
        {
            using (AdtOdbc2 adtOdbc = new AdtOdbc2())
            {
                adtOdbc.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");

                StringBuilder sql = new StringBuilder();
                sql.Append(@"select count(*) from [CDN].[Rabaty]");


                // The query text is logged only when the test-mode setting for saving SQL is on.
                if (Settings.testMode_saveSqlQuery)
                {
                    logger.Info("SqlQuery - GetArticleQuantityCount: " + sql.ToString());
                }

                System.Data.DataTable qtyDt = adtOdbc.getDataTable(sql.ToString());
                if (qtyDt != null && qtyDt.Rows.Count > 0)
                {
                    int priceListqty;
                    // The count is read from the first cell as text and parsed. A failed parse
                    // falls through to the exception below.
                    if (Int32.TryParse(qtyDt.Rows[0][0].ToString(), out priceListqty))
                    {
                        return priceListqty;
                    }

                }

            }

            // This is reached when the table is null, has no rows or holds a value that doesn't
            // parse as Int32.
            throw new Exception("Błąd w funkcji GetArticlePriceListCount");
        }


    }
}
