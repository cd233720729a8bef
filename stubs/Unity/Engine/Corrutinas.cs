// Stand-in of Unity's coroutines and yield instructions: not the engine, only what src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float segundos;
        public WaitForSeconds(float seconds) { segundos = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float segundos;
        public WaitForSecondsRealtime(float time) { segundos = time; }
    }

    /// <summary>The stand-in's operations are done when they are given.</summary>
    public class AsyncOperation : YieldInstruction { }

    /// <summary>
    /// A running coroutine: a stack of iterators (a yielded IEnumerator runs nested) and what it
    /// waits for now.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour dueño;
        readonly Stack<IEnumerator> pila = new Stack<IEnumerator>();
        internal bool terminada;
        object espera;              // lo último que se cedió
        int cuadroEspera;           // cuadro en que se cedió
        float hasta;                // fin de WaitForSeconds (tiempo de juego) o de WaitForSecondsRealtime (tiempo real)
        readonly List<Coroutine> esperando = new List<Coroutine>();

        internal Coroutine(MonoBehaviour dueño, IEnumerator rutina)
        {
            this.dueño = dueño;
            pila.Push(rutina);
        }

        internal bool EsperaFinDeCuadro => espera is WaitForEndOfFrame;

        internal void Terminar()
        {
            terminada = true;
            pila.Clear();
        }

        // ¿Puede seguir en la fase de corrutinas (o al fin del cuadro, si espera eso)?
        internal bool Lista(bool finDeCuadro)
        {
            if (terminada) return false;
            switch (espera)
            {
                case WaitForEndOfFrame _: return finDeCuadro && Time.frameCount >= cuadroEspera;
                case WaitForSeconds _: return Time.frameCount > cuadroEspera && Time.time >= hasta;
                case WaitForSecondsRealtime _: return Time.frameCount > cuadroEspera && Time.realtimeSinceStartup >= hasta;
                case Coroutine c: return c.terminada;
                case AsyncOperation _: return true;
                default: return Time.frameCount > cuadroEspera;
            }
        }

        // Corre hasta el próximo yield (o hasta el final).
        internal void Avanzar()
        {
            espera = null;
            while (!terminada)
            {
                IEnumerator arriba = pila.Peek();
                bool sigue;
                try { sigue = arriba.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Terminar();
                    break;
                }
                if (terminada) break;   // se paró desde adentro (StopCoroutine, SetActive(false), Destroy)
                if (!sigue)
                {
                    pila.Pop();
                    if (pila.Count == 0) { terminada = true; break; }
                    continue;
                }
                object y = arriba.Current;
                if (y is Coroutine c)
                {
                    if (c.terminada) continue;
                    c.esperando.Add(this);
                    Esperar(c);
                    return;
                }
                if (y is IEnumerator anidada)
                {
                    pila.Push(anidada);
                    continue;
                }
                Esperar(y);
                if (y is WaitForSeconds w) hasta = Time.time + w.segundos;
                if (y is WaitForSecondsRealtime wr) hasta = Time.realtimeSinceStartup + wr.segundos;
                if (y is WaitForEndOfFrame && Motor.enFinDeCuadro) cuadroEspera = Time.frameCount + 1;
                return;
            }
            // Terminó: quien la esperaba sigue enseguida.
            var quienes = esperando.ToArray();
            esperando.Clear();
            foreach (var q in quienes)
                if (!q.terminada && ReferenceEquals(q.espera, this) && q.dueño.VivoParaCorrutinas) q.Avanzar();
        }

        void Esperar(object y)
        {
            espera = y;
            cuadroEspera = Time.frameCount;
        }
    }
}
