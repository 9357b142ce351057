/// <summary>
/// Stores one double beside a HitContext owner; both accessors are virtual, so subclasses may
/// replace them.
/// </summary>
class ScalarHolder
{
    public ScalarHolder(HitContext owner)
    {
        this.Owner = owner;
    }

    internal HitContext Owner;

    public virtual double GetScalar()
    {
        return this.scalar;
    }

    public virtual void SetScalar(double value)
    {
        this.scalar = value;
    }

    private double scalar;
}
