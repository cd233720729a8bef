// Las paradas según su tipo y el umbral, como las recorre
// quien visita: la barra de salas, los botones y los clics.
using System.Collections.Generic;
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using Xunit;
using static Paseo.Pruebas.Exposicion;

namespace Paseo.Pruebas
{
    /// <summary>
    /// Drives each stop of the exhibition the way a visitor does: start it, wait out the intro,
    /// open the rooms bar with "Saltos" and press the room's button, then press panel buttons, wait
    /// and click. EnLaSala and Pulsar wrap that path, and the other helpers measure renderers,
    /// distances and plane angles. Waits go through Hasta, with a seconds limit, because movements
    /// and panels take time. A test that must record state before the jump starts the exhibition
    /// itself and passes it to EnLaSala. The lights test builds a bare world with Motor.Reiniciar
    /// instead of the exhibition.
    /// </summary>
    public class ParadasTests
    {
        /// Arranca, deja pasar la intro y salta a la sala por la barra de salas (en Saltos).
        static Recorrido EnLaSala(string boton, Recorrido rec = null)
        {
            // Callers that record state before the jump, as the forest test does, pass their own
            // started exhibition; otherwise a fresh one is started here.
            rec ??= Arrancar();
            Assert.True(Hasta(() => !rec.EnIntro, 30), "la intro no terminó");
            // Each press starts a jump, and waiting for Saltando to clear keeps the room button
            // from being pressed mid-jump.
            Pulsar("Saltos");
            Assert.True(Hasta(() => !rec.Saltando, 5));
            Pulsar(boton);
            Assert.True(Hasta(() => !rec.Saltando, 5));
            return rec;
        }

        /// Aprieta el botón cuando se ve (los paneles aparecen de a poco).
        static void Pulsar(string texto)
        {
            // Panels fade in, so pressing before the text shows could miss the button; the message
            // names the missing text.
            Assert.True(Hasta(() => Muestra(texto), 2), "no se ve «" + texto + "»");
            Boton(texto);
        }

        /// <summary>
        /// Searches inactive children too, and First throws when no child has that name.
        /// </summary>
        static T Hijo<T>(Component c, string nombre) where T : Component =>
            c.GetComponentsInChildren<T>(true).First(x => x.name == nombre);
        /// <summary>
        /// Hidden parts, whether disabled renderers or inactive objects, count as not visible.
        /// </summary>
        static bool Visible(Component c) => c.GetComponentsInChildren<Renderer>(true).Any(r => r.enabled && r.gameObject.activeInHierarchy);
        static Vector3 Plana(Vector3 v) => new Vector3(v.x, 0, v.z);
        static float Plano(Vector3 a, Vector3 b) => Plana(a - b).magnitude;
        /// <summary>
        /// The tests treat a distance under 0.01 as the camera having reached a view.
        /// </summary>
        static float Cerca(Recorrido rec, Vector3 p) => Vector3.Distance(rec.Camara.transform.position, p);
        /// Grados entre el frente de algo (su -Z) y el punto, en el plano.
        static float HaciaDonde(Transform t, Vector3 punto) => Vector3.Angle(-t.forward, Plana(punto - t.position));

        [Fact]
        public void LosEstandartesSeDanVueltaParaLeerElDorso()
        {
            var rec = ArrancarEnLaPrimeraSala();
            var e1 = rec.Pieza;
            var tex = Arranque.TexturasObras["e1"];
            // The cloth's two shared materials hold the front and back banner textures, in that
            // order.
            Assert.Equal(new Texture[] { tex.estandarte, tex.estandarteDorso },      // la tela, de los dos lados
                Hijo<Renderer>(e1.Raiz, "tela").sharedMaterials.Select(m => m.mainTexture));
            Pulsar("Dar vuelta");
            Assert.True(e1.DadaVuelta);
            // Moving to the next piece un-flips the previous one at once, but its root turns back
            // over time, hence the one-second wait.
            Pulsar("Obra ›");                                   // la otra; la primera se endereza
            Assert.Equal("e2", rec.Pieza.Datos.id);
            Assert.False(e1.DadaVuelta);
            Esperar(1);
            // DeltaAngle maps a y such as 359.6 to -0.4, so the check holds on both sides of zero.
            Assert.Equal(0f, Mathf.DeltaAngle(0, e1.Raiz.localEulerAngles.y), 1);
        }

        [Fact]
        public void ElPedestalGiraHastaDejarDeFrenteLaPiezaQueSeMira()
        {
            var rec = EnLaSala("2 Pedestal");
            var cuerpo = rec.Pieza;
            Assert.Equal(("pedestal", 0), (cuerpo.Parada.Datos.tipo, cuerpo.Indice));
            // Only the facing rotation is used; the position output is discarded.
            cuerpo.Parada.PoseDeInspeccion(cuerpo, out _, out var deFrente);
            Assert.True(Hasta(() => Quaternion.Angle(cuerpo.transform.rotation, deFrente) < 1f, 4f));
            // Checking again after a second shows the body stays facing and does not overshoot.
            Esperar(1);
            Assert.True(Quaternion.Angle(cuerpo.transform.rotation, deFrente) < 1f);

            Pulsar("Obra ›");                                   // un monumento: el pedestal gira solo
            Assert.Equal("monumento", rec.Pieza.Datos.lugar);
            // Over one second a monument's yaw changes by 12 to 16 degrees, and DeltaAngle keeps
            // the difference right across the 360 wrap.
            float antes = cuerpo.transform.eulerAngles.y;
            Esperar(1);
            Assert.InRange(Mathf.DeltaAngle(antes, cuerpo.transform.eulerAngles.y), 12f, 16f);
        }

        [Fact]
        public void UnCuadroConFondoVaEnSuMarcoYLosOtrosSonLienzos()
        {
            var rec = EnLaSala("3 Cuadros");
            var parada = rec.Pieza.Parada;
            // Exactly one frame with a hole exists, and its cloth carries c1's background texture.
            var marcos = parada.GetComponentsInChildren<Transform>(true).Where(t => t.name == "cuadro-con-hueco").ToList();
            Assert.Single(marcos);
            Assert.Same(Arranque.TexturasObras["c1"].fondo, Hijo<Renderer>(marcos[0], "tela").sharedMaterial.mainTexture);
            var (c1, c2) = (parada.Piezas[0], parada.Piezas[1]);
            // la del fondo se para al lado de su marco; la otra es el lienzo con su bastidor
            Assert.Equal(("c1", "c2"), (c1.Datos.id, c2.Datos.id));
            Assert.DoesNotContain(c1.GetComponentsInChildren<Transform>(true), t => t.name == "lienzo");
            // Distance is measured in the ground plane, ignoring height.
            Assert.True(Plano(c1.transform.position, marcos[0].position) > 0.75f);
            Assert.NotNull(Hijo<Transform>(c2, "bastidor"));
        }

        [Fact]
        public void EnElBosqueLasPiezasMiranAlVisitanteYElDragonEchaFuego()
        {
            var rec = Arrancar();
            var parada = rec.Paradas.Single(p => p.Datos.tipo == "bosque");
            // Rotations taken before the jump, from far away, are the baseline each turn is
            // measured against.
            var quietas = parada.Piezas.ToDictionary(p => p, p => p.transform.rotation);   // de lejos no giran
            EnLaSala("4 Bosque", rec);
            var mirada = rec.Pieza;
            // Submesh 3 is the edge, so a non-empty one means the cut-out sheet has thickness.
            Assert.NotEmpty(Hijo<MeshFilter>(mirada, "lamina").sharedMesh.GetTriangles(3));   // b1, troquelada: tiene canto
            Esperar(4);
            var cam = rec.Camara.transform.position;
            foreach (var p in parada.Piezas)
            {
                float giro = Quaternion.Angle(quietas[p], p.transform.rotation);
                // The third argument is decimal places: the watched piece keeps its rotation to
                // two decimals.
                if (p == mirada) { Assert.Equal(0f, giro, 2); continue; }   // la que se contempla, quieta
                // las otras giran hacia la cámara todo lo que su límite (55°) deja
                float antes = Vector3.Angle(quietas[p] * Vector3.back, Plana(cam - p.transform.position));
                Assert.Equal(Mathf.Min(antes, 55f), giro, 0);
                // A piece already facing the camera cannot get closer, so under one degree it
                // passes anyway.
                Assert.True(HaciaDonde(p.transform, cam) < antes || antes < 1f);
            }

            // ojos en los troncos, vueltos hacia el visitante
            var ojos = parada.GetComponentsInChildren<Transform>(true).Where(t => t.name == "ojos").ToList();
            Assert.NotEmpty(ojos);
            foreach (var o in ojos)
            {
                // The eyes belong to the tree nearest in the plane, and sit 0.2 * alto + 0.02 from
                // it: for alto 5, 1.02 m.
                var (tronco, alto) = Mundo.ArbolesPos.OrderBy(a => Plano(a.pos, o.position)).First();
                Assert.Equal(0.2f * alto + 0.02f, Plano(tronco, o.position), 2);
                // Eye height stays within 20 % of the tree's alto.
                Assert.InRange(o.position.y, 0.8f * alto, 1.2f * alto);
                Assert.True(HaciaDonde(o, cam) < 1f);
            }

            // el dragón: al mirarlo da una vuelta entera y echa fuego
            while (rec.Pieza.Datos.efecto != "fuego") Pulsar("Obra ›");
            // The dragon is the piece whose efecto is "fuego", reached by pressing "Obra ›" until
            // it is the current one.
            var dragon = rec.Pieza.GetComponent<Dragon>();
            Assert.True(Hasta(() => dragon.Lanzando, 4));
            Esperar(0.5f);
            // Half a second into the throw the root has turned more than 90 degrees, part of the
            // full turn.
            Assert.True(Mathf.Abs(Mathf.DeltaAngle(0, rec.Pieza.Raiz.localEulerAngles.y)) > 90f);
            // Veces counts throws, and the UI must report fire within 0.2 s of the first.
            Assert.True(Hasta(() => dragon.Veces == 1, 2));
            Assert.True(Hasta(() => rec.Ui.HayFuego, 0.2f));
            Assert.True(Hasta(() => !dragon.Lanzando, 1));
            // Once the throw ends the root is back at 0 degrees to one decimal, completing the
            // turn.
            Assert.Equal(0f, Mathf.DeltaAngle(0, rec.Pieza.Raiz.localEulerAngles.y), 1);
        }

        [Fact]
        public void ElPlatoTraeAlFrenteLaPiezaQueSeMiraYElAtrilMuestraSuCartela()
        {
            var rec = EnLaSala("5 Plato");
            var parada = rec.Pieza.Parada;
            // One shared lectern label serves every piece on the plate, so its texture must follow
            // the watched piece.
            var cartela = Hijo<Renderer>(Hijo<Transform>(parada, "atril-compartido"), "cartela");
            for (int i = 0; i < 2; i++)
            {
                // The first pass checks the piece shown on arrival, the second the next one.
                if (i > 0) Pulsar("Obra ›");
                var p = rec.Pieza;
                parada.PoseDeInspeccion(p, out var pose, out _);
                // Arrival means within 5 cm of the inspection pose in the plane.
                Assert.True(Hasta(() => Plano(p.transform.position, pose) < 0.05f, 5), p.Datos.id + " no llegó al frente");
                // The extra 0.3 s lets the label swap after the piece arrives.
                Esperar(0.3f);
                Assert.Same(Arranque.TexturasObras[p.Datos.id].cartela, cartela.sharedMaterial.mainTexture);
                Assert.True(Muestra(p.Datos.titulo));
            }
        }

        [Fact]
        public void ElCelularNuevoTiraLosStickersYLaCopiaDevuelveLaMayoria()
        {
            var rec = EnLaSala("6 Tendedero");
            var parada = rec.Pieza.Parada;
            var tendal = parada.Tendal;
            var mirada = rec.Pieza;
            // The watched piece's home position, checked for exact return at the end.
            var casa = mirada.transform.position;
            Pulsar("Cambiar de celular");
            Assert.True(tendal.Ocupado);
            // A second press while migrating must not start another: the counts below show one
            // migration.
            Pulsar("Migrando");                                  // mientras migra no hace nada
            // la cámara pasa a ver el celular
            var vista = Motor.Todos<CinemachineCamera>().Single(c => c.name == "Cam tendal").transform.position;
            Assert.True(Hasta(() => Cerca(rec, vista) < 0.01f, 3));
            Assert.True(Hasta(() => !tendal.Ocupado, 8));
            // One migration drops all five stickers and leaves none hung.
            Assert.Equal((1, 5, 0), (tendal.Migraciones, tendal.Caidos, tendal.Colgados));
            // Dropped pieces lie on the ground, between 0 and 0.2 m high.
            Assert.All(parada.Piezas, p => Assert.InRange(p.transform.position.y, 0f, 0.2f));
            Assert.True(Hasta(() => Muestra("0 stickers"), 1));

            Pulsar("Restaurar copia");
            Assert.True(Hasta(() => tendal.Colgados == 3, 1.3f));   // 60 % de 5, hacia arriba
            // The stickers not restored stay on the ground.
            Assert.Equal(2, tendal.Caidos);
            Assert.True(Muestra("Cambiar de celular"));
            // y la cámara vuelve a la obra, que se cuelga para mirarla
            Assert.True(Hasta(() => Cerca(rec, vista) > 1f, 4));
            Assert.Same(mirada, rec.Pieza);
            // Exact equality: rehanging returns the piece to the same spot.
            Assert.Equal(casa, mirada.transform.position);
        }

        [Fact]
        public void UnStickerQueSeCaeSoloDelTendalSeLevantaConUnToque()
        {
            var rec = EnLaSala("6 Tendedero");                            // sin foto del fotomatón
            var parada = rec.Pieza.Parada;
            // con una foto abierta, cada tanto se suelta otra
            Assert.True(Hasta(() => parada.Tendal.Caidos == 1, 90), "no se cayó ninguno");
            Assert.True(Muestra("Se cayó un sticker"));
            // The Caido component marks the dropped piece, and Single asserts only one has it.
            var caido = parada.Piezas.Single(p => p.GetComponent<Caido>() != null);
            // The piece being watched is never the one that falls.
            Assert.NotSame(rec.Pieza, caido);
            Esperar(0.5f);

            // a pie, mirarlo y tocarlo lo cuelga de nuevo
            Pulsar("Caminata libre");
            Assert.Equal(Modo.Libre, rec.Modo);
            var lamina = caido.GetComponentsInChildren<Renderer>(true).First(r => r.name == "lamina");
            // Places the walker at its current position, aimed at the sheet's centre, and a frame
            // passes before projecting to screen.
            rec.ColocarCaminanteEn(rec.PosicionCaminante, lamina.bounds.center);
            Cuadro();
            var enPantalla = rec.Camara.WorldToScreenPoint(lamina.bounds.center);
            // Screen coordinates are rounded to whole pixels for the click command.
            Orden($"clic {enPantalla.x:0} {enPantalla.y:0}");
            Cuadro();
            // The click removes the Caido marker, the piece rehangs with the rest, and ends above
            // 1.5 m.
            Assert.Null(caido.GetComponent<Caido>());
            Assert.True(Hasta(() => parada.Tendal.Colgados == parada.Piezas.Count, 2));
            Assert.True(caido.transform.position.y > 1.5f);
        }

        [Fact]
        public void LasSalasQueVienenSeMiranCerradasDesdeSuVistaConSuPanel()
        {
            var rec = EnLaSala("8 Montaje");
            var montaje = rec.Paradas[rec.ParadaActual];
            // The montaje stop is number 8 and has no pieces, so there is no current piece.
            Assert.Equal(("montaje", 8, 0), (montaje.Datos.tipo, montaje.Datos.numero, montaje.Piezas.Count));
            Assert.True(Registrado("[Paseo] voz: sala-8"));                // su voz, la de su lugar en la visita
            Assert.Null(rec.Pieza);
            // The camera settles on the room's own view within two seconds.
            Assert.True(Hasta(() => Cerca(rec, montaje.Sala.Vista.transform.position) < 0.01f, 2));
            Assert.True(Muestra("Sala en montaje") && Muestra("fragmentos") && Muestra("Se está armando."));
            // adentro flotan los fragmentos de las salas que vienen
            var fragmento = Hijo<Transform>(montaje, "fragmento");
            var antes = fragmento.position;
            Esperar(0.5f);
            // Any position change in half a second shows the fragment floats.
            Assert.NotEqual(antes, fragmento.position);
            Assert.False(Muestra("Seguir la visita"));          // en Saltos no se sigue

            Pulsar("Visita guiada");                                       // la visita sigue a la próxima sala
            // Viajando is set as soon as the button is pressed, before any frame passes.
            Assert.True(rec.Viajando);
            Assert.True(Hasta(() => !rec.Viajando, 30));
            var remodelacion = rec.Paradas[rec.ParadaActual];
            // The guided visit goes from stop 8 to stop 9, the remodelacion room.
            Assert.Equal(("remodelacion", 9), (remodelacion.Datos.tipo, remodelacion.Datos.numero));
            Assert.True(Registrado("[Paseo] voz: sala-9"));
            Assert.True(Hasta(() => Cerca(rec, remodelacion.Sala.Vista.transform.position) < 0.01f, 2));
            Assert.True(Muestra("Sala en remodelación") && Muestra("depósito"));
            Pulsar("Seguir la visita");
            Assert.True(rec.Viajando);
            // la obra que asoma de la arena no es una pieza de la sala
            var asoma = remodelacion.GetComponentInChildren<Pieza>();
            Assert.Equal("d1", asoma.Datos.id);
            // The d1 piece has no Parada, which keeps it out of the room's pieces.
            Assert.Null(asoma.Parada);
            // Local height between -1.21 and -0.69 keeps it sunk in the sand.
            Assert.InRange(asoma.transform.localPosition.y, -1.21f, -0.69f);
        }

        [Fact]
        public void AlejarseDeLaPuertaSinCruzarlaTambienHaceBrotarElMuseo()
        {
            var rec = EnLaSala("5 Plato");
            // Jumping away from the door without crossing it still sets Umbral.Cruzado.
            Assert.True(Hasta(() => Umbral.Cruzado, 1));
            Esperar(2);
            // A one-element expected array checks the appearance is logged once, with the
            // far-from-door reason.
            Assert.Equal(new[] { "Log: [Paseo] el museo aparece (lejos de la puerta)" },
                Registro.Where(l => l.Contains("el museo aparece")));
            // The stop at index 4 has at least one renderer shown.
            Assert.True(Visible(rec.Paradas[4]));
        }

        [Fact]
        public void LosFoquitosApaganUnoDeCadaTresEnRonda()
        {
            Motor.Reiniciar();
            // Two lit colours, m[0] and m[1], and the off material m[2].
            var m = Enumerable.Range(0, 3).Select(_ => new Material(Shader.Find("Paseo/Opaco"))).ToArray();
            var luces = Enumerable.Range(0, 9).Select(_ => GameObject.CreatePrimitive(PrimitiveType.Sphere).GetComponent<Renderer>()).ToList();
            new GameObject("arco").AddComponent<Foquitos>().Armar(luces, m[0], m[1], m[2]);
            var primeras = new HashSet<int>();
            for (int paso = 0; paso < 3; paso++)
            {
                // Each step of 1/7 s advances the round once.
                Motor.Paso(1f / 7f);
                var apagadas = Enumerable.Range(0, 9).Where(i => luces[i].sharedMaterial == m[2]).ToList();
                // Off positions relative to the first are 0, 3 and 6: off at 1, 4, 7 gives 0, 3,
                // 6.
                Assert.Equal(new[] { 0, 3, 6 }, apagadas.Select(i => i - apagadas[0]));
                primeras.Add(apagadas[0]);
                // las prendidas alternan los dos colores y cada una conserva el suyo
                Assert.All(Enumerable.Range(0, 9).Except(apagadas), i => Assert.Same(m[i % 2], luces[i].sharedMaterial));
            }
            // Three different first-off positions over three steps show the pattern moves each
            // step.
            Assert.Equal(3, primeras.Count);                                // la ronda corre
        }
    }
}
