/*
 * Checks that InstallDirectorySettings writes the install folder to the engine's InstallDirectory
 * variable only when the folder is valid. It also checks that the settings object reacts to engine
 * variables set through the shared SetupModel, and that it builds its custom organization and
 * workspace lines from two more variables. Each test creates a fresh settings object but shares
 * the engine state of the Bundle collection fixture, so a test sets every variable it reads before
 * asserting.
 */
using System.Collections.Generic;
using Xunit;
using static SetupPagesLib.Tests.BundleFixture;

namespace SetupPagesLib.Tests
{
    [Collection("Bundle")]
    public class InstallDirectorySettingsTests
    {
        [Fact]
        public void StoresAValidFolderAndOnlyReportsAnInvalidOne()
        {
            InstallDirectorySettings settings = new InstallDirectorySettings();

            settings.InstallProgramFilesDirectory = "/opt/product";
            // Values are captured between the two assignments because the refused relative path
            // must leave both the variable and the rooted folder stored earlier in place, so only
            // the error text changes.
            string stored = Variable("InstallDirectory");
            string errorAfterValid = settings.InvalidInstallProgramFilesDirectoryText;
            settings.InstallProgramFilesDirectory = "relative/product";

            Assert.Equal("/opt/product", stored);
            Assert.Equal(string.Empty, errorAfterValid);
            Assert.Equal("/opt/product", Variable("InstallDirectory"));
            Assert.Equal(Properties.Resources.ErrorText_InvalidPath, settings.InvalidInstallProgramFilesDirectoryText);
        }

        [Fact]
        public void FollowsTheInstallFolderAndDesktopShortcutVariables()
        {
            InstallDirectorySettings settings = new InstallDirectorySettings();
            List<string> changed = new List<string>();
            // The handler is attached before any variable changes, so changed collects the
            // property names raised by the writes below.
            settings.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // ProductFolderName is set first so that the bracketed reference in the next value
            // expands to /opt/Demo.
            Model.SetStringVariable("ProductFolderName", "Demo");

            Model.SetStringVariable("InstallDirectory", "/opt/[ProductFolderName]");
            Model.SetStringVariable("InstallDesktopShortcut", "yes");

            // The view model writes the expanded folder and its own "1" back.
            Assert.Equal("/opt/Demo", Variable("InstallDirectory"));
            Assert.Equal("/opt/Demo", settings.InstallProgramFilesDirectory);
            Assert.Equal("1", Variable("InstallDesktopShortcut"));
            Assert.True(settings.InstallDesktopShortcut);
            Assert.Contains("InstallProgramFilesDirectory", changed);
            Assert.Contains("InstallDesktopShortcut", changed);
        }

        [Fact]
        public void ShowsOneLinePerCustomOrganizationOrWorkSpacesPath()
        {
            InstallDirectorySettings settings = new InstallDirectorySettings();
            // The variable lives in the shared engine, so a value left from earlier would add a
            // second line to the first snapshot.
            Model.SetStringVariable("WorkSpacesDirectory", string.Empty);

            Model.SetStringVariable("OrganizationDirectory", "/srv/organization");
            // With only the organization folder set, the organization text and its tooltip take
            // the first line, and the second line stays empty.
            string[] oneLine = { settings.CustomOrganizationFirstLine, settings.CustomOrganizationFirstLineToolTip, settings.CustomOrganizationSecondLine };
            Model.SetStringVariable("WorkSpacesDirectory", "/srv/workspaces");
            // Once the workspace folder is set too, the organization text stays in the first line,
            // and the workspace text with its tooltip fills the second.
            string[] twoLines = { settings.CustomOrganizationFirstLine, settings.CustomOrganizationSecondLine, settings.CustomOrganizationSecondLineToolTip };
            // Both variables are emptied before the asserts, so later tests start from a clean
            // engine and the last assert can check that the first line becomes empty.
            Model.SetStringVariable("OrganizationDirectory", string.Empty);
            Model.SetStringVariable("WorkSpacesDirectory", string.Empty);

            Assert.Equal(new[]
            {
                string.Format(Properties.Resources.InstallDirectory_CustomOrganizationMsg, "/srv/organization"),
                string.Format(Properties.Resources.InstallDirectory_CustomOrganizationToolTip, "/srv/organization"),
                string.Empty
            }, oneLine);
            Assert.Equal(new[]
            {
                string.Format(Properties.Resources.InstallDirectory_CustomOrganizationMsg, "/srv/organization"),
                string.Format(Properties.Resources.InstallDirectory_CustomWorkSpacesMsg, "/srv/workspaces"),
                string.Format(Properties.Resources.InstallDirectory_CustomWorkSpacesPathToolTip, "/srv/workspaces")
            }, twoLines);
            Assert.Equal(string.Empty, settings.CustomOrganizationFirstLine);
        }
    }
}
