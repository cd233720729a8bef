using Xunit;

namespace Paseo.Pruebas
{
    public class ArranqueTests
    {
        [Fact]
        public void ArrancaYLlegaALaPrimeraSala()
        {
            var rec = Exposicion.ArrancarEnLaPrimeraSala();
            Assert.Equal(0, rec.ParadaActual);
        }
    }
}
