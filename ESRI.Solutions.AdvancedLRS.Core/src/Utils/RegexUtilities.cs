/*
 * Checks whether a string looks like an e-mail address. It first converts a Unicode domain to its
 * ASCII form, then matches the result against a pattern. The invalid field carries the outcome of
 * that conversion from DomainMapper back to IsValidEmail, so one instance should run only one
 * check at a time.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;

namespace ESRI.Solutions.AdvancedLRS.Core.Utils
{
    public class RegexUtilities
    {
        private bool invalid;
        public bool IsValidEmail(string strIn)
        {
            invalid = false;
            if (String.IsNullOrEmpty(strIn))
                return false;

            // Use IdnMapping class to convert Unicode domain names.
            try
            {
                strIn = Regex.Replace(strIn,
                    @"(@)(.+)$",
                    this.DomainMapper,
                    RegexOptions.None);
            }
            catch (Exception e)
            {
                return false;
            }

            if (invalid)
                return false;

            // Return true if strIn is in valid e-mail format.
            try
            {
                return Regex.IsMatch(strIn,
                    @"^(?("")(""[^""]+?""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                    @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,24}))$",
                    RegexOptions.IgnoreCase);
            }
            catch (Exception e)
            {
                return false;
            }
        }

        private string DomainMapper(Match match)
        {
            // IdnMapping class with default property values.
            IdnMapping idn = new IdnMapping();

            // If GetAscii rejects the domain, the unconverted text is kept and the invalid flag
            // makes IsValidEmail return false.
            string domainName = match.Groups[2].Value;
            try
            {
                domainName = idn.GetAscii(domainName);
            }
            catch (ArgumentException e)
            {
                invalid = true;
            }
            return match.Groups[1].Value + domainName;
        }
    }
}
