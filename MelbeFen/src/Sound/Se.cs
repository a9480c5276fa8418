/*
 * Loads sound effects once per path and plays them as one-shots spread over sixteen AudioSources
 * on a singleton that survives scene loads. SoundDataCache and SoundData work like the music
 * loader: a static cache keyed by path, and a clip read from disk by UnityWebRequest or from
 * Resources. SoundMgr maps keys to cached data, hands out sources in turn, and lowers each shot's
 * volume as more sources are busy. Update recounts the busy sources and clears the list of keys
 * already played, so it must run each frame for both limits to reset.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Audio;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using MelbeFen.Debug;
using Logger = MelbeFen.Debug.Logger;

namespace MelbeFen.Sound
{
	public class SoundDataCache
	{
		private static Dictionary<string, SoundData> mCache = new Dictionary<string, SoundData>();


		public static SoundData load( string key )
		{
			SoundData data = null;
			if ( !mCache.TryGetValue( key, out data ) ) {
				data = new SoundData();
				data.load( key );

				mCache.Add( key, data );
			}

			return data;
		}
	};

	public class SoundData
	{
		AudioClip			mAudioClip;


	//--------------------------------------------------
	/// @brief		サウンドの読込
	/// @param[in] path		ファイルのパス（拡張子は除く）
	//--------------------------------------------------
		public bool load( string path )
		{
			Logger.AddLog( "Sound", "Load :" + path );

			if ( global::System.IO.File.Exists( path ) ) {
				string url = "file:///" + Application.dataPath + "/../" + path;
				UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip( url, AudioType.UNKNOWN );
				request.SendWebRequest();
				while( !request.isDone ) { /* 待機 */ }

				Logger.AddLog( "Sound", "Done. " + url );

				mAudioClip = ( ( DownloadHandlerAudioClip )request.downloadHandler ).audioClip;
				request.Dispose();
			}
			else {
				Logger.AddLog( "Sound", "Load From Resources" );
				
				string path_resource = Path.GetDirectoryName( path ) + "/" + Path.GetFileNameWithoutExtension( path );
				mAudioClip = Resources.Load( path_resource ) as AudioClip;
			}

			return true;
		}


	//--------------------------------------------------
	/// @brief		サウンド再生
	/// @param[in]	音源
	//--------------------------------------------------
		public void play( AudioSource source, float volume )
		{
			// PlayOneShot lets several clips overlap on one source, so reusing a source does not
			// cut off an earlier shot.
			source.PlayOneShot( mAudioClip, volume );
		}
	};

	public class SoundMgr : MonoBehaviour
	{
		public static SoundMgr				instance;

		private const int cSize = 16;
		private List<AudioSource>			mSourceList		= new List<AudioSource>();
		private int							mCounter;


		public float Volume
		{
			get;
			set;
		} = 0.75f;

		public int PlayingNum
		{
			get;
			set;
		} = 0;


		void Awake()
		{
			// 唯一のインスタンス取得
			if ( instance == null ) {
				instance = this;
				DontDestroyOnLoad( gameObject );
			} else {
				Destroy( gameObject );
			}

			// 音源の生成
			for ( int i=0; i<cSize; ++i ) {
				mSourceList.Add( gameObject.AddComponent<AudioSource>() );
			}
		}


		void Update()
		{
			int playingNum = 0;
			foreach ( var source in mSourceList ) {
				if ( source.isPlaying ) {
					playingNum++;
				}
			}
			PlayingNum = playingNum;

			mPlayNowSound.Clear();
		}


	//--------------------------------------------------
	/// @brief		音源の取得
	/// @return		音源を返します
	//--------------------------------------------------
		public AudioSource getAudioSource()
		{
			// Interlocked.Increment returns the new counter, so the first call yields index 1 and
			// later calls cycle through all 16 sources.
			return mSourceList[ Interlocked.Increment( ref mCounter ) % cSize ];
		}


	//--------------------------------------------------
	/// @brief		サウンド の読込
	/// @param[in] key		キー
	/// @param[in] path		ファイルパス（拡張子は除く
	//--------------------------------------------------
		private Dictionary<string, SoundData> mSound = new Dictionary<string, SoundData>();
		public void loadSound( string key, string path )
		{
			mSound[key] = SoundDataCache.load( path );
		}


		/// <summary>
		/// Keys already played in the current frame; Update clears this list.
		/// </summary>
		private List<string>	mPlayNowSound	= new List<string>();
	//--------------------------------------------------
	/// @brief		サウンド再生
	/// @param[in] key		キー
	//--------------------------------------------------
		public void playSound( string key )
		{
			if ( mSound.ContainsKey( key ) ) {
				// 同一フレームで２つ以上のサウンドの再生を禁止
				if ( mPlayNowSound.Contains( key ) ) { return; }
				mPlayNowSound.Add( key );

				// With Volume 0.75 and 4 sources playing, rate is 12/16 = 0.75, so the shot plays
				// at 0.75 × 0.5625 ≈ 0.42. The post-increment counts this shot, so later shots in
				// the same frame come out quieter still, and at 16 the rate is 0.
				float rate = ( cSize - PlayingNum++ ) / ( float )cSize;
				mSound[key].play( getAudioSource(), Volume * (rate*rate) );
			}
			else {
				Logger.AddLog( "Sound", "サウンド[" + key + "]は存在しません。" );
			}
		}
	};
}
