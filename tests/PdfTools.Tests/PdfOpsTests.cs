/*
 * Builds small PDFs whose pages differ only in width, so page order after an operation can be read
 * back as a list of widths. The Pdfs helper writes these files into a fresh temp folder and reads
 * the widths back. The tests check merging, page removal, page counting and range parsing,
 * including the exact message for each rejected entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace PdfTools.Tests
{
    // Cada página se reconoce por su ancho en puntos.
    internal static class Pdfs
    {
        /// <summary>
        /// The Nth width becomes page N, so ("b.pdf", 100, 200, 300) gives a three-page file.
        /// </summary>
        public static string Crear(string carpeta, string nombre, params int[] anchos)
        {
            var ruta = Path.Combine(carpeta, nombre);
            using var doc = new PdfDocument();
            foreach (var ancho in anchos)
                doc.AddPage().Width = XUnit.FromPoint(ancho);
            doc.Save(ruta);
            return ruta;
        }

        public static int[] Anchos(string ruta)
        {
            using var doc = PdfReader.Open(ruta, PdfDocumentOpenMode.Import);
            // Widths are rounded to whole points so that small floating-point differences cannot
            // break equality checks.
            return doc.Pages.Cast<PdfPage>().Select(p => (int)Math.Round(p.Width.Point)).ToArray();
        }

        public static string CarpetaNueva()
        {
            // A GUID in "N" form keeps every created folder distinct, so tests never share files.
            var carpeta = Path.Combine(Path.GetTempPath(), "PdfToolsTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(carpeta);
            return carpeta;
        }
    }

    public class PdfOpsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string carpeta = Pdfs.CarpetaNueva();

        [Fact]
        public void UnirKeepsTheOrderOfFilesAndPages()
        {
            var b = Pdfs.Crear(carpeta, "b.pdf", 300, 310);
            var a = Pdfs.Crear(carpeta, "a.pdf", 200, 210, 220);
            var salida = Path.Combine(carpeta, "unido.pdf");

            // b is passed before a, so the result must follow the list order and not the file
            // names.
            PdfOps.Unir(new[] { b, a }, salida);

            Assert.Equal(new[] { 300, 310, 200, 210, 220 }, Pdfs.Anchos(salida));
        }

        [Fact]
        public void UnirWithAnUnreadableFileSavesNothing()
        {
            var a = Pdfs.Crear(carpeta, "a.pdf", 200);
            var roto = Path.Combine(carpeta, "roto.pdf");
            File.WriteAllText(roto, "no es un PDF");
            var salida = Path.Combine(carpeta, "unido.pdf");

            // The second file is unreadable, so the merge must fail and leave no output file
            // behind.
            Assert.ThrowsAny<Exception>(() => PdfOps.Unir(new[] { a, roto }, salida));
            Assert.False(File.Exists(salida));
        }

        [Fact]
        public void QuitarPaginasWritesThePagesThatStayInOrder()
        {
            var diez = Pdfs.Crear(carpeta, "diez.pdf", Enumerable.Range(1, 10).Select(i => 100 + i).ToArray());
            var salida = Path.Combine(carpeta, "cortaPDF_diez.pdf");

            // Removing pages 2, 3 and 5–7 from widths 101–110 keeps pages 1, 4, 8, 9 and 10. The
            // source must still have 10 pages afterwards.
            PdfOps.QuitarPaginas(diez, PdfOps.ParsearRangos("2,3,5-7", 10), salida);

            Assert.Equal(new[] { 101, 104, 108, 109, 110 }, Pdfs.Anchos(salida));
            Assert.Equal(10, PdfOps.ContarPaginas(diez));
        }

        [Fact]
        public void QuitarPaginasRefusesToRemoveEveryPage()
        {
            var dos = Pdfs.Crear(carpeta, "dos.pdf", 100, 200);
            var salida = Path.Combine(carpeta, "cortaPDF_dos.pdf");

            // Both pages of a two-page file are named, so the refusal must happen before anything
            // is written.
            var ex = Assert.Throws<InvalidOperationException>(
                () => PdfOps.QuitarPaginas(dos, new HashSet<int> { 1, 2 }, salida));
            Assert.Equal("No se pueden quitar todas las páginas del documento.", ex.Message);
            Assert.False(File.Exists(salida));
        }

        [Fact]
        public void ParsearRangosAcceptsSinglePagesRangesBothSeparatorsAndSpaces()
        {
            // Spaces, either separator, an empty entry, the range "1-1" and the repeated 6 all
            // parse. The 6 appears only once, and the result is sorted before comparing.
            Assert.Equal(new[] { 1, 2, 3, 5, 6, 7, 10 },
                PdfOps.ParsearRangos(" 2, 3;5 - 7,,1-1 ;10;6", 10).OrderBy(p => p));
        }

        /// <summary>
        /// Checked against 10 pages: "0" falls below page 1, "8-12" runs past 10, and "7-5" is well
        /// formed but reversed.
        /// </summary>
        [Theory]
        [InlineData("1-2-3", "'1-2-3' no tiene el formato correcto. Usá 'inicio-fin'.")]
        [InlineData("-3", "'-3' no tiene el formato correcto. Usá 'inicio-fin'.")]
        [InlineData("7-5", "En el rango '7-5' el inicio es mayor que el final.")]
        [InlineData("2,x", "'x' no es un número de página válido.")]
        [InlineData("0", "'0' está fuera del rango (el PDF tiene 10 páginas).")]
        [InlineData("8-12", "'8-12' está fuera del rango (el PDF tiene 10 páginas).")]
        public void ParsearRangosRejectsEachBadEntryWithItsMessage(string texto, string mensaje)
        {
            var ex = Assert.Throws<FormatException>(() => PdfOps.ParsearRangos(texto, 10));
            Assert.Equal(mensaje, ex.Message);
        }
    }
}
