/*
 * Enums shared by gameplay code: damage, armor, environment, difficulty, tower, enemy and level
 * marker kinds.
 */
namespace RALMELIO
{
    public enum DamageType { Bala, Fogo, Eletrico, Explosivo, Vazio, Frio, Energia }
    public enum ArmorType { Carne, Escudo, Blindado, Aereo }
    public enum EnvironmentKind { Fabrica, Fazenda, Cidade, Capital }
    public enum Dificuldade { Facil, Normal, Dificil }

    public enum TowerKind
    {
        Metralhadora, Incendiaria, Tesla, AntiAerea, Experimental9000,
        Holofote, Morteiro, Criogenica, Railgun,
    }

    public enum EnemyKind { Zumbi, ZumbiMutante, AlienSoldado, AlienRobo, NaveAlien, Comandante }

    /// <summary>
    /// Unity stores LevelMarker.kind as an integer, so reordering these members would change the
    /// kind of markers already saved.
    /// </summary>
    public enum MarkerKind { Entrada, Gerador, Jaula, Cientistas, AreaConstrucao, RotaAerea }
}
