/*
 * Runs the SoraKH2 plug-in in a scene it builds itself, one text command at a time. The
 * constructor empties the scene and adds each BepInPlugin type of the SoraKH2 assembly as a
 * component, only once per process. It then builds a player master whose network user reads the
 * shared Rewired player, and instantiates the body prefab of the last survivor in SurvivorAPI. Run
 * hands each command to AddEnemy, Hit or Step and answers with Report. Step writes the inputs into
 * the body's InputBankTest and the Rewired player before each Engine.Step, and NoteSpawned uses
 * the seen set to list each new root object once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using EntityStates.SoraStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// The game's part: loads the plug-in as BepInEx would, spawns the survivor it registered as the
    /// local player's body, and runs the commands of README.md against that world.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// Static, so a later Host in the same process adds no plug-ins again; SurvivorAPI's static
        /// list still holds the survivor they registered.
        /// </summary>
        static bool pluginsLoaded;
        static readonly string[] Buttons = { "skill1", "skill2", "skill3", "skill4", "jump", "sprint" };

        public readonly GameObject Body;
        public readonly Rewired.Player Player = new Rewired.Player();
        public readonly List<GameObject> Enemies = new List<GameObject>();
        readonly float startTime;
        /// <summary>
        /// Roots present after construction, plus each one NoteSpawned has reported since; Add
        /// returning false is what keeps a root from being listed twice.
        /// </summary>
        readonly HashSet<GameObject> seen;
        readonly List<string> spawned = new List<string>();
        HashSet<int> heldActions = new HashSet<int>();

        public Host()
        {
            foreach (GameObject root in Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null)) Object.DestroyImmediate(root);
            if (!pluginsLoaded)
            {
                pluginsLoaded = true;
                foreach (Type type in Assembly.Load(new AssemblyName("SoraKH2")).GetTypes())
                    if (typeof(BaseUnityPlugin).IsAssignableFrom(type) && type.GetCustomAttribute<BepInPlugin>() is BepInPlugin plugin)
                        new GameObject(plugin.Name).AddComponent(type);
            }
            GameObject master = new GameObject("PlayerMaster");
            master.AddComponent<CharacterMaster>();
            // Code that starts from the body's master reaches, through this chain, the same Player
            // whose buttons Step sets.
            master.AddComponent<PlayerCharacterMasterController>().networkUser = new GameObject("NetworkUser").AddComponent<NetworkUser>();
            master.GetComponent<PlayerCharacterMasterController>().networkUser.inputPlayer = Player;
            // Last() takes the most recently registered survivor, placed at the origin, which lies
            // on the motor's ground plane y = 0.
            Body = Object.Instantiate(SurvivorAPI.SurvivorDefinitions.Last().bodyPrefab, Vector3.zero, Quaternion.identity);
            Body.GetComponent<CharacterBody>().master = master.GetComponent<CharacterMaster>();
            startTime = Time.fixedTime;
            // Taken after the body exists, so none of the setup objects is ever reported as
            // spawned.
            seen = new HashSet<GameObject>(Object.FindObjectsOfType<GameObject>());
        }

        public T Get<T>() => Body.GetComponent<T>();
        public Animator Animator => Get<ModelLocator>().modelTransform.GetComponent<Animator>();
        public CharacterModel Model => Get<ModelLocator>().modelTransform.GetComponent<CharacterModel>();

        /// <summary>Runs one command and gives the line to print after it.</summary>
        public string Run(string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                // Accepted forms are "enemy x y z", "hit damage" and "run seconds input...". A
                // known word with the wrong count of words falls through to "unknown command".
                if (words[0] == "enemy" && words.Length == 4) AddEnemy(new Vector3(Number(words[1]), Number(words[2]), Number(words[3])));
                else if (words[0] == "hit" && words.Length == 2) Hit(Number(words[1]));
                else if (words[0] == "run" && words.Length >= 2) Step(Number(words[1]), words.Skip(2).ToArray());
                else throw new FormatException("unknown command");
            }
            catch (FormatException e)
            {
                // Only FormatException becomes an error line. Step parses all its inputs before
                // the first step, so a bad input leaves the world unchanged.
                return $"error: can't read \"{line.Trim()}\": {e.Message}";
            }
            return Report();
        }

        /// <summary>
        /// Invariant culture reads "1.5" the same under any locale, and NumberStyles.Float also
        /// allows a sign and an exponent.
        /// </summary>
        static float Number(string word) => float.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);

        public GameObject AddEnemy(Vector3 position)
        {
            // entityPrecise is the layer that CharacterMotor and AttackLockOn search, so the enemy
            // blocks the body and can be locked on to.
            var enemy = new GameObject("Enemy") { layer = LayerIndex.entityPrecise.intVal };
            enemy.transform.position = position;
            // Must come before HealthComponent, whose Awake takes its starting health of 1000 from
            // this body.
            enemy.AddComponent<CharacterBody>().baseMaxHealth = 1000f;
            enemy.AddComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
            HurtBox hurtBox = enemy.AddComponent<HurtBox>();
            hurtBox.teamIndex = TeamIndex.Monster;
            hurtBox.hurtBoxGroup = enemy.AddComponent<HurtBoxGroup>();
            hurtBox.healthComponent = enemy.AddComponent<HealthComponent>();
            enemy.AddComponent<SphereCollider>().radius = 1f;
            Enemies.Add(enemy);
            return enemy;
        }

        void Hit(float damage)
        {
            // The enemy nearest the body becomes the attacker; with no enemy, the FormatException
            // becomes an error line.
            GameObject enemy = Enemies.OrderBy(e => (e.transform.position - Body.transform.position).magnitude).FirstOrDefault()
                ?? throw new FormatException("no enemy to hit with");
            // Going through TakeDamage lets receivers such as AerialDodgeHandler see the hit first
            // and reject it.
            Get<HealthComponent>().TakeDamage(new DamageInfo { damage = damage, attacker = enemy, position = Body.transform.position });
        }

        /// <summary>Steps the world for that long, holding the inputs; a held button is pressed on the first step.</summary>
        void Step(float seconds, string[] inputs)
        {
            // "move:x,z" sets the direction (x, 0, z). The last one given wins, and without one
            // the body gets no movement input.
            var moveVector = Vector3.zero;
            var actions = new HashSet<int>();
            foreach (string input in inputs)
            {
                string[] parts = input.Split(':');
                if (parts[0] == "move" && parts.Length == 2 && parts[1].Split(',').Length == 2)
                    moveVector = new Vector3(Number(parts[1].Split(',')[0]), 0f, Number(parts[1].Split(',')[1]));
                else if (parts[0] == "action" && parts.Length == 2) actions.Add(int.Parse(parts[1], CultureInfo.InvariantCulture));
                else if (!Buttons.Contains(input)) throw new FormatException($"unknown input \"{input}\"");
            }
            InputBankTest bank = Get<InputBankTest>();
            // With a fixed step of 0.02 s, "run 0.5" gives 25 steps and "run 0.005" rounds to
            // none, leaving only the report.
            int steps = (int)Math.Round(seconds / Time.fixedDeltaTime);
            for (int i = 0; i < steps; i++)
            {
                bank.moveVector = moveVector;
                // Pushing the button up first on step 0 lets a button kept from the previous run
                // show justPressed again.
                Push(ref bank.skill1, inputs.Contains("skill1"), i == 0);
                Push(ref bank.skill2, inputs.Contains("skill2"), i == 0);
                Push(ref bank.skill3, inputs.Contains("skill3"), i == 0);
                Push(ref bank.skill4, inputs.Contains("skill4"), i == 0);
                Push(ref bank.jump, inputs.Contains("jump"), i == 0);
                Push(ref bank.sprint, inputs.Contains("sprint"), i == 0);
                // Step 0 also covers the previous run's actions, releasing those no longer listed
                // and pressing the rest again. For action 3 held in both runs, the false call and
                // then the true call make GetButtonDown true on step 0, and step 1's true call
                // makes it false. After step 0 the union is just this run's actions.
                foreach (int action in heldActions.Union(actions).ToArray())
                {
                    if (i == 0) Player.SetButton(action, false);
                    Player.SetButton(action, actions.Contains(action));
                }
                heldActions = actions;
                Engine.Step();
                // Checked after every step, so an object made and destroyed within one run is
                // still reported.
                NoteSpawned();
            }
        }

        static void Push(ref InputBankTest.ButtonState button, bool held, bool firstStep)
        {
            if (firstStep) button.PushState(false);
            button.PushState(held);
        }

        string Report()
        {
            var machines = Body.GetComponents<EntityStateMachine>().Select(m => $"{m.customName}={m.state?.GetType().Name ?? "-"}");
            string animations = string.Join(" | ", Animator.played);
            Animator.played.Clear();
            // Catches roots made by commands that run no steps, such as the Enemy added by
            // "enemy".
            NoteSpawned();
            string objects = string.Join(", ", spawned);
            spawned.Clear();
            ManaHandler mana = Get<ManaHandler>();
            // Slot 0's material and the controller name show which form ManaHandler last applied.
            return FormattableString.Invariant($"t={Time.fixedTime - startTime:0.00} {string.Join(" ", machines)} anim=[{animations}]") +
                FormattableString.Invariant($" pos={Body.transform.position} vel={Get<CharacterMotor>().velocity} grounded={Get<CharacterMotor>().isGrounded}") +
                FormattableString.Invariant($" form={mana.currentForm} mana={mana.mana:0.#} manaState={mana.manaState} drive={mana.driveAmount:0.#} health={Get<HealthComponent>().health:0.#}") +
                FormattableString.Invariant($" enemies=[{string.Join(", ", Enemies.Select(e => e.GetComponent<HealthComponent>().health.ToString("0.#", CultureInfo.InvariantCulture)))}]") +
                $" material={Model.baseRendererInfos[0].defaultMaterial?.name} controller={Animator.runtimeAnimatorController?.name}" +
                $" spawned=[{objects}]";
        }

        /// <summary>Notes each object spawned since the last look, even one that is gone by the next line.</summary>
        void NoteSpawned() => spawned.AddRange(Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null && seen.Add(g)).Select(Describe));

        /// <summary>
        /// Roots with a ProjectileDamage get position, facing and damage. Unity's bool conversion
        /// treats a missing component as false.
        /// </summary>
        static string Describe(GameObject spawned)
        {
            ProjectileDamage damage = spawned.GetComponent<ProjectileDamage>();
            return damage ? FormattableString.Invariant($"{spawned.name} at {spawned.transform.position} facing {spawned.transform.forward} damage {damage.damage:0.#}") : spawned.name;
        }
    }
}
