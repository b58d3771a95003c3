/*
 * Shows one assignment as a selectable row, bound through its DataContext to an AssignmentVM. The
 * Loaded handler reads that view model, subscribes to change notifications on it and on its
 * Response, and fills the title, description, optional thumbnail and a single date line. Later
 * changes flow through OnPropertyChanged, which redraws the date line and the selection colors and
 * raises AssignmentSelected when the item becomes selected. Mouse and stylus input call Select on
 * the view model rather than changing visuals directly, so the visuals always follow the view
 * model's Selected flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using evranex.Properties;
using evranex.com.magic.config;
using evranex.com.magic.vm.assignments;
using evranex.com.utils;

namespace evranex.com.magic.view
{
    public partial class SelectableAssignmentItem : UserControl
    {
        // ==================================== EVENT HANDLING ==========================================
        public event EventHandler AssignmentSelected;

        // ================================= PRIVATE MEMBERS ============================================
        /// <summary>
        /// This contains the Assignment information for the current instance of 
        /// the SelectableAssignmentItem
        /// </summary>
        private AssignmentVM _objAssignmentInfo;

        /// <summary>
        /// Color strings looked up once from application resources in Init; each is turned into a
        /// brush by CommonUtil.ConvertColorToBrush whenever it is applied.
        /// </summary>
        private string SELECTED_COLOR;
        private string TITLE_DESC_COLOR;
        private string SUBMITTED_DATE_COLOR;
        private string DUE_DATE_COLOR;

        // ================================ CTOR & DTOR =================================================

        public SelectableAssignmentItem()
        {
            InitializeComponent();
            // Must run before Loaded, because every coloring method reads these color fields.
            Init();
        }

        private void Init()
        {
            // FindResource throws if a key is missing, and the cast requires each resource to be
            // stored as a string.
            SELECTED_COLOR = (string)Application.Current.FindResource("SelectedAssignmentTitleAndDescription");
            TITLE_DESC_COLOR = (string)Application.Current.FindResource("AssignmentTitleAndDescription");
            SUBMITTED_DATE_COLOR = (string)Application.Current.FindResource("AssignmentSubmittedDate");
            DUE_DATE_COLOR = (string)Application.Current.FindResource("AssignmentDueDate");
        }

        // ========================== LOAD/UNLOAD/INIT/DISP =============================================

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The DataContext must be an AssignmentVM with a non-null Response, or the cast or the
            // subscription below throws.
            _objAssignmentInfo = (AssignmentVM)DataContext;
            _objAssignmentInfo.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnPropertyChanged);
            // Both sources feed the same handler, which tells them apart only by property name.
            _objAssignmentInfo.Response.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnPropertyChanged);

            if (_objAssignmentInfo.ProductID == null) // No Thumbnail
            {
                ProductImageColumn.Visible = false;
            }
            else // Show product Thumbnail image
            {
                // The thumbnail URI is the configured folder, then the product ID, then ".png",
                // parsed as an absolute URI.
                imgProduct.Source = new BitmapImage(new Uri(Config.GridThumbnailPath + _objAssignmentInfo.ProductID + CommonUtil.ConcatenateString(".", "png"), UriKind.Absolute));
            }

            txtTitle.Text = _objAssignmentInfo.Title; //Title
            txtDescription.Text = _objAssignmentInfo.Description; //Description

            // Add only due date later to prevent scroll flicker
            if (!string.IsNullOrEmpty(_objAssignmentInfo.Status))
            {
                // A non-empty Status takes the date line's place and is always shown in the
                // due-date color.
                txtDate.Text = _objAssignmentInfo.Status;
                txtDate.Foreground = CommonUtil.ConvertColorToBrush(DUE_DATE_COLOR);
            }
            else
            {
                SetDateInfo();
            }
            SetComponentColorsAndVisibility();

            // For bottom border
            ObservableCollection<AssignmentVM> assignments = AssignmentsVM.Instance.Assignments;
            // IndexOf gives -1 when the item is not in the shared list; that also counts as "not
            // last", except in an empty list, where Count - 1 is -1 too.
            int index = assignments.IndexOf(_objAssignmentInfo);
            // Only the last row keeps BottomBorder; with 3 items, indexes 0 and 1 switch to the
            // second border and pull the selection bar down by one pixel, while index 2 keeps the
            // original.
            if (index != assignments.Count - 1)
            {
                BottomBorder.Visible = false;
                BottomBoder2.Visibility = Visibility.Visible;
                SelectionBar.Margin = new Thickness(0, 0, 0, -1);
            }
        }

        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Status outranks the submitted and due dates, matching the order used in the Loaded
            // handler.
            if (e.PropertyName == "Status" && !string.IsNullOrEmpty(_objAssignmentInfo.Status))
            {
                txtDate.Text = _objAssignmentInfo.Status;
                txtDate.Foreground = CommonUtil.ConvertColorToBrush(DUE_DATE_COLOR);
            }
            else if ((e.PropertyName == "SubmittedDate") || (e.PropertyName == "Status" && string.IsNullOrEmpty(_objAssignmentInfo.Status)))
            {
                SetDateInfo();
            }

            // Runs for every property change, so a change to any property can recolor the title
            // and description.
            SetComponentColorsAndVisibility();

            if (e.PropertyName == "Selected" && _objAssignmentInfo.Selected)
            {
                // Fires only when Selected turns true; the view model is passed as sender instead
                // of this control.
                if (AssignmentSelected != null)
                {
                    //Signal the ViewSelectableItem of the item selection
                    AssignmentSelected(_objAssignmentInfo, new EventArgs());
                }
            }
        }

        private void SetDateInfo()
        {
            // A submitted date wins over the due date; with neither, the date line is left empty.
            if (!string.IsNullOrEmpty(_objAssignmentInfo.Response.SubmittedDate))
            {
                txtDate.Text = evranex.Properties.Resources.SUBMITTED_TEXT + ": " + ConvertToDisplayDate(_objAssignmentInfo.Response.SubmittedDate);
                txtDate.Foreground = CommonUtil.ConvertColorToBrush(SUBMITTED_DATE_COLOR);
            }
            else
            {
                txtDate.Text = string.IsNullOrEmpty(_objAssignmentInfo.DueOn) ? string.Empty : evranex.Properties.Resources.DUE_TEXT + ": " + ConvertToDisplayDate(_objAssignmentInfo.DueOn);
                txtDate.Foreground = CommonUtil.ConvertColorToBrush(DUE_DATE_COLOR);
            }
        }

        private void SetComponentColorsAndVisibility()
        {
            if (_objAssignmentInfo.Selected)
            {
                SolidColorBrush objForegroundBrush = CommonUtil.ConvertColorToBrush(SELECTED_COLOR);
                txtTitle.Foreground = objForegroundBrush;
                txtDescription.Foreground = objForegroundBrush;
                SelectedBg.Visibility = Visibility.Visible;
                SelectedIcon.Visibility = Visibility.Visible;
            }
            else
            {
                SolidColorBrush objForegroundBrush = CommonUtil.ConvertColorToBrush(TITLE_DESC_COLOR);
                txtTitle.Foreground = objForegroundBrush;
                txtDescription.Foreground = objForegroundBrush;

                // The date color is chosen by looking for the English words "Due" or "Submitted"
                // in the shown text, so text without either keeps its current color.
                if (txtDate.Text.IndexOf("Due") > -1)
                {
                    txtDate.Foreground = CommonUtil.ConvertColorToBrush(DUE_DATE_COLOR);
                }
                else if (txtDate.Text.IndexOf("Submitted") > -1)
                {
                    txtDate.Foreground = CommonUtil.ConvertColorToBrush(SUBMITTED_DATE_COLOR);
                }

                SelectedBg.Visibility = Visibility.Collapsed;
                SelectedIcon.Visibility = Visibility.Collapsed;
            }
        }

        private String ConvertToDisplayDate(String strDate)
        {
            // Expects month, day and year joined by '-', so part 0 is the month, part 1 the day
            // and part 2 the year; other shapes make Split, Parse or the DateTime constructor
            // throw.
            String[] arrDate = strDate.Split('-');
            DateTime chosenDate = new DateTime(int.Parse(arrDate[2]), int.Parse(arrDate[0]), int.Parse(arrDate[1]));

            String strToday = DateTime.Now.ToString("MM/dd/yyyy");
            String strYesterday = (DateTime.Now.Subtract(new TimeSpan(1, 0, 0, 0))).ToString("MM/dd/yyyy");
            String strTomorrow = (DateTime.Now.Add(new TimeSpan(1, 0, 0, 0))).ToString("MM/dd/yyyy");

            // All three comparisons use the same "MM/dd/yyyy" text form, so the time of day plays
            // no part.
            if (chosenDate.ToString("MM/dd/yyyy") == strToday)
            {
                return evranex.Properties.Resources.TODAY_TEXT;
            }
            else if (chosenDate.ToString("MM/dd/yyyy") == strYesterday)
            {
                return evranex.Properties.Resources.YESTERDAY_TEXT;
            }
            else if (chosenDate.ToString("MM/dd/yyyy") == strTomorrow)
            {
                return evranex.Properties.Resources.TOMORROW_TEXT;
            }
            else
            {
                // Dates other than yesterday, today and tomorrow are shown as day, short month
                // name and four-digit year.
                return chosenDate.ToString("dd-MMM-yyyy");
            }
        }

        private void TextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Height in device-independent units that the code treats as two lines of text.
            double dMaxHeight = 26; // two lines for description text block

            TextBlock objCurrTxtBlock = (TextBlock)sender;

            if (objCurrTxtBlock.ActualHeight > dMaxHeight) // precaution, in case the text becomes longer
            {
                // A fixed Height stops the block from growing past the limit.
                objCurrTxtBlock.Height = dMaxHeight; // Add ... to the text
            }

            // Applies only to the title, and only when its ActualHeight equals the 26-unit limit
            // exactly; the row gap is then set to 2.
            if (objCurrTxtBlock == txtTitle && txtTitle.ActualHeight == dMaxHeight) // title is showing only one line
            {
                LineGap.Height = new GridLength(2);
            }
        }

        private void Border_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _objAssignmentInfo.Select();
        }

        private void Border_StylusDown(object sender, StylusDownEventArgs e)
        {
            // Clears the shared manipulation flag at the start of each stylus touch.
            AssignmentsVM.Instance.AssignmentsManipulations = false;
        }

        private void Border_StylusUp(object sender, StylusEventArgs e)
        {
            // Selects on stylus release only if the shared flag is still false since StylusDown.
            if (!AssignmentsVM.Instance.AssignmentsManipulations)
            {
                _objAssignmentInfo.Select();
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing a newly created delegate works because delegates compare equal by target
            // and method, so this detaches the handlers added in Loaded.
            _objAssignmentInfo.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnPropertyChanged);
            _objAssignmentInfo.Response.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnPropertyChanged);
            txtDescription.SizeChanged -= new SizeChangedEventHandler(TextBlockSizeChanged);
            txtTitle.SizeChanged -= new SizeChangedEventHandler(TextBlockSizeChanged);
        }
    }
}
