using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace RalvoNex.Custom_Objects
{
  /// <summary>
  /// Every member here has no explicit Name, so the property name is the element name on the wire.
  /// Renaming a property changes the contract and breaks peers built against the old name. Members
  /// absent from a message keep their default, so a null here means "not sent".
  /// </summary>
  [DataContract]
  public class ADocumentItem
  {
      [DataMember]
      public string ArticleCode { get; set; }

      [DataMember]
      public string ArticleName { get; set; }

      [DataMember]
      public int? ArticleId { get; set; }

      /// <summary>
      /// Non-nullable, so an absent element arrives as false. A sender cannot leave this
      /// undetermined the way it can with the nullable members.
      /// </summary>
      [DataMember]
      public bool ItemNameFromErp { get; set; }

      [DataMember]
      public string ArticleEan { get; set; }

      /// <summary>
      /// Decimal keeps quantities and prices exact through serialization. Null and 0 are different
      /// values: null means not sent.
      /// </summary>
      [DataMember]
      public decimal? Quantity { get; set; }

      [DataMember]
      public decimal? StawkaVat { get; set; }

      [DataMember]
      public int? VatFlag { get; set; }

      [DataMember]
      public string Unit { get; set; }

      [DataMember]
      public decimal? Price { get; set; }

      [DataMember]
      public string ItemDescription { get; set; }

      /// <summary>
      /// This has no initializer, and an absent element leaves it null, so check for null before
      /// iterating.
      /// </summary>
      [DataMember]
      public List<AAttribute> AttributeList { get; set; }

      [DataMember]
      public string CurrencyCode { get; set; }

      [DataMember]
      public string VatGroup { get; set; }

      [DataMember]
      public decimal? VatValue { get; set; }

      /// <summary>
      /// A byte holds only 0 to 255; a larger value fails on deserialization.
      /// </summary>
      [DataMember]
      public byte? VatType { get; set; }
  }

  /// <summary>
  /// Every member is non-nullable, so a group sent without Id or ParentId arrives with 0,
  /// indistinguishable from an explicit 0.
  /// </summary>
  [DataContract]
  public class AGroup
  {
      [DataMember]
      public int Id { get; set; }

      [DataMember]
      public string Code { get; set; }

      [DataMember]
      public string Name { get; set; }

      [DataMember]
      public int ParentId { get; set; }

  }

     /// <summary>
     /// Name fixes the contract name, so renaming the C# type does not change the wire. Enum values
     /// are written by member name, so renaming a member breaks peers. Only EnumMember-marked
     /// values can be serialized: casting an undeclared number such as 303 to this type makes
     /// serialization throw.
     /// </summary>
     [DataContract(Name = "ADocumentTypes")]    
    public enum ADocumentTypes
    {
        /// <summary>
        /// 0 is the enum's default, so a freshly created ADocument serializes DocumentType as Unset
        /// instead of failing.
        /// </summary>
        [EnumMember]
        Unset = 0,
        [EnumMember]
        SalesInvoice = 302,
        [EnumMember]
        ExternalRelease = 306,
        [EnumMember]
        ExternalReceipt = 307,
        [EnumMember]
        CustomerReservation = 308
    };

    /// <summary>
    /// The base members from ADocumentHeader are written before these. Within each class the order
    /// is alphabetical, since no Order is given. The base class must keep its DataContract
    /// attribute for the inheritance to serialize.
    /// </summary>
    [DataContract]
    public class ADocument : ADocumentHeader
    {
        [DataMember]
        public ADocumentTypes DocumentType { get; set; }

        [DataMember]
        public string CurrencyCode { get; set; }

        [DataMember]
        public bool Buffor { get; set; }

        [DataMember]
        public string WarehouseCode { get; set; }

        [DataMember]
        public ACustomer Customer { get; set; }

        [DataMember]
        public string DocumentSerial { get; set; }

        [DataMember]
        public ACustomer CustomerRecipient { get; set; }

        /// <summary>
        /// Nullable bool has three states. Null (not sent) must be handled separately from false.
        /// </summary>
        [DataMember]
        public bool? DocumentItems_WholeWarehouse { get; set; }

        [DataMember]
        public string DeliveryType { get; set; }

        /// <summary>
        /// This list and DocumentItems are null when absent from a message, not empty.
        /// </summary>
        [DataMember]
        public List<AAttribute> AttributeList { get; set; }

        [DataMember]
        public DateTime? ExpireDate { get; set; }

        [DataMember]
        public List<ADocumentItem> DocumentItems { get; set; }

        [DataMember]
        public bool? SetCorrespondenceAddressWithShipmentAddress { get; set; }
  }

  [DataContract]
  public class AAttribute
  {
    [DataMember]
    public string AttributeCode { get; set; }
    [DataMember]
    public string AttributeValue { get; set; }
  }

  /// <summary>
  /// Almost every member is nullable, so a partial header deserializes without error. Consumers
  /// must null-check before using dates, ids or values.
  /// </summary>
  [DataContract]
  public class ADocumentHeader
  {
    [DataMember]
    public string PaymentType { get; set; }

    [DataMember]
    public int? DocumentId { get; set; }

    [DataMember]
    public int? DocumentTypeId { get; set; }

    [DataMember()]
    public string DocumentNumber { get; set; }

    [DataMember()]
    public DateTime? DateCourse { get; set; }

    [DataMember()]
    public bool? DocumentFromNet { get; set; }

    [DataMember()]
    public string Description { get; set; }

    [DataMember()]
    public string ForeignNumber { get; set; }

    [DataMember()]
    public int? CustomerId { get; set; }

    [DataMember()]
    public string CustomerCode { get; set; }

    [DataMember()]
    public DateTime? DateIssue { get; set; }

    [DataMember()]
    public DateTime? DateCreated { get; set; }

    [DataMember()]
    public DateTime? DateOperation { get; set; }

    [DataMember()]
    public decimal? NetValue { get; set; }

    [DataMember()]
    public decimal? GrossValue { get; set; }
  }


  /// <summary>
  /// Wire names are the property names as written, including the casing of NIP, REGON and GSM.
  /// Changing that casing breaks peers.
  /// </summary>
  [DataContract]
  public class ACustomer
  {
    [DataMember]
    public int? CustomerId { get; set; }

    [DataMember]
    public string CustomerCode { get; set; }

    [DataMember]
    public string CustomerName1 { get; set; }

    [DataMember]
    public string CustomerName2 { get; set; }

    [DataMember]
    public string CustomerName3 { get; set; }

    [DataMember]
    public string CustomerNIP { get; set; }

    [DataMember]
    public string CustomerNIPPrefix { get; set; }

    [DataMember]
    public string CustomerREGON { get; set; }

    [DataMember]
    public string City { get; set; }

    [DataMember]
    public string CountryISO { get; set; }

    [DataMember]
    public string Country { get; set; }

    [DataMember]
    public string PostName { get; set; }

    [DataMember]
    public string ZipCode { get; set; }

    [DataMember]
    public string Street { get; set; }

    [DataMember]
    public string BuildingNumber { get; set; }

    [DataMember]
    public string ApartmentNumber { get; set; }

    [DataMember]
    public string Address2 { get; set; }

    [DataMember]
    public string Fax { get; set; }

    [DataMember]
    public string PhoneNumber1 { get; set; }

    [DataMember]
    public string PhoneNumber2 { get; set; }

    [DataMember]
    public string GSM { get; set; }

    [DataMember]
    public string Email { get; set; }

    [DataMember]
    public bool? IsArchive { get; set; }

    [DataMember]
    public string PaymentFormName { get; set; }

    [DataMember]
    public bool? BusinessEntity { get; set; }

    [DataMember]
    public int? ExportInt { get; set; }

    [DataMember]
    public string DefaultTransactionCode { get; set; }

        /// <summary>
        /// IsRequired = false is already the attribute's default. Because the type is non-nullable,
        /// an absent element arrives as false.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool OneTimeContractor { get; set; }
  }

  /// <summary>
  /// OK is non-nullable and always present after deserialization. The id members are nullable and
  /// stay null when the response carries none.
  /// </summary>
  [DataContract]
  public class AResponse
  {
    [DataMember]
    public bool OK { get; set; }

    [DataMember]
    public int? MessageId { get; set; }

    [DataMember]
    public string Message { get; set; }

    [DataMember]
    public int? DocumentId { get; set; }

    [DataMember]
    public int? DocumentTypeId { get; set; }

    /// <summary>
    /// Serialized as base64 text in XML, so the payload grows by about a third. For example, 300
    /// bytes become 400 characters.
    /// </summary>
    [DataMember]
    public byte[] MessageByteArray { get; set; }
  }

    /// <summary>
    /// The Polish property names are the wire names and must stay as written. Status is a byte, so
    /// it only holds 0 to 255.
    /// </summary>
    [DataContract]
    public class Employee
    {
        [DataMember()]
        public int IdPracownika { get; set; }
        [DataMember()]
        public string Imie { get; set; }
        [DataMember()]
        public string Nazwisko { get; set; }
        [DataMember()]
        public string Kod { get; set; }
        [DataMember()]
        public byte Status { get; set; }
        [DataMember()]
        public string Funkcja { get; set; }

    }

    /// <summary>
    /// ResultStateId is non-nullable, so a result always has a state, defaulting to 0.
    /// ResultObjectId stays null when no object is attached.
    /// </summary>
    public class FileTaskResult
    {
        
        public int ResultStateId;
        public int? ResultObjectId;
        public string ResultText;

    }
    public class FileTask
    {
        public int? ObjectId;
        public int? ObjectTypeId;
        public int? Object2Id;
        public int? ObjectType2Id;
        public string ObjectText;
        public string ObjectText2;
    }
    /// <summary>
    /// ObjectId, ObjectTypeId and ModuleId are non-nullable and arrive as 0 when absent. Only the
    /// second object pair, PrintingType and CopiesNo can be genuinely missing.
    /// </summary>
    [DataContract]
    public class Printing
    {
        [DataMember]
        public int ObjectId { get; set; }
        [DataMember]
        public int ObjectTypeId { get; set; }
        /// <summary>
        /// Sent as base64 like any byte array. Null when absent.
        /// </summary>
        [DataMember]
        public byte[] PrintData { get; set; }
        [DataMember]
        public int ModuleId { get; set; }
        [DataMember]
        public string FileName { get; set; }
        [DataMember]
        public int? PrintingType { get; set; }
        [DataMember]
        public int? Object2Id { get; set; }
        [DataMember]
        public int? ObjectType2Id { get; set; }
        [DataMember]
        public int? CopiesNo { get; set; }
        [DataMember]
        public string ExternalPrinterName { get; set; }
    }
    /// <summary>
    /// Only members marked DataMember travel with the settings, so a new setting needs the
    /// attribute. A bool or int setting missing from a payload silently becomes false or 0 rather
    /// than failing.
    /// </summary>
    [DataContract]
    public class SettingsSOAP
    {
        /// <summary>
        /// Czy zapisywac kwerendy w trybie testowym i to dwie
        /// </summary>
        [DataMember]
        public bool testMode_saveSqlQuery { get; set; }
        /// <summary>
        /// Nazwa atrybutu opisujacego nazwe folderu z plikiem XML w ktorym sa informacje o ostatniej modyfikacji
        /// </summary>
        [DataMember]
        public string attributeName_PlikXML { get; set; }
        /// <summary>
        /// Nazwa atrybutu opisujacego zalaczniki do pliku (zdjecia, karty etc)
        /// </summary>
        [DataMember]
        public string attributeName_POWIAZANIA { get; set; }
        /// <summary>
        /// Plik do ktorego generuje dane o towarach do WWW
        /// </summary>
        [DataMember]
        public string fileNameArticlesXML { get; set; }
        /// <summary>
        /// Plik do ktorego generuje dane o stanie magazynowym towarów
        /// </summary>
        [DataMember]
        public string fileNameArticlesQuantityXML { get; set; }
        /// <summary>
        /// Plik konfiguracyjny do używanej biblioteki
        /// </summary>
        [DataMember]
        public string configFileName { get; set; }
        /// <summary>
        /// Plik konfiguracyjny do używanej biblioteki do klienta SOAP
        /// </summary>
        [DataMember]
        public string configFileNameSOAPClient { get; set; }
        /// <summary>
        /// Folder do zapisu pobranych dokumentow
        /// </summary>
        [DataMember]
        public string recivedFolder { get; set; }
        /// <summary>
        /// Folder do zapisu pobranych dokumentow, ktore majatrybut z nazwe kontrahenta w optimie
        /// </summary>
        [DataMember]
        public string recivedBadFolder { get; set; }
        /// <summary>
        /// Folder do zapisu pobranych i załadowanych dokumentow
        /// </summary>
        [DataMember]
        public string recivedLoadedFolder { get; set; }

        [DataMember]
        public string photoFilePath { get; set; }
        /// <summary>
        /// Nazwa potoku wewnetrzengo aplikacji
        /// </summary>
        [DataMember]
        public string workerPipeName { get; set; }
        /// <summary>
        /// Pobierac zdjecia artykulow bez zdefiniowanych atrybutow
        /// </summary>
        [DataMember]
        public bool GetPhotoWithoutAtribute { get; set; }        
        [DataMember]
        public string optimaLogin { get; set; }
        [DataMember]
        public string optimaPassword { get; set; }
        [DataMember]
        public string optimaDatabase { get; set; }
        [DataMember]
        public string optimaPath { get; set; }
        [DataMember]
        public string SQLServerName { get; set; }
        [DataMember]
        public string SQLUserID { get; set; }
        [DataMember]
        public string SQLPassword { get; set; }
        [DataMember]
        public string SQLDatabase { get; set; }
        /// <summary>
        /// Non-nullable, so a payload without this element yields false.
        /// </summary>
        [DataMember]
        public bool SQLTrustedConnection { get; set; }
        /// <summary>
        /// Okres ostatniej modyfikacji danych
        /// </summary>
        [DataMember]
        public int LastChangeXHours { get; set; }
        /// <summary>
        /// Grupa asortymentów z których pobierane są dane dla www np Internet
        /// </summary>
        [DataMember]
        public string articleGroupName { get; set; }
        /// <summary>
        /// Czy pobierac dane z podgrup
        /// </summary>
        [DataMember]
        public bool articleSubGroup { get; set; }
        /// <summary>
        /// Maksymalna liczba towarow wyeksportowanych do XML
        /// </summary>
        [DataMember]
        public int ArticlesXmlMaxItemsCount { get; set; }
        [DataMember]
        public string ArticlePackageOnlyWithAttributeCode { get; set; }
        [DataMember]
        public string ArticleQuantityIsZeroWithoutAttributeCode { get; set; }
        [DataMember]
        public bool SaveSqlQuery { get; set; }
        [DataMember]
        public string ArticlePriceListDic { get; set; }
        /// <summary>
        /// Włączenie/wylączenie obsługi dokumentów w trybie dostępnym dla klientów. Moduł 170
        /// </summary>
        [DataMember]
        public bool Modul_KB { get; set; }
        /// <summary>
        /// Włączenie/wylączenie obsługi kontrahentów
        /// </summary>
        [DataMember]
        public bool Modul_MAG_HANDEL { get; set; }
        /// <summary>
        /// Włączenie/wylączenie obsługi haseł GIF klientów (hasla do weryfikacji antywirusa podpisu elektroniczn
        /// </summary>
        [DataMember]
        public bool Modul_HAP { get; set; }
        /// <summary>
        /// Włączenie/wylączenie obsługi zamówien GIF klienta
        /// </summary>
        [DataMember]
        public bool Modul_KBP { get; set; }
        /// <summary>
        /// Włączenie/wylączenie obsługi Faktur klienta (odczyt)
        /// </summary>
        [DataMember]
        public bool Modul_FA { get; set; }
        [DataMember]
        public bool SearchCustomerByNIP { get; set; }
        [DataMember]
        public string PrintPDFTempFolder { get; set; }
        [DataMember]
        public int DefaultPrintIdFS { get; set; }
        [DataMember]
        public int DefaultPrintIdPA { get; set; }
        [DataMember]
        public int DefaultPrintIdWZ { get; set; }
        [DataMember]
        public int? DefaultNotDetalPriceTypeId { get; set; }
        [DataMember]
        public int? DefaultDetalPriceTypeId { get; set; }
        [DataMember]
        public bool DefaultPrint { get; set; }
        /// <summary>
        /// Non-nullable int, so an absent value yields 0.
        /// </summary>
        [DataMember]
        public int GetSalesInvoicePDFTimeOut { get; set; }
        [DataMember]
        public bool SetPodmiotGospodarczyByNIP { get; set; }
        [DataMember]
        public bool SetSalesOrderPayment_ConfirmRO { get; set; }
        [DataMember]
        public bool AddSalesOrder_CreateArticle { get; set; }
        [DataMember]
        public int AddSalesOrder_DefVatAmount { get; set; }
        [DataMember]
        public string AtrSourceName{ get; set; }
        [DataMember]
        public bool NetPrices { get; set; }
        [DataMember]
        public bool AcceptRO { get; set; }
        [DataMember]
        public bool AcceptInvoice { get; set; }
        [DataMember]
        public string SalesOrderWarehouseCode { get; set; }
        [DataMember]
        public string SalesOrder_CustomerGroup { get; set; }
        [DataMember]
        public bool SalesOrder_AddCustomerToGroup { get; set; }
        [DataMember]
        public bool SalesOrder_AddCustomerToGroupWhenNew { get; set; }
        [DataMember]
        public string ArticlePackageTempFolder { get; set; }
        [DataMember]
        public int ArticlePackageTimeOutInSec { get; set; }
        [DataMember]
        public int ArticlesQuantityXmlMaxItemsCount { get; set; }
        [DataMember]
        public string SoapAddress { get; set; }
        [DataMember]
        public string VersionHash { get; set; }
        [DataMember]
        public string InstanceName { get; set; }
        [DataMember]
        public string FolderDataFormat { get; set; }
        /// <summary>
        /// Unlike the other flags this is nullable. Null (not set) is a third state distinct from
        /// false.
        /// </summary>
        [DataMember]
        public bool? IsSandbox { get; set; }
        [DataMember]
        public string CustomerMode { get; set; }
        [DataMember]
        public bool ArticleQuantityFromLastTwoDays { get; set; }
        [DataMember]
        public bool IncludeRecipeStock { get; set; }
        [DataMember]
        public bool UpdateDefaultPriceOnCustomer { get; set; }
        [DataMember]
        public bool AutoupdateEnabled { get; set; }
        [DataMember]
        public bool PreviewEnabled { get; set; }
        [DataMember]
        public int DeletePrintingFilesAfterXHours { get; set; }
        /// <summary>
        /// The misspelled name is the wire name, and correcting it breaks existing payloads. Both
        /// lists here are null, not empty, when absent.
        /// </summary>
        [DataMember]
        public List<string> ArticleHiddenAttriubes { get; set; }
        [DataMember]
        public List<string> WarehouseCodeList{ get; set; }
        /// <summary>
        /// This string is carried as given; the class applies no validation to it.
        /// </summary>
        [DataMember]
        public string GetSalesOrderList2_ExtraWhereCondition { get; set; }
        [DataMember]
        public string DeliveryAttributeCode { get; set; }
        [DataMember]
        public bool UseOssProcedure { get; set; }
        [DataMember]
        public bool NotModifyDataOnCustomer { get; set; }
        [DataMember]
        public bool SetTransactionTypeByVatNumber { get; set; }
        [DataMember]
        public bool UseDefaultArticleVatRateForExport { get; set; }
    }
    /// <summary>
    /// This name collides with System.Threading.Tasks.Task. In files importing both namespaces,
    /// qualify one of them or the reference is ambiguous.
    /// </summary>
    [DataContract]
    public class Task
    {
        [DataMember()]
        public int? Id { get; set; } ///wartosc pobierana z kolmny "Id"
        /// <summary>
        /// Non-nullable, so an absent date arrives as DateTime.MinValue rather than null.
        /// </summary>
        [DataMember()]
        public DateTime ProcessDate { get; set; }///Data dodania do kolejki taska
        [DataMember()]
        public int ProcessModuleId { get; set; }///ModuleId taska ktory ma obsluzyc (standardowo bedzie to wartosc 135)
        [DataMember()]
        public int ActionCode { get; set; }///Kod akcji ktora wyzwala task
        [DataMember()]
        public byte[] ProcessActionData { get; set; }///Dane wejsciowe w postaci byt array (w naszym przypadku to string z JSONem)
        [DataMember()]
        public string ProcessActionText { get; set; }///Tekst dodatkowy do taska, jezeli potrzeba (w naszym przypadku moze to byc info do jakiej instancji taki task nalezy) - w Json jest obsuga w innej kolumnie
        [DataMember()]
        public DateTime? ProcessScheduleDate { get; set; }///Data zaplanowania wykonania taska. Jezeli null, to poprostu nie bedzie wykonywany.
        [DataMember()]
        public int? ProcessObjectId { get; set; }///SyComment.Id jezeli ma się odnosic do konkretnego dokumentu w Comarchu (np. do zaladowotowania FA)
        [DataMember()]
        public int? ProcessObjectTypeId { get; set; }///SyComment.ObjectType1 jezeli ma się odnosic do konkretnego dokumentu w Comarchu (np. ID dokumentu)
        [DataMember()]
        public int? ProcessObject2Id { get; set; }///SyComment.Id2 jezeli ma się odnosic do konkretnego dokumentu w Comarchu  (np. ID pozycji dokumentu)
        [DataMember()]
        public int? ProcessType2Id { get; set; }///SyComment.ObjectType2 jezeli ma się odnosic do konkretnego dokumentu w Comarchu (np. ID tabeli w jakiej jest pozycja, pewnie zawsze i tak bedzie -23)
        [DataMember()]
        public int ProcessPriority { get; set; }///Priorytet taska (nie ma znaczenia w porownaniu do reszty, tylko miedzy taskami tego samego modulu (master modulu wykonujacego task) i typu (standardowy, blokujacy)), im wieksza wartosc tym wyzszy priorytet
        [DataMember()]
        public int? SystemUserId { get; set; }///Comarchowe id uzytkownika, ktory zlecil wykonanie taska (przeniesione z istniejacego comarchowego mechanizmu)
        [DataMember()]
        public string ExternalUsername { get; set; }///Ten userename jest opcjonalny i moze Ci sie przydac jak beda jakies zaloguwania, a w przypadku serwisu bardzo przydatnyy
    }
    /// <summary>
    /// 0 is the default of this enum but is not declared. An uninitialized CourierType therefore
    /// cannot be serialized. Values 5 to 9 are undeclared as well, and OTHER is 10.
    /// </summary>
    [DataContract(Name = "CourierType")]
    public enum CourierType
    {
        [EnumMember()]
        DHL = 1,
        [EnumMember()]
        InPost = 2,
        [EnumMember()]
        DPD= 3,
        [EnumMember()]
        ENPP= 4,

        [EnumMember()]
        OTHER= 10,
    }
}
