// Stand-in for PowerShell's System.Management.Automation (no runnable build of it exists for
// net48 under Mono). It holds only what SPDQueuePropertyBag calls, and runs the print spooler's
// Get-PrinterProperty and Set-PrinterProperty against a folder of printers named by the
// environment variable PRINTERS_DIR: one text file a printer, named as the printer, with
// Name=Value lines.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private string mCommand;
        private readonly Dictionary<string, object> mParameters = new Dictionary<string, object>();

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddCommand(string command)
        {
            mCommand = command;
            return this;
        }

        public PowerShell AddParameter(string name, object value)
        {
            mParameters[name] = value;
            return this;
        }

        /// <summary>
        /// An unknown printer or property gives no result and changes nothing, as the real
        /// cmdlets write a non-terminating error; a store that can't be read or written throws.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            if (mCommand != "Get-PrinterProperty" && mCommand != "Set-PrinterProperty")
            {
                throw new InvalidOperationException("The term '" + mCommand + "' is not recognized.");
            }
            string store = Environment.GetEnvironmentVariable("PRINTERS_DIR");
            if (string.IsNullOrEmpty(store))
            {
                throw new InvalidOperationException("PRINTERS_DIR is not set.");
            }

            var results = new Collection<PSObject>();
            string printerFile = Path.Combine(store, (string)mParameters["PrinterName"]);
            if (!File.Exists(printerFile))
            {
                return results;
            }
            string prefix = (string)mParameters["PropertyName"] + "=";
            List<string> lines = new List<string>(File.ReadAllLines(printerFile));
            int index = lines.FindIndex(line => line.StartsWith(prefix, StringComparison.Ordinal));
            if (index < 0)
            {
                return results;
            }

            if (mCommand == "Get-PrinterProperty")
            {
                results.Add(new PSObject(lines[index].Substring(prefix.Length)));
            }
            else
            {
                lines[index] = prefix + mParameters["Value"];
                File.WriteAllLines(printerFile, lines);
            }
            return results;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One result of Invoke: a printer property whose Value is the stored string.
    /// </summary>
    public sealed class PSObject
    {
        public PSObject(object value)
        {
            Properties = new Dictionary<string, PSPropertyInfo> { { "Value", new PSPropertyInfo(value) } };
        }

        public IDictionary<string, PSPropertyInfo> Properties { get; private set; }
    }

    public sealed class PSPropertyInfo
    {
        public PSPropertyInfo(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
