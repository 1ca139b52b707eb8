/*
 * Drives the main window without showing it, reaching its private list box, total label and
 * handlers through reflection to check the merge list. Files are added, moved up and removed, and
 * after each step the entry texts, the selection and the running total are compared.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace PdfTools.Tests
{
    // Needs a display (xvfb-run under Linux); nothing here opens a dialog.
    public class MainFormTests
    {
        /// <summary>
        /// The ! makes a renamed or missing field fail here with a NullReferenceException rather
        /// than a clear message.
        /// </summary>
        private static T Campo<T>(MainForm form, string nombre) =>
            (T)typeof(MainForm).GetField(nombre, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form);

        /// <summary>
        /// Arguments must match the private method's parameters exactly, because Invoke does no
        /// overload resolution.
        /// </summary>
        private static void Llamar(MainForm form, string nombre, params object[] args) =>
            typeof(MainForm).GetMethod(nombre, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(form, args);

        [Fact]
        public void MergeListShowsPageCountsAndTotalAndMovesAndRemovesItems()
        {
            var carpeta = Pdfs.CarpetaNueva();
            var a = Pdfs.Crear(carpeta, "a.pdf", 100);
            var b = Pdfs.Crear(carpeta, "b.pdf", 100, 200, 300);
            using var form = new MainForm();
            var lista = Campo<ListBox>(form, "lstArchivos");
            var total = Campo<Label>(form, "lblTotal");
            string[] Textos() => lista.Items.Cast<object>().Select(x => x.ToString()).ToArray();

            // The cast to object makes the string array one argument to AgregarPdfs instead of
            // being spread over params.
            Llamar(form, "AgregarPdfs", (object)new[] { a, b });
            // One page takes the singular "página" and three take "páginas"; the total is 1 + 3 =
            // 4.
            Assert.Equal(new[] { "a.pdf    (1 página)", "b.pdf    (3 páginas)" }, Textos());
            Assert.Equal("Total acumulado: 4 páginas en 2 archivos", total.Text);

            lista.SelectedIndex = 1;
            // Moving index 1 by -1 swaps it with index 0, and the selection follows the moved
            // item.
            Llamar(form, "Mover", -1);
            Assert.Equal(new[] { "b.pdf    (3 páginas)", "a.pdf    (1 página)" }, Textos());
            Assert.Equal(0, lista.SelectedIndex);
            Llamar(form, "Mover", -1); // el primero no sube más
            Assert.Equal("b.pdf    (3 páginas)", Textos()[0]);

            // Index 0 (b.pdf) is selected, so a.pdf stays and the total switches to singular
            // forms.
            Llamar(form, "QuitarSeleccion");
            Assert.Equal(new[] { "a.pdf    (1 página)" }, Textos());
            Assert.Equal("Total acumulado: 1 página en 1 archivo", total.Text);
        }
    }
}
