/*
 * Checks that a KNmRcese with no Set_Appserver call throws COMException on its first operation.
 */
using System.Runtime.InteropServices;
using Xunit;

namespace KNmRceseBD.Tests
{
    public class ReglasTests
    {
        [Fact]
        public void SinSetAppserverLaLlamadaDevuelveCOMException()
        {
            KNmRcese cliente = new KNmRcese();
            Assert.Throws<COMException>(() => cliente.GenerarRMT(new object[] { 1 }));
        }
    }
}
