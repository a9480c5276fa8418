/*
 * Loads music clips once per path and plays them on a singleton that survives scene loads.
 * BgmDataCache maps each path to one shared BgmData, which fills its clip from a disk file through
 * UnityWebRequest or else from Resources. BgmMgr owns three AudioSources, maps its own keys to
 * cached BgmData, and plays or stops music on track 0.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Audio;
using System.Collections.Generic;
using System.IO;

namespace MelbeFen.Sound
{
	public class BgmDataCache
	{
		private static Dictionary<string, BgmData> mCache = new Dictionary<string, BgmData>();


		public static BgmData load( string key )
		{
			BgmData data = null;
			// A miss loads the data before caching it; a hit returns the shared instance without
			// reloading.
			if ( !mCache.TryGetValue( key, out data ) ) {
				data = new BgmData();
				data.load( key );

				mCache.Add( key, data );
			}

			return data;
		}
	};

	public class BgmData
	{
		AudioClip			mAudioClip;


	//--------------------------------------------------
	/// @brief		楽曲の読込
	/// @param[in] path		ファイルのパス（拡張子は除く）
	//--------------------------------------------------
		public bool load( string path )
		{
			MelbeFen.Debug.Logger.AddLog( "Bgm", "Load :" + path );

			// A file found on disk is fetched by a URL built from the parent of the project data
			// folder; otherwise the path is treated as a Resources path.
			if ( global::System.IO.File.Exists( path ) ) {
				string url = "file:///" + Application.dataPath + "/../" + path;
				UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip( url, AudioType.UNKNOWN );
				request.SendWebRequest();
				// Spins until the request finishes, so the clip is set by the time load returns.
				while( !request.isDone ) { /* 待機 */ }

				MelbeFen.Debug.Logger.AddLog( "Bgm", "Done. " + url );

				mAudioClip = ( ( DownloadHandlerAudioClip )request.downloadHandler ).audioClip;
				request.Dispose();
			}
			else {
				MelbeFen.Debug.Logger.AddLog( "Bgm", "Load From Resources" );
				
				// Resources.Load takes names without an extension, so "Bgm/title.ogg" becomes
				// "Bgm/title".
				string path_resource = Path.GetDirectoryName( path ) + "/" + Path.GetFileNameWithoutExtension( path );
				mAudioClip = Resources.Load( path_resource ) as AudioClip;
			}

			return true;
		}


	//--------------------------------------------------
	/// @brief		楽曲再生
	/// @param[in]	音源
	//--------------------------------------------------
		public void play( AudioSource source )
		{
			source.clip = mAudioClip;
			source.loop = true;
			source.Play();
		}


	//--------------------------------------------------
	/// @brief		楽曲停止
	/// @param[in]	音源
	//--------------------------------------------------
		public void stop( AudioSource source )
		{
			source.Stop();
		}
	};

	public class BgmMgr : MonoBehaviour
	{
		private const int cSize = 3;

		private List<AudioSource>		mSourceList	= new List<AudioSource>();

		public static BgmMgr instance;


		private float mVolume = 0.5f;
		public void setVolume( float volume )
		{
			mVolume = volume;

			foreach ( var source in mSourceList ) {
				source.volume = mVolume;
			}
		}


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

			// 音量反映
			setVolume( mVolume );
		}


	//--------------------------------------------------
	/// @brief		音源の取得
	/// @param[in]	track	音源番号
	/// @return		音源を返します
	//--------------------------------------------------
		public AudioSource getAudioSource( int track=0 )
		{
			// Valid tracks are 0 to 2; any other index makes the List indexer throw
			// ArgumentOutOfRangeException.
			return mSourceList[track];
		}


	//--------------------------------------------------
	/// @brief		楽曲 の読込
	/// @param[in] key		キー
	/// @param[in] path		ファイルパス（拡張子は除く
	//--------------------------------------------------
		private Dictionary<string, BgmData> mBgm = new Dictionary<string, BgmData>();
		public void loadSound( string key, string path )
		{
			// Keys given the same path share one cached BgmData, and reusing a key replaces its
			// mapping.
			mBgm[key] = BgmDataCache.load( path );
		}


	//--------------------------------------------------
	/// @brief		楽曲再生
	/// @param[in] key		キー
	//--------------------------------------------------
		public void playSound( string key )
		{
			// Unknown keys are ignored silently. Play always uses track 0, so starting a new piece
			// replaces whatever that track was playing.
			if ( mBgm.ContainsKey( key ) ) { mBgm[key].play( getAudioSource() ); }
		}


	//--------------------------------------------------
	/// @brief		楽曲停止
	/// @param[in] key		キー
	//--------------------------------------------------
		public void stopSound( string key )
		{
			if ( mBgm.ContainsKey( key ) ) { mBgm[key].stop( getAudioSource() ); }
		}
	};
}
