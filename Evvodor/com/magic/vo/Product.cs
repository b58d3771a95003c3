/*
 * Describes a catalogue product, holding its metadata, download progress, update flags and filter
 * list in public fields. A second class describes an editable collection entry. ReadingLevel and
 * ProductOrder store the text they are given and also pull out the first run of digits as an
 * integer. Sorting and comparing can then use ReadingLevelAsInteger and ProductOrderAsInteger
 * without parsing again.
 */
using System;
using System.Collections.Generic;
using evranex.com.magic.enums;
using System.Text.RegularExpressions;
using System.Windows;

namespace evranex.com.magic.vo
{
    public class Product
    {
        public string ID;
        public string Name;
        public string Author;
        public string Description;
        public string ListImagePath;
        public string GridImagePath;
        public string ProductServerPath;
        public string ISBN10;
        public string ISBN13;
        public string UDID;
        public string RenderMetadata;
        public string ModifiedDate;
        public string GradeFrom;
        public string GradeTo;
        public string Key;
        public int ThumbnailHeight;
        public int ThumbnailWidth;
        public int DownloadedPercentage;
        public double DownloadedSize;
        public double TotalSize;
        public bool IsDownloaded;
        public bool IsDownloading;
        public bool IsReaderThemeDownloading;
        public bool IsArchivable;
        public bool Selected;
        public bool ShowReadingLevelInfo;
        public bool ManageSessionData;
        public bool CollectionChangable;
        public string SysDate;
        public string SubStartDate;
        public string SubExpiryDate;
        public ProductType Type;
        public SubjectType Subject;
        public SubjectType Subject2;
        public Visibility Visible;
        public bool ShowAnimation;
        public bool ProductMenuVisibility;
        public string ProductPath;
        public bool IsProductExtracted;
        public bool IsArchived;
        public bool IsRedownloaded;
        public bool OptionalUpdate;
        public bool ForceUpdate;
        public string Version;
        public bool Archiving;
        public ContentUpdateType UpdateType;
        public string KeyWords;
        public string ReaderThemeID;
        public string ReaderThemeVersion;

        /// <summary>
        /// Until a usable number is parsed, the reading level integer is -1 and the order integer
        /// is Int16.MaxValue (32767). In an ascending sort by order, an unordered product therefore
        /// follows any product whose parsed order is lower.
        /// </summary>
        string _strReadingLevel = string.Empty;
        int _iReadingLevelAsInteger = -1;
        string _strProductOrder = string.Empty;
        int _iProductOrderAsInteger = Int16.MaxValue;

        public string ReadingLevel
        {
            get
            {
                return _strReadingLevel;
            }
            set
            {
                _strReadingLevel = value;
                if (value != null)
                {
                    // Only the first run of digits is taken. For example, "540L" gives 540 and
                    // "Level 3-5" gives 3. Text with no digits, or a null value, leaves the
                    // previous integer unchanged, so setting "12" and then "abc" still reports 12.
                    string strParsedNumber = Regex.Match(value, @"\d+").Value;
                    if (!String.IsNullOrEmpty(strParsedNumber))
                    {
                        // If the digits overflow an int, such as "99999999999", TryParse fails and
                        // sets the out field to 0 rather than keeping the old value.
                        int.TryParse(strParsedNumber, out _iReadingLevelAsInteger);
                    }
                }
            }
        }

        public int ReadingLevelAsInteger
        {
            get
            {
                return _iReadingLevelAsInteger;
            }
        }

        public string ProductOrder
        {
            get
            {
                return _strProductOrder;
            }
            set
            {
                _strProductOrder = value;
                if (value != null)
                {
                    // Parses the same way as ReadingLevel. For example, "Order 7" gives 7, and a
                    // value with no digits leaves the prior order integer in place.
                    string strParsedNumber = Regex.Match(value, @"\d+").Value;
                    if (!String.IsNullOrEmpty(strParsedNumber))
                    {
                        int.TryParse(strParsedNumber, out _iProductOrderAsInteger);
                    }
                }
            }
        }

        public int ProductOrderAsInteger
        {
            get
            {
                return _iProductOrderAsInteger;
            }
        }

        List<ProductFilters> _lstProductFilters;
        public List<ProductFilters> ListProductFilters
        {
            get { return _lstProductFilters; }
            set { _lstProductFilters = value; }
        }

        public Product()
        {
            // -1 marks sizes and percentage as not yet known, which is different from a real 0 for
            // a download that has not started.
            TotalSize = -1;
            DownloadedSize = -1;
            DownloadedPercentage = -1;
            // The filter list starts empty so callers can add filters straight away, but a setter
            // call with null replaces it.
            _lstProductFilters = new List<ProductFilters>();
        }
    }

    /// <summary>
    /// Holds a collection's id, name and editing flags. It raises no change notification, so bound
    /// views do not refresh on their own.
    /// </summary>
    public class CollectionItem
    {
        int _id;
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        string _strName;
        public string Name
        {
            get { return _strName; }
            set { _strName = value; }
        }
        bool _bIsEditable;
        public bool IsEditable
        {
            get { return _bIsEditable; }
            set { _bIsEditable = value; }
        }
        bool _bInEditMode;
        public bool InEditMode
        {
            get { return _bInEditMode; }
            set { _bInEditMode = value; }
        }
        bool _bInNewMode;
        public bool InNewMode
        {
            get { return _bInNewMode; }
            set { _bInNewMode = value; }
        }
        bool _bSelected;
        public bool Selected
        {
            get { return _bSelected; }
            set { _bSelected = value; }
        }
    }
}
