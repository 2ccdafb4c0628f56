/*
 * Captures a centered crop of the screen with the thumbnail's aspect ratio, resamples it
 * bilinearly in place to the thumbnail size, and can save it as a PNG file.
 */
using System.IO;
using UnityEngine;

public static class ImageUtility
{
	public static void ScaleTexture(Texture2D texture, int width, int height)
	{
		// Pixels are read before the resize below discards the texture contents.
		Color[] texColors = texture.GetPixels();
		Color[] newColors = new Color[width * height];
 
		int w = texture.width;
		int h = texture.height;
 
		// Using w-1 keeps xFrom+1 and the row above inside the source. For example, w=101 and
		// width=50 give a ratio of 2, so x=49 reads columns 98 and 99.
		float ratioX = ((float)(w-1) / (float)width);
		float ratioY = ((float)(h-1) / (float)height);
 
		int index = 0;
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				int xFrom = (int)(ratioX * x);
				int yFrom = (int)(ratioY * y);
 
				float xWeight = (ratioX * x) - xFrom;
				float yWeight = (ratioY * y) - yFrom;
				float xWeightInv = 1 - xWeight;
				float yWeightInv = 1 - yWeight;
 
				// Four neighbours are blended with weights that sum to 1.
				int ind = yFrom * w + xFrom;
				Color bl = texColors[ind];
				Color br = texColors[ind + 1];
				Color tl = texColors[ind + w];
				Color tr = texColors[ind + w + 1];
				newColors[index++] = bl * (xWeightInv * yWeightInv)
					+ br * (xWeight	  * yWeightInv)
					+ tl * (xWeightInv * yWeight)
					+ tr * (xWeight	  * yWeight);
			}
		}

		texture.Resize( width, height );
		texture.Apply();
		texture.SetPixels(newColors);
		texture.Apply();
	}

	public static Texture2D MakeThumbnailScreen( int thumbSizeX, int thumbSizeY )
	{
		float ratio = (float)thumbSizeX / (float)thumbSizeY;

		var pixels = new Rect();
		// Landscape screens are cropped in width. For example, 1920x1080 at a 4:3 ratio gives a
		// 1440-wide strip starting at 240.
		if ( UnityEngine.Screen.width > UnityEngine.Screen.height )
		{
			float x = Screen.height * ratio;
			pixels = new Rect( ( Screen.width - x ) * 0.5f, 0, x, Screen.height );
		}
		else
		{
			float y = Screen.width / ratio;
			pixels = new Rect( 0, ( Screen.height - y ) * 0.5f, Screen.width, y );
		}

		Texture2D t = new Texture2D((int)pixels.width, (int)pixels.height, TextureFormat.RGB24, false);
		// ReadPixels copies from the active render target into the texture at its origin.
		t.ReadPixels(pixels, 0, 0, false );
		t.Apply();
		ScaleTexture( t, thumbSizeX, thumbSizeY );
		return t;
	}

	public static Texture2D MakeThumbnailScreen( int thumbSizeX, int thumbSizeY, string savefile )
	{
		Texture2D t = MakeThumbnailScreen( thumbSizeX, thumbSizeY );

		var bytes = t.EncodeToPNG();
		// WriteAllBytes replaces any existing file at that path.
		File.WriteAllBytes(savefile, bytes);
		return t;
	}
}
