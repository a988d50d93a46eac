using UnityEngine;
using UnityEngine.Networking;

public class AuxData
{
  public string name;
  public Type type;
  public float floatVal;
  public string textVal;

  /*
   * To add new AuxData types:
   * 1 - extend enum AuxData type below
   * 2 - add case to Inspector3DController, in inspector3DAuxData_ValueChanged()
   * 3 - add case to EditWindowController, in save()
   * 4 - add case to SyncData, in GetConfigFileContent and in GetSelectedAuxDataHtmlContent
   * 5 - add case to UIController, in selectAuxData
   * 6 - add UI item in Inspector3D prefab
   */

  public enum Type
  {
    /// <summary>
    /// First* and Last* are range markers, not real types. New float types must go strictly between
    /// FirstFloat and LastFloat, and text types between FirstText and LastText.
    /// </summary>
    FirstFloat,
    Distance,
    Angle,
    Float,
    LastFloat,

    FirstText,
    Text,
    MultiText,
    Date,
    AttachedUrl,
    LastText
  }


  public static bool IsFloat(Type type)
  {
    // Bounds are exclusive, so a marker value counts as neither float nor text.
    return ((type > Type.FirstFloat) && (type < Type.LastFloat));
  }


  public static bool IsText(Type type)
  {
    return ((type > Type.FirstText) && (type < Type.LastText));
  }

  public static bool IsClickable(Type type)
  {
    return (type == Type.AttachedUrl);
  }


  public AuxData(string _name, Type _type, float _val)
  {
    name = _name;
    type = _type;
    Set(_val);
  }

  public AuxData(string _name, Type _type, string _val)
  {
    name = _name;
    type = _type;
    Set(_val);
  }

  public void Set(float val)
  {
    floatVal = val;
  }

  public void Set(string val)
  {
    textVal = val;
  }

  public string ValueString()
  {
    if (IsFloat(type))
    {
      if (type == AuxData.Type.Distance)
      {
        // Example: 1.23456 shows as "1.235m".
        return floatVal.ToString("f3") + "m";

      }

      else if (type == AuxData.Type.Angle)
      {
        // Example: 44.6 shows as "45 degrees".
        return floatVal.ToString("f0") + " degrees";
      }
      else
      {
        return floatVal.ToString("f3");
      }

    }
    else if (IsText(type))
    {
      return textVal;
    }
    else
    {
      return "???";
    }
  }

  public string DisplayString()
  {
    if (type == AuxData.Type.AttachedUrl)
    {
      var ext = System.IO.Path.GetExtension(textVal);
      // The extension includes its dot, so a length of 2 to 5 allows one to four letters. Example:
      // "plan.pdf" shows "PDF". No extension or a longer one shows "WWW".
      if (ext == null || ext.Length < 2 || ext.Length > 5) 
      { 
        return "WWW"; 
      } //this means it has no removable ABC.cde extension or its length error.

      ext = ext.Substring(1); //remove the '.'
      return ext.ToUpper();
    }
    return ValueString();
  }
}
