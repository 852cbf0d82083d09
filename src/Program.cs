/*
 * Console tool that finds serial ports, connects to the first one where a fiscal printer answers,
 * checks that the printer is ready, and then reprograms its tax rates and ticket footer. Main
 * filters the ports and opens each in turn through the shared static Tfhka instance. For each open
 * port it reads the S1 and S3 data and the printer status, then hands control to menuInicio once
 * the checks pass. The static field tipoImpuesto carries TypeTax1 from Main to menuInicio, which
 * picks the rate command from it, sends the footer commands, checks the replies and ends the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Management;
using TfhkaNet.IF.VE;
using TfhkaNet.IF;

namespace Actualizador_Pie_Ticket
{
    class Program
    {
        private static Boolean control = false;
        /// <summary>
        /// Filled from the S3 data's TypeTax1 in Main; menuInicio treats the value 2 apart from
        /// every other value, including this initial 0.
        /// </summary>
        private static int tipoImpuesto = 0;

        /// <summary>
        /// One printer handle shared by Main and menuInicio; menuInicio sends commands on the port
        /// Main left open without reopening it.
        /// </summary>
        static Tfhka impresora = new Tfhka();
        private static string port = "";
        private static string input;
        private static int contador = 0;

        /// <summary>
        /// Only its TypeTax1 value is read, to set tipoImpuesto.
        /// </summary>
        private static S3PrinterData EstatusS3;

        static void Main(string[] args)
        {
            control = false;

            TfhkaNet.IF.VE.S1PrinterData S1;
            TfhkaNet.IF.PrinterStatus Prmstatus;
            int qOfInvoicesToday;
            int qOfCreditNotesToday;
            int qOfDebitNotesToday;
            List<string> ListaPuertos = new List<string>();
            
            Console.SetWindowSize(85, 30);
            Console.BackgroundColor = ConsoleColor.Black;
            Console.ForegroundColor = ConsoleColor.Green;
            
            Console.Title = "Revertir_Cambio_Decreto_3.085 V1.0";
            Console.Clear();
            
            Console.WriteLine("Iniciando Proceso....");

            #region Busqueda de puertos disponibles
            Console.WriteLine("Escanenado puertos del sistema...");
            foreach (COMPortInfo puerto in COMPortInfo.GetCOMPortsInfo())
            {
                // Contains is case-sensitive, so only descriptions with these exact lowercase
                // spellings are skipped.
                if (!puerto.Description.Contains("emulator") && !puerto.Description.Contains("emulador"))
                {
                    ListaPuertos.Add(puerto.Name);
                }
            }
            if (ListaPuertos.Count > 0)
            {
                foreach (string puerto in ListaPuertos)
                {
                    port = puerto;
                    try
                    {
                        Console.WriteLine("Intentando comunicacion con puerto: " + puerto + " ...");
                        // When the port cannot be opened, a yellow warning is printed and the loop
                        // moves to the next port.
                        if (impresora.OpenFpCtrl(puerto))
                        {
                            Console.WriteLine("Puerto " + puerto + " abierto con exito, verificando si existe impresora...");
                            if (impresora.CheckFPrinter())
                            {
                                Console.WriteLine("Conexion establecida, verificando requisitos previos...");

                                #region Verificacion requisitos previos
                                // If the first read throws, the code waits one second; the finally
                                // block reads S1 again either way, so an exception from that
                                // second read goes to the outer catch.
                                try { S1 = impresora.GetS1PrinterData(); }
                                catch { System.Threading.Thread.Sleep(1000); }
                                finally
                                {
                                    S1 = impresora.GetS1PrinterData();
                                    EstatusS3 = impresora.GetS3PrinterData();

                                    tipoImpuesto = EstatusS3.TypeTax1;
                                }
                                qOfInvoicesToday = S1.QuantityOfInvoicesToday;
                                qOfCreditNotesToday = S1.QuantityOfCreditNotesToday;
                                qOfDebitNotesToday = S1.QuantityOfDebitNotesToday;
                                // All three counters at zero is taken as a finished Z report; any
                                // nonzero count stops the tool after a key press.
                                if (qOfInvoicesToday == 0 && qOfCreditNotesToday == 0 && qOfDebitNotesToday == 0)
                                {
                                    Console.WriteLine("Reporte Z Emitido----> Verificado");
                                }
                                else
                                {
                                    Console.ForegroundColor = ConsoleColor.Red;
                                    Console.WriteLine("\nReporte Z Emitido----> No cumple.");
                                    Console.WriteLine("Es necesario emitir un Reporte Z a través de su sistema de venta.");

                                    Console.ForegroundColor = ConsoleColor.Green;
                                    Console.WriteLine("\nEl aplicativo se cerrará... (Presione <ENTER> para continuar)");
                                    Console.ReadKey();

                                    // The port is closed before Environment.Exit, which ends the
                                    // process without returning to the port loop.
                                    impresora.CloseFpCtrl();
                                    Environment.Exit(0);
                                }
                                Prmstatus = impresora.GetPrinterStatus();
                                // Example: error code 0 with status 4 passes, while status 5 or
                                // any error code above 0 stops the tool.
                                if (Prmstatus.PrinterErrorCode > 0 || Prmstatus.PrinterStatusCode > 0x04)
                                {
                                    Console.ForegroundColor = ConsoleColor.Red;
                                    Console.WriteLine("\nEl equipo está en error o posee alguna transacción abierta");
                                    Console.WriteLine("Revise el equipo, finalice el documento en curso e intente de nuevo");

                                    Console.ForegroundColor = ConsoleColor.Green;
                                    Console.WriteLine("\nEl aplicativo se cerrará... (Presione <ENTER> para continuar)");
                                    Console.ReadKey();

                                    impresora.CloseFpCtrl();
                                    Environment.Exit(0);
                                }

                                Console.WriteLine("Sin transacción abierta o error----> Verificado");

                                #endregion

                                // menuInicio always ends in Environment.Exit, so no later port is
                                // tried once one reaches it.
                                menuInicio();
                            }
                            else
                            {
                                Console.WriteLine("Impresora no responde.");
                                // Closing here lets the same impresora instance open the next port
                                // in the list.
                                impresora.CloseFpCtrl();
                            }
                        }
                        else
                        {
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            Console.WriteLine("Error: No se pudo abrir el puerto.");

                            Console.ForegroundColor = ConsoleColor.Green;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in this port's steps, including those raised inside
                        // menuInicio, ends the whole run here instead of trying the next port.
                        Console.WriteLine("Excepcion ocurrida: " + ex.ToString());
                        Console.WriteLine("El aplicativo se cerrará. (Presione <ENTER> para continuar)");
                        Environment.Exit(0);
                    }
                }

                // Reached only when no port led into menuInicio, because every port failed to open
                // or no printer responded.
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("\nERROR: PUERTO OCUPADO POR OTRA APLICACION DEBE CERRARLA.");

                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("\nEl aplicativo se cerrará. (Presione <ENTER> para continuar)");
                Console.ReadKey();
                Environment.Exit(0);
            }
            #endregion
        }

        private static void menuInicio()
        {
            // One snapshot for each reply checked at the end.
            byte[] respuestaPT, respuestaPt, respuestaPH97, respuestaPH98;

            Console.Clear();

            Console.WriteLine("Programando Tasas (Tasa G:12%, Tasa R:8%, Tasa A:27%,)...");

            if (tipoImpuesto == 2)//Programar Tasas Impuestos normales y Regresar al impuesto anterior
            {
                // A tipoImpuesto of 2 selects this command string and any other value selects the
                // one in the else branch; both are followed by the same "Pt" command.
                impresora.SendCmd("PT112001080012700");
                // Clone keeps a copy of the reply, so the check at the end reads these bytes as
                // they stood right after this command.
                respuestaPT = (byte[])impresora.SerialPortInputBuffer.Clone();
                impresora.SendCmd("Pt");
                respuestaPt = (byte[])impresora.SerialPortInputBuffer.Clone();
            }
            else
            {
                impresora.SendCmd("PT212002080022700");
                respuestaPT = (byte[])impresora.SerialPortInputBuffer.Clone();
                impresora.SendCmd("Pt");
                respuestaPt = (byte[])impresora.SerialPortInputBuffer.Clone();
            }

            Console.WriteLine("Programando Pie de Ticket...");

            // The footer commands are sent whatever the rate replies were, and all four replies
            // are judged together afterward.
            impresora.SendCmd("PH97");
            respuestaPH97 = (byte[])impresora.SerialPortInputBuffer.Clone();
            impresora.SendCmd("PH98");
            respuestaPH98 = (byte[])impresora.SerialPortInputBuffer.Clone();

            // Success only when the rate and footer replies are all ACK (the ASCII byte 6).
            if (respuestaPT[0] == 006 && respuestaPt[0] == 006 && respuestaPH97[0] == 006 && respuestaPH98[0] == 006)
            {
                Console.WriteLine("Proceso realizado CON EXITO.");
                // Sent only after all four commands were acknowledged.
                impresora.SendCmd("D");
            }
            else
            {
                // A single reply whose first byte is not ACK leads here, and "D" is not sent; an
                // empty reply array would throw at the check instead and be caught by Main's
                // handler.
                Console.WriteLine("Ocurrió error durante el envío, por favor ejecute nuevamnete la aplicación.");
            }

            Console.WriteLine("Presione una tecla para continuar...");
            Console.ReadKey();

            // The port is closed and the process ends whether or not the commands succeeded.
            impresora.CloseFpCtrl();
            Environment.Exit(0);
        }
    }
}
