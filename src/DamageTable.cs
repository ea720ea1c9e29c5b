/*
 * Looks up the damage multiplier for a damage type against an armor type. Get uses the DamageType
 * value as the row and the ArmorType value as the column, so both enums must keep the table's
 * order.
 */
namespace RALMELIO
{
    /// <summary>Multiplicadores dano × armadura. 10 = ignora armadura.</summary>
    public static class DamageTable
    {
        // linhas: Bala, Fogo, Eletrico, Explosivo, Vazio, Frio, Energia
        static readonly float[,] t =
        {
            // Carne   Escudo  Blindado Aereo
            {1.0f,    0.6f,   0.2f,   0.4f},
            {1.6f,    0.25f,  0.6f,   0f},
            {1.2f,    1.3f,   1.8f,   0.8f},
            {1.0f,    1.0f,   1.0f,   1.5f},
            {10f,     10f,    10f,    10f},
            {1.0f,    0.8f,   0.9f,   0.5f},
            {1.0f,    2.0f,   1.4f,   1.1f},
        };

        public static float Get(DamageType d, ArmorType a) => t[(int)d, (int)a];
    }
}
