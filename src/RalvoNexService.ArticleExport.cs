/*
 * Exports article data from the database behind this service into XML files and answers a few
 * small lookup queries. The two generators write a stock-quantity list and a full article offer.
 * Each reads its rows through the partial class's query helpers, builds LINQ to XML elements row
 * by row, and saves them as "name_N.ext" next to the given path. When xmlMaxItemsCount is
 * positive, the output is split into chunks of that size; otherwise one file is written. On
 * failure, an error document is written under the same naming scheme instead. The lookup methods
 * each open their own AdtOdbc2 connection, run one fixed query and return null when no rows come
 * back.
 */
using WelbelioDataTransfer;
using Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml;
using AlpolInterface;
using System.Data.SqlClient;

namespace RalvoNex
{
    public partial class RalvoNexService 
    {
        #region artykuły


        /// <summary>
        /// Loguje artykuly ktore maja artykuł z ceną innego typu niz podstawowy
        /// </summary>
        private void LogArticleCodesWithWrongPriceType()
        {
            // Reads only the Twr_Kod column of each returned row, so the result is the article
            // codes alone. When it is empty, nothing is logged.
            var wrongPriceTypeTable = GetArticleCodesWithWrongPriceType().AsEnumerable().Select(table => table.Field<string>("Twr_Kod"));

            if (wrongPriceTypeTable.Any())
            {
                // The codes are joined with commas into the message, and a separate exception
                // carries the short text, so both reach the logger.
                logger.Error("WebServiceOptima istnieją towary z błędnym typem ceny." +
                    "Kody towarów " + string.Join(",", wrongPriceTypeTable.ToArray()),
                    new Exception("WebServiceOptima istnieją towary z błędnym typem ceny w Optimie."));
            }
        }

        /// <summary>
        /// Ilość dni od 2000 roku
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public int DaysFromMilenium(DateTime date)
        {
            // Dates before this are rejected, so the result is never negative.
            DateTime milenium = new DateTime(2000, 1, 1);
            if (date < milenium)
            {
                throw new Exception("DaysFromMilenium nie można podać daty z przed rokiem 2000");
            }

            // TimeSpan.Days counts only whole days, so the time of day is dropped; for example,
            // 2000-01-31 18:00 gives 30.
            return (date - milenium).Days;
        }

        /// <summary>
        /// Pobiera ilość artykułów dla których są pobierane stany
        /// </summary>
        /// <param name="saveTo"></param>
        /// <param name="articleGroup"></param>
        /// <param name="subArticleGroup"></param>
        /// <param name="xmlMaxItemsCount"></param>
        /// <param name="ArticleQuantityIsZeroWithoutAttributeCode"></param>
        /// <param name="warehouseCodeList"></param>
        /// <param name="lastTwoDays"></param>
        /// <param name="forEachWarehouseSeparately"></param>
        /// <param name="includeRecipeStock">synchronizuj magazyn WPROWADZONEGO PARAGONU NA MAGAZYN</param>
        public int generateArticleQuantityListXMLCount(string saveTo, string articleGroup = null, bool subArticleGroup = true, int xmlMaxItemsCount = 0, string ArticleQuantityIsZeroWithoutAttributeCode = null, List<string> warehouseCodeList = null, bool lastTwoDays = false, bool forEachWarehouseSeparately = false, bool includeRecipeStock = false, int lastDayCount = 1)
        {
            // Uses the same filters as the list generator, but passes true in the eighth position
            // so that the query returns a count rather than article rows.
            var quantityDt = GetArticleQuantity(articleGroup, subArticleGroup, ArticleQuantityIsZeroWithoutAttributeCode, warehouseCodeList, lastTwoDays, forEachWarehouseSeparately, includeRecipeStock, true, lastDayCount);

            // A null table or one without rows means nothing matched, and the method falls through
            // to 0.
            if(quantityDt != null && quantityDt.Rows.Count > 0)
            {
                // Only the first cell of the first row is read. Anything that does not parse as an
                // int is reported as an error rather than turned into 0.
                if(int.TryParse(quantityDt.Rows[0][0].ToString(), out int quantityCount))
                {
                    return quantityCount;
                }
                throw new Exception($"Błąd w funkcji GetArticleQuantityCount - nie zwrocila int");
            }

            return 0;
        }


        /// <summary>
        /// Pobiera ilosc artykułów do listy
        /// </summary>
        /// <param name="saveTo"></param>
        /// <param name="articleGroup"></param>
        /// <param name="subArticleGroup"></param>
        /// <param name="xmlMaxItemsCount"></param>
        /// <param name="ArticleQuantityIsZeroWithoutAttributeCode"></param>
        /// <param name="warehouseCodeList"></param>
        /// <param name="lastTwoDays"></param>
        /// <param name="forEachWarehouseSeparately"></param>
        /// <param name="includeRecipeStock">synchronizuj magazyn WPROWADZONEGO PARAGONU NA MAGAZYN</param>
        public void generateArticleQuantityListXML(string saveTo, string articleGroup = null, bool subArticleGroup = true, int xmlMaxItemsCount = 0, string ArticleQuantityIsZeroWithoutAttributeCode = null, List<string> warehouseCodeList = null, bool lastTwoDays = false, bool forEachWarehouseSeparately = false, bool includeRecipeStock = false, int lastDayCount = 1)
        {
            // The target path is only used as a template: files are written as dir/name_N.ext, so
            // "C:/out/stock.xml" becomes "C:/out/stock_1.xml", "C:/out/stock_2.xml", and so on.
            string dir = Path.GetDirectoryName(saveTo);
            string fileName = Path.GetFileName(saveTo);
            string ex = Path.GetExtension(fileName);
            string nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            // Counts the files saved so far; it also chooses the index of the error file in the
            // catch block.
            int xmlFilesCount = 0;

            try
            {
                Console.WriteLine($"{ DateTime.Now.ToString()} Pobieranie stanów magazynowych dla artykułów...");

                // Passes false in the eighth position, so the rows hold per-article data rather
                // than a count. The columns are read by position below: 0 code, 1 quantity, 2
                // unit, 5 warehouse.
                DataTable quantityDt = GetArticleQuantity(articleGroup, subArticleGroup, ArticleQuantityIsZeroWithoutAttributeCode, warehouseCodeList, lastTwoDays, forEachWarehouseSeparately, includeRecipeStock, false, lastDayCount);

                #region Dodaje stany z paragonu do stanu magazynnowego na bazie

                // Stays null outside BELMETIA mode, which turns off the receipt adjustment in the
                // loop.
                Dictionary<int, decimal> productQuantityOnReceipt = null;

                if (CustomerMode == CustomerModes.BELMETIA)
                {
                    productQuantityOnReceipt = GetArticleQuantityFromRecipt();
                }

                #endregion

                if (quantityDt != null && quantityDt.Rows.Count > 0)
                {

                    int quantityCount = 0;
                    var xml = new XElement("Articles");
                    for (int i = 0; i < quantityDt.Rows.Count; i++)
                    {
                        var row = quantityDt.Rows[i];
                        var article = new XElement("Article");

                        // The cast needs column 1 to hold a decimal value for every row.
                        decimal quantity = (decimal)row[1];

                        #region Dodaje stany z paragonu do stanu magazynnowego na bazie

                        // Only a zero stock is adjusted. If the article appears on a receipt with
                        // a positive quantity, the exported quantity becomes exactly 1, not the
                        // receipt amount.
                        if (productQuantityOnReceipt != null && quantity == decimal.Zero)
                        {
                            int productId = row.Field<int>("Twr_TwrId");
                            if (productQuantityOnReceipt.ContainsKey(productId) && productQuantityOnReceipt[productId] > decimal.Zero)
                            {
                                quantity = decimal.One;
                            }
                        }

                        #endregion

                        // The warehouse element is written only when quantities come per
                        // warehouse; then one article code can appear once for each warehouse.
                        if (forEachWarehouseSeparately)
                        {
                            article.Add(new XElement("code", row[0].ToString()),
                                      new XElement("quantity", quantity),
                                      new XElement("unit", row[2].ToString()),
                                      new XElement("mag", row[5].ToString()));
                        }
                        else
                        {
                            article.Add(new XElement("code", row[0].ToString()),
                                      new XElement("quantity", quantity),
                                      new XElement("unit", row[2].ToString()));
                        }

                        xml.Add(article);

                        quantityCount++;

                        // In chunked mode, a file is saved either when the chunk is full or on the
                        // last row. With a limit of 100 and 250 rows, this writes _1 and _2 with
                        // 100 articles each and _3 with 50.
                        if (xmlMaxItemsCount > 0)
                        {
                            if (quantityCount >= xmlMaxItemsCount || i + 1 == quantityDt.Rows.Count)
                            {
                                xmlFilesCount++;
                                string saveAS = Path.Combine(dir, nameWithoutExtension + "_" + xmlFilesCount.ToString() + ex);
                                xml.Save(saveAS);
                                // A fresh root is started and the counter reset, so the next
                                // article opens the next file.
                                xml = new XElement("Articles");
                                quantityCount = 0;
                            }
                        }
                    }

                    // Without a limit, all articles go to a single file with index 1.
                    if (xmlMaxItemsCount <= 0)
                    {
                        xmlFilesCount++;
                        string saveAS = Path.Combine(dir, nameWithoutExtension + "_" + xmlFilesCount.ToString() + ex);
                        xml.Save(saveAS);
                    }
                    Console.WriteLine($"{ DateTime.Now.ToString()} Zakończono generownaie stanów magazynowych dla artykułów...");
                }
                else
                    throw new Exception("Brak artykułów na bazie");
            }
            catch (Exception ex1)
            {
                logger.Error(ex1);

                // GetOneWhenZero gives index 1 when nothing was saved yet. Otherwise the error
                // file takes the index of the last saved chunk and overwrites that file; for
                // example, it becomes stock_2.xml after two chunks.
                string saveAS = Path.Combine(dir, nameWithoutExtension + "_" + GetOneWhenZero(xmlFilesCount).ToString() + ex);
                SaveExceptionToFile(ex1, saveAS);

                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(Environment.NewLine + "Błąd: " + ex1.Message);

            }
        }

        private void SaveExceptionToFile(Exception ex, string saveAS)
        {
            // Wraps the full exception text, including the stack trace, into the return document
            // built by getReturnXML_XDocument with false and -3. It is then saved at the given
            // path.
            XDocument xmlDoc = getReturnXML_XDocument(false, ex.ToString(), -3);
            xmlDoc.Save(saveAS);
        }


        private int GetOneWhenZero(int value)
        {
            // Keeps a file index at 1 or above, so an error that occurs before any file was saved
            // still lands in name_1.
            if (value == 0)
                return 1;

            return value;
        }

        private static string removeInvalidXmlChars(string content)  //aby uniknac bledu : Exception from HRESULT: 0xC00CE508
        {
            // Keeps only the characters that XmlConvert.IsXmlChar accepts, so control characters
            // such as U+0001 are dropped. Surrogate halves also fail that check, so characters
            // stored as surrogate pairs are removed as well.
            return new string(content.Where(ch => XmlConvert.IsXmlChar(ch)).ToArray());
        }

        /// <summary>
        /// generuje xml za pomoca linq to xml - atrybuty dynamiczne czyli wszystkie co zdefiniowane w module
        /// </summary>
        /// <param name="saveTo">C:/test.xml dodaje indeks xmlMaxItemsCount</param>
        /// <param name="lastModHour">ile godzin wstecz pobrać artykuly</param>
        public void generateArticleListXML(string saveTo, Dictionary<string, string> articleGroupReplaceDic, int? lastModHour = null, string articleGroup = null, bool subArticleGroup = true, int xmlMaxItemsCount = 0, string articlesOnlyWithAttributeCode = null, StringCollection articleHiddenAttributes = null, DateTime? lastSyncDate = null)
        {
            // Holds the code of the article being processed, so the catch block can print it. It
            // is reset at the start of each iteration.
            string lastArticleKod = string.Empty;
            string dir = Path.GetDirectoryName(saveTo);
            string fileName = Path.GetFileName(saveTo);
            string ex = Path.GetExtension(fileName);
            string nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            int xmlFilesCount = 0;

            try
            {
                DateTime startDate = DateTime.Now;
                DateTime date;

                date = DateTime.Now;
                Console.WriteLine(date.ToString() + " Pobieranie artykułów...");

                // The main article rows. The attribute, substitute, photo and group tables below
                // are fetched once as whole tables, and each article's rows are then picked from
                // them in memory.
                DataTable articleDT = getArticleDT(lastModHour, articleGroup, subArticleGroup, articlesOnlyWithAttributeCode, lastSyncDate);

                if (articleDT != null && articleDT.Rows.Count > 0)
                {
                    // The ids are collected first because the auxiliary-unit query takes the full
                    // list of articles.
                    var twrIds = new List<int>();

                    foreach (DataRow row in articleDT.Rows)
                    {
                        twrIds.Add(row.Field<int>("Twr_TwrId"));
                    }

                    date = DateTime.Now;
                    Console.WriteLine(date.ToString() + " Pobieranie atrybutów...");
                    DataTable articleAttrCN = getArticleAttributesDT(false, lastModHour, null, true, lastSyncDate);

                    date = DateTime.Now;
                    Console.WriteLine(date.ToString() + " Pobieranie zamienników...");
                    DataTable articleZamCN = getArticleZamiennikiDT(lastModHour, null, true, lastSyncDate);

                    date = DateTime.Now;
                    Console.WriteLine(date.ToString() + " Pobieranie zdjęć...");
                    DataTable articlePhotoNameCN = getArticlePhotosNameDT(lastModHour, null, true, lastSyncDate);

                    date = DateTime.Now;
                    Console.WriteLine(date.ToString() + " Pobieranie grup...");
                    DataTable articleGroupCN = getArticleGroupsNameDT();

                    date = DateTime.Now;
                    Console.WriteLine(date.ToString() + " Pobieranie jednostek pomocniczych...");
                    var articleAuxiliaryUnitCn = getArticlesAdditionalUnits(twrIds);


                    date = DateTime.Now;
                    Console.WriteLine(date.ToString() + " Generowanie XML...");

                    // The cursor position is saved so that the progress counter below is rewritten
                    // in place on each row.
                    int cursorLeft = System.Console.CursorLeft;
                    int cursorTop = System.Console.CursorTop;
                    StringBuilder sb = new StringBuilder();


                    int articleCount = 0;

                    // The declaration says utf-8 to match the writer used when saving, which uses
                    // UTF8Encoding(false) and therefore writes no byte-order mark.
                    XDocument xmlDoc = new XDocument(new XDeclaration("1.0", "utf-8", null));
                    XElement offer = new XElement("offer");
                    xmlDoc.Add(offer);
                    XElement items = new XElement("items");
                    offer.Add(items);

                    for (int i = 0; i < articleDT.Rows.Count; i++)
                    {
                        lastArticleKod = string.Empty;
                        XElement articleRow = new XElement("item");
                        // The item is attached to the items element before it is filled, so
                        // everything added later is part of the document that gets saved.
                        items.Add(articleRow);

                        //update progress
                        sb.Length = 0; //czyscimy
                        // Rewinds to the saved position and overwrites "i/N". The trailing spaces
                        // blank out leftover characters from a longer earlier value.
                        System.Console.SetCursorPosition(cursorLeft, cursorTop);
                        System.Console.Write(sb.AppendFormat("{0}/{1}   ", i + 1, articleDT.Rows.Count));

                        DataRow dataRow = articleDT.Rows[i];

                        // getString returns "" for a missing column or a DBNull, so the code is
                        // never null here.
                        string article_Kod = getString(dataRow, "article_kod");
                        lastArticleKod = article_Kod;
                        // The raw code goes into the XML before the quotes are doubled, so the
                        // file keeps the original text.
                        articleRow.Add(new XElement("akronim", removeInvalidXmlChars(article_Kod)));

                        if (article_Kod.Contains("'")) //wtedy trzeba podwoic ' aby dopasowac not ze zmiennymi
                        {
                            // DataTable.Select filter strings use single-quoted literals, so a
                            // quote inside the code is doubled; for example, AB'C becomes AB''C.
                            article_Kod = article_Kod.Replace("'", "''");
                        }


                        // These three tables are matched on kod_towaru. Groups and units below are
                        // matched on the numeric article id instead.
                        DataRow[] filesPhotoRows = articlePhotoNameCN.Select("kod_towaru='" + article_Kod + "'");
                        DataRow[] attributeRows = articleAttrCN.Select("kod_towaru='" + article_Kod + "'");
                        DataRow[] zamRows = articleZamCN.Select("kod_towaru='" + article_Kod + "'");

                        articleRow.Add(new XElement("symbol", removeInvalidXmlChars(getString(dataRow, "nazwa_obca"))));
                        articleRow.Add(new XElement("ean", getString(dataRow, "ean")));
                        articleRow.Add(new XElement("name", removeInvalidXmlChars(getString(dataRow, "article_nazwa"))));
                        articleRow.Add(new XElement("desc", removeInvalidXmlChars(getString(dataRow, "opis"))));

                        #region grupa
                        string group = getString(dataRow, "grupa");
                        
                        if (articleGroupReplaceDic != null)
                        {
                            // The replacements run in the dictionary's enumeration order, and each
                            // one works on the result of the previous ones. A later key can
                            // therefore match text that an earlier value inserted.
                            foreach (var key in articleGroupReplaceDic)
                            {
                                group = group.Replace(key.Key, key.Value);
                            }
                        }

                        articleRow.Add(new XElement("group", group));
                        
                        #region grupy z idem

                        string twrId = getString(dataRow, "Twr_TwrId");
                        if (!string.IsNullOrWhiteSpace(twrId))
                        {
                            // DataTable.Select returns an empty array when nothing matches. In
                            // that case an empty groups element is still written for the article.
                            var articleGroupRows = articleGroupCN.Select("id_towaru='" + twrId + "'"); //pobiera grupy dodaje do towaru
                            if (articleGroupRows != null)
                            {
                                XElement groupsElement = new XElement("groups");
                                articleRow.Add(groupsElement);

                                foreach (var row in articleGroupRows.AsEnumerable())
                                {
                                    // A group without a GIDNumer is written as a plain path.
                                    // Otherwise the number goes into an Id attribute.
                                    if (string.IsNullOrWhiteSpace(getString(row, "GIDNumer")))
                                    {
                                        groupsElement.Add(new XElement("group", getString(row, "Sciezka")));
                                    }
                                    else
                                    {
                                        groupsElement.Add(new XElement("group", getString(row, "Sciezka"), new XAttribute("Id", getString(row, "GIDNumer"))));
                                    }
                                }
                            }
                        }

                        #endregion


                        #region grupy maja byc jak w systemie www Biżuteria/Typ produktu x/Produkt

                        if (CustomerMode == CustomerModes.BELMETIA)
                        {
                            // Attribute rows are read by position: column 1 is the attribute code
                            // and column 2 its value. Only the first RODZAJ PRODUKTU value is
                            // used.
                            var typProduktu = attributeRows.AsEnumerable()
                                                .Where(a => a.Field<string>(1) == "RODZAJ PRODUKTU")
                                                .Select(a => a.Field<string>(2))
                                                .FirstOrDefault();

                            if (!string.IsNullOrWhiteSpace(typProduktu))
                            {
                                typProduktu = $" / BIŻUTERIA/ {typProduktu}";
                                // The extra group element is added only when it differs from the
                                // main group, ignoring case and surrounding spaces. A value of X
                                // gives " / BIŻUTERIA/ X".
                                if (typProduktu.ToUpper().Trim() != group.ToUpper().Trim())
                                {
                                    articleRow.Add(new XElement("group", typProduktu));
                                }
                            }
                        }

                        #endregion

                        #endregion

                        articleRow.Add(new XElement("producer", getString(dataRow, "producent")));
                        // Decimal separators from culture formatting are turned into dots, so
                        // "12,50" is written as 12.50. vat and weight below do the same.
                        articleRow.Add(new XElement("price", getString(dataRow, "cena_domyslna").Replace(",", ".")));
                        articleRow.Add(new XElement("priceUnit", getString(dataRow, "cena_domyslna_waluta")));
                        articleRow.Add(new XElement("priceType", getString(dataRow, "cena_domyslna_typ")));
                        articleRow.Add(new XElement("vat", getString(dataRow, "vat").Replace(",", ".")));
                        articleRow.Add(new XElement("weight", getString(dataRow, "waga").Replace(",", ".")));
                        articleRow.Add(new XElement("weightUnit", getString(dataRow, "waga_jm")));
                        articleRow.Add(new XElement("deleted", getString(dataRow, "archiwalny")));
                        articleRow.Add(new XElement("mainUnit", getString(dataRow, "jedn_glowna")));
                        articleRow.Add(new XElement("mainUnitDecimalPlaces", getString(dataRow, "jedn_glowna_ilosc_miejsc_po_przc")));

                        // This filter compares numbers, so the id is not quoted, unlike the code
                        // filters above.
                        var additionUnitRows = articleAuxiliaryUnitCn.Select("articleId = " + twrId.ToString()); //pobiera jednostki dodatkowe

                        if (additionUnitRows != null && additionUnitRows.Length > 0)
                        {
                            XElement additionalUnitsElement = new XElement("additionalUnits");
                            int unitNumber = 0;

                            foreach (var unitRow in additionUnitRows)
                            {
                                unitNumber++;

                                // The units are numbered in row order as unit1, unit2 and so on,
                                // so each unit gets its own element name.
                                XElement unitNextXml = new XElement($"unit{unitNumber}");
                                unitNextXml.Add(new XElement("code", getString(unitRow, "unitCode")));
                                unitNextXml.Add(new XElement("nominator", getString(unitRow, "nominator").Replace(",", ".")));
                                unitNextXml.Add(new XElement("denominator", getString(unitRow, "denominator")));
                                unitNextXml.Add(new XElement("decimalPlaces", getString(unitRow, "decimalPlaces")));
                                unitNextXml.Add(new XElement("isDefault", getString(unitRow, "isDefault")));

                                additionalUnitsElement.Add(unitNextXml);
                            }

                            articleRow.Add(additionalUnitsElement);
                        }


                        XElement photosElement = new XElement("photos");
                        articleRow.Add(photosElement);

                        int photoNumber = 0;
                        foreach (var fileRow in filesPhotoRows)
                        {
                            photoNumber++;
                            // The photo elements are numbered photo1, photo2 and so on. The file
                            // name is wrapped in CDATA, so characters such as & need no escaping.
                            photosElement.Add(new XElement(string.Format("photo{0}", photoNumber),
                                 new XAttribute("fileId", getString(fileRow, "file_id")),
                                 new XCData(getString(fileRow, "file_name"))));
                        }

                        // Stays empty when the article has no waga attribute, and then an empty
                        // priority element is written.
                        string priorityAttributeCode = string.Empty;

                        XElement attributesElement = new XElement("attributes");
                        articleRow.Add(attributesElement);
                        foreach (var attrRow in attributeRows)
                        {
                            // An attribute whose code is on the hidden list is left out of the
                            // export entirely, including the waga branch below.
                            if (articleHiddenAttributes != null && articleHiddenAttributes.Contains(attrRow[1].ToString()))
                            {
                                continue;  //wstrzymujemy synchronizacje wszystkich atrybutow jakie sa na liscie articleHiddenAttributes
                            }

                            if (attrRow[1].ToString() == "waga")
                            {
                                // The waga attribute is not written as an attribute; its value
                                // goes to the priority element instead. If several rows match, the
                                // last one wins.
                                priorityAttributeCode = attrRow[2].ToString();
                            }
                            else if (string.IsNullOrWhiteSpace(getString(attrRow, "file_id")))
                            {
                                // The element name is the attribute code made into a legal XML
                                // name. The unchanged code is kept in the code attribute, so the
                                // receiver can still match on it.
                                attributesElement.Add(new XElement(
                                        convertToXmlNoodName(attrRow[1].ToString()),
                                        new XAttribute("code", attrRow[1].ToString()),
                                        removeInvalidXmlChars(attrRow[2].ToString()))
                                    );
                            }
                            else
                            {
                                // Attributes that reference a file also carry that file's id, read
                                // from column 3.
                                attributesElement.Add(new XElement(convertToXmlNoodName(attrRow[1].ToString()),
                                    new XAttribute("fileId", attrRow[3].ToString()),
                                    new XAttribute("code", attrRow[1].ToString()),
                                    removeInvalidXmlChars(attrRow[2].ToString()))
                                    );
                            }
                        }

                        articleRow.Add(new XElement("priority", priorityAttributeCode)); //dodaje priorytet ktory pobral sie w cn jako atrybut

                        XElement relatedItemsElement = new XElement("relatedItems");
                        articleRow.Add(relatedItemsElement);
                        foreach (var row in zamRows)
                        {
                            // Each substitute is written by the value in column 1 of its row.
                            relatedItemsElement.Add(new XElement("relatedItem", row[1].ToString()));
                        }

                        articleCount++;

                        if (xmlMaxItemsCount > 0)
                        {
                            // Chunking works as in the quantity export. With a limit of 500 and
                            // 1200 articles, the files are _1 and _2 with 500 each and _3 with
                            // 200.
                            if (articleCount >= xmlMaxItemsCount || i + 1 == articleDT.Rows.Count)
                            {
                                xmlFilesCount++;
                                string saveAS = Path.Combine(dir, nameWithoutExtension + "_" + xmlFilesCount.ToString() + ex);

                                using (StreamWriter fs = new StreamWriter(saveAS, false, new UTF8Encoding(false)))
                                {
                                    xmlDoc.Save(fs);
                                }

                                // The document is rebuilt from scratch, so the next chunk gets its
                                // own declaration and offer/items roots.
                                xmlDoc = new XDocument(new XDeclaration("1.0", "utf-8", null));
                                offer = new XElement("offer");
                                xmlDoc.Add(offer);
                                items = new XElement("items");
                                offer.Add(items);
                                articleCount = 0;
                            }
                        }


                    }

                    // Without a limit, the single document is saved once after the loop as _1, and
                    // its path is printed.
                    if (xmlMaxItemsCount <= 0)
                    {
                        xmlFilesCount++;
                        string saveAS = Path.Combine(dir, nameWithoutExtension + "_" + xmlFilesCount.ToString() + ex);

                        using (StreamWriter fs = new StreamWriter(saveAS, false, new UTF8Encoding(false)))
                        {
                            xmlDoc.Save(fs);
                        }
                        Console.WriteLine(saveAS);
                    }

                    // Ends the progress line so that later console output starts on a new line.
                    Console.WriteLine();
                }
                else Console.Out.WriteLine("brak artykułów");

                // Reports the total row count and the elapsed minutes; for example, 150 seconds is
                // shown as 2.5.
                logger.Info($"Zapisano poprawnie {articleDT.Rows.Count} towarow (czas pracy:{(DateTime.Now - startDate).TotalMinutes.ToString("0.##")}min)");
                
            }
            catch (Exception ex1)
            {
                logger.Error(ex1);

                // As in the quantity export, the error document goes to _1 or overwrites the last
                // saved chunk.
                string saveAS = Path.Combine(dir, nameWithoutExtension + "_" + GetOneWhenZero(xmlFilesCount).ToString() + ex);
                SaveExceptionToFile(ex1, saveAS);

                Console.WriteLine(Environment.NewLine + "Błąd: " + ex1.Message);
                Console.WriteLine(Environment.NewLine + "Błąd ST: " + ex1.StackTrace);
                if (ex1.InnerException != null)
                {
                    Console.WriteLine(Environment.NewLine + "Błąd IE: " + ex1.InnerException.Message);
                }
                // Printed after the error details. It identifies the article whose processing
                // failed, or is empty when the failure came before the loop or before that row's
                // code was read.
                Console.WriteLine("Ostatni kod towaru: " + lastArticleKod);
            }
        }

        /// <summary>
        /// convert to legal xml node name
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string convertToXmlNoodName(string text)
        {
            // Colons are replaced first, so that no namespace prefix can form. The loop then
            // handles every other character.
            string res = text.Replace(':', xmlNodeSpChar);
            foreach (var c in text)
            {
                try
                {
                    // Each character is checked behind xmlNodeSpChar, so it is judged as a
                    // non-first name character. A failing character is replaced everywhere it
                    // occurs in the result.
                    XmlConvert.VerifyNCName(xmlNodeSpChar + c.ToString());
                }
                catch (Exception)
                {
                    res = res.Replace(c, xmlNodeSpChar);
                }
            }
            // A name may allow a character that still cannot start it, such as a digit. In that
            // case the first character is replaced, so "2kolor" becomes xmlNodeSpChar followed by
            // "kolor". An empty string is returned unchanged.
            if (res.Length > 0 && !XmlConvert.IsStartNCNameChar(res[0]))
            {
                res = xmlNodeSpChar + res.Substring(1);
            }
            return res;
        }

        public static string getString(DataRow dataRow, string colName)
        {
            // A missing column yields "" instead of an exception, and a DBNull value also converts
            // to "".
            return dataRow.Table.Columns.Contains(colName) ? dataRow[colName].ToString() : string.Empty;
        }

        private StringBuilder getWherePart_DAB_NazwaPliku_FOTO(bool notLike = false)
        {
            // With notLike false, this produces "(DAB_NazwaPliku like '%.BMP' or ... like
            // '%.TIFF')". With true, it produces the negated form, joined with and, which by De
            // Morgan matches exactly the names not covered by the positive form.
            string nt = string.Empty;
            string condition;
            if (notLike)
            {
                nt = "not ";
                condition = "and";
            }
            else
            {
                condition = "or";
            }
            StringBuilder sb = new StringBuilder();
            // The fragment is wrapped in parentheses, so it can be combined with other conditions
            // without changing operator precedence.
            sb.AppendFormat("(DAB_NazwaPliku {0} like '%.BMP' ", nt);
            sb.AppendFormat("{1} DAB_NazwaPliku {0} like '%.DIB' ", nt, condition);
            sb.AppendFormat("{1} DAB_NazwaPliku {0} like '%.JPG' ", nt, condition);
            sb.AppendFormat("{1} DAB_NazwaPliku {0} like '%.JPEG' ", nt, condition);
            sb.AppendFormat("{1} DAB_NazwaPliku {0} like '%.CDR' ", nt, condition);
            sb.AppendFormat("{1} DAB_NazwaPliku {0} like '%.GIF' ", nt, condition);
            sb.AppendFormat("{1} DAB_NazwaPliku {0} like '%.PNG' ", nt, condition);
            sb.AppendFormat("{1} DAB_NazwaPliku {0} like '%.TIF' ", nt, condition);
            sb.AppendFormat("{1} DAB_NazwaPliku {0} like '%.TIFF') ", nt, condition);
            return sb;
        }

        /// <summary>
        /// Sklad - lista wydrukow FS
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, string> getFSPrints()
        {
            // Passes the FS process id to getPrints.
            return getPrints((int)PrintProcesID.FS);
        }

        /// <summary>
        /// Sklad - lista wydrukow WZ
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, string> getWZPrints()
        {
            // Passes the WZ process id to getPrints.
            return getPrints((int)PrintProcesID.WZ);
        }

        public Dictionary<int, string> getPrints(int printProcessId)
        {
            Dictionary<int, string> result = null;
            StringBuilder sb = new StringBuilder();
            // The process id is formatted into the query text. Each row pairs a print id with "set
            // name - print name".
            sb.AppendFormat(@"SELECT DISTINCT
                                    Wdr_ID
                                    ,WdZ_Nazwa + ' - ' + Wdr_Nazwa 
                               FROM 
                                    CDN.WdrPodlaczeniaZestawow 
                                    INNER JOIN CDN.WdrPodlaczeniaWydrukow ON WdPW_WdZID = WdPZ_WdZID
                                    INNER JOIN CDN.Wydruki ON WdPW_WdrID = Wdr_ID
                                    INNER JOIN CDN.WdrZestawy ON WdPW_WdZID = WdZ_ID
                                WHERE
                                    WdPZ_ProcID = {0}", printProcessId);


            using (AdtOdbc2 conn = new AdtOdbc2())
            {
                // This method connects with DatabaseConfiguration, while the lookups below use
                // Database.
                conn.connect(this.ServerName, this.UserID, this.Password, this.DatabaseConfiguration, this.TrustedConnection);

                DataTable dataTable = conn.getDataTable(sb.ToString());
                if (dataTable.Rows.Count > 0)
                {
                    // If one Wdr_ID comes back with two different set names, DISTINCT keeps both
                    // rows and ToDictionary throws on the duplicate key.
                    return dataTable.AsEnumerable().ToDictionary(row => row.Field<int>(0),
                                        row => row.Field<string>(1));
                }
                else
                {
                    // result is still null here, so callers get null rather than an empty
                    // dictionary when nothing matches.
                    return result;
                }
            }
        }


        public List<string> getDocumentAttributesCodes()
        {
            StringBuilder sb = new StringBuilder();
            // Reads the codes of attribute definitions with DeA_Typ 4; getArticlesAttributesCodes
            // runs the same query with type 1.
            sb.AppendFormat(@"SELECT DeA_Kod fROM CDN.DefAtrybuty WHERE DeA_Typ = 4");


            using (AdtOdbc2 conn = new AdtOdbc2())
            {
                conn.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection);

                DataTable dataTable = conn.getDataTable(sb.ToString());
                if (dataTable.Rows.Count > 0)
                {
                    return dataTable.AsEnumerable().Select(dr => dr.Field<string>(0)).ToList();
                }
                else
                {
                    // No rows gives null, not an empty list, so callers have to check for null.
                    // The three lookups below behave the same way.
                    return null;
                }
            }
        }

        public List<string> getCustomerGroupsNames()
        {
            StringBuilder sb = new StringBuilder();
            // Returns only the names of groups with Gru_Typ 31.
            sb.AppendFormat(@"SELECT Gru_Nazwa FROM CDN.Grupy WHERE Gru_Typ = 31");


            using (AdtOdbc2 conn = new AdtOdbc2())
            {
                conn.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection);

                DataTable dataTable = conn.getDataTable(sb.ToString());
                if (dataTable.Rows.Count > 0)
                {
                    return dataTable.AsEnumerable().Select(dr => dr.Field<string>(0)).ToList();
                }
                else
                {
                    return null;
                }
            }
        }


        public List<string> getGroups()
        {
            StringBuilder sb = new StringBuilder();
            // Returns every group path from the view, in whatever order the server returns them.
            sb.AppendFormat(@"select Sciezka from CDN.TwrGrupyView");


            using (AdtOdbc2 conn = new AdtOdbc2())
            {
                conn.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection);

                DataTable dataTable = conn.getDataTable(sb.ToString());
                if (dataTable.Rows.Count > 0)
                {
                    return dataTable.AsEnumerable().Select(dr => dr.Field<string>(0)).ToList();
                }
                else
                {
                    return null;
                }
            }
        }

        public List<string> getArticlesAttributesCodes()
        {
            StringBuilder sb = new StringBuilder();
            // Same query as getDocumentAttributesCodes, but with DeA_Typ 1.
            sb.AppendFormat(@"SELECT DeA_Kod fROM CDN.DefAtrybuty WHERE DeA_Typ = 1");


            using (AdtOdbc2 conn = new AdtOdbc2())
            {
                conn.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection);

                DataTable dataTable = conn.getDataTable(sb.ToString());
                if (dataTable.Rows.Count > 0)
                {
                    return dataTable.AsEnumerable().Select(dr => dr.Field<string>(0)).ToList();
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion

    }
}
