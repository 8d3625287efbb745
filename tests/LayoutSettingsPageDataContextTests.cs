/*
 * Checks that LayoutSettingsPageDataContext keeps a valid layout folder in
 * WixBundleLayoutDirectory and reports an invalid one only through its error text. It also checks
 * that the LayoutUIMode command writes its parameter to BeLayoutDisplay.
 */
using Xunit;
using static SetupPagesLib.Tests.BundleFixture;

namespace SetupPagesLib.Tests
{
    [Collection("Bundle")]
    public class LayoutSettingsPageDataContextTests
    {
        [Fact]
        public void StoresAValidLayoutFolderAndOnlyReportsAnInvalidOne()
        {
            LayoutSettingsPageDataContext context = new LayoutSettingsPageDataContext();

            context.LayoutDirectory = "/srv/layout";
            string errorAfterValid = context.InvalidDeploymentPathErrorText;
            // The relative folder is refused, so the variable and the property both keep
            // /srv/layout while the error text switches from empty to ErrorText_InvalidPath.
            context.LayoutDirectory = "layout";

            Assert.Equal("/srv/layout", Variable("WixBundleLayoutDirectory"));
            Assert.Equal("/srv/layout", context.LayoutDirectory);
            Assert.Equal(string.Empty, errorAfterValid);
            Assert.Equal(Properties.Resources.ErrorText_InvalidPath, context.InvalidDeploymentPathErrorText);
        }

        [Fact]
        public void LayoutUIModeCommandStoresItsParameterAsTheLayoutDisplay()
        {
            LayoutSettingsPageDataContext context = new LayoutSettingsPageDataContext();

            context.LayoutUIMode.Execute("Passive");

            Assert.Equal("Passive", Variable("BeLayoutDisplay"));
        }
    }
}
