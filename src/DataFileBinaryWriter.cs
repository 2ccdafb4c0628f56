/*
 * Serialises a RealDataSaver.Data tree into the binary format read by DataFileBinaryReader. The
 * output is the id characters, a big-endian 16-bit version and the root name. Then comes each
 * block, depth first: its name, LEB128 value and child counts, its key/value strings and its
 * children.
 */
using System;
using System.IO;

public class DataFileBinaryWriter
{
	public static readonly string FileId = "bid2";
	private static readonly UInt16 CurrentVersion = 1;
	
	public static void WriteLength( BinaryWriter writer, int len )
	{
		// Attempt to implement LEB128 encoded integers
		UInt32 val = (UInt32) len;
		// Emits seven bits per byte, low bits first, setting the high bit on every byte but the
		// last; 300 becomes 172, 2, and zero still writes one byte.
		do{
			if( val < 128 )
			{
				writer.Write( (byte) val );
			}
			else
			{
				UInt32 b = val & ( 127 );
				writer.Write( (byte) ( b | 128 ) );
			}
			val = ( val >> 7 );
		} while( val > 0 );
	}

	private static void Write( RealDataSaver.Data top, BinaryWriter writer )
	{
		writer.Write( top.name == null ? String.Empty : top.name );
		
		WriteLength( writer, top.values.Count );
		WriteLength( writer, top.frames.Count );
		
		foreach( var v in top.values )
		{
			writer.Write( v.Key );
			writer.Write( v.Value );
		}
		
		foreach( var c in top.frames )
		{
			Write( c.Value, writer );
		}
	}
	
	public static byte[] Write( RealDataSaver.Data data )
	{
		using( MemoryStream outStream = new MemoryStream() )
		{
			using( BinaryWriter writer = new BinaryWriter( outStream ) )
			{
				for( int i = 0; i < FileId.Length; i++ )
				{
					writer.Write( FileId[i] );
				}
				
				byte msb = (byte) ( CurrentVersion >> 8 );
				byte lsb = (byte) ( CurrentVersion & 0xFF );
				writer.Write( msb );
				writer.Write( lsb );
				
				if( data.name == null )
					writer.Write( String.Empty );
				else
					writer.Write( data.name );
				
				Write( data, writer );
				
				writer.Flush();
				return outStream.ToArray();
			}
		}
	}
}
