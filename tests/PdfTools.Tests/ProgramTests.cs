/*
 * Checks a handoff through two private static methods of Program. A background caller starts
 * collecting with a.pdf, a second caller sends b.pdf and c.pdf to it, and the collector returns
 * all three in arrival order.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PdfTools.Tests
{
    public class ProgramTests
    {
        private static object? Llamar(string nombre, List<string> archivos) =>
            typeof(Program).GetMethod(nombre, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { archivos });

        [Fact]
        public async Task FilesSentWhileTheOwnerCollectsArriveAndCollectionEndsByItself()
        {
            var reloj = Stopwatch.StartNew();
            var dueño = Task.Run(() => (List<string>?)Llamar("IntentarRecolectar", new List<string> { "a.pdf" }));
            // The pause lets the collector start before the send.
            Thread.Sleep(300);

            Assert.True((bool)Llamar("EnviarAlPrimero", new List<string> { "b.pdf", "c.pdf" })!);

            // The 10-second limit keeps the test from hanging if collection never ends.
            Assert.Same(dueño, await Task.WhenAny(dueño, Task.Delay(10000)));
            Assert.Equal(new[] { "a.pdf", "b.pdf", "c.pdf" }, await dueño);
            // Collection ends on its own after a wait rather than as soon as files arrive, so the
            // elapsed time must land between one and five seconds.
            Assert.InRange(reloj.ElapsedMilliseconds, 1000, 5000);
        }
    }
}
