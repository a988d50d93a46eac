/*
 * Folder menu entry. Two entries are equal when their name, path and type all match.
 */
using System;
public class FolderMenuItem: IEquatable<FolderMenuItem>
{
	public string path = string.Empty;
	public string name = string.Empty;
	public POType type = POType.NONE;

	public FolderMenuItem(string _name, string _path, POType _type)
	{
		this.name = _name;
		this.path = _path;
		this.type = _type;
	}

	public bool Equals(FolderMenuItem other)
	{
		return name == other.name && path == other.path && type == other.type;
	}
}
