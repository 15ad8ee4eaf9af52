/*
 * Reads stock quantities and price lists from the SQL Server accounting database, and writes a
 * waybill number onto an order document. Each public method opens its own ODBC connection inside a
 * using block, builds a T-SQL batch in a StringBuilder and runs it through AdtOdbc2. Values come
 * in through positional "?" placeholders, so the order of the OdbcParameter list must match the
 * order in which placeholders appear in the final text. The two public price methods build their
 * query through one private builder and differ only in the select list. When
 * Settings.testMode_saveSqlQuery is set, the quantity and price queries are logged before they
 * run.
 */
using WelbelioDataTransfer;
using RalvoNex.Custom_Objects;
using WelbelioWorkflow;
using Logger;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

namespace RalvoNex
{
    public partial class RalvoNexService
    {
        /// <summary>
        /// Stores Waybill on the order OrderId in one batch. The batch first makes sure an
        /// attribute definition with AttributeCode and type 4 exists, creating it if needed. It
        /// then checks that the TraNag row exists, optionally copies the value into
        /// TrN_NrListuPrzewozowego, inserts or updates the document attribute, and writes an edit
        /// entry to the operation register. OrderId is assigned to an INT variable in SQL, so it
        /// must fit the INT range.
        /// </summary>
        public void SetWaybillOnOrder(long OrderId, string Waybill, string AttributeCode, bool setWaybillOnDocument)
        {
            using (AdtOdbc2 odbc = new AdtOdbc2())
            {
                odbc.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");

                StringBuilder sql = new StringBuilder();

                // The login from the SOAP settings is written as ROP_Operator in the operation
                // register entry at the end of the batch.
                var settingsSOAP = Settings.getSettingsSOAP();

                List<OdbcParameter> parameters = new List<OdbcParameter>();

                // The four parameters fill the four "?" placeholders in the order the DECLARE
                // statements appear: article id, value, definition code, operator. The "@" names
                // are labels only.
                parameters.Add(new OdbcParameter("@ArticleId", OrderId));
                parameters.Add(new OdbcParameter("@AttributeValue", Waybill));
                parameters.Add(new OdbcParameter("@AttributeDefinitionCode", AttributeCode));
                parameters.Add(new OdbcParameter("@OptimaUser", settingsSOAP.optimaLogin));

                // A null value becomes an empty string, so both the attribute text and the
                // register description get a value. The TraNag check runs after the definition is
                // created. Its "@ArticleId > 0" guard makes zero or negative ids raise the same
                // error as a missing document.
                sql.Append( @"BEGIN TRY

                        DECLARE @ArticleId INT = ?

                        DECLARE @AttributeValue  NVARCHAR(2000) = ?

                        DECLARE @AttributeDefinitionCode  NVARCHAR(2000) = ?

                        DECLARE @AttributeDefinitionId INT

                        DECLARE @ErrorMessage NVARCHAR(2000) = NULL

                        DECLARE @AttributeExists BIT = 0

                        DECLARE @AttributeId INT = NULL

                        DECLARE @OptimaUser NVARCHAR(100) = ?

                        SET @AttributeValue = ISNULL(@AttributeValue, '')



                        IF NOT EXISTS(SELECT DeA_DeAId FROM CDN.DefAtrybuty WHERE DeA_Kod = @AttributeDefinitionCode AND DeA_Typ = 4)
                                        BEGIN
                                            INSERT INTO [CDN].[DefAtrybuty]
                                                   ([DeA_Typ]
                                                   ,[DeA_Kod]
                                                   ,[DeA_Nazwa]
                                                   ,[DeA_Format]
                                                   ,[DeA_Zalezny]
                                                   ,[DeA_CzyKopiowacFA]
                                                   ,[DeA_CzyKopiowacDoVAT]
                                                   ,[DeA_CzyKod]
                                                   ,[DeA_CzyPrzenosic]
                                                   ,[DeA_CzyDrukowac]
                                                   ,[DeA_CzyPrzenosicNaDostawy]
                                                   ,[DeA_CzyObowiazkowyDostawy]
                                                   ,[DeA_ESklep]
                                                   ,[DeA_UdostepniajWMobile]
                                                   ,[DeA_PozwalajNaEdycje]
                                                   ,[DeA_PozwalajNaEdycjeESklep]
                                                   ,[DeA_TS_Export]
                                                   ,[DeA_ImportAppId]
                                                   ,[DeA_OpeZalID]
                                                   ,[DeA_StaZalId]
                                                   ,[DeA_TS_Zal]
                                                   ,[DeA_OpeModID]
                                                   ,[DeA_StaModId]
                                                   ,[DeA_OpeModKod]
                                                   ,[DeA_OpeModNazwisko]
                                                   ,[DeA_OpeZalKod]
                                                   ,[DeA_OpeZalNazwisko]
                                                   ,[DeA_JezykId]
                                                   ,[DeA_TS_Mod]
                                                   ,[DeA_AnalizyBI]
                                                   ,[DeA_JPKDostepnyFA]
                                                   ,[DeA_JPKDostepnyFAVAT]
                                                   ,[DeA_JPKDostepnyVAT])
                                             VALUES
                                                   (4
                                                   , @AttributeDefinitionCode
                                                   , ''
                                                   , 1
                                                   , 0
                                                   , 0
                                                   , 0
                                                   , 0
                                                   , 0
                                                   , 0
                                                   , 0
                                                   , 0
                                                   , NULL

                                                   , 0
                                                   , 0
                                                   , 0
                                                   , NULL

                                                   , NULL

                                                   , NULL

                                                   , NULL

                                                   , GETDATE()
                                                   , NULL
                                                   , NULL
                                                   , ''
                                                   , ''
                                                   , ''
                                                   , ''
                                                   , 1
                                                   , GETDATE()
                                                   , 0
                                                   , 0
                                                   , 0
                                                   , 0)
                                        END


                        SELECT

                            @AttributeDefinitionId = DeA_DeAId

                        FROM

                        CDN.DefAtrybuty
                        WHERE

                        DeA_Kod = @AttributeDefinitionCode AND
                        DeA_Typ = 4


                        IF(@AttributeDefinitionId IS NULL)-- nie powinno wystąpić bo dodajemy na początku
                       BEGIN

                            SET @ErrorMessage = 'Brak definicji atrybutu: ' + CAST(ISNULL(@AttributeDefinitionCode, 'NULL') AS NVARCHAR(200))

                            RAISERROR(@ErrorMessage, 16, 1)

                        END


                        IF(NOT EXISTS(SELECT

                            TOP 1
                            [TrN_TrNID]

                        FROM
                        [CDN].[TraNag]

                        WHERE
                        (@ArticleId > 0 AND [TrN_TrNID] = @ArticleId)))

                        BEGIN
                            SET @ErrorMessage = 'Brak Zs [TrN_TrNID]: ' + CAST(ISNULL(@ArticleId, 'NULL') AS NVARCHAR(200))

                            RAISERROR(@ErrorMessage, 16, 1)

                        END");

                // The {0} at the start of each line is filled by string.Format in the try block.
                // An empty string keeps the UPDATE, and "--" turns every line of it into a SQL
                // comment. Because the whole batch goes through string.Format, any literal brace
                // added to this SQL must be doubled.
                sql.Append(@"

                        {0}UPDATE [CDN].[TraNag]
                        {0}SET TrN_NrListuPrzewozowego = @AttributeValue
                        {0}WHERE
                        {0}(@ArticleId > 0 AND [TrN_TrNID] = @ArticleId)
");

                // Upserts the document attribute. If a DokAtrybuty row exists for this definition
                // and document, its text value is replaced. Otherwise a new row is inserted with
                // only the code, definition, value and document id set. The batch then reads the
                // document number and type for the register entry. Operation type 2 records the
                // change, with the new value in the description. THROW in the CATCH block passes
                // the original SQL error to the caller.
                sql.Append(@"

                        SELECT

                            @AttributeExists = 1,
		                    @AttributeId = [DAt_DAtId]

                        FROM
                            [CDN].[DokAtrybuty]

                        WHERE
                            [DAt_DeAId] = @AttributeDefinitionId AND
                            [DAt_TrNId] = @ArticleId


                        IF(@AttributeExists = 1)

                        BEGIN
                            UPDATE CDN.[DokAtrybuty]

                                SET DAt_WartoscTxt = @AttributeValue

                            WHERE
                                [DAt_DAtId] = @AttributeId

                        END
                        ELSE

                        BEGIN



                        INSERT INTO [CDN].[DokAtrybuty]
                                   ([DAt_Kod]
						   ,[DAt_DeAId]
						   ,[DAt_WartoscTxt]
						   ,[DAt_TrNId]
						   ,[DAt_CRKId]
						   ,[DAt_SrZId]
						   ,[DAt_VaNID]
						   ,[DAt_DoNID]
						   ,[DAt_OfdID]
						   ,[DAt_DokumentTyp]
						   ,[DAt_DokumentId]
						   ,[DAt_TypJPK])

                             VALUES
                                   (@AttributeDefinitionCode

                                   , @AttributeDefinitionId

                                   , @AttributeValue

                                   , @ArticleId

                                   , NULL

                                   , NULL

                                   , NULL

                                   , NULL

                                   , NULL

                                   , NULL

                                   , NULL

                                   , NULL)



                        END

                        --Rejestr Operacji
                        DECLARE @OrderNumber NVARCHAR(100)
                        DECLARE @OrderType INT

                        SELECT 
	                        @OrderNumber = TrN_NumerPelny,
	                        @OrderType = TrN_TypDokumentu
                        FROM
	                        CDN.TRanag WITH(NOLOCK)
                        WHERE
	                        Trn_TrnId = @ArticleId
                        
                        INSERT INTO [CDN].[RejestrOperacji]
                                   ([ROP_ObiektTyp]
                                   ,[ROP_ObiektSubTyp]
                                   ,[ROP_ObiektID]
                                   ,[ROP_ObiektNazwa]
                                   ,[ROP_Data]
                                   ,[ROP_Operator]
                                   ,[ROP_OperacjaTyp]
                                   ,[ROP_Opis])
                             VALUES
                                   (@OrderType
                                   ,0
                                   ,@ArticleId
                                   ,@OrderNumber
                                   ,GETDATE()
                                   ,@OptimaUser
                                   ,2 --Edycja
                                   ,'[EvraTo!AtomStore]: ustawienie nr. listu przewozowego (' + @AttributeValue + ')')
                    END TRY
                    BEGIN CATCH
                        THROW
                    END CATCH ");

                try
                {
                    // Example: setWaybillOnDocument false formats each "{0}UPDATE …" line as
                    // "--UPDATE …", so only the attribute row and the register entry are written.
                    odbc.executeQuery(string.Format(sql.ToString(), (setWaybillOnDocument ? "" : "--")), parameters);
                }
                catch (Exception e)
                {

                    // Matches the prefix of the error that the batch raises when no TraNag row is
                    // found. It rethrows with a new exception that carries only that prefix and
                    // OrderId. Any other error is rethrown unchanged with its stack trace.
                    if (e.Message.Contains("Brak Zs"))
                    {
                        throw new Exception(String.Format( "Brak Zs [TrN_TrNID]: {0}" , OrderId ));
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Returns, for each product that has a default recipe (PdR_Domyslna = 1), how many whole
        /// units its components' current stock allows. Keys are PdR_TwrId. Products without the
        /// attribute whose code matches 'WIRTUALNY' get 0. Returns null when the data table is
        /// null.
        /// </summary>
        public Dictionary<int, decimal> GetArticleQuantityFromRecipt()
        {
            using (WelbelioDataTransfer.AdtOdbc2 odbc = new WelbelioDataTransfer.AdtOdbc2())
            {
                odbc.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");

                StringBuilder query = new StringBuilder();


                // @DeAId is assigned from a scalar subquery. It stays NULL when no definition
                // matches, and then no attribute row joins, so every product falls into the 0
                // branch.
                query.Append("declare @DeAId  as int set @DeAId = (select DeA_DeAId from CDN.DefAtrybuty where DeA_Kod like 'WIRTUALNY' ) ");
                // @Tab holds each article's stock minus reservations, taken from TwrIlosci rows
                // with a null TwI_MagId at the latest date not after now. Each recipe line then
                // yields (stock / PdS_Ilosc) * PdR_Ilosc, and MIN with FLOOR takes the limiting
                // component. Example: component A has stock 10 and PdS_Ilosc 3, component B has
                // stock 5 and PdS_Ilosc 1, and PdR_Ilosc is 1. That gives 3.33 and 5, the minimum
                // is 3.33, and the result is 3.
                query.Append("DECLARE @Tab TABLE (ArticleId int,  Quantity decimal) INSERT INTO @Tab (ArticleId, Quantity) SELECT Towary.Twr_TwrId, SUM(ISNULL(Ilosci.TwI_Ilosc,0) - ISNULL(Ilosci.Twi_Rezerwacje,0)) as Stany FROM CDN.Towary Towary LEFT OUTER JOIN CDN.TwrIlosci Ilosci ON Towary.Twr_TwrId = Ilosci.TwI_TwrId  WHERE Ilosci.TwI_MagId is null AND (TwI_Data IS NULL OR Ilosci.TwI_Data = (SELECT TOP 1 Aktualne.TwI_Data FROM CDN.TwrIlosci Aktualne  WHERE Aktualne.TwI_MagId is null AND Aktualne.TwI_TwrId = Ilosci.TwI_TwrId AND Aktualne.TwI_Data <= CURRENT_TIMESTAMP ORDER BY Aktualne.TwI_Data DESC))  GROUP BY Towary.Twr_TwrId, Towary.Twr_Kod, Towary.Twr_JM, Towary.Twr_TwrId SELECT PdR_TwrId as 'ArticleIdOut', case isnull( TwA_TwAId,-1) when -1 then 0 else FLOOR( Min((Quantity / PdS_Ilosc) * PdR_Ilosc) ) end as 'Quantity' from cdn.ProdReceptury left join cdn.ProdSkladniki  on PdR_PdRId = PdS_PdRId left join @Tab on PdS_TwrId=ArticleId  LEFT OUTER JOIN CDN.TwrAtrybuty on TwA_TwrId = PdR_TwrId and  @DeAId  = TwA_DeAId where PdR_Domyslna = 1 group by PdR_TwrId, TwA_TwAId ");

               DataTable  dataTable = odbc.getDataTable(query.ToString());

                if (dataTable != null)
                {

                    // Reads columns by position: column 0 is ArticleIdOut as int and column 1 is
                    // Quantity as decimal. ToDictionary throws if the same id appears in two rows.
                    return dataTable.AsEnumerable().ToDictionary(a => a.Field<int>(0), b => b.Field<decimal>(1));
                }

                return null;
            }
        }

        /// <summary>
        /// Builds and runs one stock query for articles. Per article it returns the code with four
        /// control characters removed, stock minus reservations, unit, first purchase price and id.
        /// With forEachWarehouseSeparately it returns one row per article and warehouse with the
        /// warehouse symbol. The flags add SQL fragments at several points, and the WHERE clause,
        /// the candidate subquery and GROUP BY must stay consistent with one another. With
        /// returnOnlyCount it returns only the row count.
        /// </summary>
        public DataTable GetArticleQuantity(string articleGroup = null, bool subArticleGroup = true, string ArticleQuantityIsZeroWithoutAttributeCode = null, List<string> warehouseCodeList = null, bool lastTwoDays = false,bool forEachWarehouseSeparately = false,bool includeRecipeStock=false,bool returnOnlyCount = false ,int lastDayCount=1)
        {
            using (WelbelioDataTransfer.AdtOdbc2 odbc = new WelbelioDataTransfer.AdtOdbc2())
            {
                odbc.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");

                StringBuilder sql = new StringBuilder();
                List<OdbcParameter> parameters = new List<OdbcParameter>();
                // An empty list behaves like null: stock is then read from rows with a null
                // TwI_MagId instead of specific warehouses.
                bool useWarehouseFilter= warehouseCodeList != null && warehouseCodeList.Count > 0;

                if (useWarehouseFilter)
                {
                    // Writes one "?" per warehouse code, for example "?,?,?" for three codes, and
                    // resolves the symbols to ids in @WarehouseId. @WarehouseIntList copies those
                    // ids into the table type the recipe function takes. Symbols with no matching
                    // warehouse are skipped without error.
                    sql.AppendFormat(@"
                DECLARE @WarehouseId TABLE
	            (
	            	id int
	            )

	            INSERT INTO @WarehouseId
	            SELECT Mag_MagId
	            FROM
	            CDN.Magazyny with(nolock)
	            WHERE 
	            Mag_Symbol in ({0})

                DECLARE @WarehouseIntList CDN.WELBELIO_IntList

	            INSERT INTO @WarehouseIntList
	            SELECT  id FROM @WarehouseId "
                       , String.Join(",", warehouseCodeList.Select(code => "?")));

                    foreach (string warehouseCode in warehouseCodeList)
                    {
                        // parameters.Count makes each label unique. These values must be added
                        // first because this block is the first SQL text that holds placeholders.
                        parameters.Add(new OdbcParameter("@WarehouseCode" + parameters.Count, warehouseCode));
                    }
                }

               


                // The recipe function's result is added to the summed stock inside the quantity
                // expression. Per-warehouse mode passes each row's Mag_MagId. A warehouse filter
                // passes the id table. With neither, NULL is passed.
                string recipeQuantityString = "";
                if (includeRecipeStock)
                {
                    if (forEachWarehouseSeparately)
                    {
                        recipeQuantityString = " + [CDN].[WELBELIO_GetRecipeQuantityInt](Towary.Twr_TwrId,Mag.Mag_MagId) ";
                    }
                    else
                    {
                        if (useWarehouseFilter)
                        {
                            recipeQuantityString =  " + [CDN].[WELBELIO_GetRecipeQuantity](Towary.Twr_TwrId,@WarehouseIntList) ";
                        }
                        else
                        {
                            recipeQuantityString =  " + [CDN].[WELBELIO_GetRecipeQuantityInt](Towary.Twr_TwrId,NULL) ";
                        }
                    }
                }


                string quantityString;
                // When an attribute code is given, articles without that attribute get 0 through
                // the CASE on the left-joined TwA_TwAId, and TwA_TwAId must also appear in GROUP
                // BY. The attribute code is the next positional parameter after the warehouse
                // codes.
                if (!String.IsNullOrWhiteSpace(ArticleQuantityIsZeroWithoutAttributeCode))
                {
                    sql.Append("declare @DeAId  as int set @DeAId = (select DeA_DeAId from CDN.DefAtrybuty where DeA_Kod like ? ) ");
                    parameters.Add(new OdbcParameter("@AttributeCode", ArticleQuantityIsZeroWithoutAttributeCode));
                    quantityString = "case isnull( TwA_TwAId,-1) when -1 then 0 else SUM(ISNULL(Ilosci.TwI_Ilosc,0) - ISNULL(Ilosci.Twi_Rezerwacje,0) ) " + recipeQuantityString + " end as Stany";
                }
                else
                {
                    quantityString = "SUM(ISNULL(Ilosci.TwI_Ilosc,0) - ISNULL(Ilosci.Twi_Rezerwacje,0) ) " + recipeQuantityString + " as Stany";
                }

                string select_forEachWarehouseSeparately="";

                if (forEachWarehouseSeparately)
                {
                    select_forEachWarehouseSeparately = ",Mag.Mag_Symbol";
                }


                // TOP 1 count(*) OVER () is evaluated after GROUP BY, so it returns the number of
                // grouped rows the full query would produce. If nothing matches, the table has no
                // rows.
                if (returnOnlyCount)
                {
                    sql.Append("SELECT TOP 1 count(*) OVER () \r\n" );
                    sql.Append(" FROM CDN.Towary Towary  with(nolock) ");
                }
                else
                {
                    // The purchase price comes from the TwrZasoby row with the lowest TwZ_TwZId
                    // for the article, or NULL when there is none.
                    sql.Append("SELECT  REPLACE(REPLACE(REPLACE(REPLACE(Towary.Twr_Kod, CHAR(0x1a), ''), CHAR(0x1b), ''), CHAR(0x1e), ''),CHAR(0x1f), '')  AS Kod," + quantityString + ", Towary.Twr_JM as 'Jednostka', (SELECT TOP 1 [TwZ_Cena] FROM [CDN].[TwrZasoby]  with(nolock) where Twz_TwrId =Towary.Twr_TwrId order by TwZ_TwZId) as 'Cena zakupu', Towary.Twr_TwrId " + select_forEachWarehouseSeparately + " FROM CDN.Towary Towary  with(nolock) ");
                }
                    



               
                sql.Append("LEFT OUTER JOIN CDN.TwrIlosci Ilosci  with(nolock) ON Towary.Twr_TwrId = Ilosci.TwI_TwrId ");

                if (forEachWarehouseSeparately)
                {
                    sql.Append(" JOIN CDN.Magazyny Mag with(nolock)  ON mag.Mag_MagId = TwI_MagId ");
                }

                // This fragment continues the ON clause of the last join appended. That is the
                // Magazyny join in per-warehouse mode and the TwrIlosci join otherwise. Here the
                // warehouse condition only limits which rows join. In the non-recipe case below,
                // the same condition is placed in WHERE instead and drops articles that have no
                // matching row.
                if (includeRecipeStock)
                {
                    if (useWarehouseFilter)
                    {
                        sql.Append(" AND Ilosci.TwI_MagId IN\r\n                (SELECT id\r\n                    FROM @WarehouseId) ");
                        
                    }
                    else
                    {
                        sql.Append(" AND Ilosci.TwI_MagId IS NULL ");
                        
                    }
                }

                if (!String.IsNullOrWhiteSpace(ArticleQuantityIsZeroWithoutAttributeCode))
                {
                    sql.AppendFormat("LEFT OUTER JOIN CDN.TwrAtrybuty with(nolock) on TwA_TwrId = Twr_TwrId and @DeAId  = TwA_DeAId ");
                }



                sql.Append("WHERE ");

                // The fragment ends with "AND" because the date condition always follows.
                if (!includeRecipeStock)
                {
                    if (useWarehouseFilter)
                    {
                        sql.Append(" Ilosci.TwI_MagId IN\r\n                (SELECT id\r\n                    FROM @WarehouseId) AND");
                    }
                    else
                    {
                        sql.Append(" Ilosci.TwI_MagId IS NULL AND");
                    }
                }



                // Keeps only each article's quantity rows dated at the latest date not after now,
                // matched per warehouse when a warehouse filter is used. Rows with no date,
                // including the NULLs from an unmatched left join, pass.
                sql.Append(" (TwI_Data IS NULL OR Ilosci.TwI_Data = (SELECT TOP 1 Aktualne.TwI_Data FROM CDN.TwrIlosci Aktualne with(nolock) WHERE ");

                if (useWarehouseFilter)
                {
                    sql.Append("((Ilosci.TwI_MagId IS NULL AND Aktualne.TwI_MagId IS NULL) OR  Ilosci.TwI_MagId = Aktualne.TwI_MagId) ");
                }
                else
                {
                    sql.Append("Aktualne.TwI_MagId is null ");
                }

                sql.Append("AND Aktualne.TwI_TwrId = Ilosci.TwI_TwrId AND Aktualne.TwI_Data <= CURRENT_TIMESTAMP ORDER BY Aktualne.TwI_Data DESC))  ");




                sql.Append(" AND ");
                // The IN subquery picks the candidate articles: those with a matching quantity row
                // and, in recipe mode, also products whose components have one. The warehouse and
                // day conditions are applied inside it.
                sql.Append( " Twr_TwrId IN (  ");



                sql.Append("SELECT DISTINCT  Towary.Twr_TwrId FROM CDN.Towary Towary  with(nolock) ");
                sql.Append("LEFT OUTER JOIN CDN.TwrIlosci Ilosci with(nolock)  ON Towary.Twr_TwrId = Ilosci.TwI_TwrId ");

                if (forEachWarehouseSeparately)
                {
                    sql.Append("LEFT OUTER JOIN CDN.Magazyny Mag with(nolock)  ON mag.Mag_MagId = TwI_MagId ");
                }

                sql.Append(" WHERE " );
                //warunki include receptury

                if (includeRecipeStock) {

                    // Recipe mode wraps the candidate test as ((product IN recipe subquery) OR
                    // (own quantity condition)). The subquery selects products whose recipe
                    // components have quantity rows in the chosen warehouses and, if set, the
                    // recent-day window. Its parentheses are closed by the ") OR (" and " )) "
                    // appends below.
                    sql.Append("((Twr_TwrId IN (");
                    sql.Append(" SELECT DISTINCT PdR_TwrId\r\n \r\n                 FROM   CDN.ProdReceptury with(nolock)\r\n                JOIN CDN.ProdSkladniki with(nolock) ON  PdR_PdRId = PdS_PdRId");
                if (useWarehouseFilter)
                {

                    sql.Append("  AND(PdS_MagId IN (SELECT id FROM   @WarehouseId)) ");
                }
                    sql.Append(" LEFT OUTER JOIN cdn.twrilosci Ilosci  with(nolock)\r\n                    ON PdS_twrid = Ilosci.twi_twrid");

                    
                    sql.Append( " WHERE ");

                if (useWarehouseFilter)
                {
                    sql.Append( " Ilosci.TwI_MagId in (Select id from @WarehouseId) ");
                    
                }
                else if (forEachWarehouseSeparately)
                {
                    sql.Append( " Ilosci.TwI_MagId is not null ");
                   
                }
                else
                {
                    sql.Append( " Ilosci.TwI_MagId is null ");
                }
                if (lastTwoDays)
                {
                    // lastDayCount is an int, so it is written into the text directly. For
                    // example, with 1 only quantity rows dated between now minus one day and now
                    // qualify.
                    sql.Append( " AND TwI_Data <= CURRENT_TIMESTAMP  AND TwI_Data >= DATEADD(DAY, -" + lastDayCount.ToString() + ", CURRENT_TIMESTAMP)   ");

                }
                else
                {
                    sql.Append( " AND  1=1 ");
                }

                
                sql.Append( ") " );

                if (forEachWarehouseSeparately ) {
                    if (useWarehouseFilter )
                    {
                        // This condition refers to the outer candidate query's Mag alias, which is
                        // joined only in per-warehouse mode.
                        sql.Append( " AND mag.Mag_MagId in (Select id from @WarehouseId) ");
                    } 
                }

               
                sql.Append( ") OR (");


                }



                if (useWarehouseFilter)
                {
                    sql.Append(" Ilosci.TwI_MagId in (Select id from @WarehouseId) ");
                    
                }
                
                
                else if (forEachWarehouseSeparately )
                {
                    // In per-warehouse mode without a filter, any warehouse row qualifies. The
                    // no-filter, single-total mode uses only rows with a null warehouse id.
                    sql.Append(" Ilosci.TwI_MagId is not null ");
                  
                }
                else
                {
                    sql.Append(" Ilosci.TwI_MagId is null ");
                }

                if (lastTwoDays)
                {
                    sql.Append( " AND TwI_Data <= CURRENT_TIMESTAMP  AND TwI_Data >= DATEADD(DAY, -" + lastDayCount.ToString() + ", CURRENT_TIMESTAMP)   ");
                    
                }
                else
                {
                    sql.Append(" AND  1=1 ");
                }


                //tylko dla receptur
                if (includeRecipeStock)
                {
                    sql.Append(" )) ");

                }




                //wykluczenia wyjątkowych sytuacji

                if (articleGroup != null && !String.IsNullOrWhiteSpace(articleGroup) && (!(articleGroup == "Grupa Główna" && subArticleGroup)))
                {
                    // Limits candidates to articles in the given group; the literal "Grupa Główna"
                    // combined with subArticleGroup skips this filter. Sciezka is matched with
                    // LIKE, so wildcard characters in articleGroup act as patterns. The same value
                    // is passed twice because each "?" takes its own parameter.
                    sql.Append("and Towary.twr_twrid in (select g.twg_gidnumer from cdn.twrgrupy g  with(nolock) ");
                    sql.Append("left join CDN.TwrGrupyView on twg_grONumer=gidnumer ");
                    sql.Append("where [TwG_GIDTyp]=16 ");
                    if (subArticleGroup)
                    {
                        // The first pattern matches the group path itself, and the second matches
                        // any path beginning with it followed by a backslash. These parameters are
                        // the last placeholders in the text, so they come after the warehouse and
                        // attribute values.
                        sql.Append(" and ( Sciezka like ? or Sciezka like ? + '\\%') ");
                        parameters.Add(new OdbcParameter("@ArticleGroup", articleGroup));
                        parameters.Add(new OdbcParameter("@ArticleGroupPath", articleGroup));
                    }
                    else
                    {
                        sql.Append(" and Sciezka like ? ");
                        parameters.Add(new OdbcParameter("@ArticleGroup", articleGroup));
                    }
                    sql.Append("group by g.twg_gidnumer) ");
                }

                // Closes the "Twr_TwrId IN (" opened before the candidate subquery.
                sql.Append(" ) ");



                string groupBy_forEachWarehouseSeparately = "";

                if (forEachWarehouseSeparately)
                {
                    groupBy_forEachWarehouseSeparately = ",Mag.Mag_Symbol,Mag.Mag_MagId ";

                }

                // Per-warehouse mode also groups by warehouse, so each article produces one row
                // per warehouse it has quantity rows in.
                sql.Append( "GROUP BY Towary.Twr_Kod, Towary.Twr_JM, Towary.Twr_TwrId " + groupBy_forEachWarehouseSeparately );

                //tylko dla zerowania
                if (!String.IsNullOrWhiteSpace(ArticleQuantityIsZeroWithoutAttributeCode))
                {
                    sql.Append(", TwA_TwAId ");
                }

                sql.Append("ORDER BY Towary.Twr_Kod ");

                // Only the SQL text is logged; parameter values are not part of it.
                if (Settings.testMode_saveSqlQuery)
                {
                    logger.Info("SqlQuery - GetArticleQuantity: " + sql.ToString());
                }

                return odbc.getDataTable(sql.ToString(), parameters);
            }
        }


        /// <summary>
        /// Returns price rows for articles, filtered the same way as GetArticlePriceListCount.
        /// CurrencyValue is TwC_Wartosc only when the price's currency equals the currency of its
        /// price definition, and 0 otherwise. The column aliased TwC_Waluta actually carries
        /// DfC_Waluta.
        /// </summary>
        public DataTable GetArticlePriceList(string currencyCode = null, string articleGroup = null, bool subArticleGroup = true, Dictionary<int, string> priceTypeDic = null, DateTime? lastSyncDate = null)
        {

            return GetArticlePriceListCount_select("Twr_TwrId, Twr_Kod as 'ArticleCode', CASE WHEN TwC_Waluta=Dfc_Waluta  /*AB tak chcial 4h 252285 */ THEN TwC_Wartosc ELSE 0 END as 'CurrencyValue', DfC_Waluta [TwC_Waluta], TwC_Typ /*1 - netto, 2 - brutto*/, TwC_TwCNumer  as 'PriceTypeId'", currencyCode, articleGroup, subArticleGroup, priceTypeDic, lastSyncDate);
        }

        /// <summary>
        /// Runs the price-list filters with count(*) as the select list. It parses the single cell,
        /// and throws when there is no row or the value does not parse as an int.
        /// </summary>
        public int GetArticlePriceListCount(string currencyCode = null, string articleGroup = null, bool subArticleGroup = true, Dictionary<int, string> priceTypeDic = null, DateTime? lastSyncDate = null)
        {
            DataTable dt = GetArticlePriceListCount_select($"count(*) ", currencyCode, articleGroup, subArticleGroup, priceTypeDic, lastSyncDate);

            int result;
            if (dt != null && dt.Rows.Count > 0 && int.TryParse(dt.Rows[0][0].ToString(), out result))
            {
                return result;
            }

            throw new Exception($"Błąd w funkcji GetArticlePriceListCount");

        }


        /// <summary>
        /// Returns the distinct article codes that have a price row whose TwC_Typ is neither 1 nor
        /// 2. These are the rows the price-list query leaves out.
        /// </summary>
        private DataTable GetArticleCodesWithWrongPriceType()
        {
            using (WelbelioDataTransfer.AdtOdbc2 odbc = new WelbelioDataTransfer.AdtOdbc2())
            {
                odbc.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");

                StringBuilder sql = new StringBuilder();

                sql.Append("SELECT DISTINCT Twr_Kod from cdn.Towary WITH (NOLOCK) join cdn.twrceny  WITH (NOLOCK) on twc_twrid=Twr_TwrId  where TwC_Typ NOT IN (1,2)");


                return odbc.getDataTable(sql.ToString(), null);
            }

        }



        /// <summary>
        /// Shared builder for the price queries. The select argument is placed into the text as-is
        /// after "select", and the filters follow in a fixed order: currency, price types, article
        /// group, modification date. Placeholders appear in that same order, which is the order the
        /// param list is filled.
        /// </summary>
        private DataTable GetArticlePriceListCount_select(string select, string currencyCode = null, string articleGroup = null, bool subArticleGroup = true, Dictionary<int, string> priceTypeDic = null, DateTime? lastSyncDate = null)
        {
            using (WelbelioDataTransfer.AdtOdbc2 odbc = new WelbelioDataTransfer.AdtOdbc2())
            {
                odbc.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");

                StringBuilder sql = new StringBuilder();

                List<OdbcParameter> param = new List<OdbcParameter>();

                // Only price rows of type 1 or 2 that have a matching DefCeny definition are
                // included.
                sql.AppendFormat("select {0} from cdn.Towary join cdn.twrceny on twc_twrid=Twr_TwrId  join CDN.DefCeny on TwC_TwCNumer=Dfc_Lp where TwC_Typ IN (1,2) ", select);

                if (!string.IsNullOrWhiteSpace(currencyCode))
                {
                    // LIKE makes wildcard characters in currencyCode act as patterns; without them
                    // it matches the exact code.
                    sql.Append("and TwC_Waluta like ? ");
                    param.Add(new OdbcParameter("@CurrencyCode", currencyCode));
                }

                // Only the dictionary keys are used, as integer ids written straight into an IN
                // list. For example, keys 1 and 3 produce "and TwC_TwCNumer in (1,3)". A comma is
                // added after every key except the last.
                if (priceTypeDic != null && priceTypeDic.Count > 0)
                {
                    StringBuilder priceTypeId = new StringBuilder();
                    int index = 0;
                    IEnumerable<int> priceTypeKeys = priceTypeDic.AsEnumerable().Select(p => p.Key);

                    foreach (int id in priceTypeKeys)
                    {
                        priceTypeId.AppendFormat("{0}", id);

                        if (priceTypeKeys.Count() > 1 && index + 1 < priceTypeKeys.Count())
                        {
                            priceTypeId.Append(",");
                        }

                        index++;
                    }

                    if (priceTypeId.Length > 0)
                    {
                        sql.AppendFormat("and TwC_TwCNumer in ({0}) ",  priceTypeId);
                    }
                }

                // Same group filter as in GetArticleQuantity, with the group value passed twice
                // when subgroups are included.
                if(articleGroup != null && !String.IsNullOrWhiteSpace(articleGroup) && (!(articleGroup == "Grupa Główna" && subArticleGroup)))
                {
                    sql.Append("and Towary.twr_twrid in (select g.twg_gidnumer from cdn.twrgrupy g ");
                    sql.Append("left join CDN.TwrGrupyView on twg_grONumer=gidnumer ");
                    sql.Append("where [TwG_GIDTyp]=16 ");
                    if (subArticleGroup)
                    {
                        sql.Append(" and ( Sciezka like ? or Sciezka like ? + '\\%') ");
                        param.Add(new OdbcParameter("@ArticleGroup", articleGroup));
                        param.Add(new OdbcParameter("@ArticleGroupPath", articleGroup));
                    }
                    else
                    {
                        sql.Append(" and Sciezka like ? ");
                        param.Add(new OdbcParameter("@ArticleGroup", articleGroup));
                    }
                    sql.Append("group by g.twg_gidnumer) ");
                }

                // Keeps only articles whose Twr_TS_Mod is on or after lastSyncDate, so only
                // articles modified since then are returned.
                if (lastSyncDate.HasValue)
                {
                    sql.Append("and  [Twr_TS_Mod] >= ? ");
                    param.Add(new OdbcParameter("@LastSyncDate", lastSyncDate.Value));
                }

                if (Settings.testMode_saveSqlQuery)
                {
                    logger.Info("SqlQuery - GetArticleQuantityCount: " + sql.ToString());
                }

                // The returned table's columns come from the select argument.
                return odbc.getDataTable(sql.ToString(), param);
            }
        }



    }
}
