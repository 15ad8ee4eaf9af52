/*
 * Exercises the static Settings class against temporary copies of its two config files. Before
 * each test, the constructor points configFileName and configFileNameSOAPClient at fresh copies
 * and loads them; the tests then change values, save, reload and compare. Between them they cover
 * the round trip of each kind of value, the SOAP endpoint written into the client config, saving
 * when list entries are missing, version-checked setSettings, access by setting name, and parsing
 * of LoginAndPass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RalvoNex.Custom_Objects;
using Xunit;

namespace RalvoNex.Tests
{
    /// <summary>
    /// Settings jest statyczne: wszystkie testy ustawien w jednej klasie, aby nie biegly rownolegle.
    /// </summary>
    public class SettingsTests
    {
        //pliki ustawien, ktore Settings znajduje obok programu
        private static readonly string shippedConfigFileName = Settings.configFileName;
        /// <summary>
        /// Static initializers run before the first constructor rewrites the Settings file names,
        /// so every test copies the program's own files and never a previous test's temporary copy.
        /// </summary>
        private static readonly string shippedConfigFileNameSOAPClient = Settings.configFileNameSOAPClient;

        public SettingsTests()
        {
            //kopie dostarczanych plikow ustawien, aby zapis nie zmienial plikow w folderze programu
            string folder = Path.Combine(Path.GetTempPath(), "RalvoNexSettings_" + Guid.NewGuid().ToString("N"));
            // A new GUID folder per test keeps File.Copy from failing: without the overwrite flag
            // it throws when the target file already exists.
            Directory.CreateDirectory(folder);
            Settings.configFileName = copyShippedFile(shippedConfigFileName, folder);
            Settings.configFileNameSOAPClient = copyShippedFile(shippedConfigFileNameSOAPClient, folder);
            // Loading after the redirect makes each test start from the shipped values rather than
            // from whatever a previous test left in the static fields.
            Settings.loadSettings();
        }

        private static string copyShippedFile(string shippedFileName, string folder)
        {
            string copy = Path.Combine(folder, Path.GetFileName(shippedFileName));
            File.Copy(shippedFileName, copy);
            return copy;
        }

        [Fact]
        public void SaveSettings_ThenLoadSettings_ReadsBackEachKindOfValue()
        {
            // One value of each kind: a string, a bool, an int, a list and an int-to-string
            // dictionary.
            Settings.SQLServerName = "localhost\\OPTIMA";
            Settings.SQLTrustedConnection = false;
            Settings.DefaultDetalPriceTypeId = 3;
            Settings.ArticleHiddenAttriubes = new List<string> { "KOLOR", "ROZMIAR" };
            Settings.ArticlePriceListDic = new Dictionary<int, string> { { 1, "marketplace" }, { 2, "liczydlo" } };
            Settings.WarehouseCodeList = new List<string> { "MAGAZYN", "SKLEP" };
            Settings.SoapAddress = "http://localhost:8080/AtomStore";

            Settings.saveSettings();
            // Clearing the name before the reload shows that the value comes back from the file,
            // not from memory.
            Settings.SQLServerName = string.Empty;
            Settings.loadSettings();

            Assert.Equal("localhost\\OPTIMA", Settings.SQLServerName);
            Assert.False(Settings.SQLTrustedConnection);
            Assert.Equal(3, Settings.DefaultDetalPriceTypeId);
            Assert.Equal(new[] { "KOLOR", "ROZMIAR" }, Settings.ArticleHiddenAttriubes);
            Assert.Equal("liczydlo", Settings.ArticlePriceListDic[2]);
            // The count shows that saving and loading neither lost nor added dictionary entries.
            Assert.Equal(2, Settings.ArticlePriceListDic.Count);
            Assert.Equal(new[] { "MAGAZYN", "SKLEP" }, Settings.WarehouseCodeList);
            Assert.Equal("http://localhost:8080/AtomStore", Settings.SoapAddress);
            // SoapAddress is saved twice: once among the settings and once as the address of the
            // single endpoint element in the SOAP client config.
            Assert.Equal("http://localhost:8080/AtomStore",
                XDocument.Load(Settings.configFileNameSOAPClient).Descendants("endpoint").Single().Attribute("address").Value);
        }

        [Fact]
        public void SaveSettings_WithoutListEntriesInTheFile_StillWritesIt()
        {
            XDocument config = XDocument.Load(Settings.configFileName);
            // Removing both list entries from the file shows that saving and loading cope with
            // their absence.
            config.Descendants("setting")
                .Where(p => p.Attribute("name").Value == "ArticleHiddenAttriubes" || p.Attribute("name").Value == "ArticlePriceListDic")
                .Remove();
            config.Save(Settings.configFileName);
            Settings.loadSettings();
            Settings.SQLServerName = "zapisany";

            Settings.saveSettings();
            Settings.loadSettings();

            Assert.Equal("zapisany", Settings.SQLServerName);
            // Missing entries load as empty collections, not null.
            Assert.Empty(Settings.ArticleHiddenAttriubes);
            Assert.Empty(Settings.ArticlePriceListDic);
        }

        [Fact]
        public void SetSettings_AppliesAndSavesOnlyANewVersion()
        {
            // getSettingsSOAP starts from the current values, so only the fields changed here
            // differ.
            SettingsSOAP settings = Settings.getSettingsSOAP();
            settings.SQLServerName = "nowy";
            settings.VersionHash = "wersja2";
            settings.AcceptInvoice = true;
            settings.ArticlesQuantityXmlMaxItemsCount = 500;

            // A VersionHash different from the current one makes setSettings apply the values and
            // save them, as the reload shows.
            Settings.setSettings(settings);
            Settings.loadSettings();

            Assert.Equal("nowy", Settings.SQLServerName);
            Assert.Equal("wersja2", Settings.VersionHash);
            Assert.True(Settings.AcceptInvoice);
            Assert.Equal(500, Settings.ArticlesQuantityXmlMaxItemsCount);

            settings.SQLServerName = "pominiety";
            // Same VersionHash as now stored, so the call is ignored: the name stays "nowy" both
            // in Settings and in a fresh getSettingsSOAP.
            Settings.setSettings(settings);

            Assert.Equal("nowy", Settings.SQLServerName);
            Assert.Equal("nowy", Settings.getSettingsSOAP().SQLServerName);
        }

        [Fact]
        public void SetSpecificSetting_ConvertsAndSaves_UnknownNameThrows()
        {
            // The text "12" is converted into the LastChangeXHours setting and saved. Zeroing it
            // before the reload shows that the saved value comes back from the file.
            Settings.setSpecificSetting("LastChangeXHours", "12");
            Settings.LastChangeXHours = 0;
            Settings.loadSettings();

            Assert.Equal("12", Settings.getSpecificSetting("LastChangeXHours"));
            Assert.Equal(string.Empty, Settings.getSpecificSetting("DefaultNotDetalPriceTypeId"));

            // Assert.Throws needs the exact type, so an unknown name must throw a plain Exception
            // whose message ends with that name.
            Exception exception = Assert.Throws<Exception>(() => Settings.setSpecificSetting("Nieznane", "1"));
            Assert.Equal("Brak określonego ustawienia: Nieznane", exception.Message);
        }

        [Fact]
        public void LoginAndPass_GivesThePairs()
        {
            // Entries are split on ";", and each user and password on a space. "lonely" has no
            // space and is left out, which gives 2 pairs.
            Settings.LoginAndPass = "user1 pass1;user2 pass2;lonely";

            Assert.Equal(2, Settings.LoginsAndPass.Count);
            Assert.Equal("pass1", Settings.LoginsAndPass["user1"]);
            Assert.Equal("pass2", Settings.LoginsAndPass["user2"]);

            // Console output is captured to read the message, and the finally block restores the
            // console even if the setter throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // A repeated user name does not throw here, since the try has no catch; it is
                // reported on the console instead.
                Settings.LoginAndPass = "user1 pass1;user1 pass2";
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Błędna konfiugracja LoginAndPass", output.ToString());
        }
    }
}
