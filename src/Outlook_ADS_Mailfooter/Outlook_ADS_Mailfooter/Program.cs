/*
 * Sets up Outlook signatures for the logged-on user from Active Directory data. Main first writes
 * one binary value into two entries under the named mail profile's registry key. Then, for each of
 * the txt, rtf and htm extensions, it reads a sig.<ext> template beside the executable, replaces
 * @attribute@ placeholders with the user's directory attributes and writes the result to the
 * roaming Microsoft\Signatures folder. GetProperty supplies each attribute value, and
 * EscapeLdapFilterValue makes the user name safe to place in the search filter. JPEG files beside
 * the executable are copied into the same folder so the templates can reference them.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Text;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;

namespace Outlook_ADS_Mailfooter
{
    /// <summary>
    /// Holds only static helpers and the entry point, with no shared fields.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Returns the first value of the named attribute as a string, or an empty string when the
        /// result lacks it, so a missing attribute clears its placeholder rather than throwing. For
        /// a multi-valued attribute such as otherTelephone, only the first value is used.
        /// </summary>
        static string GetProperty(SearchResult searchResult, string PropertyName)
        {
            if (searchResult.Properties.Contains(PropertyName))
            {
                return searchResult.Properties[PropertyName][0].ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Turns an arbitrary string into a literal LDAP filter value by replacing each filter
        /// metacharacter with a backslash and two hex digits. For example, "a*b(c" becomes
        /// "a\2ab\28c". Null yields an empty string.
        /// </summary>
        static string EscapeLdapFilterValue(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    // Each input character is examined only once, so the backslashes this switch
                    // emits are never escaped a second time, whatever the case order.
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }

        static void Main(string[] args)
        {
            // The disclaimer is printed before the argument check, so it also appears when only
            // the usage text follows.
            Console.WriteLine("* Free for use. Programmed by Jan Beispiel 08.11.2011 jan.beispiel@mail.example without ANY warranty * THE PROGRAM IS DISTRIBUTED IN THE HOPE THAT IT WILL BE USEFUL, BUT WITHOUT ANY WARRANTY * IT IS PROVIDED AS IS WITHOUT WARRANTY OF ANY KIND, EITHER EXPRESSED OR IMPLIED, INCLUDING * BUT NOT LIMITED TO, THE IMPLIED WARRANTIES OF MERCHANTABILITY AND FITNESS FOR A PARTICULAR PURPOSE. * THE ENTIRE RISK AS TO THE QUALITY AND PERFORMANCE OF THE PROGRAM IS WITH YOU. SHOULD THE PROGRAM * PROVE DEFECTIVE, YOU ASSUME THE COST OF ALL NECESSARY SERVICING, REPAIR OR CORRECTION.");
            Console.WriteLine("IN NO EVENT UNLESS REQUIRED BY APPLICABLE LAW THE AUTHOR WILL BE LIABLE TO YOU FOR * DAMAGES, INCLUDING ANY GENERAL, SPECIAL, INCIDENTAL OR CONSEQUENTIAL DAMAGES ARISING * OUT OF THE USE OR INABILITY TO USE THE PROGRAM (INCLUDING BUT NOT LIMITED TO LOSS * OF DATA OR DATA BEING RENDERED INACCURATE OR LOSSES SUSTAINED BY YOU OR THIRD PARTIES OR * A FAILURE OF THE PROGRAM TO OPERATE WITH ANY OTHER PROGRAMS), EVEN IF THE AUTHOR * HAS BEEN ADVISED OF THE POSSIBILITY OF SUCH DAMAGES."); 

            // The single argument is the profile name, which becomes one segment of the registry
            // path below. Without it the program prints usage and exits with code 0.
            if (args.Length == 0)
                {
                Console.WriteLine("Usage");
                Console.WriteLine("outlook_ads.exe Exchange_profile");
                Environment.Exit(0);
            }
            
            
           
            // Both signature entries receive this same byte array unchanged.
            byte[] value = { 0x73, 0x00, 0x69, 0x00, 0x67, 0x00, 0x00, 0x00 };
            RegistryKey key;
            try
            {
                //Regkey Exchange-Profil of Outlook
                key =
                        Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                            @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles\" + args[0] + @"\9375CFF0413111d3B88A00104B2A6676\00000002", true);
                // OpenSubKey returns null when the profile path does not exist, so this call then
                // throws and control passes to the catch below. The key is opened writable (true)
                // because both values are set here.
                key.SetValue("New Signature", value, RegistryValueKind.Binary);
                key.SetValue("Reply-Forward Signature", value, RegistryValueKind.Binary);
                // Prints the number of values, not subkeys, under the opened key.
                Console.WriteLine("Anzahl Subkeys:" + key.ValueCount);
            }
            catch
            {
                // Any failure while opening or writing the key ends the run here with exit code 0,
                // before any signature file is created.
                Console.WriteLine("Error Profile not found : " + args[0]);
                Environment.Exit(0);
            }
            // Creating directory for AD loaded signatures
            System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Microsoft\Signatures\");
            // CreateDirectory does nothing if the folder already exists, so reruns are harmless.
            Console.WriteLine("Directoy creating");
            // Loading templates and attached pictures into users signatures directory
            string[] Extensions = new string[] {"txt", "rtf", "htm"};
                // Each pass handles one format independently: it reads the template, queries the
                // directory, substitutes the values and writes the output file.
                foreach (string element in Extensions)
                {
                    Console.WriteLine(element);
                    // Stays empty when the template for this extension is missing, so an empty
                    // output file is still written for that format.
                    string stringSignature = "";
                    // look for template files and read them
                    Console.WriteLine(System.AppDomain.CurrentDomain.BaseDirectory);
                    Console.WriteLine(System.AppDomain.CurrentDomain.BaseDirectory + @"\sig." + element);
                    if (System.IO.File.Exists(System.AppDomain.CurrentDomain.BaseDirectory + @"\sig." + element))
                    {
                     StreamReader footerSignatur = new StreamReader(System.AppDomain.CurrentDomain.BaseDirectory + @"sig." + element, Encoding.Default);

                     stringSignature = footerSignatur.ReadToEnd();
                     footerSignatur.Close();
                    }

                    // The domain is resolved from the current user's context and used as the LDAP
                    // root, so the search covers that whole domain.
                    Domain currentDomain = Domain.GetCurrentDomain();
                    DirectoryEntry Root = new DirectoryEntry(@"LDAP://" + currentDomain);
                    DirectorySearcher Searcher = new DirectorySearcher(Root);
                    // Set Filter for LDAP for the current user
                    Searcher.Filter = string.Format("(SAMAccountName={0})", EscapeLdapFilterValue(Environment.UserName));
                    // Replace Templates Variables with AD attributes
                    foreach (SearchResult Result in Searcher.FindAll())
                    {
                        // The loop expects a single account. With no match the placeholders remain
                        // in the output. With several matches only the first one changes the text,
                        // because each placeholder is already gone after that.
                        stringSignature = stringSignature.Replace("@cn@", GetProperty(Result, "cn"));
                        stringSignature = stringSignature.Replace("@givenName@", GetProperty(Result, "givenName"));
                        stringSignature = stringSignature.Replace("@initials@", GetProperty(Result, "initials"));
                        stringSignature = stringSignature.Replace("@sn@", GetProperty(Result, "sn"));
                        stringSignature = stringSignature.Replace("@title@", GetProperty(Result, "title"));
                        stringSignature = stringSignature.Replace("@department@", GetProperty(Result, "department"));
                        stringSignature = stringSignature.Replace("@company@", GetProperty(Result, "company"));
                        stringSignature = stringSignature.Replace("@st@", GetProperty(Result, "st"));
                        stringSignature = stringSignature.Replace("@l@", GetProperty(Result, "l"));
                        stringSignature = stringSignature.Replace("@co@", GetProperty(Result, "co"));
                        stringSignature = stringSignature.Replace("@postalCode@", GetProperty(Result, "postalCode"));
                        stringSignature = stringSignature.Replace("@telephoneNumber@", GetProperty(Result, "telephoneNumber"));
                        stringSignature = stringSignature.Replace("@otherTelephone@", GetProperty(Result, "otherTelephone"));
                        stringSignature = stringSignature.Replace("@facsimileTelephoneNumber@", GetProperty(Result, "facsimileTelephoneNumber"));
                        stringSignature = stringSignature.Replace("@mail@", GetProperty(Result, "mail"));
                        // The closing @ keeps @extensionAttribute1@ from matching inside
                        // @extensionAttribute10@ to @extensionAttribute12@, so the order of these
                        // calls does not matter.
                        stringSignature = stringSignature.Replace("@extensionAttribute1@", GetProperty(Result, "extensionAttribute1"));
                        stringSignature = stringSignature.Replace("@extensionAttribute2@", GetProperty(Result, "extensionAttribute2"));
                        stringSignature = stringSignature.Replace("@extensionAttribute3@", GetProperty(Result, "extensionAttribute3"));
                        stringSignature = stringSignature.Replace("@extensionAttribute4@", GetProperty(Result, "extensionAttribute4"));
                        stringSignature = stringSignature.Replace("@extensionAttribute5@", GetProperty(Result, "extensionAttribute5"));
                        stringSignature = stringSignature.Replace("@extensionAttribute6@", GetProperty(Result, "extensionAttribute6"));
                        stringSignature = stringSignature.Replace("@extensionAttribute7@", GetProperty(Result, "extensionAttribute7"));
                        stringSignature = stringSignature.Replace("@extensionAttribute8@", GetProperty(Result, "extensionAttribute8"));
                        stringSignature = stringSignature.Replace("@extensionAttribute9@", GetProperty(Result, "extensionAttribute9"));
                        stringSignature = stringSignature.Replace("@extensionAttribute10@", GetProperty(Result, "extensionAttribute10"));
                        stringSignature = stringSignature.Replace("@extensionAttribute11@", GetProperty(Result, "extensionAttribute11"));
                        stringSignature = stringSignature.Replace("@extensionAttribute12@", GetProperty(Result, "extensionAttribute12"));
               }
              //Writing changed signature
              StreamWriter OutputfooterSignatur = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Microsoft\Signatures\"+ @"sig." + element, false, Encoding.Default);
              // The writer opened just above has append set to false, so it replaces any earlier
              // file of the same name. It uses the same Encoding.Default as the reader, so
              // template text keeps the same code page.
              OutputfooterSignatur.Write(stringSignature);
              OutputfooterSignatur.Close();
              // Only the top level of the executable's directory is searched, and only for the
              // .jpg extension.
              string[] pictureFiles = System.IO.Directory.GetFiles(System.AppDomain.CurrentDomain.BaseDirectory, "*.jpg");
              string strFileName = null;
              foreach (string strFilePath  in pictureFiles)
              {
                  strFileName = System.IO.Path.GetFileName(strFilePath);
                  // Overwrite is enabled so that repeated passes of the outer loop and later runs
                  // replace the copied images instead of failing on existing files.
                  System.IO.File.Copy(strFilePath, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Microsoft\Signatures\" + strFileName, true);
              }


                }
            
        }
    }
}
