// El parque alrededor de las paradas: los árboles dejan libres el camino, las paradas y los
// lugares ocupados, y la malla de navegación prefiere las baldosas.
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Paseo.Pruebas
{
    public class MundoTests
    {
        static float Plano(Vector3 a, Vector3 b) { a.y = b.y = 0; return Vector3.Distance(a, b); }

        [Fact]
        public void ElParqueDejaLibreElCaminoYSeCaminaMejorPorLasBaldosas()
        {
            var rec = Exposicion.Arrancar();
            var camino = Arranque.Camino;
            var puerta = Puerta.Instancia.transform.position;
            var plano = camino.transform.parent.GetComponentsInChildren<Transform>(true).First(t => t.name == "plano").position;
            Assert.True(Mundo.ArbolesPos.Count > 50);
            foreach (var (pos, alto) in Mundo.ArbolesPos)
            {
                // ni sobre el camino con su borde, ni dentro de una parada, la puerta o el plano
                Assert.True(camino.DistanciaAlCamino(pos) > 1.2f + 0.18f + 0.2f * alto, "árbol en el camino: " + pos);
                Assert.All(rec.Paradas, p => Assert.True(Plano(pos, p.Centro) >= p.Radio - 0.001f, "árbol en " + p.name));
                Assert.True(Plano(pos, puerta) >= 4.5f && Plano(pos, plano) >= 4.5f);
            }

            // las baldosas son el área 4; el pasto, el 0, cuesta más y se toca con un clic
            var enElCamino = camino.Posicion(40f);
            Assert.True(NavMesh.SamplePosition(enElCamino, out var hit, 0.5f, 1 << 4));
            Assert.Equal(1 << 4, hit.mask);
            float d = 0;
            while (rec.Paradas.Any(p => Plano(camino.Posicion(d), p.Centro) < p.Radio + 14f)) d += 5f;
            var pasto = camino.Posicion(d) + camino.Izquierda(d) * 8f;
            Assert.False(NavMesh.SamplePosition(pasto, out _, 0.5f, 1 << 4));
            Assert.True(NavMesh.SamplePosition(pasto, out hit, 0.5f, NavMesh.AllAreas));
            Assert.Equal(1 << 0, hit.mask);
            Assert.True(NavMesh.GetAreaCost(0) > NavMesh.GetAreaCost(4));
            Assert.True(Physics.Raycast(new Ray(pasto + Vector3.up * 10f, Vector3.down), out var toque, 20f));
            Assert.Equal("pasto", toque.collider.name);
        }

        [Fact]
        public void ElParqueSaleIgualCadaVez()
        {
            Exposicion.Arrancar();
            var primera = Mundo.ArbolesPos.ToList();
            Assert.NotEmpty(primera);
            Assert.All(primera, a => Assert.InRange(Arranque.Camino.DistanciaAlCamino(a.pos), 3.5f, 35f));

            Exposicion.Arrancar();                                      // un mundo nuevo empieza vacío
            Assert.Equal(primera, Mundo.ArbolesPos);
        }
    }
}
