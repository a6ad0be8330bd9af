/*
 * Works out the add-in's license state from a per-computer or per-domain license file in the
 * install directory, falling back to a 14-day trial kept in the current user's registry.
 * GetLicenseState runs IsComputerLicense and, only if that fails, IsDomainLicense; both go through
 * IsLicenseFile, which builds a file name from an environment variable and compares it with the
 * RSA-decrypted file text. The license checks store invalid flags in fields that GetLicenseState
 * reads afterwards, so they must run before it picks between Invalid and the trial check.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Numerics;            // Important for BigInteger respect to Registry

namespace secOutlook
{
    class secOutlookLicensing
    {
        public static string m_stringEventTextPrefix = "secOutlook Licensing: ";
        
        // Number of trial days
        static private int m_intTrailDays = 14;

        // Status of licensing
        public enum enumLicenseState
        {
            /// <summary>
            /// Starting value; GetLicenseState always replaces it before returning.
            /// </summary>
            Uninitialized,
            Trial,
            NotInstalled,
            Invalid,
            Valid
        }

        /// <summary>
        /// Set by IsLicenseFile through out parameters on every call; the domain pair keeps its
        /// default false when the computer license already passed.
        /// </summary>
        private bool m_boolFoundComputerLicenseFile, m_boolFoundDomainLicenseFile;
        private bool m_boolComputerLicenseInvalid, m_boolDomainLicenseInvalid;

        private string m_stringSecOutlookDirectory;
        private string m_stringProductName;


        /// <summary>
        /// The directory is joined with a backslash, so it is expected without a trailing
        /// separator.
        /// </summary>
        public secOutlookLicensing(string stringSecOutlookDirectory_in, string stringProductName_in)
        {
            m_stringSecOutlookDirectory = stringSecOutlookDirectory_in;
            m_stringProductName = stringProductName_in;
        }

        public enumLicenseState GetLicenseState()
        {
            enumLicenseState eLicensing = enumLicenseState.Uninitialized;

            // The computer license wins; the domain file is only read when the computer check
            // fails.
            bool boolIsLicenseFile = IsComputerLicense();
            if (!boolIsLicenseFile)
            {
                boolIsLicenseFile = IsDomainLicense();
            }

            if (!boolIsLicenseFile)
            {
                // A license file whose contents could not be decrypted gives Invalid, even if a
                // trial could still run; a file that decrypts to the wrong name does not set this
                // flag.
                if (m_boolComputerLicenseInvalid || m_boolDomainLicenseInvalid)
                {
                    eLicensing = enumLicenseState.Invalid;
                }
                else
                {
                    // No usable license file: the registry trial decides between Trial and
                    // NotInstalled.
                    bool boolIsTrial = IsTrial();

                    if (boolIsTrial)
                        eLicensing = enumLicenseState.Trial;
                    else
                        eLicensing = enumLicenseState.NotInstalled;
                }
            }
            else
                eLicensing = enumLicenseState.Valid;

            return eLicensing;
        }

        private bool IsComputerLicense()
        {
            bool boolIsTrue = IsLicenseFile("COMPUTERNAME", out m_boolFoundComputerLicenseFile, out m_boolComputerLicenseInvalid);

            return boolIsTrue;
        }

        private bool IsDomainLicense()
        {
            bool boolIsTrue = IsLicenseFile("USERDOMAIN", out m_boolFoundDomainLicenseFile, out m_boolDomainLicenseInvalid);

            return boolIsTrue;
        }


        /// <summary>
        /// Returns true only when the file exists and decrypts to the environment value, compared
        /// case-insensitively. For example, with COMPUTERNAME "PC01" and directory "C:\sec", the
        /// file "C:\sec\PC01.lic" must decrypt to "pc01" or "PC01".
        /// </summary>
        private bool IsLicenseFile(string stringLicenseType_in, out bool boolFoundLicenseFile_out, out bool boolLicenseInvalid_out)
        {
            bool boolIsTrue = false;

            string stringEnvironmentValue = null;

            boolFoundLicenseFile_out = false;

            boolLicenseInvalid_out = false;

            try
            {

                // A SecurityException leaves the value null, which is handled like an unset
                // variable: no file is looked for.
                stringEnvironmentValue = Environment.GetEnvironmentVariable(stringLicenseType_in);
            }
            catch (System.Security.SecurityException exception)
            {
                string stringMessage;
                if (exception.Message != null)
                    stringMessage = exception.Message;
            }

            if (stringEnvironmentValue != null)
            {
                string stringLicenseFile = m_stringSecOutlookDirectory;
                stringLicenseFile += "\\";
                stringLicenseFile += stringEnvironmentValue;
                stringLicenseFile += ".lic";

                if (File.Exists(stringLicenseFile))
                {
                    boolFoundLicenseFile_out = true;

                    // Decrypt returns null when the RSA decryption fails, which is what marks the
                    // license invalid below.
                    string stringFileContents = Decrypt(stringLicenseFile);

                    if (stringFileContents != null)
                    {
                        if (stringFileContents.Equals(stringEnvironmentValue, StringComparison.CurrentCultureIgnoreCase))
                        {
                            boolIsTrue = true;
                        }
                    }
                    else
                    {
                        boolLicenseInvalid_out = true;
                    }
                }
            }

            return boolIsTrue;
        }

        /// <summary>
        /// Returns the file's decrypted UTF-8 text, or null when RSA decryption throws a
        /// CryptographicException.
        /// </summary>
        private string Decrypt(string stringFileName_in)
        {
            string stringFileContents = null;

            // Read file
            byte[] byteEncryptedData = new byte[4096];
            FileStream fileStream = new FileStream(stringFileName_in, FileMode.Open);
            // Only one Read call is made into a 4096-byte buffer, so at most 4096 bytes are taken;
            // the RSA block must fit within that.
            int intDataBytesRead = fileStream.Read(byteEncryptedData, 0, byteEncryptedData.Length);
            fileStream.Close();

            // Get what was read only
            byte[] byteData = new byte[intDataBytesRead];
            // Trims the buffer to the bytes actually read so the cipher gets exactly one
            // ciphertext.
            Array.Copy(byteEncryptedData, 0, byteData, 0, intDataBytesRead);

            // Decrypt
            string stringKey = "<RSA_PRIVATE_KEY_XML_PLACEHOLDER>";

            // Decrypt with the key
            RSACryptoServiceProvider cipher = new RSACryptoServiceProvider();
            cipher.FromXmlString(stringKey);

            byte[] byteDecryptedData = null;
            try
            {
                // The false argument selects PKCS#1 v1.5 padding rather than OAEP; the file must
                // have been encrypted the same way.
                byteDecryptedData = cipher.Decrypt(byteData, false);
            }
            catch (System.Security.Cryptography.CryptographicException exception)
            {
                string stringMessage;
                if (exception.Message != null)
                    stringMessage = exception.Message;
            }

            if (byteDecryptedData != null)
            {
                UTF8Encoding decoder = new UTF8Encoding();
                stringFileContents = new string(decoder.GetChars(byteDecryptedData));
            }

            return stringFileContents;
        }


        /// <summary>
        /// Returns true while the trial is running. The registry value "Installed" holds the
        /// DateTime ticks of the first run; it is written when the key is missing and the trial is
        /// then granted.
        /// </summary>
        private bool IsTrial()
        {
            bool boolIsTrue = false;

            // It will be set later if found a trial key in registry
            bool boolRegistryFoundTrialKey = false;

            // Stores the time registered or assigned into registry to calculate license expired time
            BigInteger value_RegKey_1 = 0;

            // Variables for accessing system registry
            RegistryKey regCU = null;
            RegistryKey regOrgSoftware = null;
            String ageCompanyBase = "Software\\LanroTia.secOutlook";
            String regKeyName = "Installed";

            // Using Registry Options 

            try
            {
                // Open CUrrentUser HKEY
                regCU = Registry.CurrentUser;

                // Open Registry Subkey with keyrw permission
                regOrgSoftware = regCU.OpenSubKey(ageCompanyBase, true);

                // Read value of Key regKeyName ("Installed") 
                var regGetValue = regOrgSoftware.GetValue(regKeyName);

                // Convert the readed value to a Big Integer
                BigInteger.TryParse(regGetValue.ToString(), out value_RegKey_1);

                // Reached only when the subkey and value exist; if the subkey is missing,
                // OpenSubKey returns null, the GetValue call throws and the catch below leaves
                // this false. A value that fails to parse leaves zero, which gives a very large
                // age and so no trial.
                boolRegistryFoundTrialKey = true;

                // A stored value of 9 skips the age check and is handled like a missing key
                // further down, restamping the start time.
                if (value_RegKey_1 != 9)
                {
                    // Get Current Time
                    DateTime dtCurrentDateAndTime = DateTime.Now;
                    long longCurrentDateAndTime = dtCurrentDateAndTime.Ticks;
                    BigInteger bigCurrentDateAndTime = (BigInteger)longCurrentDateAndTime;

                    // Get differences of Dates by Subtracting
                    BigInteger dateDiff = bigCurrentDateAndTime - value_RegKey_1;

                    long longDateDiff = 0;
                    try
                    {
                        // The cast throws OverflowException when the difference does not fit in a
                        // long; the trial then stays false.
                        longDateDiff = (long)dateDiff;

                        // Ticks are 100-nanosecond units. With 14 trial days, an age of 14 days 23
                        // hours gives Days = 14 and still passes; 15 days fails.
                        TimeSpan timespanDaysDiff = new TimeSpan(longDateDiff);

                        // Check Date diffrence to find out trial license expires
                        if (timespanDaysDiff.Days <= m_intTrailDays)
                        {
                            boolIsTrue = true;
                        }
                    }
                    catch (OverflowException e)
                    {
                        String strError = e.Message;
                    }
                }

            }
            catch (Exception e)
            {
                String strError = e.Message;
            }

            // If key is not found (license never installed) set the time into registry
            if ((boolRegistryFoundTrialKey == false) || (value_RegKey_1 == 9))
            {
                // Registry.CurrentUser is assigned first in the try block, so this is only null if
                // that assignment itself failed.
                if (regCU != null)
                {
                    // Get Current Time
                    DateTime dtCurrentDateAndTime = DateTime.Now;
                    long longCurrentDateAndTime = dtCurrentDateAndTime.Ticks;

                    try
                    {
                        // Assing Sub Key
                        regOrgSoftware = regCU.CreateSubKey(ageCompanyBase);
                        // Stores the current ticks as the trial start; CreateSubKey opens the
                        // subkey if it already exists, so a stored 9 is overwritten here.
                        regOrgSoftware.SetValue(regKeyName, longCurrentDateAndTime);

                        // Set status to Working
                        boolIsTrue = true;
                    }
                    catch (Exception e)
                    {
                        string strError = e.Message;
                    }
                }

            }


            return boolIsTrue;

        }

    }
}
