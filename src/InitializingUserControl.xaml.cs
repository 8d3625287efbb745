using System.Windows;
using System.Windows.Controls;
using WixInstallBA;

namespace SetupPagesLib
{
    /// <summary>
    /// Initializing user control for the page shown while setup is initializing
    /// </summary>
    public partial class InitializingUserControl : UserControlBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InitializingUserControl"/> class
        /// </summary>
        public InitializingUserControl()
        {
            // The page holds no logic; the wizard shows it while setup starts.
            this.InitializeComponent();
        }

        #endregion Constructors
    }
}
