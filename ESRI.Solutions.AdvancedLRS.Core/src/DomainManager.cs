/*
 * Wraps a geodatabase workspace's domain collection so callers can list, look up, create, change
 * and delete attribute domains, with most operations aimed at coded-value domains. Every public
 * method except GetDomain first requires WorkspaceDomains to be set and throws
 * ArgumentNullException when it is not. The read methods catch COMException, log it, and return a
 * fallback such as an empty list, null, 0 or false. The write methods change the coded-value
 * domain object in memory and then store it through IWorkspaceDomains2.AlterDomain. Each method
 * hands the COM object it fetched to ReleaseComObject in a finally block.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Represents object class attribute domain.
    /// </summary>
    public class DomainManager
    {
        #region Private instances
        /// <summary>
        /// One logger is shared by all instances; read failures are logged as warnings or trace
        /// messages, and delete failures as errors.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        #endregion Private instances

        #region Properties
        /// <summary>
        /// Workspace domains.
        /// </summary>
        public IWorkspaceDomains WorkspaceDomains { get; set; }

        #endregion Properties

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public DomainManager()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="workspaceDomains">Workspace domains.</param>
        public DomainManager(IWorkspaceDomains workspaceDomains)
        {
            WorkspaceDomains = workspaceDomains;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="featureWorkspace">Feature workspace.</param>
        public DomainManager(IFeatureWorkspace featureWorkspace)
        {
            // The as-cast leaves WorkspaceDomains null when the workspace does not implement
            // IWorkspaceDomains, so later method calls then throw ArgumentNullException.
            WorkspaceDomains = featureWorkspace as IWorkspaceDomains;
        }
        #endregion constructors
        
        #region Domain methods

        /// <summary>
        ///  Get the coded-value domain names.
        /// </summary>
        /// <returns>Lilst of the coded-value domain names.</returns>
        public List<string> GetCodedValueDomainNames()
        {
            if (WorkspaceDomains == null)
            {
                throw new ArgumentNullException("WorkspaceDomains");
            }

            IEnumDomain enumDomain = null;
            var domains = new List<string>();
            try
            {
                // A COMException from here or from the loop is caught below, and the method
                // returns whatever names were collected before it.
                enumDomain = WorkspaceDomains.Domains;
                if (enumDomain != null)
                {
                    // Reset starts the enumeration at the first domain; Next returning null ends
                    // the loop.
                    enumDomain.Reset();
                    IDomain domain;
                    while ((domain = enumDomain.Next()) != null)
                    {
                        // Only coded-value domains are kept; range domains and other kinds are
                        // skipped.
                        if (domain is ICodedValueDomain)
                        {
                            domains.Add(domain.Name);
                        }
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException comExc)
            {
                _logger.WarnException(comExc.Message, comExc);
            }
            finally
            {
                enumDomain.ReleaseComObject();
            }
            return domains;
        }

        /// <summary>
        /// Get all the domain names.
        /// </summary>
        /// <returns>List of the domain names.</returns>
        public List<string> GetDomainNames()
        {
            if (WorkspaceDomains == null)
            {
                throw new ArgumentNullException("WorkspaceDomains");
            }

            IEnumDomain enumDomain = null;
            var domains = new List<string>();
            try
            {
                enumDomain = WorkspaceDomains.Domains;
                if (enumDomain != null)
                {
                    enumDomain.Reset();
                    IDomain domain = null;
                    while ((domain = enumDomain.Next()) != null)
                    {
                        // Unlike GetCodedValueDomainNames, domains of every kind are added, range
                        // domains included.
                        domains.Add(domain.Name);
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException comExc)
            {
                _logger.WarnException(comExc.Message, comExc);
            }
            finally
            {
                enumDomain.ReleaseComObject();
            }
            return domains;
        }

        /// <summary>
        /// Get list of the coded value domain elements.
        /// </summary>
        /// <returns>List of the coded value domain elements.</returns>
        /// <param name="domainName">Domain name.</param>
        public List<CodedValue> GetCodedValueDomain(string domainName)
        {
            if (WorkspaceDomains == null)
            {
                throw new ArgumentNullException("WorkspaceDomains");
            }
            if (string.IsNullOrEmpty(domainName))
            {
                throw new ArgumentNullException(domainName);
            }
            IDomain targetDomain = null;
            try
            {
                // The lookup is by name; a non-coded domain makes the as-cast yield null and the
                // method falls through to return null.
                targetDomain = WorkspaceDomains.DomainByName[domainName];
                var cvDomain =  targetDomain as ICodedValueDomain;
                if (cvDomain != null)
                {
                    var retVal = new List<CodedValue>();
                    // Codes are turned into strings with ToString, so a short code 3 becomes "3";
                    // a coded-value domain with no codes returns an empty list rather than null.
                    for (int j = 0; j < cvDomain.CodeCount; j++)
                    {
                        var codedvalue = new CodedValue();
                        codedvalue.Name = cvDomain.Name[j];
                        codedvalue.Value = cvDomain.Value[j].ToString();
                        retVal.Add(codedvalue);
                    }
                    return retVal;
                }
            }
            catch (System.Runtime.InteropServices.COMException comExc)
            {
                _logger.WarnException(comExc.Message, comExc);
            }
            finally
            {
                targetDomain.ReleaseComObject();
            }
            return null;
        }

        /// <summary>
        /// Gets max coded value.
        /// </summary>
        /// <param name="domainName">Code value domain name parameter</param>
        /// <returns>Max coded value.</returns>
        public short GetMaxCodedValue(string domainName)
        {
            if (WorkspaceDomains == null)
            {
                throw new ArgumentNullException("WorkspaceDomains");
            }
            if (string.IsNullOrEmpty(domainName))
            {
                throw new ArgumentNullException(domainName);
            }
            IDomain targetDomain = null;
            try
            {
                targetDomain = WorkspaceDomains.DomainByName[domainName];
                var cvDomain = targetDomain as ICodedValueDomain;
                if (cvDomain != null)
                {
                    // The maximum starts at 0, so a domain with only negative codes, no codes, or
                    // one that is not coded-value all give 0; for codes 3, 7 and 5 the loop keeps
                    // 7.
                    short retVal = 0;
                    for (int j = 0; j < cvDomain.CodeCount; j++)
                    {
                        // Convert.ToInt16 throws OverflowException for values outside the short
                        // range and FormatException for non-numeric strings; these are not
                        // COMException, so they reach the caller.
                        short code = Convert.ToInt16(cvDomain.Value[j]);
                        if (retVal < code)
                        {
                            retVal = code;
                        }
                    }
                    return retVal;
                }
            }
            catch (System.Runtime.InteropServices.COMException comExc)
            {
                _logger.WarnException(comExc.Message, comExc);
            }
            finally
            {
                targetDomain.ReleaseComObject();
            }
            return 0;
        }

        /// <summary>
        /// Checks if domain exists.
        /// </summary>
        /// <param name="domainName">Code value domain name parameter.</param>
        /// <returns>Does domain exist.</returns>
        public bool IsDomainExists(string domainName)
        {
            if (WorkspaceDomains == null)
            {
                throw new ArgumentNullException("WorkspaceDomains");
            }
            IDomain target = null;
            try
            {
                // Any non-null result counts as existing, whatever the domain type.
                target = WorkspaceDomains.DomainByName[domainName];
                if (target != null)
                {
                    return true;
                }
            }
            catch (System.Runtime.InteropServices.COMException comExc)
            {
                // A failed lookup is logged only at trace level and reported as false.
                _logger.TraceException(comExc.Message, comExc);
            }
            finally
            {
                target.ReleaseComObject();
            }
            return false;
        }

        /// <summary>
        /// Check whether domain exists by name.
        /// </summary>
        /// <param name="domainName">Coded value domain name.</param>
        /// <returns>Code value domain or null.</returns>
        public IDomain GetDomain(string domainName)
        {
            try
            {
                // Any exception, not just COMException, is logged as an error and turned into a
                // null result.
                return WorkspaceDomains.DomainByName[domainName];
            }
            catch (Exception e)
            {
                _logger.ErrorException(e.Message, e);
            }
            return null;
        }

        /// <summary>
        /// Check whether code exists in domain values.
        /// </summary>
        /// <param name="domainName">Domain name parameter.</param>
        /// <param name="code">Code value in domain.</param>
        /// <returns>True or False value.</returns>
        public bool IsCodeExists(string domainName, object code)
        {
            if (WorkspaceDomains == null)
            {
                throw new ArgumentNullException("WorkspaceDomains");
            }
            ICodedValueDomain targetDomain = null;
            try
            {
                targetDomain = WorkspaceDomains.DomainByName[domainName] as ICodedValueDomain;
                // A domain that is missing from the result or is not coded-value gives false.
                if (targetDomain == null) return false;

                // Codes are scanned in order and the first match returns true; with a stored Int16
                // 5 and an int argument 5, Equals is false but IsSameNumber is true.
                for (int j = 0; j < targetDomain.CodeCount; j++)
                {
                    // Equals on boxed values compares type as well, so numeric codes are also
                    // compared by value to let a short code match an int argument of the same number.
                    if (Equals(targetDomain.Value[j], code) || IsSameNumber(targetDomain.Value[j], code))
                    {
                        return true;
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException comExc)
            {
                _logger.TraceException(comExc.Message, comExc);
            }
            finally
            {
                targetDomain.ReleaseComObject();
            }
            return false;
        }

        /// <summary>
        /// Returns true if both values are numeric and hold the same number.
        /// </summary>
        private static bool IsSameNumber(object first, object second)
        {
            // Both values are widened to double before comparing, so a short 5 matches an int 5 or
            // a double 5.0, while a string "5" never matches because it is not numeric.
            return IsNumeric(first) && IsNumeric(second) && Convert.ToDouble(first) == Convert.ToDouble(second);
        }

        /// <summary>
        /// Returns true if the value is of a numeric type.
        /// </summary>
        private static bool IsNumeric(object value)
        {
            // Convert.GetTypeCode returns TypeCode.Empty for null, so a null value falls to the
            // default case and is not numeric.
            switch (Convert.GetTypeCode(value))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true if domain with name and code contains name value.
        /// </summary>
        /// <param name="domainName">Domain name.</param>
        /// <param name="name">Name value.</param>
        /// <param name="code">The code byref parameter retrieved while checking.</param>
        /// <returns>Whether name value is found in domain.</returns>
        public bool IsNameExists(string domainName, string name, out short code)
        {
            // The out value is set to -1 before the checks, so callers see -1 whenever the method
            // returns false or throws.
            code = -1;
            if (WorkspaceDomains == null)
            {
                throw new ArgumentNullException("WorkspaceDomains");
            }
            ICodedValueDomain targetDomain = null;

            try
            {
                targetDomain = WorkspaceDomains.DomainByName[domainName] as ICodedValueDomain;
                if (targetDomain == null) return false;

                for (int j = 0; j < targetDomain.CodeCount; j++)
                {
                    // Names are matched with an ordinal, case-insensitive comparison, and the
                    // first matching entry wins, so its code is the one returned.
                    if (name.IsEqual(targetDomain.Name[j], StringComparison.OrdinalIgnoreCase))
                    {
                        // The matching code is narrowed with Convert.ToInt16, which throws on
                        // values that do not fit a short.
                        code = Convert.ToInt16(targetDomain.Value[j]);
                        return true;
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException comExc)
            {
                _logger.TraceException(comExc.Message, comExc);
            }
            finally
            {
                targetDomain.ReleaseComObject();
            }
            return false;
        }

        /// <summary>
        /// Create new coded value domain.
        /// </summary>
        /// <param name="domainName">New domain name parameter.</param>
        /// <param name="fieldType">Field type</param>
        public void CreateCodedValueDomain(string domainName, esriFieldType fieldType)
        {
            if (WorkspaceDomains == null)
            {
                throw new ArgumentNullException("WorkspaceDomains");
            }
            IDomain domain;
            domain = new CodedValueDomain() as IDomain;

            domain.Name = domainName;
            domain.FieldType = fieldType;
            // The duplicate split policy gives both parts of a split feature the original value;
            // the default-value merge policy gives a merged feature the field's default.
            domain.SplitPolicy = esriSplitPolicyType.esriSPTDuplicate;
            domain.MergePolicy = esriMergePolicyType.esriMPTDefaultValue;

            // No exception handling here, so errors from AddDomain reach the caller; the new
            // domain has no codes until AddCodedValue is called.
            WorkspaceDomains.AddDomain(domain);
        }

        /// <summary>
        /// Delete coded value domain.
        /// </summary>
        /// <param name="domainName">Domain name parameter</param>
        /// <returns>True = successful, False = not successful</returns>
        public bool DeleteDomain(string domainName)
        {
            if (WorkspaceDomains == null)
            {
                throw new ArgumentNullException("WorkspaceDomains");
            }
            try
            {
                // CanDeleteDomain is checked first so that a refusal is logged and reported as
                // false rather than attempting the delete.
                if (WorkspaceDomains.CanDeleteDomain[domainName])
                {
                    WorkspaceDomains.DeleteDomain(domainName);
                    return true;
                }
                else
                {
                    _logger.Error("Cannot delete domain " + domainName);
                    return false;
                }
            }
            catch (System.Exception exc)
            {
                _logger.ErrorException("Cannot delete domain '" + domainName + "'. " + exc.Message, exc);
                return false;
            }
        }

        /// <summary>
        /// Add value into coded value domain.
        /// </summary>
        /// <param name="domainName">Domain name</param> 
        /// <param name="code">Code value</param> 
        /// <param name="value">Value</param>
        /// <returns>true if successful, otherwise false</returns> 
        public bool AddCodedValue(string domainName, object code, string value)
        {
            if (WorkspaceDomains == null)
            {
                throw new ArgumentNullException("WorkspaceDomains");
            }
            ICodedValueDomain codedDomain = null;
            try
            {
                codedDomain = WorkspaceDomains.DomainByName[domainName] as ICodedValueDomain;
                if (codedDomain == null) return false;

                // Without a catch block, COM errors from AddCode or AlterDomain reach the caller.
                codedDomain.AddCode(code, value);

                var domains = WorkspaceDomains as IWorkspaceDomains2;
                // When the workspace lacks IWorkspaceDomains2 the code added above stays only in
                // the in-memory domain object and false is returned.
                if (domains == null) return false;

                // AlterDomain writes the changed domain object back to the workspace; without it
                // the new code would not be stored.
                domains.AlterDomain(codedDomain as IDomain);
            }
            finally
            {
                codedDomain.ReleaseComObject();
            }
            return true;
        }
        /// <summary>
        /// Update a specific coded value in the domain.
        /// </summary>
        /// <param name="domainName">Domain name.</param>
        /// <param name="code">Code value.</param>
        /// <param name="newValue">New value.</param>
        /// <returns>Updated status.</returns>
        public bool UpdateCodedValue(string domainName, short code, string newValue)
        {
            if (WorkspaceDomains == null)
            {
                throw new ArgumentNullException("WorkspaceDomains");
            }
            ICodedValueDomain codedDomain = null;
            try
            {
                codedDomain = WorkspaceDomains.DomainByName[domainName] as ICodedValueDomain;
                if (codedDomain == null) return false;

                try
                {
                    // If the code already maps to newValue the method returns true without
                    // changing the domain; for example code 2 named "Open" updated to "Open" stops
                    // here.
                    for (var j = 0; j < codedDomain.CodeCount; j++)
                    {
                        if (Convert.ToInt16(codedDomain.Value[j]) == code && newValue == codedDomain.Name[j])
                        {
                            return true;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Errors while scanning, such as a code that cannot be converted to short, are
                    // logged and the update still goes ahead.
                    _logger.ErrorException("Cannot update domain value. " + exc.Message, exc);
                }

                // The name is replaced by deleting the code and adding it back with newValue, in
                // that order.
                codedDomain.DeleteCode(code);
                codedDomain.AddCode(code, newValue);
                
                var domains = WorkspaceDomains as IWorkspaceDomains2;
                // Returning false here leaves the delete and re-add only on the in-memory domain
                // object.
                if (domains == null) return false;
                
                domains.AlterDomain(codedDomain as IDomain);
            }
            finally
            {
                codedDomain.ReleaseComObject();
            }

            return true;
        }

        /// <summary>
        /// Delete value from coded value domain.
        /// </summary>
        /// <param name="domainName">Domain name</param>
        /// <param name="code">Coded value</param>
        /// <returns>True = successful, False = not successful</returns>
        public bool DeleteCodedValue(string domainName, object code)
        {
            if (WorkspaceDomains == null)
            {
                throw new ArgumentNullException("WorkspaceDomains");
            }
            ICodedValueDomain codedDomain = null;
            try
            {
                codedDomain = WorkspaceDomains.DomainByName[domainName] as ICodedValueDomain;
                if (codedDomain == null) return false;
                
                for (var j = 0; j < codedDomain.CodeCount; j++)
                {
                    object Key = codedDomain.Value[j];
                    // Both sides are compared as Int32, so a stored short 4 matches an argument of
                    // int 4 or long 4; only the first matching entry is deleted.
                    if (Convert.ToInt32(Key) == Convert.ToInt32(code))
                    {
                        codedDomain.DeleteCode(Key);
                        break;
                    }
                }

                // The domain is stored and true returned even when no code matched, so true does
                // not prove that a code was removed.
                var domains = WorkspaceDomains as IWorkspaceDomains2;
                if (domains == null) return false;

                domains.AlterDomain(codedDomain as IDomain);
            }
            finally
            {
                codedDomain.ReleaseComObject();
            }
            return true;
        }
        #endregion Domain methods
    }
}
