/*
 * Parses the text save format written by DataFileWriter into a RealDataSaver.Data tree.
 * ReadFileMeta consumes the "id2" line and the header lines up to the first blank one. It takes
 * the version from the first of these and, from version 2 on, the save name from the second.
 * ReadBlock then walks the body character by character: it uses ReadIdentifier for labels,
 * recurses on '{' and stores 'label: value;' pairs read by ReadValue. ReadSaveName and CanRead
 * read only the header.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class DataFileReader
{
	private static void IgnoreWhiteSpace( StreamReader input )
	{
		// Peek returns -1 at end of stream, which as a char is not whitespace, so the loop stops
		// there.
		for( int c = input.Peek(); Char.IsWhiteSpace( (char)c ); c = input.Peek() )
			input.Read();
	}
	
	private static bool IdentifierEnd( char c )
	{
		if( c == '{' || c == '}' || c == ':' || c == ';' )
			return true;
		return false;
	}
	
	private static string ReadIdentifier( StreamReader input )
	{
		IgnoreWhiteSpace( input );
		
		string ret = String.Empty;
		// Stops at end of input or at '{', '}', ':' or ';', and trailing spaces before the
		// delimiter are trimmed; e.g. "player {" gives "player".
		for( int c = input.Peek(); c > 0 && !IdentifierEnd((char)c); c = input.Peek() )
		{
			ret += (char)input.Read();
		}
		return ret.TrimEnd();
	}
	
	private static char ResolveControl( int c )
	{
		if( c == '\\' )			// '\' A slash
			return '\\';
		else if( c == 't' )		// 't' A Tab
			return '\t';
		else if( c == 'n' )		// 'n' A new-line
			return '\n';
		else if( c == 'r' )		// 'r' A carriage return
			return '\r';
		else if( c == '0' )		// '0' A NULL
			return '\0';
		// Any other escaped character, such as a quote or backslash, stands for itself, mirroring
		// DataFileWriter.DoEscape.
		return (char)c;
	}
	
	private static string ReadValue( StreamReader input )
	{
		IgnoreWhiteSpace( input );
		
		int c = input.Peek();
		
		if( c == '"' )
		{
			// String value quoted
			string ret = String.Empty;
			bool str = false;
			
			c = input.Read();
			// Outside quotes, everything but '"' is skipped until ';', and each quoted run is
			// appended, so "ab" "cd"; reads as abcd. Inside quotes ';' is kept and backslash
			// escapes are resolved.
			while( ( c > 0 && ( str || c != ';' ) ) )
			{
				if( str )
				{
					if( c == '\\' )
					{
						c = input.Read();
						ret += ResolveControl( c );
					}
					else if( c == '"' )
						str = false;
					else
						ret += (char)c;
				}
				else if( c == '"' )
				{
					// \" marks the string as continued
					str = true;
				}
				c = input.Read();
			}
			return ret;
		}
		else
		{
			// Unquoted (numbers etc)
			string ret = String.Empty;

			c = input.Read();
			// Unquoted values run up to ';' or end of input and are trimmed.
			while( ( c > 0 && c != ';' ) )
			{
				ret += (char)c;
				c = input.Read();
			}
			return ret.Trim();
		}
	}
	
	private static RealDataSaver.Data ReadBlock( RealDataSaver.Data top, StreamReader input, int level = 0 )
	{
		while( true )
		{
			IgnoreWhiteSpace( input );

			int c = input.Peek();
			
			if( c == -1 )
				break;
			
			// Only the outermost block may start without a label; the writer emits the root with
			// none.
			if( c == '{' && level > 0 )
			{
				throw new Exception( "Invalid anonymous block" );
			}
			if( c == '}' )
			{
				input.Read();
				return top;
			}
			
			// Get label of variable or block.
			string ident = ReadIdentifier( input );
			if( !String.IsNullOrEmpty( ident ) )
				IgnoreWhiteSpace( input );
			
			// The character after the label decides the case: '{' opens a child block, ':' starts
			// a value, and any other character is dropped.
			c = input.Read();
			
			if( c == '{' )
			{
				RealDataSaver.Data cdt = new RealDataSaver.Data( ident );
				if( top == null )
				{
					// At level 0 there is no enclosing block yet, so the first block read becomes
					// the result and nothing after its closing brace is read.
					return ReadBlock( cdt, input, level + 1 );
				}
				else
				{
					top.frames[ident] = ReadBlock( cdt, input, level + 1 );
				}
			}
			else if( c == ':' )
			{
				if( top == null )
				{
					throw new Exception( "Unenclosed value" );
				}
				else
				{
					string val = ReadValue( input );
					top.values[ident] = val;
				}
			}
		}
		return top;
	}
	
	private static RealDataSaver.Data Read( StreamReader input, int version )
	{
		return ReadBlock( null, input, 0 );
	}
	
	private static void ReadFileMeta( StreamReader stream, out int version, out string name )
	{
		string id = stream.ReadLine().Trim();
		
		if( id == "id2" )
		{
			List<string> meta = new List<string>();
			string m;
			// Read lines until a blank line is encountered
			do {
				// The blank line that ends the header is added too, so meta always has at least
				// one entry; e.g. "2", "My save", "" gives version 2 and name "My save".
				m = stream.ReadLine();
				meta.Add( m );
			}
			while( m.Length > 0 );
		
			if( meta.Count > 0 )
			{
				// An unparsable version line leaves version at 0.
				int.TryParse( meta[0], out version );
			}
			else
				version = 0;
		
			if( version >= 2 && meta.Count > 1 )
			{
				name = meta[1];
			}
			else
				name = null;
		}
		else
			throw new Exception( "Unknown save file type: " + id );
	}
	
	public static RealDataSaver.Data Read( byte[] data )
	{
		using( MemoryStream dataStream = new MemoryStream( data ) )
		{
			using( StreamReader stream = new StreamReader( dataStream ) )
			{
				int version;
				string name;
				ReadFileMeta( stream, out version, out name );
				
				RealDataSaver.Data ret = Read( stream, version );
				
				if( name != null && name.Length > 0 )
					ret.name = name;
				
				return ret;
			}
		}
	}

	public static string ReadSaveName( byte[] data )
	{
		using( MemoryStream dataStream = new MemoryStream( data ) )
		{
			using( StreamReader stream = new StreamReader( dataStream ) )
			{
				int version;
				string name;
				try{
					ReadFileMeta( stream, out version, out name );
				}
				catch( Exception ex )
				{
					UnityEngine.Debug.LogException( ex );
					return null;
				}
				return name;
			}
		}
	}
	
	public static bool CanRead( byte[] data )
	{
		using( MemoryStream dataStream = new MemoryStream( data ) )
		{
			using( StreamReader stream = new StreamReader( dataStream ) )
			{
				int version;
				string name;
				try{
					ReadFileMeta( stream, out version, out name );
				}
				catch( Exception )
				{
					return false;
				}
				return true;
			}
		}
	}
}
