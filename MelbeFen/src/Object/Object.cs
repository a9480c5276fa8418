using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
using System;
using MelbeFen.Sound;
using MelbeFen.Util;
using MelbeFen.Debug;
using MelbeFen.Controller;

namespace MelbeFen.Object
{
	//--------------------------------------------------
	/// @brief		オブジェクト共通
	//--------------------------------------------------
	public class CommonObject : MonoBehaviour
	{
		/// @brief		スピード
		public Vector2 Speed { get; set; } = new Vector2( 0.0f, 0.0f );


	//--------------------------------------------------
	/// @brief		サウンドを読込む
	/// @param[in] key		登録キー
	/// @param[in] path		ファイルパス（拡張子を除く）
	//--------------------------------------------------
		protected void loadSound( string key, string path )
		{
			SoundMgr.instance.loadSound( key, path );
		}


	//--------------------------------------------------
	/// @brief		サウンドを再生する
	/// @param[in] key		登録キー
	//--------------------------------------------------
		protected void playSound( string key )
		{
			SoundMgr.instance.playSound( key );
		}


	//--------------------------------------------------
	/// @brief		削除する
	//--------------------------------------------------
		protected void destroy()
		{
			Destroy( gameObject );
		}


	/// @name		更新関数


		/// @name		Awake Start Update FixedUpdate LateUpdate
		protected virtual void Awake() {}
		protected virtual void Start() {}
		protected virtual void Update() {}
		protected virtual void LateUpdate()
		{
			transform.Translate( Speed.x, Speed.y, 0.0f );
		}
	};

	//--------------------------------------------------
	/// @brief		図形オブジェクト
	//--------------------------------------------------
	public class DrawObjectBase : MonoBehaviour
	{
		/// @brief		位置
		public Vector3 Position { get; set; }

		/// @brief		角度
		public float Angle { get; set; }

		/// @brief		スケール値
		public Vector3 Scale { get; set; } = Vector3.one;

		/// @brief		色
		public Color Color { get; set; } = Color.white;

		/// @brief		描画順番
		public int DrawOrder { get; set; }

		/// @brief		描画Index
		public float DrawIndex { get; set; }


		/// @brief	左右反転した時（1.0fまたは-1.0f）
		public float RotateReversal
		{
			get { return transform.localScale.x; }
		}


		/// @name		更新関数


		/// @name		Awake Start Update
		protected virtual void Awake() {}
		protected virtual void Start()
		{
			updateStatus_();
		}
		protected virtual void LateUpdate()
		{
			updateStatus_();
		}


		/// @brief		ステータス更新
		private void updateStatus_()
		{
			// 位置
			transform.position = Position;

			// 角度
			transform.rotation = Quaternion.AngleAxis( Angle, RotateReversal*Vector3.forward );

			// 拡張
			transform.localScale = Scale;
		}
	};
}
