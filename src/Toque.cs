/*
 * Builds a lavender room with a desk, a white box with a screen, and a phone, then runs a
 * send-and-receive loop. DarToque picks a target and sets a reply time. Actualizar calls Recibir
 * when that time arrives, or after Despabilar idle seconds if nothing is pending. Recibir swaps
 * the screen, remembers the sender for the next touch, and stamps temblor, which Update reads to
 * shake the phone and camera and then stop the gamepad rumble. Armar must run first, because it
 * creates pantalla, celular, Camara and camBase, which every later method uses.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Paseo
{
    // "Un toque de nostalgia": un escritorio de tonos lavanda, una caja blanca
    // con su pantalla y un teléfono. Tocás el botón y "le das un toque" a alguna
    // obra del museo; a los pocos segundos ella te devuelve el toque, la pantalla
    // cambia, el teléfono vibra y aparece la obra.
    public class Toque : Juego
    {
        /// <summary>
        /// Room depth; it sets the floor, side-wall and ceiling lengths, the back wall's position
        /// at half of it, and Alcance.
        /// </summary>
        const float Fondo = 2.6f;

        // Las tres planchas de la pantalla, en plaza/juegos/toque/.
        public static readonly string[] Pantallas = { "inicio", "enviado", "recibido" };

        // Espera mínima antes de que la obra responda cuando el recorrido lo pide.
        const float EsperaMin = 1.5f;

        // Tras este tiempo sin que pase nada, alguna obra te da un toque sola.
        const float Despabilar = 14f;

        Renderer pantalla;
        Material[] pantallas;
        Transform celular;
        Vector3 celularBase;
        Vector3 camBase;

        /// <summary>
        /// Starting at -10 makes Time.time - temblor at least 10 from the first frame, above 1.2,
        /// so Update does no shake and Temblando is false until Vibrar runs.
        /// </summary>
        float temblor = -10f;     // el teléfono tiembla al recibir un toque
        string estado = "Dale un toque a alguien del museo";
        /// <summary>
        /// Non-null means a reply is pending; DarToque refuses new touches until Recibir clears it.
        /// </summary>
        string esperando;         // id de la obra a la que le diste un toque
        /// <summary>
        /// Read once by the next DarToque and then cleared.
        /// </summary>
        string ultimo;            // la última que te dio un toque
        float responde;           // Time.time en el que ella te devuelve el toque
        float ocioso;             // desde cuándo no pasa nada
        bool rumbleActivo;

        int dados;                // toques que diste
        int recibidos;            // toques que recibiste

        public override string Nombre { get { return "Un toque de nostalgia"; } }
        public override string Linea { get { return "dar un toque y que te den un toque"; } }
        public override string Ayuda { get { return "Espacio o el botón: dar un toque · Esc: volver al parque"; } }
        protected override float FrenteZ { get { return 2.2f; } }
        public override float Alcance { get { return Fondo; } }
        public int Recibidos { get { return recibidos; } }
        public bool Esperando { get { return esperando != null; } }
        /// <summary>
        /// True for 1 s after Vibrar, slightly longer than the 0.95 s shake in Update.
        /// </summary>
        public bool Temblando { get { return Time.time - temblor < 1f; } }

        public override void Armar()
        {
            var fondoC = Archivos.ColorHex(plaza.Datos.plaza.color, Color.white);
            var lavanda = mat.Color(Color.Lerp(new Color(0.62f, 0.6f, 0.78f), Color.white, 0.25f), 0.15f);
            var madera = mat.Color(new Color(0.42f, 0.32f, 0.26f), 0.25f);
            var techo = mat.Color(Color.Lerp(fondoC, Formas.Tinta, 0.55f), 0.2f);

            // El recinto: piso, paredes lavanda y techo.
            Formas.Cubo(transform, new Vector3(0f, 0.04f, 0f), new Vector3(3.2f, 0.08f, Fondo), madera);
            // The back wall sits at z = Fondo / 2 = 1.3, and the side walls at x = ±1.6 match the
            // 3.2-wide floor.
            Formas.Cubo(transform, new Vector3(0f, 1.25f, Fondo / 2f), new Vector3(3.2f, 2.5f, 0.1f), lavanda);
            Formas.Cubo(transform, new Vector3(-1.6f, 1.25f, 0f), new Vector3(0.1f, 2.5f, Fondo), lavanda);
            Formas.Cubo(transform, new Vector3(1.6f, 1.25f, 0f), new Vector3(0.1f, 2.5f, Fondo), lavanda);
            // The ceiling is 0.3 wider and deeper than the room so it covers the tops of the
            // walls.
            Formas.Cubo(transform, new Vector3(0f, 2.56f, 0f), new Vector3(3.5f, 0.12f, Fondo + 0.3f), techo);

            // El escritorio, más cerca de la cámara: tablero, patas, la caja blanca y el teléfono.
            var escrit = new GameObject("escritorio").transform;
            escrit.SetParent(transform, false);
            escrit.localPosition = new Vector3(0f, 0f, 0.8f);

            var maderaEscritorio = mat.Color(new Color(0.55f, 0.4f, 0.26f), 0.25f);
            Formas.Cubo(escrit, new Vector3(0f, 0.74f, 0f), new Vector3(1.6f, 0.05f, 0.7f), maderaEscritorio);
            foreach (float x in new[] { -0.72f, 0.72f })
                Formas.Cubo(escrit, new Vector3(x, 0.36f, 0f), new Vector3(0.06f, 0.72f, 0.62f), maderaEscritorio);

            // La caja blanca, con su cuello y su base.
            var blanco = mat.Color(new Color(0.86f, 0.84f, 0.78f), 0.3f);
            Formas.Cubo(escrit, new Vector3(0f, 1.03f, 0.08f), new Vector3(0.56f, 0.46f, 0.46f), blanco);
            Formas.Cubo(escrit, new Vector3(0f, 0.79f, 0.08f), new Vector3(0.26f, 0.04f, 0.22f), blanco);
            Formas.Cubo(escrit, new Vector3(0f, 0.78f, -0.24f), new Vector3(0.48f, 0.025f, 0.16f), blanco);

            // La pantalla, en el frente de la caja blanca.
            pantallas = new Material[Pantallas.Length];
            for (int i = 0; i < Pantallas.Length; i++)
                pantallas[i] = mat.Textura(plaza.Recurso("juegos/toque/" + Pantallas[i] + ".png"), false, 0.4f);

            var pant = Formas.Objeto("pantalla", escrit,
                Malla.Plano(0.46f, 0.345f, 0.5f, 0.5f, false), pantallas[0]);
            // The box is centred at z 0.08 and is 0.46 deep, so its front face is at -0.15; the
            // plane at -0.152 sits 2 mm in front of it.
            pant.transform.localPosition = new Vector3(0f, 1.05f, -0.152f);
            pantalla = pant.GetComponent<Renderer>();

            // El teléfono, apoyado sobre el tablero, del lado derecho.
            celular = new GameObject("celular").transform;
            celular.SetParent(escrit, false);
            // The rest position is kept so Update can shake the phone around it and put it back.
            celular.localPosition = celularBase = new Vector3(0.52f, 0.785f, -0.15f);
            celular.localRotation = Quaternion.Euler(0f, -20f, 0f);
            Formas.Cubo(celular, Vector3.zero, new Vector3(0.09f, 0.02f, 0.17f), mat.Color(new Color(0.1f, 0.1f, 0.12f), 0.7f), false);
            Formas.Cubo(celular, new Vector3(0f, 0.011f, 0f), new Vector3(0.075f, 0.002f, 0.14f),
                mat.Color(new Color(0.35f, 0.55f, 0.75f), 0.8f), false);

            Rotulo(new Vector3(-2.1f, 0f, -1.5f), "toque", 20f);
            Camara = NuevaCamara(new Vector3(0.12f, 1.4f, -0.55f), new Vector3(-0.08f, 1f, 0.8f), 52f);
            // Captured after the camera exists; Update offsets from it and Salir restores it.
            camBase = Camara.transform.position;
        }

        public override void Entrar()
        {
            // Resets the idle clock, so being away longer than Despabilar does not trigger a
            // spontaneous touch right away.
            ocioso = Time.time;
            Botones(false);
            // Shows the "sent" screen only if a reply is still pending, otherwise the idle one.
            Mostrar(esperando == null ? 0 : 1);
        }

        public override void Salir()
        {
            // Dropping esperando cancels any pending reply, but ultimo survives, so the next visit
            // can still answer the last sender.
            esperando = null;
            QuitarPremio();
            Camara.transform.position = camBase;
            ParaVibrar();
        }

        void Botones(bool devolver)
        {
            // Two rows of buttons; the first row's label depends on devolver, but both labels call
            // DarToque.
            Ui.BotonesJuego(new[]
            {
                new[] { new Interfaz.BotonJuego(devolver ? "Devolver el toque" : "Dar un toque", DarToque, true) },
                new[] { new Interfaz.BotonJuego("Volver al parque", () => plaza.Salir(), false) }
            });
        }

        void Mostrar(int k)
        {
            pantalla.sharedMaterial = pantallas[k];
        }

        string AlAzar(string[] lista)
        {
            // Uniform pick: azar.Next(length) gives an index from 0 to length - 1.
            return lista[azar.Next(lista.Length)];
        }

        string Titulo(string id)
        {
            var o = plaza.Obra(id);
            // Falls back to a generic name when the id has no matching artwork.
            return o != null ? o.titulo : "Alguien del museo";
        }

        // Le das un toque a una obra: se prende y espera su toque de vuelta.
        public void DarToque()
        {
            // Blocks repeated presses, so the button, Space and clicks cannot stack touches while
            // one is pending.
            if (esperando != null)
                return;

            // A quién: a la que te acaba de tocar, o si no una al azar.
            // Returns the touch to whoever touched you last; otherwise picks a random artwork from
            // plaza.Datos.toque.obras.
            esperando = ultimo ?? AlAzar(plaza.Datos.toque.obras);
            ultimo = null;

            dados++;
            ocioso = Time.time;
            // La espera: la mínima si el recorrido lo pide, o unos segundos al azar.
            float espera = RecorridoLab.Pedido()
                ? EsperaMin
                : 2f + (float)azar.NextDouble() * 2.5f;
            responde = Time.time + espera;

            estado = "Le diste un toque a «" + Titulo(esperando) + "». Esperando…";
            Mostrar(1);
            QuitarPremio();
            Sonar(s => s.SonarClic());
            // Restores the "Dar un toque" label, since any earlier "Devolver" prompt no longer
            // applies.
            Botones(false);
        }

        // Te dan un toque: la pantalla cambia, el teléfono tiembla y aparece
        // la obra que te lo dio.
        void Recibir(string quien, bool devuelto)
        {
            // Used both for replies (devuelto true) and spontaneous touches from Actualizar
            // (devuelto false).
            recibidos++;
            // Stored so the next DarToque goes back to this sender, which matches the "Devolver el
            // toque" label set below.
            ultimo = quien;
            esperando = null;
            // Restarts the idle clock, so the next spontaneous touch comes at least Despabilar (14
            // s) later.
            ocioso = Time.time;
            Mostrar(2);
            Premio(quien, new Vector3(-0.52f, 0.77f, 0.7f), 0.42f, 5f);

            string nombre = Titulo(quien);
            estado = devuelto ? "«" + nombre + "» te devolvió el toque" : "«" + nombre + "» te dio un toque";
            Ui.Mensaje("¡Te dieron un toque!", estado, 2.6f);
            Botones(true);

            Vibrar();
        }

        void Vibrar()
        {
            // This timestamp drives both the shake in Update and Temblando.
            temblor = Time.time;
            Sonar(s => s.SonarZumbido());
            var pad = Gamepad.current;
            // Rumble only starts if a gamepad is connected; rumbleActivo records it so ParaVibrar
            // resets haptics only after this call.
            if (pad != null)
            {
                pad.SetMotorSpeeds(0.35f, 0.75f);
                rumbleActivo = true;
            }
        }

        void ParaVibrar()
        {
            if (rumbleActivo)
            {
                // Uses ?. because the pad may have disconnected since Vibrar.
                Gamepad.current?.ResetHaptics();
                rumbleActivo = false;
            }
        }

        public override void Tecla(Keyboard kb)
        {
            if (kb.spaceKey.wasPressedThisFrame || kb.enterKey.wasPressedThisFrame)
                DarToque();
        }

        public override void Soltar(Vector2 pos, bool clic)
        {
            // A click within 10 units counts if it hits any child of this game, such as the walls,
            // desk, box or phone.
            if (clic && Physics.Raycast(Rayo(pos), out var hit, 10f) && hit.transform.IsChildOf(transform))
                DarToque();
        }

        public override void Actualizar()
        {
            // ¿Le toca responder?
            if (esperando != null && Time.time >= responde)
                Recibir(esperando, true);
            else if (esperando == null && Time.time - ocioso > Despabilar)
                Recibir(AlAzar(plaza.Datos.toque.obras), false);

            Ui.EstadoJuego(estado + "   ·   dados " + dados + " · recibidos " + recibidos);
        }

        // Durante 0.95 s el teléfono tiembla y la cámara copia el temblor.
        protected override void Update()
        {
            base.Update();
            // Seconds since the last Vibrar.
            float t = Time.time - temblor;
            if (t < 0.95f)
            {
                // Strength fades linearly from 1 to 0 over 0.95 s.
                float f = 1f - t / 0.95f;
                // Within each 0.33 s cycle, the first 0.22 s run at full strength and the rest at
                // a quarter, giving a buzz-buzz rhythm.
                float pulso = Mathf.Repeat(t, 0.33f) < 0.22f ? 1f : 0.25f;
                var sacude = new Vector3(Mathf.Sin(t * 91f), Mathf.Sin(t * 77f + 1f), 0f) * 0.018f * f * pulso;
                // Rotating the offset by the camera's rotation keeps the shake in the view plane,
                // with at most 1.8 cm of movement.
                Camara.transform.position = camBase + Camara.transform.rotation * sacude;
                // The phone moves up to 6 mm; this offset uses pulso but not f, so it does not
                // fade.
                celular.localPosition = celularBase + new Vector3(Mathf.Sin(t * 120f), 0f, Mathf.Cos(t * 103f)) * 0.006f * pulso;
            }
            else if (t < 1.2f)
            {
                // The 0.95 to 1.2 s window gives frames a quarter second to put the camera and
                // phone back and stop the rumble; after that Update writes nothing.
                Camara.transform.position = camBase;
                celular.localPosition = celularBase;
                ParaVibrar();
            }
        }
    }
}
