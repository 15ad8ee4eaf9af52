/*
 * Runs SQL over AdtOdbc2 connections to count and list articles, list employees, read a customer's
 * attributes and bank accounts, find the related document of a TraNag document, and insert or
 * update a document attribute. It also builds AResponse objects and XML reply strings. Each query
 * method opens its own AdtOdbc2 connection with the instance's ServerName, UserID, Password,
 * Database and TrustedConnection inside a using block, so no connection is shared between calls.
 * Filters are added to a StringBuilder piece by piece. String filters are embedded as literals
 * with single quotes doubled, while lastSyncDate is passed as an ODBC positional parameter.
 * Several methods log the SQL text first when Settings.testMode_saveSqlQuery is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using WelbelioDataTransfer;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Data.SqlClient;
using Logger;
using RalvoNex.Custom_Objects;

namespace RalvoNex
{
    public partial class RalvoNexService
    {
        /// <summary>
        /// Returns the number of groups produced by GROUP BY Twr_Kod, plus Mag_Symbol when
        /// forEachWarehouseSeparately is set. This is the number of distinct article codes, or of
        /// code and warehouse pairs, whose current quantity rows pass the warehouse, date, recipe
        /// and group filters. It returns 0 when the query yields no rows.
        /// </summary>
        public int GetArticleQuantityCount(
            string articleGroup = null,
            bool subArticleGroup = true,
            List<string> warehouseCodeList = null,
            bool lastTwoDays = false,
            bool forEachWarehouseSeparately = false,
            bool includeRecipeStock = false,
            int lastDayCount = 1)
        {
            // The connection is opened before the SQL is built and is disposed on both the return
            // paths and the throw path.
            using (AdtOdbc2 myConnection = new AdtOdbc2())
            {
                myConnection.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection);
                StringBuilder stringBuilder = new StringBuilder();
                // An empty list counts as no warehouses, so it gives the same filter as null: only
                // rows whose TwI_MagId is null, unless forEachWarehouseSeparately is set.
                bool hasWarehouses = warehouseCodeList != null && warehouseCodeList.Count > 0;
                // Fills the @WarehouseId table variable with the Mag_MagId values of the given
                // symbols. For example, ["A", "B'X"] becomes in ('A','B''X'). A null element
                // becomes an empty string through string.Join.
                if (hasWarehouses)
                    stringBuilder.AppendFormat("\r\n    DECLARE @WarehouseId TABLE\r\n\t(\r\n\t\tid int\r\n\t)\r\n\r\n\tINSERT INTO @WarehouseId\r\n\tSELECT Mag_MagId\r\n\tFROM\r\n\tCDN.Magazyny with(nolock)\r\n\tWHERE \r\n\tMag_Symbol in ('{0}')\r\n", string.Join("','", warehouseCodeList.Select(code => code == null ? null : code.Replace("'", "''"))));
                // The window count runs after the GROUP BY added at the end, so every grouped row
                // carries the total number of groups, and TOP 1 returns that total once.
                stringBuilder.AppendLine("SELECT TOP 1 count(*) OVER () FROM CDN.Towary Towary with(nolock) LEFT OUTER JOIN CDN.TwrIlosci Ilosci with(nolock) ON Towary.Twr_TwrId = Ilosci.TwI_TwrId ");
                if (forEachWarehouseSeparately)
                {
                    // This join exists so that the final GROUP BY and the warehouse condition
                    // further down can refer to the Mag alias.
                    stringBuilder.Append("LEFT OUTER JOIN CDN.Magazyny Mag ON mag.Mag_MagId = TwI_MagId ");
                }
                stringBuilder.AppendLine(" WHERE ");
                if (hasWarehouses)
                {
                    // The trailing AND has no space after it, so this depends on the next fragment
                    // starting with a space.
                    stringBuilder.Append(" Ilosci.TwI_MagId IN\r\n                (SELECT id\r\n                    FROM @WarehouseId) AND");
                }
                // For each quantity row, keeps only the one whose TwI_Data is the newest not later
                // than now. An article with no quantity row passes through the left join with
                // TwI_Data null.
                stringBuilder.Append(" (TwI_Data IS NULL OR Ilosci.TwI_Data = (SELECT TOP 1 Aktualne.TwI_Data FROM CDN.TwrIlosci Aktualne with(nolock) WHERE ");
                // With warehouses given, the newest row is chosen within the same warehouse, and a
                // null warehouse matches a null warehouse. Without warehouses, only the row with a
                // null warehouse counts as current.
                if (hasWarehouses)
                    stringBuilder.Append("((Ilosci.TwI_MagId IS NULL AND Aktualne.TwI_MagId IS NULL) OR  Ilosci.TwI_MagId = Aktualne.TwI_MagId) ");
                else
                    stringBuilder.Append("Aktualne.TwI_MagId is null ");
                stringBuilder.Append("AND Aktualne.TwI_TwrId = Ilosci.TwI_TwrId AND Aktualne.TwI_Data <= CURRENT_TIMESTAMP ORDER BY Aktualne.TwI_Data DESC))  ");
                // The article filters sit in this id subquery. The subquery is closed by the
                // single parenthesis appended after the group filter.
                stringBuilder.Append("AND Twr_TwrId IN (  ");
                stringBuilder.Append("SELECT DISTINCT  Towary.Twr_TwrId FROM CDN.Towary Towary ");
                stringBuilder.Append("LEFT OUTER JOIN CDN.TwrIlosci Ilosci ON Towary.Twr_TwrId = Ilosci.TwI_TwrId ");
                if (forEachWarehouseSeparately)
                {
                    stringBuilder.Append("LEFT OUTER JOIN CDN.Magazyny Mag ON mag.Mag_MagId = TwI_MagId ");
                }
                stringBuilder.Append(" WHERE ");
                // With recipe stock included, an article qualifies either as a recipe product
                // whose ingredients have matching quantity rows, or through its own quantity rows.
                // The pattern is ((Twr_TwrId IN (...)) OR (...)), and the last two parentheses are
                // closed further down.
                if (includeRecipeStock)
                {
                    stringBuilder.Append("((Twr_TwrId IN (");
                    // Inside this subquery the Ilosci alias refers to the ingredient's quantity
                    // rows, joined on PdS_twrid, not to the outer article's rows.
                    stringBuilder.Append(" SELECT DISTINCT PdR_TwrId\r\n \r\n                 FROM   CDN.ProdReceptury with(nolock)\r\n                JOIN CDN.ProdSkladniki with(nolock) ON  PdR_PdRId = PdS_PdRId");
                    if (hasWarehouses)
                        stringBuilder.Append("  AND(PdS_MagId IN (SELECT id FROM   @WarehouseId)) ");
                    stringBuilder.Append(" LEFT OUTER JOIN cdn.twrilosci Ilosci  with(nolock)\r\n                    ON PdS_twrid = Ilosci.twi_twrid");
                    stringBuilder.Append(" WHERE ");
                    if (hasWarehouses)
                        stringBuilder.Append(" Ilosci.TwI_MagId in (Select id from @WarehouseId) ");
                    else if (forEachWarehouseSeparately)
                        stringBuilder.Append(" Ilosci.TwI_MagId is not null ");
                    else
                        stringBuilder.Append(" Ilosci.TwI_MagId is null ");
                    // The date window is lastDayCount days ending now. For example, lastDayCount 3
                    // keeps TwI_Data between now minus 3 days and now. Without the flag, AND 1=1
                    // keeps the chain of conditions valid.
                    if (lastTwoDays)
                        stringBuilder.Append(" AND TwI_Data <= CURRENT_TIMESTAMP  AND TwI_Data >= DATEADD(DAY, -" + lastDayCount.ToString() + ", CURRENT_TIMESTAMP)   ");
                    else
                        stringBuilder.Append(" AND  1=1 ");
                    stringBuilder.Append(") ");
                    // This is appended only when forEachWarehouseSeparately has also added the Mag
                    // join to the enclosing subquery, which the mag alias needs.
                    if (forEachWarehouseSeparately && hasWarehouses)
                        stringBuilder.Append(" AND  mag.Mag_MagId in (Select id from @WarehouseId) ");
                    // Closes the recipe branch and opens the alternative branch, which tests the
                    // article's own quantity rows.
                    stringBuilder.Append(") OR (");
                }
                // Uses the same three-way warehouse choice as the recipe branch: listed
                // warehouses, any non-null warehouse, or only rows with a null warehouse.
                if (hasWarehouses)
                {
                    stringBuilder.Append(" Ilosci.TwI_MagId in (Select id from @WarehouseId) ");
                }
                else if (forEachWarehouseSeparately)
                {
                    stringBuilder.Append(" Ilosci.TwI_MagId is not null ");
                }
                else
                {
                    stringBuilder.Append(" Ilosci.TwI_MagId is null ");
                }
                if (lastTwoDays)
                {
                    stringBuilder.Append(" AND TwI_Data <= CURRENT_TIMESTAMP  AND TwI_Data >= DATEADD(DAY, -" + lastDayCount.ToString() + ", CURRENT_TIMESTAMP)   ");
                }
                else
                {
                    stringBuilder.Append(" AND  1=1 ");
                }
                if (includeRecipeStock)
                {
                    // Closes both the parenthesis opened before the recipe subquery and the one
                    // opened after OR.
                    stringBuilder.Append(" )) ");
                }
                // The group filter is skipped for a null or blank group, and for the literal
                // "Grupa Główna" when subArticleGroup is true.
                if (articleGroup != null && !string.IsNullOrWhiteSpace(articleGroup) && !(articleGroup == "Grupa Główna" & subArticleGroup))
                {
                    stringBuilder.Append("and Towary.twr_twrid in (select g.twg_gidnumer from cdn.twrgrupy g ");
                    stringBuilder.Append("left join CDN.TwrGrupyView on twg_grONumer=gidnumer ");
                    // Restricts the twrgrupy rows to TwG_GIDTyp 16 whose group path matches. Any %
                    // or _ in articleGroup acts as a LIKE wildcard.
                    stringBuilder.Append("where [TwG_GIDTyp]=16 ");
                    if (subArticleGroup)
                    {
                        // Matches the group itself and every group below it. For example, "A\B"
                        // gives Sciezka like 'A\B' or Sciezka like 'A\B\%'.
                        stringBuilder.AppendFormat(" and ( Sciezka like '{0}' or Sciezka like '{0}\\%') ", articleGroup.Replace("'", "''"));
                    }
                    else
                    {
                        // Without subgroups, only the exact path matches.
                        stringBuilder.AppendFormat(" and Sciezka like '{0}' ", articleGroup.Replace("'", "''"));
                    }
                    stringBuilder.Append("group by g.twg_gidnumer) ");
                }
                // Closes the Twr_TwrId IN ( subquery opened above.
                stringBuilder.Append(") ");
                string additionalGroupBy = "";
                if (forEachWarehouseSeparately)
                    additionalGroupBy = ",Mag.Mag_Symbol ";
                // Grouping by code, and also by warehouse symbol when the flag is set, is what
                // turns the window count into a count of groups.
                stringBuilder.AppendLine(" GROUP BY Towary.Twr_Kod " + additionalGroupBy);
                if (Settings.testMode_saveSqlQuery)
                    logger.Info("SqlQuery - GetArticleQuantityCount: " + stringBuilder.ToString());
                DataTable dataTable = myConnection.getDataTable(stringBuilder.ToString());
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    int result;
                    // A first cell that is not an integer raises an exception, while an empty
                    // result returns 0 below.
                    if (int.TryParse(dataTable.Rows[0][0].ToString(), out result))
                        return result;
                    throw new Exception("Błąd w funkcji GetArticleQuantityCount - nie zwrocila int");
                }
                return 0;
            }
        }

        /// <summary>
        /// Builds the same FROM, joins and WHERE clause as getArticleDT, but selects count(*). With
        /// the attribute join, an article is counted once for each matching attribute row, matching
        /// the rows getArticleDT returns. Any failure to read an integer throws.
        /// </summary>
        public int getArticleDTCount(int? lastModHour = null, string articleGroup = null, bool subArticleGroup = true, string articlesOnlyWithAttributeCode = null, DateTime? lastSyncDate = null)
        {
            // The -1 start value is never returned: the method either returns the parsed count or
            // throws.
            int result = -1;
            StringBuilder stringBuilder = new StringBuilder();

            List<OdbcParameter> parameters = new List<OdbcParameter>();

            stringBuilder.AppendFormat("select count(*) from CDN.Towary ");
            if (!string.IsNullOrWhiteSpace(articlesOnlyWithAttributeCode))
            {
                // The attribute tables are joined only when an attribute code filter is given,
                // because the DeA_Kod condition below needs them.
                stringBuilder.Append("join CDN.TwrAtrybuty on TwA_TwrId = Twr_TwrId join CDN.DefAtrybuty on DeA_DeAId = TwA_DeAId ");
            }

            // The first filter added writes "where", and every later one writes "and".
            bool whereHasBeenSet = false;

            //////// grupa 
            if (articleGroup != null && !string.IsNullOrWhiteSpace(articleGroup) && !(articleGroup == "Grupa Główna" && subArticleGroup))
            {
                // This group subquery is the same as the one in GetArticleQuantityCount, with the
                // same "Grupa Główna" exception.
                stringBuilder.Append("where twr_twrid in (select g.twg_gidnumer from cdn.twrgrupy g left join CDN.TwrGrupyView on twg_grONumer=gidnumer ");
                stringBuilder.Append("where [TwG_GIDTyp]=16 ");
                if (subArticleGroup)
                {
                    stringBuilder.AppendFormat(" and ( Sciezka like '{0}' or Sciezka like '{0}\\%') ", articleGroup.Replace("'", "''"));
                }
                else
                {
                    stringBuilder.AppendFormat(" and Sciezka like '{0}' ", articleGroup.Replace("'", "''"));
                }
                stringBuilder.Append("group by g.twg_gidnumer) ");
                whereHasBeenSet = true;
            }
            Console.WriteLine("lastModHour: {0}", lastModHour);
            // Only positive values filter. DATEDIFF counts hour boundaries crossed, so 24 keeps
            // articles whose Twr_TS_Mod lies at most 24 boundaries before now.
            if (lastModHour != null && lastModHour > 0)
            {
                if (whereHasBeenSet)
                {
                    stringBuilder.Append(" and ");
                }
                else
                {
                    stringBuilder.Append(" where ");
                    whereHasBeenSet = true;
                }
                stringBuilder.AppendFormat("Datediff(hour,Twr_TS_Mod, getdate()) <= {0} ", lastModHour);
            }
            if (lastSyncDate != null)
            {
                if (whereHasBeenSet)
                {
                    stringBuilder.Append(" and ");
                }
                else
                {
                    stringBuilder.Append(" where ");
                    whereHasBeenSet = true;
                }
                // The ? is an ODBC positional marker. It is bound by its position in parameters,
                // not by the name @LastSyncDate.
                stringBuilder.Append(" [Twr_TS_Mod] >= ? ");
                parameters.Add(new OdbcParameter("@LastSyncDate", (DateTime)lastSyncDate));
            }
            if (!string.IsNullOrWhiteSpace(articlesOnlyWithAttributeCode))
            {
                if (whereHasBeenSet)
                {
                    stringBuilder.Append(" and ");
                }
                else
                {
                    stringBuilder.Append(" where ");
                    whereHasBeenSet = true;
                }
                // The code is matched with LIKE, so % or _ in it act as wildcards.
                stringBuilder.AppendFormat(" DeA_Kod like '{0}' ", articlesOnlyWithAttributeCode.Replace("'", "''"));
            }
            if (Settings.testMode_saveSqlQuery) logger.Info("SqlQuery - getArticleDTCount: " + stringBuilder.ToString());
            Console.WriteLine("getArticleDTCount:");
            Console.WriteLine(stringBuilder.ToString());
            Console.WriteLine();
            using (AdtOdbc2 myConnection = new AdtOdbc2())
            {
                myConnection.connect(ServerName, UserID, Password, Database, TrustedConnection);
                DataTable dataTable = myConnection.getDataTable(stringBuilder.ToString(), parameters);

                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    if (int.TryParse(dataTable.Rows[0][0].ToString(), out result))
                    {
                        return result;
                    }
                }
                // This is reached for a null table, zero rows or a first cell that is not an
                // integer.
                throw new Exception("Nieudana próba pobrania");
            }
        }

        /// <summary>
        /// Returns one row per CDN.Towary article, with aliased columns, newest Twr_TS_Mod first.
        /// The left joins keep articles that have no producer, group or price row. The attribute
        /// join can repeat an article once per matching attribute. The filters must stay the same
        /// as in getArticleDTCount so that the count matches these rows.
        /// </summary>
        public DataTable getArticleDT(int? lastModHour = null,
            string articleGroup = null,
            bool subArticleGroup = true,
            string articlesOnlyWithAttributeCode = null,
            DateTime? lastSyncDate = null)
        {
            StringBuilder stringBuilder = new StringBuilder();
            List<OdbcParameter> parameters = new List<OdbcParameter>();

            // The query removes every char(0x3a) from the code. It maps Twr_NieAktywny 1 to 'True'
            // and anything else to 'False'. It maps TwC_Typ 1 to 'Net', 2 to 'Gross', and others
            // to the literal 'Uknown'. Weight is always labelled 'KG', and the last column is
            // always NULL. The price row is the one whose TwC_TwCNumer equals the article's
            // Twr_TwCNumer.
            stringBuilder.Append("SELECT \r\n" +
                            "REPLACE([Twr_Kod],char(0x3a),'') AS 'article_kod' \r\n" +
                            ",Twr_TwrId\r\n" +
                            ",Twr_Nazwa AS 'article_nazwa'\r\n" +
                            ",Twr_Stawka AS 'vat' \r\n" +
                            ",Twr_NumerKat AS 'nazwa_obca'\r\n" +
                            ",Twr_Ean AS 'ean' \r\n" +
                            ",Twr_Opis AS 'opis'\r\n" +
                            ",Prd_Nazwa AS 'producent'\r\n" +
                            ",Sciezka AS 'grupa'\r\n" +
                            ",CASE Twr_NieAktywny \r\n" +
                                "WHEN 1 THEN 'True' \r\n" +
                                "ELSE 'False' \r\n" +
                             "END AS 'archiwalny'\r\n" +
                            ",TwC_Wartosc AS 'cena_domyslna'\r\n" +
                            ",CASE TwC_Typ \r\n" +
                                "WHEN 1 THEN 'Net' \r\n" +
                                "WHEN 2 THEN 'Gross' \r\n" +
                                "ELSE 'Uknown' \r\n" +
                            "END AS 'cena_domyslna_typ' \r\n" +
                            ",TwC_Waluta AS 'cena_domyslna_waluta'\r\n" +
                            ",[Twr_WagaKG] AS 'waga'\r\n" +
                            ",'KG' AS 'waga_jm' \r\n" +
                            ",Twr_TS_Mod AS 'LastModL' \r\n" +
                            ",Twr_JM AS 'jedn_glowna' \r\n" +
							",NULL AS 'jedn_glowna_ilosc_miejsc_po_przc'\r\n" +
                        "FROM \r\n" +
                            "CDN.Towary \r\n" +
                            "LEFT JOIN CDN.Producenci ON Prd_PrdId = Twr_PrdID\r\n" +
                            "LEFT JOIN CDN.WELBELIO_fnTwrGrupyAtomStore() ON GIDNumer=[Twr_TwGGIDNumer]\r\n" +
                            "LEFT JOIN CDN.TwrCeny ON TwC_TwrID=Twr_TwrId AND TwC_TwCNumer=Twr_TwCNumer /*TwC_Typ - netto/brutto*/ ");
            // The join is appended before any WHERE text, because the filters below start the
            // WHERE clause.
            if (!string.IsNullOrWhiteSpace(articlesOnlyWithAttributeCode))
            {

                stringBuilder.Append("JOIN CDN.TwrAtrybuty ON TwA_TwrId = Twr_TwrId JOIN CDN.DefAtrybuty ON DeA_DeAId = TwA_DeAId ");

            }


            // The filter building from here down to the attribute condition follows
            // getArticleDTCount step for step.
            bool whereHasBeenSet = false;
            //////// grupa 
            if (articleGroup != null && !string.IsNullOrWhiteSpace(articleGroup) && !(articleGroup == "Grupa Główna" && subArticleGroup))
            {
                stringBuilder.Append("where twr_twrid in (select g.twg_gidnumer from cdn.twrgrupy g ");
                stringBuilder.Append("LEFT JOIN CDN.TwrGrupyView ON twg_grONumer=gidnumer ");
                stringBuilder.Append("where [TwG_GIDTyp]=16 ");
                if (subArticleGroup)
                {
                    stringBuilder.AppendFormat(" AND ( Sciezka like '{0}' or Sciezka like '{0}\\%') ", articleGroup.Replace("'", "''"));
                }
                else
                {
                    stringBuilder.AppendFormat(" AND Sciezka like '{0}' ", articleGroup.Replace("'", "''"));
                }
                stringBuilder.Append("group by g.twg_gidnumer) ");
                whereHasBeenSet = true;
            }
            if (lastModHour != null && lastModHour > 0)
            {
                if (whereHasBeenSet)
                {
                    stringBuilder.Append(" AND ");
                }
                else
                {
                    stringBuilder.Append(" where ");
                    whereHasBeenSet = true;
                }
                stringBuilder.AppendFormat("Datediff(hour,Twr_TS_Mod, getdate()) <= {0} ", lastModHour);
            }
            if (lastSyncDate != null)
            {
                if (whereHasBeenSet)
                {
                    stringBuilder.Append(" AND ");
                }
                else
                {
                    stringBuilder.Append(" where ");
                    whereHasBeenSet = true;
                }
                stringBuilder.Append(" [Twr_TS_Mod] >= ? ");
                // The DateTime value is bound to the single ? marker above. Any new ? marker must
                // be added to parameters in the same order.
                parameters.Add(new OdbcParameter("@LastSyncDate", (DateTime)lastSyncDate));
            }

            if (!string.IsNullOrWhiteSpace(articlesOnlyWithAttributeCode))
            {
                if (whereHasBeenSet)
                {
                    stringBuilder.Append(" AND ");
                }
                else
                {
                    stringBuilder.Append(" where ");
                    whereHasBeenSet = true;
                }
                stringBuilder.AppendFormat(" DeA_Kod like '{0}' ", articlesOnlyWithAttributeCode.Replace("'", "''"));
            }

            // The ORDER BY clause must come after every filter, because the WHERE and AND
            // fragments are appended in sequence.
            stringBuilder.Append("order by Twr_TS_Mod desc ");
            if (Settings.testMode_saveSqlQuery) logger.Info("SqlQuery - getArticleDT: " + stringBuilder.ToString());
            Console.WriteLine("getArticleDT:");
            Console.WriteLine(stringBuilder.ToString());
            Console.WriteLine();

            using (AdtOdbc2 myConnection = new AdtOdbc2())
            {
                myConnection.connect(ServerName, UserID, Password, Database, TrustedConnection);
                return myConnection.getDataTable(stringBuilder.ToString(), parameters);
            }
        }
        /// <summary>
        /// Lists employee rows from PracEtaty, grouped by employee fields and function name, with
        /// max(PRE_PreId) as an unnamed last column. DKM_Rodzaj = 2 is part of the join condition,
        /// so with all true an employee without a matching row still appears with a null DKM_Nazwa.
        /// </summary>
        public DataTable getEmployees(bool all)
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(@"
select PRE_PraId, PRE_Kod, PRE_Imie1, PRE_Nazwisko, PRE_Filtr, DKM_Nazwa, max(PRE_PreId)
from cdn.PracEtaty with (nolock) left join cdn.DaneKadMod with (nolock)
on PRE_ETADkmIdFunkcja = DKM_DkmId and DKM_Rodzaj = 2 ");
            // The LIKE filter also drops rows whose DKM_Nazwa is null from the left join.
            if (!all)
                stringBuilder.Append(@"where DKM_Nazwa like '%kierowc%' ");
            // DKM_Nazwa is in the GROUP BY, so an employee whose rows carry different function
            // names appears once for each name.
            stringBuilder.Append(@"group by PRE_PraId, PRE_Kod, PRE_Imie1, PRE_Nazwisko, PRE_Filtr, DKM_Nazwa
                        order by PRE_PraId");

            using (AdtOdbc2 myConnection = new AdtOdbc2())
            {
                myConnection.connect(ServerName, UserID, Password, Database, TrustedConnection);
                return myConnection.getDataTable(stringBuilder.ToString());
            }

        }

        /// <summary>
        /// Static factory that copies its arguments into an AResponse. The defaults give OK true,
        /// an empty message and null ids.
        /// </summary>
        public static Custom_Objects.AResponse getRespose(bool ok = true, string message = "", int? messageId = null, int? documentId = null, int? documentTypeId = null)
        {
            return new Custom_Objects.AResponse
            {
                Message = message,
                MessageId = messageId,
                OK = ok,
                DocumentId = documentId,
                DocumentTypeId = documentTypeId
            };
        }

        /// <summary>
        /// XDocument.ToString() leaves out the declaration, so the declaration is written first,
        /// followed by a newline.
        /// </summary>
        public static string getReturnXML(bool ok = true, string message = "", int? messageId = null)
        {
            XDocument xmlDocument = getReturnXML_XDocument(ok, message, messageId);
            return xmlDocument.Declaration.ToString() + Environment.NewLine + xmlDocument.ToString();
        }
        /// <summary>
        /// Same as the other overload, but the reply also carries a documentId element.
        /// </summary>
        public static string getReturnXML(int documentId, bool ok = true, string message = "", int? messageId = null)
        {
            XDocument xmlDocument = getReturnXML_XDocument(documentId, ok, message, messageId);
            return xmlDocument.Declaration.ToString() + Environment.NewLine + xmlDocument.ToString();
        }
        /// <summary>
        /// Produces &lt;return&gt;&lt;ok&gt;1 or
        /// 0&lt;/ok&gt;&lt;messageId/&gt;&lt;message/&gt;&lt;/return&gt;. A null messageId gives an
        /// empty messageId element, because null content is ignored.
        /// </summary>
        public static XDocument getReturnXML_XDocument(bool ok = true, string message = "", int? messageId = null)
        {
            XDocument xmlDocument = new XDocument(new XDeclaration("1.0", "utf-8", null));
            string returnOK;

            if (ok)
                returnOK = "1";
            else
                returnOK = "0";

            XElement returnElement = new XElement("return");
            XElement returnElement_ok = new XElement("ok", returnOK);
            XElement returnElement_messageId = new XElement("messageId", messageId);
            XElement returnElement_message = new XElement("message", message);

            returnElement.Add(returnElement_ok);
            returnElement.Add(returnElement_messageId);
            returnElement.Add(returnElement_message);

            xmlDocument.Add(returnElement);

            return xmlDocument;
        }
        /// <summary>
        /// Adds documentId as the fourth child, after message. For example, documentId 15 with ok
        /// false gives &lt;ok&gt;0&lt;/ok&gt; and, at the end,
        /// &lt;documentId&gt;15&lt;/documentId&gt;.
        /// </summary>
        public static XDocument getReturnXML_XDocument(int documentId, bool ok = true, string message = "", int? messageId = null)
        {
            XDocument xmlDocument = new XDocument(new XDeclaration("1.0", "utf-8", null));
            string returnOK;

            if (ok)
                returnOK = "1";
            else
                returnOK = "0";

            XElement returnElement = new XElement("return");
            XElement returnElement_ok = new XElement("ok", returnOK);
            XElement returnElement_messageId = new XElement("messageId", messageId);
            XElement returnElement_message = new XElement("message", message);
            XElement returnElement_documentId = new XElement("documentId", documentId.ToString());

            returnElement.Add(returnElement_ok);
            returnElement.Add(returnElement_messageId);
            returnElement.Add(returnElement_message);
            returnElement.Add(returnElement_documentId);

            xmlDocument.Add(returnElement);

            return xmlDocument;
        }
        /// <summary>
        /// Wraps the text in Documents, then Error, then ErrorMessage, with the declaration
        /// prepended as in getReturnXML. It uses no instance state.
        /// </summary>
        public string xmlErrorMsg(string errorMessage)
        {
            XDocument docXML = new XDocument(new XDeclaration("1.0", "utf-8", null));

            XElement dokumenty = new XElement("Documents");
            docXML.Add(dokumenty);

            XElement dokument = new XElement("Error");

            XElement naglowek = new XElement("ErrorMessage", errorMessage);
            dokument.Add(naglowek);

            dokumenty.Add(dokument);

            return docXML.Declaration.ToString() + Environment.NewLine + docXML.ToString();
        }

        /// <summary>
        /// Looks up a TraNag document with its contractor and full number, following DokRelacje
        /// from the document to its parent DokNag. The inner join to Kontrahenci means a document
        /// without a matching contractor gives no row. With several relations, only the first row
        /// is read, and with no ORDER BY that row is not fixed.
        /// </summary>
        public void checkRelationProFormaObd(int TrN_TrNID, out int? DoN_DoNID, out string Knt_Kod, out string NumerPelny)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("Select TrN_NumerPelny, Knt_Kod ,DoN_DoNID from cdn.TraNag with(nolock) left join cdn.DokRelacje with(nolock) ");
            sql.Append("on TrN_TrNID=DoR_DokumentId left join cdn.DokNag with(nolock) on DoN_DoNID=DoR_ParentId join cdn.Kontrahenci with(nolock) on TrN_PodID=Knt_KntId ");
            sql.AppendFormat("where TrN_TrNID={0}", TrN_TrNID);
            using (AdtOdbc2 myConnection = new AdtOdbc2())
            {
                myConnection.connect(ServerName, UserID, Password, Database, TrustedConnection);
                DataTable dt = myConnection.getDataTable(sql.ToString());
                // A DBNull third cell turns into an empty string, so a document without a related
                // DokNag takes the else branch. The cast needs the column to hold an int.
                if (dt.Rows.Count > 0 && !string.IsNullOrWhiteSpace(dt.Rows[0][2].ToString()))
                {
                    DoN_DoNID = (int)dt.Rows[0][2];
                    Knt_Kod = dt.Rows[0][1].ToString();
                    NumerPelny = dt.Rows[0][0].ToString();
                }
                else
                {
                    // With no row at all, all three outputs are null. With a row but no relation,
                    // the code and number still come from that row.
                    DoN_DoNID = null;
                    Knt_Kod = dt.Rows.Count > 0 ? dt.Rows[0][1].ToString() : null;
                    NumerPelny = dt.Rows.Count > 0 ? dt.Rows[0][0].ToString() : null;
                }
            }
        }

        /// <summary>
        /// Returns two columns per attribute of the given KnA_PodmiotId: DeA_Kod, and the value
        /// aliased DAt_WartoscTxt. For rows with Dea_format 4, the text is cast to int, passed to
        /// CDN.FromClarionDate and formatted with CONVERT style 120. If such a row holds
        /// non-numeric text, the cast makes the query fail.
        /// </summary>
        public DataTable getCustomerAttributes(int KntId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("select DeA_Kod,  (case Dea_format WHEN 4 THEN convert(varchar, (SELECT [CDN].[FromClarionDate] (cast(Kna_WartoscTxt AS int))), 120) else kna_WartoscTxt END) AS DAt_WartoscTxt ");
            sql.AppendFormat("from cdn.KntAtrybuty with (nolock) join cdn.DefAtrybuty with (nolock) on KnA_DeAId=DeA_DeAId  where KnA_PodmiotId={0}", KntId);
            using (AdtOdbc2 myConnection = new AdtOdbc2())
            {
                myConnection.connect(ServerName, UserID, Password, Database, TrustedConnection);
                return myConnection.getDataTable(sql.ToString());
            }
        }

        /// <summary>
        /// Lists the payment schemes of a contractor together with their bank. The inner join drops
        /// schemes with no BnkNazwy row. A null SPL_Opis becomes '', and the bank name is Nazwa1
        /// and Nazwa2 joined by a space, with trailing spaces trimmed.
        /// </summary>
        public DataTable getCustomerAccounts(int KntId)
        {
            string sql = string.Format(
@"select

    SPL_SplId,
	BNa_BNaID,
	BNa_Akronim,
    RTRIM(BNa_Nazwa1 + ' ' + BNa_Nazwa2) as BNa_Nazwa,
	SPL_RachunekNr,
	ISNULL(SPL_Opis, '') as SPL_Opis,
	SPL_IBAN,
	SPL_Reszta
from CDN.SchematPlatnosci with(nolock)join cdn.BnkNazwy with(nolock)

    on BNa_BNaID = SPL_BnaId
where SPL_PodmiotId = {0}", KntId);
            using (AdtOdbc2 myConnection = new AdtOdbc2())
            {
                myConnection.connect(ServerName, UserID, Password, Database, TrustedConnection);
                return myConnection.getDataTable(sql);
            }
        }

        /// <summary>
        /// Inserts or updates a text attribute on a TraNag document. It returns 1 after an update,
        /// 2 after an insert, -2 when no DefAtrybuty row with DeA_Typ 4 has that code, and -1 when
        /// the document does not exist. Both the code and the value are trimmed before quoting. The
        /// insert looks up DeA_DeAId by code alone.
        /// </summary>
        public int AddAtrToDoc(int TrNID, string atrCode, string atrValue)
        {
            string sql = string.Format(
 @"If exists (select * from cdn.TraNag where trn_trnID= {0})
	            begin
		            if exists (select * from cdn.DefAtrybuty where DeA_Typ=4 and DeA_Kod='{1}')
			            begin
				            if exists (select * from cdn.DokAtrybuty where DAt_TrNId={0} and DAt_Kod='{1}')
					            begin--update
						            update CDN.DokAtrybuty
						            set DAt_WartoscTxt='{2}'
						            where DAt_TrNId={0} and DAt_Kod='{1}'
						            Select 1 --zmiana wartości
					            END
				            else
					            begin--insert
						            INSERT INTO [CDN].[DokAtrybuty]
								            ([DAt_Kod]
								            ,[DAt_DeAId]
								            ,[DAt_TrNId]								
								            ,[DAt_WartoscTxt])
						            VALUES
								            ('{1}'
								            ,(select DeA_DeAId from cdn.DefAtrybuty where DeA_Kod='{1}')
								            ,{0}           
								            ,'{2}')
						            select 2 
					            END
			            END
		            else
			            begin
				            select -2--brak atrybutu o typie 4(dokument)
			            END
	            END
            else
	            begin
		            select -1--brak dokumentu
	            END",TrNID,atrCode.Trim().Replace("'","''"),atrValue.Trim().Replace("'", "''"));
            using (AdtOdbc2 myConnection = new AdtOdbc2())
            {
                myConnection.connect(ServerName, UserID, Password, Database, TrustedConnection);
                // Each branch of the batch ends in a single-value select, and its first cell is
                // cast to int.
                return (int)myConnection.getDataTable(sql).Rows[0][0];
            }
        }
    }
}
