/*
 * Reads and writes one named printer queue property per call by running Get-PrinterProperty or
 * Set-PrinterProperty in a new PowerShell pipeline. Any exception becomes a false return, so
 * callers get no error detail.
 */
using System;
using System.Linq;
using System.Management.Automation;

namespace SPDLogTool.Model
{
    static public class SPDQueuePropertyBag
    {
        #region command string
        const string cmd_Get = "Get-PrinterProperty";
        const string cmd_Set = "Set-PrinterProperty";
        #endregion
        static public bool GetQueuePropertyBag(string printerName,string propertyName,ref object retValue)
        {
            try
            {
                // Get value from PrinterProperty
                using (PowerShell invoker = PowerShell.Create())
                {
                    invoker.AddCommand(cmd_Get)
                           .AddParameter("PrinterName", printerName)
                           .AddParameter("PropertyName", propertyName);
                    // Only the first result is read. If the cmdlet returns nothing, retValue keeps
                    // whatever the caller passed in, and the method still returns true.
                    foreach (PSObject result in invoker.Invoke())
                    {
                        retValue = result.Properties["Value"].Value;
                        break;  // Because it is set with one variable.
                    }
                }
            }
            catch(Exception)
            {
                return false;
            }
            return true;
        }
        
        static public bool SetQueuePropertyBag(string printerName, string propertyName, string setValue)
        {
            try
            {
                // Set value to PrinterProperty
                using (PowerShell invoker = PowerShell.Create())
                {
                    invoker.AddCommand(cmd_Set)
                           .AddParameter("PrinterName", printerName)
                           .AddParameter("PropertyName", propertyName)
                           .AddParameter("Value", setValue);
                    // Errors that the cmdlet writes without terminating go to the invoker's error
                    // stream and do not throw. So true here only means that no exception escaped.
                    invoker.Invoke();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
