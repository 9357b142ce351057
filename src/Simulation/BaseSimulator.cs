/*
 * An abstract base that holds public state fields and declares snapshot, object-list and numeric
 * members, which each subclass implements.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// MarshalByRefObject lets other application domains use an instance by reference, through a proxy.
/// </summary>
public abstract class BaseSimulator : MarshalByRefObject
{
    public float Opacity;
    public int Width;
    public int Height;
    public int Depth;
    public int Layer;
    public double HPIncrease;
    public double HPCurrent;
    public float tsamount;

    public abstract StateSnapshot GetState();

    public abstract List<ListItem> GetObjects();

    public abstract double Transform(double amount);

    public abstract double Interpolate(double amount, double HPMultiplier, double HPIncreaseTickRate, double HPIncreaseHitMultiplier);

    public abstract double ComputeValue(int Version);
}
