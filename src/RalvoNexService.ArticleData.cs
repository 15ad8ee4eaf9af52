/*
 * Reads product, group, price-list, warehouse, unit and promotion data from the CDN schema over
 * ODBC and returns it as DataTables, a dictionary or a list. Each querying method opens its own
 * AdtOdbc2 with the class's connection settings, runs one SQL batch and disposes the connection
 * when its using block ends, so no connection is shared between calls. The photo, substitute and
 * attribute queries build their WHERE clause step by step, tracking whether WHERE is already
 * written. They add optional filters for a group path, an hour window and a last-sync time. The
 * three promotion queries share one join layout and differ in the promotion-type value and TPR_Typ
 * pair they accept.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using WelbelioDataTransfer;
using Logger;
using Newtonsoft.Json;

namespace RalvoNex
{
    public partial class RalvoNexService
    {
        /// <summary>
        /// Maps each price-list number (Dfc_Lp) to its name. With no rows the result is null rather
        /// than an empty dictionary, so callers must check for null. ToDictionary throws if two
        /// rows share a Dfc_Lp, and Field&lt;int&gt; throws if Dfc_Lp is NULL.
        /// </summary>
        public Dictionary<int, string> getArticlePriceListDic()
        {
            Dictionary<int, string> ret = null;

            var sqlQuery = new StringBuilder();
            sqlQuery.AppendFormat($@"SELECT Dfc_Lp, Dfc_Nazwa FROM CDN.DefCeny");

            using (AdtOdbc2 adt = new AdtOdbc2())
            {
                adt.connect(
                   ServerName, UserID, Password, Database, TrustedConnection);

                DataTable dt = adt.getDataTable(sqlQuery.ToString());

                if (dt.Rows.Count > 0)
                {
                    ret = dt.AsEnumerable().ToDictionary(
                    row => row.Field<int>(0),
                    row => row.Field<string>(1));

                }

                return ret;

            }
        }

        /// <summary>
        /// Returns the symbols of warehouses whose Mag_NieAktywny is 0, in the order the database
        /// returns them. When no warehouse qualifies the result is null, not an empty list.
        /// </summary>
        public List<string> getWarehousesActiveSymbols()
        {
            var sqlQuery = new StringBuilder();

            sqlQuery.AppendFormat($@"SELECT Mag_Symbol FROM CDN.Magazyny WHERE Mag_NieAktywny = 0");

            using (AdtOdbc2 adt = new AdtOdbc2())
            {
               adt.connect(
                   ServerName, UserID, Password, Database, TrustedConnection);

                DataTable dt = adt.getDataTable(sqlQuery.ToString());

                if (dt.Rows.Count > 0)
                {
                   // Select() with no filter gives every row, so each row contributes its first
                   // column.
                   return dt.Select().Select(dr => dr.Field<string>(0)).ToList();
                }
                return null;
            }
        }

        /// <summary>
        /// Gives the GIDNumer of a group whose Sciezka matches the argument as a LIKE pattern, or
        /// null when nothing matches. The argument is a pattern, so any % or _ in it acts as a
        /// wildcard. A null path is sent as an empty string, which matches only an empty Sciezka.
        /// </summary>
        public int? getGroupGidNumerNullable(String sciezka)
        {
            var sqlQuery = new StringBuilder();

            // TOP 1 has no ORDER BY, so when several paths match, the query does not fix which
            // group's number comes back.
            sqlQuery.AppendFormat($@"select top 1 GIDNumer from CDN.TwrGrupyView where Sciezka like ?");

            using (AdtOdbc2 adt = new AdtOdbc2())
            {
                adt.connect(
                    ServerName, UserID, Password, Database, TrustedConnection);
                DataTable dt = adt.getDataTable(sqlQuery.ToString(),
                    new List<OdbcParameter> { new OdbcParameter { ParameterName = "@Sciezka", Value = sciezka ?? string.Empty } });

                if (dt.Rows.Count > 0)
                {
                    return dt.Rows[0].Field<int?>(0);
                }

                return null;
            }
        }

        /// <summary>
        /// Turns the not-found null into 0, so a caller cannot tell a missing group from a group
        /// whose GIDNumer is 0.
        /// </summary>
        public int getGroupGidNumer(String sciezka)
        {
            return getGroupGidNumerNullable(sciezka) ?? 0;
        }

        public DataTable getArticleGroupsNameDT(string gidnumer)
        {
            return getArticleGroupsNameBaseDT(gidnumer);
        }

        /// <summary>
        /// With no product number, the shared query returns every product-to-group link.
        /// </summary>
        public DataTable getArticleGroupsNameDT()
        {
            return getArticleGroupsNameBaseDT(null);
        }

        /// <summary>
        /// Lists product-to-group links from TwrGrupy, each with the group's Sciezka and GIDNumer
        /// and the product number as id_towaru. Only groups present in the rows of
        /// CDN.WELBELIO_fntwrgrupyatomstore() survive the inner join.
        /// </summary>
        private DataTable getArticleGroupsNameBaseDT(string gidnumer)
        {
            var sqlOdbcParameters = new List<OdbcParameter>();
            var sqlQueryString = @"SELECT 
                    Sciezka
                    ,GIDNumer 
                    ,TwG_GIDNumer AS 'id_towaru'
                FROM 
                    CDN.TwrGrupy WITH(NOLOCK)
                    JOIN CDN.WELBELIO_fntwrgrupyatomstore() ON TwG_GrONumer = GIDNumer
                WHERE 
                    TwG_GIDTyp = 16 AND TwG_GrOTyp = -16";

            // A null or empty gidnumer adds no filter. Otherwise the number is sent as a string
            // parameter for the single ? placeholder.
            if (!string.IsNullOrEmpty(gidnumer))
            {
                sqlQueryString += "and TwG_GIDNumer = ? ";
                sqlOdbcParameters.Add(new OdbcParameter { ParameterName = "@GidNumer", Value = gidnumer });
            }

            using (AdtOdbc2 adt = new AdtOdbc2())
            {
                adt.connect(
                   ServerName, UserID, Password, Database, TrustedConnection);

                return adt.getDataTable(sqlQueryString, sqlOdbcParameters);
            }
        }

        /// <summary>
        /// Returns one row per product photo file with the product code, attribute name, file name
        /// and file id, sorted by product code and then file name. Optional filters narrow it to a
        /// product group, products modified within the last lastModHour hours, and products
        /// modified at or after lastSyncDate. All active filters are combined with AND.
        /// </summary>
        public DataTable getArticlePhotosNameDT(int? lastModHour = null, string articleGroup = null, bool subArticleGroup = true, DateTime? lastSyncDate = null)
        {
            var sqlQuery = new StringBuilder();
            var sqlOdbcParameters = new List<OdbcParameter>();
     
            // When this setting is on, photos come from binary data linked straight to the product
            // and attribute_name is an empty string. Otherwise they come from product attributes
            // whose definition passes the DeA_Format condition in the join, and attribute_name
            // holds the attribute code.
            if (Settings.GetPhotoWithoutAtribute)
            {
                sqlQuery.Append($@"select Twr_Kod as 'kod_towaru', '' as 'attribute_name', DAB_NazwaPliku as 'file_name',  DAB_DABID as 'file_id' from CDN.Towary ");
                sqlQuery.Append($@"join [CDN].[DaneBinarneLinki] on DBL_TwrId = Twr_TwrId and DBL_Typ = 4 ");
                sqlQuery.Append($@"join CDN.DaneBinarne on  DBL_DABID = DAB_DABID ");
            }
            else
            {
                sqlQuery.Append($@"select Twr_Kod as 'kod_towaru', DeA_Kod as 'attribute_name', DAB_NazwaPliku as 'file_name',  DAB_DABID as 'file_id' from CDN.Towary ");
                sqlQuery.Append($@"join CDN.TwrAtrybuty on TwA_TwrId = Twr_TwrId ");
                sqlQuery.Append($@"join CDN.DefAtrybuty on DeA_DeAId = TwA_DeAId ");
                sqlQuery.Append($@"join CDN.DaneBinarne on DeA_Format=5 and TwA_DABID = DAB_DABID ");
            }

            // Starts true because the helper's condition below already opens the WHERE clause.
            // Every later filter is therefore joined with " and ".
            bool andORwhere = true;
            sqlQuery.Append($@"where ");
            // The helper's text follows "where " directly, so it must form a complete condition on
            // its own.
            sqlQuery.Append(getWherePart_DAB_NazwaPliku_FOTO());

            // The filter is skipped for a null or blank group, and for "Grupa Główna" when
            // subgroups are requested. In that case no group restriction applies. "Grupa Główna"
            // with subArticleGroup false still filters, matching only products whose group path is
            // exactly that text.
            if (articleGroup != null && !String.IsNullOrWhiteSpace(articleGroup) && !(articleGroup == "Grupa Główna" && subArticleGroup))
            {
                if (andORwhere)
                {
                    sqlQuery.Append($@" and ");
                }
                else
                {
                    sqlQuery.Append($@" where ");
                    andORwhere = true;
                }

                // The subquery collects product numbers from TwrGrupy whose group, looked up in
                // TwrGrupyView by twg_grONumer, has a matching Sciezka.
                sqlQuery.Append($@"twr_twrid in (select g.twg_gidnumer from cdn.twrgrupy g ");
                sqlQuery.Append($@"left join CDN.TwrGrupyView on twg_grONumer=gidnumer ");
                sqlQuery.Append($@"where [TwG_GIDTyp]=16 ");

                // The ODBC ? placeholders are positional, so parameters must be added in the same
                // order as the ? marks appear in the text, with the date parameter last.
                if (subArticleGroup)
                {
                    sqlQuery.Append($@" and ( Sciezka like ? or Sciezka like ?) ");
                    sqlOdbcParameters.Add(new OdbcParameter { ParameterName = "@ArticleGroup", Value = articleGroup });
                    // For group "A\B" the two patterns are "A\B", which matches that group itself,
                    // and "A\B\%", which matches every path below it.
                    sqlOdbcParameters.Add(new OdbcParameter { ParameterName = "@ArticleSubGroup", Value = articleGroup + @"\%" });
                }
                else
                {
                    sqlQuery.Append($@" and Sciezka like ? ");
                    sqlOdbcParameters.Add(new OdbcParameter { ParameterName = "@ArticleGroup", Value = articleGroup });
                }

                // Grouping by product number leaves one id per product even when it sits in
                // several matching groups.
                sqlQuery.Append($@"group by g.twg_gidnumer) ");

                andORwhere = true;
            }

            // A null, zero or negative lastModHour adds no filter.
            if (lastModHour != null && lastModHour > 0)
            {
                if (andORwhere)
                {
                    sqlQuery.Append($@" and ");
                }
                else
                {
                    sqlQuery.Append($@" where ");
                    andORwhere = true;
                }

                // The hour count is inlined as a number, not as a parameter. For 24 this keeps
                // rows where DATEDIFF(hour) is at most 24, and DATEDIFF counts hour boundaries
                // crossed, not elapsed 60-minute spans.
                sqlQuery.Append($@"Datediff(hour,Twr_TS_Mod, getdate()) <= {lastModHour} ");
            }

            if (lastSyncDate != null)
            {
                if (andORwhere)
                {
                    sqlQuery.Append($" AND ");
                }
                else
                {
                    sqlQuery.Append($" where ");
                    andORwhere = true;
                }
                // The comparison is inclusive, so a product stamped exactly at lastSyncDate is
                // returned again.
                sqlQuery.Append($" [Twr_TS_Mod] >= ? ");
                sqlOdbcParameters.Add(new OdbcParameter { ParameterName = "@LastSyncDate", Value = (DateTime)lastSyncDate });
            }

            sqlQuery.Append("order by Twr_Kod, DAB_NazwaPliku ");

            // The logged text shows ? marks in place of the group and date values, because those
            // travel as parameters.
            if (Settings.testMode_saveSqlQuery)
            {
                logger.Info($@"SqlQuery - getArticlePhotosNameDT: " + sqlQuery.ToString());
            }

            using (AdtOdbc2 adt = new AdtOdbc2())
            {
               adt.connect(
                   ServerName, UserID, Password, Database, TrustedConnection);

                return adt.getDataTable(sqlQuery.ToString(), sqlOdbcParameters);
            }
        }

        /// <summary>
        /// Returns one row per product and substitute pair, with t as the product and tz as the
        /// substitute, sorted by product code. It takes the same optional group, hour and sync
        /// filters as the photo query, all applied to the product t.
        /// </summary>
        public DataTable getArticleZamiennikiDT(int? lastModHour = null, string articleGroup = null, bool subArticleGroup = true, DateTime? lastSyncDate = null)
        {
            var sqlQuery = new StringBuilder();
            var sqlOdbcParameters = new List<OdbcParameter>();

            sqlQuery.Append($@"select t.twr_kod as 'kod_towaru', tz.twr_kod as 'kod_zamiennika' from cdn.towary t ");
            sqlQuery.Append($@"join cdn.zamienniki on t.Twr_TwrId = ZAM_TwrId ");
            sqlQuery.Append($@"join cdn.towary tz on tz.Twr_TwrId  = ZAM_ZamTwrId ");

            // Starts false because this query has no base condition, so the first active filter
            // must write WHERE itself.
            bool andORwhere = false;

            if (articleGroup != null && !String.IsNullOrWhiteSpace(articleGroup) && !(articleGroup == "Grupa Główna" && subArticleGroup))
            { 
                // The group filter is the first possible condition here, so it opens the WHERE
                // clause directly.
                sqlQuery.Append($@"where t.twr_twrid in (select g.twg_gidnumer from cdn.twrgrupy g ");
                sqlQuery.Append($@"left join CDN.TwrGrupyView on twg_grONumer=gidnumer ");
                sqlQuery.Append($@"where [TwG_GIDTyp]=16 ");

                if (subArticleGroup)
                {
                    sqlQuery.Append($@" and ( Sciezka like ? or Sciezka like ?) ");
                    sqlOdbcParameters.Add(new OdbcParameter { ParameterName = "@ArticleGroup", Value = articleGroup });
                    sqlOdbcParameters.Add(new OdbcParameter { ParameterName = "@ArticleSubGroup", Value = articleGroup + @"\%" });
                }
                else
                {
                    sqlQuery.Append($@" and Sciezka like ? ");
                    sqlOdbcParameters.Add(new OdbcParameter { ParameterName = "@ArticleGroup", Value = articleGroup });
                }

                sqlQuery.Append($@"group by g.twg_gidnumer) ");

                andORwhere = true;
            }

            if (lastModHour != null && lastModHour > 0)
            {
                if (andORwhere)
                {
                    sqlQuery.Append($@" and ");
                }
                else
                {
                    sqlQuery.Append($@" where ");
                    andORwhere = true;
                }

                // The t. prefix is required because cdn.towary is joined twice. A bare Twr_TS_Mod
                // would be ambiguous between t and tz.
                sqlQuery.Append($@"Datediff(hour,t.Twr_TS_Mod, getdate()) <= {lastModHour} ");
            }

            if (lastSyncDate != null)
            {
                if (andORwhere)
                {
                    sqlQuery.Append($" AND ");
                }
                else
                {
                    sqlQuery.Append($" where ");
                    andORwhere = true;
                }
                sqlQuery.Append($" t.Twr_TS_Mod >= ? ");
                sqlOdbcParameters.Add(new OdbcParameter { ParameterName = "@LastSyncDate", Value = (DateTime)lastSyncDate });
            }

            sqlQuery.Append("order by t.twr_kod ");

            using (AdtOdbc2 adt = new AdtOdbc2())
            {
                adt.connect(
                   ServerName, UserID, Password, Database, TrustedConnection);

                return adt.getDataTable(sqlQuery.ToString(), sqlOdbcParameters);
            }
        }

        /// <summary>
        /// Returns product attributes as code, attribute name, value and file id. For binary
        /// attributes the value is the file name, and for others it is the text value.
        /// </summary>
        public DataTable getArticleAttributesDT(bool getFotos, int? lastModHour = null, string articleGroup = null, bool subArticleGroup = true, DateTime? lastSyncDate = null)
        {
            var sqlQuery = new StringBuilder();
            var sqlOdbcParameters = new List<OdbcParameter>();

            // isnull takes the file name when a DaneBinarne row matched the left join, and falls
            // back to TwA_WartoscTxt otherwise.
            sqlQuery.Append($@"select Twr_Kod as 'kod_towaru', DeA_Kod as 'attribute_name', isnull(DAB_NazwaPliku,TwA_WartoscTxt) as 'attribute_value',  DAB_DABID as 'file_id' from CDN.Towary ");
            sqlQuery.Append($@"join CDN.TwrAtrybuty on TwA_TwrId = Twr_TwrId ");
            sqlQuery.Append($@"join CDN.DefAtrybuty on DeA_DeAId = TwA_DeAId ");
            sqlQuery.Append($@"left join CDN.DaneBinarne on DeA_Format=5 and TwA_DABID = DAB_DABID ");

            bool andORwhere = false;

            // When photos are excluded, the "and" plus the helper's condition are appended while
            // the text is still inside the left join's ON. That condition therefore decides which
            // binary rows attach, not which attribute rows return. An attribute whose binary row
            // fails it keeps its row and shows its text value instead. The WHERE must come after
            // this ON text, and it drops rows whose resulting value is NULL or empty.
            if(!getFotos)
            {
                sqlQuery.Append($@"and ");
                sqlQuery.Append(getWherePart_DAB_NazwaPliku_FOTO(true));
                sqlQuery.Append($@"where len(isnull(DAB_NazwaPliku,TwA_WartoscTxt))>0 ");
                // Marks WHERE as written, so the group, hour and date filters below join with "
                // and ".
                andORwhere = true;
            }

            // This uses the same skip rule as the photo query, where "Grupa Główna" with subgroups
            // means no group restriction.
            if (articleGroup != null && !String.IsNullOrWhiteSpace(articleGroup) && !(articleGroup == "Grupa Główna" && subArticleGroup))
            {
                if (andORwhere)
                {
                    sqlQuery.Append($@" and ");
                }
                else
                {
                    sqlQuery.Append($@" where ");
                    andORwhere = true;
                }

                sqlQuery.Append($@" twr_twrid in (select g.twg_gidnumer from cdn.twrgrupy g ");
                sqlQuery.Append($@"left join CDN.TwrGrupyView on twg_grONumer=gidnumer ");
                sqlQuery.Append($@"where [TwG_GIDTyp]=16 ");

                if (subArticleGroup)
                {
                    sqlQuery.Append($@" and ( Sciezka like ? or Sciezka like ?) ");
                    sqlOdbcParameters.Add(new OdbcParameter { ParameterName = "@ArticleGroup", Value = articleGroup });
                    // For group "A\B" this adds "A\B\%", which covers every path under it.
                    sqlOdbcParameters.Add(new OdbcParameter { ParameterName = "@ArticleSubGroup", Value = articleGroup + @"\%" });
                }
                else
                {
                    sqlQuery.Append($@" and Sciezka like ? ");
                    sqlOdbcParameters.Add(new OdbcParameter { ParameterName = "@ArticleGroup", Value = articleGroup });
                }

                sqlQuery.Append($@"group by g.twg_gidnumer) ");

                andORwhere = true;
            }

            if (lastModHour != null && lastModHour > 0)
            {
                if (andORwhere)
                {
                    sqlQuery.Append($@" and ");
                }
                else
                {
                    sqlQuery.Append($@" where ");
                    andORwhere = true;
                }

                sqlQuery.Append($@"Datediff(hour,Twr_TS_Mod, getdate()) <= {lastModHour} ");
            }

            if (lastSyncDate != null)
            {
                if (andORwhere)
                {
                    sqlQuery.Append($" AND ");
                }
                else
                {
                    sqlQuery.Append($" where ");
                    andORwhere = true;
                }
                sqlQuery.Append($" [Twr_TS_Mod] >= ? ");
                // This is the last ? in the text, so its parameter is added last.
                sqlOdbcParameters.Add(new OdbcParameter { ParameterName = "@LastSyncDate", Value = (DateTime)lastSyncDate });
            }

            sqlQuery.Append("order by Twr_Kod ");

            using (AdtOdbc2 adt = new AdtOdbc2())
            {
                adt.connect(
                   ServerName, UserID, Password, Database, TrustedConnection);

                return adt.getDataTable(sqlQuery.ToString(), sqlOdbcParameters);
            }
        }

        /// <summary>
        /// Returns product codes from non-archived product cards, optionally with each product's
        /// full group name, sorted by code. The connection is opened before the query text is
        /// built.
        /// </summary>
        public DataTable GetAtricleGroup( string articleGroup = null, bool subArticleGroup = true, bool withGroupName = true)
        {
            using (var adt = new AdtOdbc2())
            {
                adt.connect(
                    ServerName, UserID, Password, Database, TrustedConnection);

                var sqlQuery = new StringBuilder();
                var sqlOdbcParameters = new List<OdbcParameter>();

                sqlQuery.Append($@"select Twr_Kod as 'articleCode' ");
               
                // The comparison is exact and case-sensitive. For "Grupa Główna" the query returns
                // every non-archived code once, without a groupName column, whatever
                // subArticleGroup and withGroupName say.
                if (articleGroup == "Grupa Główna")
                {
                    sqlQuery.Append($@"from cdn.twrkarty " +
                                    "where twr_archiwalny=0 " +
                                    "group by Twr_Kod ");
                }
                else
                {
                    // With the group name included, a product belonging to several groups yields
                    // one row per group.
                    if (withGroupName)
                        sqlQuery.Append($@", CDN.TwrGrupaPelnaNazwa(g.TwG_GrONumer) as 'groupName' ");

                    sqlQuery.Append($@"from cdn.twrkarty ");
                    sqlQuery.Append($@"join cdn.TwrGrupy g on Twr_GIDTyp=TwG_GIDTyp AND Twr_GIDNumer=TwG_GIDNumer  ");
                    sqlQuery.Append($@"where twr_archiwalny=0 and TwG_GIDTyp=16 ");

                    // A null or empty group adds no name filter, so every non-archived product
                    // that has a group link is returned.
                    if ((articleGroup != null) && (articleGroup.Length > 0))
                    {
                        sqlQuery.Append($@"and (CDN.TwrGrupaPelnaNazwa(g.TwG_GrONumer) like ? ");
                        sqlOdbcParameters.Add(new OdbcParameter { ParameterName = "@ArticleGroup", Value = articleGroup });

                        if (subArticleGroup)
                        {
                            sqlQuery.Append($@"or CDN.TwrGrupaPelnaNazwa(g.TwG_GrONumer) like ? ");
                            // The subgroup pattern uses "/" as its separator. For "A/B" it adds
                            // "A/B/%", matched against the full group name from TwrGrupaPelnaNazwa
                            // rather than against Sciezka.
                            sqlOdbcParameters.Add(new OdbcParameter { ParameterName = "@ArticleSubGroup", Value = articleGroup + "/%" });
                        }

                        sqlQuery.Append($@") ");
                    }

                    // Without the name column, grouping by Twr_Kod collapses a product linked to
                    // several groups into one row.
                    if (!withGroupName)
                        sqlQuery.Append($@"group by Twr_Kod ");

                }

                sqlQuery.Append($@"order by Twr_Kod ");

                return adt.getDataTable(sqlQuery.ToString(), sqlOdbcParameters);
            }
        }

        /// <summary>
        /// Returns alternative units per product, with TwJZ_JMPrzelicznikL as nominator and
        /// TwJZ_JMPrzelicznikM as denominator. decimalPlaces and isDefault are NULL on every row. A
        /// null list returns the units of all products. A list of 1000 or more ids also adds no
        /// WHERE, so the whole table comes back and any narrowing is left to the caller.
        /// </summary>
        public DataTable getArticlesAdditionalUnits(List<int> articleIds)
        {
            using (var adt = new AdtOdbc2())
            {
                adt.connect(
                   ServerName, UserID, Password, Database, TrustedConnection);

                StringBuilder sqlQuery = new StringBuilder();

                var sqlQueryString = @"
                SELECT
                	TwJZ_TwrID AS 'articleId'
                	,TwJZ_JM AS 'unitCode' 
                	,TwJZ_JMPrzelicznikL AS 'nominator' 
                	,TwJZ_JMPrzelicznikM AS 'denominator'
                    ,NULL AS 'decimalPlaces'
                    ,NULL AS 'isDefault'
                FROM 
                	CDN.TwrJMZ WITH(NOLOCK)";

               if (articleIds != null && articleIds.Count == 0)
                {
                    sqlQueryString += " WHERE 1 = 0"; //pusta lista towarow: bez wierszy
                }
               else if (articleIds != null && articleIds.Count < 1000)
                {
                    // The ids are inlined as integer literals. For [5, 12] this appends " WHERE
                    // TwJZ_TwrID IN (5,12)".
                    sqlQueryString += $@" WHERE TwJZ_TwrID IN ({String.Join(",", articleIds.Select(n => n.ToString()).ToArray())})";
                }

                sqlQuery.Append(sqlQueryString);

                return adt.getDataTable(sqlQuery.ToString());
            }
        }

        /// <summary>
        /// Returns promotion id and product code pairs for sets of promotions that are current and
        /// have PRM_Stan = 1. Only ZstPromocje rows with ZPR_TwrTyp above 0 pass the join to
        /// product cards.
        /// </summary>
        public DataTable GetZestawyDlaPromocji()
        {

            using (AdtOdbc2 adt = new AdtOdbc2())
            {
                adt.connect(
                    ServerName, UserID, Password, Database, TrustedConnection);

                StringBuilder sqlQuery = new StringBuilder();

                sqlQuery.Append($@"select  ZPR_PrmID as 'promotionId',twr_kod as 'articleCode' from cdn.PrmKarty ");
                sqlQuery.Append($@"join cdn.ZstPromocje on PRM_Id=ZPR_PrmID ");
                sqlQuery.Append($@"join cdn.twrkarty  on  Twr_GIDFirma=ZPR_TwrFirma and Twr_GIDTyp=ZPR_TwrTyp and  Twr_GIDNumer=ZPR_TwrNumer and ZPR_TwrTyp>0  ");
                // PRM_DataOd and PRM_DataDo are compared with the number of seconds since
                // 1990-01-01 at the server's current time. A promotion counts as current when that
                // count lies between them, inclusive.
                sqlQuery.Append($@"where PRM_DataOd<=DATEDIFF(SECOND, '1990-01-01', GETDATE()) and PRM_DataDo>=DATEDIFF(SECOND, '1990-01-01', GETDATE()) and PRM_Stan=1 ");

                return adt.getDataTable(sqlQuery.ToString());
            }
        }

        /// <summary>
        /// Returns current quantity-gift promotions, those whose TYP_PROMOCJI attribute is
        /// GRATIS_ILOSC. Each row gives the threshold, the quantity, the multiplication flag, and
        /// the product or group the row applies to.
        /// </summary>
        public DataTable GetPromotionsProductsGratis(string articleGroup = null, bool subArticleGroup = true, string articleCodeListIn = null)
        {
            using (var adt = new AdtOdbc2())
            {
                adt.connect(
                    ServerName, UserID, Password, Database, TrustedConnection);

                StringBuilder sqlQuery = new StringBuilder();

                
                // The two T-SQL variables look up attribute class ids by name within the same
                // batch, so the whole text must run as one command. If a class name is not found,
                // its variable is NULL and the joins on it match nothing, which leaves an empty
                // result.
                sqlQuery.Append($@"declare @atrId_PrM as int set @atrid_PrM = (select Atk_ID from CDN.AtrybutyKlasy where AtK_Nazwa='PROM_MULTI') ");
                sqlQuery.Append($@"declare @atrId_TypP as int set @atrId_TypP = (select Atk_ID from CDN.AtrybutyKlasy where AtK_Nazwa='TYP_PROMOCJI') ");

                sqlQuery.Append($@"SELECT prm_id as 'promotionId', ");

                sqlQuery.Append($@"TPR_Prog as 'from', TPR_Wartosc as 'quantity', ");
                // Only an attribute value of exactly 'TAK' gives 'yes'. Any other value gives
                // 'no'.
                sqlQuery.Append($@"isnull(case a_PrM.Atr_Wartosc when 'TAK' then 'yes' else 'no' end ,'no') as 'multiplication',   ");
                sqlQuery.Append($@"t.twr_kod as 'main_items' ");
                sqlQuery.Append($@",case TwG_GIDNumer when 0 then 'Grupa Główna' else CDN.TwrGrupaPelnaNazwa(g.TwG_GIDNumer) end 'main_items_group' ");                

                sqlQuery.Append($@"FROM cdn.PrmKarty pk  ");
                sqlQuery.Append($@"join [CDN].[TwrPromocje] p on PRM_Id=TPR_PrmId ");
                // This inner join keeps only promotions whose type attribute, on the promotion
                // object, equals GRATIS_ILOSC.
                sqlQuery.Append($@"join [CDN].[Atrybuty] a_TypP on 5104=a_TypP.Atr_ObiTyp and p.TPR_TwrFirma=a_TypP.Atr_ObiFirma and p.TPR_PrmId=a_TypP.Atr_ObiNumer and a_TypP.Atr_ObiLp =0 and a_TypP.Atr_AtkId = @atrId_TypP and a_TypP.Atr_Wartosc='GRATIS_ILOSC'  ");
                // This is an inner join, so a promotion without a PROM_MULTI attribute is left out
                // entirely.
                sqlQuery.Append($@"join [CDN].[Atrybuty] a_PrM on 5104=a_PrM.Atr_ObiTyp and p.TPR_TwrFirma=a_PrM.Atr_ObiFirma and p.TPR_PrmId=a_PrM.Atr_ObiNumer and a_PrM.Atr_ObiLp =0 and a_PrM.Atr_AtkId = @atrid_PrM  ");
                // A TwrPromocje row points either at a product (TPR_TwrTyp above 0) or at a group
                // (TPR_TwrTyp 0 or below). Only one of these two left joins fills in, so
                // main_items is NULL on group rows.
                sqlQuery.Append($@"left join cdn.twrkarty t on  Twr_GIDNumer=TPR_TwrNumer and TPR_TwrTyp>0  ");
                sqlQuery.Append($@"left join cdn.TwrGrupy g on  TwG_GIDTyp=TPR_TwrTyp AND TwG_GIDNumer=TPR_TwrNumer and P.TPR_TwrTyp<=0  ");
                // This limits rows to TPR_Typ 2 or 6 and to promotions assigned to the customer
                // group with acronym 'Grupa Główna'.
                sqlQuery.Append($@"join cdn.KntPromocje on PRM_Id=KPR_PrmId and (TPR_Typ=2 or TPR_Typ=6) ");
                sqlQuery.Append($@"join cdn.KntGrupy on KnG_GIDTyp=KPR_KntTyp AND KnG_GIDNumer=KPR_KntNumer and KPR_KntTyp<0 and KnG_Akronim = 'Grupa Główna' ");

                sqlQuery.Append($@"where a_PrM.atr_id is not null ");
                // Promotions must also be linked to one of the two listed company-structure nodes
                // and have PRM_Stan = 1.
                sqlQuery.Append($@"and pk.prm_id in (select PRM_Id FROM cdn.PrmKarty join cdn.FrsPromocje on PRM_Id=FPR_PrmId join cdn.FrmStruktura on FRS_Id=FPR_FrsId and FRS_Nazwa in ('Biuro-LAND Sp. z o.o.', 'HANDEL') where PRM_Stan=1 group by prm_id) ");

                sqlQuery.Append($@"and pk.PRM_DataOd<=DATEDIFF(SECOND, '1990-01-01', GETDATE()) and pk.PRM_DataDo>=DATEDIFF(SECOND, '1990-01-01', GETDATE()) ");              
                // Grouping on every output source column collapses identical rows that the joins
                // repeat.
                sqlQuery.Append($@"group by prm_id, TwG_GIDNumer, twr_kod,  TPR_Prog, PRM_Akronim, a_TypP.Atr_Wartosc, a_PrM.Atr_Wartosc,TPR_Wartosc  ");
                // ORDER BY can use the select aliases here because T-SQL resolves them at that
                // stage.
                sqlQuery.Append($@"order by  main_items_group, main_items ");

                return adt.getDataTable(sqlQuery.ToString());
            }
        }

        /// <summary>
        /// Returns current quantity-discount promotions, those with type RABAT and TPR_Typ 1 or 5,
        /// along with code, threshold, multiplication flag, product or group, and the discount
        /// value from TPR_Wartosc. Results are sorted by promotion id, then group, then product.
        /// </summary>
        public DataTable GetPromotionsQuantityDiscount(string articleGroup = null, bool subArticleGroup = true, string articleCodeListIn = null)
        {
            using (var adt = new AdtOdbc2())
            {
                adt.connect(
                    ServerName, UserID, Password, Database, TrustedConnection);

                StringBuilder sqlQuery = new StringBuilder();

                
                sqlQuery.Append($@"declare @atrId_PrM as int set @atrid_PrM = (select Atk_ID from CDN.AtrybutyKlasy where AtK_Nazwa='PROM_MULTI') ");
                sqlQuery.Append($@"declare @atrId_TypP as int set @atrId_TypP = (select Atk_ID from CDN.AtrybutyKlasy where AtK_Nazwa='TYP_PROMOCJI')  ");

                // Because the type join below accepts only 'RABAT', the type column is
                // 'quantity_discount' on every row this query returns.
                sqlQuery.Append($@"SELECT prm_ID AS 'promotionID', PRM_Akronim as 'promotionCode', TPR_Prog as 'from', isnull(case a_PrM.Atr_Wartosc when 'TAK' then 'yes' else 'no' end ,'no') as 'multiplication',  case a_TypP.Atr_Wartosc when 'RABAT' then 'quantity_discount' when 'GRATIS_WART' then 'amount_gratis' when 'GRATIS_ILOSC' then 'products_gratis' else 'uknown' end as 'type', t.twr_kod as 'main_items' ,case g.TwG_GIDNumer when 0 then 'Grupa Główna' else CDN.TwrGrupaPelnaNazwa(g.TwG_GIDNumer) end 'main_items_group', TPR_Wartosc as 'discount'  ");

                sqlQuery.Append($@"FROM cdn.PrmKarty pk ");
                sqlQuery.Append($@"join [CDN].[TwrPromocje] p on PRM_Id=TPR_PrmId ");
                sqlQuery.Append($@"join [CDN].[Atrybuty] a_TypP on 5104=a_TypP.Atr_ObiTyp and p.TPR_TwrFirma=a_TypP.Atr_ObiFirma and p.TPR_PrmId=a_TypP.Atr_ObiNumer and a_TypP.Atr_ObiLp =0 and a_TypP.Atr_AtkId = @atrId_TypP and a_TypP.Atr_Wartosc='RABAT'  ");
                sqlQuery.Append($@"join [CDN].[Atrybuty] a_PrM on 5104=a_PrM.Atr_ObiTyp and p.TPR_TwrFirma=a_PrM.Atr_ObiFirma and p.TPR_PrmId=a_PrM.Atr_ObiNumer and a_PrM.Atr_ObiLp =0 and a_PrM.Atr_AtkId = @atrid_PrM  ");
                sqlQuery.Append($@"left join cdn.twrkarty t on  Twr_GIDNumer=TPR_TwrNumer and TPR_TwrTyp>0  ");
                sqlQuery.Append($@"left join cdn.TwrGrupy g on  TwG_GIDTyp=TPR_TwrTyp AND TwG_GIDNumer=TPR_TwrNumer and P.TPR_TwrTyp<=0 ");
                // This query uses the TPR_Typ pair 1 or 5, where the two gift queries use 2 or 6.
                sqlQuery.Append($@"join cdn.KntPromocje on PRM_Id=KPR_PrmId and (TPR_Typ=1 or TPR_Typ=5) ");
                sqlQuery.Append($@"join cdn.KntGrupy on KnG_GIDTyp=KPR_KntTyp AND KnG_GIDNumer=KPR_KntNumer and KPR_KntTyp<0 and KnG_Akronim = 'Grupa Główna'");

                sqlQuery.Append($@"where a_PrM.atr_id is not null ");
                sqlQuery.Append($@"and pk.prm_id in (select PRM_Id FROM cdn.PrmKarty join cdn.FrsPromocje on PRM_Id=FPR_PrmId join cdn.FrmStruktura on FRS_Id=FPR_FrsId and FRS_Nazwa in ('Biuro-LAND Sp. z o.o.', 'HANDEL') where PRM_Stan=1 group by prm_id) ");

                sqlQuery.Append($@"and pk.PRM_DataOd<=DATEDIFF(SECOND, '1990-01-01', GETDATE()) and pk.PRM_DataDo>=DATEDIFF(SECOND, '1990-01-01', GETDATE()) ");
                sqlQuery.Append($@"group by prm_ID, TwG_GIDNumer, twr_kod,  TPR_Prog, PRM_Akronim, a_TypP.Atr_Wartosc, a_PrM.Atr_Wartosc,TPR_Wartosc  ");
                sqlQuery.Append($@"order by promotionID, main_items_group, main_items ");

                return adt.getDataTable(sqlQuery.ToString());
            }
        }

        /// <summary>
        /// Returns the database server's current time rather than this machine's clock. That is the
        /// same clock behind the GETDATE() comparisons in the queries above.
        /// </summary>
        public DateTime GetDateTimeSql()
        {
            using (var adt = new AdtOdbc2())
            {
                adt.connect(
                    ServerName, UserID, Password, Database, TrustedConnection);


                DataTable dt = adt.getDataTable($@" SELECT GETDATE() ");


                return (DateTime)dt.Rows[0][0];
            }
        }

        /// <summary>
        /// This matches the quantity-gift query except that it keeps promotions of type
        /// GRATIS_WART. It also sorts by promotion id before group and product.
        /// </summary>
        public DataTable GetPromotionsAmountGratis(string articleGroup = null, bool subArticleGroup = true, string articleCodeListIn = null)
        {
            using (var adt = new AdtOdbc2())
            {
                adt.connect(
                    ServerName, UserID, Password, Database, TrustedConnection);

                StringBuilder sqlQuery = new StringBuilder();

                
                sqlQuery.Append($@"declare @atrId_PrM as int set @atrid_PrM = (select Atk_ID from CDN.AtrybutyKlasy where AtK_Nazwa='PROM_MULTI') ");
                sqlQuery.Append($@"declare @atrId_TypP as int set @atrId_TypP = (select Atk_ID from CDN.AtrybutyKlasy where AtK_Nazwa='TYP_PROMOCJI') ");

                sqlQuery.Append($@"SELECT prm_ID AS 'promotionID', TPR_Prog as 'from', TPR_Wartosc as 'quantity', ");
                sqlQuery.Append($@"isnull(case a_PrM.Atr_Wartosc when 'TAK' then 'yes' else 'no' end ,'no') as 'multiplication',   ");
                sqlQuery.Append($@"t.twr_kod as 'main_items' ,case TwG_GIDNumer when 0 then 'Grupa Główna' else CDN.TwrGrupaPelnaNazwa(g.TwG_GIDNumer) end 'main_items_group' ");

                sqlQuery.Append($@"FROM cdn.PrmKarty pk  ");
                sqlQuery.Append($@"join [CDN].[TwrPromocje] p on PRM_Id=TPR_PrmId ");
                // This join's type value is the only filter that separates these rows from the
                // GRATIS_ILOSC ones, since both queries accept TPR_Typ 2 or 6.
                sqlQuery.Append($@"join [CDN].[Atrybuty] a_TypP on 5104=a_TypP.Atr_ObiTyp and p.TPR_TwrFirma=a_TypP.Atr_ObiFirma and p.TPR_PrmId=a_TypP.Atr_ObiNumer and a_TypP.Atr_ObiLp =0 and a_TypP.Atr_AtkId = @atrId_TypP and a_TypP.Atr_Wartosc='GRATIS_WART'  ");
                sqlQuery.Append($@"join [CDN].[Atrybuty] a_PrM on 5104=a_PrM.Atr_ObiTyp and p.TPR_TwrFirma=a_PrM.Atr_ObiFirma and p.TPR_PrmId=a_PrM.Atr_ObiNumer and a_PrM.Atr_ObiLp =0 and a_PrM.Atr_AtkId = @atrid_PrM  ");
                sqlQuery.Append($@"left join cdn.twrkarty t on  Twr_GIDNumer=TPR_TwrNumer and TPR_TwrTyp>0  ");
                sqlQuery.Append($@"left join cdn.TwrGrupy g on  TwG_GIDTyp=TPR_TwrTyp AND TwG_GIDNumer=TPR_TwrNumer and P.TPR_TwrTyp<=0  ");
                sqlQuery.Append($@"join cdn.KntPromocje on PRM_Id=KPR_PrmId and (TPR_Typ=2 or TPR_Typ=6) ");
                sqlQuery.Append($@"join cdn.KntGrupy on KnG_GIDTyp=KPR_KntTyp AND KnG_GIDNumer=KPR_KntNumer and KPR_KntTyp<0 and KnG_Akronim = 'Grupa Główna' ");

                sqlQuery.Append($@"where a_PrM.atr_id is not null ");
                sqlQuery.Append($@"and pk.prm_id in (select PRM_Id FROM cdn.PrmKarty join cdn.FrsPromocje on PRM_Id=FPR_PrmId join cdn.FrmStruktura on FRS_Id=FPR_FrsId and FRS_Nazwa in ('Biuro-LAND Sp. z o.o.', 'HANDEL') where PRM_Stan=1 group by prm_id) ");

                sqlQuery.Append($@"and pk.PRM_DataOd<=DATEDIFF(SECOND, '1990-01-01', GETDATE()) and pk.PRM_DataDo>=DATEDIFF(SECOND, '1990-01-01', GETDATE()) ");
                sqlQuery.Append($@"group by  prm_ID,TwG_GIDNumer, twr_kod,  TPR_Prog, PRM_Akronim, a_TypP.Atr_Wartosc, a_PrM.Atr_Wartosc,TPR_Wartosc  ");
                sqlQuery.Append($@"order by  prm_ID, main_items_group, main_items ");

                return adt.getDataTable(sqlQuery.ToString());
            }

        }

        public DataTable GetArticleRelationship(string articleGroup = null, bool subArticleGroup = true, string articleCodeListIn = null)
        {
            throw new Exception("Not implemented for Optima");
        }
    }
}
