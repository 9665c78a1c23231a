/// <summary>
/// Holds the setup of one car as read by CarCreator: model and tune names, part indices, hex colour
/// strings and levels, with defaults for a stock car.
/// </summary>
public class CarParams
{
	public string prot = "subreza";
	public int tune = 0;
	public int optic = 1;
	public int neonType = 0;
	public string neonColor = "3bd72c";
	public int spo = 0;
	public int glush = 0;
	public int glushCount = 1;
	public int discDiameter = 14;
	public int discModel = 0;
	public string kuzovColor = "5a5955";
	public string kuzovBlickColor = "5a5955";
	public string windowColor = "000000";
	public string windowBlickColor = "ffffff";
	public int windowType = 8;
	public int shock = 0;
	public int kuzovColorType = 0;
	
	public CarParams ()
	{
	}
}
