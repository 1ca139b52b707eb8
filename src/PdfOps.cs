/*
 * Wraps PDFsharp for the form: it counts pages, concatenates whole files, copies a file without
 * chosen pages, and turns typed page lists into a set of 1-based page numbers. Sources are opened
 * in import mode, and their pages are copied into a new document saved at the given path.
 * ParsearRangos feeds QuitarPaginas and validates against the count from ContarPaginas.
 */
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PdfTools
{
    internal static class PdfOps
    {
        /// <summary>
        /// Pages are appended file by file in the given order. If any source fails to open, the
        /// exception leaves before Save, so no output is written.
        /// </summary>
        public static void Unir(IEnumerable<string> archivos, string salida)
        {
            using var destino = new PdfDocument();
            foreach (var archivo in archivos)
            {
                using var fuente = PdfReader.Open(archivo, PdfDocumentOpenMode.Import);
                foreach (PdfPage pagina in fuente.Pages)
                    destino.AddPage(pagina);
            }
            destino.Save(salida);
        }

        public static int ContarPaginas(string archivo)
        {
            using var doc = PdfReader.Open(archivo, PdfDocumentOpenMode.Import);
            return doc.PageCount;
        }

        /// <summary>Quita las páginas indicadas (1..PageCount) y guarda el resultado.</summary>
        public static void QuitarPaginas(string archivo, HashSet<int> quitar, string salida)
        {
            // The loop index is 0-based while quitar holds 1-based page numbers, hence i + 1.
            using var fuente = PdfReader.Open(archivo, PdfDocumentOpenMode.Import);
            using var destino = new PdfDocument();
            for (int i = 0; i < fuente.PageCount; i++)
            {
                if (!quitar.Contains(i + 1))
                    destino.AddPage(fuente.Pages[i]);
            }
            // A result with no pages is refused rather than saved.
            if (destino.PageCount == 0)
                throw new InvalidOperationException("No se pueden quitar todas las páginas del documento.");
            destino.Save(salida);
        }

        /// <summary>Convierte la entrada del usuario (ej: "2,3,5-7") en un conjunto de páginas.</summary>
        public static HashSet<int> ParsearRangos(string texto, int total)
        {
            var result = new HashSet<int>();
            // Both ',' and ';' separate entries. For example, "2,3,5-7" with total 10 yields {2,
            // 3, 5, 6, 7}, and repeated pages collapse in the set.
            var partes = texto.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var parteRaw in partes)
            {
                var parte = parteRaw.Trim();
                int inicio, fin;
                if (parte.Contains('-'))
                {
                    // An input such as "-3" splits into an empty start that fails to parse, so
                    // negative numbers are rejected here.
                    var rango = parte.Split('-');
                    if (rango.Length != 2 ||
                        !int.TryParse(rango[0], out inicio) ||
                        !int.TryParse(rango[1], out fin))
                        throw new FormatException($"'{parte}' no tiene el formato correcto. Usá 'inicio-fin'.");
                    if (inicio > fin)
                        throw new FormatException($"En el rango '{parte}' el inicio es mayor que el final.");
                }
                else
                {
                    if (!int.TryParse(parte, out inicio))
                        throw new FormatException($"'{parte}' no es un número de página válido.");
                    fin = inicio;
                }
                // Since inicio ≤ fin, these two checks keep the whole range within 1..total.
                if (inicio < 1 || fin > total)
                    throw new FormatException($"'{parte}' está fuera del rango (el PDF tiene {total} páginas).");
                for (int p = inicio; p <= fin; p++) result.Add(p);
            }

            return result;
        }
    }
}
