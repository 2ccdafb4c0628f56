/*
 * Parses the binary save format produced by DataFileBinaryWriter back into a RealDataSaver.Data
 * tree. ReadFileMeta checks the file id, then reads the two-byte big-endian version and the save
 * name. The rest is one recursive block made of LEB128 counts, length-prefixed key/value strings
 * and child blocks. Read returns the whole tree, while ReadSaveName and CanRead stop after the
 * header.
 */
using System;
using System.IO;

public class DataFileBinaryReader
{
	/// <summary>
	/// Compares raw bytes to a string's chars one for one, so it only matches ids whose characters
	/// each occupy a single byte.
	/// </summary>
	private static bool CompStrArr( byte[] arr, string str )
	{
		if( arr.Length != str.Length )
			return false;
		for( int i = 0; i < arr.Length; i++ )
		{
			if( arr[i] != str[i] )
				return false;
		}
		return true;
	}

	public static int ReadLength( BinaryReader reader )
	{
		// Attempt to implement LEB128 encoded integers
		int result = 0;
		// Each byte holds seven bits, low bits first, and a byte below 128 ends the number; e.g.
		// bytes 172, 2 give 44 + (2 << 7) = 300. At most six bytes are read.
		for( int i = 0; i < 6; i++ )
		{
			int shift = i * 7;
			byte b = reader.ReadByte();
			if( b < 128 )
			{
				result += ( b << ( shift & 31 ) );
				break;
			}
			else
			{
				result += ( ( b & 127 ) << ( shift & 31 ) );
			}
		}
		return result;
	}
	
	private static RealDataSaver.Data ReadBlock( RealDataSaver.Data top, BinaryReader input, string name = null )
	{
		// Only the root block's name is read here; children pass in the name already read by the
		// loop below, matching the writer, which puts each block's name before its counts.
		if( name == null )
			name = input.ReadString();
		
		int valCt = ReadLength( input );
		int blockCt = ReadLength( input );
		
		for( int i = 0; i < valCt; i ++ )
		{
			string k = input.ReadString();
			string v = input.ReadString();
			if( top != null )
				top.values[k] = v;
			else
				throw new Exception( "Unenclosed value" );
		}
		
		for( int i = 0; i < blockCt; i++ )
		{
			string child = input.ReadString();
			RealDataSaver.Data cdt = new RealDataSaver.Data( child );
			// Children are keyed by the name read from the stream, so a repeated name keeps only
			// the last block.
			top.frames[child] = ReadBlock( cdt, input, child );
		}
		return top;
	}
	
	private static RealDataSaver.Data Read( BinaryReader input, int version )
	{
		return ReadBlock( new RealDataSaver.Data( String.Empty ), input );
	}
	
	private static void ReadFileMeta( BinaryReader stream, out int version, out string name )
	{
		byte[] idb = stream.ReadBytes( DataFileBinaryWriter.FileId.Length );
		if( CompStrArr( idb, DataFileBinaryWriter.FileId ) )
		{
			byte msb = stream.ReadByte();
			byte lsb = stream.ReadByte();
			version = ( msb << 8 ) | lsb;
			name = stream.ReadString();
		}
		else
			throw new Exception( "Unknown save file type: " + idb );
	}
	
	public static RealDataSaver.Data Read( byte[] data )
	{
		using( MemoryStream dataStream = new MemoryStream( data ) )
		{
			using( BinaryReader stream = new BinaryReader( dataStream ) )
			{
				int version;
				string name;
				ReadFileMeta( stream, out version, out name );
				
				RealDataSaver.Data ret = Read( stream, version );
				
				// An empty header name leaves the root block's own name in place.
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
			using( BinaryReader stream = new BinaryReader( dataStream ) )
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
			using( BinaryReader stream = new BinaryReader( dataStream ) )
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
