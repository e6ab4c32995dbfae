/*
 * Holds one player's direction flags and jump value as Fusion network input.
 */
using Fusion;
using UnityEngine;

public struct NetworkInputData:INetworkInput
{
    public bool moveUp;
    public bool moveLeft;
    public bool moveDown;
    public bool moveRight;
    public float jump;
}
