/*
 * Stores save data as plain files in one directory. The constructor resolves that directory,
 * normalises it to forward slashes and creates it when needed; it is either an absolute path or a
 * subdirectory of Unity's persistent data path. FinalizePath joins relative paths onto that
 * directory. Patterns use '%' as the slot for a save number, and GetFileList turns it into a '*'
 * wildcard for directory listing. GetAvailableSavers builds entries with name, timestamp and
 * thumbnail from that listing, and GetFreeSaverPath picks the next unused number from it. The Do*
 * overrides map the base class's file operations directly onto System.IO.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

internal class BasicFileDataIO : DataIOBase
{
	private string saverDirectory;
	private int maxSaveFiles;
	
	public BasicFileDataIO( IDataIO io, FilesystemData data )
	: base( io )
	{
		// An absolute SaveDir is used exactly as given, with no slash normalisation and no
		// trailing-slash removal.
		if( data.AbsSaveDir )
		{
			saverDirectory = data.SaveDir;
		}
		else
		{
			saverDirectory = Application.persistentDataPath;
			if( !String.IsNullOrEmpty( data.SaveDir ) )
			{
				// Fix of the double / for subdirs from android
				saverDirectory = Path.Combine( saverDirectory, data.SaveDir );
				// Backslashes become '/' so that LastIndexOf('/') below finds the last directory
				// name on every platform; a trailing '/' is then dropped, because otherwise that
				// name would come out empty.
				saverDirectory = saverDirectory.Replace( '\\', '/' );
				if( saverDirectory[saverDirectory.Length-1] == '/' )
					saverDirectory = saverDirectory.Substring( 0, saverDirectory.Length - 1 );
			}
		}
		
		maxSaveFiles = data.MaxFiles;
		
		// The directory is created only when it has a '/' past its first character and a non-empty
		// last segment; e.g. ".../files/saves" yields "saves" and is created if missing.
		int lsp = saverDirectory.LastIndexOf( '/' );
		string lastSubDir = String.Empty;
		if( lsp > 0 )
			lastSubDir = saverDirectory.Substring( lsp + 1 );
		
		if( !Directory.Exists( saverDirectory ) )
		{
			// Can't create folder
			if( !String.IsNullOrEmpty( lastSubDir ) )
				Directory.CreateDirectory( saverDirectory );
		}
	}
	
	public static new DataIOBase Create( IDataIO io, FilesystemData data )
	{
		Debug.Log( "Creating BasicFileDataIO with " + io + " and " + data );
		return new BasicFileDataIO( io, data );
	}
	
	public override bool Threadable
	{
		get { return true; }
	}
	
	public override bool CanCreateFiles
	{
		get 
		{
			// Zero or a negative limit means unlimited; otherwise every file in the directory
			// counts, not only those matching a save pattern.
			if( maxSaveFiles <= 0 )
				return true;
			
			var fs = Directory.GetFiles( GetSaverDirectory() );
			return fs.Length < maxSaveFiles; 
		}
	}
	
	public override string GetSaverDirectory()
	{
		return saverDirectory;
	}
	
	public override string FinalizePath( string path )
	{
		if( Path.IsPathRooted( path ) )
			return path;
		if( String.IsNullOrEmpty( path ) )
			return GetSaverDirectory();
		return GetSaverDirectory() + '/' + path;
	}
	
	private string[] GetFileList( string pattern )
	{
		// '%' marks the number slot, so "save%.dat" is listed as "save*.dat".
		pattern = pattern.Replace( '%', '*' );
		return Directory.GetFiles( GetSaverDirectory(), pattern );
	}

	public override List<SaveFileData> GetAvailableSavers( string pattern )
	{
		string[] fs = GetFileList( pattern );
		
		List<SaveFileData> res = new List<SaveFileData>( fs.Length );
		for( int i = 0; i < fs.Length; i++ )
		{
			string x = fs[i].Replace( '\\', '/' );
			string name = ReadSaveName( x );
			
			string thumbPath = DataSaverData.MakeThumbnailPath( x );
			
			// A missing thumbnail is reported as an empty thumbPath rather than a path to a file
			// that does not exist.
			if( !FileExists( thumbPath ) )
				thumbPath = String.Empty;
			
			var data = new SaveFileData( Path.GetFileName( x ), name, File.GetLastWriteTime( x ) );
			data.thumbPath = thumbPath;
			res.Add( data );
		}
		return res;
	}

	public static string GetFreeSaverPath( string pattern, string[] files )
	{
		// Starting at zero means an empty or unmatched list yields number 1.
		int highestIndex = 0;
		
		char[] nums = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
		
		for( int i = 0; i < files.Length; i++ )
		{
			string f = files[i];
			
			// 0000, \d+
			string ext = Path.GetExtension( f );
			string path = Path.GetFileNameWithoutExtension( f );
			
			// The span from the first to the last digit of the bare file name is taken as the
			// number and replaced by '%'. E.g. "save12.dat" gives "12" and "save%.dat", which must
			// equal pattern exactly, so pattern has to be a file name with no directory part. With
			// save3 and save12 present the result is "save13.dat".
			int first = path.IndexOfAny( nums );
			if( first == -1 )
				continue;
			
			int last = path.LastIndexOfAny( nums );
			
			string numStr = path.Substring( first, last - first + 1 );
			
			// path, \0 + ...
			string p2 = path.Substring( 0, first ) + '%' + path.Substring( last + 1 ) + ext;
			
			if( p2 != pattern )
				continue;
			if( String.IsNullOrEmpty( numStr ) )
				continue;
			
			int findx = Int32.Parse( numStr );
			
			if( findx > highestIndex )
				highestIndex = findx;
		}
		
		return pattern.Replace( "%", ( highestIndex +  1).ToString() );
	}
	
	public override string GetFreeSaverPath( string pattern )
	{
		string[] filteredFiles = GetFileList( pattern );
		return GetFreeSaverPath( pattern, filteredFiles );
	}

	protected override void DoWriteFile( string path, byte[] data )
	{
		File.WriteAllBytes( path, data );
	}

	protected override byte[] DoReadData( string path )
	{
		// A missing file reads as null instead of throwing.
		if( !File.Exists( path ) )
			return null;
		
		return File.ReadAllBytes( path );
	}

	protected override void DoDeleteFile( string path )
	{
		File.Delete( path );
	}
	
	protected override bool DoFileExists( string path )
	{
		return File.Exists( path );
	}
	
	protected override void DoCopyFile( string from, string to )
	{
		File.Copy( from, to );
		// File.Copy does not overwrite an existing target; stamping the copy with the current time
		// makes its listed date that of the copy.
		File.SetLastWriteTime( to, DateTime.Now );
	}
}
