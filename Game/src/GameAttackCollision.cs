/*
 * Attack collision that, when IsIgnoreBindedDoll is true, refuses hits on colliders whose DollBase
 * is binding or bound; every other hit is allowed.
 */
using UnityEngine;

using MelbeFen.Collision;
using MelbeFen;

public class GameAttackCollision : AttackCollision
{
	public bool IsIgnoreBindedDoll = true;
	public bool IsAutoMotion = true;

	protected override bool isEnableHit_(CollisionRigidBody receiver, Collider2D other)
	{
		if(IsIgnoreBindedDoll)
		{
			DollBase other_obj = other.GetComponent<DollBase>();
			if (other_obj)
			{
				if (other_obj.IsBind || other_obj.IsBinded)
				{
					return false;
				}
			}
		}

		return true;
	}
}
