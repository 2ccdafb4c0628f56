using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// The in-memory saver behind DataSaver: values are kept as strings (invariant culture) under keys,
/// and local savers nest by name. Files are written and read by its owners, so the Signal, Write and
/// Read calls only report success. Missing keys read as "" or 0.
/// </summary>
public class RealDataSaver : IDataSaver
{
	/// <summary>
	/// A detached copy of a saver's values and nested frames; a frame's name equals its key.
	/// </summary>
	public class Data
	{
		public string name;
		public Dictionary<string, string> values = new Dictionary<string, string>();
		public Dictionary<string, Data> frames = new Dictionary<string, Data>();

		public Data( string name )
		{
			this.name = name;
		}
	}

	/// <summary>
	/// Accepts every call and keeps nothing; its local savers are itself.
	/// </summary>
	public static readonly RealDataSaver Dummy = new RealDataSaver( "dummy", true );

	private readonly string name;
	private readonly bool isDummy;
	private readonly object sync = new object();
	private Dictionary<string, string> values = new Dictionary<string, string>();
	private Dictionary<string, RealDataSaver> frames = new Dictionary<string, RealDataSaver>();

	public RealDataSaver( string name ) : this( name, false ) { }

	private RealDataSaver( string name, bool isDummy )
	{
		this.name = name;
		this.isDummy = isDummy;
	}

	public string Name { get { return name; } }

	public void SaveData( string key, string value )
	{
		if( isDummy ) return;
		lock( sync ) values[key] = value ?? "";
	}

	public void SaveBool( string key, bool value ) { SaveData( key, value ? "1" : "0" ); }

	public void SaveInt( string key, int value ) { SaveData( key, value.ToString( CultureInfo.InvariantCulture ) ); }

	public void SaveFloat( string key, float value ) { SaveData( key, value.ToString( "R", CultureInfo.InvariantCulture ) ); }

	public string LoadData( string key )
	{
		string value;
		lock( sync ) return values.TryGetValue( key, out value ) ? value : "";
	}

	public bool LoadBool( string key )
	{
		string value = LoadData( key );
		return value == "1" || value.ToLowerInvariant() == "true";
	}

	public int LoadInt( string key )
	{
		int value;
		return int.TryParse( LoadData( key ), NumberStyles.Integer, CultureInfo.InvariantCulture, out value ) ? value : 0;
	}

	public float LoadFloat( string key )
	{
		float value;
		return float.TryParse( LoadData( key ), NumberStyles.Float, CultureInfo.InvariantCulture, out value ) ? value : 0f;
	}

	public string[] GetAllDataKeys() { lock( sync ) return values.Keys.ToArray(); }

	public string[] GetLocalSaverNames() { lock( sync ) return frames.Keys.ToArray(); }

	public bool HasData( string key ) { lock( sync ) return values.ContainsKey( key ); }

	public bool HasLocalSaver( string name ) { lock( sync ) return frames.ContainsKey( name ); }

	public IDataSaver GetLocalSaver( string name )
	{
		if( isDummy ) return this;
		lock( sync )
		{
			RealDataSaver saver;
			if( !frames.TryGetValue( name, out saver ) )
				frames[name] = saver = new RealDataSaver( name );
			return saver;
		}
	}

	public IDataSaver GetEmptyLocalSaver( string name )
	{
		if( isDummy ) return this;
		lock( sync ) return frames[name] = new RealDataSaver( name );
	}

	public void ClearLocalSaver( string name ) { lock( sync ) frames.Remove( name ); }

	public void ClearValue( string name ) { lock( sync ) values.Remove( name ); }

	public void SignalWrite( DataSaver.OnDoneFunc onDone ) { if( onDone != null ) onDone( true, null ); }

	public void Write() { }

	public void SignalRead( DataSaver.OnDoneFunc onDone ) { if( onDone != null ) onDone( true, null ); }

	public void Read() { }

	/// <summary>
	/// A deep snapshot, safe to hand to a worker thread.
	/// </summary>
	public Data GetSaveData()
	{
		lock( sync )
		{
			Data data = new Data( name );
			data.values = new Dictionary<string, string>( values );
			foreach( var frame in frames )
				data.frames[frame.Key] = frame.Value.GetSaveData();
			return data;
		}
	}

	/// <summary>
	/// Replaces everything held with the given data.
	/// </summary>
	public void CopyFromSaveData( Data data )
	{
		var newFrames = new Dictionary<string, RealDataSaver>();
		foreach( var frame in data.frames )
		{
			var saver = new RealDataSaver( frame.Key );
			saver.CopyFromSaveData( frame.Value );
			newFrames[frame.Key] = saver;
		}
		lock( sync )
		{
			values = new Dictionary<string, string>( data.values );
			frames = newFrames;
		}
	}
}
