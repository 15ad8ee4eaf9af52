/*
 * Holds the program's configuration as public static fields and moves it between three places: an
 * XML application config file, a SettingsSOAP transfer object, and access to a single field by
 * name through reflection. loadSettings fills the fields from the file at configFileName.
 * saveSettings writes them back and also updates the endpoint address in a second, client config
 * file. setSettings copies an incoming SettingsSOAP into the fields and persists them, while
 * getSettingsSOAP builds one from the current values. Each persisted value lives in a setting
 * element found by its name, and the private helpers read or write it as a string, bool, int,
 * nullable, semicolon list, XML string array or int-to-string map.
 */
using RalvoNex.Custom_Objects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace RalvoNex
{
    /// <summary>
    /// The static initializers below are the values in effect until loadSettings runs. After a
    /// load, a key missing from the file gives an empty string, false, 0 or null rather than the
    /// initializer, so defaults such as NetPrices = true do not survive a file that lacks the key.
    /// </summary>
    public static class Settings
    {
        //****** KONFIGURACJA
        public static bool testMode_saveSqlQuery = true;

        /// <summary>
        /// Both attribute names are likewise exchanged only through SettingsSOAP and never stored
        /// in the config file.
        /// </summary>
        public static string attributeName_PlikXML = "PLIK XML";
        public static string attributeName_POWIAZANIA = "POWIĄZANIA";

        /// <summary>
        /// The file names and workerPipeName are not persisted either; only setSettings can change
        /// them for the running process.
        /// </summary>
        public static string fileNameArticlesXML = "Articles.xml";
        public static string fileNameArticlesQuantityXML = "ArticlesQuantity.xml";
        /// <summary>
        /// Relative here; the static constructor turns it into a path under the application base
        /// directory. loadSettings reads this file and saveSettings rewrites it, so when
        /// setSettings replaces the value, later saves go to the new path.
        /// </summary>
        public static string configFileName = "EvraTo!AtomStoreSOAP.exe.config";
        /// <summary>
        /// The second file touched by saveSettings, and only for the address attribute of its
        /// client endpoint.
        /// </summary>
        public static string configFileNameSOAPClient = "EvraTo!AtomStoreSOAPClient.exe.config";
        /// <summary>
        /// Persisted under the key RecivedFolder, with a capital first letter;
        /// recivedProcessingFolder is built from it.
        /// </summary>
        public static string recivedFolder = "";
        public static string recivedBadFolder = "";
        public static string recivedLoadedFolder = "";
        /// <summary>
        /// Computed on every read, so it follows later changes to recivedFolder; while
        /// recivedFolder is still empty it yields the relative path Processing.
        /// </summary>
        public static string recivedProcessingFolder { get => Path.Combine(recivedFolder, "Processing"); }
        /// <summary>
        /// Contains a {0} placeholder for string.Format.
        /// </summary>
        public static string workerPipeName = "WelbelioAtomStore_{0}";
        public static bool GetPhotoWithoutAtribute = false;


        /// <summary>
        /// Persisted under OptimaLogin, OptimaPassword, OptimaDatabase and OptimaPath, whose keys
        /// start with a capital letter unlike these field names.
        /// </summary>
        public static string optimaLogin = "";
        public static string optimaPassword = "";
        public static string optimaDatabase = "";
        public static string optimaPath = "";

        /// <summary>
        /// Persisted as plain strings under keys equal to the field names; SQLTrustedConnection is
        /// stored as True or False.
        /// </summary>
        public static string SQLServerName = "";
        public static string SQLUserID = "";
        public static string SQLPassword = "";
        public static string SQLDatabase = "";
        /// <summary>
        /// Read by loadSettings and written by saveSettings but not carried by setSettings or
        /// getSettingsSOAP, so only the local file sets it.
        /// </summary>
        public static string SQLDatabaseConfiguration = "";
        /// <summary>
        /// Starts as true, but a load from a file without this key sets it to false.
        /// </summary>
        public static bool SQLTrustedConnection = true;


        /// <summary>
        /// Parsed with Int32.TryParse on load, so a missing or non-numeric value becomes 0.
        /// </summary>
        public static int LastChangeXHours = 0;

        public static string articleGroupName = "";
        public static bool articleSubGroup = true;

        /// <summary>
        /// Each module flag is stored as True or False under a key equal to its field name, and a
        /// missing key loads as false, including for the two flags that start as true.
        /// </summary>
        public static bool Modul_KB = true;
        public static bool Modul_MAG_HANDEL = true;
        public static bool Modul_HAP = false;
        public static bool Modul_KBP = false;
        public static bool Modul_FA = false;
        public static bool SearchCustomerByNIP = false;
        public static string PrintPDFTempFolder = string.Empty;
        /// <summary>
        /// A missing or non-numeric value loads as 0.
        /// </summary>
        public static int DefaultPrintIdFS = 0; //Faktura sprzedaży
        public static int DefaultPrintIdPA = 0; //Paragon
        public static int DefaultPrintIdWZ = 0; //WZ
        /// <summary>
        /// Null is stored as an empty value element and read back as null, as is any non-numeric
        /// text; a value of 3 is stored as 3 and loads as 3.
        /// </summary>
        public static int? DefaultNotDetalPriceTypeId;
        public static int? DefaultDetalPriceTypeId;
        public static bool DefaultPrint = false;
        public static bool AutoupdateEnabled = false;
        public static bool PreviewEnabled = false;

        public static int GetSalesInvoicePDFTimeOut = 0;

        public static bool SetPodmiotGospodarczyByNIP = false;
        public static bool SetSalesOrderPayment_ConfirmRO = false;
        public static bool AddSalesOrder_CreateArticle = false;
        /// <summary>
        /// No initializer, so it is 0 until loaded or set.
        /// </summary>
        public static int AddSalesOrder_DefVatAmount;

        public static string AtrSourceName = "";
        public static bool NetPrices = true;
        public static bool AcceptRO = false;
        public static bool AcceptInvoice = false;

        public static string SalesOrderWarehouseCode = "";
        public static string SalesOrder_CustomerGroup = "";
        public static bool SalesOrder_AddCustomerToGroup = false;
        public static bool SalesOrder_AddCustomerToGroupWhenNew = false;

        /// <summary>
        /// setSettings compares this value with the incoming hash and skips both the copy and the
        /// save when they are equal. It is persisted, so the comparison still holds after a
        /// restart.
        /// </summary>
        public static string VersionHash = string.Empty;

        public static string CustomerMode = string.Empty;

        public static int ArticlesXmlMaxItemsCount = 0; //ile pozycji maksymalnie w pliku Articles.xml
        public static string ArticlePackageOnlyWithAttributeCode = string.Empty;
        public static string ArticleQuantityIsZeroWithoutAttributeCode = string.Empty;
        /// <summary>
        /// Separate from testMode_saveSqlQuery: this one is saved and loaded under the key
        /// SaveSqlQuery.
        /// </summary>
        public static bool SaveSqlQuery = false;
        public static bool ArticleQuantityFromLastTwoDays = false;
        public static bool UpdateDefaultPriceOnCustomer = true;
        /// <summary>
        /// Persisted as an XML string array of key;value entries and rebuilt by
        /// getConfigValueDictionaryIntString. It is not carried by setSettings or getSettingsSOAP,
        /// and loadSettings sets it to null when the setting is absent.
        /// </summary>
        public static Dictionary<int, string> ArticlePriceListDic = new Dictionary<int, string>();
        /// <summary>
        /// Stored as an XML string array; loadSettings replaces the initial empty list with null
        /// when the setting is absent.
        /// </summary>
        public static List<string> ArticleHiddenAttriubes = new List<string>();
        /// <summary>
        /// Stored as one semicolon-joined string. loadSettings gives null for a blank value, and
        /// A;B loads as the two items A and B.
        /// </summary>
        public static List<string> WarehouseCodeList = new List<string>();
        public static bool IncludeRecipeStock = false;
        /// <summary>
        /// Like SQLDatabaseConfiguration, read and saved locally but not exchanged through
        /// SettingsSOAP.
        /// </summary>
        public static string photoFilePath = "";
        /// <summary>
        /// No initializer, so it and FolderDataFormat are null until loaded or set by setSettings.
        /// </summary>
        public static string InstanceName;
        public static string FolderDataFormat;
        public static bool UseOssProcedure = false;
        public static bool SetTransactionTypeByVatNumber = true;
        public static bool UseDefaultArticleVatRateForExport = false;
        public static bool NotModifyDataOnCustomer = false;


        /// <summary>
        /// Tri-state backing value: null means not configured, and in that state IsSandbox and
        /// IsProduction both read false.
        /// </summary>
        private static bool? _isSandbox;
        /// <summary>
        /// Returns false while _isSandbox is null, so false here does not imply production.
        /// </summary>
        public static bool IsSandbox
        {
            get
            {
                if (!_isSandbox.HasValue)
                {
                    return false;
                }
                return _isSandbox.Value;
            }
            set
            {
                _isSandbox = value;
            }
        }
        /// <summary>
        /// The mirror of IsSandbox. Setting IsProduction to true stores false in _isSandbox, which
        /// makes IsSandbox false. Neither setter can bring back the null state; only setSettings
        /// and loadSettings can.
        /// </summary>
        public static bool IsProduction
        {
            get
            {
                if (!_isSandbox.HasValue)
                {
                    return false;
                }
                return !_isSandbox.Value;
            }
            set
            {
                _isSandbox = !value;
            }
        }

        /// <summary>
        /// The raw login list string as stored in the config file; LoginsAndPass is the parsed
        /// form.
        /// </summary>
        private static string _loginAndPass = "";
        public static string LoginAndPass
        {
            get
            {
                return _loginAndPass;
            }
            set
            {
                // The raw text is stored first, then the dictionary is rebuilt from it, so any
                // dictionary assigned directly to LoginsAndPass is replaced.
                _loginAndPass = value;
                _loginsAndPass = getLoginsAndPass(value);
            }
        }

        /// <summary>
        /// Null until LoginAndPass is first assigned, which loadSettings does.
        /// </summary>
        private static Dictionary<string, string> _loginsAndPass;
        public static Dictionary<string, string> LoginsAndPass
        {
            get
            {
                return _loginsAndPass;
            }
            // A dictionary assigned here leaves LoginAndPass unchanged, and saveSettings stores
            // only the LoginAndPass string, so the dictionary is lost on the next load.
            set
            {
                _loginsAndPass = value;
            }
        }
        /// <summary>
        /// Starts at 1, but a load from a file without this key sets it to 0.
        /// </summary>
        public static int DeletePrintingFilesAfterXHours = 1;

        public static string ArticlePackageTempFolder = string.Empty;
        /// <summary>
        /// Loaded with Int32.TryParse, so a missing value gives 0.
        /// </summary>
        public static int ArticlePackageTimeOutInSec = 0;
        public static int ArticlesQuantityXmlMaxItemsCount = 0;
        public static string SoapAddress = "";
        public static string GetSalesOrderList2_ExtraWhereCondition;
        public static string DeliveryAttributeCode;

        /// <summary>
        /// Runs before the first use of any member, so both config file names are already absolute
        /// paths under the application base directory when loadSettings or saveSettings runs.
        /// Path.Combine returns its second argument unchanged when that argument is rooted.
        /// </summary>
        static Settings()
        {
            string folderExe = AppDomain.CurrentDomain.BaseDirectory;
            configFileName = Path.Combine(folderExe, configFileName);
            configFileNameSOAPClient = Path.Combine(folderExe, configFileNameSOAPClient);
        }

        /// <summary>
        /// Parses the LoginAndPass format: pairs separated by semicolons, each pair a login and a
        /// password separated by a space. For example, a x;b y gives {a: x, b: y}.
        /// </summary>
        public static Dictionary<string, string> getLoginsAndPass(string value)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                // A space after a semicolon changes the result: in a x; b y the second entry
                // splits into an empty string, b and y, giving the login "" and the password b.
                string[] loginList = value.Split(';');
                string[] item;
                foreach (string loginAndPass in loginList)
                {
                    item = loginAndPass.Split(' ');
                    // Entries with fewer than two parts, such as the empty entry left by a
                    // trailing semicolon, are skipped. Parts after the second are ignored, so a
                    // password is cut at its first space.
                    if (item.Length >= 2)
                    {
                        // A repeated login makes Add throw, and the catch then returns the pairs
                        // already added.
                        result.Add(item[0], item[1]);
                    }
                }
            }
            catch (Exception)
            {
                // A null value also ends up here, through Split, and yields an empty dictionary;
                // the message goes only to the console.
                Console.WriteLine("SYSTEM: Błędna konfiugracja LoginAndPass");
            }
            return result;
        }

        /// <summary>
        /// Finds a public static field by its exact, case-sensitive name. Properties such as
        /// IsSandbox, LoginAndPass and recivedProcessingFolder are not fields, so naming them
        /// throws, as does an unknown name.
        /// </summary>
        public static string getSpecificSetting(string name)
        {
            string result = string.Empty;

            FieldInfo field = typeof(Settings).GetField(name, BindingFlags.Static | BindingFlags.Public);
            if (field == null)
                throw new Exception(string.Format("Brak określonego ustawienia: {0}", name));

            // A null field gives an empty string. Other values use ToString, so bools read True or
            // False, and list or dictionary fields give their type name rather than their
            // contents.
            result = field.GetValue(null)?.ToString() ?? string.Empty;

            return result;
        }

        /// <summary>
        /// Sets one public static field from text and then saves the whole configuration. The same
        /// name rules as getSpecificSetting apply.
        /// </summary>
        public static void setSpecificSetting(string name, string value)
        {
            FieldInfo field = typeof(Settings).GetField(name, BindingFlags.Static | BindingFlags.Public);
            if (field == null)
                throw new Exception(string.Format("Brak określonego ustawienia: {0}", name));

            // The converter comes from the field type: "5" becomes 5 for an int field, "true"
            // becomes true for a bool, and an empty string becomes null for an int? field.
            TypeConverter converter = TypeDescriptor.GetConverter(field.FieldType);
            object newValue = null;

            try
            {
                newValue = converter.ConvertFromString(value);
            }
            catch (NotSupportedException)
            {
                throw new Exception(string.Format("Błąd konwersji przekazanej wartości: {0} na typ ustawienia: {1}", value, field.FieldType.ToString()));
            }
            // The field is set before the save, so if saveSettings throws, the new value stays in
            // memory while the file keeps the old one.
            field.SetValue(null, newValue);

            // Writes every persisted setting, not just this one, and also the client endpoint
            // address.
            saveSettings();
        }

        /// <summary>
        /// Copies an incoming SettingsSOAP into the fields and persists them, but only when its
        /// VersionHash differs from the current one.
        /// </summary>
        public static void setSettings(SettingsSOAP settings)
        {
            try
            {
                // Equal hashes skip the whole copy and the save. A null incoming hash counts as
                // different from an empty local one, so the copy then runs.
                if (settings.VersionHash != VersionHash)
                {
                    //****** KONFIGURACJA
                    testMode_saveSqlQuery = settings.testMode_saveSqlQuery;

                    attributeName_PlikXML = settings.attributeName_PlikXML;
                    attributeName_POWIAZANIA = settings.attributeName_POWIAZANIA;

                    fileNameArticlesXML = settings.fileNameArticlesXML;
                    fileNameArticlesQuantityXML = settings.fileNameArticlesQuantityXML;
                    // Replacing the two config file names here changes which files the
                    // saveSettings call at the end rewrites.
                    configFileName = settings.configFileName;
                    configFileNameSOAPClient = settings.configFileNameSOAPClient;
                    recivedFolder = settings.recivedFolder;
                    recivedBadFolder = settings.recivedBadFolder;
                    recivedLoadedFolder = settings.recivedLoadedFolder;
                    workerPipeName = settings.workerPipeName;
                    GetPhotoWithoutAtribute = settings.GetPhotoWithoutAtribute;

                    optimaLogin = settings.optimaLogin;
                    optimaPassword = settings.optimaPassword;
                    optimaDatabase = settings.optimaDatabase;
                    optimaPath = settings.optimaPath;

                    SQLServerName = settings.SQLServerName;
                    SQLUserID = settings.SQLUserID;
                    SQLPassword = settings.SQLPassword;
                    SQLDatabase = settings.SQLDatabase;
                    SQLTrustedConnection = settings.SQLTrustedConnection;

                    LastChangeXHours = settings.LastChangeXHours;

                    articleGroupName = settings.articleGroupName;
                    articleSubGroup = settings.articleSubGroup;

                    ArticlesXmlMaxItemsCount = settings.ArticlesXmlMaxItemsCount;
                    ArticlePackageOnlyWithAttributeCode = settings.ArticlePackageOnlyWithAttributeCode;
                    ArticleQuantityIsZeroWithoutAttributeCode = settings.ArticleQuantityIsZeroWithoutAttributeCode;
                    ArticlePackageTempFolder = settings.ArticlePackageTempFolder;
                    ArticlePackageTimeOutInSec = settings.ArticlePackageTimeOutInSec;
                    ArticlesQuantityXmlMaxItemsCount = settings.ArticlesQuantityXmlMaxItemsCount;
                    SaveSqlQuery = settings.SaveSqlQuery;


                    Modul_KB = settings.Modul_KB;
                    Modul_MAG_HANDEL = settings.Modul_MAG_HANDEL;
                    Modul_HAP = settings.Modul_HAP;
                    Modul_KBP = settings.Modul_KBP;
                    Modul_FA = settings.Modul_FA;

                    SearchCustomerByNIP = settings.SearchCustomerByNIP;
                    PrintPDFTempFolder = settings.PrintPDFTempFolder;
                    DefaultPrintIdFS = settings.DefaultPrintIdFS;
                    DefaultPrintIdPA = settings.DefaultPrintIdPA;
                    DefaultPrintIdWZ = settings.DefaultPrintIdWZ;

                    DefaultDetalPriceTypeId = settings.DefaultDetalPriceTypeId;
                    DefaultNotDetalPriceTypeId = settings.DefaultNotDetalPriceTypeId;

                    DefaultPrint = settings.DefaultPrint;

                    GetSalesInvoicePDFTimeOut = settings.GetSalesInvoicePDFTimeOut;

                    SetPodmiotGospodarczyByNIP = settings.SetPodmiotGospodarczyByNIP;
                    SetSalesOrderPayment_ConfirmRO = settings.SetSalesOrderPayment_ConfirmRO;
                    AddSalesOrder_CreateArticle = settings.AddSalesOrder_CreateArticle;
                    AddSalesOrder_DefVatAmount = settings.AddSalesOrder_DefVatAmount;
                    AtrSourceName = settings.AtrSourceName;
                    NetPrices = settings.NetPrices;

                    AcceptRO = settings.AcceptRO;
                    AcceptInvoice = settings.AcceptInvoice;

                    SalesOrderWarehouseCode = settings.SalesOrderWarehouseCode;
                    SalesOrder_CustomerGroup = settings.SalesOrder_CustomerGroup;
                    SalesOrder_AddCustomerToGroup = settings.SalesOrder_AddCustomerToGroup;
                    SalesOrder_AddCustomerToGroupWhenNew = settings.SalesOrder_AddCustomerToGroupWhenNew;
                    SoapAddress = settings.SoapAddress;

                    // Stored along with the other fields, so after a successful save the same
                    // SettingsSOAP sent again is skipped.
                    VersionHash = settings.VersionHash;
                    CustomerMode = settings.CustomerMode;
                    ArticleQuantityFromLastTwoDays = settings.ArticleQuantityFromLastTwoDays;
                    InstanceName = settings.InstanceName;

                    AutoupdateEnabled = settings.AutoupdateEnabled;
                    PreviewEnabled = settings.PreviewEnabled;

                    FolderDataFormat = settings.FolderDataFormat;

                    // Written straight into the backing field, so the null state can be passed on,
                    // which neither property setter allows.
                    _isSandbox = settings.IsSandbox;

                    IncludeRecipeStock = settings.IncludeRecipeStock;
                    UpdateDefaultPriceOnCustomer = settings.UpdateDefaultPriceOnCustomer;

                    DeletePrintingFilesAfterXHours = settings.DeletePrintingFilesAfterXHours;
                    WarehouseCodeList = settings.WarehouseCodeList;

                    ArticleHiddenAttriubes = settings.ArticleHiddenAttriubes;

                    GetSalesOrderList2_ExtraWhereCondition = settings.GetSalesOrderList2_ExtraWhereCondition;
                    DeliveryAttributeCode = settings.DeliveryAttributeCode;
                    UseOssProcedure = settings.UseOssProcedure;
                    SetTransactionTypeByVatNumber = settings.SetTransactionTypeByVatNumber;
                    UseDefaultArticleVatRateForExport = settings.UseDefaultArticleVatRateForExport;
                    NotModifyDataOnCustomer = settings.NotModifyDataOnCustomer;

                    // Rewrites every persisted field, not only those that changed.
                    saveSettings();
                }
            }
            catch (Exception)
            {
                throw new Exception("błędne lub niepełne danych konfiguracyjne");
            }
        }

        /// <summary>
        /// Builds a snapshot of the current fields. photoFilePath, SQLDatabaseConfiguration,
        /// ArticlePriceListDic and LoginAndPass are not included, and IsSandbox receives the raw
        /// nullable value, so the unset state is passed on.
        /// </summary>
        public static SettingsSOAP getSettingsSOAP()
        {
            return new SettingsSOAP
            {
                testMode_saveSqlQuery = testMode_saveSqlQuery,

                attributeName_PlikXML = attributeName_PlikXML,
                attributeName_POWIAZANIA = attributeName_POWIAZANIA,

                fileNameArticlesXML = fileNameArticlesXML,
                fileNameArticlesQuantityXML = fileNameArticlesQuantityXML,
                configFileName = configFileName,
                configFileNameSOAPClient = configFileNameSOAPClient,
                recivedFolder = recivedFolder,
                recivedBadFolder = recivedBadFolder,
                recivedLoadedFolder = recivedLoadedFolder,
                workerPipeName = workerPipeName,
                GetPhotoWithoutAtribute = GetPhotoWithoutAtribute,

                optimaLogin = optimaLogin,
                optimaPassword = optimaPassword,
                optimaDatabase = optimaDatabase,
                optimaPath = optimaPath,

                SQLServerName = SQLServerName,
                SQLUserID = SQLUserID,
                SQLPassword = SQLPassword,
                SQLDatabase = SQLDatabase,
                SQLTrustedConnection = SQLTrustedConnection,

                LastChangeXHours = LastChangeXHours,

                articleGroupName = articleGroupName,
                articleSubGroup = articleSubGroup,

                ArticlesXmlMaxItemsCount = ArticlesXmlMaxItemsCount,
                ArticlePackageOnlyWithAttributeCode = ArticlePackageOnlyWithAttributeCode,
                ArticleQuantityIsZeroWithoutAttributeCode = ArticleQuantityIsZeroWithoutAttributeCode,

                Modul_KB = Modul_KB,
                Modul_MAG_HANDEL = Modul_MAG_HANDEL,
                Modul_HAP = Modul_HAP,
                Modul_KBP = Modul_KBP,
                Modul_FA = Modul_FA,

                SearchCustomerByNIP = SearchCustomerByNIP,
                PrintPDFTempFolder = PrintPDFTempFolder,
                DefaultPrintIdFS = DefaultPrintIdFS,
                DefaultPrintIdPA = DefaultPrintIdPA,
                DefaultPrintIdWZ = DefaultPrintIdWZ,
                DefaultPrint = DefaultPrint,
                DefaultDetalPriceTypeId = DefaultDetalPriceTypeId,
                DefaultNotDetalPriceTypeId = DefaultNotDetalPriceTypeId,

                GetSalesInvoicePDFTimeOut = GetSalesInvoicePDFTimeOut,

                SetPodmiotGospodarczyByNIP = SetPodmiotGospodarczyByNIP,
                SetSalesOrderPayment_ConfirmRO = SetSalesOrderPayment_ConfirmRO,
                AddSalesOrder_CreateArticle = AddSalesOrder_CreateArticle,
                AddSalesOrder_DefVatAmount = AddSalesOrder_DefVatAmount,
                AtrSourceName = AtrSourceName,
                NetPrices = NetPrices,
                CustomerMode = CustomerMode,

                AcceptRO = AcceptRO,
                AcceptInvoice = AcceptInvoice,

                SalesOrderWarehouseCode = SalesOrderWarehouseCode,
                SalesOrder_CustomerGroup = SalesOrder_CustomerGroup,
                SalesOrder_AddCustomerToGroup = SalesOrder_AddCustomerToGroup,
                SalesOrder_AddCustomerToGroupWhenNew = SalesOrder_AddCustomerToGroupWhenNew,

                ArticlePackageTempFolder = ArticlePackageTempFolder,
                ArticlePackageTimeOutInSec = ArticlePackageTimeOutInSec,
                ArticlesQuantityXmlMaxItemsCount = ArticlesQuantityXmlMaxItemsCount,
                SaveSqlQuery = SaveSqlQuery,
                SoapAddress = SoapAddress,

                VersionHash = VersionHash,

                FolderDataFormat = FolderDataFormat,
                InstanceName = InstanceName,
                AutoupdateEnabled = AutoupdateEnabled,
                PreviewEnabled = PreviewEnabled,

                IsSandbox = _isSandbox,
                ArticleQuantityFromLastTwoDays = ArticleQuantityFromLastTwoDays,

                IncludeRecipeStock = IncludeRecipeStock,
                UpdateDefaultPriceOnCustomer = UpdateDefaultPriceOnCustomer,

                DeletePrintingFilesAfterXHours = DeletePrintingFilesAfterXHours,
                WarehouseCodeList = WarehouseCodeList,

                ArticleHiddenAttriubes = ArticleHiddenAttriubes,

                GetSalesOrderList2_ExtraWhereCondition = GetSalesOrderList2_ExtraWhereCondition,
                DeliveryAttributeCode = DeliveryAttributeCode,
                UseOssProcedure = UseOssProcedure,
                SetTransactionTypeByVatNumber = SetTransactionTypeByVatNumber,
                UseDefaultArticleVatRateForExport = UseDefaultArticleVatRateForExport,
                NotModifyDataOnCustomer = NotModifyDataOnCustomer
            };
        }

        /// <summary>
        /// Writes the fields to configFileName and then the SOAP address to
        /// configFileNameSOAPClient. Both files must already exist because each is loaded before it
        /// is changed.
        /// </summary>
        public static void saveSettings()
        {
            // Resetting the attributes clears a read-only flag so that doc.Save can overwrite the
            // file.
            File.SetAttributes(configFileName, FileAttributes.Normal);
            XDocument doc = XDocument.Load(configFileName);


            // Each call either updates the value of an existing setting or appends a new one under
            // RalvoNexSOAP.SettingsMain. The keys here are the same names loadSettings reads, so
            // renaming a key on one side breaks the round trip.
            setConfigValueString(doc, "OptimaPassword", optimaPassword);
            setConfigValueString(doc, "RecivedFolder", recivedFolder);
            setConfigValueString(doc, "RecivedBadFolder", recivedBadFolder);
            setConfigValueString(doc, "RecivedLoadedFolder", recivedLoadedFolder);
            setConfigValueString(doc, "photoFilePath", photoFilePath);

            setConfigValueString(doc, "PrintPDFTempFolder", PrintPDFTempFolder);
            setConfigValueString(doc, "OptimaLogin", optimaLogin);
            setConfigValueBool(doc, "GetPhotoWithoutAtribute", GetPhotoWithoutAtribute);
            setConfigValueString(doc, "OptimaDatabase", optimaDatabase);
            setConfigValueString(doc, "OptimaPath", optimaPath);

            setConfigValueString(doc, "SQLServerName", SQLServerName);
            setConfigValueString(doc, "SQLUserID", SQLUserID);
            setConfigValueString(doc, "SQLDatabase", SQLDatabase);
            setConfigValueString(doc, "SQLDatabaseConfiguration", SQLDatabaseConfiguration);
            setConfigValueString(doc, "SQLPassword", SQLPassword);
            setConfigValueBool(doc, "SQLTrustedConnection", SQLTrustedConnection);
            setConfigValueBool(doc, "NetPrices", NetPrices);
            setConfigValueBool(doc, "AcceptRO", AcceptRO);
            setConfigValueBool(doc, "AcceptInvoice", AcceptInvoice);
            setConfigValueString(doc, "CustomerMode", CustomerMode);
            setConfigValueBool(doc, "ArticleQuantityFromLastTwoDays", ArticleQuantityFromLastTwoDays);

            setConfigValueString(doc, "articleGroupName", articleGroupName);
            // Writes the raw string, not the parsed dictionary.
            setConfigValueString(doc, "LoginAndPass", LoginAndPass);
            setConfigValueString(doc, "ArticlePackageTempFolder", ArticlePackageTempFolder);
            setConfigValueBool(doc, "articleSubGroup", articleSubGroup);
            setConfigValueInt(doc, "LastChangeXHours", LastChangeXHours);

            setConfigValueInt(doc, "ArticlesXmlMaxItemsCount", ArticlesXmlMaxItemsCount);
            setConfigValueString(doc, "ArticlePackageOnlyWithAttributeCode", ArticlePackageOnlyWithAttributeCode);
            setConfigValueString(doc, "ArticleQuantityIsZeroWithoutAttributeCode", ArticleQuantityIsZeroWithoutAttributeCode);

            setConfigValueInt(doc, "ArticlePackageTimeOutInSec", ArticlePackageTimeOutInSec);
            setConfigValueInt(doc, "ArticlesQuantityXmlMaxItemsCount", ArticlesQuantityXmlMaxItemsCount);
            setConfigValueBool(doc, "SaveSqlQuery", SaveSqlQuery);


            setConfigValueBool(doc, "Modul_KB", Modul_KB);
            setConfigValueBool(doc, "Modul_MAG_HANDEL", Modul_MAG_HANDEL);
            setConfigValueBool(doc, "Modul_HAP", Modul_HAP);
            setConfigValueBool(doc, "Modul_KBP", Modul_KBP);
            setConfigValueBool(doc, "Modul_FA", Modul_FA);

            setConfigValueBool(doc, "SearchCustomerByNIP", SearchCustomerByNIP);

            setConfigValueInt(doc, "DefaultPrintIdFS", DefaultPrintIdFS);
            setConfigValueInt(doc, "DefaultPrintIdPA", DefaultPrintIdPA);
            setConfigValueInt(doc, "DefaultPrintIdWZ", DefaultPrintIdWZ);

            // Null is written as an empty value, and getConfigValueIntNullable turns that back
            // into null.
            setConfigValueIntNullable(doc, "DefaultDetalPriceTypeId", DefaultDetalPriceTypeId);
            setConfigValueIntNullable(doc, "DefaultNotDetalPriceTypeId", DefaultNotDetalPriceTypeId);

            setConfigValueBool(doc, "DefaultPrint", DefaultPrint);

            setConfigValueInt(doc, "GetSalesInvoicePDFTimeOut", GetSalesInvoicePDFTimeOut);

            setConfigValueBool(doc, "SetPodmiotGospodarczyByNIP", SetPodmiotGospodarczyByNIP);
            setConfigValueBool(doc, "AddSalesOrder_CreateArticle", AddSalesOrder_CreateArticle);
            setConfigValueBool(doc, "SetSalesOrderPayment_ConfirmRO", SetSalesOrderPayment_ConfirmRO);
            setConfigValueString(doc, "SoapAddress", SoapAddress);

            setConfigValueInt(doc, "AddSalesOrder_DefVatAmount", AddSalesOrder_DefVatAmount);
            setConfigValueString(doc, "AtrSourceName", AtrSourceName);
            setConfigValueString(doc, "SalesOrderWarehouseCode", SalesOrderWarehouseCode);
            setConfigValueString(doc, "SalesOrder_CustomerGroup", SalesOrder_CustomerGroup);
            setConfigValueBool(doc, "SalesOrder_AddCustomerToGroup", SalesOrder_AddCustomerToGroup);
            setConfigValueBool(doc, "SalesOrder_AddCustomerToGroupWhenNew", SalesOrder_AddCustomerToGroupWhenNew);

            setConfigValueString(doc, "VersionHash", VersionHash);

            setConfigValueString(doc, "InstanceName", InstanceName);
            setConfigValueBool(doc, "AutoupdateEnabled", AutoupdateEnabled);
            setConfigValueBool(doc, "PreviewEnabled", PreviewEnabled);

            setConfigValueString(doc, "FolderDataFormat", FolderDataFormat);

            // Null is written as an empty value so that loadSettings reads it back as null.
            setConfigValueBoolNullable(doc, "IsSandbox", _isSandbox);

            // The three collection formats differ: the hidden attributes are an XML string array,
            // the price list is an XML array of key;value strings, and the warehouse codes are one
            // semicolon-joined string.
            setConfigValueListOfString(doc, "ArticleHiddenAttriubes", ArticleHiddenAttriubes);

            setConfigValueDictionaryIntString(doc, "ArticlePriceListDic", ArticlePriceListDic);

            setConfigValueSemicolonStringList(doc, "WarehouseCodeList", WarehouseCodeList);

            setConfigValueBool(doc, "IncludeRecipeStock", IncludeRecipeStock);
            setConfigValueBool(doc, "UpdateDefaultPriceOnCustomer", UpdateDefaultPriceOnCustomer);

            setConfigValueInt(doc, "DeletePrintingFilesAfterXHours", DeletePrintingFilesAfterXHours);

            setConfigValueString(doc, "GetSalesOrderList2_ExtraWhereCondition", GetSalesOrderList2_ExtraWhereCondition);
            setConfigValueString(doc, "DeliveryAttributeCode", DeliveryAttributeCode);
            setConfigValueBool(doc, "UseOssProcedure", UseOssProcedure);
            setConfigValueBool(doc, "NotModifyDataOnCustomer", NotModifyDataOnCustomer);
            setConfigValueBool(doc, "SetTransactionTypeByVatNumber", SetTransactionTypeByVatNumber);
            setConfigValueBool(doc, "UseDefaultArticleVatRateForExport", UseDefaultArticleVatRateForExport);

            // The main file is saved before the client file is opened, so a failure in the second
            // part leaves the first already written.
            doc.Save(configFileName);

            File.SetAttributes(configFileNameSOAPClient, FileAttributes.Normal);
            XDocument docSOAPClient = XDocument.Load(configFileNameSOAPClient);

            // Only the address attribute of the client endpoint changes; Single requires exactly
            // one endpoint element whose parent is named client, and throws otherwise.
            setConfigSOAPValueString(docSOAPClient, "address", SoapAddress);

            docSOAPClient.Save(configFileNameSOAPClient);
        }

        /// <summary>
        /// Reads every persisted key from configFileName into the fields; XDocument.Load throws
        /// when the file is missing. Fields that saveSettings does not store, such as
        /// workerPipeName, are left untouched.
        /// </summary>
        public static void loadSettings()
        {
            XDocument doc = XDocument.Load(configFileName);

            recivedFolder = getConfigValueString(doc, "RecivedFolder");
            recivedBadFolder = getConfigValueString(doc, "RecivedBadFolder");
            recivedLoadedFolder = getConfigValueString(doc, "RecivedLoadedFolder");
            photoFilePath = getConfigValueString(doc, "photoFilePath");
            PrintPDFTempFolder = getConfigValueString(doc, "PrintPDFTempFolder");



            GetPhotoWithoutAtribute = getConfigValueBool(doc, "GetPhotoWithoutAtribute");

            optimaLogin = getConfigValueString(doc, "OptimaLogin");
            optimaPassword = getConfigValueString(doc, "OptimaPassword");
            optimaDatabase = getConfigValueString(doc, "OptimaDatabase");
            optimaPath = getConfigValueString(doc, "OptimaPath");

            SQLServerName = getConfigValueString(doc, "SQLServerName");
            SQLUserID = getConfigValueString(doc, "SQLUserID");
            SQLDatabase = getConfigValueString(doc, "SQLDatabase");
            SQLDatabaseConfiguration = getConfigValueString(doc, "SQLDatabaseConfiguration");
            SQLPassword = getConfigValueString(doc, "SQLPassword");
            SQLTrustedConnection = getConfigValueBool(doc, "SQLTrustedConnection");

            articleGroupName = getConfigValueString(doc, "articleGroupName");
            // Assigned through the property so that LoginsAndPass is rebuilt from the string.
            LoginAndPass = getConfigValueString(doc, "LoginAndPass");
            ArticlePackageTempFolder = getConfigValueString(doc, "ArticlePackageTempFolder");

            articleSubGroup = getConfigValueBool(doc, "articleSubGroup");
            LastChangeXHours = getConfigValueInt(doc, "LastChangeXHours");

            ArticlesXmlMaxItemsCount = getConfigValueInt(doc, "ArticlesXmlMaxItemsCount");
            ArticlePackageOnlyWithAttributeCode = getConfigValueString(doc, "ArticlePackageOnlyWithAttributeCode");
            ArticleQuantityIsZeroWithoutAttributeCode = getConfigValueString(doc, "ArticleQuantityIsZeroWithoutAttributeCode");

            ArticlePackageTimeOutInSec = getConfigValueInt(doc, "ArticlePackageTimeOutInSec");
            ArticlesQuantityXmlMaxItemsCount = getConfigValueInt(doc, "ArticlesQuantityXmlMaxItemsCount");
            SaveSqlQuery = getConfigValueBool(doc, "SaveSqlQuery");

            NetPrices = getConfigValueBool(doc, "NetPrices");
            AcceptRO = getConfigValueBool(doc, "AcceptRO");
            CustomerMode = getConfigValueString(doc, "CustomerMode");
            ArticleQuantityFromLastTwoDays = getConfigValueBool(doc, "ArticleQuantityFromLastTwoDays");

            Modul_KB = getConfigValueBool(doc, "Modul_KB");
            Modul_MAG_HANDEL = getConfigValueBool(doc, "Modul_MAG_HANDEL");
            Modul_HAP = getConfigValueBool(doc, "Modul_HAP");
            Modul_KBP = getConfigValueBool(doc, "Modul_KBP");
            Modul_FA = getConfigValueBool(doc, "Modul_FA");

            SearchCustomerByNIP = getConfigValueBool(doc, "SearchCustomerByNIP");
            AcceptInvoice = getConfigValueBool(doc, "AcceptInvoice");

            DefaultPrintIdFS = getConfigValueInt(doc, "DefaultPrintIdFS");
            DefaultPrintIdPA = getConfigValueInt(doc, "DefaultPrintIdPA");
            DefaultPrintIdWZ = getConfigValueInt(doc, "DefaultPrintIdWZ");

            DefaultDetalPriceTypeId = getConfigValueIntNullable(doc, "DefaultDetalPriceTypeId");
            DefaultNotDetalPriceTypeId = getConfigValueIntNullable(doc, "DefaultNotDetalPriceTypeId");

            DefaultPrint = getConfigValueBool(doc, "DefaultPrint");

            GetSalesInvoicePDFTimeOut = getConfigValueInt(doc, "GetSalesInvoicePDFTimeOut");

            SetPodmiotGospodarczyByNIP = getConfigValueBool(doc, "SetPodmiotGospodarczyByNIP");
            SetSalesOrderPayment_ConfirmRO = getConfigValueBool(doc, "SetSalesOrderPayment_ConfirmRO");
            SoapAddress = getConfigValueString(doc, "SoapAddress");

            AddSalesOrder_CreateArticle = getConfigValueBool(doc, "AddSalesOrder_CreateArticle");
            AddSalesOrder_DefVatAmount = getConfigValueInt(doc, "AddSalesOrder_DefVatAmount");
            AtrSourceName = getConfigValueString(doc, "AtrSourceName");

            SalesOrderWarehouseCode = getConfigValueString(doc, "SalesOrderWarehouseCode");
            SalesOrder_CustomerGroup = getConfigValueString(doc, "SalesOrder_CustomerGroup");
            SalesOrder_AddCustomerToGroup = getConfigValueBool(doc, "SalesOrder_AddCustomerToGroup");
            SalesOrder_AddCustomerToGroupWhenNew = getConfigValueBool(doc, "SalesOrder_AddCustomerToGroupWhenNew");

            VersionHash = getConfigValueString(doc, "VersionHash");

            InstanceName = getConfigValueString(doc, "InstanceName");
            FolderDataFormat = getConfigValueString(doc, "FolderDataFormat");

            // Empty or unparsable text gives null, leaving both IsSandbox and IsProduction false.
            _isSandbox = getConfigValueBoolNullable(doc, "IsSandbox");

            // These three can become null, not empty collections, when their settings are absent
            // or blank.
            ArticleHiddenAttriubes = getConfigValueListOfStrings(doc, "ArticleHiddenAttriubes");
            ArticlePriceListDic = getConfigValueDictionaryIntString(doc, "ArticlePriceListDic");
            WarehouseCodeList = getConfigValueSemicolonStringList(doc, "WarehouseCodeList");

            IncludeRecipeStock = getConfigValueBool(doc, "IncludeRecipeStock");
            UpdateDefaultPriceOnCustomer = getConfigValueBool(doc, "UpdateDefaultPriceOnCustomer");

            DeletePrintingFilesAfterXHours = getConfigValueInt(doc, "DeletePrintingFilesAfterXHours");

            GetSalesOrderList2_ExtraWhereCondition = getConfigValueString(doc, "GetSalesOrderList2_ExtraWhereCondition");
            DeliveryAttributeCode = getConfigValueString(doc, "DeliveryAttributeCode");

            UseOssProcedure = getConfigValueBool(doc, "UseOssProcedure");
            NotModifyDataOnCustomer = getConfigValueBool(doc, "NotModifyDataOnCustomer");
            SetTransactionTypeByVatNumber = getConfigValueBool(doc, "SetTransactionTypeByVatNumber");
            UseDefaultArticleVatRateForExport = getConfigValueBool(doc, "UseDefaultArticleVatRateForExport");
        }


        /// <summary>
        /// A null dictionary is stored as an empty array. Otherwise each entry becomes key;value,
        /// for example 2 and abc become 2;abc, and the list is stored through
        /// setConfigValueListOfString.
        /// </summary>
        private static void setConfigValueDictionaryIntString(XDocument config, string key, Dictionary<int, string> dic)
        {
            //np. ArticlePriceListDic: { 1, "marketplace" }
            //[1: "marketplace", 2: "liczydlo"]

            List<string> stringList = new List<string>();
            foreach (KeyValuePair<int, string> pair in dic ?? new Dictionary<int, string>())
            {
                stringList.Add(pair.Key.ToString() + ";" + pair.Value);
            }
            setConfigValueListOfString(config, key, stringList);
        }

        /// <summary>
        /// Returns null when the setting is absent, but an empty dictionary when the array has no
        /// items.
        /// </summary>
        private static Dictionary<int, string> getConfigValueDictionaryIntString(XDocument config, string key)
        {
            Dictionary<int, string> dic = new Dictionary<int, string>();

            List<string> list = getConfigValueListOfStrings(config, key);

            if (list == null)
            {
                return null;
            }

            foreach (string record in list)
            {
                // Only the text before the first semicolon is the key and only the text after it
                // up to the next semicolon is the value: 2;abc gives key 2 and value abc, while
                // 2;a;b keeps only a.
                string[] separated = record.Split(';');

                // A record whose key is not an integer is skipped.
                if (Int32.TryParse(separated[0], out int key2))
                {
                    dic.Add(key2, separated[1]);
                }
            }
            return dic;
        }

        /// <summary>
        /// A null list is stored as an empty string, and A and B are stored as A;B. An item that
        /// contains a semicolon comes back as two items on the next load.
        /// </summary>
        private static void setConfigValueSemicolonStringList(XDocument config, string key, List<string> newValue)
        {
            string newStringValue = string.Empty;
            if (newValue != null)
            {
                newStringValue = string.Join(";", newValue);
            }
            setConfigValueString(config, key, newStringValue);
        }

        /// <summary>
        /// A blank or missing value returns null rather than an empty list, and A;;B returns three
        /// items with an empty middle one.
        /// </summary>
        private static List<string> getConfigValueSemicolonStringList(XDocument config, string key)
        {
            List<string> newListValue = null;
            string stringValue = getConfigValueString(config, key);
            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                newListValue = stringValue.Split(';').ToList();
            }
            return newListValue;
        }

        /// <summary>
        /// Stores a list as serializeAs="Xml" content, so value holds an ArrayOfString element with
        /// one string child per item. A null list is stored as an empty array.
        /// </summary>
        private static void setConfigValueListOfString(XDocument config, string key, List<string> newValue)
        {
            if (newValue == null)
            {
                newValue = new List<string>(); //brak listy zapisujemy jako pusta liste
            }

            //Pobranie
            var settingSectionAlreadyExists = config.Document.Descendants("setting").Where(p => p.Attribute("name").Value == key);
            //Istnieje już wpis w sekcji setting
            if (settingSectionAlreadyExists != null && settingSectionAlreadyExists.Count() > 0)
            {
                // The existing setting must already have value/ArrayOfString children. That
                // element is emptied and refilled, staying in the same place in the document.
                var root = settingSectionAlreadyExists.First().Element("value").Element("ArrayOfString");
                // XmlSerializer writes List<string> as a root ArrayOfString with one string
                // element per item; only those children are copied, not the root and its namespace
                // declarations.
                XmlSerializer xmlSerializer = new XmlSerializer(newValue.GetType());
                using (StringWriter textWriter = new StringWriter())
                {
                    xmlSerializer.Serialize(textWriter, newValue);

                    string newXmlToAdd = textWriter.ToString();
                    root.RemoveAll();
                    foreach (XElement el in System.Xml.Linq.XElement.Parse(newXmlToAdd).Elements())
                    {
                        root.Add(el);
                    }
                    return;
                }
            }
            else
            {
                // When no setting exists, a new one is appended under the first
                // RalvoNexSOAP.SettingsMain element. If that element does not exist, nothing is
                // written and no error is raised.
                var mainTag = config.Document.Descendants("RalvoNexSOAP.SettingsMain");
                if (mainTag != null && mainTag.Count() > 0)
                {
                    var root = mainTag.First();
                    var list = new XElement("ArrayOfString");
                    XmlSerializer xmlSerializer = new XmlSerializer(newValue.GetType());
                    using (StringWriter textWriter = new StringWriter())
                    {
                        xmlSerializer.Serialize(textWriter, newValue);
                        foreach (XElement el in System.Xml.Linq.XElement.Parse(textWriter.ToString()).Elements())
                        {
                            list.Add(el);
                        }
                    }

                    var value = new XElement("value");
                    value.Add(list);

                    var newElement = new XElement("setting");
                    newElement.Add(new XAttribute("name", key));
                    newElement.Add(new XAttribute("serializeAs", "Xml"));
                    newElement.Add(value);

                    root.Add(newElement);
                }
            }
        }

        /// <summary>
        /// Accepts a name or Name attribute like the other getters. The ArrayOfString element is
        /// turned back into XML text and deserialized as List&lt;string&gt;, so a setting with no
        /// string children gives an empty list and a missing setting gives null.
        /// </summary>
        private static List<string> getConfigValueListOfStrings(XDocument config, string key)
        {
            List<string> result = null;
            var doc = config.Document.Descendants("setting").Where(p => (p.Attribute("name") != null && p.Attribute("name").Value == key) || (p.Attribute("Name") != null && p.Attribute("Name").Value == key));
            if (doc != null && doc.Count() > 0)
            {
                var root = doc.First().Element("value").Element("ArrayOfString").ToString();
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<string>));
                using (TextReader textReader = new StringReader(root))
                {
                    result = (List<string>)xmlSerializer.Deserialize(textReader);
                }
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Null is stored as an empty string; otherwise bool? gives True or False.
        /// </summary>
        private static void setConfigValueBoolNullable(XDocument config, string key, bool? newValue)
        {
            setConfigValueString(config, key, newValue.HasValue ? newValue.ToString() : "");
        }

        /// <summary>
        /// Empty or unparsable text gives null, so the empty string written for null comes back as
        /// null. TryParse ignores case and surrounding white space, so true and True both give
        /// true.
        /// </summary>
        private static bool? getConfigValueBoolNullable(XDocument config, string key)
        {
            var doc = config.Document.Descendants("setting").Where(p => (p.Attribute("name") != null && p.Attribute("name").Value == key) || (p.Attribute("Name") != null && p.Attribute("Name").Value == key));
            if (doc != null && doc.Count() > 0)
            {
                if (bool.TryParse(doc.First().Value, out bool result))
                {
                    return result;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The reading counterpart of setConfigSOAPValueString, looking at the endpoint element
        /// rather than a setting. Single throws if there are zero or several endpoints under
        /// client.
        /// </summary>
        private static string getConfigSOAPValueString(XDocument config, string attribute)
        {
            //znajduje się w innej sekcji niż "setting"
            var result = config.Document.Descendants("endpoint").Where(p => p.Parent.Name == "client").Single();
            if (result != null)
            {
                return result.Attribute(attribute).Value;
            }
            else
            {
                throw new Exception(string.Format("Brak atrybutu '{0}' w konfiguracji", attribute));
            }
        }

        /// <summary>
        /// Finds the first setting whose name or Name attribute equals the key and returns the
        /// element's combined text, which is the text of its value child. A missing setting gives
        /// an empty string.
        /// </summary>
        private static string getConfigValueString(XDocument config, string key)
        {
            var doc = config.Document.Descendants("setting").Where(p => (p.Attribute("name") != null && p.Attribute("name").Value == key) || (p.Attribute("Name") != null && p.Attribute("Name").Value == key));
            if (doc != null && doc.Count() > 0)
            {
                return doc.First().Value;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Looks the setting up by its lowercase name attribute only. An existing setting has the
        /// text of its value child replaced. Otherwise a new setting with serializeAs String is
        /// appended under the first RalvoNexSOAP.SettingsMain, and if there is none the value is
        /// dropped without error.
        /// </summary>
        private static void setConfigValueString(XDocument config, string key, string newValue)
        {
            var doc = config.Document.Descendants("setting").Where(p => p.Attribute("name").Value == key);
            if (doc != null && doc.Count() > 0)
            {
                doc.First().Element("value").Value = newValue;
                return;
            }
            else
            {
                //Pobranie
                var mainTag = config.Document.Descendants("RalvoNexSOAP.SettingsMain");
                if (mainTag != null && mainTag.Count() > 0)
                {
                    var root = mainTag.First();
                    var newElement = new XElement("setting");
                    newElement.Add(new XAttribute("name", key));
                    newElement.Add(new XAttribute("serializeAs", "String"));
                    newElement.Add(new XElement("value", newValue));

                    root.Add(newElement);
                }
            }
        }

        /// <summary>
        /// Changes only the given attribute on the single endpoint under client and leaves the
        /// endpoint's other attributes as they were.
        /// </summary>
        private static void setConfigSOAPValueString(XDocument config, string attribute, string newValue)
        {
            //znajduje się w innej sekcji niż "setting"
            var doc = config.Document.Descendants("endpoint").Where(p => p.Parent.Name == "client").Single();
            if (doc != null)
            {
                doc.Attribute(attribute).Value = newValue;
            }
        }

        /// <summary>
        /// 7 is written as 7 and null as an empty string.
        /// </summary>
        private static void setConfigValueIntNullable(XDocument config, string key, int? newValue)
        {
            setConfigValueString(config, key, newValue.HasValue ? newValue.ToString() : string.Empty);
        }

        /// <summary>
        /// Written in invariant-free ToString form, which Int32.TryParse on load reads back for
        /// ordinary integers.
        /// </summary>
        private static void setConfigValueInt(XDocument config, string key, int newValue)
        {
            setConfigValueString(config, key, newValue.ToString());
        }

        /// <summary>
        /// Writes True or False, which bool.TryParse reads back.
        /// </summary>
        private static void setConfigValueBool(XDocument config, string key, bool newValue)
        {
            setConfigValueString(config, key, newValue.ToString());
        }

        /// <summary>
        /// A missing or unparsable value gives false, whatever the field's initializer is.
        /// </summary>
        private static bool getConfigValueBool(XDocument config, string key)
        {
            var doc = config.Document.Descendants("setting").Where(p => (p.Attribute("name") != null && p.Attribute("name").Value == key) || (p.Attribute("Name") != null && p.Attribute("Name").Value == key));
            if (doc != null && doc.Count() > 0)
            {
                if (bool.TryParse(doc.First().Value, out bool result))
                {
                    return result;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A missing, empty or non-numeric value gives null.
        /// </summary>
        private static int? getConfigValueIntNullable(XDocument config, string key)
        {
            var doc = config.Document.Descendants("setting").Where(p => (p.Attribute("name") != null && p.Attribute("name").Value == key) || (p.Attribute("Name") != null && p.Attribute("Name").Value == key));
            if (doc != null && doc.Any())
            {
                if (Int32.TryParse(doc.First().Value, out int result))
                {
                    return result;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A missing or non-numeric value gives 0. Int32.TryParse accepts leading and trailing
        /// white space, so " 12 " gives 12.
        /// </summary>
        private static int getConfigValueInt(XDocument config, string key)
        {
            var doc = config.Document.Descendants("setting").Where(p => (p.Attribute("name") != null && p.Attribute("name").Value == key) || (p.Attribute("Name") != null && p.Attribute("Name").Value == key));
            if (doc != null && doc.Count() > 0)
            {
                if (Int32.TryParse(doc.First().Value, out int result))
                {
                    return result;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }
    }
}
