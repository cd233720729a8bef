// Las reglas del camino: el largo de una vuelta, las distancias que dan la vuelta y el punto
// del camino más cercano a uno del mundo.
using UnityEngine;
using Xunit;

namespace Paseo.Pruebas
{
    public class CaminoTests
    {
        const float R = 20f;

        /// <summary>Un círculo de radio R con 16 nudos, contra el reloj desde (R, 0).</summary>
        static Camino Circulo()
        {
            Motor.Reiniciar();
            var nudos = new PuntoXZ[16];
            for (int i = 0; i < nudos.Length; i++)
            {
                float a = i * Mathf.PI * 2f / nudos.Length;
                nudos[i] = new PuntoXZ { x = R * Mathf.Cos(a), z = R * Mathf.Sin(a) };
            }
            var c = new GameObject("Camino").AddComponent<Camino>();
            c.Armar(nudos);
            return c;
        }

        [Fact]
        public void ElLargoDeUnaVueltaYLasDistanciasQueDanLaVuelta()
        {
            var c = Circulo();
            float vuelta = 2f * Mathf.PI * R;
            Assert.InRange(c.Largo, vuelta * 0.99f, vuelta * 1.01f);

            // Normalizar envuelve a [0, Largo): lo de antes del cero va al final.
            Assert.Equal(c.Largo - 3f, c.Normalizar(-3f), 3);
            Assert.Equal(30f, c.Normalizar(c.Largo + 30f), 3);
            // T pasa de distancia a fracción de la curva, también fuera de la vuelta.
            Assert.Equal(0f, c.T(c.Largo), 4);
            Assert.Equal(0.25f, c.T(c.Largo * 0.25f), 2);
            Assert.Equal(0.75f, c.T(-c.Largo * 0.25f), 2);
            // Un cuarto de vuelta contra el reloj está arriba, en (0, R), rumbo a -x.
            var cuarto = c.Posicion(c.Largo * 0.25f);
            Assert.InRange(cuarto.x, -0.3f, 0.3f);
            Assert.InRange(cuarto.z, R - 0.3f, R + 0.3f);
            Assert.True(Vector3.Distance(c.Posicion(5f), c.Posicion(5f + 2f * c.Largo)) < 0.01f);
            // Desde (R, 0) rumbo a +z, la izquierda es -x: hacia el centro.
            Assert.True(Vector3.Distance(new Vector3(0, 0, 1), c.Direccion(0f)) < 0.05f);
            Assert.True(Vector3.Distance(new Vector3(-1, 0, 0), c.Izquierda(0f)) < 0.05f);
        }

        [Fact]
        public void LaDistanciaMasCercanaEsLaDelPuntoDelCaminoAlLado()
        {
            var c = Circulo();
            // Fuera del círculo, a la altura de un cuarto de vuelta y más arriba: la altura no cuenta.
            var p = new Vector3(0f, 7f, R + 5f);
            Assert.Equal(c.Largo * 0.25f, c.DistanciaMasCercana(p), 0);
            Assert.Equal(5f, c.DistanciaAlCamino(p), 1);
            // Adentro, junto al punto de partida.
            Assert.Equal(0f, c.DistanciaMasCercana(new Vector3(R - 2f, 0f, 0f)), 1);
            Assert.Equal(2f, c.DistanciaAlCamino(new Vector3(R - 2f, 0f, 0f)), 1);
        }
    }
}
