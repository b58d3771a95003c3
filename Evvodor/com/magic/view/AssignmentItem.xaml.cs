/*
 * Displays one assignment row. On load it takes the AssignmentVM from DataContext and fills the
 * title, the description, an optional product thumbnail and a date line. It then keeps the date
 * line current by handling PropertyChanged from both the view model and its Response. The date
 * line shows Status when that is non-empty; otherwise it shows the submitted date or the due date,
 * worded relative to today. Mouse up selects the assignment. Stylus up selects it only if the
 * shared AssignmentsVM flag is still false after stylus down cleared it. Unloaded removes the
 * property-change subscriptions and both SizeChanged handlers.
 */
using evranex.com.magic.config;
using evranex.com.magic.vm.assignments;
using evranex.com.utils;
using evranex.Properties;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for AssignmentItem.xaml
    /// </summary>
    public partial class AssignmentItem : UserControl
    {       
        /// <summary>
        /// Color strings read from application resources in Init; they are turned into brushes each
        /// time the date line is set.
        /// </summary>
        private string SUBMITTED_DATE_COLOR; 
        private string DUE_DATE_COLOR;

        AssignmentVM _objAssignmentInfo;

        public AssignmentItem()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            SUBMITTED_DATE_COLOR = (string)Application.Current.FindResource("AssignmentSubmittedDate");
            DUE_DATE_COLOR = (string)Application.Current.FindResource("AssignmentDueDate");
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext must already be an AssignmentVM here: any other type makes the cast
            // throw, and null fails on the next line.
            _objAssignmentInfo = (AssignmentVM)this.DataContext;
            _objAssignmentInfo.PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);
            // Response is watched too because SubmittedDate lives on it; OnPropertyChanged looks
            // only at the property name, so events from either source go through the same
            // branches.
            _objAssignmentInfo.Response.PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);

            if (_objAssignmentInfo.ProductID == null)
            {
                ProductImageColumn.Visible = false;
            }
            else
            {
                // The URI is the configured thumbnail path, then the product ID, then the
                // extension built from "." and "png"; it must form an absolute URI or the
                // constructor throws.
                imgProduct.Source = new BitmapImage(new Uri(Config.GridThumbnailPath + _objAssignmentInfo.ProductID + CommonUtil.ConcatenateString(".", "png"), UriKind.Absolute));
            }

            txtTitle.Text = _objAssignmentInfo.Title;
            txtDescription.Text = _objAssignmentInfo.Description;

            Brush foregroundColor = CommonUtil.ConvertColorToBrush((string)Application.Current.FindResource("AssignmentTitleAndDescription"));
            txtTitle.Foreground = foregroundColor;
            txtDescription.Foreground = foregroundColor;

            // A non-empty Status takes precedence over any date and is drawn in the due-date
            // color.
            if (!string.IsNullOrEmpty(_objAssignmentInfo.Status))
            {
                txtDate.Text = _objAssignmentInfo.Status;
                txtDate.Foreground = CommonUtil.ConvertColorToBrush(DUE_DATE_COLOR);
            }
            else
            {
                SetDateInfo();
            }
        }
                
        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A Status change with a value shows that value; clearing Status or changing
            // SubmittedDate falls back to the date text. Changes to any other property are
            // ignored.
            if (e.PropertyName == "Status" && !string.IsNullOrEmpty(_objAssignmentInfo.Status))
            {
                txtDate.Text = _objAssignmentInfo.Status;
                txtDate.Foreground = CommonUtil.ConvertColorToBrush(DUE_DATE_COLOR);
            }
            else if (e.PropertyName == "SubmittedDate" || (e.PropertyName == "Status" && string.IsNullOrEmpty(_objAssignmentInfo.Status)))
            {
                SetDateInfo();
            }
        }

        private void SetDateInfo()
        {
            // The submitted date wins over the due date. With neither date, the text becomes empty
            // but the foreground is still set to the due color.
            if (!string.IsNullOrEmpty(_objAssignmentInfo.Response.SubmittedDate))
            {
                txtDate.Text = evranex.Properties.Resources.SUBMITTED_TEXT + ": " + ConvertToDisplayDate(_objAssignmentInfo.Response.SubmittedDate);
                txtDate.Foreground = CommonUtil.ConvertColorToBrush(SUBMITTED_DATE_COLOR);
            }
            else if (string.IsNullOrEmpty(_objAssignmentInfo.Response.SubmittedDate))
            {
                txtDate.Text = string.IsNullOrEmpty(_objAssignmentInfo.DueOn) ? string.Empty : (evranex.Properties.Resources.DUE_TEXT + ": " + ConvertToDisplayDate(_objAssignmentInfo.DueOn));
                txtDate.Foreground = CommonUtil.ConvertColorToBrush(DUE_DATE_COLOR);
            }
        }

        /// <summary>
        /// Expects "MM-dd-yyyy": part 0 is the month, part 1 the day and part 2 the year. Fewer
        /// than three parts or non-numeric parts make it throw, and so does an impossible date.
        /// </summary>
        string ConvertToDisplayDate(string strDate)
        {
            string[] strTmpDate = strDate.Split('-');
            DateTime dtTmpDate = new DateTime(int.Parse(strTmpDate[2]), int.Parse(strTmpDate[0]), int.Parse(strTmpDate[1]));

            // Both sides are compared as formatted day strings, so the time of day never matters;
            // a match returns a relative word in place of the date.
            string strToday = DateTime.Now.ToString("MM/dd/yyyy");
            string strYesterday = DateTime.Now.Subtract(new TimeSpan(1, 0, 0, 0)).ToString("MM/dd/yyyy");
            string strTomorrow = DateTime.Now.Add(new TimeSpan(1, 0, 0, 0)).ToString("MM/dd/yyyy");

            if (dtTmpDate.ToString("MM/dd/yyyy") == strToday)
                return evranex.Properties.Resources.TODAY_TEXT;
            else if (dtTmpDate.ToString("MM/dd/yyyy") == strYesterday)
                return evranex.Properties.Resources.YESTERDAY_TEXT;
            else if (dtTmpDate.ToString("MM/dd/yyyy") == strTomorrow)
                return evranex.Properties.Resources.TOMORROW_TEXT;
            else
            {
                // Any other day uses day, abbreviated month name in the current culture, and year.
                return dtTmpDate.ToString("dd-MMM-yyyy");
            }
        }

        private void TextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each text block is clamped to a fixed height of 26 once its rendered height exceeds
            // that.
            double maxHeight = 26;

            TextBlock senderBlock = (TextBlock)sender;
            if (senderBlock.ActualHeight > maxHeight)
            {
                senderBlock.Height = maxHeight;
            }

            // When the title has been clamped to the cap, the spacer row between lines shrinks to
            // 2.
            if (senderBlock == txtTitle && txtTitle.ActualHeight == maxHeight)
            {
                LineGap.Height = new System.Windows.GridLength(2);
            }
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _objAssignmentInfo.Select();
        }

        private void Border_StylusDown(object sender, StylusDownEventArgs e)
        {
            // Stylus down clears the shared flag; if it is set again during the gesture, stylus up
            // skips selection.
            AssignmentsVM.Instance.AssignmentsManipulations = false;
        }

        private void Border_StylusUp(object sender, StylusEventArgs e)
        {
            if (!AssignmentsVM.Instance.AssignmentsManipulations)
            {
                _objAssignmentInfo.Select();
            }
        }

        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // These unsubscriptions mirror the ones made in Loaded, so the view models stop
            // calling into this control after it leaves the tree.
            _objAssignmentInfo.PropertyChanged -= OnPropertyChanged;
            _objAssignmentInfo.Response.PropertyChanged -= OnPropertyChanged;
            txtDescription.SizeChanged -= TextBlockSizeChanged;
            txtTitle.SizeChanged -= TextBlockSizeChanged;
        }
    }
}
