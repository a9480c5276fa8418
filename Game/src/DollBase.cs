using UnityEngine;

using MelbeFen.Collision;
using MelbeFen.Doll;

/// <summary>
/// The game's doll: life, team, hits and the struggle out of a bind, on top of DollObject.
/// Subclasses name their data folder under data/Doll/ and the height of the doll above its chara
/// point.
/// </summary>
public class DollBase : DollObject
{
	public enum TeamId
	{
		None = -1,
		Player,
		Enemy
	}

	/// <summary>
	/// A hit as DoDamage receives it, filled from the attack that touched MainCollision.
	/// </summary>
	public class DamageArg
	{
		public Vector2 Position;
		public Vector2 Vector;
		public float Damage;
		public bool IsAutoMotion = true;
		public bool IsAutoVoice = true;
	}

	/// <summary>
	/// Attacks (AttackCollision.Team) of the same team pass through.
	/// </summary>
	public TeamId Team { get; set; } = TeamId.None;

	public float HP { get; set; } = 100f;

	/// <summary>
	/// HP as it was when the doll started, so a subclass sets HP before base.Start.
	/// </summary>
	public float HPMax { get; private set; } = 100f;

	public bool IsDead { get { return HP <= 0f; } }

	/// <summary>
	/// No hit lands while set.
	/// </summary>
	public bool Invincible { get; set; }

	/// <summary>
	/// A bound doll's struggle count. It is freed when this reaches the sum of its binders'
	/// BindReleaseCount.
	/// </summary>
	public int BindCount { get; set; }
	public int BindReleaseCount { get; set; }

	/// <summary>
	/// The doll's position: the chara point raised by the chara-point offset.
	/// </summary>
	public Vector3 MainPosition { get { return MainCharaPoint.Position + CharaPointOffset; } }

	protected virtual string GetDataDirName()
	{
		return "DollBase";
	}

	protected virtual float GetCharaPointOffset()
	{
		return 0f;
	}

	protected override void Start()
	{
		HPMax = HP;
		CharaPointOffset = new Vector3(0f, GetCharaPointOffset(), 0f);

		base.Start();

		// Loaded after the physics objects exist, so they take the doll's name too.
		loadDoll(GetDataDirName());
	}

	protected override void LateUpdate()
	{
		// Freed after every Update of the frame: binders update their target from their own Update, and
		// must not lose it halfway.
		int releaseCount = 0;
		foreach(var binder in BindParent)
		{
			var doll = binder as DollBase;
			if(doll)
			{
				releaseCount += doll.BindReleaseCount;
			}
		}
		if(0 < releaseCount && releaseCount <= BindCount)
		{
			BindCount = 0;
			foreach(var binder in BindParent)
			{
				if(binder.BindTarget == this)
				{
					binder.unbindDoll(this);
				}
			}
		}

		base.LateUpdate();
	}

	protected virtual void DoDamage(DamageArg arg)
	{
		HP = Mathf.Max(0f, HP - arg.Damage);
	}

	/// <summary>
	/// Another team's attack becomes DoDamage, and Success sends the attacker's
	/// TriggerEnterReturnCallback. A GameAttackCollision with IsIgnoreBindedDoll passes through a
	/// binding or bound doll.
	/// </summary>
	protected override CollisionRigidBody.CallbackResult TriggerEnterCallback(Collider2D col)
	{
		var attack = col.GetComponent<AttackCollision>();
		var gameAttack = attack as GameAttackCollision;
		if(attack == null || attack.Team == (int)Team || Invincible
			|| (gameAttack != null && gameAttack.IsIgnoreBindedDoll && (IsBind || IsBinded)))
		{
			return base.TriggerEnterCallback(col);
		}

		DoDamage(new DamageArg()
		{
			Position = attack.Position,
			Vector = attack.Vector,
			Damage = attack.Damage,
			IsAutoMotion = gameAttack == null || gameAttack.IsAutoMotion
		});
		return CollisionRigidBody.CallbackResult.Success;
	}
}
