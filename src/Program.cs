using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace PdfTools
{
    static class Program
    {
        // Comparador natural (como el del Explorador de Windows: Documento2 antes que Documento10).
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string x, string y);

        /// <summary>
        /// The pipe name includes the session id, so launches in different Windows sessions never
        /// gather into the same window.
        /// </summary>
        private static string NombrePipe =>
            "PdfTools.Unir." + Process.GetCurrentProcess().SessionId;

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string? modo = (args.Length > 0 && args[0].StartsWith("--"))
                ? args[0].ToLowerInvariant() : null;

            // Cada lanzamiento aporta sus archivos. Con --unir, los lanzamientos
            // simultáneos juntan sus archivos por un pipe en una sola ventana.
            var archivos = args.Skip(modo != null ? 1 : 0)
                .Where(File.Exists).ToList();

            if (modo == "--unir" && archivos.Count > 0)
            {
                List<string>? todos = null;
                // Up to three rounds: if this launch can't own the pipe and can't reach its owner
                // (e.g. the owner just closed it), it tries again to become the owner; after three
                // failures it opens a window with only its own files.
                for (int intento = 0; intento < 3 && todos == null; intento++)
                {
                    todos = IntentarRecolectar(archivos);
                    if (todos == null && EnviarAlPrimero(archivos))
                        return; // otra instancia recibió los archivos y abre la ventana
                                // (si nadie responde tras 3 intentos, seguimos solos)
                }
                if (todos != null)
                {
                    // Explorer may hand the same file to more than one launch, so paths are
                    // de-duplicated case-insensitively before sorting.
                    archivos = todos.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                    // Sorted by file name alone, in Explorer's natural order, because arrival
                    // order across launches is arbitrary.
                    archivos.Sort((x, y) => StrCmpLogicalW(Path.GetFileName(x), Path.GetFileName(y)));
                }
            }

            Application.Run(new MainForm(modo, archivos));
        }

        // Abre el pipe y recibe los archivos de los lanzamientos compañeros hasta que
        // pasa el plazo sin conexiones nuevas. Si otra instancia ya tiene el pipe,
        // devuelve null para que se le manden los archivos propios.
        private static List<string>? IntentarRecolectar(List<string> propios)
        {
            // Under Mono a second server with the same name takes the pipe over instead of
            // throwing, so a lock on a file named like the pipe keeps ownership exclusive.
            using var cerrojo = new FileStream(Path.Combine(Path.GetTempPath(), NombrePipe + ".lock"),
                FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            NamedPipeServerStream pipe;
            try
            {
                cerrojo.Lock(0, 1);
                // Only one server instance is allowed, so the second launch to try gets an
                // IOException here and becomes a sender instead.
                pipe = new NamedPipeServerStream(NombrePipe,
                    PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            }
            catch (IOException)
            {
                return null; // otra instancia ya es dueña del pipe
            }

            using (pipe)
            {
                var archivos = new List<string>(propios);
                // Collection window: 1200 ms from the start, extended to 800 ms after each closed
                // connection, so close-together launches keep it open.
                var limite = DateTime.UtcNow.AddMilliseconds(1200);
                while (true)
                {
                    var resto = limite - DateTime.UtcNow;
                    if (resto <= TimeSpan.Zero)
                        break;
                    // The timeout is rebuilt every loop from the remaining time, so a wait never
                    // outlasts the current deadline.
                    using var cts = new System.Threading.CancellationTokenSource(resto);
                    try
                    {
                        var espera = pipe.WaitForConnectionAsync(cts.Token);
                        // Mono ignores the token once the wait has begun, so the deadline is
                        // also kept by waiting only for the time that remains.
                        if (!((IAsyncResult)espera).AsyncWaitHandle.WaitOne(resto))
                            break;
                        espera.GetAwaiter().GetResult();
                        using var lector = new StreamReader(pipe, new UTF8Encoding(false),
                            false, 1024, leaveOpen: true);
                        string? ruta;
                        // One path per line, UTF-8 without BOM, matching what EnviarAlPrimero
                        // writes; blank lines are skipped.
                        while ((ruta = lector.ReadLine()) != null)
                            if (ruta.Length > 0)
                                archivos.Add(ruta);
                        // conexión cerrada: quizá hay otra al toque; prórroga breve
                        var fin = DateTime.UtcNow.AddMilliseconds(800);
                        if (fin > limite)
                            limite = fin;
                        // Disconnect frees the single pipe instance so the next launch can
                        // connect.
                        pipe.Disconnect();
                    }
                    catch (OperationCanceledException)
                    {
                        // Deadline reached with no new connection: stop collecting.
                        break;
                    }
                    catch (IOException)
                    {
                        // A broken connection fails that sender's drain, so it sends again or
                        // opens alone; collection continues.
                        try { pipe.Disconnect(); } catch { }
                    }
                }
                return archivos;
            }
        }

        // Manda los archivos propios a la primera instancia. True si la ventana respondió.
        private static bool EnviarAlPrimero(List<string> archivos)
        {
            try
            {
                using var pipe = new NamedPipeClientStream(".", NombrePipe, PipeDirection.Out);
                // Waits up to 3 s for the owner to become free, since it serves one client at a
                // time.
                pipe.Connect(3000);
                using var escritor = new StreamWriter(pipe, new UTF8Encoding(false));
                foreach (var a in archivos)
                    escritor.WriteLine(a);
                escritor.Flush();
                // Stays connected until the owner has read every path: a connection closed before
                // the owner's wait makes that wait fail and drop them, and an owner that quits
                // unread counts as not delivered. Mono has no pipe drain; there the owner still
                // reads a connection that closed before its wait.
                try { pipe.WaitForPipeDrain(); } catch (PlatformNotSupportedException) { }
                return true;
            }
            catch
            {
                // Any failure to connect or write counts as not delivered, so Main retries or
                // continues alone.
                return false; // el dueño del pipe no respondió
            }
        }
    }
}
