/*
 * End-to-end tests that start the built program under mono in a fresh temporary folder. The folder
 * is seeded with a Win32_PnPEntity device list and printer-memory files, and each test then checks
 * the console output and the files left behind. Run is the shared launcher, and RunOnCom3 wires a
 * single COM3 device to a given memory. The tests cover a successful reprogramming under each tax
 * type, stopping when the printer is not ready, port scanning, and refused commands.
 */
using System.Diagnostics;
using System.Text;
using Xunit;

namespace Actualizador_Pie_Ticket.Tests;

/// <summary>Runs the built program under mono on the stand-ins' files, as a user starts it.</summary>
public class ProgramTests
{
    /// <summary>
    /// Memory that passes every check: status 4, no error, and no documents today; its TypeTax1=2
    /// selects the first rate command.
    /// </summary>
    const string Ready = "PrinterStatusCode=4\nPrinterErrorCode=0\nQuantityOfInvoicesToday=0\nQuantityOfCreditNotesToday=0\nQuantityOfDebitNotesToday=0\n"
        + "TypeTax1=2\nTypeTax2=2\nTypeTax3=2\nTax1=1600\nTax2=0800\nTax3=3100\nPH97=Decreto\nPH98=Tasa G 16%\n";
    const string Reprogrammed = "TypeTax1=1\nTypeTax2=1\nTypeTax3=1\nTax1=1200\nTax2=0800\nTax3=2700\nPH97=\nPH98=\n";

    /// <summary>Runs the program in a fresh folder holding the given files, with standard input closed.</summary>
    static (string Output, string Dir) Run(params (string Name, string Text)[] files)
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        foreach (var (name, text) in files)
            File.WriteAllText(Path.Combine(dir, name), text);
        var start = new ProcessStartInfo("mono", Path.Combine(AppContext.BaseDirectory, "Actualizador_Pie_Ticket.exe"))
        {
            WorkingDirectory = dir,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            StandardOutputEncoding = Encoding.UTF8
        };
        // Makes mono write messages such as "está" as UTF-8, matching StandardOutputEncoding.
        start.Environment["LANG"] = "C.UTF-8";
        using var process = Process.Start(start)!;
        // With input closed, any console read gets end of input, so the run cannot hang waiting
        // for a key.
        process.StandardInput.Close();
        // Reading all output before WaitForExit keeps a full pipe from blocking the child.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (output, dir);
    }

    static (string Output, string Dir) RunOnCom3(string memory) =>
        Run(("Win32_PnPEntity", "Caption=USB Serial Port (COM3)\n"), ("COM3", memory));

    static string Read(string dir, string file) => File.ReadAllText(Path.Combine(dir, file));

    [Fact]
    public void ReprogramsRatesClearsFooterAndPrintsReportOnTaxType2()
    {
        var (output, dir) = RunOnCom3(Ready);
        Assert.Contains("Proceso realizado CON EXITO.", output);
        Assert.EndsWith(Reprogrammed, Read(dir, "COM3"));
        Assert.Equal(Read(dir, "COM3"), Read(dir, "COM3.prn"));
    }

    [Fact]
    public void SendsTheOtherRateCommandOnAnotherTaxType()
    {
        var (output, dir) = RunOnCom3(Ready.Replace("TypeTax1=2", "TypeTax1=1"));
        Assert.Contains("Proceso realizado CON EXITO.", output);
        // "=1\n" matches only the TypeTaxK=1 lines, turning them into TypeTaxK=2; Tax1=1200 is
        // left alone.
        Assert.EndsWith(Reprogrammed.Replace("=1\n", "=2\n"), Read(dir, "COM3"));
    }

    [Theory]
    [InlineData("QuantityOfDebitNotesToday=0", "QuantityOfDebitNotesToday=1", "Reporte Z Emitido----> No cumple.")]
    [InlineData("PrinterErrorCode=0", "PrinterErrorCode=1", "El equipo está en error")]
    [InlineData("PrinterStatusCode=4", "PrinterStatusCode=5", "El equipo está en error")]
    public void StopsBeforeReprogrammingWhenNotReady(string ready, string notReady, string message)
    {
        string memory = Ready.Replace(ready, notReady);
        var (output, dir) = RunOnCom3(memory);
        Assert.Contains(message, output);
        // An unchanged file shows no command was accepted, because every accepted command rewrites
        // it.
        Assert.Equal(memory, Read(dir, "COM3"));
    }

    [Fact]
    public void ScanSkipsEmulatorsAndReportsEachPortWithoutPrinter()
    {
        var (output, _) = Run(
            ("Win32_PnPEntity", "Caption=Puerto (COM1)\nCaption=Port emulator (COM2)\nCaption=Teclado HID\nCaption=Puerto emulador (COM5)\nCaption=USB (COM4)\n"),
            ("COM2", Ready), ("COM4", ""), ("COM5", Ready));
        Assert.DoesNotContain("COM2", output);
        Assert.DoesNotContain("COM5", output);
        Assert.Contains("COM1 ...\nError: No se pudo abrir el puerto.", output);
        Assert.Contains("COM4 abierto con exito, verificando si existe impresora...\nImpresora no responde.", output);
        Assert.Contains("ERROR: PUERTO OCUPADO", output);
    }

    [Theory]
    [InlineData("PH98=Tasa G 16%\n")]
    [InlineData("Tax1=1600\n")]
    public void RefusedCommandReportsErrorAndPrintsNoReport(string missingSetting)
    {
        // SendCmd refuses a setting the memory lacks, so D never runs and no .prn appears.
        var (output, dir) = RunOnCom3(Ready.Replace(missingSetting, ""));
        Assert.Contains("Ocurrió error durante el envío", output);
        Assert.False(File.Exists(Path.Combine(dir, "COM3.prn")));
    }
}
