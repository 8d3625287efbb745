/*
 * Checks a user-chosen .msi or .exe before it is accepted as an added package. VerifyExe first
 * adds the running executable's own ID to a shared static list, then builds a FileAttributes
 * object for AddedPackPath and runs its checks in a fixed order: valid type, file exists, not a
 * duplicate, company name, then the filename pattern from AddedPackRegex. A package ID is built
 * from version-resource fields, and for MSI files from ProductCode and UpgradeCode too. The list,
 * path and pattern are static, so all callers share them.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixInstallBA;
using Microsoft.Deployment.WindowsInstaller;

namespace SetupPagesLib
{
    public static class VerifyPackageName
    {
        /// <summary>
        /// Outcome of a check: result true means the package is accepted, and message is empty in
        /// that case.
        /// </summary>
        public struct ResultSet
        {
            public bool result;
            public string message;

            public ResultSet(bool Result, string Message)
            {
                result = Result;
                message = Message;
            }
        }

        /// <summary>
        /// IDs of packages already accepted, shared across all callers. Add does not skip
        /// duplicates.
        /// </summary>
        private static IList<string> m_addedPackList = new List<string>();
        /// <summary>
        /// Copied into each FileAttributes that GetFileAttribute builds. Left empty, it matches any
        /// filename.
        /// </summary>
        private static string m_regex = String.Empty;
        private static string m_path;

        /// <summary>
        /// Path of the package that VerifyExe checks. It must be set before VerifyExe is called.
        /// </summary>
        public static string AddedPackPath
        {
            get
            {
                return m_path;
            }
            set
            {
                m_path = value;
            }
        }

        public static string AddedPackRegex
        {
            get
            {
                return m_regex;
            }
            set
            {
                m_regex = value;
            }
        }

        public static void AddPackage(string fileID)
        {
            m_addedPackList.Add(fileID);
        }
        /// <summary>
        /// List.Remove drops only the first matching ID, so an ID added twice needs two removals.
        /// </summary>
        public static void RemovePackage(string fileID)
        {
            m_addedPackList.Remove(fileID);
        }
        /// <summary>
        /// Each check returns as soon as it fails. Any exception is logged and falls through to the
        /// final success result, so an exception is treated as acceptance.
        /// </summary>
        public static ResultSet VerifyExe()
        {
            try
            {
                //add self to exception list.
                string exepath = Application.ExecutablePath;
                // Registering the running bootstrapper's own ID makes choosing this same
                // executable count as a duplicate below.
                string self = GetFileID(exepath);

                if (!m_addedPackList.Contains(self))
                {
                    AddPackage(self);
                }

                FileAttributes fileAttribs = GetFileAttribute(m_path);

                // Null means the extension was neither .msi nor .exe, or building the object
                // threw.
                if (fileAttribs == null)
                {
                    //Setup this .msi/.exe path is not valid.
                    WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format("Error: Failed to Analyse the Added Package, it should be either a .msi or .exe {0}", m_path));
                    return new ResultSet(false, SetupPagesLib.Properties.Resources.Error_WrongAddedPackage);
                }

                if (!fileAttribs.IsValidPath())
                {
                    WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format(SetupPagesLib.Properties.Resources.Error_WrongPath));
                    return new ResultSet(false, SetupPagesLib.Properties.Resources.Error_WrongPath);
                }


                // The ID is compared with earlier accepted packages and with the bootstrapper
                // itself.
                if (m_addedPackList.Contains<String>(fileAttribs.GetFileID()))
                {
                    WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format(SetupPagesLib.Properties.Resources.Error_Duplicate));
                    return new ResultSet(false, SetupPagesLib.Properties.Resources.Error_Duplicate);
                }

                // A package whose company name fails this check is accepted at once with an empty
                // message, and the filename-pattern check is skipped.
                if (!fileAttribs.IsABentleyProduct())
                {
                    WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format("Not a bentley product"));
                    return new ResultSet(true, String.Empty);
                }

                // A false result from IsBlackListed means the original filename did not match
                // AddedPackRegex. That package is rejected with the Error_BlackListed message.
                if (!fileAttribs.IsBlackListed())
                {
                    WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format(SetupPagesLib.Properties.Resources.Error_BlackListed));
                    return new ResultSet(false, SetupPagesLib.Properties.Resources.Error_BlackListed);
                }

            }
            catch (Exception e)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format("VerifyExe: Failed to Verify Added Package with Error={0}", e.Message));

            }

            return new ResultSet(true, String.Empty);
        }

        /// <summary>
        /// Chooses the subclass by extension, compared case-insensitively through ToUpper, so
        /// "Setup.MSI" gets MsiFileAttributes. Any other extension returns null. A null path yields
        /// a null extension; the ToUpper call then throws, and the exception is logged and null
        /// returned.
        /// </summary>
        static FileAttributes GetFileAttribute(string path)
        {
            FileAttributes fi = null;
            try
            {
                string extension = System.IO.Path.GetExtension(path);
                if (String.Compare(extension.ToUpper(), ".MSI") == 0)
                {
                    fi = new MsiFileAttributes(path);
                }
                if (String.Compare(extension.ToUpper(), ".EXE") == 0)
                {
                    fi = new ExeFileAttributes(path);
                }
                if (fi != null)
                {
                    fi.m_regex = m_regex;
                }

            }
            catch (Exception e)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format("GetFileAttribute: Failed to Analyse the Added Package with Error={0}", e.Message));

            }

            return fi;
        }

        public static string GetFileID(string path)
        {
            FileAttributes fi = GetFileAttribute(path);
            if (fi != null)
            {
                return fi.GetFileID();
            }
            return string.Empty;
        }
    }

    public abstract class FileAttributes
    {
        public string m_path = string.Empty;
        public string m_regex = string.Empty;

        /// <summary>
        /// Returns false only when OriginalFilename does not match m_regex. A match, or any
        /// exception such as a null filename or a bad pattern, returns true.
        /// </summary>
        public virtual bool IsBlackListed()
        {
            try
            {
                if (!Regex.IsMatch(FileVersionInfo.GetVersionInfo(m_path).OriginalFilename, m_regex))
                    return false;
            }
            catch (Exception e)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format("IsBlackListed: Black Listed Product Found, Failed with Exception={0}", e.Message));
            }
            return true;
        }
        /// <summary>
        /// A null CompanyName throws inside the try and is logged, and the method returns false.
        /// </summary>
        public virtual bool IsABentleyProduct()
        {

            try
            {
                if (FileVersionInfo.GetVersionInfo(m_path).CompanyName.Contains("Bentley"))
                    return true;
            }
            catch (Exception e)
            {

                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format("IsABentleyProduct: Not a valid Product, Failed to Analyse the Added Package with Error={0}", e.Message));
            }
            return false;
        }

        /// <summary>
        /// File.Exists gives false, not an exception, for missing or malformed paths, so the catch
        /// is a fallback only.
        /// </summary>
        public virtual bool IsValidPath()
        {

            try
            {
                if (File.Exists(m_path))
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format("IsValidPath: Not a valid path, Failed to Analyse the Added Package with Error={0}", e.Message));
            }

            return false;
        }
        public virtual string GetFileVersion()
        {
            return FileVersionInfo.GetVersionInfo(m_path).ProductVersion;
        }
        public virtual string GetProductName()
        {
            return FileVersionInfo.GetVersionInfo(m_path).ProductName;
        }
        public virtual string GetOriginalName()
        {
            return FileVersionInfo.GetVersionInfo(m_path).OriginalFilename;
        }
        /// <summary>
        /// Concatenates product version, product name and original filename, then trims. A null
        /// field adds nothing, so two files with all three fields empty get the same empty ID.
        /// </summary>
        public virtual string GetFileID()
        {
            return (GetFileVersion() + GetProductName() + GetOriginalName()).Trim();
        }

    }

    public class MsiFileAttributes : FileAttributes
    {
        string m_filePath;
        public MsiFileAttributes(string filePath)
        {
            m_filePath = filePath;
            m_path = filePath;
        }
        public override bool IsBlackListed()
        {
            return base.IsBlackListed();
        }
        public override bool IsABentleyProduct()
        {
            return base.IsABentleyProduct();
        }
        public override bool IsValidPath()
        {
            return base.IsValidPath();
        }
        public override string GetFileID()
        {
            // Appends the lowercased ProductCode and UpgradeCode to the base ID. A property that
            // cannot be read adds an empty string.
            return base.GetFileID() +  GetMsiPropertyValue("ProductCode") + GetMsiPropertyValue("UpgradeCode");
        }

        public string GetMsiPropertyValue(string propertyName)
        {
            string propertyValue = string.Empty;

            try
            {
                // The database is disposed even when the query throws.
                using (Database msiDb = new Database(m_filePath, DatabaseOpenMode.ReadOnly))
                {
                    IList records = msiDb.ExecuteQuery("SELECT * FROM Property");

                    // ExecuteQuery returns field values in one flat list, so each Property row
                    // takes two slots, name then value. The loop steps by two, and the Count - 1
                    // bound keeps n + 1 in range. For example, with
                    // ["ProductCode","{A1}","UpgradeCode","{B2}"], looking up "UpgradeCode"
                    // matches at n = 2 and returns "{b2}".
                    for (int n = 0; n < records.Count - 1; n += 2)
                    {
                        string c = records[n].ToString();

                        if (propertyName == c)
                        {
                            // Lowercasing makes the IDs of GUID-valued properties compare the same
                            // whatever their case in the file.
                            propertyValue = records[n + 1].ToString().ToLower();
                            break;
                        }
                    }
                    records = null;
                }
            }
            catch 
            { }
            // Empty when the property is absent or the database could not be opened or queried,
            // since every exception is swallowed.
            return propertyValue;
        }
    }

    public class ExeFileAttributes : FileAttributes
    {

        string m_filePath;
        public ExeFileAttributes(string filePath)
        {
            m_filePath = filePath;
            m_path = filePath;
        }
        public override bool IsABentleyProduct()
        {
            return base.IsABentleyProduct();
        }
        public override bool IsValidPath()
        {
            return base.IsValidPath();
        }
        public override string GetFileID()
        {
            return base.GetFileID();
        }

        public override bool IsBlackListed()
        {
            return base.IsBlackListed();
        }

    }
}
