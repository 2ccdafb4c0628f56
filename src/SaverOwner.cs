/*
 * Owns two save stores, local and global, each configured by a serialized DataSaverData. Each
 * store is served by a DataSaver component created on first access under a root GameObject that is
 * kept across scene loads. Level and world stores are sub-savers of the local one, and GetSaver
 * resolves slash paths such as "/local/a/b" against these four roots. Loading and saving fan out
 * to both stores, either synchronously or as signalled work whose two callbacks are counted before
 * the caller's callback runs. OnGatherData runs before saves so listeners can push their state,
 * and OnReloadData runs after loads so they can pull it back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[PersistentScriptableObject]
public class SaverOwner : ScriptableObject
{
	[SerializeField]
	private DataSaverData _localStorage = null;
	[SerializeField]
	private DataSaverData _globalStorage = null;
	
	private Transform worldRoot;
	
	private DataSaver local = null;
	private DataSaver global = null;
	
	public delegate void OnLoadFunc();
	public event OnLoadFunc OnReloadData;
	public delegate void OnRequestFunc();
	public event OnRequestFunc OnGatherData;
	
	private LevelRoot levelRoot = null;
	
	public bool IsReady
	{
		get{
			// True once the root object exists, which happens the first time a configured local or
			// global store is built.
			return worldRoot != null;
		}
	}
	
	private Transform WorldRoot
	{
		get{
			// Unity's null check also treats a destroyed object as null, so a lost root is
			// rebuilt. The root's listener saves without threading when the application quits.
			if( worldRoot == null )
			{
				var world = new GameObject( this.name );
				worldRoot = world.transform;
				var el = world.AddComponent<UnityEventListener>();
				el.OnApplicationQuitHook += () => { SaveAll(false); };
				
				GameObject.DontDestroyOnLoad( world );
			}
			return worldRoot;
		}
	}
	
	private LevelRoot LevelRoot
	{
		get {
			// A destroyed LevelRoot compares equal to null, which triggers a new search.
			if( levelRoot == null )
				levelRoot = GameObject.FindObjectOfType<LevelRoot>();
			return levelRoot;
		}
	}
	
	private DataSaver MakeNewSaver( string name, DataSaverData data )
	{
		var rt = new GameObject( name );
		rt.transform.parent = WorldRoot;
		var rd = rt.AddComponent<DataSaver>();
		rd.SetRoot( data );
		return rd;
	}

	public IDataSaver LocalStorage
	{
		get {
			// With no configuration the Dummy saver is returned and nothing is cached, so the
			// check repeats on every access; GlobalStorage below works the same way.
			if( local == null ) 
			{
				if( _localStorage == null )
					return RealDataSaver.Dummy;
				local = MakeNewSaver( "Local", _localStorage );
			}
			return local; 
		}
	}
	public IDataSaver GlobalStorage
	{
		get {
			if( global == null )
			{ 
				if( _globalStorage == null )
					return RealDataSaver.Dummy;
				global = MakeNewSaver( "Global", _globalStorage ); 
			}
			return global;
		}
	}
	public IDataSaver LevelStorage
	{
		get { 
			var root = LevelRoot;
			// Per-level data lives at local/levels/<level name>; with no LevelRoot in the scene
			// the Dummy saver is used.
			return root != null ? LocalStorage.GetLocalSaver("levels").GetLocalSaver( LevelRoot.LevelData.LevelName ) : RealDataSaver.Dummy;
		}
	}
	public IDataSaver WorldStorage
	{
		get{ return LocalStorage.GetLocalSaver( "world" ); }
	}
	
	public string LocalFileName
	{
		get { return _localStorage.GetSaver().Name; }
	}
	
	public List<DataIOBase.SaveFileData> GetAvailableLocalSavers()
	{
		if( _localStorage == null )
			return new List<DataIOBase.SaveFileData>();
		return _localStorage.GetAvailableSavers();
	}
	
	public string GetUniqueLocalSavePath()
	{
		if( _localStorage == null )
			return null;
		
		return _localStorage.GetFreeSavePath();
	}
	
	public byte[] GetLocalThumbnail()
	{
		if( _localStorage == null )
			return null;
		return _localStorage.GetThumbnail();
	}
	
	public string GetLocalThumbnailPath()
	{
		if( _localStorage == null )
			return null;
		return _localStorage.GetThumbnailPath();
	}
	
	public string GetThumbnailPathForPath( string path )
	{
		return DataSaverData.MakeThumbnailPath( path );
	}
	
	#region data reading/loading
	public delegate void OnRequestFinished( bool succ, string message );
	
	public void LoadAll( bool startup, DataSaver.OnDoneFunc onDone = null )
	{
		// On startup, or before the root exists, both stores are read synchronously; otherwise
		// reads are signalled and their completions counted.
		if( startup || worldRoot == null )
		{
			try{
				LocalStorage.Read();
				GlobalStorage.Read();
				if( OnReloadData != null ) OnReloadData();
				if( onDone != null )
					onDone( true, null );
			}catch( Exception ex ){
				Debug.LogError( "Error reading " +this.name+" save data: " + ex.Message + '\n' + ex.StackTrace );
				if( onDone != null )
					onDone( false, ex.Message + '\n' + ex.StackTrace );
			}
		}
		else
		{
			// count starts at the number of stores. Each callback lowers it, ANDs in its success
			// and appends its message, and the second callback fires OnReloadData and onDone, or
			// logs the failure when no onDone was given.
			int count = 2;
			bool succ = true;
			string message = null;
			DataSaver.OnDoneFunc each = delegate(bool s, string msg){
				count --;
				succ &= s;
				if( message == null )
					message = msg;
				else if( msg != null )
					message += msg;
				if( count == 0 )
				{
					if( OnReloadData != null ) OnReloadData();
					if( onDone != null )
						onDone( succ, message );
					else if( !succ )
					{
						Debug.LogError( "Error loading "+this.name+" save data: " + message );
					}
				}
			};
			
			LocalStorage.SignalRead( each );
			GlobalStorage.SignalRead( each );
		}
	}
	
	/// <summary>
	/// Points the local configuration at another file and re-reads it synchronously.
	/// </summary>
	public void LoadLocalFromFile( string path )
	{
		if( _localStorage != null )
		{
			_localStorage.SetSaveFileName( path );
			LocalStorage.Read();
		}
	}
	
	public void ResetLocalSaver()
	{
		if( _localStorage != null )
		{
			_localStorage.SetSaveFileName( null );
			LocalStorage.Read();
		}
	}
	#endregion
	
	private void GatherSaveData()
	{
		// A throwing listener is logged and swallowed so the save still goes ahead.
		if( OnGatherData != null ) {
			try {
				OnGatherData();
			} catch( Exception ex ) {
				Debug.LogError( "Error in GatherData callback: " + ex.Message + '\n' + ex.StackTrace );
			}
		}
	}
	
	public void SaveAll( bool thread = true, DataSaver.OnDoneFunc onDone = null )
	{
		GatherSaveData();
		
		// The current IO can refuse threading, in which case the write runs synchronously.
		if( thread && !DataFileIO.GetCurrentIO().Threadable )
			thread = false;
		
		if( !thread )
		{
			try{
				LocalStorage.Write();
				GlobalStorage.Write();
				if( _localStorage != null )
					_localStorage.SaveThumbnail();
				if( onDone != null )
					onDone( true, null );
			}catch( Exception ex ) {
				Debug.LogError( "Error writing save data: " + ex.Message + '\n' + ex.StackTrace );
				if( onDone != null )
					onDone( false, "Error writing save data: " + ex.Message + '\n' + ex.StackTrace );
			}
		}
		else
		{
			if( onDone != null )
			{
				int count = 2;
				bool succ = true;
				string message = null;
				DataSaver.OnDoneFunc each = delegate(bool s, string msg){
					count --;
					succ &= s;
					if( message == null )
						message = msg;
					else if( msg != null )
						message += msg;
					if( count == 0 )
						onDone( succ, message );
				};
				LocalStorage.SignalWrite( each );
				GlobalStorage.SignalWrite( each );
			}
			else
			{
				LocalStorage.SignalWrite( null );
				GlobalStorage.SignalWrite( null );
			}
			// The thumbnail is saved right after the writes are signalled, not after they
			// complete.
			if( _localStorage != null )
				_localStorage.SaveThumbnail();
		}
	}
	
	public void SaveGlobal()
	{
		GatherSaveData();
		GlobalStorage.Write();
	}
	
	public void SaveLocal( bool withThumb = false, bool threaded = true )
	{
		GatherSaveData();
		// Falls back to a synchronous write when threading is off or unsupported; the threaded
		// path only logs its outcome.
		if( !threaded || !DataFileIO.GetCurrentIO().Threadable )
		{
			LocalStorage.Write();
		}
		else
		{
			DataSaver.OnDoneFunc done = delegate(bool s, string msg){ Debug.Log("LocalData saved, success: " + s + ", msg: " + msg); };
			LocalStorage.SignalWrite( done );
		}
		
		if( withThumb && _localStorage != null )
			_localStorage.SaveThumbnail();
	}
	
	// If weak is true, then don't create the data saver if it doesn't exist.
	public IDataSaver GetSaver( string path, bool weak = false )
	{
		// Paths must be absolute, and a trailing slash is dropped. E.g. "/local/player/stats"
		// finds the second slash at 6, gives root "local" and resolves "player/stats" under
		// LocalStorage; "/global" has no second slash and returns GlobalStorage itself.
		if( path.Length < 1 || path[0] != '/' ) {
			Debug.LogWarning( "Invalid saver path, no root: " + path );
			return null;
		}
		
		if( path[path.Length - 1] == '/' )
			path = path.Substring( 0, path.Length - 1 );
		
		// Get root path part
		int slp2 = path.IndexOf( '/', 1 );
		string root = path.Substring( 1, slp2 > 0 ? slp2 - 1 : path.Length - 1 );
		
		IDataSaver rootSaver;
		if( root == "local" ) {
			rootSaver = LocalStorage;
		} else if( root == "global" ) {
			rootSaver = GlobalStorage;
		} else if( root == "world" ) {
			rootSaver = WorldStorage;
		} else if( root == "level" ) {
			rootSaver = LevelStorage;
		} else {
			Debug.LogWarning( "Invalid saver root: " + root + ", in path " + path );
			return null;
		}
		
		if( slp2 == -1 )
			return rootSaver;
		
		return GetSaverByPath( path.Substring( slp2 + 1 ), rootSaver, weak );
	}
	
	public IDataSaver GetSaverAndName( string path, out string leaf, bool weak = false )
	{
		string dirPath;
		SplitPathAndName( path, out dirPath, out leaf );
		return GetSaver( dirPath, weak );
	}
	
	public static IDataSaver GetSaverByPath( string path, IDataSaver root, bool weak = false )
	{
		// Walks one segment at a time; with weak set, the walk returns null at the first segment
		// that HasLocalSaver denies.
		string[] parts = path.Split('/');
		for( int i = 0; i < parts.Length; i++ )
		{
			if( weak && !root.HasLocalSaver(parts[i]) )
				return null;
			root = root.GetLocalSaver(parts[i]);
		}
		return root;
	}
	
	public static IDataSaver GetSaverAndNameByPath( string path, IDataSaver root, out string leaf, bool weak = false )
	{
		string dirPath;
		SplitPathAndName( path, out dirPath, out leaf );
		return GetSaverByPath( dirPath, root, weak );
	}
	
	public static void SplitPathAndName( string path, out string dir, out string leaf )
	{
		// Splits at the last '/': "/local/a/b" gives "/local/a" and "b"; without a slash the
		// directory is empty and the whole path is the leaf.
		int slsp = path.LastIndexOf('/');
		if( slsp != -1 )
		{
			dir = path.Substring( 0, slsp );
			leaf = path.Substring( slsp + 1 );
		}
		else
		{
			dir = String.Empty;
			leaf = path;
		}
	}
	
	/// <summary>
	/// Returns defValue when saver is null or lacks the key, so callers need not check either.
	/// </summary>
	public static bool LoadSaveData( string value, IDataSaver saver, bool defValue )
	{
		if( saver != null && saver.HasData( value ) )
			return saver.LoadBool( value );
		
		return defValue;
	}
	
	public static int LoadSaveData( string value, IDataSaver saver, int defValue )
	{
		if( saver != null && saver.HasData( value ) )
			return saver.LoadInt( value );
		
		return defValue;
	}
	
	public static float LoadSaveData( string value, IDataSaver saver, float defValue )
	{
		if( saver != null && saver.HasData( value ) )
			return saver.LoadFloat( value );
		
		return defValue;
	}
	
	public static string LoadSaveData( string value, IDataSaver saver, string defValue )
	{
		if( saver != null && saver.HasData( value ) )
			return saver.LoadData( value );
		
		return defValue;
	}
	
	/// <summary>
	/// The Store overloads forward to the matching typed save method of saver.
	/// </summary>
	public static void StoreSaveData( string name, IDataSaver saver, bool value )
	{
		saver.SaveBool( name, value );
	}
	
	public static void StoreSaveData( string name, IDataSaver saver, int value )
	{
		saver.SaveInt( name, value );
	}
	
	public static void StoreSaveData( string name, IDataSaver saver, float value )
	{
		saver.SaveFloat( name, value );
	}
	
	public static void StoreSaveData( string name, IDataSaver saver, string value )
	{
		saver.SaveData( name, value );
	}
}
