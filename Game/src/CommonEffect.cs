/*
 * Plays a texture's frames once as an additive mesh effect: each LateUpdate advances DrawIndex,
 * and the object destroys itself once DrawIndex exceeds Texture.Count.
 */
using System;
using UnityEngine;

using MelbeFen;
using MelbeFen.Object;

//
// 通常のエフェクトをポンと出すクラス
//

// メッシュ
class CommonEffect : MeshObject
{
	protected override void Start()
	{
		base.Start();

		if( Texture == null )
		{
			Destroy( gameObject );
		}

		ShaderType = MelbeFen.Graphics.ShaderMgr.ShaderTypeId.Add;

	}

	protected override void LateUpdate()
	{
		base.LateUpdate();

		// 描画インデックスを変える
		DrawIndex++;

		// もし枚数を超えた場合はエフェクト削除
		if( Texture == null || Texture.Count < DrawIndex )
		{
			Destroy( gameObject );
		}
	}
}
