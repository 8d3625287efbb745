// Stand-in for WixInstallBA's UI pieces that SetupPagesLib derives from or uses: the page base
// class, the system image helper and the path text box.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace WixInstallBA
{
    /// <summary>
    /// Base of the wizard pages; its handlers move through the wizard by way of SetupView.
    /// </summary>
    public class UserControlBase : UserControl
    {
        public virtual void PageAnimatingToVisible()
        {
        }

        public virtual void PageAnimatingToHide()
        {
        }

        protected void ButtonClick_PageChangeNext(object sender, RoutedEventArgs e)
        {
            WixInstallBA.SetupView.ButtonClick_PageChangeNext(sender, e);
        }

        protected void ButtonClick_PageChangeBack(object sender, RoutedEventArgs e)
        {
            WixInstallBA.SetupView.ButtonClick_PageChangeBack(sender, e);
        }

        protected void ButtonClick_PageChange_ProgressPage(object sender, RoutedEventArgs e)
        {
            WixInstallBA.SetupView.ButtonClick_PageChange_ProgressPage(sender, e);
        }

        protected void ButtonClick_PageChange_ModalBack(object sender, RoutedEventArgs e, Grid page)
        {
            WixInstallBA.SetupView.ButtonClick_PageChange_ModalBack(sender, e, page, true);
        }

        /// <summary>
        /// Ends the wizard; the engine is told to quit with the setup's result.
        /// </summary>
        protected virtual void ButtonClick_CloseApplication(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBADispatcher.InvokeShutdown();
        }

        protected void ButtonClick_CancelApplication(object sender, RoutedEventArgs e)
        {
            WixInstallBA.SetupModel.Result = SetupModel.ERROR_INSTALL_USEREXIT;
            WixInstallBA.WixInstallBADispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Puts the chosen folder into the TextBox beside the button and through its binding.
        /// </summary>
        protected void ButtonClick_BrowseFolder(object sender, RoutedEventArgs e)
        {
            Panel panel = ((FrameworkElement)sender).Parent as Panel;
            TextBox textBox = panel == null ? null : panel.Children.OfType<TextBox>().FirstOrDefault();
            if (textBox == null)
            {
                return;
            }
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = textBox.Text })
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                textBox.Text = dialog.SelectedPath;
            }
            textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        }

        /// <summary>
        /// Opens the file that the BeLicenseAgreementDocument variable names.
        /// </summary>
        protected void LaunchLicenseAgreementDocument(object sender)
        {
            string document = WixInstallBA.SetupModel.SafeStringVariable("BeLicenseAgreementDocument");
            if (!File.Exists(document))
            {
                WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format("No license agreement document at '{0}'", document));
                return;
            }
            Process.Start(document);
        }
    }

    public static class Util
    {
        /// <summary>
        /// The icon as a WPF image, or null when it cannot be converted.
        /// </summary>
        public static BitmapImage GetSystemImage(Icon icon)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    icon.ToBitmap().Save(stream, ImageFormat.Png);
                    stream.Position = 0;
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace EllipsePathControl
{
    /// <summary>
    /// Text box for a path; the stand-in shows the whole path.
    /// </summary>
    public class TextBoxWithEllipsis : System.Windows.Controls.TextBox
    {
    }
}
