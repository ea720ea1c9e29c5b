/*
 * Builds the game's default content entirely in code: eight towers, six enemies and eight levels
 * whose nights are generated from the level and night numbers. Build packs all three into a new
 * ContentSet. Towers, Enemies and Levels create fresh ScriptableObject instances on every call,
 * and MissingTowers compares a given set against those towers by kind. Levels reads per-level
 * tables and story arrays by index, and Night lays out wave groups one after another in time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALMELIO
{
    /// <summary>Conteúdo padrão embutido em código: assim o jogo funciona
    /// mesmo sem um ContentSet salvo.</summary>
    public static class DefaultContent
    {
        public static ContentSet Build()
        {
            // The asset exists in memory only; nothing here writes it to disk.
            var c = ScriptableObject.CreateInstance<ContentSet>();
            c.name = "ConteudoRALMELIO";
            c.towers.AddRange(Towers());
            c.enemies.AddRange(Enemies());
            c.levels.AddRange(Levels());
            return c;
        }

        // ───────────────────────── TORRES ─────────────────────────
        static TowerLevel L(float dmg, float interval, float range, int up, int multi = 1) =>
            new TowerLevel { damage = dmg, interval = interval, range = range, upgradeCost = up, multi = multi };

        /// <summary>
        /// A positional builder with the level stats last as a params list. It reserves three empty
        /// model slots, one per tower level.
        /// </summary>
        static TowerDefinition T(string id, string name, TowerKind k, int cost,
            float build, int unlock, DamageType dt, bool ground, bool air,
            Color col, string desc, string[] lines, params TowerLevel[] lv)
        {
            var t = ScriptableObject.CreateInstance<TowerDefinition>();
            t.name = "Torre_" + id;
            t.id = id; t.displayName = name; t.kind = k; t.cost = cost;
            t.buildTime = build; t.unlockLevel = unlock; t.damageType = dt;
            t.hitsGround = ground; t.hitsAir = air; t.color = col;
            t.description = desc; t.levels = lv; t.operatorLines = lines;
            t.levelPrefabs = new GameObject[3];
            return t;
        }

        /// <summary>
        /// After the kind come build cost, build time and unlocking level, then damage type and
        /// whether the tower hits ground and air. Each L entry reads damage, interval, range,
        /// upgrade cost and multi (default 1), and the third level's upgrade cost is 0.
        /// Metralhadora thus fires every 0.35, 0.28 and 0.21 s for 10, 11 and 12 damage.
        /// </summary>
        public static List<TowerDefinition> Towers() => new List<TowerDefinition>
        {
            T("metralhadora", "Metralhadora", TowerKind.Metralhadora, 40, 8, 1, DamageType.Bala, true, false,
                new Color(0.95f, 0.75f, 0.30f), "Disponível desde o início. Ataque rápido, pouco eficiente contra blindados.",
                new[] { "Recarregando! Cobre a esquerda!", "Tem mais vindo do escuro...", "Fogo à vontade!", "Isso não morre nunca?!" },
                L(10, 0.35f, 15f, 50), L(11, 0.28f, 16.5f, 64, 2), L(12f, 0.21f, 18, 0, 2)),

            T("incendiaria", "Incendiária", TowerKind.Incendiaria, 50, 9, 2, DamageType.Fogo, true, false,
                new Color(1f, 0.45f, 0.10f), "Ataque em área de curto alcance. Ótima contra vivos, ruim contra escudos de energia.",
                new[] { "Sinto o cheiro daqui...", "Queima, queima!", "Pressão do tanque em 80%.", "Não deixa chegar perto!" },
                L(20, 1.75f, 9f, 63), L(28, 1.5f, 9.6f, 80, 2), L(36, 1.25f, 10.2f, 0, 3)),

            T("tesla", "Torre de Raio (Tesla)", TowerKind.Tesla, 150, 14, 3, DamageType.Eletrico, true, true,
                new Color(0.45f, 0.75f, 1f), "Bobina que descarrega raios. Bom dano contra mecânicos e vivos; o raio salta entre inimigos.",
                new[] { "Capacitores carregados.", "Não encosta na bobina!", "Arco voltaico estável.", "Mais um pra conta do Tesla." },
                L(25, 1.5f, 15f, 188), L(25, 1, 16.5f, 240, 2), L(25, 0.75f, 18, 0, 3)),

            T("antiaerea", "Antiaérea", TowerKind.AntiAerea, 50, 10, 3, DamageType.Explosivo, false, true,
                new Color(0.6f, 1f, 0.5f), "Mísseis teleguiados contra naves. Não atinge alvos terrestres.",
                new[] { "Contato no radar!", "Míssil lançado!", "Travado no alvo.", "Céu limpo... por enquanto." },
                L(20, 1.21f, 21, 63), L(25, 1.14f, 22.5f, 80, 2), L(30, 1.07f, 24, 0, 3)),

            T("experimental9000", "Experimental 9000", TowerKind.Experimental9000, 400, 20, 3, DamageType.Vazio, true, true,
                new Color(0.7f, 0.3f, 1f), "Protótipo sigiloso feito com ajuda dos Rarks. Disparo manual: cria um buraco negro. Máximo de 2 disparos por fase.",
                new[] { "Isso não devia existir.", "Carga de matéria escura instável.", "Os Rarks disseram pra não olhar direto.", "Contenção em 40%... 39%..." },
                L(1500, 45, 80, 500), L(2000, 38, 80, 640), L(2500, 30, 80, 0)),

            T("holofote", "Holofote / Radar", TowerKind.Holofote, 30, 6, 1, DamageType.Bala, true, true,
                new Color(1f, 0.93f, 0.75f), "Não atira: ilumina e marca inimigos no escuro. Todas as torres causam dano extra em quem está no facho.",
                new[] { "Contato no setor norte!", "Mantendo o facho nele.", "Tem coisa se mexendo na névoa...", "Iluminado! Podem atirar!" },
                L(0.2f, 0.1f, 24, 40), L(0.3f, 0.1f, 28, 55, 2), L(0.4f, 0.1f, 32, 0, 3)),

            T("morteiro", "Morteiro", TowerKind.Morteiro, 70, 11, 2, DamageType.Explosivo, true, false,
                new Color(0.9f, 0.7f, 0.4f), "Artilharia de longo alcance com dano em área. Não atinge quem já chegou perto (8 m) nem naves.",
                new[] { "Granada no tubo!", "Fogo de cobertura na estrada!", "Ajustando elevação...", "Impacto confirmado." },
                L(45, 3.2f, 30, 85), L(60, 2.8f, 33, 110, 2), L(75, 2.4f, 36, 0, 3)),

            T("criogenica", "Criogênica", TowerKind.Criogenica, 60, 9, 2, DamageType.Frio, true, false,
                new Color(0.5f, 0.9f, 1f), "Pulso congelante em volta da torre: pouco dano, mas desacelera os inimigos e os ataques deles. Combine com morteiro e fogo.",
                new[] { "Nitrogênio a 196 graus negativos.", "Ficou mais lento, né?", "Pressão dos tanques estável.", "Congela e segura!" },
                L(6, 2.2f, 10, 75), L(9, 2f, 11, 95), L(12f, 1.8f, 12, 0)),

            T("railgun", "Railgun", TowerKind.Railgun, 180, 15, 4, DamageType.Energia, true, true,
                new Color(0.4f, 1f, 0.9f), "Canhão eletromagnético: disparo lento que atravessa vários inimigos em linha. Excelente contra escudos e naves.",
                new[] { "Capacitores em 100%.", "Linha de tiro limpa!", "Atravessou três!", "Recarga eletromagnética..." },
                L(90, 3.5f, 32, 220, 3), L(120, 3, 35, 280, 5), L(160f, 2.6f, 38, 0, 8)),
        };

        /// <summary>Torres de conteúdo novo que não estão no ContentSet salvo anteriormente.</summary>
        public static List<TowerDefinition> MissingTowers(ContentSet c)
        {
            var list = new List<TowerDefinition>();
            if (c == null) return list;
            // Matching is by kind, so a saved tower of the same kind counts as present whatever
            // its id. Null entries in the saved set are ignored.
            foreach (var t in Towers())
            {
                bool found = false;
                foreach (var x in c.towers)
                    if (x != null && x.kind == t.kind) { found = true; break; }
                // Added towers are fresh instances created by this call.
                if (!found) list.Add(t);
            }
            return list;
        }

        // ───────────────────────── INIMIGOS ─────────────────────────
        static EnemyDefinition E(string id, string name, EnemyKind k, float hp, float shield, ArmorType a,
            float speed, float genDps, float structDps, float range, bool infects, bool hunts, bool air,
            int reward, float scale, Color col, string hurt, string death, string idle)
        {
            // A positional builder; sound names may be null, as with the robot's hurt sound.
            var e = ScriptableObject.CreateInstance<EnemyDefinition>();
            e.name = "Inimigo_" + id;
            e.id = id; e.displayName = name; e.kind = k;
            e.hp = hp; e.shield = shield; e.armor = a; e.speed = speed;
            e.generatorDps = genDps; e.structureDps = structDps; e.attackRange = range;
            e.infectsHumans = infects; e.huntsHumans = hunts; e.isAir = air;
            e.reward = reward; e.scale = scale; e.color = col;
            e.hurtSound = hurt; e.deathSound = death; e.idleSound = idle;
            return e;
        }

        /// <summary>
        /// After the kind come health, shield and armor, then speed, then damage per second against
        /// generators and against structures, then attack range. Next come three flags: infects
        /// humans, hunts humans and flies. Reward, scale, color and three sound names close the
        /// list. Only nave flies, and only the two zombie types infect and hunt humans.
        /// </summary>
        public static List<EnemyDefinition> Enemies() => new List<EnemyDefinition>
        {
            E("zumbi", "Zumbi", EnemyKind.Zumbi, 60, 0, ArmorType.Carne, 1.6f, 0, 8, 1.4f, true, true, false,
                5, 1f, new Color(0.42f, 0.48f, 0.38f), "zombie_hurt", "zombie_death", "zombie_groan"),
            E("mutante", "Zumbi Mutante", EnemyKind.ZumbiMutante, 240, 0, ArmorType.Carne, 1.9f, 22, 18, 1.8f, true, true, false,
                15, 1.45f, new Color(0.55f, 0.30f, 0.28f), "zombie_hurt", "zombie_death", "mutant_growl"),
            E("soldado", "Alienígena Soldado", EnemyKind.AlienSoldado, 70, 90, ArmorType.Carne, 2.6f, 30, 20, 9f, false, false, false,
                12, 1.1f, new Color(0.45f, 0.35f, 0.7f), "alien_hurt", "alien_death", null),
            E("robo", "Alienígena Robotizado", EnemyKind.AlienRobo, 480, 0, ArmorType.Blindado, 1.4f, 60, 40, 7f, false, false, false,
                30, 1.6f, new Color(0.35f, 0.38f, 0.42f), null, "robot_death", "robot_growl"),
            E("nave", "Nave Alienígena", EnemyKind.NaveAlien, 160, 0, ArmorType.Aereo, 7f, 120, 0, 3f, false, false, true,
                25, 1f, new Color(0.3f, 0.3f, 0.36f), null, "explosion_air", null),
            E("comandante", "Primeiro Comandante Rark", EnemyKind.Comandante, 7000, 2000, ArmorType.Blindado, 1.1f, 150, 80, 12f, false, false, false,
                500, 2.6f, new Color(0.25f, 0.1f, 0.3f), "alien_hurt", "robot_death", "robot_growl"),
        };

        // ───────────────────────── FASES E ONDAS ─────────────────────────
        static readonly string[] Titles = { "A Fábrica", "Fazenda Esquecida", "Rodovia 645", "Subúrbio em Cinzas",
            "Distrito Industrial", "Cidade Fantasma", "Portões da Capital", "A Nave-Mãe" };
        /// <summary>
        /// Titles, Regions, Envs and Stories are read by level index 0 to 7, so each needs exactly
        /// eight entries.
        /// </summary>
        static readonly string[] Regions = { "Interior", "Campo", "Estrada para a capital", "Periferia",
            "Zona industrial", "Centro", "Capital", "Cúpula Rark" };
        static readonly EnvironmentKind[] Envs = { EnvironmentKind.Fabrica, EnvironmentKind.Fazenda, EnvironmentKind.Cidade,
            EnvironmentKind.Cidade, EnvironmentKind.Fabrica, EnvironmentKind.Cidade, EnvironmentKind.Capital, EnvironmentKind.Capital };
        static readonly string[] Stories = {
            "Diário de Karl. Tudo estava em paz até 2100 d.C., quando eles chegaram. Pareciam uma raça gentil... trouxeram tecnologia, energia limpa, amizade. Eu me pergunto o que deu errado.\n\nA fábrica está desativada. Os executivos morreram na convenção. Sobramos nós, alguns protótipos e uma noite muito longa pela frente.",
            "Foi a primeira vez que vimos energia realmente limpa. Uma bênção. Dependíamos tanto daquilo que não fazíamos perguntas.\n\nA fazenda dos Morais está no caminho. Os celeiros já não existem. O que caminha pelo milharal à noite também não é mais gente.",
            "Dizem que terroristas atacaram os acampamentos deles. Estranho. Eles sabiam se defender de nós... por que não se defenderam?\n\nA partir daqui, as naves voltaram aos céus. Precisamos de defesa antiaérea.",
            "O representante Rark declarou retaliação a qualquer ação hostil. Qualquer um teria parado ali. Não paramos. A guerra começou.\n\nRhon recebeu a ligação: o Primeiro Comandante planeja um golpe de estado. Os atentados foram obra dos lacaios dele.",
            "Tudo o que você vê é resultado da guerra. A energia limpa deles fica muito escura quando vira arma. Perdemos setenta por cento da nossa raça.\n\nO distrito industrial ainda tem geradores funcionando. Vamos precisar de cada um deles.",
            "Nem todos os Rarks são maus. Alguns ficaram do nosso lado e ajudam com as armas e a defesa. Talvez seja por isso que ainda estamos aqui.\n\nA cidade está morta. Chove há três dias.",
            "Os rebeldes Rark dizem que só o Representante Supremo pode parar tudo. Ele é sábio, entenderá quando os fatos forem expostos. Pelo menos é nisso que apostamos.\n\nOs portões da capital estão logo à frente. Nós nos chamamos de Resistência 645.",
            "Pela cultura deles, quando o inimigo chega perto demais da cúpula do governo, o próprio comandante deve liderar a ofensiva.\n\nÉ a nossa chance. A batalha final. Com nossa coragem, nossas vidas, nossas almas. Ele não devia ter começado isso." };

        public static List<LevelDefinition> Levels()
        {
            // Per-level tables indexed by level minus one: nights, entrances, generators, cages,
            // scientists and starting resources. Level 1 gets 2, 2, 3, 1, 4 and 120, and level 8
            // gets 4, 4, 5, 3, 6 and 480.
            int[] waveCounts = { 2, 2, 3, 3, 3, 4, 4, 4 };
            int[] entrances = { 2, 2, 3, 3, 3, 4, 4, 4 };
            int[] generators = { 3, 3, 4, 4, 4, 5, 5, 5 };
            int[] cages = { 1, 1, 2, 2, 2, 2, 3, 3 };
            int[] scientists = { 4, 4, 5, 5, 6, 6, 6, 6 };
            int[] resources = { 120, 150, 260, 300, 340, 380, 420, 480 };

            var list = new List<LevelDefinition>();
            // i runs from 0 to 7 and indexes the arrays, while lvl is the 1-based number used in
            // names, seeds and formulas.
            for (int i = 0; i < 8; i++)
            {
                int lvl = i + 1;
                var def = ScriptableObject.CreateInstance<LevelDefinition>();
                def.name = $"Fase_{lvl:00}";
                def.number = lvl;
                def.title = Titles[i];
                def.region = Regions[i];
                def.story = Stories[i];
                def.environment = Envs[i];
                // The seed grows by 31 per level: level 1 gets 676 and level 8 gets 893.
                def.seed = 645 + lvl * 31;
                def.initialResources = resources[i];
                // Level 1 gets a day duration of 0; every other level gets 75.
                def.dayDuration = lvl == 1 ? 0f : 75f;
                def.scientists = scientists[i];
                def.generators = generators[i];
                def.cages = cages[i];
                def.entrances = entrances[i];
                // Lamps rise by two per level, from 14 on level 1 to 28 on level 8.
                def.lamps = 12 + lvl * 2;
                // Levels 4, 6 and 8 have rain, and rain thickens the fog from 0.018 to 0.026.
                def.rain = lvl == 4 || lvl == 6 || lvl == 8;
                def.fogDensity = def.rain ? 0.026f : 0.018f;
                // Night also receives the level's night total so it can recognise the last night.
                for (int n = 0; n < waveCounts[i]; n++)
                    def.nights.Add(Night(lvl, n, waveCounts[i]));
                list.Add(def);
            }
            return list;
        }

        /// <summary>
        /// Groups are added in a fixed order, each starting after the previous one finishes
        /// spawning plus a gap. Later nights and later levels add more of each enemy.
        /// </summary>
        static NightDefinition Night(int lvl, int n, int total)
        {
            var night = new NightDefinition();
            float t = 0f;
            // A local helper that captures night and t. It stamps the group with the current t as
            // its delay, then advances t by count times interval plus the gap. On level 1, night
            // 0, the first group sends 7 zombies every 1.5 s from 0, so t becomes 14.5 and the
            // second zombie group of 5 starts there.
            void G(string id, int count, float interval, float gap)
            {
                // An empty group is skipped without moving t, so its gap is not added either.
                if (count <= 0) return;
                // Entrance -1 makes WaveSpawner pick a random entrance per group, with a 35%
                // per-enemy reroll.
                night.groups.Add(new WaveGroup { enemyId = id, count = count, interval = interval, delay = t, entrance = -1 });
                t += count * interval + gap;
            }
            // The interval shrinks by 0.1 s per level from 1.6, giving 1.5 on level 1 and 0.8 on
            // level 8. The 0.5 floor is never reached within eight levels.
            G("zumbi", 5 + lvl * 2 + n * 3, Mathf.Max(0.5f, 1.6f - lvl * 0.1f), 4f);
            // Mutants start on level 2 with one, plus one more per later night.
            if (lvl >= 2) G("mutante", (lvl - 1) + n, 3.5f, 5f);
            if (lvl >= 3) G("soldado", 1 + lvl + n, 2.2f, 4f);
            // Integer division keeps airships few: 1 on level 3 night 0, and 4 on level 8 night 3.
            if (lvl >= 3) G("nave", 1 + (lvl - 3) / 2 + n / 2, 6f, 3f);
            G("zumbi", 3 + lvl * 2 + n * 2, 0.8f, 5f);
            // Robots begin on level 4 with one, adding one per level and one per two nights.
            if (lvl >= 4) G("robo", lvl - 3 + n / 2, 6f, 6f);
            if (lvl >= 5) G("soldado", lvl + n, 1.6f, 3f);
            // Only the last night of level 8 adds the single commander, after every other group.
            if (lvl == 8 && n == total - 1) G("comandante", 1, 1f, 0f);
            return night;
        }
    }
}
