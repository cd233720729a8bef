// Stand-in of Unity's MonoBehaviour: not the engine, only what src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool despierto, empezado;
        internal Action update, lateUpdate, onGUI;
        Action awake, start;
        Func<IEnumerator> startCorrutina;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (destruido || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Motor.corrutinas.Add(c);
            c.Avanzar();
            return c;
        }

        public void StopCoroutine(Coroutine routine) => routine?.Terminar();

        // Busca los mensajes de Unity (también privados o sobrescritos) y corre Awake.
        internal void Despertar()
        {
            if (despierto) return;
            despierto = true;
            var m = Mensajes.De(GetType());
            if (m.Awake != null) awake = (Action)Delegate.CreateDelegate(typeof(Action), this, m.Awake);
            if (m.Start != null)
            {
                if (m.Start.ReturnType == typeof(IEnumerator))
                    startCorrutina = (Func<IEnumerator>)Delegate.CreateDelegate(typeof(Func<IEnumerator>), this, m.Start);
                else start = (Action)Delegate.CreateDelegate(typeof(Action), this, m.Start);
            }
            if (m.Update != null) update = (Action)Delegate.CreateDelegate(typeof(Action), this, m.Update);
            if (m.LateUpdate != null) lateUpdate = (Action)Delegate.CreateDelegate(typeof(Action), this, m.LateUpdate);
            if (m.OnGUI != null) onGUI = (Action)Delegate.CreateDelegate(typeof(Action), this, m.OnGUI);
            Motor.Llamar(awake);
        }

        internal void Empezar()
        {
            empezado = true;
            Motor.Llamar(start);
            if (startCorrutina != null) StartCoroutine(startCorrutina());
        }

        // Listo para Update/LateUpdate/OnGUI en este momento.
        internal bool Vivo => !destruido && enabled && gameObject.activeInHierarchy;

        internal bool VivoParaCorrutinas => !destruido && gameObject.activeInHierarchy;

        internal override void DestruirAhora()
        {
            if (destruido) return;
            base.DestruirAhora();
            Motor.PararCorrutinasDe(this);
        }

        sealed class Mensajes
        {
            /// <summary>
            /// Only these five messages are looked up and called. Unity also sends OnEnable,
            /// OnDisable, OnDestroy, FixedUpdate and other messages, which this stub never calls.
            /// </summary>
            public MethodInfo Awake, Start, Update, LateUpdate, OnGUI;
            static readonly Dictionary<Type, Mensajes> cache = new Dictionary<Type, Mensajes>();

            public static Mensajes De(Type tipo)
            {
                if (cache.TryGetValue(tipo, out var m)) return m;
                m = new Mensajes
                {
                    Awake = Buscar(tipo, "Awake", false),
                    Start = Buscar(tipo, "Start", true),
                    Update = Buscar(tipo, "Update", false),
                    LateUpdate = Buscar(tipo, "LateUpdate", false),
                    OnGUI = Buscar(tipo, "OnGUI", false),
                };
                cache[tipo] = m;
                return m;
            }

            // El más derivado gana; así un override protegido se encuentra una sola vez.
            static MethodInfo Buscar(Type tipo, string nombre, bool corrutina)
            {
                const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var t = tipo; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var mi = t.GetMethod(nombre, f, null, Type.EmptyTypes, null);
                    if (mi != null && (mi.ReturnType == typeof(void) || (corrutina && mi.ReturnType == typeof(IEnumerator)))) return mi;
                }
                return null;
            }
        }
    }
}
