/*
 * Drives the mod's unit abilities and weapon behaviours end to end. Each test starts the plugin or
 * a bare world through Host, builds units and bundled prefabs, and advances frames with
 * Engine.Step. It then triggers the behaviour through DoMove, DoEffect, a collision or an event,
 * and asserts on the components, teams and effects left behind. A frame is stepped after setup so
 * the behaviours' own start-up work runs before anything is triggered. Another is stepped after a
 * trigger so that spawned or destroyed objects show. The Dwarf helper builds the weapon layout
 * that both hammer tests share.
 */
using System.Collections.Generic;
using System.Linq;
using AlnoLio;
using Landfall.TABS;
using UnityEngine;
using Xunit;

public class BehaviourTests
{
    [Fact]
    public void Stone_is_thrown_and_on_collision_leaves_its_hit_effect_with_its_team()
    {
        Host.StartPlugin();
        var giant = Host.NewUnit(Team.Blue);
        // The ability is parented under the giant. The step below lets its setup run, after which
        // Hand must carry a RangeWeapon bound to the giant's data with an empty sound reference,
        // plus a ShootPosition.
        var ability = Object.Instantiate(Host.Bundled("熔岩发射"), giant.transform);
        var hand = Host.Child(ability, "Hand");
        Engine.Step();
        var range = hand.GetComponent<RangeWeapon>();
        Assert.Equal(("", giant.data), (range.SoundRef, range.connectedData));
        Assert.NotNull(hand.GetComponent<ShootPosition>());

        var enemy = Host.NewUnit(Team.Red);
        // The enemy sits 5 units along +z from the origin, so the thrown stone must face straight
        // down +z, which the rotation assert checks as LookRotation of (0, 0, 1).
        enemy.data.mainRig.position = new Vector3(0, 0, 5);
        ability.GetComponent<StoneThrower>().DoMove(null, enemy.data.mainRig, enemy.data);
        var stone = Object.FindObjectOfType<ProjectileEntity>().gameObject;
        Assert.Equal((Team.Blue, Quaternion.LookRotation(new Vector3(0, 0, 1))), (stone.GetComponent<TeamHolder>().team, stone.transform.rotation));
        Engine.Step();
        // A default Collision is enough to fire the stone's collision handler. One frame later the
        // stone itself is gone.
        stone.GetComponent<CollisionEvent>().OnCollisionEnter(new Collision());
        Engine.Step();
        // A destroyed Unity object converts to false, so this checks that the stone was removed
        // rather than merely disabled.
        Assert.False(stone);
        // With the stone gone, the hit effect is the TeamHolder found here, and it must have
        // inherited the thrower's Blue team.
        var hit = Object.FindObjectOfType<TeamHolder>();
        Assert.Equal(("E攻击效果 - 副本(Clone)", Team.Blue), (hit.name, hit.team));
    }

    [Fact]
    public void AddPos_moves_its_object_once_and_resets_its_rotation()
    {
        Host.NewWorld();
        var stone = new GameObject("Stone");
        stone.transform.position = new Vector3(1, 2, 3);
        stone.transform.rotation = Quaternion.LookRotation(new Vector3(1, 0, 0));
        stone.AddComponent<StoneThrower.AddPos>().vector3 = new Vector3(0, 1, 0);
        // Two frames are stepped so that a second application of the offset would show: (1, 2, 3)
        // plus (0, 1, 0) must end at (1, 3, 3), not (1, 4, 3).
        Engine.Step();
        Engine.Step();
        Assert.Equal(new Vector3(1, 3, 3), stone.transform.position);
        Assert.Equal(Quaternion.identity, stone.transform.rotation);
    }

    [Fact]
    public void Fire_on_the_unit_turns_into_flames_and_an_explosion()
    {
        Host.StartPlugin();
        var unit = Host.NewUnit(Team.Red);
        var eye = Host.Child(unit.gameObject, "Eye");
        eye.AddComponent<GooglyEye>();
        var rage = Object.Instantiate(Host.Bundled("红温"), unit.transform);
        var particles = rage.AddComponent<ParticleSystem>();
        rage.AddComponent<CountEvent>();
        var explosion = rage.AddComponent<Explosion>();
        // An E_Stun effect is already on the unit before the frames run. The idle particles and
        // childless eye asserted next show that this effect does not set off the rage.
        Host.Child(unit.gameObject, "E_Stun").AddComponent<UnitEffectBase>();
        Engine.Step();
        Engine.Step();
        Assert.Equal((false, 0), (particles.isPlaying, eye.transform.childCount));

        // Adding an E_Fire effect is what triggers the rage. After two frames the fire effect is
        // destroyed, a flame object sits under the eye, the particles play and the explosion has
        // gone off.
        var fire = Host.Child(unit.gameObject, "E_Fire");
        fire.AddComponent<UnitEffectBase>();
        Engine.Step();
        Engine.Step();
        Assert.False(fire);
        Assert.Equal("火(Clone)", eye.transform.GetChild(0).name);
        Assert.True(particles.isPlaying && explosion.exploded);
        // After firing, the rage object no longer carries a DoMoveWhenEffect component.
        Assert.Null(rage.GetComponent<DoMoveWhenEffect>());
    }

    /// <summary>
    /// Builds a Blue unit whose right melee weapon is the given prefab, with Power and Heal
    /// particles, an Explosion with Fire and Smoke particles, and a three-material Mesh. It then
    /// spawns the mode switcher and steps one frame so its setup runs.
    /// </summary>
    static (Unit, GameObject weapon, HammerChageMode) Dwarf(GameObject hammerPrefab)
    {
        var unit = Host.NewUnit(Team.Blue);
        var weapon = Object.Instantiate(hammerPrefab, unit.transform);
        unit.gameObject.AddComponent<WeaponHandler>().rightWeapon = weapon.AddComponent<MeleeWeapon>();
        weapon.AddComponent<CollisionWeapon>();
        // Child order matters: the hammer test reads Explosion as child 2 and Mesh as child 3,
        // which holds only if the prefab brings no children of its own.
        Host.Child(weapon, "Power").AddComponent<ParticleSystem>();
        Host.Child(weapon, "Heal").AddComponent<ParticleSystem>();
        var explosion = Host.Child(weapon, "Explosion");
        explosion.AddComponent<Explosion>();
        Host.Child(explosion, "Fire").AddComponent<ParticleSystem>();
        Host.Child(explosion, "Smoke").AddComponent<ParticleSystem>();
        var standard = Shader.Find("Standard");
        // Three material slots are needed because the mode colour is read back from slot 1.
        Host.Child(weapon, "Mesh").AddComponent<MeshRenderer>().materials = new[] { new Material(standard), new Material(standard), new Material(standard) };
        var hammer = Object.Instantiate(Host.Bundled("锤子形态切换"), unit.transform).GetComponent<HammerChageMode>();
        Engine.Step();
        return (unit, weapon, hammer);
    }

    [Fact]
    public void Hammer_switches_between_attack_and_heal()
    {
        Host.StartPlugin();
        // The first pick is random: fresh hammers until each mode has come first.
        var firstModes = new HashSet<HammerChageMode.Mode>();
        for (int tries = 0; tries < 64 && firstModes.Count < 2; tries++)
        {
            var (unit, weapon, hammer) = Dwarf(Host.Bundled("重装战锤"));
            var hit = weapon.GetComponent<CollisionWeapon>();
            // Two moves per hammer, each of which must flip the mode, so every hammer passes
            // through both branches below.
            for (int i = 0; i < 2; i++)
            {
                var before = hammer.mode;
                hammer.DoMove(null, null, null);
                Assert.NotEqual(before, hammer.mode);
                if (i == 0) firstModes.Add(hammer.mode);
                var slot1 = weapon.transform.GetChild(3).GetComponent<MeshRenderer>().materials[1];
                if (hammer.mode == HammerChageMode.Mode.Attack)
                {
                    // Attack mode means damage 400, slot 1 red and Power playing. A hit then sets
                    // off the explosion and every particle system under it.
                    Assert.Equal((400f, hammer.red, true), (hit.damage, slot1, weapon.transform.Find("Power").GetComponent<ParticleSystem>().isPlaying));
                    hit.dealDamageEvent.Invoke();
                    Assert.True(weapon.GetComponentInChildren<Explosion>().exploded);
                    Assert.All(weapon.transform.GetChild(2).GetComponentsInChildren<ParticleSystem>(), p => Assert.True(p.isPlaying));
                }
                else
                {
                    Assert.Equal((250f, hammer.green, true), (hit.damage, slot1, weapon.transform.Find("Heal").GetComponent<ParticleSystem>().isPlaying));
                    // Heal mode leaves exactly one Blue effect on the unit, already at count 2,
                    // and the hit raises it to 3.
                    var heal = Assert.Single(unit.GetComponentsInChildren<UnitEffectBase>());
                    Assert.Equal((2, Team.Blue), (heal.effectCount, heal.GetComponent<TeamHolder>().team));
                    hit.dealDamageEvent.Invoke();
                    Assert.Equal(3, heal.effectCount);
                }
            }
        }
        Assert.Equal(2, firstModes.Count);
    }

    [Fact]
    public void Hammer_move_removes_itself_from_a_weapon_without_CanChangeMode()
    {
        Host.StartPlugin();
        // With a bare GameObject as the weapon, the mode switcher removes itself during the frame
        // Dwarf steps, so the returned reference compares false.
        var (_, _, hammer) = Dwarf(new GameObject("Plain hammer"));
        Assert.False(hammer);
    }

    [Fact]
    public void AddEffectToTarget_spawns_the_effect_with_its_team_or_pings_the_one_there()
    {
        Host.StartPlugin();
        var caster = Host.NewUnit(Team.Blue);
        var move = Host.Child(caster.gameObject, "Curse").AddComponent<AddEffectToTarget>();
        move.effect = Host.Bundled("E_眩晕");
        var target = Host.NewUnit(Team.Red);
        // The first move spawns the effect on the target with the caster's Blue team and both
        // counts at 1. The second move finds that effect and only pings it, so effectCount stays 1
        // while pingCount goes to 2.
        move.DoMove(null, target.data.mainRig, target.data);
        var effect = Assert.Single(target.GetComponentsInChildren<UnitEffectBase>());
        Assert.Equal((Team.Blue, 1, 1), (effect.GetComponent<TeamHolder>().team, effect.effectCount, effect.pingCount));
        move.DoMove(null, target.data.mainRig, target.data);
        Assert.Same(effect, Assert.Single(target.GetComponentsInChildren<UnitEffectBase>()));
        Assert.Equal((1, 2), (effect.effectCount, effect.pingCount));
    }

    [Fact]
    public void WeaponAddEffectPoss_applies_by_chance_and_skips_team_mates()
    {
        Host.StartPlugin();
        var attacker = Host.NewUnit(Team.Blue);
        var fist = Object.Instantiate(Host.Bundled("角斗士拳"), attacker.transform).GetComponent<WeaponAddEffectPoss>();
        var enemy = Host.NewUnit(Team.Red);
        var mate = Host.NewUnit(Team.Blue);
        // With poss 0 nothing applies. With poss 100 the roll always succeeds, so the only thing
        // that keeps the team mate clear is ignoreTeamMates.
        fist.poss = 0;
        fist.DoEffect(enemy.transform, new Collision());
        Assert.Null(enemy.GetComponentInChildren<UnitEffectBase>());

        fist.poss = 100;
        fist.ignoreTeamMates = true;
        fist.DoEffect(mate.transform, new Collision());
        Assert.Null(mate.GetComponentInChildren<UnitEffectBase>());
        // Two hits on the enemy still leave a single effect, with effectCount and pingCount both
        // at 1.
        fist.DoEffect(enemy.transform, new Collision());
        fist.DoEffect(enemy.transform, new Collision());
        var effect = Assert.Single(enemy.GetComponentsInChildren<UnitEffectBase>());
        Assert.Equal(("E_眩晕(Clone)", 1, 1), (effect.name, effect.effectCount, effect.pingCount));
    }

    [Fact]
    public void WeaponTrail_emits_both_trails_while_the_weapon_swings()
    {
        Host.NewWorld();
        var sword = new GameObject("Sword");
        var melee = sword.AddComponent<MeleeWeapon>();
        sword.AddComponent<WeaponTrail>();
        var trails = new[] { Host.Child(sword, "Edge").AddComponent<TrailRenderer>(), Host.Child(sword, "Tip").AddComponent<TrailRenderer>() };
        // Both TrailRenderers under the sword follow isSwinging on the next stepped frame, turning
        // on and then off again.
        melee.isSwinging = true;
        Engine.Step();
        Assert.All(trails, t => Assert.True(t.emitting));
        melee.isSwinging = false;
        Engine.Step();
        Assert.All(trails, t => Assert.False(t.emitting));
    }
}
