/*
 * Queries a SQL Server database over ODBC for groups, documents, document statuses and stored
 * files, inserts workflow tasks, hands print jobs to WelbelioWorkflowPrintService, and writes
 * article price lists as numbered XML files. Each database method opens its own AdtOdbc2
 * connection from the public connection fields, so those fields must be set before a call; no
 * other state is shared between calls. The status lookups find a header row either by id or by
 * matching a document attribute against a caller's string. They return 1 when a status was found,
 * -1 when no row or no usable value came back, and -2 when an exception was caught, with the
 * status in an out parameter.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using WelbelioWorkflow;
using WelbelioDataTransfer;
using System.Data;
using RalvoNex.Custom_Objects;
using System.Linq;
using Logger;
using System.Data.Odbc;
using System.Xml.Linq;
using System.IO;
using Newtonsoft.Json.Serialization;

namespace RalvoNex
{
    public partial class RalvoNexService
    {
        /// <summary>
        /// Connection settings read by every query method and passed to AdtOdbc2.connect with the
        /// "{SQL Server}" driver name. They are public and read at call time, so changing them
        /// after construction redirects later calls.
        /// </summary>
        public string ServerName = "";
        public string UserID = "";
        public string Password = "";
        public string Database = "";
        public string DatabaseConfiguration = "";
        public bool TrustedConnection = true;
        const char xmlNodeSpChar = '_';

        /// <summary>
        /// All arguments are optional and are stored unchecked; an instance built with the defaults
        /// keeps empty connection strings and a trusted connection until the fields are assigned.
        /// </summary>
        public RalvoNexService(string serverName = "", string userID = "", string password = "", string database = "", bool trustedConnection = true, string databaseConfiguration = "")
        {
            this.ServerName = serverName;
            this.UserID = userID;
            this.Password = password;
            this.Database = database;
            this.TrustedConnection = trustedConnection;
            this.DatabaseConfiguration = databaseConfiguration;
        }

        /// <summary>
        /// Returns the highest TwG_CzasModyfikacji among groups with TwG_GIDTyp -16, so the value
        /// moves whenever any such group row gets a newer value. MAX over no rows still yields one
        /// row holding NULL, which Field&lt;int?&gt; turns into null, so an empty group table
        /// returns null rather than throwing.
        /// </summary>
        public int? GetGroupCurrentVersion()
        {
            string sql = "SELECT MAX(TwG_CzasModyfikacji) FROM   cdn.[TwrGrupy] WITH(NOLOCK) WHERE [TwG_GIDTyp] = -16";
            using (AdtOdbc2 dtfn = new AdtOdbc2())
            {
                try
                {
                    // Connecting inside the try means disconnect runs even when connect or the
                    // query throws, before the using block disposes the object.
                    dtfn.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");
                    return dtfn.getDataTable(sql).Rows[0].Field<int?>(0);
                }
                finally
                {
                    dtfn.disconnect();
                }
            }
        }

        /// <summary>
        /// Uses the row count of Gru_Typ 31 groups as the version value. COUNT always returns one
        /// row, so the result is 0 rather than null when no groups exist. The value changes only
        /// when the number of rows changes.
        /// </summary>
        public int? GetKntGroupCurrentVersion()
        {
            string sql = "SELECT COUNT(Gru_GruID) FROM CDN.Grupy WITH(NOLOCK) WHERE Gru_Typ = 31";
            using (AdtOdbc2 dtfn = new AdtOdbc2())
            {
                try
                {
                    dtfn.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");
                    return dtfn.getDataTable(sql).Rows[0].Field<int?>(0);
                }
                finally
                {
                    dtfn.disconnect();
                }
            }
        }

        public DataTable GetGroup()
        {
            // The aliases Id, ParentId, Code and Name are the column names the returned DataTable
            // exposes. The TwG_TwGID != 0 filter drops the row whose id is zero.
            string sql = @"   SELECT TwG_GIDNumer Id, TwG_GrONumer ParentId,G.TwG_Kod Code ,TwG_Nazwa Name 
                                FROM cdn.[TwrGrupy] G WITH(NOLOCK)
                                WHERE G.[TwG_GIDTyp] = -16 AND TwG_TwGID !=0 ";
            using (AdtOdbc2 dtfn = new AdtOdbc2())
            {
                dtfn.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");
                return dtfn.getDataTable(sql);
            }
        }

        /// <summary>
        /// Returns the raw Gru_ columns of every Gru_Typ 31 group, unaliased, with one row per
        /// group.
        /// </summary>
        public DataTable GetKntGroup()
        {
            string sql = @"SELECT Gru_GruID, Gru_Nazwa, Gru_Opis FROM CDN.Grupy WITH(NOLOCK) WHERE Gru_Typ = 31";
            using (AdtOdbc2 dtfn = new AdtOdbc2())
            {
                dtfn.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");
                return dtfn.getDataTable(sql);
            }
        }

        /// <summary>
        /// True only when exactly one header of type 302 or 320 has the given id. A count of 0
        /// gives false, and a null table from getDataTable also gives false.
        /// </summary>
        public bool invoiceExists(int IdDoc)
        {
            try
            {
                using (AdtOdbc2 dtfn_about = new AdtOdbc2())
                {
                    dtfn_about.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");
                    // IdDoc is an int, so string.Format can only insert digits and an optional
                    // minus sign into the statement.
                    string ssql = string.Format("Select count(*) from CDN.TraNag with(nolock) where TrN_TypDokumentu in (302, 320) and TrN_TrNID ={0}", IdDoc);
                    DataTable aboutDT = dtfn_about.getDataTable(ssql);
                    // COUNT(*) returns a SQL int, so the value unboxes directly with the (int)
                    // cast, and Rows[0] exists whenever the table is not null.
                    if (aboutDT != null)
                        if ((int)aboutDT.Rows[0][0] == 1)
                            return true;
                        else
                            return false;
                    else
                        return false;
                }
            }
            catch
            {
                // The bare throw rethrows with the original stack, so connection and query errors
                // reach the caller unchanged.
                throw;
            }
        }

        public int AddTask(Custom_Objects.Task task)
        {
            string sql = @"
                DECLARE @taskDt TABLE(TaskId int)

                INSERT INTO[WelbelioWF].[Task]
                            (
                            [ProcessActionId]                         
                            ,[ProcessScheduleDate]                         
                            ,[ProcessObjectId]
                            ,[ProcessObjectTypeId]
                            ,[ProcessObject2Id]
                            ,[ProcessType2Id]
                            ,[SystemUserId]
                            ,[ExternalUsername] 
                            ,[ProcessPriority])
	                    OUTPUT INSERTED.Id INTO @taskDt(TaskId)
                        VALUES
                            ( 
                              (Select Id FROM [WelbelioWF].[ProcessAction] WHERE ProcessModuleId = ? AND ActionCode = ?)
                            , ? 
                            , ?
                            , ?
                            , ?
                            , ?
                            , ?
                            , ? 
                            , ?)

                SELECT TaskId FROM @taskDt";

            // The statement uses positional ? markers, so the ODBC provider binds parameters by
            // their order in this list, not by name. The two lookup values must come first,
            // followed by the eight column values in the order of the INSERT column list.
            List<OdbcParameter> parameters = new List<OdbcParameter>();
            parameters.Add(new OdbcParameter("@ProcessModuleId", task.ProcessModuleId));
            parameters.Add(new OdbcParameter("@ActionCode", task.ActionCode));
            // Each optional value is bound as DBNull.Value when absent so that the column receives
            // SQL NULL.
            if (task.ProcessScheduleDate != null)
                parameters.Add(new OdbcParameter("@ProcessScheduleDate", task.ProcessScheduleDate));
            else
                parameters.Add(new OdbcParameter("@ProcessScheduleDate", DBNull.Value));
            if (task.ProcessObjectId != null)
                parameters.Add(new OdbcParameter("@ProcessObjectId", task.ProcessObjectId.Value));
            else
                parameters.Add(new OdbcParameter("@ProcessObjectId", DBNull.Value));
            if (task.ProcessObjectTypeId != null)
                parameters.Add(new OdbcParameter("@ProcessObjectTypeId", task.ProcessObjectTypeId.Value));
            else
                parameters.Add(new OdbcParameter("@ProcessObjectTypeId", DBNull.Value));
            if (task.ProcessObject2Id != null)
                parameters.Add(new OdbcParameter("@ProcessObject2Id", task.ProcessObject2Id.Value));
            else
                parameters.Add(new OdbcParameter("@ProcessObject2Id", DBNull.Value));
            if (task.ProcessType2Id != null)
                parameters.Add(new OdbcParameter("@ProcessType2Id", task.ProcessType2Id));
            else
                parameters.Add(new OdbcParameter("@ProcessType2Id", DBNull.Value));
            if (task.SystemUserId != null)
                parameters.Add(new OdbcParameter("@SystemUserId", task.SystemUserId.Value));
            else
                parameters.Add(new OdbcParameter("@SystemUserId", DBNull.Value));
            // A username that is empty or only whitespace is stored as NULL, not as the text
            // itself.
            if (!string.IsNullOrWhiteSpace(task.ExternalUsername))
                parameters.Add(new OdbcParameter("@ExternalUsername", task.ExternalUsername));
            else
                parameters.Add(new OdbcParameter("@ExternalUsername", DBNull.Value));
            // Priority is always bound as given, with no null branch.
            parameters.Add(new OdbcParameter("@ProcessPriority", task.ProcessPriority));

            using (AdtOdbc2 dtfn = new AdtOdbc2())
            {
                dtfn.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");
                // Connect or query failures are not caught here and reach the caller. Only an
                // empty or null result maps to -3.
                DataTable result = dtfn.getDataTable(sql, parameters);

                if (result == null || result.Rows.Count == 0)
                    return -3;

                return result.Rows[0].Field<int>("TaskId");
            }
        }

        public int AddPrinting(Custom_Objects.Printing printing)
        {
            // Passes the printing fields straight through, stamps the job with the local
            // DateTime.Now, fixes the eleventh argument to false, and returns whatever Save
            // returns.
            return WelbelioWorkflow.WelbelioWorkflowPrintService.Save(printing.PrintData, printing.ObjectId, printing.ObjectTypeId, printing.Object2Id, printing.ObjectType2Id, printing.ModuleId, printing.FileName, DateTime.Now, printing.PrintingType, printing.CopiesNo, false, printing.ExternalPrinterName);
        }

        public DataTable getDocumentElementsbyId(int documentId)
        {
            using (AdtOdbc2 dtfn = new AdtOdbc2())
            {
                dtfn.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");
                // Lists the item rows of one document header. documentId is an int, so only digits
                // reach the formatted statement, and an unknown id yields an empty table.
                string ssql = string.Format(@"SELECT [TrE_TrEID],[TrE_TrNId],[TrE_Lp],[TrE_TwrNazwa],[TrE_TwrEAN],[TrE_TwrKod],[TrE_Stawka],[TrE_CenaWWD],[TrE_Waluta] FROM [CDN].[TraElem] with(nolock) WHERE TrE_TrNId = {0}", documentId);
                return dtfn.getDataTable(ssql);
            }
        }

        public int getDocumentStatusByFileName(string guid, out int status, out string errorMessage)
        {
            // Same lookup in status mode: getTrnId is false, so status receives the document state
            // and not its id.
            return getDocumentStatusByFileName(guid, out status, false, out errorMessage);
        }

        /// <summary>
        /// Finds the first type 308 header whose attribute, with code
        /// Settings.attributeName_PlikXML, has text equal to guid. With getTrnId false, status is
        /// TrN_ZwroconoCalaIlosc when that value is 2, 3 or 4, and otherwise TrN_Bufor. For
        /// example, a row with Bufor 0 and ZwroconoCalaIlosc 3 gives status 3, while Bufor 1 and
        /// ZwroconoCalaIlosc 0 gives status 1. With getTrnId true, status is the header's
        /// TrN_TrNID.
        /// </summary>
        public int getDocumentStatusByFileName(string guid, out int status, bool getTrnId, out string errorMessage)
        {
            errorMessage = string.Empty;
            status = 0;
            try
            {
                AdtOdbc2 dtfn_about = new AdtOdbc2();
                try
                {
                    dtfn_about.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");

                    string ssql = string.Empty;
                    if (!getTrnId)
                    {
                        ssql = @"select top 1 t.TrN_Bufor, TrN_NumerPelny, TrN_ZwroconoCalaIlosc from cdn.tranag t join cdn.DokAtrybuty da on da.DAt_TrNId = t.TrN_TrNID where da.DAt_Kod = ? and da.[DAt_WartoscTxt] = ? and TrN_TypDokumentu = 308 ";
                    }
                    else
                    {
                        ssql = @"select top 1 t.TrN_Bufor, TrN_NumerPelny, t.TrN_TrNID from cdn.tranag t with (nolock) join cdn.DokAtrybuty da with(nolock) on da.DAt_TrNId = t.TrN_TrNID where da.DAt_Kod = ? and da.[DAt_WartoscTxt] = ? and TrN_TypDokumentu = 308 ";
                    }
                    List<OdbcParameter> parameters = new List<OdbcParameter>();
                    parameters.Add(new OdbcParameter("@DAt_Kod", Settings.attributeName_PlikXML));
                    // A null guid is bound as an empty string, so the parameter always carries a
                    // value.
                    parameters.Add(new OdbcParameter("@DAt_WartoscTxt", guid ?? string.Empty));
                    DataTable aboutDT = dtfn_about.getDataTable(ssql, parameters);

                    if (!getTrnId)
                    {
                        if (aboutDT != null && aboutDT.Rows.Count > 0)
                        {
                            // An exception while reading or parsing the third column is swallowed
                            // so that the TrN_Bufor fallback below still runs.
                            try
                            {
                                int zwroconoCalaIlosc;
                                if (int.TryParse(aboutDT.Rows[0][2].ToString(), out zwroconoCalaIlosc))
                                {
                                    if (zwroconoCalaIlosc == 2 || zwroconoCalaIlosc == 3 || zwroconoCalaIlosc == 4)
                                    {
                                        status = zwroconoCalaIlosc;
                                        return 1;
                                    }
                                }
                            }
                            catch (Exception ex)
                            { }
                            // int.TryParse writes 0 into status when it fails, so the -1 result
                            // that follows leaves status at 0.
                            if (int.TryParse(aboutDT.Rows[0][0].ToString(), out status))
                                return 1;
                        }
                    }
                    else if (aboutDT != null && aboutDT.Rows.Count > 0)
                    {
                        // In id mode a row always counts as found. If the id does not parse,
                        // status keeps its initial 0 and the method still returns 1.
                        int trnId;
                        if (int.TryParse(aboutDT.Rows[0][2].ToString(), out trnId))
                            status = trnId;
                        return 1;
                    }


                    // Reached when no row matched, or in status mode when neither column parsed.
                    return -1;
                }
                finally
                {
                    // Dispose is used instead of disconnect; the connection is released whether
                    // the method returns a code or throws into the outer catch.
                    if (dtfn_about != null)
                        dtfn_about.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Every exception, including a failed connect, becomes -2, with the full exception
                // text in errorMessage for the caller.
                Console.WriteLine("Błąd getDocumentStatusByFileName: " + ex.Message);
                errorMessage = ex.ToString();
                return -2;
            }
        }

        /// <summary>
        /// Returns TrR_FaId from the first TraNagRelacje row with TrR_TrNid equal to
        /// externalReleaseId and TrR_FaTyp 308. Returns null when no row exists or when any
        /// exception occurs, including a DBNull in the column, because salesOrderId is assigned
        /// only after the read succeeds.
        /// </summary>
        public int? getSalesOrderIdByExternalReleaseId(int externalReleaseId)
        {
            int? salesOrderId = null;

            try
            {
                using (AdtOdbc2 dtfn_about = new AdtOdbc2())
                {
                    dtfn_about.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");

                    string ssql = string.Format(@"SELECT TOP 1
                                            	[TrR_FaId] AS SalesOrderId
                                            FROM [CDN].[TraNagRelacje] WITH(NOLOCK)
                                            WHERE TrR_TrNid = {0} AND TrR_FaTyp = 308", externalReleaseId);

                    DataTable aboutDT = dtfn_about.getDataTable(ssql);

                    if (aboutDT != null && aboutDT.Rows.Count > 0)
                    {
                        salesOrderId = aboutDT.AsEnumerable()
                            .Select(r => r.Field<int>("SalesOrderId"))
                            .ToList()
                            .FirstOrDefault();
                    }

                    return salesOrderId;

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("getSalesOrderIdByExternalReleaseId: " + ex.Message);
                return salesOrderId;
            }
        }

        /// <summary>
        /// Mirror lookup for relations with TrR_FaTyp 306. The join on TraNag keeps only relations
        /// whose related header still exists. Returns -1 when nothing matches or when an exception
        /// is caught, so callers must treat -1 as "not found".
        /// </summary>
        public int getExternalReleaseIdBySalesOrderId(int orderId)
        {
            int externalReleaseId = -1;

            try
            {
                using (AdtOdbc2 dtfn_about = new AdtOdbc2())
                {
                    dtfn_about.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");

                    string ssql = string.Format(@"SELECT TOP 1
                                            	[TrR_FaId] AS ExternalReleaseId
                                            FROM [CDN].[TraNagRelacje] WITH(NOLOCK)
                                            JOIN [CDN].[TraNag] WITH(NOLOCK) ON TrN_TrNID = [TrR_FaId]
                                            WHERE TrR_TrNid = {0} AND TrR_FaTyp = 306", orderId);

                    DataTable aboutDT = dtfn_about.getDataTable(ssql);

                    // Field<int> throws on a NULL value; the outer catch then returns the initial
                    // -1.
                    if (aboutDT != null && aboutDT.Rows.Count > 0)
                    {
                        externalReleaseId = aboutDT.AsEnumerable()
                            .Select(r => r.Field<int>("ExternalReleaseId"))
                            .FirstOrDefault();
                    }

                    return externalReleaseId;

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("getExternalReleaseIdBySalesOrderId: " + ex.Message);
                return externalReleaseId;
            }
        }

        public int getInvoiceStatusByFileName(string guid, out int status, out int docID, out string errorMessage)
        {
            // Passing null for documentTypeId drops the type filter, so a header of any document
            // type whose attribute matches guid can be returned.
            return getTraNagStatusByFileName(guid, null, out status, out docID, out errorMessage);
        }

        public int getWZStatusByOrderSalesFileName(string guid, out int status, out int docID, out string errorMessage)
        {
            status = 0;
            docID = 0;
            errorMessage = string.Empty;

            try
            {
                AdtOdbc2 dtfn_about = new AdtOdbc2();
                try
                {
                    dtfn_about.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");

                    string ssql = @"
                        DECLARE @RoId INT
                        DECLARE @WZId INT

                        SELECT TOP 1 @RoId = TrN_TrNId
                        FROM cdn.tranag t WITH(NOLOCK)
                            JOIN cdn.DokAtrybuty da WITH(NOLOCK) on da.DAt_TrNId = t.TrN_TrNID
                        WHERE da.DAt_Kod = ?
                            AND da.[DAt_WartoscTxt] = ?
                            AND t.[TrN_TypDokumentu] = 308

                        SELECT TOP 1 @WZId = TrN_TrNId
                        FROM CDN.Powiazania(@RoId, 308)
                        WHERE TrN_TypDokumentu = 306
                            AND TrN_Korekta = 0

                        SELECT top 1 t.TrN_Bufor,
                            TrN_NumerPelny,
                            TrN_ZwroconoCalaIlosc,
                            ISNULL(TrN_TrNId, 0)
                        FROM cdn.tranag t WITH(NOLOCK)
                        WHERE(
                                TrN_FaId = @RoId
                                and TrN_TypDokumentu = 306
                            )
                            OR TrN_TrNId = @WZId
                        ";

                    List<OdbcParameter> parameters = new List<OdbcParameter>();
                    parameters.Add(new OdbcParameter("@DAt_Kod", Settings.attributeName_PlikXML));
                    parameters.Add(new OdbcParameter("@DAt_WartoscTxt", guid ?? string.Empty));

                    DataTable aboutDT = dtfn_about.getDataTable(ssql, parameters);

                    // Status rules match the other lookups: TrN_ZwroconoCalaIlosc when it is 2, 3
                    // or 4, otherwise TrN_Bufor. docID is set only on the paths that return 1.
                    if (aboutDT != null && aboutDT.Rows.Count > 0)
                    {
                        try
                        {
                            int zwroconoCalaIlosc;
                            if (int.TryParse(aboutDT.Rows[0][2].ToString(), out zwroconoCalaIlosc))
                            {
                                if (zwroconoCalaIlosc == 2 || zwroconoCalaIlosc == 3 || zwroconoCalaIlosc == 4)
                                {
                                    status = zwroconoCalaIlosc;
                                    // The fourth column is wrapped in ISNULL(..., 0), so the
                                    // direct (int) unboxing never meets DBNull.
                                    docID = (int)aboutDT.Rows[0][3];
                                    return 1;
                                }
                            }
                        }
                        catch (Exception ex)
                        { }

                        if (int.TryParse(aboutDT.Rows[0][0].ToString(), out status))
                        {
                            docID = (int)aboutDT.Rows[0][3];
                            return 1;
                        }
                    }

                    return -1;
                }
                finally
                {
                    if (dtfn_about != null)
                        dtfn_about.Dispose();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Błąd getInvoiceStatusByFileName: " + ex.Message);
                errorMessage = ex.ToString();
                return -2;
            }
        }

        /// <summary>
        /// Applies the same status rules to the header with the given id. Unlike the file-name
        /// lookups it has no errorMessage output, so an exception is reported only by -2 and the
        /// console line.
        /// </summary>
        public int getTraNagStatusById(int id, int? documentTypeId, out int status)
        {
            status = 0;

            try
            {
                AdtOdbc2 dtfn_about = new AdtOdbc2();
                try
                {
                    dtfn_about.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");

                    // The id is an int, so the formatted statement only ever receives digits.
                    string ssql = string.Format(@"select top 1 t.TrN_Bufor, TrN_NumerPelny, TrN_ZwroconoCalaIlosc, isnull(TrN_TrNId,0) from cdn.tranag t with(nolock) WHERE  [TrN_TrNID] ={0} ", id);
                    DataTable aboutDT = dtfn_about.getDataTable(ssql);

                    if (aboutDT != null && aboutDT.Rows.Count > 0)
                    {
                        try
                        {
                            int zwroconoCalaIlosc;
                            if (int.TryParse(aboutDT.Rows[0][2].ToString(), out zwroconoCalaIlosc))
                            {
                                if (zwroconoCalaIlosc == 2 || zwroconoCalaIlosc == 3 || zwroconoCalaIlosc == 4)
                                {
                                    status = zwroconoCalaIlosc;
                                    return 1;
                                }
                            }
                        }
                        catch (Exception ex)
                        { }

                        if (int.TryParse(aboutDT.Rows[0][0].ToString(), out status))
                            return 1;
                    }

                    return -1;
                }
                finally
                {
                    if (dtfn_about != null)
                        dtfn_about.Dispose();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Błąd getInvoiceStatusByFileName: " + ex.Message);
                return -2;
            }
        }

        /// <summary>
        /// Same attribute lookup as the others, with an optional filter on document type. When
        /// documentTypeId is 306, the text "AND t.[TrN_TypDokumentu] = 306" is appended; when it is
        /// null, only spaces are appended, and the first matching header of any type is used. docID
        /// receives the fourth column, which ISNULL forces to be non-null.
        /// </summary>
        public int getTraNagStatusByFileName(string guid, int? documentTypeId, out int status, out int docID, out string errorMessage)
        {
            status = 0;
            docID = 0;
            errorMessage = string.Empty;

            try
            {
                AdtOdbc2 dtfn_about = new AdtOdbc2();
                try
                {
                    dtfn_about.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");


                    string ssql = string.Format(@"select top 1 t.TrN_Bufor, TrN_NumerPelny, TrN_ZwroconoCalaIlosc, isnull(TrN_TrNId,0) from cdn.tranag t with(nolock) join cdn.DokAtrybuty da  with(nolock) on da.DAt_TrNId = t.TrN_TrNID where da.DAt_Kod = ? and da.[DAt_WartoscTxt] = ? {0} ", documentTypeId.HasValue ? string.Format("  AND t.[TrN_TypDokumentu] = {0} ", documentTypeId.Value) : " ");
                    List<OdbcParameter> parameters = new List<OdbcParameter>();
                    parameters.Add(new OdbcParameter("@DAt_Kod", Settings.attributeName_PlikXML));
                    parameters.Add(new OdbcParameter("@DAt_WartoscTxt", guid ?? string.Empty));
                    DataTable aboutDT = dtfn_about.getDataTable(ssql, parameters);

                    if (aboutDT != null && aboutDT.Rows.Count > 0)
                    {
                        try
                        {
                            int zwroconoCalaIlosc;
                            if (int.TryParse(aboutDT.Rows[0][2].ToString(), out zwroconoCalaIlosc))
                            {
                                if (zwroconoCalaIlosc == 2 || zwroconoCalaIlosc == 3 || zwroconoCalaIlosc == 4)
                                {
                                    status = zwroconoCalaIlosc;
                                    docID = (int)aboutDT.Rows[0][3];
                                    return 1;
                                }
                            }
                        }
                        catch (Exception ex)
                        { }

                        // Reached when the third column is missing, does not parse, or is outside
                        // 2 to 4. A non-numeric TrN_Bufor then gives -1, with status reset to 0 by
                        // TryParse.
                        if (int.TryParse(aboutDT.Rows[0][0].ToString(), out status))
                        {
                            docID = (int)aboutDT.Rows[0][3];
                            return 1;
                        }
                    }

                    return -1;
                }
                finally
                {
                    if (dtfn_about != null)
                        dtfn_about.Dispose();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Błąd getInvoiceStatusByFileName: " + ex.Message);
                errorMessage = ex.ToString();
                return -2;
            }
        }

        /// <summary>
        /// Reads one stored binary value. A positive fileId selects the row by DAB_DABID; otherwise
        /// the row is matched by DAB_NazwaPliku, so calling with both defaults searches for an
        /// empty file name. Rows whose DAB_Wartosc is NULL are excluded, and the method returns
        /// null when no row matches.
        /// </summary>
        public byte[] getFile(int fileId = 0, string fileName = "")
        {
            byte[] bytes = null;

            using (AdtOdbc2 dtfn = new AdtOdbc2())
            {
                dtfn.connect(ServerName, UserID, Password, Database, TrustedConnection, "{SQL Server}");


                try
                {
                    string ssql = string.Empty;
                    List<OdbcParameter> parameters = new List<OdbcParameter>();
                    // The id path binds no parameters, so the empty parameter list is passed along
                    // with a statement that has no ? markers.
                    if (fileId > 0)
                        ssql = string.Format("select top 1 [DAB_Wartosc], [DAB_NazwaPliku], [DAB_Nazwa] from [CDN].[DaneBinarne] where [DAB_DABID] = {0} AND DAB_Wartosc IS NOT NULL ", fileId);
                    else
                    {
                        ssql = "select top 1 [DAB_Wartosc], [DAB_NazwaPliku], [DAB_Nazwa] from [CDN].[DaneBinarne] where [DAB_NazwaPliku] = ?  AND DAB_Wartosc IS NOT NULL ";
                        parameters.Add(new OdbcParameter("@DAB_NazwaPliku", fileName ?? string.Empty));
                    }

                    DataTable tablica = dtfn.getDataTable(ssql, parameters);
                    if (tablica != null && tablica.Rows.Count > 0)
                    {
                        // DAB_Wartosc is cast straight to byte[]; the IS NOT NULL filter keeps
                        // DBNull out of this cast.
                        bytes = (byte[])tablica.Rows[0]["DAB_Wartosc"];
                    }
                }
                finally
                {
                    // connect is outside this try, so a connection failure skips the explicit
                    // disconnect and relies on the using block's dispose.
                    dtfn.disconnect();
                }


                return bytes;
            }
        }

        /// <summary>
        /// Writes packageCount files named after saveTo with _1, _2 and so on before the extension;
        /// for example, out/prices.xml becomes out/prices_1.xml and out/prices_2.xml. Each file
        /// holds a PriceList root with one Price element per article code and a PriceTypes section.
        /// Exceptions are logged, written to a file and echoed to the console, but they are not
        /// rethrown, so callers get no failure signal.
        /// </summary>
        public void generateArticlePriceListXML(string saveTo, int packageCount, string currencyCode, string articleGroup = null, bool subArticleGroup = true, int xmlMaxItemsCount = 0, string ArticleQuantityIsZeroWithoutAttributeCode = null, Dictionary<int, string> priceTypeDic = null, DateTime? lastSyncDate = null)
        {
            string saveToDirectory = Path.GetDirectoryName(saveTo);
            string saveToFileName = Path.GetFileName(saveTo);
            string extension = Path.GetExtension(saveToFileName);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(saveToFileName);

            int xmlPrintPackageCount = 0;

            try
            {
                //Pobranie pozycji
                DataTable tdatIn = GetArticlePriceList(currencyCode, articleGroup, subArticleGroup, priceTypeDic, lastSyncDate);

                //Pogrupowanie pozycji po identyfikatorze towaru
                var xmlPrintElements = from table in tdatIn.AsEnumerable()                        
                        group table by table["ArticleCode"] into groupedTable
                        select
                           new XElement("Price",
                           new XAttribute("ArticleCode", removeInvalidXmlChars(groupedTable.Key.ToString().Trim())),
                                      from itemRow in groupedTable
                                      select new XElement("Value",
                                                     new XAttribute("Id", itemRow["PriceTypeId"].ToString().Trim()),
                                                     itemRow.Field<decimal>("CurrencyValue")
                                      )
                              );

                // xmlPrintElements is a deferred query, so it is re-evaluated for each file and
                // for each Skip. When packageCount is zero or negative, no file is written, but
                // LogArticleCodesWithWrongPriceType still runs.
                xmlPrintPackageCount = 0;
                for (; xmlPrintPackageCount < packageCount; xmlPrintPackageCount++)
                {
                    XElement xmlPrintElementsEnum = null;

                    // Splitting needs both a positive item limit and more than one package. File
                    // index i then takes the grouped articles from i*xmlMaxItemsCount onward; with
                    // a limit of 500, the third file (i = 2) skips 1000 and takes 500. Otherwise
                    // every file receives all articles.
                    if (xmlMaxItemsCount > 0 && packageCount > 1)
                    {
                        xmlPrintElementsEnum = new XElement("Prices", xmlPrintElements.Skip(xmlPrintPackageCount * xmlMaxItemsCount)
                            .Take(xmlMaxItemsCount));
                    }
                    else
                    {
                        xmlPrintElementsEnum = new XElement("Prices", xmlPrintElements);
                    }

                     

                    //Stworzenie dokumentu xml
                    XDocument xdoc = new XDocument(new XDeclaration("1.0", "utf-8", null));
                    //Ustawienie roota
                    var root = new XElement("PriceList", new XAttribute("Currecy", currencyCode), xmlPrintElementsEnum);
                    xdoc.Add(root);
                    // Rebuilt for each file from the same rows. A price type is marked net when
                    // the TwC_Typ of its first row is 1 and gross when it is 2. Any other value,
                    // including 0 from FirstOrDefault when no row has that PriceTypeId, leaves the
                    // type out of priceTypeIsNetDic. Its currency is still recorded, as null when
                    // no row exists.
                    Dictionary<int, bool> priceTypeIsNetDic = new Dictionary<int, bool>();
                    Dictionary<int, string> CurrencyDic = new Dictionary<int, string>();
                    // A null priceTypeDic is replaced by an empty dictionary, which leaves
                    // PriceTypes empty.
                    foreach (KeyValuePair<int, string> pt in priceTypeDic ?? new Dictionary<int, string>())
                    {
                        var typ = tdatIn.AsEnumerable().Where(table => table.Field<int?>("PriceTypeId") == pt.Key).Select(table => table.Field<byte>("TwC_Typ")).FirstOrDefault();
                        if (typ == 1)
                            priceTypeIsNetDic.Add(pt.Key, true);
                        else if (typ == 2)
                            priceTypeIsNetDic.Add(pt.Key, false);
                        var curr = tdatIn.AsEnumerable().Where(table => table.Field<int?>("PriceTypeId") == pt.Key).Select(table => table.Field<string>("TwC_Waluta")).FirstOrDefault();
                        CurrencyDic.Add(pt.Key, curr);
                    }
                    // Only types with a resolved TwC_Typ are listed. Their names come from
                    // priceTypeDic, trimmed, so every key here is guaranteed to exist in
                    // priceTypeDic and CurrencyDic.
                    root.Add(new XElement("PriceTypes",
                         from pt in priceTypeIsNetDic.AsEnumerable()
                         select new XElement("PriceType",
                                 new XAttribute("Id", pt.Key),
                                 new XElement("Name", priceTypeDic[pt.Key].Trim()),
                                 new XElement("IsNet", pt.Value),
                                 new XElement("Currency", CurrencyDic[pt.Key])))
                     );
                    // The suffix is the one-based package number, while the loop counter is
                    // zero-based.
                    string fileName = Path.Combine(saveToDirectory, fileNameWithoutExtension + "_" + (xmlPrintPackageCount + 1) + extension);
                    xdoc.Save(fileName);

                }

                // Runs only after every file has been saved; an exception in the loop skips it.
                LogArticleCodesWithWrongPriceType();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // The exception file uses the suffix of the package being written when the failure
                // happened, passed through GetOneWhenZero. A failure inside the loop on the second
                // file therefore produces the name that file would have had. A failure before the
                // loop leaves the counter at 0, and the suffix is then based on 1.
                String fileName = Path.Combine(saveToDirectory, fileNameWithoutExtension + "_" + GetOneWhenZero(xmlPrintPackageCount + 1) + extension);
                SaveExceptionToFile(ex, fileName);
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(Environment.NewLine + "Błąd: " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
