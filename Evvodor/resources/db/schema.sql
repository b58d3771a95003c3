-- Base schema of resources/db/db.sqlite: the tables and columns that DatabaseManager reads and
-- writes and that DbUpgrader does not create. DbUpgrader, run on the database afterwards,
-- adds Version, AnnotationFilesData, AnnotationFilesDataTeacherSubmission, ProductFilters,
-- ReaderThemeInfo and the Products columns OptionalUpdate, ForceUpdate, Version, KeyWords and
-- ReaderThemeId.
-- Columns written through SecurityManager.EncryptString hold text whatever the value.

CREATE TABLE Products (
    ProductId TEXT,
    ProductType TEXT,
    Title TEXT,
    Author TEXT,
    ListThumbnailPath TEXT,
    GridThumbnailPath TEXT,
    ThumbnailHeight TEXT,
    ThumbnailWidth TEXT,
    MetaData TEXT,
    ISBN10 TEXT,
    ISBN13 TEXT,
    ReadingLevel TEXT,
    IsProductDownloaded TEXT,
    ProductServerPath TEXT,
    UDID TEXT,
    Downloaded TEXT,
    TotalSize REAL,
    modified_date TEXT,
    Subject INTEGER,
    Subject2 INTEGER,
    RenderMetadata TEXT,
    GradeFrom TEXT,
    GradeTo TEXT,
    ProductAuth TEXT,
    SysDate TEXT,
    SubStartDate TEXT,
    SubExpiryDate TEXT,
    ProductOrder INTEGER,
    ProductPath TEXT,
    isProductExtracted TEXT
);

CREATE TABLE PurchasedProducts (
    ID TEXT
);

CREATE TABLE Product_Collection (
    COLLECTION_ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Collection_Name TEXT,
    IS_EDITABLE INTEGER
);

CREATE TABLE Product_Collection_Details (
    COLLECTION_ID INTEGER,
    PRODUCT_ID TEXT
);

CREATE TABLE ProductInformation (
    Transaction_ID TEXT,
    Login_ID TEXT,
    ProductID TEXT,
    Page_Num TEXT,
    Product_Data_Type TEXT,
    Product_Data TEXT,
    CreatedDate TEXT,
    LastModified TEXT,
    Action TEXT,
    isDirty TEXT
);

CREATE TABLE ProductTinCanInformation (
    Transaction_ID TEXT,
    TinCanObject TEXT,
    additionalInfo TEXT
);

CREATE TABLE AssignmentDetails (
    AssignmentID TEXT,
    LoginID TEXT,
    ProductID TEXT,
    Title TEXT,
    Description TEXT,
    DueDate TEXT,
    Status TEXT,
    LearnerResponseText TEXT,
    DueStatus TEXT,
    TeacherProfileImagePath TEXT,
    TeacherProfilepictureAdded TEXT,
    TeacherFirstName TEXT,
    TeacherUserName TEXT,
    hasAttachment TEXT,
    ModifiedDate TEXT,
    TransactionID TEXT,
    TinCanObject TEXT,
    SubmittedDate TEXT
);

CREATE TABLE AttachmentDetails (
    AssignmentID TEXT,
    LoginID TEXT,
    AttachmentURL TEXT,
    isDirty TEXT
);

CREATE TABLE Crypto (
    key TEXT
);

CREATE TABLE LanguageApplied (
    Name TEXT,
    Language TEXT
);
