/*
 * Checks VerifyPackageName against the Burn.exe next to the test assembly, using the static
 * AddedPackPath as the path that VerifyExe judges. The file is accepted while it is new and
 * refused as a duplicate once its file ID has been added. A missing file and a file that is
 * neither msi nor exe are refused with separate messages.
 */
using System;
using System.IO;
using Xunit;

namespace SetupPagesLib.Tests
{
    [Collection("Bundle")]
    public class VerifyPackageNameTests
    {
        /// <summary>
        /// The Burn stand-in's launcher, which the build gives version information.
        /// </summary>
        static readonly string s_launcher = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Burn.exe");

        [Fact]
        public void AcceptsAnExeWithVersionInformationAndRefusesItOnceAdded()
        {
            VerifyPackageName.AddedPackPath = s_launcher;
            VerifyPackageName.ResultSet accepted = VerifyPackageName.VerifyExe();

            // GetFileID yields the key that AddPackage registers, so the same key must later go to
            // RemovePackage.
            string fileID = VerifyPackageName.GetFileID(s_launcher);
            VerifyPackageName.AddPackage(fileID);
            try
            {
                VerifyPackageName.ResultSet again = VerifyPackageName.VerifyExe();

                Assert.True(accepted.result);
                Assert.Equal(string.Empty, accepted.message);
                Assert.False(again.result);
                Assert.Equal(Properties.Resources.Error_Duplicate, again.message);
            }
            finally
            {
                // Removing the package in finally keeps the static package list from carrying the
                // duplicate into other tests, even when an assert fails.
                VerifyPackageName.RemovePackage(fileID);
            }
        }

        [Fact]
        public void RefusesAMissingFileAndAPathThatIsNeitherMsiNorExe()
        {
            // A fresh Guid name gives an exe path that does not exist, which is refused with
            // Error_WrongPath. The .pdb path is instead refused for its kind with
            // Error_WrongAddedPackage.
            VerifyPackageName.AddedPackPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".exe");
            VerifyPackageName.ResultSet missing = VerifyPackageName.VerifyExe();
            VerifyPackageName.AddedPackPath = Path.ChangeExtension(s_launcher, ".pdb");
            VerifyPackageName.ResultSet wrongKind = VerifyPackageName.VerifyExe();

            Assert.False(missing.result);
            Assert.Equal(Properties.Resources.Error_WrongPath, missing.message);
            Assert.False(wrongKind.result);
            Assert.Equal(Properties.Resources.Error_WrongAddedPackage, wrongKind.message);
        }
    }
}
