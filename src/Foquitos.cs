/*
 * Cycles an arc of bulbs seven times per second, rewriting shared materials only when the step
 * changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Paseo
{
    /// Un arco de foquitos que alternan dos colores y van apagando uno de cada tres
    /// en una ronda que corre.
    public class Foquitos : MonoBehaviour
    {
        List<Renderer> luces;
        Material luzA, luzB, apagada;
        int fase = -1;

        public void Armar(List<Renderer> l, Material a, Material b, Material off)
        {
            luces = l; luzA = a; luzB = b; apagada = off;
        }

        void Update()
        {
            if (luces == null) return;
            int f = Mathf.FloorToInt(Time.time * 7f);
            if (f == fase) return;
            fase = f;
            for (int i = 0; i < luces.Count; i++)
            {
                // At each step the unlit third shifts by one bulb. The rest alternate A and B by
                // even or odd index, so a bulb keeps its color whenever it is lit.
                luces[i].sharedMaterial = (i + f) % 3 == 0 ? apagada : (i % 2 == 0 ? luzA : luzB);
            }
        }
    }
}
