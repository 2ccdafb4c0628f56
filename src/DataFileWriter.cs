/*
 * Serialises a RealDataSaver.Data tree to the indented text format that DataFileReader parses.
 * Write emits the "id2" line, the version, the save name when there is one, and a blank line
 * ending the header, then writes the blocks recursively. Each block lists its values as 'name:
 * value;' lines before its child blocks. Values holding whitespace, ';' or escapable characters
 * are quoted and escaped.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class DataFileWriter
{
	private static readonly string FileId = "id2";
	private static readonly int CurrentVersion = 2;

	private static void WriteIndent( StreamWriter writer, int level )
	{
		// Two spaces per nesting level.
		for( int i = level * 2; i > 0; i-- )
			writer.Write( ' ' );
	}

	private static bool NeedsEscape( char c )
	{
		if( c == '\\' || c == '\r' || c == '\n' || c == '"' || c == '\t' || c == '\0' )
			return true;
		return false;
	}
	
	private static char DoEscape( char c )
	{
		if( c == '\r' )
			return 'r';
		else if( c == '\n' )
			return 'n';
		else if( c == '\t' )
			return 't';
		else if( c == '\0' )
			return '0';
		return c;
	}

	private static bool NeedsQuoutes( string value )
	{
		for( int i = 0; i < value.Length; i++ )
		{
			char c = value[i];
			if( Char.IsWhiteSpace( c ) || c == ';' || NeedsEscape( c ) )
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// The result is built only once the first escapable character appears; until then the input is
	/// returned as is. E.g. a, tab, b becomes a, backslash, t, b.
	/// </summary>
	private static string EscapeString( string value )
	{
		string res = null;
		for( int i = 0; i < value.Length; i++ )
		{
			char c = value[i];
			
			if( NeedsEscape( c ) )
			{
				if( res == null )
					res = value.Substring( 0, i );
				
				res += '\\';
				res += DoEscape( c );
			}
			else if( res != null )
				res += c;
		}
		return res ?? value;
	}

	private static void WriteValue( StreamWriter output, string name, string value )
	{
		output.Write( name );
		output.Write( ": " );
		if( NeedsQuoutes( value ) )
		{
			output.Write( '"' );
			output.Write( EscapeString( value ) );
			output.Write( '"' );
		}
		else
			output.Write( value );
		output.Write( ';' );
		output.Write( '\n' );
	}

	private static void Write( RealDataSaver.Data data, StreamWriter output, int level = 0 )
	{
		WriteIndent( output, level );
		// The root block's name never appears in the body, only in the header, which is why the
		// reader accepts an unlabelled outermost block.
		if( !String.IsNullOrEmpty( data.name ) && level > 0 )
		{
			output.Write( data.name );
			output.Write( ' ' );
		}
		output.Write( "{\n" );
		
		Dictionary<string, string>.Enumerator v = data.values.GetEnumerator();
		while( v.MoveNext() )
		{
			WriteIndent( output, level + 1 );
			WriteValue( output, v.Current.Key, v.Current.Value );
		}
		v.Dispose();
		
		Dictionary<string, RealDataSaver.Data>.Enumerator c = data.frames.GetEnumerator();
		while( c.MoveNext() )
		{
			Write( c.Current.Value, output, level + 1 );
		}
		c.Dispose();
		
		WriteIndent( output, level );
		output.Write( "}\n" );
	}
	
	public static byte[] Write( RealDataSaver.Data data )
	{
		using( MemoryStream outStream = new MemoryStream() )
		{
			using( StreamWriter writer = new StreamWriter( outStream ) )
			{
				writer.Write( FileId );
				writer.Write( '\n' );
				writer.Write( CurrentVersion );
				writer.Write( '\n' );
				
				if( !String.IsNullOrEmpty( data.name ) )
				{
					writer.Write( data.name );
					writer.Write( '\n' );
				}
				
				writer.Write( '\n' );

				Write( data, writer );
				
				writer.Flush();
				return outStream.ToArray();
			}
		}
	}
}
