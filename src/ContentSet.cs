/*
 * A content asset that lists the tower, enemy and level definitions together with optional models,
 * environment kits, skies and effects. Kit, Enemy and Tower return the first non-null match, or
 * null when there is none. Scientist and Prisoner fall back to a single prefab when no variants
 * are set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALMELIO
{
    [CreateAssetMenu(menuName = "Resistência 645/Conjunto de Conteúdo", fileName = "ConteudoRALMELIO")]
    public class ContentSet : ScriptableObject
    {
        public List<TowerDefinition> towers = new List<TowerDefinition>();
        public List<EnemyDefinition> enemies = new List<EnemyDefinition>();
        public List<LevelDefinition> levels = new List<LevelDefinition>();

        [Header("Modelos opcionais (Asset Store)")]
        public GameObject scientistPrefab;
        public GameObject[] scientistVariants;
        public GameObject prisonerPrefab;
        public GameObject[] prisonerVariants;
        public RuntimeAnimatorController humanController;
        public GameObject generatorPrefab;
        public GameObject generatorDamagedPrefab;
        public GameObject mothershipPrefab;

        [Header("Cenário por ambiente")]
        public List<EnvironmentKit> kits = new List<EnvironmentKit>();

        [Header("Céus (AllSky)")]
        public Material daySky, nightSky, alienNightSky;

        [Header("Efeitos")]
        public FXLibrary fx = new FXLibrary();

        public EnvironmentKit Kit(EnvironmentKind e) => kits.Find(k => k != null && k.environment == e);

        /// <summary>
        /// The index wraps around the variants, so with three variants scientist 4 uses variant 1.
        /// </summary>
        public GameObject Scientist(int i) =>
            scientistVariants != null && scientistVariants.Length > 0 ? scientistVariants[i % scientistVariants.Length] : scientistPrefab;
        /// <summary>
        /// Picks a random variant on each call.
        /// </summary>
        public GameObject Prisoner() =>
            prisonerVariants != null && prisonerVariants.Length > 0 ? prisonerVariants[Random.Range(0, prisonerVariants.Length)] : prisonerPrefab;

        /// <summary>
        /// WaveSpawner logs and skips a wave group whose id finds nothing here.
        /// </summary>
        public EnemyDefinition Enemy(string id) => enemies.Find(e => e != null && e.id == id);
        public TowerDefinition Tower(TowerKind k) => towers.Find(t => t != null && t.kind == k);
    }
}
