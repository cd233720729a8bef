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

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float fin = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (fin < 0f) fin = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < fin) return true;
                fin = -1f;
                return false;
            }
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; protected internal set; }
    }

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
        float hasta;                // fin de WaitForSeconds (tiempo de juego)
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
                case null: return Time.frameCount > cuadroEspera;
                case WaitForEndOfFrame _: return finDeCuadro && Time.frameCount >= cuadroEspera;
                case WaitForSeconds _: return Time.frameCount > cuadroEspera && Time.time >= hasta;
                case Coroutine c: return c.terminada;
                case CustomYieldInstruction y: return Time.frameCount > cuadroEspera && !y.keepWaiting;
                case AsyncOperation op: return op.isDone;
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
                    if (c.terminada || ReferenceEquals(c, this)) continue;
                    c.esperando.Add(this);
                    Esperar(c);
                    return;
                }
                if (y is CustomYieldInstruction cy && !cy.keepWaiting) continue;
                if (y is IEnumerator anidada && !(y is CustomYieldInstruction))
                {
                    pila.Push(anidada);
                    continue;
                }
                Esperar(y);
                if (y is WaitForSeconds w) hasta = Time.time + w.segundos;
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
