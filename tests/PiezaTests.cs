// Reglas de la pieza expuesta y de las mallas, materiales y formas con que se arma,
// sin la exposición entera: un mundo vacío con los cuatro materiales base.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Paseo.Pruebas
{
    public class PiezaTests
    {
        static Materiales mat;

        /// Un mundo vacío y los materiales base, como los da el Player.
        static Materiales Vacio()
        {
            Motor.Reiniciar();
            Material B(string s) => new Material(Shader.Find(s));
            return mat = new Materiales(B("Paseo/Lamina"), B("Paseo/Opaco"), B("Paseo/Tela"), B("Paseo/Halo"));
        }

        static PiezaDatos Datos(params float[] caja) => new PiezaDatos { id = "x", titulo = "X", caja = caja };

        static TexturasPieza Blancas() => new TexturasPieza
        {
            impresion = Texture2D.whiteTexture, silueta = Texture2D.whiteTexture,
            dorso = Texture2D.whiteTexture, cartela = Texture2D.whiteTexture,
        };

        static Pieza Nueva(Estilo estilo = Estilo.Lamina, bool cuelga = false, float alto = 1f, params float[] caja)
            => Pieza.Crear(Datos(caja.Length == 4 ? caja : new[] { 0.1f, 0f, 0.9f, 1f }), Blancas(), estilo, alto, 0.04f, cuelga, null, mat);

        static void Esperar(float s) { for (float t = 0; t < s; t += 1f / 60f) Motor.Paso(1f / 60f); }

        static Pieza Tocada(Vector3 desde)
        {
            Physics.SyncTransforms();
            return Physics.Raycast(new Ray(desde, Vector3.forward), out var hit, 20f)
                ? hit.collider.GetComponentInParent<Pieza>() : null;
        }

        [Fact]
        public void DarVueltaGiraLaRaizDeAPocoYNoMueveLaPieza()
        {
            Vacio();
            var p = Nueva();
            var pose = p.transform.rotation;
            p.DarVuelta();
            Motor.Paso(1f / 60f);
            Assert.InRange(p.Raiz.localEulerAngles.y, 0.01f, 20f);     // va girando, no salta
            Esperar(1f);
            Assert.Equal(pose, p.transform.rotation);                   // lo de afuera es de quien la pone
        }

        [Fact]
        public void EsconderLaDejaFueraDeLosClicsYAparecerLaDevuelve()
        {
            Vacio();
            var p = Nueva();
            p.transform.position = new Vector3(0, 0, 3);
            var frente = new Vector3(0, 0.5f, 0);
            Assert.Same(p, Tocada(frente));                              // el clic en la lámina da con su pieza

            // los broches que se agregan después entran con ActualizarPartes
            var broche = Formas.Cubo(p.Raiz, new Vector3(0.3f, 0.5f, -0.05f), Vector3.one * 0.05f, mat.Color(Color.red));
            p.ActualizarPartes();
            p.Resaltar(true);
            var halo = p.GetComponentsInChildren<Renderer>(true).First(r => r.name == "halo");
            Assert.True(halo.enabled);

            p.Esconder();
            Assert.Null(Tocada(frente));
            Assert.False(broche.GetComponent<Renderer>().enabled);
            Assert.False(broche.GetComponent<Collider>().enabled);
            Assert.DoesNotContain(p.GetComponentsInChildren<Renderer>(true), r => r.enabled);
            p.Resaltar(false); p.Resaltar(true);                        // escondida no se resalta
            Assert.False(halo.enabled);

            p.Aparecer(1f);
            Esperar(1.1f);
            Assert.Same(p, Tocada(frente));
            Assert.True(broche.GetComponent<Renderer>().enabled && broche.GetComponent<Collider>().enabled);
            Assert.True(halo.enabled);
        }

        [Fact]
        public void LaHojaAnimadaPasaSusCuadrosEnOrdenYConSuDuracion()
        {
            Vacio();
            var d = Datos(0f, 0f, 1f, 1f);
            (d.animado, d.columnas, d.filas, d.cuadros, d.duraciones) = (true, 2, 2, 3, new[] { 200, 400, 200 });
            var p = Pieza.Crear(d, Blancas(), Estilo.Lamina, 1f, 0.02f, false, null, mat);
            var dibujo = p.GetComponentsInChildren<MeshFilter>(true).First(f => f.name == "dibujo").sharedMesh;
            // la esquina de arriba a la izquierda de cada cuadro: de izquierda a derecha, de arriba abajo
            Vector2 Esquina() => dibujo.uv[1];
            var vistos = new System.Collections.Generic.List<Vector2>();
            foreach (float espera in new[] { 0.1f, 0.2f, 0.2f, 0.2f, 0.2f })     // a 0.1, 0.3, 0.5, 0.7 y 0.9 s
            {
                Esperar(espera);
                vistos.Add(Esquina());
            }
            Assert.Equal(new[] { new Vector2(0, 1), new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, 0.5f), new Vector2(0, 1) }, vistos);
        }

        [Fact]
        public void LaLaminaLosMaterialesYElCilindroTienenSusMedidas()
        {
            Vacio();
            // Malla.Lamina: frente, dibujo, dorso y canto
            var malla = Malla.Lamina(Datos(0.2f, 0f, 0.8f, 0.5f), 1f, 0.02f, out float ancho);
            Assert.Equal(4, malla.subMeshCount);
            Assert.Equal(1.2f, ancho, 3);
            var colgada = Nueva(Estilo.Lamina, true, 2f);
            Assert.Equal(0f, colgada.GetComponentInChildren<Collider>().bounds.max.y, 2);   // cuelga de su borde de arriba

            // Materiales.Color: el mismo color y brillo, el mismo material
            var rojo = mat.Color(Color.red, 0.3f);
            Assert.Same(rojo, mat.Color(Color.red, 0.3f));
            Assert.NotSame(rojo, mat.Color(Color.red, 0.5f));
            Assert.NotSame(rojo, mat.ColorLamina(Color.red, 0.3f));
            Assert.Equal(Color.red, rojo.color);

            // Formas.Cilindro: radio y alto en metros, apoyado en el punto dado
            var c = Formas.Cilindro(null, new Vector3(1, 0, 0), 0.5f, 3f, rojo);
            Assert.Equal(new Vector3(1f, 1.5f, 1f), c.transform.localScale);
            Assert.Equal(new Vector3(1f, 1.5f, 0f), c.transform.position);
        }
    }
}
