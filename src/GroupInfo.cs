/*
 * Holds a token, a GameObject and an integer index together.
 */
using UnityEngine;

public class GroupInfo {
	public Token token;
	public GameObject obj;
	public int index;
	
}
