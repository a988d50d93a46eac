/*
 * Holds one event's byte code, its payload object and the sending player's id.
 */
using UnityEngine;

public class PhotonEvent
{
    public byte code;
    public object content;
    public int senderId;

    public PhotonEvent(byte _code, ref object _content, int _senderId)
    {
        code = _code;
        content = _content;
        senderId = _senderId;
    }
}
