/*
 * Runs one export: loads settings, parses the customer mode text into the service enum without
 * regard to case (falling back to None when it does not parse), creates the service from the SQL
 * settings and writes the article quantity XML.
 */
using System;
using System.IO;

namespace RalvoNex.Example
{
    class Program
    {
        static void Main(string[] args)
        {
            Settings.loadSettings();

            //tryb klienta z ustawien (tekst) na enum czytany przez eksporty artykulow
            RalvoNexService.CustomerMode = Enum.TryParse(Settings.CustomerMode, true, out RalvoNexService.CustomerModes customerMode) ? customerMode : RalvoNexService.CustomerModes.None;

            RalvoNexService service = new RalvoNexService(Settings.SQLServerName, Settings.SQLUserID, Settings.SQLPassword, Settings.SQLDatabase, Settings.SQLTrustedConnection, Settings.SQLDatabaseConfiguration);

            // The output path joins the package temp folder with the configured file name, and the
            // remaining settings are passed straight through.
            service.generateArticleQuantityListXML(Path.Combine(Settings.ArticlePackageTempFolder, Settings.fileNameArticlesQuantityXML),
                Settings.articleGroupName, Settings.articleSubGroup, Settings.ArticlesQuantityXmlMaxItemsCount, Settings.ArticleQuantityIsZeroWithoutAttributeCode,
                Settings.WarehouseCodeList, Settings.ArticleQuantityFromLastTwoDays, includeRecipeStock: Settings.IncludeRecipeStock);
        }
    }
}
