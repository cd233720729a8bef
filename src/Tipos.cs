/*
 * Shared enums and the tap interface that Caido and CelularClic implement.
 */
namespace Paseo {
    public enum Estilo { Lamina, Cuerpo, Cuadro, Estandarte }

    public interface IClicable {
        void Clic();
    }
}
