/*
 * A plain data holder that bundles a time value, a position, a rotation and a 2D input, all set by
 * its constructor.
 */
using UnityEngine;

public class StatePayload
{
    public int Time;
    public Vector3 Position;
    public Quaternion Rotation;
    public Vector2 Input;

    public StatePayload(int time, Vector3 position, Quaternion rotation, Vector2 input)
    {
        Time = time;
        Position = position;
        Rotation = rotation;
        Input = input;
    }
}
