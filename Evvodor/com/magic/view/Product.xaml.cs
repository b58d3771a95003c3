/*
 * Shows one product tile bound to the ProductViewModel in DataContext: thumbnail, title, author,
 * download progress and placeholders, update overlays, ink pad button and product menu. The
 * constructor subscribes to two outside events, and UserControl_Loaded builds every binding and
 * stylus hook in code, choosing menu and ink pad visibility from the logged-in user's type. Taps
 * and overlay clicks reach view-model commands only while ShowAnimation is false. Stylus taps also
 * need the shared ProductsManipulation flag on ProductsViewModel.Instance to be false. Dispose
 * undoes the subscriptions and bindings and clears DataContext.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using evranex.com.magic.config;
using evranex.com.magic.enums;
using evranex.com.magic.vm;
using evranex.com.utils;
using System.Windows.Forms;
using evranex.com.magic.converter;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for product.xaml
    /// </summary>
    public partial class Product
    {
        public Product()
        {
            InitializeComponent();
            // These handlers stay attached until Dispose detaches them, so
            // OnForceUpdateValueChanged can fire before Loaded; that is why it checks the
            // converter field for null.
            LibrarySection.CloseProductMenuPopUp += ProductMenuPopup_Closed;
            ProductViewModel.ForceUpdateValueChanged += OnForceUpdateValueChanged;
        }

        /// <summary>
        /// Converter behind the GrdForceUpdate binding, kept so OnForceUpdateValueChanged can clear
        /// its ForceUpdate flag; it stays null until UserControl_Loaded gets past building it.
        /// </summary>
        private ForceUpdateVisibilityConverter _objForceUpdateVisibilityConverter;

        #region Event Handler
        /// <summary>
        /// Selects the product through its view-model command unless the tile is animating.
        /// Clickable_StylusUp also calls it with null arguments, so it must not use sender or e.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ProductViewModel objProductViewModel = (ProductViewModel)this.DataContext;
            if (objProductViewModel.ShowAnimation == false)
            {
                objProductViewModel.SelectProduct.Execute(null);
            }
        }

        /// <summary>
        /// Counts a stylus lift as a tap only while ProductsManipulation is still false, that is,
        /// when nothing set it between the matching StylusDown, which cleared it, and this lift.
        /// </summary>
        private void Clickable_StylusUp(object sender, StylusEventArgs e)
        {
            if (ProductsViewModel.Instance.ProductsManipulation == false)
            {
                Grid_MouseDown(null, null);
            }
        }

        private void Clickable_StylusDown(object sender, StylusDownEventArgs e)
        {
            // Prevents an accidental click or double click on the touch panel.
            ProductsViewModel.Instance.ProductsManipulation = false;
        }

        /// <summary>
        /// Offline, the message is shown and the command is skipped; otherwise the ink pad command
        /// gets the product ID, again only when the tile is not animating.
        /// </summary>
        private void BtnInkPad_StylusUp(object sender, StylusEventArgs e)
        {
            if (ProductsViewModel.Instance.ProductsManipulation == false)
            {
                if (Network.IsAvailable == false)
                {
                    CommonUtil.ShowMessage(Properties.Resources.INTERNET_UNAVAILABLE);
                    return;
                }
                ProductViewModel objProductViewModel = (ProductViewModel)this.DataContext;
                if (objProductViewModel.ShowAnimation == false)
                    objProductViewModel.InkPadClick.Execute(objProductViewModel.ID);
            }
        }

        private void BtnInkPad_StylusDown(object sender, StylusDownEventArgs e)
        {
            // Prevents an accidental click or double click on the touch panel.
            ProductsViewModel.Instance.ProductsManipulation = false;
        }

        /// <summary>
        /// DataContext is read before the try so the catch can still hide the tile; steps completed
        /// before a failure stay in effect.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ProductViewModel objProductViewModel = (ProductViewModel)this.DataContext;
            try
            {
                BoolToVisibilityConverter objBoolToVisibilityConverter = Resources["BoolToVisibilityConverter"] as BoolToVisibilityConverter;
                InverseBoolToVisibilityConverter objInverseBoolToVisibilityConverter = Resources["InverseBoolToVisibilityConverter"] as InverseBoolToVisibilityConverter;
                IntValueToVisibilityConverter objIntValueToVisibilityConverter = Resources["IntValueToVisibilityConverter"] as IntValueToVisibilityConverter;

                // SCHOOL_ADMIN shows the ink pad per ComponentVisibilityManager and binds the menu
                // button; PUBLISHER hides both with no binding; any other type hides the ink pad
                // and binds the menu. In the SCHOOL_ADMIN case the Collapsed value is replaced at
                // once by the binding set on the same property. Hidden keeps the ink pad's layout
                // space, where Collapsed would not.
                switch (LoginVM.Instance.UserInfo.Type)
                {
                    case UserType.SCHOOL_ADMIN:
                        ProductMenuToggleButton.Visibility = Visibility.Collapsed;
                        BtnInkPad.Visibility = (ComponentVisibilityManager.Instance.InkPadButtonVisible) ? Visibility.Visible : Visibility.Hidden;
                        ProductMenuToggleButton.SetBinding(VisibilityProperty, CommonUtil.GetBinding("ProductMenuVisibility", objBoolToVisibilityConverter, objProductViewModel, PropertyType.VISIBILITY)); break;

                    case UserType.PUBLISHER:
                        BtnInkPad.Visibility = Visibility.Hidden;
                        ProductMenuToggleButton.Visibility = Visibility.Collapsed; break;
                    default:
                        BtnInkPad.Visibility = Visibility.Hidden;
                        ProductMenuToggleButton.SetBinding(VisibilityProperty, CommonUtil.GetBinding("ProductMenuVisibility", objBoolToVisibilityConverter, objProductViewModel, PropertyType.VISIBILITY)); break;
                }

                // Loaded can fire more than once for the same control, so each handler is removed
                // before being added to keep it attached exactly once.
                Clickable.StylusDown -= Clickable_StylusDown;
                Clickable.StylusUp -= Clickable_StylusUp;
                Clickable.StylusDown += Clickable_StylusDown;
                Clickable.StylusUp += Clickable_StylusUp;

                BtnInkPad.StylusDown -= BtnInkPad_StylusDown;
                BtnInkPad.StylusUp -= BtnInkPad_StylusUp;
                BtnInkPad.StylusDown += BtnInkPad_StylusDown;
                BtnInkPad.StylusUp += BtnInkPad_StylusUp;

                // Fixed sizes: width and height size the placeholder images and lblDownloadGrid,
                // while the clickable area and image container get their own values directly.
                double width = 0, height = 0;

                width = 170;
                height = 290;
                Clickable.Width = 145;
                Clickable.Height = 187;
                ImgContainer.Width = 136;
                ImgContainer.Height = 176;

                // A new converter instance, shared by the undownloaded image and LblDownload
                // below, so both turn visible or hidden on the same DownloadedPercentage values.
                IntValueToVisibilityConverter converterProductDownloaded = new IntValueToVisibilityConverter();
                converterProductDownloaded.SetValues("-1", true);
                ImgGridThumbNailUndownloaded.Source = Resources["UndownloadedProduct"] as BitmapImage;
                ImgGridThumbNailUndownloaded.Height = height;
                ImgGridThumbNailUndownloaded.Width = width;
                ImgGridThumbNailUndownloaded.SetBinding(VisibilityProperty, CommonUtil.GetBinding("DownloadedPercentage", converterProductDownloaded, objProductViewModel, PropertyType.VISIBILITY));

                // ForceUpdate is copied from the view model only once, here; afterwards only
                // OnForceUpdateValueChanged changes it, through the field set below.
                ForceUpdateVisibilityConverter objForceUpdateVisibilityConverter = new ForceUpdateVisibilityConverter();
                objForceUpdateVisibilityConverter.SetValues("-1", true);
                objForceUpdateVisibilityConverter.ForceUpdate = objProductViewModel.ForceUpdate;

                LblForceUpdate.Content = Properties.Resources.UPDATE_CONTENT_TEXT.ToUpper();
                _objForceUpdateVisibilityConverter = objForceUpdateVisibilityConverter;
                // The forced-update overlay shows on a downloaded product that must be updated;
                // the optional one while OptionalUpdate is set.
                GrdForceUpdate.SetBinding(VisibilityProperty, CommonUtil.GetBinding("DownloadedPercentage", objForceUpdateVisibilityConverter, objProductViewModel, PropertyType.VISIBILITY));
                GrdOptionalUpdate.SetBinding(VisibilityProperty, CommonUtil.GetBinding("OptionalUpdate", objBoolToVisibilityConverter, objProductViewModel, PropertyType.VISIBILITY));
                BtnOptionalUpdate.Content = Properties.Resources.UPDATE_CONTENT_TEXT;

                LblDownload.SetBinding(VisibilityProperty, CommonUtil.GetBinding("DownloadedPercentage", converterProductDownloaded, objProductViewModel, PropertyType.VISIBILITY));

                //Progress bar is visible while the product is downloading
                pbDownloadGrid.SetBinding(VisibilityProperty, CommonUtil.GetBinding("IsDownloading", objBoolToVisibilityConverter, objProductViewModel, PropertyType.VISIBILITY));

                //DownloadProgress value depend on the progress of the file downloading
                pbDownloadGrid.SetBinding(RangeBase.ValueProperty, CommonUtil.GetBinding("DownloadedPercentage", objProductViewModel, PropertyType.DOUBLE));

                ImgGridThumbNailDownloading.Source = Resources["DownloadingProduct"] as BitmapImage;
                ImgGridThumbNailDownloading.Height = height;
                ImgGridThumbNailDownloading.Width = width;
                // This converter comes from the control's resources and is configured in place
                // before its binding is set, with a different value list and flag than the
                // undownloaded converter.
                objIntValueToVisibilityConverter.SetValues("-1,100", false);
                ImgGridThumbNailDownloading.SetBinding(VisibilityProperty, CommonUtil.GetBinding("DownloadedPercentage", objIntValueToVisibilityConverter, objProductViewModel, PropertyType.VISIBILITY));

                ImgGridThumbNailSelect.Source = Resources["SelectDownloadedProduct"] as BitmapImage;
                ImgGridThumbNailSelect.SetBinding(VisibilityProperty, CommonUtil.GetBinding("Selected", objBoolToVisibilityConverter, objProductViewModel, PropertyType.VISIBILITY));

                // The handler detaches itself after the first size change, so the 30-pixel cap is
                // applied once after the title first lays out.
                ListThumbnailTitle.SizeChanged += ListThumbnailTitle_SizeChanged;
                ListThumbnailTitle.Text = objProductViewModel.Name;

                // With no author the text block is Hidden, which keeps its layout space.
                if (string.IsNullOrEmpty(objProductViewModel.Author))
                {
                    TxtAuthor.Visibility = Visibility.Hidden;
                }
                else
                {
                    TxtAuthor.Text = Properties.Resources.BY_AUTHOR + " " + objProductViewModel.Author;
                }

                // The three view-model properties feed one multi-binding with no per-property
                // converter; DownloadInfoConverter from resources combines their values into the
                // label content.
                List<KeyValuePair<string, IValueConverter>> objPropertyValues = new List<KeyValuePair<string, IValueConverter>>();
                objPropertyValues.Add(new KeyValuePair<string, IValueConverter>("DownloadedPercentage", null));
                objPropertyValues.Add(new KeyValuePair<string, IValueConverter>("IsDownloading", null));
                objPropertyValues.Add(new KeyValuePair<string, IValueConverter>("IsDownloaded", null));
               
                lblDownloadGrid.Width = width;

                // Hides the download info label while the product is downloading.
                lblDownloadGrid.SetBinding(VisibilityProperty, CommonUtil.GetBinding("IsDownloading", objInverseBoolToVisibilityConverter, objProductViewModel, PropertyType.VISIBILITY));
                lblDownloadGrid.SetBinding(ContentProperty, CommonUtil.GetMultiBinding(objPropertyValues, Resources["DownloadInfoConverter"] as DownloadInfoConverter, objProductViewModel, PropertyType.STRING));

                ImgGridThumbNail.Width = 136;
                ImgGridThumbNail.Height = 176;
                // The thumbnail path is GridThumbnailPath + ID + ".png"; for ID 42 it ends in
                // "42.png". The Uri must be absolute, otherwise its constructor throws and the
                // catch hides the tile.
                ImgGridThumbNail.Source = new BitmapImage(new Uri(Config.GridThumbnailPath + objProductViewModel.ID + CommonUtil.ConcatenateString(".", "png"), UriKind.Absolute));

                viewAnimation.SetBinding(VisibilityProperty, CommonUtil.GetBinding("ShowAnimation", objBoolToVisibilityConverter, objProductViewModel, PropertyType.VISIBILITY));

                // Same remove-then-add pattern as above, so repeated Loaded events don't stack
                // handlers.
                ProductMenuControl.ProductMenuPopup.Closed -= ProductMenuPopup_Closed;
                ProductMenuToggleButton.StylusUp -= ProductMenuToggleButton_StylusUp;
                ProductMenuControl.ProductMenuPopup.Closed += ProductMenuPopup_Closed;
                ProductMenuToggleButton.StylusUp += ProductMenuToggleButton_StylusUp;
            }
            catch (Exception)
            {
                // Any setup failure collapses the tile through the view model and clears
                // AllowVisibilityChange.
                objProductViewModel.Visible = Visibility.Collapsed;
                objProductViewModel.AllowVisibilityChange = false;
            }
        }

        /// <summary>
        /// If the title lays out taller than 30 it is clamped to 30; then the handler unsubscribes,
        /// so later resizes are not checked again.
        /// </summary>
        private void ListThumbnailTitle_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ListThumbnailTitle.ActualHeight > 30)
            {
                ListThumbnailTitle.Height = 30;
            }
            ListThumbnailTitle.SizeChanged -= ListThumbnailTitle_SizeChanged;
        }

        /// <summary>
        /// Reached from the popup's own Closed event and from LibrarySection.CloseProductMenuPopUp;
        /// it resets the popup and toggle and turns parent scrolling back on.
        /// </summary>
        private void ProductMenuPopup_Closed(object sender, EventArgs e)
        {
            ProductMenuControl.ProductMenuPopup.IsOpen = false;
            ProductMenuToggleButton.IsChecked = false;
            ProductViewGrid.ParentScrollContainer.EnableScrolling = true;
        }

        private void ProductMenuToggleButton_StylusUp(object sender, StylusEventArgs e)
        {
            ShowProductMenuPopup(null, null);
        }

        /// <summary>
        /// Checks the toggle before showing the menu so the button matches the open popup;
        /// ProductMenuPopup_Closed unchecks it.
        /// </summary>
        private void ShowProductMenuPopup(object sender, RoutedEventArgs e)
        {
            ProductMenuToggleButton.IsChecked = true;
            ProductMenuControl.ShowProductMenuPopup();
        }

        /// <summary>
        /// Clears the flag only once Loaded has stored the converter; before that the event is
        /// ignored and the value read at load is used.
        /// </summary>
        private void OnForceUpdateValueChanged(object sender, EventArgs e)
        {
            if (_objForceUpdateVisibilityConverter == null)
                return;
            _objForceUpdateVisibilityConverter.ForceUpdate = false;
        }
        #endregion

        /// <summary>
        /// Does nothing while archiving. In SELECT mode it selects the product without asking;
        /// otherwise, when not animating, Yes hides the overlay and upgrades (offline shows a
        /// message instead) and No opens the product. Animating outside SELECT does nothing.
        /// </summary>
        private void OptionalUpdate()
        {
            ProductViewModel objProductViewModel = (ProductViewModel)this.DataContext;

            // While archiving, no prompt or selection happens at all.
            if (objProductViewModel.Archiving)
            {
                objProductViewModel = null;
                return;
            }

            // Yes action: offline it shows a message and leaves the overlay in place; online it
            // collapses the overlay and runs the upgrade command.
            Action actUpdateProduct = () =>
            {
                if (Network.IsAvailable == false)
                {
                    CommonUtil.ShowMessage(Properties.Resources.INTERNET_UNAVAILABLE);
                    objProductViewModel = null;
                    return;
                }
                GrdOptionalUpdate.Visibility = Visibility.Collapsed;
                objProductViewModel.UpgradeProduct.Execute(null);
            };
            // No action opens the product instead of upgrading it.
            Action actProductDetails = () => objProductViewModel.SelectProduct.Execute(null);

            if (objProductViewModel.ShowAnimation == false
                && ProductsViewModel.Instance.Mode != ProductMode.SELECT)
            {
                // Captions are set and the manager registered just before the message and
                // unregistered right after, confining the custom button text to this one prompt.
                MessageBoxManager.Yes = evranex.Properties.Resources.UPDATE_CONTENT_TEXT;
                MessageBoxManager.No = evranex.Properties.Resources.NOT_NOW_CONTENT_TEXT;
                MessageBoxManager.Register();
                CommonUtil.ShowMessage(Properties.Resources.OPTIONAL_UPDATE_CONTENT_MSG, MessageBoxButton.YesNo, actUpdateProduct, actProductDetails);
                MessageBoxManager.Unregister();
            }
            else if (ProductsViewModel.Instance.Mode == ProductMode.SELECT)
            {
                // In SELECT mode a tap selects the product without a prompt, even while it is
                // animating.
                objProductViewModel.SelectProduct.Execute(null);
            }

            objProductViewModel = null;
        }

        /// <summary>
        /// Works like OptionalUpdate but with OK/Cancel: OK, when online, collapses the forced
        /// overlay and runs SelectProduct rather than an upgrade command; Cancel passes no action,
        /// so nothing happens.
        /// </summary>
        private void ForceUpdate()
        {
            ProductViewModel objProductViewModel = (ProductViewModel)this.DataContext;

            if (objProductViewModel.Archiving)
            {
                objProductViewModel = null;
                return;
            }
            Action actUpdateProduct = () =>
            {
                if (Network.IsAvailable == false)
                {
                    CommonUtil.ShowMessage(Properties.Resources.INTERNET_UNAVAILABLE);
                    objProductViewModel = null;
                    return;
                }
                GrdForceUpdate.Visibility = Visibility.Collapsed;
                objProductViewModel.SelectProduct.Execute(null);
            };

            if (objProductViewModel.ShowAnimation == false
                && ProductsViewModel.Instance.Mode != ProductMode.SELECT)
            {
                // Only the OK caption is replaced; Cancel keeps its default text.
                MessageBoxManager.OK = Properties.Resources.UPDATE_CONTENT_TEXT;
                MessageBoxManager.Register();
                CommonUtil.ShowMessage(Properties.Resources.OPTIONAL_UPDATE_CONTENT_MSG, MessageBoxButton.OKCancel, actUpdateProduct, null);
                MessageBoxManager.Unregister();
            }
            else if (ProductsViewModel.Instance.Mode == ProductMode.SELECT)
            {
                objProductViewModel.SelectProduct.Execute(null);
            }

            objProductViewModel = null;
        }

        /// <summary>
        /// Button clicks and mouse and stylus releases on the optional overlay all lead to the same
        /// prompt.
        /// </summary>
        private void BtnOptionalUpdate_Click(object sender, RoutedEventArgs e)
        {
            OptionalUpdate();
        }

        private void GrdOptionalUpdate_MouseUp(object sender, MouseButtonEventArgs e)
        {
            OptionalUpdate();
        }

        private void GrdOptionalUpdate_StylusUp(object sender, StylusEventArgs e)
        {
            OptionalUpdate();
        }

        /// <summary>
        /// Mouse and stylus releases on the forced overlay both lead to ForceUpdate.
        /// </summary>
        private void GrdForceUpdate_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ForceUpdate();
        }

        private void GrdForceUpdate_StylusUp(object sender, StylusEventArgs e)
        {
            ForceUpdate();
        }

        /// <summary>
        /// Undoes the subscriptions made by the constructor and Loaded, clears the bindings built
        /// in code, disposes the menu control and drops DataContext; the title handler is removed
        /// here too in case it never fired.
        /// </summary>
        public void Dispose()
        {
            LibrarySection.CloseProductMenuPopUp -= ProductMenuPopup_Closed;
            ProductViewModel.ForceUpdateValueChanged -= OnForceUpdateValueChanged;
            ListThumbnailTitle.SizeChanged -= ListThumbnailTitle_SizeChanged;

            // The bindings were built with the view model passed in, so clearing them, as well as
            // DataContext, drops this control's links to it.
            BindingOperations.ClearAllBindings(BtnInkPad);
            BindingOperations.ClearAllBindings(LblDownload);
            BindingOperations.ClearAllBindings(pbDownloadGrid);
            BindingOperations.ClearAllBindings(lblDownloadGrid);
            BindingOperations.ClearAllBindings(ProductMenuToggleButton);
            BindingOperations.ClearAllBindings(ImgGridThumbNailSelect);
            BindingOperations.ClearAllBindings(ImgGridThumbNailDownloading);
            BindingOperations.ClearAllBindings(ImgGridThumbNailUndownloaded);
            BindingOperations.ClearAllBindings(viewAnimation);
            BindingOperations.ClearAllBindings(GrdForceUpdate);
            BindingOperations.ClearAllBindings(GrdOptionalUpdate);
            BindingOperations.ClearAllBindings(this);

            Clickable.StylusDown -= Clickable_StylusDown;
            Clickable.StylusUp -= Clickable_StylusUp;

            BtnInkPad.StylusDown -= BtnInkPad_StylusDown;
            BtnInkPad.StylusUp -= BtnInkPad_StylusUp;

            ProductMenuControl.ProductMenuPopup.Closed -= ProductMenuPopup_Closed;
            ProductMenuToggleButton.StylusUp -= ProductMenuToggleButton_StylusUp;

            ProductMenuControl.Dispose();

            this.DataContext = null;
        }

    }
}
