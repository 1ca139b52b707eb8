/*
 * Builds a fixed-size window with three tabs: one merges several PDFs in list order, one removes
 * pages from a single PDF, and one shows the program name, version and a web link. Files reach the
 * merge list by drag-and-drop, an open dialog or the constructor's start-up list, and each one is
 * counted through PdfOps before it is shown. The remove tab keeps one loaded path and its page
 * count in fields that the remove button reads. All PDF work goes to PdfOps, and both operations
 * close the window after a successful save.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PdfTools
{
    // Ítem de la lista: se muestra con su recuento de páginas.
    internal class ItemPdf
    {
        /// <summary>
        /// Full path as received from a drop, the open dialog or the start-up list; it is used for
        /// merging and as the default save folder.
        /// </summary>
        public string Ruta { get; set; } = "";
        /// <summary>
        /// Page count read once when the item is added, so the total label sums these instead of
        /// reopening files.
        /// </summary>
        public int Paginas { get; set; }
        /// <summary>
        /// Four-space padding before the count keeps the page count visually apart from the name in
        /// the list.
        /// </summary>
        public override string ToString() =>
            $"{Path.GetFileName(Ruta)}    ({Paginas} {(Paginas == 1 ? "página" : "páginas")})";
    }

    /// <summary>
    /// Controls are fields or are built in the tab factories that the constructor calls. Centered
    /// or stretched positions are recomputed in each tab's SizeChanged handler from the page's
    /// client size at that moment.
    /// </summary>
    internal class MainForm : Form
    {
        // ===== Estado común =====
        private const string Version = "v1.1";
        private const string Web = "contoso.example";

        // ===== Pestaña Unir =====
        private readonly ToolTip tip = new();
        /// <summary>
        /// MultiExtended lets Delete and the minus button remove several items at once.
        /// </summary>
        private readonly ListBox lstArchivos = new()
        {
            SelectionMode = SelectionMode.MultiExtended,
            AllowDrop = true,
            HorizontalScrollbar = true
        };
        private readonly Label lblTotal = new() { AutoSize = true };
        /// <summary>
        /// Assigned in CrearTabUnir, which the constructor calls before any handler can use it.
        /// </summary>
        private Button btnUnir = null!;

        // ===== Pestaña Quitar páginas =====
        private readonly Label zonaDrop = new()
        {
            TextAlign = ContentAlignment.MiddleCenter,
            AllowDrop = true,
            Cursor = Cursors.Hand,
            BackColor = Color.FromArgb(245, 247, 250),
            Text = "Arrastrá un PDF acá\no hacé clic para seleccionarlo",
            Font = new Font("Segoe UI", 9.5f)
        };
        private readonly Label lblRangos = new() { Text = "Páginas a quitar (ej: 2,3,5-7):", AutoSize = true };
        private readonly TextBox txtRangos = new();
        private Button btnQuitar = null!;
        /// <summary>
        /// Empty means no PDF is loaded yet, and Quitar refuses to run in that state. It is set
        /// together with totalPaginas only after a successful count.
        /// </summary>
        private string rutaActual = "";
        /// <summary>
        /// Upper bound passed to ParsearRangos; meaningful only while rutaActual is non-empty.
        /// </summary>
        private int totalPaginas;

        /// <summary>
        /// modo and archivosIniciales come from the command line. An unrecognized mode or an empty
        /// list opens the window on the merge tab with nothing loaded.
        /// </summary>
        public MainForm(string? modo = null, List<string>? archivosIniciales = null)
        {
            // Tamaños fijos, sin escalado automático.
            Font = new Font("Segoe UI", 9f);
            // Disabling auto-scaling keeps the hard-coded pixel positions below, such as the
            // list's 440 width and the icon buttons at x=465, from being rescaled.
            AutoScaleMode = AutoScaleMode.None;
            Text = "PDF Tools";
            ClientSize = new Size(560, 420);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            // If the executable's icon can't be extracted, the exception is swallowed and the
            // default form icon remains.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            var tabs = new TabControl() { Dock = DockStyle.Fill };
            // Order matters here: index 0 is merge and index 1 is remove, and the mode handling
            // below selects tabs by those numbers.
            tabs.TabPages.Add(CrearTabUnir());
            tabs.TabPages.Add(CrearTabQuitar());
            tabs.TabPages.Add(CrearTabAcerca());
            Controls.Add(tabs);

            // Abierto con --quitar o --unir
            var archivos = archivosIniciales ?? new List<string>();
            if (modo == "--quitar" && archivos.Count > 0)
            {
                tabs.SelectedIndex = 1;
                // Loading waits for Shown, so an error box about an unreadable file appears once
                // the main window is visible. Remove mode uses only the first file.
                Shown += (_, _) => CargarPdf(archivos[0]);
            }
            else if (modo == "--unir" && archivos.Count > 0)
            {
                tabs.SelectedIndex = 0;
                // All start-up files are added in the order received.
                Shown += (_, _) => AgregarPdfs(archivos);
            }
        }

        // ===========================================================
        //  Utilidades compartidas
        // ===========================================================

        private static void CentrarH(Control c, Control padre) =>
            c.Left = (padre.ClientSize.Width - c.Width) / 2;

        /// <summary>
        /// Returns the singular only for exactly 1, so 0 gives "0 páginas".
        /// </summary>
        private static string Plural(int n, string singular, string plural) =>
            n == 1 ? singular : plural;

        /// <summary>
        /// Primary buttons get a filled accent color and a semibold font; secondary ones get a
        /// white face with a thin gray border. Hover and pressed colors live on FlatAppearance,
        /// which applies because FlatStyle is set to Flat first.
        /// </summary>
        private static void Estilo(Button b, bool primario)
        {
            b.FlatStyle = FlatStyle.Flat;
            b.Cursor = Cursors.Hand;
            b.UseVisualStyleBackColor = false;
            if (primario)
            {
                b.BackColor = Color.FromArgb(0, 103, 192);
                b.ForeColor = Color.White;
                b.FlatAppearance.BorderSize = 0;
                b.FlatAppearance.MouseOverBackColor = Color.FromArgb(0, 90, 170);
                b.FlatAppearance.MouseDownBackColor = Color.FromArgb(0, 74, 140);
                b.Font = new Font("Segoe UI Semibold", 10f);
            }
            else
            {
                b.BackColor = Color.White;
                b.ForeColor = Color.FromArgb(40, 40, 40);
                b.FlatAppearance.BorderSize = 1;
                b.FlatAppearance.BorderColor = Color.FromArgb(200, 200, 200);
                b.FlatAppearance.MouseOverBackColor = Color.FromArgb(235, 242, 250);
                b.FlatAppearance.MouseDownBackColor = Color.FromArgb(214, 228, 245);
            }
        }

        // ===========================================================
        //  Pestaña: Unir PDFs
        // ===========================================================
        private TabPage CrearTabUnir()
        {
            var tab = new TabPage("Unir PDFs");

            var lblUnir = new Label
            {
                Text = "Arrastrá PDFs a la lista. El orden de la lista es el orden del PDF final.",
                Left = 10, Top = 10, AutoSize = true
            };

            // The right edge at x=450 leaves a column for the icon buttons that BotonIcono places
            // at x=465.
            lstArchivos.SetBounds(10, 35, 440, 230);
            lstArchivos.DragEnter += (_, e) =>
            {
                // Only file drops are accepted; leaving Effect at its default rejects anything
                // else, such as dragged text.
                if (e.Data?.GetDataPresent(DataFormats.FileDrop) == true) e.Effect = DragDropEffects.Copy;
            };
            lstArchivos.DragDrop += (_, e) =>
            {
                // Files without a .pdf extension are skipped silently here, whereas the remove tab
                // reports them.
                if (e.Data?.GetData(DataFormats.FileDrop) is string[] f)
                    AgregarPdfs(f.Where(x => x.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)));
            };
            // Atajos: Supr quita; '+' y '-' reordenan.
            lstArchivos.KeyDown += (_, e) =>
            {
                // Delete removes every selected item, and Handled stops further processing of the
                // key.
                if (e.KeyCode == Keys.Delete) { QuitarSeleccion(); e.Handled = true; }
            };
            lstArchivos.KeyPress += (_, e) =>
            {
                // '+' moves up and '-' moves down, matching the tooltips. They are read as
                // characters in KeyPress, so any key that produces them works.
                if (e.KeyChar == '+') { Mover(-1); e.Handled = true; }
                else if (e.KeyChar == '-') { Mover(1); e.Handled = true; }
            };
            // The four icon buttons stack at 45-pixel steps (35, 80, 125, 170) beside the list.
            var btnMas = BotonIcono("+", "Agregar archivo", 35, AgregarArchivos);
            var btnMenos = BotonIcono("−", "Quitar archivo (Supr)", 80, QuitarSeleccion);
            var btnArriba = BotonIcono("▲", "Subir (tecla +)", 125, () => Mover(-1));
            var btnAbajo = BotonIcono("▼", "Bajar (tecla -)", 170, () => Mover(1));

            lblTotal.Location = new Point(10, 273);
            // Called once here so the label reads 0 pages in 0 files before anything is added.
            ActualizarTotal();

            // Only Top is set; CentrarH supplies the horizontal position when the page resizes.
            btnUnir = new Button { Text = "Unir en un PDF", Width = 240, Height = 40, Top = 308 };
            Estilo(btnUnir, true);
            btnUnir.Click += (_, _) => Unir();

            tab.Controls.AddRange(new Control[] { lblUnir, lstArchivos, btnMas, btnMenos, btnArriba, btnAbajo, lblTotal, btnUnir });
            tab.SizeChanged += (_, _) =>
            {
                CentrarH(btnUnir, tab);
            };
            return tab;
        }

        /// <summary>
        /// Builds one square side button at a fixed x. The action runs on click, and the tooltip
        /// names the keyboard shortcut where one exists.
        /// </summary>
        private Button BotonIcono(string texto, string tooltip, int top, Action accion)
        {
            var b = new Button
            {
                Text = texto,
                Font = new Font("Segoe UI Symbol", 12, FontStyle.Bold),
                Left = 465, Top = top, Width = 44, Height = 38
            };
            Estilo(b, false);
            b.Click += (_, _) => accion();
            tip.SetToolTip(b, tooltip);
            return b;
        }

        private void AgregarArchivos()
        {
            using var ofd = new OpenFileDialog
            {
                Filter = "Archivos PDF (*.pdf)|*.pdf",
                Multiselect = true,
                Title = "Seleccionar PDFs a unir"
            };
            // Cancelling adds nothing; on this path the dialog filter is the only PDF check.
            if (ofd.ShowDialog() == DialogResult.OK) AgregarPdfs(ofd.FileNames);
        }

        /// <summary>
        /// Shared by the open dialog, drag-and-drop and start-up mode. Each path is counted on its
        /// own, so one unreadable file doesn't stop the rest. Failures are collected by file name
        /// and reported in a single message after the total is refreshed. Duplicates are not
        /// filtered out.
        /// </summary>
        private void AgregarPdfs(IEnumerable<string> rutas)
        {
            var noLeidos = new List<string>();
            foreach (var ruta in rutas)
            {
                try
                {
                    // ContarPaginas runs before Add, so an item appears only when its page count
                    // was read.
                    lstArchivos.Items.Add(new ItemPdf { Ruta = ruta, Paginas = PdfOps.ContarPaginas(ruta) });
                }
                catch
                {
                    noLeidos.Add(Path.GetFileName(ruta));
                }
            }
            ActualizarTotal();
            if (noLeidos.Count > 0)
                Error("No se pudieron leer estos archivos (¿tienen contraseña o están dañados?):\n\n" + string.Join("\n", noLeidos));
        }

        private void QuitarSeleccion()
        {
            // Indices are snapshotted and removed from highest to lowest, because removing a lower
            // one first would shift the rest. For example, with 1 and 3 selected, item 3 goes
            // before item 1.
            foreach (int i in lstArchivos.SelectedIndices.Cast<int>().OrderByDescending(i => i).ToList())
                lstArchivos.Items.RemoveAt(i);
            ActualizarTotal();
        }

        /// <summary>
        /// Swaps the item at SelectedIndex with the one delta steps away (-1 up, +1 down) and keeps
        /// it selected.
        /// </summary>
        private void Mover(int delta)
        {
            int i = lstArchivos.SelectedIndex;
            int j = i + delta;
            // No selection, or a move past either end, does nothing. For example, with 3 items and
            // index 2 selected, delta 1 gives j = 3 and the method returns.
            if (i < 0 || j < 0 || j >= lstArchivos.Items.Count) return;
            (lstArchivos.Items[i], lstArchivos.Items[j]) = (lstArchivos.Items[j], lstArchivos.Items[i]);
            // The selection is cleared and then set so that only the moved item is highlighted at
            // its new position.
            lstArchivos.ClearSelected();
            lstArchivos.SelectedIndex = j;
        }

        private void ActualizarTotal()
        {
            int archivos = lstArchivos.Items.Count;
            // Assumes the list holds only ItemPdf objects, as AgregarPdfs ensures. For example,
            // files of 3 and 1 pages give "Total acumulado: 4 páginas en 2 archivos".
            int total = lstArchivos.Items.Cast<ItemPdf>().Sum(x => x.Paginas);
            lblTotal.Text = $"Total acumulado: {total} {Plural(total, "página", "páginas")} en {archivos} {Plural(archivos, "archivo", "archivos")}";
        }
        private void Unir()
        {
            // Fewer than two files is rejected before any dialog opens.
            if (lstArchivos.Items.Count < 2)
            {
                Error("Agregá al menos dos PDFs para unir.");
                return;
            }
            // Paths are taken in list order, which becomes the page order of the output.
            var rutas = lstArchivos.Items.Cast<ItemPdf>().Select(x => x.Ruta).ToList();
            using var sfd = new SaveFileDialog
            {
                Filter = "Archivos PDF (*.pdf)|*.pdf",
                Title = "Guardar PDF unido como",
                InitialDirectory = Path.GetDirectoryName(rutas[0]),
                FileName = "unido.pdf"
            };
            if (sfd.ShowDialog() != DialogResult.OK) return;
            try
            {
                // The merge runs synchronously on the UI thread. The wait cursor is cleared on
                // both the error path and the success path.
                UseWaitCursor = true;
                PdfOps.Unir(rutas, sfd.FileName);
            }
            catch (Exception ex)
            {
                UseWaitCursor = false;
                Error("No se pudo unir: " + ex.Message);
                return;
            }
            UseWaitCursor = false;
            Info("Archivos unidos correctamente.\nGuardado como:\n" + sfd.FileName);
            // Closing the main form ends Application.Run in Program.Main.
            Close();
        }

        // ===========================================================
        //  Pestaña: Quitar páginas
        // ===========================================================
        private TabPage CrearTabQuitar()
        {
            var tab = new TabPage("Quitar páginas");

            zonaDrop.Paint += (_, e) =>
            {
                using var borde = new Pen(Color.Gray, 2f) { DashStyle = DashStyle.Dash };
                // The rectangle is inset by 2 and shrunk by 5 so the 2-pixel dashed pen stays
                // inside the label.
                e.Graphics.DrawRectangle(borde, 2, 2, zonaDrop.Width - 5, zonaDrop.Height - 5);
            };
            zonaDrop.Click += (_, _) =>
            {
                using var ofd = new OpenFileDialog { Filter = "Archivos PDF (*.pdf)|*.pdf", Title = "Seleccionar PDF" };
                if (ofd.ShowDialog() == DialogResult.OK) CargarPdf(ofd.FileName);
            };
            zonaDrop.DragEnter += (_, e) =>
            {
                if (e.Data?.GetDataPresent(DataFormats.FileDrop) == true)
                {
                    e.Effect = DragDropEffects.Copy;
                    // Highlight color while a file hovers; DragLeave and DragDrop restore the
                    // resting color from the initializer.
                    zonaDrop.BackColor = Color.FromArgb(214, 228, 245);
                }
            };
            zonaDrop.DragLeave += (_, _) => zonaDrop.BackColor = Color.FromArgb(245, 247, 250);
            zonaDrop.DragDrop += (_, e) =>
            {
                zonaDrop.BackColor = Color.FromArgb(245, 247, 250);
                // Only the first dropped file is used. Its extension is checked in CargarPdf,
                // which reports non-PDFs.
                if (e.Data?.GetData(DataFormats.FileDrop) is string[] f && f.Length > 0)
                    CargarPdf(f[0]);
            };

            txtRangos.Font = new Font("Segoe UI", 11f);
            // Size and position for this button come from AcomodarQuitar when the page resizes.
            btnQuitar = new Button { Text = "Quitar p\x00E1ginas y guardar" };
            Estilo(btnQuitar, true);
            btnQuitar.Click += (_, _) => Quitar();

            tab.Controls.AddRange(new Control[] { zonaDrop, lblRangos, txtRangos, btnQuitar });
            tab.SizeChanged += (_, _) => AcomodarQuitar(tab);
            return tab;
        }

        // Zona de drop arriba al 90% del ancho; abajo, rangos a la izquierda y botón a la derecha
        private void AcomodarQuitar(TabPage tab)
        {
            // For example, on a 540×380 page: bw = 486, left = 27 and filaY = 329. With a 15-pixel
            // label, rangoY = 310 and the drop zone is 283 tall, never less than 80. The text box
            // then gets 266 pixels and the button starts at x = 303.
            int w = tab.ClientSize.Width, h = tab.ClientSize.Height;
            int bw = (int)(w * 0.9);
            int left = (w - bw) / 2;
            const int margen = 15;
            int filaY = h - margen - 36;       // esquina inferior
            int rangoY = filaY - 4 - lblRangos.Height;
            zonaDrop.SetBounds(left, margen, bw, Math.Max(80, rangoY - 12 - margen));
            // Repaints the dashed border at the new size.
            zonaDrop.Invalidate();
            lblRangos.Location = new Point(left, rangoY);
            btnQuitar.SetBounds(left + bw - 210, filaY, 210, 36);
            // El TextBox se centra vertical respecto del botón de la esquina inferior derecha
            txtRangos.Width = bw - 210 - 10;
            // (36 - Height) / 2 centers the box on the 36-pixel button row.
            txtRangos.Location = new Point(left, filaY + (36 - txtRangos.Height) / 2);
        }

        private void CargarPdf(string ruta)
        {
            // Only the extension is checked here; damaged or locked files surface as an exception
            // from ContarPaginas.
            if (!ruta.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                Error("El archivo debe ser un PDF.");
                return;
            }
            try
            {
                // If counting throws, neither totalPaginas nor rutaActual changes, so the previous
                // file stays loaded.
                totalPaginas = PdfOps.ContarPaginas(ruta);
                rutaActual = ruta;
                string nombre = Path.GetFileName(ruta);
                // Names longer than 32 characters are cut to 29 plus "...", which keeps them at
                // 32; a 40-character name loses its last 11.
                if (nombre.Length > 32) nombre = nombre.Substring(0, 29) + "...";
                zonaDrop.Text = $"{nombre}\n\n{totalPaginas} {Plural(totalPaginas, "página", "páginas")}\n\n(clic o arrastrá otro PDF)";
                // Old ranges are cleared because they referred to the previous file's pages.
                txtRangos.Clear();
            }
            catch (Exception ex)
            {
                Error("No se pudo abrir el PDF: " + ex.Message);
            }
        }

        private void Quitar()
        {
            // Both guards run before parsing, so blank input never reaches ParsearRangos.
            if (string.IsNullOrEmpty(rutaActual)) { Error("Primero seleccioná un PDF."); return; }
            if (string.IsNullOrWhiteSpace(txtRangos.Text)) { Error("No se ingresaron páginas a quitar."); return; }

            try
            {
                // Parse errors, out-of-range pages and an attempt to remove every page all arrive
                // as exceptions, and the catch below shows their message as is.
                var paginas = PdfOps.ParsearRangos(txtRangos.Text, totalPaginas);
                string dir = Path.GetDirectoryName(rutaActual)!;
                string nombre = Path.GetFileNameWithoutExtension(rutaActual);
                // The output goes next to the source with a fixed prefix, so informe.pdf becomes
                // cortaPDF_informe.pdf in the same folder, without a save dialog.
                string salida = Path.Combine(dir, "cortaPDF_" + nombre + ".pdf");

                PdfOps.QuitarPaginas(rutaActual, paginas, salida);
                Info("Archivo guardado como:\n" + salida);
                // Success closes the window, as it does after a merge.
                Close();
            }
            catch (Exception ex)
            {
                Error(ex.Message);
            }
        }

        // ===========================================================
        //  Pestaña: Acerca de
        // ===========================================================
        private TabPage CrearTabAcerca()
        {
            var tab = new TabPage("Acerca de");

            // A 96-pixel icon image is zoomed to fill the 128-pixel box.
            var pic = new PictureBox
            {
                Size = new Size(128, 128),
                SizeMode = PictureBoxSizeMode.Zoom,
                Top = 40,
                Image = CargarIcono(96)
            };

            var lblNombre = new Label
            {
                Text = "PDF Tools",
                Font = new Font("Segoe UI Semibold", 18f),
                AutoSize = true,
                Top = 180
            };

            var lblVersion = new Label
            {
                Text = Version,
                Font = new Font("Segoe UI", 10f),
                ForeColor = Color.Gray,
                AutoSize = true,
                Top = 220
            };

            var link = new LinkLabel
            {
                Text = "Contoso",
                Font = new Font("Segoe UI", 12.5f, FontStyle.Bold),
                AutoSize = true,
                Top = 265,
                Cursor = Cursors.Hand,
                ActiveLinkColor = SystemColors.ControlText,
                VisitedLinkColor = SystemColors.ControlText,
                LinkBehavior = LinkBehavior.NeverUnderline
            };
            link.LinkClicked += (_, _) =>
            {
                // UseShellExecute hands the URL to the system's default handler. On failure, the
                // address is shown instead.
                try { Process.Start(new ProcessStartInfo("https://" + Web) { UseShellExecute = true }); }
                catch { Error("No se pudo abrir el navegador. La web es: " + Web); }
            };

            tab.Controls.AddRange(new Control[] { pic, lblNombre, lblVersion, link });
            tab.SizeChanged += (_, _) =>
            {
                // All four controls have fixed Top values and are re-centered horizontally
                // whenever the page resizes.
                foreach (var ctl in new Control[] { pic, lblNombre, lblVersion, link })
                    CentrarH(ctl, tab);
            };
            return tab;
        }

        private static Image CargarIcono(int tam)
        {
            // Reads the embedded icon resource at the requested size. The stream and the icon are
            // disposed once the bitmap copy is made.
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("pdf.ico");
            using var icono = new Icon(stream, new Size(tam, tam));
            return icono.ToBitmap();
        }

        // =====================================================
        //  Mensajes
        // =====================================================
        private static void Error(string msg) =>
            MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        /// <summary>
        /// Both message helpers block until the box is closed, so callers that then close the
        /// window do so afterwards.
        /// </summary>
        private static void Info(string msg) =>
            MessageBox.Show(msg, "PDF Tools", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }
}
