/// <summary>
/// Plain record of a name, float position and rotation per axis, and integer RGBA color channels.
/// </summary>
public class CarItemEntity
{
	public string name;
	
	// pos
	public float positionX;
	
	public float positionY;
	
	public float positionZ;
	
	// rotation
	public float rotationX;
	
	public float rotationY;
	
	public float rotationZ;
	
	// color
	public int colorR;
	
	public int colorG;
	
	public int colorB;
	
	public int colorA;
}
