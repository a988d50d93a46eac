/// <summary>
/// Describes a fill pattern by type, angle and size. It is built either from a FillType or from a
/// name matched against typeNames, where a name's position gives its FillType, so the list order
/// must follow the FillType values. SetType resets the size to 0.4 and sets the angle: 90 for
/// Vertical, 45 for DiagonalLeft and AngleHatch, -45 for DiagonalRight. An unknown name logs an
/// error and falls back to None.
/// </summary>
public class FillShading
{
	public FillType type;
	public float angle;
	public float cmSize;
	
	readonly string[] typeNames =
	{
		"None", "HorizontalLines", "VerticalLines", "DiagonalLeft", "DiagonalRight", "Hatch", "AngleHatch"
	};
	
	public FillShading(FillType _type)
	{
		SetType(_type);
	}
	
	public FillShading(string typeName)
	{
		FillType fillType = FillType.None;
		int i = 0;
		for (; i < typeNames.Length; ++i)
			if (Utils.StrSame(typeName, typeNames[i]))
			{
				fillType = (FillType)i;
				break;
			}

		if (i == typeNames.Length)
			Utils.LogError("FillShading: Bad shading name: '" + (typeName != null? typeName: "null"));
		
		SetType(fillType);
	}
	
	public void SetType(FillType _type)
	{
		type = _type;
		angle = 0;
		cmSize = 0.4f;
		
		if (type == FillType.Vertical)
			angle = 90;
		else if (type == FillType.DiagonalLeft || type == FillType.AngleHatch)
			angle = 45;
		else if (type == FillType.DiagonalRight)
			angle = -45;
	}
	
	public string GetTypeName()
	{
		for (int i = 0; i < typeNames.Length; ++i)
			if (i == (int)type)
				return typeNames[i];
		
		return null;
	}
	
	public string GetMaterialId()
	{
		if (type == FillType.None)
			return "NoFill";
		else if (type == FillType.Hatch || type == FillType.AngleHatch)
			return "Hatch";
		else
			return "Lines";
	}
}
