/*
 * Backs the layout page. LayoutDirectory reads the expanded WixBundleLayoutDirectory variable on
 * every get. Its setter validates the path, then either sets an error text or stores the path in
 * the model. Bundle property changes to that variable are expanded and routed through the same
 * setter, so they are validated too. The LayoutUIMode command writes its parameter's text into the
 * BeLayoutDisplay engine variable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WixInstallBA;

namespace SetupPagesLib
{    
    public class LayoutSettingsPageDataContext : SetupNotifyPropertyChanged
    {
        public LayoutSettingsPageDataContext()
        {
            WixInstallBA.WixInstallBA.SetupModel.BundlePropertyChanged += BundlePropertyChanged;
        }

        /// <summary>
        /// Every other property name is ignored.
        /// </summary>
        private void BundlePropertyChanged(object sender, string propertyName, string propertyValue)
        {
            switch (propertyName)
            {
                case  "WixBundleLayoutDirectory":
                    LayoutDirectory =   WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(propertyValue);
                    break;
            }
        }

        public string InvalidDeploymentPathErrorText
        {
            get
            {
                return _invalidDeploymentPathErrorText;
            }
            set
            {
                _invalidDeploymentPathErrorText = value;
                OnPropertyChanged("InvalidDeploymentPathErrorText");
            }
        }
        private string _invalidDeploymentPathErrorText;


        /// <summary>
        /// The getter has no backing field; it reflects the bundle variable as the model currently
        /// holds it.
        /// </summary>
        public string LayoutDirectory
        {
            get
            {
                return WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables("[WixBundleLayoutDirectory]");
            }
            set
            {
                // An invalid path sets the error text and returns without storing the value or
                // raising a LayoutDirectory notification.
                if (!WixInstallBA.WixInstallBA.CheckIfPathIsValid(value))
                {
                    InvalidDeploymentPathErrorText = SetupPagesLib.Properties.Resources.ErrorText_InvalidPath;
                    return;
                }

                InvalidDeploymentPathErrorText = string.Empty;
                WixInstallBA.WixInstallBA.SetupModel.LayoutDirectory = value;
                OnPropertyChanged("LayoutDirectory"); 
            }
        }

        public string Product_Title
        {
            get
            {
                return WixInstallBA.WixInstallBA.SetupViewModel.Product_Title;
            }
        }


        /// <summary>
        /// Created on first access and then reused.
        /// </summary>
        public RelayCommand LayoutUIMode
        {
            get
            {
                if (_layoutUIMode == null)
                {
                    _layoutUIMode = new RelayCommand(new Action<object>((param) => {
                        WixInstallBA.WixInstallBA.SetupModel.Engine.StringVariables["BeLayoutDisplay"] = param.ToString();
                    }));
                }
                return _layoutUIMode;
            }
        }
        WixInstallBA.RelayCommand _layoutUIMode;
        
    }
}
