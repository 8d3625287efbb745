/*
 * Checks how PackageCacheSettings turns a refused package cache path into an empty
 * PackageCacheDirectory plus an error text, and how the static policy fields replace one typed
 * value. The static fields s_packageCacheLocationAlreadyDefined, s_packageCacheLocation and
 * s_Error outlive each instance, so every test sets the flag before it creates its settings
 * object.
 */
using Xunit;

namespace SetupPagesLib.Tests
{
    /// <summary>
    /// Windows drive paths such as C:\Cache are not rooted on Linux, so no acceptance of a
    /// package cache folder is asserted here: only the refusals that a path reaches on this
    /// machine, and the policy lock-in.
    /// </summary>
    [Collection("Bundle")]
    public class PackageCacheSettingsTests
    {
        [Theory]
        [InlineData("/cache/%TEMP%", "")]
        [InlineData(@"\\server\share\cache", "Error_PackageCache_ExternalHardDiskErr")]
        [InlineData(@"\cache", "Error_PackageCache_ExternalHardDiskErr")]
        [InlineData("cache", "ErrorText_InvalidPackageCache")]
        [InlineData("/cache:old", "ErrorText_InvalidSymbols")]
        public void RefusesThePathWithItsMessage(string path, string messageName)
        {
            // An empty message name marks a refusal with no text, and every other name is looked
            // up in the resources so the expected text follows the current UI culture.
            string message = messageName.Length == 0 ? string.Empty : Properties.Resources.ResourceManager.GetString(messageName);
            PackageCacheSettings.s_packageCacheLocationAlreadyDefined = false;
            PackageCacheSettings settings = new PackageCacheSettings();

            settings.PackageCacheDirectory = path;

            Assert.Equal(string.Empty, settings.PackageCacheDirectory);
            Assert.Equal(message, settings.InvalidInstallDirProgramFilesDirectoryText);
            // The same text is expected in the static s_Error, so it can be read without this
            // instance.
            Assert.Equal(message, PackageCacheSettings.s_Error);
        }

        [Fact]
        public void APolicyLocationReplacesTheNextValueOnce()
        {
            PackageCacheSettings.s_packageCacheLocationAlreadyDefined = true;
            PackageCacheSettings.s_packageCacheLocation = "/policy/cache";
            PackageCacheSettings settings = new PackageCacheSettings();

            // With the flag set, the policy location replaces the typed value, and the error is
            // ErrorPackageCacheAlreadyDefined formatted with that location.
            settings.PackageCacheDirectory = "/typed/cache";
            string lockedIn = settings.PackageCacheDirectory;
            string lockedInError = settings.InvalidInstallDirProgramFilesDirectoryText;
            // The first assignment clears the flag, so this second value is judged on its own and
            // the relative path gets the ordinary invalid-cache text.
            settings.PackageCacheDirectory = "cache";

            string expectedError = string.Format(Properties.Resources.ErrorPackageCacheAlreadyDefined, "/policy/cache");
            Assert.Equal("/policy/cache", lockedIn);
            Assert.Equal(expectedError, lockedInError);
            Assert.False(PackageCacheSettings.s_packageCacheLocationAlreadyDefined);
            Assert.Equal(Properties.Resources.ErrorText_InvalidPackageCache, settings.InvalidInstallDirProgramFilesDirectoryText);
        }
    }
}
