// Stand-in of the Unity Player's host part (not Unity): it builds the scene "Paseo" as the editor
// left it (Arranque with its four base materials and two fonts), and turns the user's commands into
// the keyboard, the mouse, button presses and screen prints.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Paseo.Player
{
    public static class Anfitrion
    {
        // Acciones de varios cuadros (mantener, arrastrar) que avanzan una vez por cuadro
        static readonly List<IEnumerator> enCurso = new List<IEnumerator>();

        /// <summary>Carga la escena del build como lo haría el motor al arrancar.</summary>
        public static void Preparar()
        {
            Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            InputSystem.CrearTecladoYRaton();
            enCurso.Clear();
            if (SceneManager.sceneCountInBuildSettings == 0) SceneManager.Registrar("Paseo", Escena);
            SceneManager.LoadScene(0);
            Motor.LlamarInicializadores();
        }

        /// <summary>Lo que la escena tenía en el editor: el objeto de Arranque con sus materiales y fuentes.</summary>
        static void Escena()
        {
            var a = new GameObject("Arranque").AddComponent<Arranque>();
            a.lamina = Base("lamina", "Paseo/Lamina");
            a.opaco = Base("opaco", "Paseo/Opaco");
            a.tela = Base("tela", "Paseo/Tela");
            a.halo = Base("halo", "Paseo/Halo");
            a.fuenteRegular = new Font("Regular");
            a.fuenteNegrita = new Font("Negrita");
        }

        static Material Base(string nombre, string shader) => new Material(Shader.Find(shader)) { name = nombre };

        /// <summary>Avanza un cuadro las acciones en curso; lo llama el bucle antes de cada cuadro.</summary>
        public static void AntesDelCuadro()
        {
            for (int i = enCurso.Count - 1; i >= 0; i--)
                if (!enCurso[i].MoveNext()) enCurso.RemoveAt(i);
        }

        /// <summary>
        /// Ejecuta una orden del usuario. Devuelve los segundos que hay que esperar antes de leer
        /// la siguiente (solo "esperar").
        /// </summary>
        public static float Ordenar(string linea, TextWriter salida)
        {
            var partes = linea.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (partes.Length == 0) return 0f;
            string resto = partes.Length > 1 ? partes[1].Trim() : "";
            var n = resto.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var teclado = Keyboard.current;
            var raton = Mouse.current;
            switch (partes[0])
            {
                case "tecla": teclado.Pulsar(Tecla(resto)); break;
                case "mantener": enCurso.Add(Mantener(Tecla(n[0]), Num(n[1]))); break;
                case "clic":
                    if (n.Length == 2 && float.TryParse(n[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                        raton.Mover(new Vector2(Num(n[0]), Num(n[1])));
                    else if (Donde(resto, out var punto)) raton.Mover(punto);
                    else { salida.WriteLine("[Player] No hay nada visible que se llame " + resto); break; }
                    raton.leftButton.Pulsar();
                    break;
                case "arrastrar":
                    enCurso.Add(Arrastrar(new Vector2(Num(n[0]), Num(n[1])), new Vector2(Num(n[2]), Num(n[3]))));
                    break;
                case "rueda": raton.Rueda(Num(resto)); break;
                case "boton": Boton(resto, salida); break;
                case "pantalla": foreach (var t in Pantalla()) salida.WriteLine("> " + t); break;
                case "esperar": return Num(resto);
                case "salir": Application.Quit(); break;
                default: salida.WriteLine("[Player] Orden desconocida: " + linea); break;
            }
            return 0f;
        }

        static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        static Key Tecla(string nombre) => Enum.Parse<Key>(nombre.Trim(), true);

        static IEnumerator Mantener(Key k, float segundos)
        {
            Keyboard.current.Mantener(k);
            float fin = Time.realtimeSinceStartup + segundos;
            while (Time.realtimeSinceStartup < fin) yield return null;
            Keyboard.current.Soltar(k);
        }

        static IEnumerator Arrastrar(Vector2 desde, Vector2 hasta)
        {
            var raton = Mouse.current;
            raton.Mover(desde);
            raton.leftButton.Mantener();
            const int pasos = 12;
            for (int i = 1; i <= pasos; i++)
            {
                yield return null;
                raton.Mover(Vector2.Lerp(desde, hasta, i / (float)pasos));
            }
            yield return null;
            raton.leftButton.Soltar();
        }

        /// <summary>Dónde se ve en la pantalla el centro de un objeto activo con ese nombre.</summary>
        static bool Donde(string nombre, out Vector2 punto)
        {
            punto = default;
            var cam = Camera.main;
            if (cam == null) return false;
            foreach (var r in Motor.Activos<Renderer>())
            {
                if (r.gameObject.name != nombre && (r.transform.parent == null || r.transform.parent.name != nombre)) continue;
                Vector3 p = cam.WorldToScreenPoint(r.bounds.center);
                if (p.z <= 0) continue;
                punto = new Vector2(p.x, p.y);
                return true;
            }
            return false;
        }

        /// <summary>Un texto se ve si su lienzo está prendido y ningún CanvasGroup de arriba es transparente;
        /// un botón, además, si ninguno le quita los clics.</summary>
        static bool Visible(Component c, bool clic = false)
        {
            var lienzo = c.GetComponentInParent<Canvas>();
            if (lienzo == null || !lienzo.enabled) return false;
            for (var t = c.transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && (g.alpha < 0.01f || clic && (!g.interactable || !g.blocksRaycasts))) return false;
            }
            return true;
        }

        /// <summary>Los textos que se ven ahora: los de uGUI y los de IMGUI del último cuadro.</summary>
        public static List<string> Pantalla()
        {
            var textos = Motor.Activos<Text>().Where(t => !string.IsNullOrWhiteSpace(t.text) && Visible(t))
                .Select(t => t.text).ToList();
            textos.AddRange(GUI.Pantalla);
            return textos;
        }

        /// <summary>Aprieta el botón activo y visible cuyo texto contiene el pedido; si no hay, uno de IMGUI.</summary>
        public static void Boton(string texto, TextWriter salida)
        {
            foreach (var b in Motor.Activos<Button>())
            {
                var t = b.GetComponentInChildren<Text>();
                if (t == null || !t.text.Contains(texto) || !Visible(b, true)) continue;
                b.onClick.Invoke();
                return;
            }
            if (GUI.HayBoton(texto)) GUI.PulsarBoton(texto);
            else salida.WriteLine("[Player] No hay un botón visible con \"" + texto + "\"");
        }
    }
}
