using SelvaNex;
using UnityEngine;
using Xunit;

[Collection("World")]
public class FighterTests
{
    // A brain that asks the same command every frame.
    class Fixed : IFighterBrain
    {
        public FighterCommand c;
        public FighterCommand Tick(Fighter f) => c;
    }

    static Fighter Make(int team, Vector3 pos, IFighterBrain brain = null)
    {
        var go = new GameObject("f");
        go.transform.position = pos;
        var f = go.AddComponent<Fighter>();
        f.Init("t" + team, team, Color.white, CharacterLook.Random(), 0, brain);
        return f;
    }

    // Hits land only on living fighters of another team; damage scales by damageTakenMult and
    // at zero health the fighter dies with its killer remembered.
    [Theory]
    [InlineData(2, 30f, 1f, true, 70f)]
    [InlineData(1, 30f, 1f, false, 100f)]
    [InlineData(2, 30f, 0.5f, true, 85f)]
    [InlineData(2, 150f, 1f, true, 0f)]
    public void HitRules(int attackerTeam, float dmg, float takenMult, bool lands, float hpAfter)
    {
        var a = Make(attackerTeam, new Vector3(-50f, 0f, 0f));
        var v = Make(1, Vector3.zero);
        v.maxHp = 100f; v.hp = 100f; v.damageTakenMult = takenMult;
        Assert.Equal(lands, v.TakeHit(Combat.Hit(dmg, 0f, Color.red) with { attacker = a }));
        Assert.Equal(hpAfter, Mathf.Max(0f, v.hp), 3);
        if (hpAfter > 0f) return;
        Assert.False(v.IsAlive);
        Assert.Same(a, v.lastAttacker);
        Assert.False(v.TakeHit(Combat.Hit(5f, 0f, Color.red) with { attacker = a }));
    }

    // A monster takes its def's name, health grown by its level, and a team of its own.
    [Fact]
    public void MonsterFromDef()
    {
        var def = MonsterDefs.Get(MonsterDefs.BossId);
        var m = new GameObject("m").AddComponent<Fighter>();
        m.InitMonster(def, 3, null);
        Assert.True(m.isMonster && m.isBoss);
        Assert.Same(def, m.monsterDef);
        Assert.Equal(def.hp * 1.3f, m.maxHp, 2);
        Assert.Equal(m.maxHp, m.hp);
        Assert.Equal(def.radius * def.scale, m.bodyRadius, 3);
        Assert.NotEqual(Make(0, Vector3.zero).team, m.team);
    }

    // The brain's command moves the fighter at its weapon's speed and its basic attack hits an
    // enemy in front through the arena's fighter list; a stunned fighter stays put.
    [Fact]
    public void BrainMovesAndAttacks()
    {
        var brain = new Fixed { c = new FighterCommand { move = Vector3.right } };
        var f = Make(1, Vector3.zero, brain);
        var e = Make(2, new Vector3(30f, 0f, 0f));
        var mm = new GameObject("mm").AddComponent<MatchManager>();
        mm.fighters.Add(f); mm.fighters.Add(e);
        EngineLoop.Frame();
        float x0 = f.transform.position.x;
        for (int i = 0; i < 30; i++) EngineLoop.Frame();
        Assert.Equal(f.weapon.MoveSpeed, f.transform.position.x - x0, 1);

        e.transform.position = f.transform.position + Vector3.right * 1.5f;
        brain.c = new FighterCommand { aim = Vector3.right, basic = true };
        EngineLoop.Frame();
        Assert.True(e.hp < e.maxHp);

        f.stunTimer = 2f;
        brain.c = new FighterCommand { move = Vector3.right };
        var p = f.transform.position;
        for (int i = 0; i < 10; i++) EngineLoop.Frame();
        Assert.Equal(p, f.transform.position);
        Object.Destroy(mm.gameObject);
    }
}
