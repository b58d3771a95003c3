/*
 * Holds one poll answer for a pie chart: its legend name, its percentage and a colour. The colour
 * is read from application resources, with the key chosen by whether the answer counts as yes or
 * true. All setters are private and raise change notifications, so values are set only by the
 * constructor and by Dispose, and bound views follow both.
 */
namespace evranex.com.magic.vm
{
    using MvvmFoundation.Wpf;

    public class PollDataItemVM : ObservableObject 
    {
        #region Members
        private string _strName;
        /// <summary>
        /// Backing field for PieChartColor.
        /// </summary>
        private string _strPollChartColor;
        private int _iPercentage;
        #endregion

        #region Properties
        public string Name
        {
            get
            {
                return this._strName;
            }

            private set
            {
                this._strName = value;
                base.RaisePropertyChanged("Name");
            }
        }

        public string PieChartColor
        {
            get
            {
                return this._strPollChartColor;
            }

            private set
            {
                this._strPollChartColor = value;
                base.RaisePropertyChanged("PieChartColor");
            }
        }

        public int Percent
        {
            get
            {
                return this._iPercentage;
            }

            private set
            {
                this._iPercentage = value;
                base.RaisePropertyChanged("Percent");
            }
        }
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// FindResource throws if the key is missing. The cast also requires that the resource be
        /// stored as a string rather than, for example, a Brush.
        /// </summary>
        public PollDataItemVM(string strLegendName, int iPercent, bool bYesValue)
        {
            this.Name = strLegendName;
            this.Percent = iPercent;

            if (bYesValue == true)
            {
                this.PieChartColor = (string)System.Windows.Application.Current.FindResource("PieChartColorYesOrTrue");
            }
            else
            {
                this.PieChartColor = (string)System.Windows.Application.Current.FindResource("PieChartColorNoOrFalse");
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Resets every value through its setter, so bindings see each change: the name and colour
        /// become null and the percentage becomes 0.
        /// </summary>
        public void Dispose()
        {
            this.PieChartColor = null;
            this.Name = null;
            this.Percent = 0;
        }

        #endregion
    }
}
