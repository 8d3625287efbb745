/*
 * Checks that WorkSpacesViewModel and CompanionProductInstallDirViewModel write their folders into
 * the shared engine variables, and that the companion install folder is stored only when valid. It
 * also checks that both build Product_Title from BePrimaryProductName, or, when that is empty,
 * from the Product_Title resource with bundle variables expanded.
 */
using Xunit;
using static SetupPagesLib.Tests.BundleFixture;

namespace SetupPagesLib.Tests
{
    [Collection("Bundle")]
    public class WorkSpaceDataModelTests
    {
        [Fact]
        public void ConfigurationFoldersLandInTheirVariables()
        {
            WorkSpacesViewModel workSpaces = new WorkSpacesViewModel();

            workSpaces.ConfigurationDirectory = "/srv/configuration";
            workSpaces.SharedConfigurationDirectory = "/srv/shared";

            Assert.Equal("/srv/configuration", Variable("ConfigurationDirectory"));
            Assert.Equal("/srv/shared", Variable("SharedConfigurationDirectory"));
        }

        [Fact]
        public void CompanionInstallFolderIsStoredOnlyWhenValid()
        {
            CompanionProductInstallDirViewModel installDir = new CompanionProductInstallDirViewModel();

            installDir.InstallProgramFilesDirectory = "/opt/companion";
            // The relative folder is refused, so InstallDirectory keeps /opt/companion and only
            // the error text changes.
            installDir.InstallProgramFilesDirectory = "companion";

            Assert.Equal("/opt/companion", Variable("InstallDirectory"));
            Assert.Equal(Properties.Resources.ErrorText_InvalidPath, installDir.InvalidInstallProgramFilesDirectoryText);
        }

        [Fact]
        public void ProductTitleFallsBackToTheExpandedResourceText()
        {
            Model.SetStringVariable("WixBundleName", "Demo");
            Model.SetStringVariable("BePrimaryProductName", string.Empty);
            // The expected title is built by replacing the [WixBundleName] reference in the
            // resource with Demo, the value set just above.
            string expected = Properties.Resources.Product_Title.Replace("[WixBundleName]", "Demo");

            string workSpacesFallback = new WorkSpacesViewModel().Product_Title;
            string installDirFallback = new CompanionProductInstallDirViewModel().Product_Title;
            Model.SetStringVariable("BePrimaryProductName", "[WixBundleName] Plus");
            string named = new WorkSpacesViewModel().Product_Title;
            // BePrimaryProductName is emptied again so later tests in the shared engine start from
            // the fallback, while the named title shows that its own bracketed reference was
            // expanded too.
            Model.SetStringVariable("BePrimaryProductName", string.Empty);

            Assert.Equal(expected, workSpacesFallback);
            Assert.Equal(expected, installDirFallback);
            Assert.Equal("Demo Plus", named);
        }
    }
}
