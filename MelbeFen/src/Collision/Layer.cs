/*
 * Fixed physics layer numbers, a bit-mask helper, and the setup of which character layers ignore
 * each other.
 */
using UnityEngine;

namespace MelbeFen.Collision
{
	class Layer
	{
		public static int GetLayerMask(LayerId layer)
		{
			// Example: Floor (10) gives 1 << 10 = 1024.
			return 1 << (int)layer;
		}

		public enum LayerId
		{
			Character = 8,                         // キャラ x 衝突しない相手
			CharacterTrough = 9,				//キャラクター通り抜け床
			Floor = 10,                         // 床側
			Particle = 11,	//パーティクル専用
			Collision = 12,						// 汎用当たり判定
		}

		// レイヤーの設定
		public static void Setup()
		{
			// Characters never collide with each other; characters on the through layer collide
			// with neither layer.
			Physics2D.IgnoreLayerCollision((int)LayerId.Character, (int)LayerId.Character, true);	//キャラ/キャラ
			Physics2D.IgnoreLayerCollision((int)LayerId.CharacterTrough, (int)LayerId.Character, true);	//キャラ通り抜け/キャラ
			Physics2D.IgnoreLayerCollision((int)LayerId.CharacterTrough, (int)LayerId.CharacterTrough, true);	//キャラ通り抜け/キャラ通り抜け

		}
	}
}
