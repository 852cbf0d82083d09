// Stand-in for the fiscal printer library and the printer it drives. The port named N is the
// file N in the working directory: the printer's memory as Name=Value lines, named as the members
// that read them, plus the settings the commands change. An empty file is a port with nothing
// attached. Replies are left in SerialPortInputBuffer: ACK (6) when done, NAK (0x15) when refused.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace TfhkaNet.IF
{
    public class PrinterStatus
    {
        public int PrinterStatusCode { get; set; }
        public int PrinterErrorCode { get; set; }
    }
}

namespace TfhkaNet.IF.VE
{
    public class S1PrinterData
    {
        public int QuantityOfInvoicesToday { get; set; }
        public int QuantityOfCreditNotesToday { get; set; }
        public int QuantityOfDebitNotesToday { get; set; }
    }

    public class S3PrinterData
    {
        public int TypeTax1 { get; set; }
    }

    public class Tfhka
    {
        private const byte ACK = 0x06, NAK = 0x15;
        private string port;

        public byte[] SerialPortInputBuffer { get; private set; }

        public bool OpenFpCtrl(string portName)
        {
            if (!File.Exists(portName))
                return false;
            port = portName;
            return true;
        }

        public bool CheckFPrinter()
        {
            return Memory().Count > 0;
        }

        public void CloseFpCtrl()
        {
            port = null;
        }

        public S1PrinterData GetS1PrinterData()
        {
            return new S1PrinterData
            {
                QuantityOfInvoicesToday = Read("QuantityOfInvoicesToday"),
                QuantityOfCreditNotesToday = Read("QuantityOfCreditNotesToday"),
                QuantityOfDebitNotesToday = Read("QuantityOfDebitNotesToday")
            };
        }

        public S3PrinterData GetS3PrinterData()
        {
            return new S3PrinterData { TypeTax1 = Read("TypeTax1") };
        }

        public PrinterStatus GetPrinterStatus()
        {
            return new PrinterStatus { PrinterStatusCode = Read("PrinterStatusCode"), PrinterErrorCode = Read("PrinterErrorCode") };
        }

        /// <summary>
        /// PT with three groups of a type digit and a four-digit rate sets TypeTaxK and TaxK; PHnn
        /// with a text sets footer line nn to it; Pt is acknowledged; D prints the programming
        /// report to N.prn. A setting the memory doesn't hold, or any other command, is refused.
        /// </summary>
        public bool SendCmd(string cmd)
        {
            Dictionary<string, string> memory = Memory();
            Dictionary<string, string> settings = new Dictionary<string, string>();
            Match rates = Regex.Match(cmd, @"^PT(\d)(\d{4})(\d)(\d{4})(\d)(\d{4})$");
            for (int k = 1; rates.Success && k <= 3; k++)
            {
                settings["TypeTax" + k] = rates.Groups[2 * k - 1].Value;
                settings["Tax" + k] = rates.Groups[2 * k].Value;
            }
            if (Regex.IsMatch(cmd, @"^PH\d\d"))
                settings[cmd.Substring(0, 4)] = cmd.Substring(4);

            bool done = cmd == "Pt" || cmd == "D" || settings.Count > 0;
            foreach (string name in settings.Keys)
                done &= memory.ContainsKey(name);
            if (done)
            {
                foreach (KeyValuePair<string, string> setting in settings)
                    memory[setting.Key] = setting.Value;
                List<string> lines = new List<string>();
                foreach (KeyValuePair<string, string> value in memory)
                    lines.Add(value.Key + "=" + value.Value);
                File.WriteAllLines(port, lines);
                if (cmd == "D")
                    File.AppendAllLines(port + ".prn", lines);
            }
            SerialPortInputBuffer = new byte[] { done ? ACK : NAK };
            return done;
        }

        private Dictionary<string, string> Memory()
        {
            Dictionary<string, string> memory = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(port))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                    memory[line.Substring(0, equals)] = line.Substring(equals + 1);
            }
            return memory;
        }

        /// <summary>Throws when the memory lacks the value.</summary>
        private int Read(string name)
        {
            return int.Parse(Memory()[name]);
        }
    }
}
