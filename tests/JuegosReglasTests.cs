/*
 * Checks the edge rules of four square games through the Plaza helpers: when the puzzle snaps a
 * piece, what the memory game counts as a try, distance and hint rules in hide-and-seek, and how
 * the touch game cancels and answers. Each test starts with Plaza.Llegar, which restarts the whole
 * exhibition, so no game state carries over between tests. The tests run one at a time because
 * Exposicion turns off xUnit parallelization.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Paseo.Pruebas
{
    public class JuegosReglasTests
    {
        [Fact]
        public void ElRompecabezasEncajaSoloLaPiezaDerechaYCercaDeSuLugar()
        {
            var rec = Plaza.Llegar();
            var r = Plaza.Jugar<Rompecabezas>(rec, "Rompecabezas");
            Exposicion.Boton("24 piezas");
            Exposicion.Esperar(0.3f);
            var piezas = Plaza.Hijo(r, "piezas");
            // The test treats child k of "piezas" as the piece that belongs to slot k of
            // Plaza.Lugar.
            Transform a = piezas.Cast<Transform>().First(), b = piezas.Cast<Transform>().ElementAt(1);

            // Dada vuelta no encaja aunque esté en su lugar; un toque la gira media vuelta y encaja.
            Plaza.Arrastrar(Plaza.Sobre(r, a), Plaza.Lugar(r, 0, 24));
            Assert.Equal(24, r.Faltan);
            // A click on a, which already lies on its slot, turns it over and counts it, so Faltan
            // goes from 24 to 23.
            Plaza.Clic(Plaza.Sobre(r, a));
            Assert.Equal(23, r.Faltan);

            // Derecha, encaja a 0,03 de su lugar y no a 0,06; ya puesta, no se mueve más.
            var giro = b.localRotation;
            // Away from its slot, a click turns b by 179° to 180° without counting it. The
            // half-second wait lets the turn finish before the angle is measured.
            Plaza.Clic(Plaza.Sobre(r, b));
            Exposicion.Esperar(0.5f);
            Assert.InRange(Quaternion.Angle(giro, b.localRotation), 179f, 180f);
            Assert.Equal(23, r.Faltan);
            // dx moves the target along the puzzle's local x, so 0.06 local units off the slot
            // does not snap and 0.03 does (23 → 22).
            Plaza.Arrastrar(Plaza.Sobre(r, b), Plaza.Lugar(r, 1, 24, 0.06f));
            Assert.Equal(23, r.Faltan);
            Plaza.Arrastrar(Plaza.Sobre(r, b), Plaza.Lugar(r, 1, 24, 0.03f));
            Assert.Equal(22, r.Faltan);
            Exposicion.Esperar(0.5f);
            // Once placed, dragging b toward slot 5 must leave it within 0.002 of where it
            // snapped, and the count must not change.
            var puesta = b.position;
            Plaza.Arrastrar(Plaza.Sobre(r, b), Plaza.Lugar(r, 5, 24));
            Assert.True(Vector3.Distance(puesta, b.position) < 0.002f);
            Assert.Equal(22, r.Faltan);
        }

        [Fact]
        public void LaMemoriaNoCuentaToquesDeMasYUnaTerceraCartaTapaElParErrado()
        {
            var rec = Plaza.Llegar();
            var m = Plaza.Jugar<Memoria>(rec, "Memoria");
            Exposicion.Boton("3 pares");
            Exposicion.Esperar(0.3f);
            var cartas = Plaza.Hijo(m, "cartas");
            // Carta re-reads the child on every call, so it follows the card's current transform.
            Transform Carta(int i) => cartas.Cast<Transform>().ElementAt(i);

            // La misma carta dos veces, o un clic al lado de las cartas, no es un intento.
            Plaza.Clic(Carta(0).position);
            Plaza.Clic(Carta(0).position);
            // This point, in the memory game's local space, lies beside the cards; clicking it
            // must not count as a try.
            Plaza.Clic(m.transform.TransformPoint(new Vector3(0.9f, 0.8f, -0.55f)));
            Exposicion.Esperar(0.3f);
            Assert.True(Plaza.BocaArriba(Carta(0)));
            // Two clicks on card 0 and one off the cards leave card 0 face up and zero tries.
            Plaza.Ve("intentos 0");

            // Con dos distintas a la vista, una tercera las tapa enseguida y queda como primera.
            int otra = m.OtraDistinta(0);
            // With 3 pairs, leaving out card 0, otra and both their partners leaves only the two
            // cards of the third pair among indices 1 to 5; First takes the lower one.
            int tercera = Enumerable.Range(1, 5).First(i => i != otra && i != m.ParDe(0) && i != m.ParDe(otra));
            Plaza.Clic(Carta(otra).position);
            Plaza.Clic(Carta(tercera).position);
            Exposicion.Esperar(0.5f);
            Assert.False(Plaza.BocaArriba(Carta(0)) || Plaza.BocaArriba(Carta(otra)));
            Assert.True(Plaza.BocaArriba(Carta(tercera)));
            // Clicking the partner of the card that stayed up makes the first pair at once, with
            // no wait.
            Plaza.Clic(Carta(m.ParDe(tercera)).position);
            Assert.Equal(1, m.Pares);

            // Un par hecho no se vuelve a tocar.
            Plaza.Clic(Carta(tercera).position);
            Exposicion.Esperar(2f);
            Assert.True(Plaza.BocaArriba(Carta(tercera)));
            // Two tries are counted: the mismatched 0/otra and the matching pair. The click on an
            // already matched card adds none.
            Plaza.Ve("Pares 1 de 3 · intentos 2");
        }

        [Fact]
        public void LasEscondidasTerminanConEscNoSeHallanDeLejosYLaPistaDiceDonde()
        {
            var rec = Plaza.Llegar();
            var es = Plaza.Jugar<Escondidas>(rec, "Escondidas");
            // Two seconds in, the hiders are still counting; Escape at that point must end the
            // game and bring the square back.
            Exposicion.Esperar(2f);
            Exposicion.Tecla(Key.Escape);   // contando, Esc termina y vuelven todos
            Assert.Null(Juegos.Instancia.Activo);
            Assert.True(Juegos.Instancia.EnPlaza);
            Exposicion.Esperar(4f);
            // After four seconds, each hider must be back within 1 cm of its Casa.
            Assert.All(es.GetComponentsInChildren<Escondido>(true), e => Assert.True(Vector3.Distance(e.transform.position, e.Casa) < 0.01f));

            // Entering again reuses the same Escondidas object held in es.
            Plaza.Jugar<Escondidas>(rec, "Escondidas");
            var stickers = es.GetComponentsInChildren<Escondido>(true);
            Assert.Equal(4, stickers.Length);
            // Counting may take up to 12 s before the search starts; the extra 2.5 s lets the
            // hiders settle.
            Assert.True(Exposicion.Hasta(() => es.Buscando, 12f));
            Exposicion.Esperar(2.5f);

            // De lejos, un clic no alcanza (parado a 30 m, donde ningún árbol lo tapa).
            var lejano = stickers[0];
            // The test tries 24 headings in 15° steps, standing 30 m from the sticker and facing
            // its focus. It stops at the first heading where a ray from the camera through the
            // sticker's screen point hits that sticker within 250 m.
            for (int a = 0; a < 360; a += 15)
            {
                rec.Caminar(lejano.Lugar + Quaternion.Euler(0f, a, 0f) * Vector3.forward * 30f, lejano.Pieza.Foco.position);
                Exposicion.Cuadro();
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Plaza.EnPantalla(lejano.Pieza.Foco.position)), out var hit, 250f)
                    && hit.collider.GetComponentInParent<Escondido>() == lejano) break;
            }
            Plaza.Clic(lejano.Pieza.Foco.position);
            Plaza.Ve("Está muy lejos");
            Assert.Equal(0, es.Hallados);

            // A 5 m de uno: la pista quema, y dice de qué lado queda.
            var cerca = stickers.OrderBy(e => Vector3.Distance(e.Lugar, es.transform.position)).First();
            var hacia = cerca.Lugar - es.transform.position; hacia.y = 0f;
            var parado = cerca.Lugar - hacia.normalized * 5f;
            rec.Caminar(parado, parado - hacia);
            Exposicion.Cuadro();
            Exposicion.Tecla(Key.P);
            Plaza.Ve("¡Te quemás!");
            Plaza.Ve("Hay uno atrás tuyo");
            // Euler(0, -90, 0) turns hacia a quarter turn to the left about y, so the hider ends
            // up on the walker's right.
            rec.Caminar(parado, parado + Quaternion.Euler(0f, -90f, 0f) * hacia);
            Exposicion.Cuadro();
            Exposicion.Boton("Pista");
            Exposicion.Cuadro();
            Plaza.Ve("Hay uno a tu derecha");

            // Dejar la caminata libre termina la búsqueda.
            Exposicion.Tecla(Key.M);
            Assert.Null(Juegos.Instancia.Activo);
            Assert.All(stickers, e => Assert.True(e.Hallado));
        }

        [Fact]
        public void ElToqueSeCancelaAlSalirYSeDevuelveAQuienLoDio()
        {
            var rec = Plaza.Llegar();
            var toque = Plaza.Jugar<Toque>(rec, "Un toque");
            // Space sends a touch and sets Esperando. Escape leaves the game and clears it, and
            // after 5 s no reply has arrived.
            Exposicion.Tecla(Key.Space);
            Assert.True(toque.Esperando);
            Exposicion.Tecla(Key.Escape);
            Assert.False(toque.Esperando);
            Exposicion.Esperar(5f);
            Assert.Equal(0, toque.Recibidos);

            Plaza.Jugar<Toque>(rec, "Un toque");
            Plaza.Ve("Dar un toque");
            Exposicion.Tecla(Key.Enter);
            Assert.True(Exposicion.Hasta(() => toque.Recibidos == 1, 5f));
            // For a text such as "«X» te devolvió el toque   · …", splitting at '»' and adding it
            // back leaves "«X»", the name the reply must go back to.
            string quien = Plaza.Texto(" te devolvió el toque   ·").Split('»')[0] + "»";
            Exposicion.Boton("Devolver el toque");
            Plaza.Ve("Le diste un toque a " + quien);
        }
    }
}
