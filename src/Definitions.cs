/*
 * Declares the serializable data that configures towers, enemies, levels and night waves, plus
 * banks of optional prefabs for props and effects. TowerDefinition holds one TowerLevel per
 * upgrade step in `levels`, with a parallel `levelPrefabs` array. LevelDefinition holds one
 * NightDefinition per night, and each night lists WaveGroups. EnemyDefinition supplies the stats
 * that EnemyBase, GroundEnemy and AirShip read in Init and Update. Its only logic, PickPrefab,
 * chooses which model an enemy instance gets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RALMELIO
{
    /// <summary>
    /// Stats for one upgrade step of a tower, stored in TowerDefinition.levels. What `multi` counts
    /// depends on the tower kind, as its tooltip lists.
    /// </summary>
    [Serializable]
    public class TowerLevel
    {
        public float damage = 10f;
        [Tooltip("Segundos entre disparos (cadência).")] public float interval = 1f;
        [Tooltip("Alcance em metros.")] public float range = 15f;
        [Tooltip("Custo para evoluir PARA o próximo nível.")] public int upgradeCost = 50;
        [Tooltip("Metralhadora: canos/alvos. Incendiária: jatos. Tesla: inimigos no raio. Antiaérea: mísseis.")]
        public int multi = 1;
    }

    /// <summary>
    /// One batch of enemies within a night, referring to its enemy type by the string `enemyId`
    /// rather than by asset reference.
    /// </summary>
    [Serializable]
    public class WaveGroup
    {
        [Tooltip("Atraso do grupo desde o início da noite (s).")] public float delay;
        public string enemyId = "zumbi";
        public int count = 5;
        [Tooltip("Intervalo entre cada inimigo do grupo (s).")] public float interval = 1.5f;
        [Tooltip("-1 = entrada aleatória.")] public int entrance = -1;
    }

    /// <summary>
    /// One entry of LevelDefinition.nights, holding the wave groups for that night.
    /// </summary>
    [Serializable]
    public class NightDefinition
    {
        public List<WaveGroup> groups = new List<WaveGroup>();
    }

    /// Conjunto de props arquitetônicos da referência de estilo para um ambiente.
    [Serializable]
    public class EnvironmentKit
    {
        /// <summary>
        /// Props grouped by environment. bigMaxSize and smallMaxSize are size caps, in the same
        /// units as the defaults 26 and 7, for the big and small prop sets.
        /// </summary>
        public EnvironmentKind environment;
        [Tooltip("Prédios / estruturas grandes (anel externo do mapa).")] public GameObject[] bigProps;
        [Tooltip("Props menores espalhados (contêineres, rochas, cercas).")] public GameObject[] smallProps;
        [Tooltip("Carros/veículos abandonados.")] public GameObject[] vehicles;
        [Tooltip("Árvores.")] public GameObject[] trees;
        public float bigMaxSize = 26f;
        public float smallMaxSize = 7f;
    }

    /// Banco de efeitos e props visuais. Vazio por padrão (FX e props procedurais entram). Arraste prefabs
    /// (Asset Store ou próprios) para cá para trocar efeitos e a aparência das estruturas sem mexer em código.
    [Serializable]
    public class FXLibrary
    {
        [Tooltip("Míssil da antiaérea (alinhado em +Z).")] public GameObject missile;
        public GameObject muzzleFlash;
        public GameObject bulletImpact;
        public GameObject explosionSmall;
        public GameObject explosionBig;
        public GameObject nuke;
        public GameObject flameThrower;
        public GameObject bloodSpray;
        public GameObject fire;
        public GameObject[] bloodDecals;
    }

    /// Definição de inimigo. Prefabs (modelos rigueados da Asset Store)
    /// são opcionais — sem eles o inimigo é montado de primitivas animadas por código.
    [CreateAssetMenu(menuName = "Resistência 645/Inimigo", fileName = "Inimigo")]
    public class EnemyDefinition : ScriptableObject
    {
        /// <summary>
        /// Identifier string, which WaveGroup.enemyId also uses to name an enemy type.
        /// </summary>
        public string id;
        public string displayName;
        public EnemyKind kind;

        /// <summary>
        /// Base hit points. EnemyBase.Init multiplies this and `shield` by the same hpMul, so hp 60
        /// and shield 20 at hpMul 1.5 give 90 and 30.
        /// </summary>
        public float hp = 60;
        /// <summary>
        /// A shield above zero takes the whole of every hit until it breaks, scaled by the Escudo
        /// armor multiplier instead of `armor`.
        /// </summary>
        public float shield = 0;
        /// <summary>
        /// Ground enemies randomize this by ±15% per instance. Airships fly at exactly this speed,
        /// and slows scale it in both cases.
        /// </summary>
        public float speed = 2;
        [Tooltip("Dano por segundo a torres/jaulas quando atacando.")] public float structureDps = 10;
        /// <summary>
        /// Left at 0, a ground enemy that reaches a generator deals no damage and only accumulates
        /// loiter time. For an airship, this is the damage passed to each bomb.
        /// </summary>
        [Tooltip("Dano por segundo aos geradores.")] public float generatorDps = 0;
        /// <summary>
        /// Ground enemies with a range above 3 fire timed ranged shots instead of dealing
        /// continuous melee damage.
        /// </summary>
        public float attackRange = 1.6f;
        public ArmorType armor;
        public int reward = 5;

        [Tooltip("Transforma cientistas/prisioneiros em zumbis no contato.")] public bool infectsHumans;
        [Tooltip("Persegue humanos próximos.")] public bool huntsHumans;
        public bool isAir;

        [Tooltip("Opcional: modelo da Asset Store. Se tiver Animator com parâmetro float 'Speed', ele é alimentado.")]
        public GameObject prefab;
        [Tooltip("Variações sorteadas a cada inimigo (têm prioridade sobre 'prefab').")]
        public GameObject[] prefabVariants;
        [Tooltip("Controller aplicado ao modelo (Speed float, Attack bool, Dead trigger). Vazio = usa o do prefab / animação legada.")]
        public RuntimeAnimatorController controller;
        /// <summary>
        /// Scales the ground agent's height, collider and hunt radius, and the aim point height of
        /// ground enemies.
        /// </summary>
        public float scale = 1;
        public Color color = Color.gray;
        [Tooltip("Altura do modelo em metros (normaliza a escala de modelos importados). 0 = escala original.")]
        public float visualHeight = 1.8f;

        public string hurtSound;
        public string deathSound;
        public string idleSound;

        /// <summary>
        /// Picks a random variant when any exist. It falls back to `prefab` if the drawn slot is
        /// null, so the result can still be null when both are empty.
        /// </summary>
        public GameObject PickPrefab()
        {
            if (prefabVariants != null && prefabVariants.Length > 0)
            {
                var v = prefabVariants[UnityEngine.Random.Range(0, prefabVariants.Length)];
                if (v != null) return v;
            }
            return prefab;
        }
    }

    /// Definição de uma fase: narrativa, ambiente, dia e noites.
    [CreateAssetMenu(menuName = "Resistência 645/Fase", fileName = "Fase")]
    public class LevelDefinition : ScriptableObject
    {
        [TextArea(4, 10)] public string story;
        public EnvironmentKind environment;
        public bool rain;
        [Tooltip("Opcional: um prefab de cenário montado à mão (com colliders) somado ao procedural.")]
        public GameObject environmentPrefab;
        [Tooltip("Opcional: props da Asset Store espalhados como ruínas (precisam de collider).")]
        public GameObject[] scatterProps;
        public int number = 1;
        public string title = "A Fábrica";
        public string region = "Interior";
        public int seed = 645;

        public int initialResources = 120;
        [Tooltip("Duração do dia (planejamento) em segundos. 0 = só começa ao clicar.")]
        public float dayDuration = 75;
        public int scientists = 4;
        public int generators = 3;
        public int cages = 1;
        public int entrances = 2;
        public int lamps = 14;
        [Range(0, 0.05f)] public float fogDensity = 0.018f;

        /// <summary>
        /// One NightDefinition per night, in order.
        /// </summary>
        public List<NightDefinition> nights = new List<NightDefinition>();
    }

    /// Definição de torre. Evoluções em 3 níveis.
    [CreateAssetMenu(menuName = "Resistência 645/Torre", fileName = "Torre")]
    public class TowerDefinition : ScriptableObject
    {
        public string id;
        public string displayName;
        [TextArea] public string description;
        public TowerKind kind;
        public DamageType damageType;
        public bool hitsGround = true;
        /// <summary>
        /// Whether the tower can target air units; hitsGround covers ground units.
        /// </summary>
        public bool hitsAir;
        public int cost = 40;
        [Tooltip("Tempo de construção com 1 cientista (s).")] public float buildTime = 8;
        [Tooltip("Fase a partir da qual a torre é liberada.")] public int unlockLevel = 1;
        public float maxHP = 400;
        public Color color = Color.gray;
        [Tooltip("Falas do operador na visão interna (primeira pessoa).")]
        public string[] operatorLines;
        /// <summary>
        /// Upgrade steps by index, defaulting to three empty slots; levelPrefabs uses the same
        /// indices.
        /// </summary>
        public TowerLevel[] levels = new TowerLevel[3];
        [Tooltip("Opcional: modelo da Asset Store para cada nível (substitui o greybox). Use um filho chamado 'Head' para girar e 'Muzzle' para a boca.")]
        public GameObject[] levelPrefabs = new GameObject[3];
    }
}
