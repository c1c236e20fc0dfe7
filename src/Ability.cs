/// <summary>
/// Holds bonus percentages; Copy returns a shallow memberwise copy that stands independent of the
/// original.
/// </summary>
public class Ability {
    public int PowerPer;
    public int BonusPer;
    public int ExpPer;
    public int SchoolPointPer;
    public int CostPer;

    public Ability Copy() {
        return (Ability)MemberwiseClone();
    }
}
