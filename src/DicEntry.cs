using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

/// <summary>
/// One node of the game data: an object (d), a list (l), a string (s), a number (f and i) or a flag (b).
/// </summary>
public class DicEntry
{
	public Dictionary<string, DicEntry> d;
	public List<DicEntry> l;
	public string s;
	public float f;
	public int i;
	public bool b;
	
	public DicEntry()
	{
	}
	
	public DicEntry(JsonElement aElement)
	{
		switch(aElement.ValueKind)
		{
			case JsonValueKind.Object: d = aElement.EnumerateObject().ToDictionary(tProperty => tProperty.Name, tProperty => new DicEntry(tProperty.Value)); break;
			case JsonValueKind.Array: l = aElement.EnumerateArray().Select(tItem => new DicEntry(tItem)).ToList(); break;
			case JsonValueKind.String: s = aElement.GetString(); break;
			case JsonValueKind.Number: f = aElement.GetSingle(); i = (int)f; break;
			default: b = aElement.ValueKind == JsonValueKind.True; break;
		}
	}
}
