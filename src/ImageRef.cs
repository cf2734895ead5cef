/*
 * Reference to an image asset by file name, with optional sprite atlas info, read from the "file"
 * and "atlas_info" keys. The one-argument constructor leaves the atlas info null.
 */
using static JsonSerializable;
using static NetMsg;

public class ImageRef : ISerializable
{
	public string file;
	public string spriteAtlasInfo;
	
	public ImageRef()
	{
		
	}
	
	public ImageRef(string file)
	{
		this.file = file;
		this.spriteAtlasInfo = null;
	}
	
	public ImageRef(string file, string atlasInfo)
	{
		this.file = file;
		this.spriteAtlasInfo = atlasInfo;
	}

	public void Serialize( IStreamSerializer s )
	{
		s.Serialize( "file", ref file );
		s.Serialize( "atlas_info", ref spriteAtlasInfo );
	}
}
