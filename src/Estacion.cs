/*
 * A clickable station that enters its assigned game through the shared Juegos instance.
 */
using UnityEngine;

namespace Paseo
{
    /// Una estación en el sendero: al tocarla se entra a su juego.
    public class Estacion : MonoBehaviour, IClicable
    {
        public Juego Juego;
        public void Clic() => Juegos.Instancia.Entrar(Juego);
    }
}
