#region namespaces

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using AlpolInterface;
using AlpolInterface.Enums;
using Logger;
using Newtonsoft.Json;
#endregion

namespace RalvoNex
{
    public partial class RalvoNexService
    {
        /// <summary>
        /// The logger is static, so every service instance writes through the same logger.
        /// </summary>
        public static readonly Logger.ILog logger = new Logger.Logger("EvraTo!AtomStore", true);

        #region const
        /// <summary>
        /// The priority sets overlap. The customer and article discount enums both use 120, 110,
        /// 100 and 70, so for example types 1 and 7 end with the same priority of 120. All
        /// fixed-price values, 60 to 40, sit below every discount value.
        /// </summary>
        private enum PrintProcesID { FS = 25004, WZ = 25022 }
        /// <summary>
        /// Values fall by 10 as the rule narrows. A whole customer group with all articles is 120,
        /// while one customer with one article is 70.
        /// </summary>
        private enum PromotionType_Priority_Kontrahenta { Grupa_Kontrahenta_Wszsytkie_Towary = 120, Jeden_Kontrahent_Wszystkie_Towary = 110, Grupa_Kontrahenta_Grupa_Towarowa = 100, Grupa_Kontrahenta_Jeden_Towar = 90, Jeden_Kontrahent_Grupa_Towarowa = 80, Jeden_Kontrahent_Jeden_Towar = 70 }
        private enum PromotionType_Priority_Towaru { Grupa_Towarowa_Wszyscy_Kontrahenci = 120, Jeden_Towar_Wszyscy_Kontrahenci = 110, Grupa_Towarowa_Grupa_Kontrahentow = 100, Jeden_Towar_Jeden_Kontrahent = 70 }
        private enum PromotionType_Priority_Stala_Cena { Wszyscy_Kontrahenci = 60, Grupa_Kontrahentow = 50, Jeden_Kontrahent = 40 }
        #endregion

        #region variable
        public enum CustomerModes
        {
            None,
            BELMETIA
        }
        public static CustomerModes CustomerMode = CustomerModes.None;
        #endregion
        #region Metody

        /// <summary>
        /// Reads every row of CDN.Rabaty and turns each into one promotion by its Rab_Typ. The
        /// promotions are written as JSON into one or more numbered files next to saveTo. Any
        /// exception is logged and written to a file instead of being rethrown.
        /// </summary>
        public void generatePromotionListJSON(string saveTo, int packageCount, int xmlMaxItemsCount, DateTime? date)
        {
            // These parts are taken before the try so the catch block can still build the error
            // file name. For example, "out/promo.json" yields batch names "out/promo_1.json",
            // "out/promo_2.json" and so on.
            string filePath = Path.GetDirectoryName(saveTo);
            string file = Path.GetFileName(saveTo);
            string extension = Path.GetExtension(file);
            string fileName = Path.GetFileNameWithoutExtension(file);
            int fileCounter = 0;
            try
            {
                // dtStart is used only for the elapsed time in the final log line.
                DateTime dtStart = DateTime.Now;
                System.Console.WriteLine(DateTime.Now.ToString() + " Pobieranie promocji...");
                DataTable promotions;
                // The query runs inside the using block, and the rows are processed after the
                // connection is disposed. This relies on the DataTable holding its rows in memory.
                using (WelbelioDataTransfer.AdtOdbc2 adt = new WelbelioDataTransfer.AdtOdbc2())
                {
                    adt.connect(this.ServerName, this.UserID, this.Password, this.Database, this.TrustedConnection, "{SQL Server}");
                    StringBuilder sb = new StringBuilder();
                    sb.Append(@"SELECT [Rab_RabId]
                              ,[Rab_Typ]
                              ,[Rab_TypCenyNB]
                              ,[Rab_TwrId]
                              ,[Rab_PodmiotTyp]
                              ,[Rab_PodmiotId]
                              ,[Rab_Rabat]
                              ,[Rab_RabatISklep]
                              ,[Rab_Cena]
                              ,[Rab_Waluta]
                              ,[Rab_Opis]
                              , grupyKontrahentow.Gru_Nazwa
                              , kontrahenci.Knt_Kod
                              , towary.Twr_Kod
                              , towary.Twr_Nazwa
                              , towary.Twr_EAN
                          FROM [CDN].[Rabaty] rabaty WITH(NOLOCK)
                          LEFT JOIN CDN.Grupy grupyKontrahentow WITH(NOLOCK) ON grupyKontrahentow.Gru_GruID = rabaty.Rab_PodmiotId
                          LEFT JOIN CDN.Kontrahenci kontrahenci WITH(NOLOCK) ON kontrahenci.Knt_KntId = rabaty.Rab_PodmiotId
                          LEFT JOIN[CDN].Towary towary WITH(NOLOCK) ON towary.Twr_TwrId = rabaty.Rab_TwrId");

                    if (Settings.testMode_saveSqlQuery)
                    {
                        logger.Info("SqlQuery - GetArticleQuantityCount: " + sb.ToString());
                    }
                    promotions = adt.getDataTable(sb.ToString());
                }

                // With a null or empty result no file is written, and only the console message
                // appears. The summary log still runs and reports 0 through the null-conditional
                // operator.
                if (promotions != null && promotions.Rows.Count > 0)
                {
                    int itemCounter = 0;

                    AlpolInterface.Promotions.Promotions promotionsList = new AlpolInterface.Promotions.Promotions();
                    List<AlpolInterface.Promotions.IPromotion> list = new List<AlpolInterface.Promotions.IPromotion>();

                    for (int iRow = 0; iRow < promotions.Rows.Count; iRow++)
                    {
                        DataRow promotionRow = promotions.Rows[iRow];

                        itemCounter++;
                        AlpolInterface.Promotions.Promotion promotion = new AlpolInterface.Promotions.Promotion();
                        // Name and ForeignId both come from Rab_RabId, the first as text and the
                        // second as the number.
                        promotion.Name = promotionRow.Field<int>("Rab_RabId").ToString();
                        promotion.Description = promotionRow.Field<string>("Rab_Opis");
                        // No dates are read from the query, so each promotion is open-ended and
                        // always marked active.
                        promotion.DateStart = null;
                        promotion.DateEnd = null;
                        // These defaults stay in place when Rab_Typ is not 1 to 8 or 11 to 13.
                        // Such a row is still added with no customers, no articles, a null
                        // PromotionType and priority 0.
                        promotion.PromotionType = null;
                        promotion.Priority = 0;
                        promotion.Active = true;
                        promotion.ForeignId = promotionRow.Field<int>("Rab_RabId");




                        // Field<short> casts the boxed value directly. The column must come back
                        // as smallint, or every row throws InvalidCastException and the whole run
                        // stops in the catch.
                        short Rab_Typ = promotionRow.Field<short>("Rab_Typ");
                        #region Procedura1 - Rabaty od towarów dla grupy kontrahentow
                        // The branches are separate ifs, not else-if. Each compares the same
                        // Rab_Typ, so at most one of them runs for a row.
                        if (Rab_Typ == 1)
                        {
                            AlpolInterface.Promotions.IPromotionCustomer promotionCustomer = new AlpolInterface.Promotions.PromotionCustomer();
                            // Field<int> throws on a NULL value, so a group rule with no
                            // Rab_PodmiotId aborts the whole export. In contrast, Field<string>
                            // returns null, so an unmatched LEFT JOIN leaves codes and names null
                            // without failing.
                            promotionCustomer.CustomerGroupId = promotionRow.Field<int>("Rab_PodmiotId");
                            promotionCustomer.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotion.PromotionCustomers = new List<AlpolInterface.Promotions.IPromotionCustomer> { promotionCustomer };

                            AlpolInterface.Promotions.IPromotionArticle promotionArticle = new AlpolInterface.Promotions.PromotionArticle();
                            AlpolInterface.Article.IArticleIdentification ArticleIdentification = new AlpolInterface.Article.Implementation.ArticleIdentification();
                            // The "-1" values mark that no single article is named. Types 1 and 2
                            // cover all articles, while types 3, 5 and 7 name a group through
                            // CategoryId. Only types 4, 6, 8 and 11 to 13 fill real article data
                            // from the Towary join.
                            ArticleIdentification.ArticleId = -1;
                            ArticleIdentification.ArticleCode = "-1";
                            ArticleIdentification.ArticleName = "-1";
                            ArticleIdentification.ArticleEan = "-1";
                            promotionArticle.Article = ArticleIdentification;
                            promotionArticle.Value = promotionRow.Field<decimal>("Rab_Rabat");
                            promotionArticle.Currency = promotionRow.Field<string>("Rab_Waluta");
                            // Field<byte> needs a tinyint column. Only the value 2 sets
                            // NetGrossFlag; any other value, including 0, gives false.
                            promotionArticle.NetGrossFlag = promotionRow.Field<byte>("Rab_TypCenyNB") == 2;
                            promotionArticle.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotionArticle.Type = 1; // 1 - rabat procent, 2 - rabat wartość, 3 - cena

                            promotion.PromotionArticles = new List<AlpolInterface.Promotions.IPromotionArticle> { promotionArticle };
                            // Whole-assortment discounts for a group or a customer map to
                            // PercentOrderValue. Rules tied to an article or an article group map
                            // to PercentItemValue.
                            promotion.PromotionType = AlpolInterface.Enums.PromotionType.PercentOrderValue;
                            promotion.Priority = (int)PromotionType_Priority_Kontrahenta.Grupa_Kontrahenta_Wszsytkie_Towary;
                        }
                        #endregion
                        #region Procedura2 - Rabaty od towarów dla kontrahenta
                        if (Rab_Typ == 2)
                        {
                            AlpolInterface.Promotions.IPromotionCustomer promotionCustomer = new AlpolInterface.Promotions.PromotionCustomer();
                            // Knt_Kod comes from the LEFT JOIN on Rab_PodmiotId. If the id has no
                            // match in Kontrahenci, the customer code is null rather than an
                            // error.
                            promotionCustomer.CustomerCode = promotionRow.Field<string>("Knt_Kod");
                            promotionCustomer.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotion.PromotionCustomers = new List<AlpolInterface.Promotions.IPromotionCustomer> { promotionCustomer };

                            AlpolInterface.Promotions.IPromotionArticle promotionArticle = new AlpolInterface.Promotions.PromotionArticle();
                            AlpolInterface.Article.IArticleIdentification ArticleIdentification = new AlpolInterface.Article.Implementation.ArticleIdentification();
                            ArticleIdentification.ArticleId = -1;
                            ArticleIdentification.ArticleCode = "-1";
                            ArticleIdentification.ArticleName = "-1";
                            ArticleIdentification.ArticleEan = "-1";
                            promotionArticle.Article = ArticleIdentification;
                            promotionArticle.Value = promotionRow.Field<decimal>("Rab_Rabat");
                            promotionArticle.Currency = promotionRow.Field<string>("Rab_Waluta");
                            promotionArticle.NetGrossFlag = promotionRow.Field<byte>("Rab_TypCenyNB") == 2;
                            promotionArticle.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotionArticle.Type = 1; // 1 - rabat procent, 2 - rabat wartość, 3 - cena

                            promotion.PromotionArticles = new List<AlpolInterface.Promotions.IPromotionArticle> { promotionArticle };
                            promotion.PromotionType = AlpolInterface.Enums.PromotionType.PercentOrderValue;
                            promotion.Priority = (int)PromotionType_Priority_Kontrahenta.Jeden_Kontrahent_Wszystkie_Towary;
                        }
                        #endregion
                        #region Procedura3 - Promocje od grup towarów dla grupy kontrahentow
                        if (Rab_Typ == 3)
                        {
                            AlpolInterface.Promotions.IPromotionCustomer promotionCustomer = new AlpolInterface.Promotions.PromotionCustomer();
                            promotionCustomer.CustomerGroupId = promotionRow.Field<int>("Rab_PodmiotId");
                            promotionCustomer.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotion.PromotionCustomers = new List<AlpolInterface.Promotions.IPromotionCustomer> { promotionCustomer };

                            AlpolInterface.Promotions.IPromotionArticle promotionArticle = new AlpolInterface.Promotions.PromotionArticle();
                            AlpolInterface.Article.IArticleIdentification ArticleIdentification = new AlpolInterface.Article.Implementation.ArticleIdentification();
                            ArticleIdentification.ArticleId = -1;
                            ArticleIdentification.ArticleCode = "-1";
                            ArticleIdentification.ArticleName = "-1";
                            ArticleIdentification.ArticleEan = "-1";
                            promotionArticle.Article = ArticleIdentification;
                            // For group rules, Rab_TwrId holds a group id, not an article id. It
                            // goes into CategoryId, and the Twr_ columns from the article join are
                            // not read.
                            promotionArticle.CategoryId = promotionRow.Field<int>("Rab_TwrId");
                            promotionArticle.Value = promotionRow.Field<decimal>("Rab_Rabat");
                            promotionArticle.Currency = promotionRow.Field<string>("Rab_Waluta");
                            promotionArticle.NetGrossFlag = promotionRow.Field<byte>("Rab_TypCenyNB") == 2;
                            promotionArticle.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotionArticle.Type = 1; // 1 - rabat procent, 2 - rabat wartość, 3 - cena

                            promotion.PromotionArticles = new List<AlpolInterface.Promotions.IPromotionArticle> { promotionArticle };
                            promotion.PromotionType = AlpolInterface.Enums.PromotionType.PercentItemValue;
                            promotion.Priority = (int)PromotionType_Priority_Kontrahenta.Grupa_Kontrahenta_Grupa_Towarowa;
                        }
                        #endregion
                        #region Procedura4 - Promocje od Towarów dla grupy kontrahentow (drukowana na ramce)
                        if (Rab_Typ == 4)
                        {
                            AlpolInterface.Promotions.IPromotionCustomer promotionCustomer = new AlpolInterface.Promotions.PromotionCustomer();
                            promotionCustomer.CustomerGroupId = promotionRow.Field<int>("Rab_PodmiotId");
                            promotionCustomer.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotion.PromotionCustomers = new List<AlpolInterface.Promotions.IPromotionCustomer> { promotionCustomer };

                            AlpolInterface.Promotions.IPromotionArticle promotionArticle = new AlpolInterface.Promotions.PromotionArticle();
                            AlpolInterface.Article.IArticleIdentification ArticleIdentification = new AlpolInterface.Article.Implementation.ArticleIdentification();
                            ArticleIdentification.ArticleId = promotionRow.Field<int>("Rab_TwrId");
                            ArticleIdentification.ArticleCode = promotionRow.Field<string>("Twr_Kod");
                            ArticleIdentification.ArticleName = promotionRow.Field<string>("Twr_Nazwa");
                            ArticleIdentification.ArticleEan = promotionRow.Field<string>("Twr_EAN");
                            promotionArticle.Article = ArticleIdentification;
                            promotionArticle.Value = promotionRow.Field<decimal>("Rab_Rabat");
                            promotionArticle.Currency = promotionRow.Field<string>("Rab_Waluta");
                            promotionArticle.NetGrossFlag = promotionRow.Field<byte>("Rab_TypCenyNB") == 2;
                            promotionArticle.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotionArticle.Type = 1; // 1 - rabat procent, 2 - rabat wartość, 3 - cena

                            promotion.PromotionArticles = new List<AlpolInterface.Promotions.IPromotionArticle> { promotionArticle };
                            promotion.PromotionType = AlpolInterface.Enums.PromotionType.PercentItemValue;
                            promotion.Priority = (int)PromotionType_Priority_Kontrahenta.Grupa_Kontrahenta_Jeden_Towar;
                        }
                        #endregion
                        #region Procedura5 - Promocje od grup towarów dla kontrahenta
                        if (Rab_Typ == 5)
                        {
                            AlpolInterface.Promotions.IPromotionCustomer promotionCustomer = new AlpolInterface.Promotions.PromotionCustomer();
                            promotionCustomer.CustomerCode = promotionRow.Field<string>("Knt_Kod");
                            promotionCustomer.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotion.PromotionCustomers = new List<AlpolInterface.Promotions.IPromotionCustomer> { promotionCustomer };

                            AlpolInterface.Promotions.IPromotionArticle promotionArticle = new AlpolInterface.Promotions.PromotionArticle();
                            AlpolInterface.Article.IArticleIdentification ArticleIdentification = new AlpolInterface.Article.Implementation.ArticleIdentification();
                            ArticleIdentification.ArticleId = -1;
                            ArticleIdentification.ArticleCode = "-1";
                            ArticleIdentification.ArticleName = "-1";
                            ArticleIdentification.ArticleEan = "-1";
                            promotionArticle.Article = ArticleIdentification;
                            promotionArticle.CategoryId = promotionRow.Field<int>("Rab_TwrId");
                            promotionArticle.Value = promotionRow.Field<decimal>("Rab_Rabat");
                            promotionArticle.Currency = promotionRow.Field<string>("Rab_Waluta");
                            promotionArticle.NetGrossFlag = promotionRow.Field<byte>("Rab_TypCenyNB") == 2;
                            promotionArticle.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotionArticle.Type = 1; // 1 - rabat procent, 2 - rabat wartość, 3 - cena

                            promotion.PromotionArticles = new List<AlpolInterface.Promotions.IPromotionArticle> { promotionArticle };
                            promotion.PromotionType = AlpolInterface.Enums.PromotionType.PercentItemValue;
                            promotion.Priority = (int)PromotionType_Priority_Kontrahenta.Jeden_Kontrahent_Grupa_Towarowa;
                        }
                        #endregion
                        #region Procedura6 - rabat towarowy dla kontrahenta
                        if (Rab_Typ == 6)
                        {
                            AlpolInterface.Promotions.IPromotionCustomer promotionCustomer = new AlpolInterface.Promotions.PromotionCustomer();
                            promotionCustomer.CustomerCode = promotionRow.Field<string>("Knt_Kod");
                            promotionCustomer.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotion.PromotionCustomers = new List<AlpolInterface.Promotions.IPromotionCustomer> { promotionCustomer };

                            AlpolInterface.Promotions.IPromotionArticle promotionArticle = new AlpolInterface.Promotions.PromotionArticle();
                            AlpolInterface.Article.IArticleIdentification ArticleIdentification = new AlpolInterface.Article.Implementation.ArticleIdentification();
                            ArticleIdentification.ArticleId = promotionRow.Field<int>("Rab_TwrId");
                            ArticleIdentification.ArticleCode = promotionRow.Field<string>("Twr_Kod");
                            ArticleIdentification.ArticleName = promotionRow.Field<string>("Twr_Nazwa");
                            ArticleIdentification.ArticleEan = promotionRow.Field<string>("Twr_EAN");
                            promotionArticle.Article = ArticleIdentification;
                            promotionArticle.Value = promotionRow.Field<decimal>("Rab_Rabat");
                            promotionArticle.Currency = promotionRow.Field<string>("Rab_Waluta");
                            promotionArticle.NetGrossFlag = promotionRow.Field<byte>("Rab_TypCenyNB") == 2;
                            promotionArticle.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotionArticle.Type = 1; // 1 - rabat procent, 2 - rabat wartość, 3 - cena

                            promotion.PromotionArticles = new List<AlpolInterface.Promotions.IPromotionArticle> { promotionArticle };
                            promotion.PromotionType = AlpolInterface.Enums.PromotionType.PercentItemValue;
                            promotion.Priority = (int)PromotionType_Priority_Kontrahenta.Jeden_Kontrahent_Jeden_Towar;
                        }
                        #endregion

                        #region Procedura7 - grupa towarowa dla wszystkich kontrahentow
                        if (Rab_Typ == 7)
                        {
                            AlpolInterface.Promotions.IPromotionCustomer promotionCustomer = new AlpolInterface.Promotions.PromotionCustomer();
                            // A customer code of "-1" stands for every customer, with no group or
                            // customer id set.
                            promotionCustomer.CustomerCode = "-1";
                            promotionCustomer.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotion.PromotionCustomers = new List<AlpolInterface.Promotions.IPromotionCustomer> { promotionCustomer };

                            AlpolInterface.Promotions.IPromotionArticle promotionArticle = new AlpolInterface.Promotions.PromotionArticle();
                            AlpolInterface.Article.IArticleIdentification ArticleIdentification = new AlpolInterface.Article.Implementation.ArticleIdentification();
                            ArticleIdentification.ArticleId = -1;
                            ArticleIdentification.ArticleCode = "-1";
                            ArticleIdentification.ArticleName = "-1";
                            ArticleIdentification.ArticleEan = "-1";
                            promotionArticle.Article = ArticleIdentification;
                            promotionArticle.CategoryId = promotionRow.Field<int>("Rab_TwrId");
                            promotionArticle.Value = promotionRow.Field<decimal>("Rab_Rabat");
                            promotionArticle.Currency = promotionRow.Field<string>("Rab_Waluta");
                            promotionArticle.NetGrossFlag = promotionRow.Field<byte>("Rab_TypCenyNB") == 2;
                            promotionArticle.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotionArticle.Type = 1; // 1 - rabat procent, 2 - rabat wartość, 3 - cena

                            promotion.PromotionArticles = new List<AlpolInterface.Promotions.IPromotionArticle> { promotionArticle };
                            // Types 7 and 8 map to FixedItemValue while keeping Type 1, percent,
                            // on the article.
                            promotion.PromotionType = AlpolInterface.Enums.PromotionType.FixedItemValue;
                            promotion.Priority = (int)PromotionType_Priority_Towaru.Grupa_Towarowa_Wszyscy_Kontrahenci;
                        }
                        #endregion
                        #region Procedura8 - towar dla wszystkich kontrahentow
                        if (Rab_Typ == 8)
                        {
                            AlpolInterface.Promotions.IPromotionCustomer promotionCustomer = new AlpolInterface.Promotions.PromotionCustomer();
                            promotionCustomer.CustomerCode = "-1";
                            promotionCustomer.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotion.PromotionCustomers = new List<AlpolInterface.Promotions.IPromotionCustomer> { promotionCustomer };

                            AlpolInterface.Promotions.IPromotionArticle promotionArticle = new AlpolInterface.Promotions.PromotionArticle();
                            AlpolInterface.Article.IArticleIdentification ArticleIdentification = new AlpolInterface.Article.Implementation.ArticleIdentification();
                            ArticleIdentification.ArticleId = promotionRow.Field<int>("Rab_TwrId");
                            ArticleIdentification.ArticleCode = promotionRow.Field<string>("Twr_Kod");
                            ArticleIdentification.ArticleName = promotionRow.Field<string>("Twr_Nazwa");
                            ArticleIdentification.ArticleEan = promotionRow.Field<string>("Twr_EAN");
                            promotionArticle.Article = ArticleIdentification;
                            promotionArticle.Value = promotionRow.Field<decimal>("Rab_Rabat");
                            promotionArticle.Currency = promotionRow.Field<string>("Rab_Waluta");
                            promotionArticle.NetGrossFlag = promotionRow.Field<byte>("Rab_TypCenyNB") == 2;
                            promotionArticle.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotionArticle.Type = 1; // 1 - rabat procent, 2 - rabat wartość, 3 - cena

                            promotion.PromotionArticles = new List<AlpolInterface.Promotions.IPromotionArticle> { promotionArticle };
                            promotion.PromotionType = AlpolInterface.Enums.PromotionType.FixedItemValue;
                            promotion.Priority = (int)PromotionType_Priority_Towaru.Jeden_Towar_Wszyscy_Kontrahenci;
                        }
                        #endregion


                        #region Procedura11 Stałe ceny dla wszystkich kontrahentow
                        if (Rab_Typ == 11)
                        {
                            AlpolInterface.Promotions.IPromotionCustomer promotionCustomer = new AlpolInterface.Promotions.PromotionCustomer();
                            promotionCustomer.CustomerCode = "-1";
                            promotionCustomer.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotion.PromotionCustomers = new List<AlpolInterface.Promotions.IPromotionCustomer> { promotionCustomer };

                            AlpolInterface.Promotions.IPromotionArticle promotionArticle = new AlpolInterface.Promotions.PromotionArticle();
                            AlpolInterface.Article.IArticleIdentification ArticleIdentification = new AlpolInterface.Article.Implementation.ArticleIdentification();
                            ArticleIdentification.ArticleId = promotionRow.Field<int>("Rab_TwrId");
                            ArticleIdentification.ArticleCode = promotionRow.Field<string>("Twr_Kod");
                            ArticleIdentification.ArticleName = promotionRow.Field<string>("Twr_Nazwa");
                            ArticleIdentification.ArticleEan = promotionRow.Field<string>("Twr_EAN");
                            promotionArticle.Article = ArticleIdentification;
                            // Fixed-price rules take Rab_Cena instead of Rab_Rabat and mark the
                            // article with Type 3, a price. The discount branches all use Type 1,
                            // a percent.
                            promotionArticle.Value = promotionRow.Field<decimal>("Rab_Cena");
                            promotionArticle.Currency = promotionRow.Field<string>("Rab_Waluta");
                            promotionArticle.NetGrossFlag = promotionRow.Field<byte>("Rab_TypCenyNB") == 2;
                            promotionArticle.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotionArticle.Type = 3; // 1 - rabat procent, 2 - rabat wartość, 3 - cena

                            promotion.PromotionArticles = new List<AlpolInterface.Promotions.IPromotionArticle> { promotionArticle };
                            // Type 11 maps to FixedItemValue, while types 12 and 13 below map to
                            // PercentItemValue. All three carry Type 3 on the article.
                            promotion.PromotionType = AlpolInterface.Enums.PromotionType.FixedItemValue;
                            promotion.Priority = (int)PromotionType_Priority_Stala_Cena.Wszyscy_Kontrahenci;
                        }
                        #endregion
                        #region Procedura12 Stałe ceny dla grupy kontrahentow
                        if (Rab_Typ == 12)
                        {
                            AlpolInterface.Promotions.IPromotionCustomer promotionCustomer = new AlpolInterface.Promotions.PromotionCustomer();
                            promotionCustomer.CustomerGroupId = promotionRow.Field<int>("Rab_PodmiotId");
                            promotionCustomer.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotion.PromotionCustomers = new List<AlpolInterface.Promotions.IPromotionCustomer> { promotionCustomer };

                            AlpolInterface.Promotions.IPromotionArticle promotionArticle = new AlpolInterface.Promotions.PromotionArticle();
                            AlpolInterface.Article.IArticleIdentification ArticleIdentification = new AlpolInterface.Article.Implementation.ArticleIdentification();
                            ArticleIdentification.ArticleId = promotionRow.Field<int>("Rab_TwrId");
                            ArticleIdentification.ArticleCode = promotionRow.Field<string>("Twr_Kod");
                            ArticleIdentification.ArticleName = promotionRow.Field<string>("Twr_Nazwa");
                            ArticleIdentification.ArticleEan = promotionRow.Field<string>("Twr_EAN");
                            promotionArticle.Article = ArticleIdentification;
                            promotionArticle.Value = promotionRow.Field<decimal>("Rab_Cena");
                            promotionArticle.Currency = promotionRow.Field<string>("Rab_Waluta");
                            promotionArticle.NetGrossFlag = promotionRow.Field<byte>("Rab_TypCenyNB") == 2;
                            promotionArticle.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotionArticle.Type = 3; // 1 - rabat procent, 2 - rabat wartość, 3 - cena

                            promotion.PromotionArticles = new List<AlpolInterface.Promotions.IPromotionArticle> { promotionArticle };
                            promotion.PromotionType = AlpolInterface.Enums.PromotionType.PercentItemValue;
                            promotion.Priority = (int)PromotionType_Priority_Stala_Cena.Grupa_Kontrahentow;
                        }
                        #endregion
                        #region Procedura13 Stałe ceny dla kontrahenta
                        if (Rab_Typ == 13)
                        {
                            AlpolInterface.Promotions.IPromotionCustomer promotionCustomer = new AlpolInterface.Promotions.PromotionCustomer();
                            promotionCustomer.CustomerCode = promotionRow.Field<string>("Knt_Kod");
                            promotionCustomer.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotion.PromotionCustomers = new List<AlpolInterface.Promotions.IPromotionCustomer> { promotionCustomer };

                            AlpolInterface.Promotions.IPromotionArticle promotionArticle = new AlpolInterface.Promotions.PromotionArticle();
                            AlpolInterface.Article.IArticleIdentification ArticleIdentification = new AlpolInterface.Article.Implementation.ArticleIdentification();
                            ArticleIdentification.ArticleId = promotionRow.Field<int>("Rab_TwrId");
                            ArticleIdentification.ArticleCode = promotionRow.Field<string>("Twr_Kod");
                            ArticleIdentification.ArticleName = promotionRow.Field<string>("Twr_Nazwa");
                            ArticleIdentification.ArticleEan = promotionRow.Field<string>("Twr_EAN");
                            promotionArticle.Article = ArticleIdentification;
                            promotionArticle.Value = promotionRow.Field<decimal>("Rab_Cena");
                            promotionArticle.Currency = promotionRow.Field<string>("Rab_Waluta");
                            promotionArticle.NetGrossFlag = promotionRow.Field<byte>("Rab_TypCenyNB") == 2;
                            promotionArticle.ForeignId = promotionRow.Field<int>("Rab_RabId");
                            promotionArticle.Type = 3; // 1 - rabat procent, 2 - rabat wartość, 3 - cena

                            promotion.PromotionArticles = new List<AlpolInterface.Promotions.IPromotionArticle> { promotionArticle };
                            promotion.PromotionType = AlpolInterface.Enums.PromotionType.PercentItemValue;
                            promotion.Priority = (int)PromotionType_Priority_Stala_Cena.Jeden_Kontrahent;
                        }
                        #endregion



                        // The promotion is added whether or not a branch matched, so the number of
                        // exported promotions always equals the row count.
                        list.Add(promotion);

                        if (xmlMaxItemsCount > 0)
                        {
                            // Files are cut by row count. A batch is written when it reaches
                            // xmlMaxItemsCount or when the last row is reached. For example, 250
                            // rows with a limit of 100 give name_1 with 100 promotions, name_2
                            // with 100 and name_3 with 50. Every row is counted, including one
                            // whose Rab_Typ matched no branch.
                            if (itemCounter >= xmlMaxItemsCount || iRow + 1 == promotions.Rows.Count)
                            {
                                fileCounter++;
                                string filePathName = Path.Combine(filePath, $"{fileName}_{fileCounter.ToString()}{extension}");
                                // PromotionList points at the same list object for every batch.
                                // The list must be serialized before it is cleared below, or the
                                // file would hold an empty array.
                                promotionsList.PromotionList = list;
                                File.WriteAllText(filePathName, JsonConvert.SerializeObject(promotionsList));
                                // Both the list and the counter are reset together. The next batch
                                // then starts empty and is measured from zero against the limit.
                                list.Clear();
                                itemCounter = 0;
                            }
                        }
                    }

                    // With a limit of zero or less, nothing is written inside the loop. All rows
                    // go into one file that still carries the _1 suffix, so saveTo itself is never
                    // written.
                    if (xmlMaxItemsCount <= 0)
                    {
                        fileCounter++;
                        string filePathName = Path.Combine(filePath, $"{fileName}_{fileCounter.ToString()}{extension}");
                        promotionsList.PromotionList = list;
                        File.WriteAllText(filePathName, JsonConvert.SerializeObject(promotionsList));
                    }
                }
                else
                {
                    System.Console.Out.WriteLine("brak promocji");
                }
                // This count is rows read, not files written. Elapsed time is shown in minutes
                // with up to two decimals, for example 1.5.
                logger.Info($"Zapisano poprawnie {promotions?.Rows.Count ?? 0} promocji (czas pracy:{(DateTime.Now - dtStart).TotalMinutes.ToString("0.##")}min)");
            }
            catch (Exception ex)
            {
                // The exception is logged first, so it is recorded even if writing the error file
                // fails in turn.
                logger.Error(ex);
                // fileCounter here is the number of batch files already written when the exception
                // was thrown. The error file name is built from that count through GetOneWhenZero,
                // using the same name_N pattern as the data files.
                string filePathName = Path.Combine(filePath, $"{fileName}_{GetOneWhenZero(fileCounter)}{extension}");
                SaveExceptionToFile(ex, filePathName);
                System.Console.ForegroundColor = ConsoleColor.Red;
                System.Console.WriteLine(Environment.NewLine + "Błąd: " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
